/*
 * Static front end over one AssetBundleLoader that reads a JSON bundle configuration and turns it
 * into per-island and per-scene bundle names and download URLs. ParseIslandAssets runs once, until
 * UnloadIslandAssets clears the initialized flag. It fetches the config through a CacheFile
 * component and removes bundles listed for update from Config.PackedAssetBundles. It then fills
 * islandAssets and scenesAssets and registers a remote URL for each bundle that is not packed.
 * Load, GetLoaded and Unload forward to the loader, which is created lazily on a persistent
 * GameObject; a bundle name is its file name cut at the last hyphen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using System.IO;
using UnityEngine;

/// <summary>
/// 说明：AssetBundle管理器。
/// 包括：初始化读取配置文件，
/// </summary>
public class AssetBundleManager
{
    /// <summary>
    /// Keyed by island id. An entry is added only when its id is new, and UnloadIslandAssets
    /// empties the map.
    /// </summary>
    public static Dictionary<int, IslandAsset> islandAssets = new Dictionary<int, IslandAsset>();    //岛屿配置列表
    public static Dictionary<int, ScenesAssets> scenesAssets = new Dictionary<int, ScenesAssets>();  //通用场景配置列表

    private static AssetBundleLoader mLoader;   //ab包加载器
    /// <summary>
    /// Set only at the end of a full parse; if the config cannot be read it stays false, so the
    /// next call parses again.
    /// </summary>
    private static bool mIsInitialized = false; //标记初始化过

    /// <summary>
    /// 初始化 AssetBundle 配置文件。
    /// </summary>
    public static IEnumerator ParseIslandAssets(string configFileName)
    {
        // Once a full parse has finished, later calls return at once.
        if (mIsInitialized)
            yield break;

        #region 设置缓存文件存储总大小
        // http://docs.unity3d.com/ScriptReference/Caching-maximumAvailableDiskSpace.html
        Caching.maximumAvailableDiskSpace = Config.MaximumAvailableDiskSpace;
        #endregion

        #region 解析AB配置文件


        // Remote config address: base URL, bundle folder, platform folder, then the file name,
        // which is the same layout SetURL uses for bundles.
        string url = Global.AssetBundleBaseUrl + Config.AssetBundlePath + "/" + Utils.GetPlatformFolder() + "/" + configFileName;


        // CacheFile lives on its own GameObject that is kept across scene loads, and its Request
        // is awaited before data is read.
        GameObject cacheFileObj = new GameObject("CacheFile");
        UnityEngine.Object.DontDestroyOnLoad(cacheFileObj);
        CacheFile cacheFileLoad = cacheFileObj.AddComponent<CacheFile>();
        cacheFileLoad.Init(Config.AssetBundlesConfig, configFileName, url);
        yield return cacheFileLoad.Request();

        JsonData json = cacheFileLoad.data;
        // If no config data could be obtained, parsing stops and mIsInitialized is not set.
        if (json == null)
        {
            yield break;
        }
        Debug.Log("[AssetBundle]: 当前为远程模式,Global.AssetBaseUrl: " + Global.AssetBundleBaseUrl);

        //设置场景最大值
        var configMaxisLandid = cacheFileLoad.GetConfigMaxisLandid();
        // The user's max island id can be lowered to the config's maximum but is never raised.
        if (configMaxisLandid < Global.userData.maxIslandId)
            Global.userData.maxIslandId = configMaxisLandid;

        // The update object maps version strings to comma-separated file names; the list for the
        // user's current version is turned into bundle names.
        string updateText = JsonUtils.GetString(JsonUtils.GetJson(json, "update"), Global.userData.version, string.Empty);
        if (!string.IsNullOrEmpty(updateText))
        {
            string[] updateAssetBundles = updateText.Split(',');
            if (updateAssetBundles != null && updateAssetBundles.Length > 0)
            {
                for (int i = 0; i < updateAssetBundles.Length; i++)
                    updateAssetBundles[i] = GetAssetBundleNameByFileName(updateAssetBundles[i].Trim());

                List<string> packedAssetBundles = new List<string>();
                // Packed bundles named in the update list are dropped from
                // Config.PackedAssetBundles, so NeedDownload no longer exempts them.
                foreach (string assetBundleName in Config.PackedAssetBundles)
                {
                    //不在更新列表里的预设包资源才保留。
                    if (Array.IndexOf<string>(updateAssetBundles, assetBundleName) < 0)
                        packedAssetBundles.Add(assetBundleName);
                }
                Config.PackedAssetBundles = packedAssetBundles.ToArray();
            }
        }

        JsonData island = JsonUtils.GetJson(json, "island");
        int count = island.Count;
        // The loop runs to the larger of the config entry count and the user's max island id.
        // Islands beyond the config reuse the last entry's files with id i + 1. Example: 3 entries
        // and maxIslandId 5 take ids 1 to 3 from the config and build ids 4 and 5 from the third
        // entry.
        for (int i = 0; i < count || i < Global.userData.maxIslandId; i++)
        {
            JsonData item = island[i < count ? i : (count - 1)];
            string islandFileName = JsonUtils.GetString(item, "island", string.Empty);
            string uiIslandFileName = JsonUtils.GetString(item, "ui_island", string.Empty);
            string wheelFileName = JsonUtils.GetString(item, "wheel", string.Empty);
            string mapFileName = JsonUtils.GetString(item, "map", string.Empty);

            IslandAsset islandAsset = new IslandAsset();
            islandAsset.islandId = i < count ? JsonUtils.GetInt(item, "id", 0) : i + 1;
            // The name comes from the current language key when the item has it, and from the name
            // key otherwise.
            islandAsset.islandName = JsonUtils.GetString(item, item.Keys.Contains(Language.CurrentLanguage) ? Language.CurrentLanguage : "name", string.Empty);
            islandAsset.islandAssetBundle = GetAssetBundleNameByFileName(islandFileName);
            islandAsset.uiIslandAssetBundle = GetAssetBundleNameByFileName(uiIslandFileName);
            islandAsset.wheelAssetBundle = GetAssetBundleNameByFileName(wheelFileName);
            islandAsset.mapAssetBundle = GetAssetBundleNameByFileName(mapFileName);

            //广告摄像机背景
            islandAsset.shadowIndex = JsonUtils.GetInt(item, "shadowIndex", 0);
            //通用场景
            islandAsset.sceneIndex = JsonUtils.GetInt(item, "sceneIndex", 1);

            // Duplicate ids are logged and skipped, so the first entry keeps its asset and its
            // URLs.
            if (islandAssets.ContainsKey(islandAsset.islandId))
                Debug.LogError("IslandID Repeat:" + islandAsset.islandId);
            else
            {
                islandAssets.Add(islandAsset.islandId, islandAsset);
                SetURL(islandAsset.islandAssetBundle, islandFileName);
                SetURL(islandAsset.uiIslandAssetBundle, uiIslandFileName);
                SetURL(islandAsset.wheelAssetBundle, wheelFileName);
                SetURL(islandAsset.mapAssetBundle, mapFileName);
            }
        }
        // The audio bundle's file name is read from a top-level key named after
        // Config.AudioAssetBundle.
        SetURL(Config.AudioAssetBundle, JsonUtils.GetString(json, Config.AudioAssetBundle, string.Empty));

        #region Scene
        JsonData mapScene = JsonUtils.GetJson(json, "scene");
        count = mapScene.Count;
        for (int i = 0; i < count; i++)
        {
            JsonData item = mapScene[(i < count ? i : (count - 1))];
            ScenesAssets sceneAsset = new ScenesAssets();
            sceneAsset.sceneId = i < count ? JsonUtils.GetInt(item, "id", 0) : (i + 1);

            string mapSceneFileName = JsonUtils.GetString(item, "map_scene", string.Empty);
            sceneAsset.mapSceneAssetBundle = GetAssetBundleNameByFileName(mapSceneFileName);

            string mainSceneFileName = JsonUtils.GetString(item, "main_scene", string.Empty);
            sceneAsset.mainSceneAssetBundle = GetAssetBundleNameByFileName(mainSceneFileName);

            // A scene id that is already present is skipped without logging.
            if (
                !scenesAssets.ContainsKey(sceneAsset.sceneId))
            {
                scenesAssets.Add(sceneAsset.sceneId, sceneAsset);
                SetURL(sceneAsset.mapSceneAssetBundle, mapSceneFileName);
                SetURL(sceneAsset.mainSceneAssetBundle, mainSceneFileName);
            }
        }
        #endregion


        #endregion

        mIsInitialized = true;
    }

    /// <summary>
    /// 游戏内更新服务器资源后调用。动态添加AssetBundle地址信息。
    /// </summary>
    /// <param name="fileName"></param>
    /// <returns></returns>
    public static string AddAssetBundle(string fileName)
    {
        // Registers the remote URL for the derived name, unless that name is a packed bundle, and
        // returns the name.
        string assetBundleName = GetAssetBundleNameByFileName(fileName);
        SetURL(assetBundleName, fileName, true);
        return assetBundleName;
    }

    public static bool isInitialized { get { return mIsInitialized; } }
    /// <summary>
    /// AssetBundleLoader单例
    /// </summary>
    public static AssetBundleLoader loader
    {
        get
        {
            // Created on first access and kept across scenes. Every static member that touches the
            // loader goes through this property, so any of them may create it.
            if (mLoader == null)
            {
                GameObject go = new GameObject(typeof(AssetBundleLoader).ToString());
                UnityEngine.Object.DontDestroyOnLoad(go);
                mLoader = go.AddComponent<AssetBundleLoader>();
            }
            return mLoader;
        }
    }

    /// <summary>
    /// Always reports false, and assigning a value has no effect.
    /// </summary>
    public static bool SimulateAssetBundleInEditor { get { return false; } set { } }

    /// <summary>
    /// ab未下载完成时，需要退出当前岛屿时
    /// </summary>
    public static void UnloadIslandAssets()
    {
        // Clearing the flag lets the next ParseIslandAssets rebuild both maps.
        mIsInitialized = false;

        #region 设置加载器各个资源引用数据
        foreach (IslandAsset island in islandAssets.Values)
        {
            //清除岛屿表现资源
            int referencedCount = loader.GetReferencedCount(island.islandAssetBundle);
            // Unload runs once per current reference, bringing the count to 0. With
            // unloadAllLoadedObjects true, bundles without recorded dependencies are parked for
            // the loader's Update to release, and dependencies also lose one reference per call.
            for (int i = 0; i < referencedCount; i++)
                loader.Unload(island.islandAssetBundle, true);

            //清除岛屿地图预制体引用
            referencedCount = loader.GetReferencedCount(island.mapAssetBundle);
            for (int i = 0; i < referencedCount; i++)
                loader.Unload(island.mapAssetBundle, true);

            //清除岛屿ui资源
            referencedCount = loader.GetReferencedCount(island.uiIslandAssetBundle);
            for (int i = 0; i < referencedCount; i++)
                loader.Unload(island.uiIslandAssetBundle, true);

            //清除岛屿转盘背景资源
            referencedCount = loader.GetReferencedCount(island.wheelAssetBundle);
            for (int i = 0; i < referencedCount; i++)
                loader.Unload(island.wheelAssetBundle, true);
        }
        islandAssets.Clear();


        // For scenes only the main scene bundle is released; map scene bundles keep their
        // references.
        foreach (ScenesAssets scenes in scenesAssets.Values)
        {
            int referencedCount2 = loader.GetReferencedCount(scenes.mainSceneAssetBundle);
            for (int i = 0; i < referencedCount2; i++)
                loader.Unload(scenes.mainSceneAssetBundle, true);
        }
        scenesAssets.Clear();
        #endregion
    }

    /// <summary>
    /// 保存下载内表的AB资源配置文件
    /// </summary>
    private static void SaveConfig(JsonData json)
    {
        string path;
        // In the editor the config is written into two project folders; on a device it goes to a
        // Config folder under persistentDataPath.
        if (Utils.IsUnityEditor())
        {
            path = Environment.CurrentDirectory.Replace("\\", "/") + "/Assets/Resources/Config/" + Config.AssetBundlesConfig;
            FileEx.WriteAllText(path, JsonMapper.ToJson(json), System.Text.Encoding.UTF8);
            path = Environment.CurrentDirectory.Replace("\\", "/") + string.Format("/Assets/Exportables/Config/{0}/{1}", Global.platform.ToString(), Config.AssetBundlesConfig);
            FileEx.WriteAllText(path, JsonMapper.ToJson(json), System.Text.Encoding.UTF8);
        }
        else
        {
            path = Path.Combine(Application.persistentDataPath, "Config");
            path = Path.Combine(path, Config.AssetBundlesConfig);
            FileEx.WriteAllText(path, JsonMapper.ToJson(json), System.Text.Encoding.UTF8);
        }
        Debug.Log(string.Format("[AssetBundle] Config file has saved to {0}", path));
    }

    /// <summary>
    /// 检查岛屿资源是否已经在本地下载过了
    /// </summary>
    /// <param name="assetBundleName"></param>
    /// <returns></returns>
    public static bool IsCached(string assetBundleName)
    { return loader.IsCached(assetBundleName); }

    /// <summary>
    /// 当本地未下载过，且不属于预制ab包，则需要下载
    /// </summary>
    /// <param name="assetBundleName"></param>
    /// <returns></returns>
    public static bool NeedDownload(string assetBundleName)
    {
        // True only when the bundle is missing from the packed list and is not in the cache.
        return Array.IndexOf<string>(Config.PackedAssetBundles, assetBundleName) < 0 && IsCached(assetBundleName) == false;
    }

    /// <summary>
    /// 获取ab资源的权重
    /// </summary>
    /// <param name="assetBundleName"></param>
    /// <returns></returns>
    public static float GetWeight(string assetBundleName)
    {
        // The first matching prefix sets the base weight, and an unmatched name weighs 0. An
        // uncached bundle is multiplied by 1.5 if packed and by 3 otherwise. Example: an uncached,
        // unpacked island_2 gives 6 × 3 = 18.
        float weight = 0;
        if (assetBundleName.StartsWith("island_"))
            weight = 6;
        else if (assetBundleName.StartsWith("ui_island_"))
            weight = 2;
        else if (assetBundleName.StartsWith("wheel_"))
            weight = 2;
        else if (assetBundleName.StartsWith("main_scene_"))
            weight = 2;
        else if (assetBundleName.StartsWith("map_"))
            weight = 1;
        if (!IsCached(assetBundleName))
            weight *= Island.IsPackedAssetBundle(assetBundleName) ? 1.5f : 3;
        return weight;
    }

    private static string GetAssetBundleNameByFileName(string fileName)
    {
        // Example: island_2-abc gives island_2, and a name with no hyphen is returned unchanged.
        int index = fileName.LastIndexOf("-");
        return index < 0 ? fileName : fileName.Substring(0, index);
    }

    private static void SetURL(string assetBundleName, string fileName, bool isManifest = false)
    {
        // Packed bundles get no remote URL here, so unless one was set earlier the loader uses its
        // streaming-assets default.
        if (!Island.IsPackedAssetBundle(assetBundleName))
            loader.SetURL(assetBundleName, Global.AssetBundleBaseUrl + Config.AssetBundlePath + "/" + Utils.GetPlatformFolder() + "/" + fileName);
    }

    /// <summary>
    /// 根据资源名加载资源。
    /// </summary>
    /// <param name="assetBundleName"></param>
    /// <returns></returns>
    public static AssetBundleOperation Load(string assetBundleName)
    {
        // Passing false makes the loader also load the bundle's dependencies whenever the manifest
        // is known.
        return loader.Load(assetBundleName, false);
    }

    /// <summary>
    /// 传入资源名，获取已经加载完成的资源。
    /// </summary>
    /// <param name="assetBundleName"></param>
    /// <returns></returns>
    public static AssetBundle GetLoaded(string assetBundleName)
    {
        return loader.GetLoaded(assetBundleName);
    }

    /// <summary>
    /// 传入资源名称，指示卸掉资源
    /// </summary>
    /// <param name="assetBundleName"></param>
    /// <param name="unloadAllLoadedObjects"></param>
    public static void Unload(string assetBundleName, bool unloadAllLoadedObjects = true)
    {
        // The default unloadAllLoadedObjects of true means a bundle with no recorded dependencies
        // is parked instead of being unloaded at once.
        loader.Unload(assetBundleName, unloadAllLoadedObjects);
    }
}
