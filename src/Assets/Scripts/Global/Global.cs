/*
 * Static state shared across the game: session data, the islands and camera in play, lazily found
 * scene objects, and counters behind the lock, mask, loading and interactable flags. Each counter
 * property adds one for true and removes one for false, so nested users must pair their calls and
 * the flag clears only when all have released. locked and interactable together decide whether the
 * canvas receives raycasts, and busy combines these flags with camera, popup, wheel and pet-guide
 * state. Reset restores the login-time values and drops the cached scene references so they are
 * looked up again.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class Global
{
    public static UserData userData = new UserData();

    public static TencentUserData tencentUserData = new TencentUserData();
    public static WheelData wheelData = new WheelData();

    public static IslandData islandData = new IslandData();
    public static Island selfIsland;
    public static Island friendIsland;
    public static Island attackIsland;
    public static StealController stealController;
    public static Island[] stealIslands;

    private static GameCamera mCamera;
    public static StatisticsData tj;
    public static bool mainUIVisible = false;
    public static bool buildButtonVisible = true;
    public static bool activityVisible = true;
    public static GameStatus gameStatus = GameStatus.Login;

    private static Camera mUICamera;
    private static Camera mUIEffectCamera;

    public static string CgiBaseUrl;
    public static string CdnUrl;
    public static string AssetBundleBaseUrl;
    public static string FeedUrl;
    public static float seaPlaneY = -4.03f;
    public static int autoLoginType = -1;
    public static int loginType = -1;
    public static bool isFindingNewIsland = false;
    public static bool needPetGuide = false;
    public static string QQTargetUrl = string.Empty;
    public static Platform platform = Platform.Oasis;

    /// <summary>
    /// Cached scene objects are cleared so the lazy getters search the new scene on next use.
    /// </summary>
    public static void Reset()
    {
        userData = new UserData();
        wheelData = new WheelData();
        islandData = new IslandData();
        loginType = -1;
        gameStatus = GameStatus.Login;

        lockTimes = 0;
        maskActiveTimes = 0;
        loadingActiveTimes = 0;
        interactableTimes = 0;

        selfIsland = null;
        friendIsland = null;
        stealIslands = null;

        mCamera = null;
        mCanvas = null;
        mEventSystem = null;

        mainUIVisible = false;
        buildButtonVisible = true;
        activityVisible = true;
    }

    /// <summary>
    /// Found by search on first use unless GameCamera.Awake has already assigned it; Unity's null
    /// check also triggers a new search after the object is destroyed.
    /// </summary>
    public static GameCamera camera
    {
        get
        {
            if (mCamera == null)
            {
                mCamera = Object.FindObjectOfType<GameCamera>();
            }
            return mCamera;
        }
        set
        {
            mCamera = value;
        }
    }

    public static Camera uiCamera
    {
        get
        {
            if (mUICamera == null)
            {
                mUICamera = GameObject.Find("UI Camera").GetComponent<Camera>();
            }
            return mUICamera;
        }
        set
        {
            mUICamera = value;
        }
    }

    public static Camera uiEffectCamera
    {
        get
        {
            if(mUIEffectCamera == null)
            {
                mUIEffectCamera = GameObject.Find("UI Effect Camera").GetComponent<Camera>();
            }
            return mUIEffectCamera;
        }
        set
        {
            mUIEffectCamera = value;
        }
    }


    static GameCanvas mCanvas;
    public static GameCanvas canvas
    {
        get
        {
            if (mCanvas == null)
            {
                mCanvas = Object.FindObjectOfType<GameCanvas>();
            }
            return mCanvas;
        }
        set
        {
            mCanvas = value;
        }
    }

    public static bool isPopup
    {
        get { return Popup.popupActive; }
    }

    /// <summary>
    /// Each true adds a lock and each false removes one; releasing with no lock held is clamped to
    /// zero and returns early without touching the canvas.
    /// </summary>
    static int lockTimes = 0;
    public static bool locked
    {
        get { return lockTimes > 0; }
        set
        {
            lockTimes += value ? 1 : -1;
            if (lockTimes < 0)
            {
                lockTimes = 0;
                return;
            }

            if (canvas != null)
            {
                canvas.blocksRaycasts = !locked && interactable;
            }
        }
    }

    /// <summary>
    /// True while any blocking condition holds: mask, lock, popup, camera focus, a spinning wheel
    /// or a pet guide.
    /// </summary>
    public static bool busy
    {
        get
        {
            return maskActive || locked || isPopup || (camera != null && camera.focusing) || Wheel.playing || PetGuide.isGuiding;
        }
    }

    /// <summary>
    /// Stricter than busy in one way (the camera must be at rest in Play) but ignores
    /// Wheel.playing, and uses PetGuide.isGuidingCheck instead of isGuiding.
    /// </summary>
    public static bool wheelButtonEnabled
    {
        get
        {
            return (camera != null
                    && camera.status == CameraStatus.Play
                    && !(maskActive || locked || isPopup || camera.focusing || PetGuide.isGuidingCheck)
                );
        }
    }

    static int maskActiveTimes = 0;
    public static bool maskActive
    {
        get { return maskActiveTimes > 0; }
        set
        {
            maskActiveTimes += value ? 1 : -1;
            if (maskActiveTimes < 0)
            {
                maskActiveTimes = 0;
                return;
            }

            // Subscribers are told the overall state after every change, not only when it flips.
            EventCenter.Invoke("InternalMaskActive", maskActive);
        }
    }

    /// <summary>
    /// Each true also adds a lock through locked and each false removes one, so loading blocks
    /// input. The overlay is created once from the prefab under the canvas as its last child, drawn
    /// on top, then just shown or hidden.
    /// </summary>
    static int loadingActiveTimes = 0;
    static GameObject loading;
    public static bool loadingActive
    {
        get { return loadingActiveTimes > 0; }
        set
        {
            loadingActiveTimes += value ? 1 : -1;
            if (loadingActiveTimes < 0)
            {
                Debug.LogError("GameLoading is not active.");
                loadingActiveTimes = 0;
                return;
            }

            locked = value;

            if (loading != null)
            {
                loading.SetActive(loadingActive);
            }
            else if (loadingActive && canvas != null && assets != null)
            {
                loading = Object.Instantiate(assets.loadingPrefab);
                loading.transform.SetParent(canvas.transform, false);
                loading.transform.SetAsLastSibling();
            }
        }
    }

    public static bool GuestOpenWanted = true;

    /// <summary>
    /// Inverted counter: false adds a block and true removes one, so interactable is true only when
    /// no blocks remain.
    /// </summary>
    static int interactableTimes = 0;
    public static bool interactable
    {
        get { return interactableTimes == 0; }
        set
        {
            interactableTimes += value ? -1 : 1;
            if (interactableTimes < 0)
            {
                interactableTimes = 0;
                return;
            }

            if (canvas != null)
            {
                canvas.blocksRaycasts = !locked && interactable;
            }
        }
    }


    /// <summary>
    /// Head ids start at 1: head 1 maps to heads[0].
    /// </summary>
    public static Sprite GetHead(int head)
    {
        return assets.heads[head - 1];
    }

    static GlobalAssets mAssets;
    public static GlobalAssets assets
    {
        get
        {
            if (mAssets == null)
            {
                mAssets = new GlobalAssets();
            }
            return mAssets;
        }
    }

    static IdleWatcher mIdleWatcher;
    /// <summary>
    /// Creates its own GameObject named after the type on first access.
    /// </summary>
    static IdleWatcher idleWatcher
    {
        get
        {
            if (mIdleWatcher == null)
            {
                GameObject go = new GameObject(typeof(IdleWatcher).Name);
                mIdleWatcher = go.AddComponent<IdleWatcher>();
            }
            return mIdleWatcher;
        }
    }

    static EventSystem mEventSystem;
    public static EventSystem eventSystem
    {
        get
        {
            if (mEventSystem == null)
            {
                mEventSystem = Object.FindObjectOfType<EventSystem>();
            }
            return mEventSystem;
        }
    }

    public static bool isGuest
    {
        get { return loginType == (int)LoginType.Guest; }
    }

    public static bool isWeiXin
    {
        get { return loginType == (int)LoginType.WeChat; }
    }

    public static bool isQQ
    {
        get { return loginType == (int)LoginType.QQ; }
    }
}
