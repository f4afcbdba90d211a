/*
 * Loads Unity AssetBundles by name through coroutines, keeps them in shared dictionaries and
 * unloads them by reference count. Load adds one reference to a bundle and, once the manifest is
 * known, one to each of its dependencies. It starts a StartLoad coroutine only for a bundle that
 * is not loaded, not parked and not already in flight. StartLoad downloads through WWW, writes
 * progress into mAllProgress and stores the result in mLoadedAssetBundles. Update copies the
 * bundle and its combined progress into each pending AssetBundleOperation and drops the operation
 * at progress 1. Unload removes references and either unloads a bundle at once or parks it for
 * Update to release later; LoadManifest must run first, or dependencies are neither loaded nor
 * waited for.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;

public class AssetBundleLoader : MonoBehaviour
{
    /// <summary>
    /// Maps a bundle name to its download URL. Entries come from SetURL, or GetAssetBundleURL fills
    /// them lazily with the streaming-assets URL.
    /// </summary>
    private Dictionary<string, string> mAssetBundleURLs = new Dictionary<string, string>();
    //资源集合<资源名称,资源 AssetBundle>
    private Dictionary<string, AssetBundle> mLoadedAssetBundles = new Dictionary<string, AssetBundle>();
    /// <summary>
    /// Bundles released with unloadAllLoadedObjects and no recorded dependencies stay in memory
    /// here. A new Load can revive one of them; otherwise Update unloads one whose reference count
    /// is 0.
    /// </summary>
    private Dictionary<string, AssetBundle> mUnloadedAssetBundles = new Dictionary<string, AssetBundle>();
    /// <summary>
    /// Operations returned by Load that Update still refreshes; each is removed once its combined
    /// progress is 1.
    /// </summary>
    private List<AssetBundleOperation> mInProgressOperations = new List<AssetBundleOperation>();
    //依赖包集合<AssetBundle名称,该AssetBundle依赖的AssetBundle名称>
    private Dictionary<string, string[]> mDependencies = new Dictionary<string, string[]>();
    //资源引用集合<资源名称,资源引用数>
    private Dictionary<string, int> mReferencedCounts = new Dictionary<string, int>();
    //加载进度集合<AssetBundle名称,进度>
    private Dictionary<string, float> mAllProgress = new Dictionary<string, float>();

    /// <summary>
    /// Version key passed to the Unity cache, so bundles cached under another versionConst are
    /// downloaded again.
    /// </summary>
    private int versionConst;
    /// <summary>
    /// Set by LoadManifest; while it is null, LoadDependencies does nothing.
    /// </summary>
    private AssetBundleManifest manifest;
    // Max number of concurrent loads from file
    private int maxLoadFromFileCount = 1;
    /// <summary>
    /// Streaming-assets URL plus the bundle folder and the platform folder; StartLoad treats any
    /// URL that begins with it as a local load.
    /// </summary>
    private string streamingAssetsURL;
    /// <summary>
    /// The same location as a file-system path, read only by GetStreamAssetsPath.
    /// </summary>
    private string streamingAssetsPath;
    /// <summary>
    /// StartLoad raises this before a local load and lowers it when that load ends, so it never
    /// exceeds maxLoadFromFileCount.
    /// </summary>
    private int loadingFromFileCount;//从本地加载的Package数量

    #region Unity methods
    void Awake()
    {
        // Both bases are built in the same order (root, bundle folder, platform folder), so a
        // default bundle URL is this base plus the bundle name.
        streamingAssetsURL = Path.Combine(Utils.GetStreamingAssetsURL(), Config.AssetBundlePath);
        streamingAssetsURL = Path.Combine(streamingAssetsURL, Utils.GetPlatformFolder());

        streamingAssetsPath = Path.Combine(Utils.GetStreamingAssetsPath(), Config.AssetBundlePath);
        streamingAssetsPath = Path.Combine(streamingAssetsPath, Utils.GetPlatformFolder());

        // On iOS the version string comes from IOSNative instead of Application.version.
        if (Application.platform == RuntimePlatform.IPhonePlayer)
            versionConst = Utils.GetVersionCode(IOSNative.GetVersion());
        else
            versionConst = Utils.GetVersionCode(Application.version);
        // Example: a version code of 123 with Config.DebugVersion 4 gives versionConst 1234.
        versionConst = versionConst * 10 + Config.DebugVersion;
    }

    void Update()
    {
        // 更新下载进度。
        for (int i = 0; i < mInProgressOperations.Count; )
        {
            var operation = mInProgressOperations[i];
            // GetLoaded stays null until the bundle and every dependency recorded for it are
            // loaded.
            operation.assetBundle = GetLoaded( operation.assetBundleName);
            operation.progress = GetProgress(operation.assetBundleName);
            // A failed load also ends at progress 1, so failed operations are dropped here too,
            // with error already set by StartLoad. The index advances only when nothing is
            // removed, so RemoveAt does not skip the next operation.
            if (operation.progress == 1f)
                mInProgressOperations.RemoveAt(i);
            else
              i++;
        }

        // Every 299th frame at most one parked bundle is released, so Unload(true) calls are
        // spread over time.
        if (Time.frameCount % 299 == 0)
        {
            string unloadKey = string.Empty;
            var enumerator = mUnloadedAssetBundles.GetEnumerator();
            while (enumerator.MoveNext())
            {
                // The first parked bundle in dictionary order that nobody references is chosen.
                if (GetReferencedCount(enumerator.Current.Key) <= 0)
                {
                    unloadKey = enumerator.Current.Key;
                    break;
                }
            }
            // The key is chosen while enumerating and the bundle is removed only afterwards,
            // because changing the dictionary during enumeration invalidates the enumerator.
            if (!string.IsNullOrEmpty(unloadKey))
            {
                AssetBundle assetBundle = null;
                if (mUnloadedAssetBundles.TryGetValue(unloadKey, out assetBundle))
                {
                    // Unload(true) also destroys the objects that were loaded from the bundle.
                    assetBundle.Unload(true);
                    mUnloadedAssetBundles.Remove(unloadKey);
                    if (Debug.enabled)
                        Debug.Log("UpdateUnload:" + unloadKey);
                }
            }
        }
    }

    void OnDestroy()
    {
        foreach (var ab in mLoadedAssetBundles)
        {
            // Unload(false) keeps objects already loaded from each bundle alive.
            ab.Value.Unload(false);
        }

        mAssetBundleURLs.Clear();
        mLoadedAssetBundles.Clear();
        mInProgressOperations.Clear();
        mDependencies.Clear();
        mReferencedCounts.Clear();
        mAllProgress.Clear();
    }

    #endregion

    #region public methods

    public void SetURL(string assetBundleName, string url)
    {
        // Replaces any earlier URL, including a streaming-assets default cached by
        // GetAssetBundleURL.
        mAssetBundleURLs[assetBundleName] = url;
    }

    public void SetMaxLoadFromFileCount(int value)
    {
        // Values below 1 are raised to 1, so at least one local load can run.
        maxLoadFromFileCount = Mathf.Max(1, value);
    }

    public IEnumerator LoadManifest()
    {
        int retryTime = 3;

        // Try to load the manifest, retry 3 times
        while (manifest == null && retryTime-- > 0)
        {
            // The manifest bundle is named after the platform folder and loaded with isManifest,
            // so no dependencies are looked up. Each attempt adds one reference to it, and the
            // loop stops once the manifest is set or after three attempts.
            AssetBundleOperation operation = Load(Utils.GetPlatformFolder(), true);
            // Yielding waits until Update sees progress 1, which also happens on failure;
            // assetBundle is then null and the loop tries again.
            yield return operation;

            var assetBundle = operation.assetBundle;
            if (assetBundle != null)
                manifest = assetBundle.LoadAsset<AssetBundleManifest>("AssetBundleManifest");
        }
    }

    /// <summary>
    /// Returns the bundle only when it and every dependency recorded in mDependencies are in
    /// mLoadedAssetBundles, and null otherwise.
    /// </summary>
    public AssetBundle GetLoaded(string assetBundleName)
    {
        AssetBundle assetBundle = null;
        mLoadedAssetBundles.TryGetValue(assetBundleName, out assetBundle);
        if (assetBundle == null)
            return null;

        // No dependencies are recorded, only the bundle itself is required.
        string[] dependencies = null;
        if (!mDependencies.TryGetValue(assetBundleName, out dependencies))
            return assetBundle;

        // Make sure all dependencies are loaded
        foreach (var dependency in dependencies)
        {
            AssetBundle depAssetBundle;
            mLoadedAssetBundles.TryGetValue(dependency, out depAssetBundle);
            if (depAssetBundle == null)
                return null;
        }
        return assetBundle;
    }

    // Load the given bundle and its dependencies.
    public AssetBundleOperation Load(string assetBundleName, bool isManifest = false)
    {
        // LoadInternal runs for the bundle and then once per dependency, so each of them gains one
        // reference per Load call and needs one matching Unload.
        LoadInternal(assetBundleName, isManifest);
        if (!isManifest)
            LoadDependencies(assetBundleName);

        // A new operation is returned on every call, even for a bundle that is already loaded;
        // Update completes that operation on its next pass.
        var operation = new AssetBundleOperation(assetBundleName);
        mInProgressOperations.Add(operation);
        return operation;
    }

    void LoadInternal(string assetBundleName, bool isManifest)
    {
        // The count is raised before any early return, so a Load of an already loaded bundle still
        // needs its own Unload.
        ModifyReferencedCount(assetBundleName, 1);

        AssetBundle assetBundle = null;
        if (mLoadedAssetBundles.TryGetValue(assetBundleName, out assetBundle))
            return;

        // A parked bundle is moved back to the loaded set without downloading and is marked
        // complete.
        if (mUnloadedAssetBundles.TryGetValue(assetBundleName, out assetBundle))
        {
            mUnloadedAssetBundles.Remove(assetBundleName);
            mLoadedAssetBundles.Add(assetBundleName, assetBundle);
            SetProgress(assetBundleName, 1f);
            return;
        }

        float progress = 0;
        // A progress entry below 1 means a StartLoad for this name is still running, so no second
        // download starts. An entry of 1 with nothing loaded means the earlier load failed or was
        // discarded, so the load starts again.
        if (mAllProgress.TryGetValue(assetBundleName, out progress) && progress != 1f)
            return;

        string url = GetAssetBundleURL(assetBundleName);
        StartCoroutine(StartLoad(assetBundleName, url));
    }

    void LoadDependencies(string assetBundleName)
    {
        // Without a manifest, no dependencies are recorded or loaded.
        if (manifest == null)
        {
            return;
        }

        // Get dependecies from the AssetBundleManifest object..
        string[] dependencies = null;
        // Dependencies are fetched from the manifest once per bundle and then cached. A bundle
        // with none gets no entry, so GetLoaded and GetProgress treat it as standalone.
        if (!mDependencies.TryGetValue(assetBundleName, out dependencies))
        {
            dependencies = manifest.GetAllDependencies(assetBundleName);
            if (dependencies.Length == 0)
                return;

            mDependencies.Add(assetBundleName, dependencies);
        }

        // GetAllDependencies already returns the full transitive list, so each dependency is
        // loaded without expanding its own dependencies.
        for (int i = 0; i < dependencies.Length; i++)
            LoadInternal(dependencies[i], false);
    }

    #endregion

    #region private methods

    // Loads an AssetBundle from the given URL
    private IEnumerator StartLoad(string assetBundleName, string url)
    {
        Debug.Log("Load AssetBundle:" + url);
        // Progress 0 is recorded before any waiting, so LoadInternal sees this load as in flight.
        SetProgress(assetBundleName, 0f);

        float startTime = Time.time;
        // A URL already cached for versionConst, or one under streaming assets, counts as a local
        // load and waits for a free slot. Remote downloads are not throttled.
        bool isLoadFromFile = Caching.IsVersionCached(url, versionConst) || url.StartsWith(streamingAssetsURL);
        if (isLoadFromFile)
        {
            while (loadingFromFileCount >= maxLoadFromFileCount)
                yield return 0;
            loadingFromFileCount++;
        }

        float startLoadTime = Time.time;

        WWW www = null;
        // Streaming-assets bundles skip the cache unless Config.CachePackedAssetBundle is set;
        // every other URL goes through LoadFromCacheOrDownload keyed by versionConst.
        if (url.StartsWith(streamingAssetsURL))
        {
            if (Config.CachePackedAssetBundle == false)
                www = new WWW(url);
            else
                www = WWW.LoadFromCacheOrDownload(url, versionConst);
        }
        else
        {
            www = WWW.LoadFromCacheOrDownload(url, versionConst);
        }

        while (!www.isDone)
        {
            // Progress is capped just below 1 while the request runs, so only the finished request
            // records 1 and Update cannot complete operations early.
            SetProgress(assetBundleName, Mathf.Clamp(www.progress, 0f, 0.9999f));
            yield return 0;
        }
        SetProgress(assetBundleName, 1f);

        // The first pending operation with this name receives the error text, and the loop then
        // stops.
        if (!string.IsNullOrEmpty(www.error) || www.assetBundle == null)
        {
            foreach (var operation in mInProgressOperations)
            {
                if (operation.assetBundleName == assetBundleName)
                {
                    operation.error = string.IsNullOrEmpty(www.error) ? "AssetBundle is null." : www.error;
                    Debug.LogError("Load AssetBundle error. AssetBundleName:" + assetBundleName + " Error:" + operation.error);
                    Debug.Log(www.url);
                    break;
                }
            }

            // The local-load slot is released on both the failure and the success path, so loads
            // waiting at the slot check can go on.
            if (isLoadFromFile && loadingFromFileCount > 0)
                loadingFromFileCount--;

            www.Dispose();
        }
        else
        {
            // If the reference count is 0, the dependency package does not need to be loaded.
            if (GetReferencedCount(assetBundleName) <= 0)
                www.assetBundle.Unload(false);
            else
                mLoadedAssetBundles.Add(assetBundleName, www.assetBundle);

            if (isLoadFromFile && loadingFromFileCount > 0)
                loadingFromFileCount--;

            www.Dispose();
            if (Debug.enabled)
                Debug.Log(string.Format("Load AssetBundle success. {0} WaitTime: {1}; LoadTime:{2}", assetBundleName, (startLoadTime - startTime).ToString("F4"), (Time.time - startLoadTime).ToString("F4")));
        }
    }

    public float GetProgress(string assetBundleName)
    {
        float progress = 0f;
        // A bundle whose dependencies are all loaded counts as exactly 1.
        AssetBundle assetBundle = GetLoaded(assetBundleName);
        if (assetBundle != null)
        {
            progress = 1f;
        }
        else
        {
            float progress_1 = 0f;
            // A name with no progress entry counts as 0.
            mAllProgress.TryGetValue(assetBundleName, out progress_1);
            progress += progress_1;

            string[] dependencies = null;
            if (mDependencies.TryGetValue(assetBundleName, out dependencies) && dependencies != null)
            {
                int count = dependencies.Length;
                for (int i = 0; i < count; i++)
                {
                    progress_1 = 0f;
                    mAllProgress.TryGetValue(dependencies[i], out progress_1);
                    progress += progress_1;
                }
                // Average of the bundle and its dependencies. Example: the bundle at 1 with
                // dependencies at 0.5 and 0 gives (1 + 0.5 + 0) / 3 = 0.5. Without recorded
                // dependencies the bundle's own value is returned undivided.
                progress /= (count + 1);
            }
        }
        return progress;
    }

    void SetProgress(string assetBundleName, float progress)
    {
        // Values are clamped to the range 0 to 1.
        mAllProgress[assetBundleName] = Mathf.Clamp01(progress);
    }

    public void Unload(string assetBundleName, bool unloadAllLoadedObjects)
    {
        // Mirrors Load by removing one reference from the bundle and one from each recorded
        // dependency.
        UnloadInternal(assetBundleName, unloadAllLoadedObjects);
        UnloadDependencies(assetBundleName, unloadAllLoadedObjects);
    }

    public bool IsCached(string assetBundleName)
    {
        string url = GetAssetBundleURL(assetBundleName);
        bool result;

        // Packed bundles are checked against the user's stored version code and all other bundles
        // against versionConst, using the URL that Load would use.
        if (Island.IsPackedAssetBundle(assetBundleName))
            result = Caching.IsVersionCached(url, Global.userData.versionCode);
        else
            result = Caching.IsVersionCached(url, versionConst);
        return result;
    }

    void UnloadDependencies(string assetBundleName, bool unloadAllLoadedObjects)
    {
        string[] dependencies = null;
        // A bundle with no recorded dependencies releases only itself.
        if (!mDependencies.TryGetValue(assetBundleName, out dependencies))
            return;

        foreach (var dependency in dependencies)
            UnloadInternal(dependency, unloadAllLoadedObjects);
    }

    void UnloadInternal(string assetBundleName, bool unloadAllLoadedObjects)
    {
        // The count never drops below 0, so extra Unload calls leave it at 0.
        ModifyReferencedCount(assetBundleName, -1);
        //如果没有引用则销毁
        if (GetReferencedCount(assetBundleName) <= 0)
        {
            AssetBundle assetBundle = null;
            if (mLoadedAssetBundles.TryGetValue(assetBundleName, out assetBundle))
            {
                if (Debug.enabled)
                    Debug.Log("UnloadInternal:" + assetBundleName);
                // With unloadAllLoadedObjects and no recorded dependencies, the bundle is parked
                // so that a Load before Update releases it can reuse it. In every other case it is
                // unloaded now.
                if (unloadAllLoadedObjects && mDependencies.ContainsKey(assetBundleName) == false)
                    mUnloadedAssetBundles[assetBundleName] = assetBundle;
                else
                    assetBundle.Unload(unloadAllLoadedObjects);
                // On either path the bundle leaves mLoadedAssetBundles, so GetLoaded returns null
                // for it.
                mLoadedAssetBundles.Remove(assetBundleName);
            }
        }
    }

    void ModifyReferencedCount(string assetBundleName, int delta)
    {
        int count = 0;
        if (!mReferencedCounts.TryGetValue(assetBundleName, out count))
            count = 0;

        // Example: a count of 1 with delta -2 is stored as 0, not -1.
        mReferencedCounts[assetBundleName] = Mathf.Max(0, count + delta);
    }

    #endregion

    #region utils

    public int GetReferencedCount(string assetBundleName)
    {
        // A name that was never loaded reports 0.
        return mReferencedCounts.ContainsKey(assetBundleName) ? mReferencedCounts[assetBundleName] : 0;
    }

    public string GetAssetBundleURL(string assetBundleName)
    {
        string url;
        // The first lookup for a name with no URL caches the streaming-assets URL; only a later
        // SetURL replaces it.
        if (!mAssetBundleURLs.TryGetValue(assetBundleName, out url))
        {
            url = GetStreamAssetsURL(assetBundleName);
            mAssetBundleURLs[assetBundleName] = url;
        }
        return url;
    }

    public string GetStreamAssetsURL(string assetBundleName)
    {
        return Path.Combine(streamingAssetsURL, assetBundleName);
    }

    public string GetStreamAssetsPath(string assetBundleName)
    {
        return Path.Combine(streamingAssetsPath, assetBundleName);
    }

    #endregion
}
