// Stand-in for UnityEngine.Networking's UnityWebRequest (Unity 2017 API; Unity is not in this build): asset bundle requests read file:// URLs and local paths; web addresses fail.
using System;

namespace UnityEngine.Networking
{
    /// <summary>
    /// A request for an asset bundle, done as soon as it is sent.
    /// </summary>
    public class UnityWebRequest : IDisposable
    {
        readonly string m_Url;
        string m_Error;
        internal AssetBundle m_Bundle;

        UnityWebRequest(string url)
        {
            m_Url = url;
        }

        /// <summary>
        /// A request for the bundle at uri (crc is not checked).
        /// </summary>
        public static UnityWebRequest GetAssetBundle(string uri, uint crc)
        {
            return new UnityWebRequest(uri);
        }

        public AsyncOperation Send()
        {
            m_Bundle = AssetBundle.Load(m_Url, out m_Error);
            AsyncOperation operation = new AsyncOperation();
            operation.m_IsDone = true;
            return operation;
        }

        public bool isError
        {
            get { return m_Error != null; }
        }

        public string error
        {
            get { return m_Error; }
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Base of what receives a request's data.
    /// </summary>
    public abstract class DownloadHandler
    {
    }

    /// <summary>
    /// Receives an asset bundle.
    /// </summary>
    public sealed class DownloadHandlerAssetBundle : DownloadHandler
    {
        DownloadHandlerAssetBundle()
        {
        }

        /// <summary>
        /// The bundle a sent request loaded, or null.
        /// </summary>
        public static AssetBundle GetContent(UnityWebRequest www)
        {
            return www.m_Bundle;
        }
    }
}
