/*
 * Chooses where asset bundles come from and loads them all at startup. Start compares a version
 * number stored in PlayerPrefs with the numbers in version.txt from the local bundle directory and
 * from the remote channel URL, and keeps the highest. It points AssetBundleManager at the local
 * directory when the local copy holds that version, and at the URL otherwise. It then initialises
 * the manager, reads the bundle list from the platform manifest and downloads each bundle in turn,
 * setting Loaded only when every one succeeds. Instance returns the component whose Awake ran
 * last.
 */
using AssetBundles;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

public class BundleLoader : MonoBehaviour
{

    public string url = "https://bundles.example/game/";

    private bool noManifest;
    private string[] assetBundles;
    private bool error;
    private int loaded;

    private const int INVALID_VERSION = -1;

    static BundleLoader instance;

    public bool Loaded { get; private set; }

    void Awake ()
    {
        instance = this;
    }

    public static BundleLoader Instance ()
    {
        return instance;
    }

    void SetSourceAssetBundleURL()
    {
        // The editor always reads the alpha channel; builds use the channel from
        // CurrentBundleVersion.
        string channel = !Application.isEditor ? CurrentBundleVersion.channel : "alpha";
        AssetBundleManager.SetSourceAssetBundleURL(url + "AssetBundles/" + channel + "/");
    }

    IEnumerator Start()
    {
        VersionData vData = new VersionData();
        // -1 when nothing has been stored yet, so any version that was read successfully, even 0,
        // wins.
        vData.version = PlayerPrefs.GetInt("bundle", INVALID_VERSION);

        // Starts at 0, the int default, which LoadHash keeps if the download fails. If both reads
        // fail, the chosen version is 0 and the local directory is used.
        VersionData bundledVersion = new VersionData();
        AssetBundleManager.SetSourceAssetBundleDirectory("/AssetBundles/");
        yield return LoadHash(bundledVersion);

        VersionData streamVersion = new VersionData();
        SetSourceAssetBundleURL();
        yield return LoadHash(streamVersion);

        // Trace: stored 3, local 2 and remote 5 give 5 and the remote URL. Stored 7, above both,
        // keeps 7; that differs from the local number, so the URL is selected too.
        if(bundledVersion.version > vData.version)
        {
            vData.version = bundledVersion.version;
        }
        if(streamVersion.version > vData.version)
        {
            vData.version = streamVersion.version;
        }

        PlayerPrefs.SetInt("bundle", vData.version);
        AssetBundleManager.ManifestHash = vData.version;
        if(vData.version == bundledVersion.version)
        {
            AssetBundleManager.SetSourceAssetBundleDirectory("/AssetBundles/");
        }
        else
        {
            SetSourceAssetBundleURL();
        }

        var request = AssetBundleManager.Initialize();
        if (request != null){
            yield return StartCoroutine(request);
        }

        if (request != null) Debug.Log(request.GetError());
        // A null request or any error string counts as no manifest, which ends Start before the
        // wait loop can spin forever.
        noManifest = request == null || !string.IsNullOrEmpty(request.GetError());
        while (!AssetBundleManager.Initialized)
        {
            if (noManifest)
            {
                Debug.LogError("could not download asset manifest for " + Utility.GetPlatformName());
                yield break;
            }
            yield return null;
        }

        yield return GetAssetBundles();
        // A manifest that failed to load leaves assetBundles null and Loaded false.
        if (assetBundles == null) yield break;

        if (assetBundles != null)
        {
            // Bundles load one at a time. The first failure stops the loop, leaving loaded at the
            // number that succeeded.
            foreach (var bundle in assetBundles)
            {
                yield return LoadAssetBundle(bundle);
                if (error)
                {
                    Debug.LogError("error downloading " + bundle);
                    yield break;
                }
                loaded++;
            }
        }

        Loaded = true;
    }

    IEnumerator DownloadBundles ()
    {
        yield return null;
    }

    IEnumerator DownloadManifest (uint version)
    {
        var request = UnityWebRequest.GetAssetBundle(AssetBundleManager.BaseDownloadingURL + name, version);
        if(request == null)
        {
            error = true;
            yield break;
        }
        yield return request.Send();
        if (request.isError)
        {
            error = true;
            Debug.LogError(request.error);
        }
        else
        {
            AssetBundle content = DownloadHandlerAssetBundle.GetContent(request);
        }
    }

    IEnumerator GetAssetBundles()
    {
        AssetBundleLoadAssetOperation operation = AssetBundleManager.LoadAssetAsync(Utility.GetPlatformName(), "assetbundlemanifest", typeof(AssetBundleManifest));
        while(!operation.IsDone())
        {
            yield return null;
        }
        AssetBundleManifest manifest = operation.GetAsset<AssetBundleManifest>();
        if(manifest == null)
        {
            Debug.LogError("failed to load assetbundlemanifest from " + Utility.GetPlatformName() + " bundle");
            yield break;
        }
        assetBundles = manifest.GetAllAssetBundles();
    }

    IEnumerator LoadAssetBundle(string name)
    {
        AssetBundleLoadBundleOperation operation = AssetBundleManager.DownloadAssetBundle(name);
        while (!operation.IsDone())
        {
            yield return null;
        }
        if (!string.IsNullOrEmpty(operation.Error))
        {
            error = true;
        }
    }

    /// <summary>
    /// Reads version.txt from the manager's current base URL, so the caller must set the source
    /// directory or URL first. On a download error the version is left unchanged. On unparsable
    /// text, TryParse writes 0 into its out variable, so the version becomes 0.
    /// </summary>
    IEnumerator LoadHash(VersionData data)
    {
        string url = AssetBundleManager.BaseDownloadingURL + "version.txt";
        Debug.Log(url);
        WWW download = new WWW(url);
        yield return download;
        if (download.error != null)
        {
            Debug.LogWarning("downloadHashError: " + download.error);
        }
        else
        {
            int version = data.version;
            if(!int.TryParse(download.text, out version))
            {
                Debug.LogWarning("downloadHashError: could not parse version");
            }
            data.version = version;
        }
    }

    /// <summary>
    /// A reference type, so LoadHash can hand its result back; iterator methods can't take ref or
    /// out parameters.
    /// </summary>
    class VersionData
    {
        public int version;
    }
}
