// Stand-in for UnityEngine's AssetBundle and AssetBundleManifest (Unity is not in this build): a bundle is a file of this machine; its manifest is the text .manifest beside it.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// A loaded bundle file. Its binary content is not read: the only asset the game takes from a
    /// bundle is the AssetBundleManifest of the platform bundle, which is read from the text
    /// "&lt;bundle&gt;.manifest" that Unity writes beside each bundle.
    /// </summary>
    public class AssetBundle : Object
    {
        string m_Path;

        internal AssetBundle()
        {
        }

        /// <summary>
        /// The bundle at url (file:// or a local path), or null with error set.
        /// </summary>
        internal static AssetBundle Load(string url, out string error)
        {
            string path = LocalFiles.ToPath(url, out error);
            if (path == null)
            {
                return null;
            }
            AssetBundle bundle = new AssetBundle();
            bundle.m_Path = path;
            bundle.name = Path.GetFileName(path);
            return bundle;
        }

        /// <summary>
        /// The named asset of this type, or null: "AssetBundleManifest" (any case) of type
        /// AssetBundleManifest when the bundle's .manifest lists the bundles of a build.
        /// </summary>
        internal Object LoadAsset(string assetName, Type type)
        {
            string manifestPath = m_Path + ".manifest";
            if (type == typeof(AssetBundleManifest) && string.Equals(assetName, "AssetBundleManifest", StringComparison.OrdinalIgnoreCase) && File.Exists(manifestPath))
            {
                return AssetBundleManifest.Parse(File.ReadAllLines(manifestPath));
            }
            return null;
        }
    }

    /// <summary>
    /// The list of the bundles of a build.
    /// </summary>
    public class AssetBundleManifest : Object
    {
        string[] m_Bundles = new string[0];

        internal AssetBundleManifest()
        {
        }

        public string[] GetAllAssetBundles()
        {
            return (string[])m_Bundles.Clone();
        }

        /// <summary>
        /// Reads Unity's text manifest of a build: "AssetBundleManifest:", then under
        /// "AssetBundleInfos:" one "Name: &lt;bundle&gt;" line per bundle. Null if it is not one.
        /// </summary>
        internal static AssetBundleManifest Parse(string[] lines)
        {
            bool isManifest = false;
            bool inInfos = false;
            List<string> bundles = new List<string>();
            foreach (string line in lines)
            {
                string entry = line.Trim();
                if (entry == "AssetBundleManifest:")
                {
                    isManifest = true;
                }
                else if (entry.StartsWith("AssetBundleInfos:"))
                {
                    inInfos = isManifest;
                }
                else if (inInfos && entry.StartsWith("Name:"))
                {
                    bundles.Add(entry.Substring("Name:".Length).Trim());
                }
            }
            if (!isManifest)
            {
                return null;
            }
            AssetBundleManifest manifest = new AssetBundleManifest();
            manifest.name = "AssetBundleManifest";
            manifest.m_Bundles = bundles.ToArray();
            return manifest;
        }
    }
}
