/*
 * Holds build-wide constants plus values that depend on Global.platform, which the static
 * constructor picks once, when Config is first used. Each branch sets the server URLs, the iOS app
 * id, the packed asset bundle list, Base64EncodedPublicKey, TimeZone and BuglyAppId, and several
 * branches share values. Readonly fields can't change after that, while PackedAssetBundles,
 * TimeZone, DefaultTimeout and the other non-readonly statics can still be assigned elsewhere.
 */
using UnityEngine;

public static class Config {

    public readonly static string AndroidDebugVersion = "1.3.1";
    /// <summary>
    /// CacheFile appends this to the app version as "&lt;version&gt;.&lt;DebugVersion&gt;", so
    /// changing it makes GetLocalConfigInfo discard persistent config copies.
    /// </summary>
    public readonly static int DebugVersion = 8;
    public readonly static int TargetFrameRate = 45;

    public readonly static string AssetBundlePath = "AssetBundles";
    public readonly static string AssetBundlesConfig = "AssetBundlesConfig.json";

    public readonly static string AudioAssetBundle = "audio";
    public readonly static string GameAssetsDirectory = "Assets/Exportables/Assets/";

    /// <summary>
    /// Null by its declaration; the static constructor points it at one of the arrays below, and it
    /// stays null when Global.platform matches no branch.
    /// </summary>
    public static string[] PackedAssetBundles;

    /// <summary>
    /// An empty array gives PackedAssetBundles no names on the platform that selects it.
    /// </summary>
    public static string[] BraroliaPackedAssetBundles = new string[]{

    }; 

    /// <summary>
    /// Holds the same twenty names as the next array.
    /// </summary>
    public static string[] OasisPackedAssetBundles = new string[]{
        "map_1",
        "map_2",
        "island_1",
        "island_2",
        "island_3",
        "ui_island_1",
        "ui_island_2",
        "wheel_1",
        "wheel_2",
        "map_scene_1",
        "map_scene_2",
        "map_scene_3",
        "map_scene_4",
        "map_scene_5",
        "map_scene_6",
        "main_scene_1",
        "main_scene_2",
        "main_scene_3",
        "main_scene_4",
        "main_scene_5"
    };

    public static string[] TencentPackedAssetBundles = new string[]{
        "map_1",
        "map_2",
        "island_1",
        "island_2",
        "island_3",
        "ui_island_1",
        "ui_island_2",
        "wheel_1",
        "wheel_2",
        "map_scene_1",
        "map_scene_2",
        "map_scene_3",
        "map_scene_4",
        "map_scene_5",
        "map_scene_6",
        "main_scene_1",
        "main_scene_2",
        "main_scene_3",
        "main_scene_4",
        "main_scene_5"
    };
    public static string[] IxnelixPackedAssetBundles = new string[]{

    };

    public static string[] TalviTecPackedAssetBundles = new string[]{

    };

    public static string[] OneStorePackedAssetBundles = new string[]{
        
    };
    public readonly static bool UseManifest = true;

    public readonly static bool BackedGI = false;
    public readonly static bool UseOasisSDK = false;

    public readonly static float MainUITweenDuration = 0.4f;

    /// <summary>
    /// 超时重新连接时间, 10mins
    /// </summary>
    public readonly static double ReloginTime = 600d;

    /// <summary>
    /// 服务器协议请求时间, 3mins
    /// </summary>
    public readonly static double UpdateTime = 180d;

    /// <summary>
    /// 缓存限额，200MB
    /// </summary>
    public readonly static long MaximumAvailableDiskSpace = 200 * 1024 * 1024; 
    public readonly static int MaxIslandCacheCount = 0;
    public readonly static bool OnlyCahcePackedIsland = true;
    public readonly static bool CachePackedAssetBundle = true;

    /// <summary>
    /// Unlike the other timeouts here, this one isn't readonly, so it can be changed at runtime.
    /// </summary>
    public static float DefaultTimeout = 10f;

    public readonly static float LoginTimeout = 12f;

    /// <summary>
    /// Seconds CacheFile allows for each config download, timed with Time.time; reaching the limit
    /// ends the load coroutine instead of retrying.
    /// </summary>
    public readonly static float LoadBundleConfigTimeout = 10f;

    public readonly static bool FriendEnabled = true;

    public readonly static bool ShareEnabled = true;

    public static int InvitableFriendMaxCount = 300;

    public static int HeadCount = 21;

    public readonly static string UserDataKey = "USER_DATA_KEY_PLACEHOLDER";

    /// <summary>
    /// Assigned only in the static constructor, so it stays null when no branch matches; the same
    /// holds for CgiBaseUrl, CgiBaseIpUrl and iOSAppId.
    /// </summary>
    public readonly static string Base64EncodedPublicKey;

    public static int TimeZone;

    public readonly static string CgiBaseUrl;

    public readonly static string CgiBaseIpUrl;

    public readonly static string iOSAppId;

    /// <summary>
    /// The initializer runs before the static constructor, so string.Empty remains when no branch
    /// matches; the branches overwrite it according to Application.platform.
    /// </summary>
    public readonly static string BuglyAppId = string.Empty;


    /// <summary>
    /// Runs once, before Config is first used, so Global.platform must hold its final value by
    /// then; a later change to it does not change these fields.
    /// </summary>
    static Config()
    {
        if (Global.platform == Platform.Oasis)
        {
            CgiBaseUrl = "http://server-a.example/sharkboom/m/";
            CgiBaseIpUrl = "http://server-a.example/sharkboom/m/";
            // In this branch the iOS app id depends on OasisDelegate.isSpam.
            if (OasisDelegate.isSpam)
            {
                iOSAppId = "IOS_APP_ID_1";
            }
            else {
                iOSAppId = "IOS_APP_ID_2";
            }

            PackedAssetBundles = OasisPackedAssetBundles;
            Base64EncodedPublicKey = "PUBLIC_KEY_PLACEHOLDER_1";
            TimeZone = 1;
            // The id is chosen by runtime: one for iPhone, one for Android, and empty for anything
            // else, including the editor.
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                BuglyAppId = "BUGLY_APP_ID_1";
            }
            else if (Application.platform == RuntimePlatform.Android)
            {
                BuglyAppId = "BUGLY_APP_ID_2";
            }
            else
            {
                BuglyAppId = string.Empty;
            }
        }
        else if (Global.platform == Platform.Tencent)
        {
            CgiBaseUrl = "http://server-b.example/islandwg/m/";
            CgiBaseIpUrl = "http://server-b.example/islandwg/m/";
            iOSAppId = "IOS_APP_ID_3";
			PackedAssetBundles = TencentPackedAssetBundles;
            // This branch leaves the key and BuglyAppId empty on every runtime.
            Base64EncodedPublicKey = string.Empty;
            BuglyAppId = string.Empty;
            TimeZone = 8;
        }
        else if (Global.platform == Platform.Ixnelix)
        {
            CgiBaseUrl = "http://server-c.example/islanden/m/";
            // Only in this branch does CgiBaseIpUrl get a value different from CgiBaseUrl.
            CgiBaseIpUrl = "http://203.0.113.10/islanden/m/";
            iOSAppId = "IOS_APP_ID_4";
			PackedAssetBundles = IxnelixPackedAssetBundles;
			Base64EncodedPublicKey = "PUBLIC_KEY_PLACEHOLDER_2";
			TimeZone = 1;
            // iPhone gets no id here; only Android gets one.
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                BuglyAppId = string.Empty;
            }
            else if (Application.platform == RuntimePlatform.Android)
            {
                BuglyAppId = "BUGLY_APP_ID_3";
            }
            else
            {
                BuglyAppId = string.Empty;
            }
        }
        else if (Global.platform == Platform.TalviTec)
        {
            CgiBaseUrl = "https://server-d.example/bingleland/m/";
            CgiBaseIpUrl = "https://server-d.example/bingleland/m/";
            iOSAppId = "IOS_APP_ID_3";
			PackedAssetBundles = TalviTecPackedAssetBundles;
            Base64EncodedPublicKey = "PUBLIC_KEY_PLACEHOLDER_3";
			TimeZone = 8;

            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                BuglyAppId = string.Empty;
            }
            else if (Application.platform == RuntimePlatform.Android)
            {
                BuglyAppId = "BUGLY_APP_ID_4";
            }
            else
            {
                BuglyAppId = string.Empty;
            }
        }
        else if (Global.platform == Platform.OneStore)
        {
            // Shares the server URLs, iOS app id, key and TimeZone with the previous branch; only
            // the packed array and the Android id differ.
            CgiBaseUrl = "https://server-d.example/bingleland/m/";
            CgiBaseIpUrl = "https://server-d.example/bingleland/m/";
            iOSAppId = "IOS_APP_ID_3";
			PackedAssetBundles = OneStorePackedAssetBundles;
            Base64EncodedPublicKey = "PUBLIC_KEY_PLACEHOLDER_3";
            TimeZone = 8;

            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                BuglyAppId = string.Empty;
            }
            else if (Application.platform == RuntimePlatform.Android)
            {
                BuglyAppId = "BUGLY_APP_ID_5";
            }
            else
            {
                BuglyAppId = string.Empty;
            }
        }
        else if (Global.platform == Platform.Brarolia)
        {
            CgiBaseUrl = "http://server-e.example/islandzh/m/";
            CgiBaseIpUrl = "http://server-e.example/islandzh/m/";
            iOSAppId = "IOS_APP_ID_3";
			PackedAssetBundles = BraroliaPackedAssetBundles;
			Base64EncodedPublicKey = "PUBLIC_KEY_PLACEHOLDER_4";
			TimeZone = 8;
            // Every runtime gets an empty id in this branch.
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                BuglyAppId = string.Empty;
            }
            else if (Application.platform == RuntimePlatform.Android)
            {
                BuglyAppId = string.Empty;
            }
            else
            {
                BuglyAppId = string.Empty;
            }
        }
    }
}
