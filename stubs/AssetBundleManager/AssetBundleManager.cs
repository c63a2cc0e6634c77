// Stand-in for Unity's AssetBundleManager sample (AssetBundles; not in this build): loads the manifest and the bundles from a folder of this machine.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace AssetBundles
{
    /// <summary>
    /// Loads bundles from BaseDownloadingURL, a file:// URL or local path (web addresses fail: there
    /// is no network). Bundles are files, loaded at once, so every operation is done when returned.
    /// The folder holds the platform bundle (named Utility.GetPlatformName()) with its text
    /// .manifest listing the other bundles, and those bundles.
    /// </summary>
    public class AssetBundleManager : MonoBehaviour
    {
        static AssetBundleManifest s_Manifest;
        static readonly Dictionary<string, AssetBundle> s_Bundles = new Dictionary<string, AssetBundle>();

        /// <summary>
        /// The folder address that bundle names are appended to.
        /// </summary>
        public static string BaseDownloadingURL { get; set; }

        /// <summary>
        /// The bundle version, for caching downloads (nothing is cached here).
        /// </summary>
        public static int ManifestHash { get; set; }

        /// <summary>
        /// True once Initialize has loaded the manifest.
        /// </summary>
        public static bool Initialized
        {
            get { return s_Manifest != null; }
        }

        /// <summary>
        /// Bundles come from relativePath under the streaming assets folder.
        /// </summary>
        public static void SetSourceAssetBundleDirectory(string relativePath)
        {
            BaseDownloadingURL = "file://" + Application.streamingAssetsPath + relativePath;
        }

        /// <summary>
        /// Bundles come from the platform's folder under absolutePath.
        /// </summary>
        public static void SetSourceAssetBundleURL(string absolutePath)
        {
            if (!absolutePath.EndsWith("/"))
            {
                absolutePath += "/";
            }
            BaseDownloadingURL = absolutePath + Utility.GetPlatformName() + "/";
        }

        /// <summary>
        /// Loads the platform bundle and its AssetBundleManifest, dropping bundles loaded before.
        /// </summary>
        public static AssetBundleLoadManifestOperation Initialize()
        {
            s_Manifest = null;
            s_Bundles.Clear();
            string bundleName = Utility.GetPlatformName();
            string error;
            AssetBundle bundle = LoadBundle(bundleName, out error);
            if (bundle != null)
            {
                s_Manifest = bundle.LoadAsset("AssetBundleManifest", typeof(AssetBundleManifest)) as AssetBundleManifest;
                if (s_Manifest == null)
                {
                    error = "No AssetBundleManifest in bundle " + bundleName;
                }
            }
            return new AssetBundleLoadManifestOperation(s_Manifest, error);
        }

        public static AssetBundleLoadAssetOperation LoadAssetAsync(string assetBundleName, string assetName, Type type)
        {
            string error;
            AssetBundle bundle = LoadBundle(assetBundleName, out error);
            UnityEngine.Object asset = bundle != null ? bundle.LoadAsset(assetName, type) : null;
            return new AssetBundleLoadAssetOperation(asset);
        }

        public static AssetBundleLoadBundleOperation DownloadAssetBundle(string assetBundleName)
        {
            string error;
            LoadBundle(assetBundleName, out error);
            return new AssetBundleLoadBundleOperation(error);
        }

        static AssetBundle LoadBundle(string assetBundleName, out string error)
        {
            error = null;
            AssetBundle bundle;
            if (!s_Bundles.TryGetValue(assetBundleName, out bundle))
            {
                bundle = AssetBundle.Load(BaseDownloadingURL + assetBundleName, out error);
                if (bundle != null)
                {
                    s_Bundles[assetBundleName] = bundle;
                }
            }
            return bundle;
        }
    }

    /// <summary>
    /// A loading step a coroutine can wait on (it yields until IsDone).
    /// </summary>
    public abstract class AssetBundleLoadOperation : IEnumerator
    {
        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return !IsDone();
        }

        public void Reset()
        {
        }

        public abstract bool IsDone();
    }

    /// <summary>
    /// Loading an asset out of a bundle.
    /// </summary>
    public class AssetBundleLoadAssetOperation : AssetBundleLoadOperation
    {
        readonly UnityEngine.Object m_Asset;

        internal AssetBundleLoadAssetOperation(UnityEngine.Object asset)
        {
            m_Asset = asset;
        }

        public override bool IsDone()
        {
            return true;
        }

        /// <summary>
        /// The asset, or null if it could not be loaded.
        /// </summary>
        public T GetAsset<T>() where T : UnityEngine.Object
        {
            return m_Asset as T;
        }
    }

    /// <summary>
    /// Loading the platform bundle's manifest.
    /// </summary>
    public class AssetBundleLoadManifestOperation : AssetBundleLoadAssetOperation
    {
        readonly string m_Error;

        internal AssetBundleLoadManifestOperation(AssetBundleManifest manifest, string error) : base(manifest)
        {
            m_Error = error;
        }

        /// <summary>
        /// Why the manifest could not be loaded, or null.
        /// </summary>
        public string GetError()
        {
            return m_Error;
        }
    }

    /// <summary>
    /// Loading one bundle.
    /// </summary>
    public class AssetBundleLoadBundleOperation : AssetBundleLoadOperation
    {
        internal AssetBundleLoadBundleOperation(string error)
        {
            Error = error;
        }

        /// <summary>
        /// Why the bundle could not be loaded, or null.
        /// </summary>
        public string Error { get; private set; }

        public override bool IsDone()
        {
            return true;
        }
    }

    public class Utility
    {
        /// <summary>
        /// The platform folder and manifest bundle name: the game is played here as its Android
        /// build.
        /// </summary>
        public static string GetPlatformName()
        {
            return "Android";
        }
    }
}
