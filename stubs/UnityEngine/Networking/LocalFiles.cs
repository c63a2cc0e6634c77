// Stand-in helper for UnityEngine's downloads (Unity is not in this build): turns a download address into a file of this machine.
using System;
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// Where WWW, UnityWebRequest and AssetBundle read from: file:// URLs and plain paths are
    /// files of this machine; http(s) and any other address fail, as there is no network.
    /// </summary>
    internal static class LocalFiles
    {
        /// <summary>
        /// The local path of url, or null with error set.
        /// </summary>
        internal static string ToPath(string url, out string error)
        {
            error = null;
            if (string.IsNullOrEmpty(url))
            {
                error = "No address given";
                return null;
            }
            string path = url;
            if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
            {
                path = Uri.UnescapeDataString(url.Substring("file://".Length));
            }
            else if (url.Contains("://"))
            {
                error = "Cannot connect to destination host " + url + " (no network in this build)";
                return null;
            }
            if (!File.Exists(path))
            {
                error = "Couldn't open file " + path;
                return null;
            }
            return path;
        }
    }
}
