// Stand-in for UnityEngine's WWW (Unity is not in this build): reads file:// URLs and local paths at once; web addresses fail, as there is no network.
using System;
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// A download, finished when it is made: text holds the file, or error says why there is none.
    /// </summary>
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly string m_Error;
        readonly string m_Text;

        public WWW(string url)
        {
            string path = LocalFiles.ToPath(url, out m_Error);
            if (path != null)
            {
                m_Text = File.ReadAllText(path);
            }
        }

        public override bool keepWaiting
        {
            get { return false; }
        }

        public string error
        {
            get { return m_Error; }
        }

        public string text
        {
            get { return m_Text ?? string.Empty; }
        }

        public void Dispose()
        {
        }
    }
}
