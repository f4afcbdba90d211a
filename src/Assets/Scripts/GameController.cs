/*
 * Sets up game-wide services when the object wakes, keeps the object alive across scene loads, and
 * runs the session through named events. "LoginSuccess" stores the login JSON and parses user
 * data. "GameStart" then starts the in-game systems from that stored JSON, so it has to come after
 * "LoginSuccess". "Logout" stops coroutines, loads the login scene and destroys this object. Every
 * HTTP request also passes through two hooks here: one adds default fields and the base URL, the
 * other unwraps the "_d" payload. When the app resumes, the time spent paused decides between
 * logging out and refreshing.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using Holoville.HOTween;

/// <summary>
/// 整个游戏中最重要的脚本，贯穿整个生命周期，专门负责游戏数据和逻辑
/// </summary>
public class GameController : MonoBehaviour {

    /// <summary>
    /// Static, and Start creates it only while it is null, so a GameController made after a logout
    /// reuses the same music object.
    /// </summary>
    static BackgroundMusic backgroundMusic;

    /// <summary>
    /// Set in Awake and on every pause, so a resume always measures the pause from a set value.
    /// </summary>
    DateTime pauseTime;

    /// <summary>
    /// Written by OnLoginSuccess and read by OnGameStart for "chat" and the login task queue, so it
    /// stays null if "GameStart" arrives first.
    /// </summary>
    JsonData loginJson;

    /// <summary>
    /// Static so that Reset, run from a new instance's Awake, can disconnect the client created by
    /// the previous session's OnGameStart.
    /// </summary>
    static WebSocketClient webSocketClient;

    void Awake()
    {
        // Runs before any initialization so that shared static state left over from a previous
        // session is cleared first.
        Reset();
        DontDestroyOnLoad(this.gameObject);
        Application.targetFrameRate = Config.TargetFrameRate;
        PayController.Init ();
        if (Utils.IsUnityEditor())
        {
            Debug.enabled = true;
        }
        else
        {
            Reporter reporter = FindObjectOfType<Reporter>();
            // Outside the editor, logging is on only if the feedback flag is set or a Reporter
            // exists in the loaded scene.
            Debug.enabled = FeedbackPanel.Commond.showLogger || reporter != null;
        }
        Language.Initialize();
        Global.userData.Initialize();
        Global.CgiBaseUrl = Config.CgiBaseUrl;
        HTTPOperation.ResetErrorTimes();
        PushDelegate.AddListeners();
        AudioPlayer.Initialize();
        if (!string.IsNullOrEmpty(Config.BuglyAppId))
        {
            // Before login the uid comes from PlayerPrefs, falling back to "1000"; OnGameStart
            // later sets the real uid with SetUserId.
            BuglyAgent.ConfigDefault(Language.CurrentLanguage, Global.userData.version, PlayerPrefs.GetString("User.uid", "1000"), 10000);
            BuglyAgent.ConfigDebugMode(false);
            BuglyAgent.InitWithAppId(Config.BuglyAppId);
            BuglyAgent.EnableExceptionHandler();
        }

        // Every HTTP.Submit call goes through these two hooks, both for the request and for the
        // callback.
        HTTP.beforeReqeust = GameHTTPBeforeRequest;
        HTTP.beforeCallback = GameHTTPBeforeCallback;

        HOTween.Init(true, true, true);

        FeedbackPanel.Commond.Initialize();

        pauseTime = DateTime.Now;

        gameObject.AddComponent<MyFriendsMgr>();
        gameObject.AddComponent<MyChatMgr>();

    }

    IEnumerator Start()
    {
        if (Utils.IsAndroid() || Utils.IsUnityEditor())
        {
            AndroidBtnBack.Init();
        }
        ImgUtils.Init();
        HeadImage.Init();

        if (backgroundMusic == null) {
            GameObject go = new GameObject(typeof(BackgroundMusic).Name);
            backgroundMusic = go.AddComponent<BackgroundMusic>();
            DontDestroyOnLoad(go);
        }

        gameObject.AddComponent<AdjustDelegate>();
        AdjustDelegate.AddListener();

        AddListeners();

       // Polls once per frame until OnGameStart sets the status to Playing, and the coroutine then
       // ends.
       while (Global.gameStatus != GameStatus.Playing) {
            yield return 0;
        }
    }

    void OnApplicationPause(bool pause)
    {
        if (pause) {
            pauseTime = DateTime.Now;
            Debug.Log("Game Pause:" + pauseTime.ToString("HH:mm:ss"));
        }
        else {
            // Only during play and outside the newbie guide; otherwise the resume is only logged.
            if (Global.gameStatus == GameStatus.Playing && Global.userData.guide == 0) {
                DateTime time = DateTime.Now;
                Debug.Log("Game Replay:" + time.ToString("HH:mm:ss"));
                NativeInterface.DisposePush();
                double interval = (time - pauseTime).TotalSeconds;
                // The relogin threshold is checked first, so a pause long enough for both
                // thresholds logs out instead of updating.
                if (interval >= Config.ReloginTime) {
                    // Global.loginType becomes the Logout argument, which Logout stores as
                    // autoLoginType.
                    EventCenter.Invoke("Logout", Global.loginType);
                }
                else if (interval >= Config.UpdateTime) {
                    StartCoroutine(UpdateGame());
                }
            } else {
                Debug.Log("Game Replay.");
            }
        }
    }

    void Update()
    {
        if (Utils.IsAndroid() || Utils.IsUnityEditor())
        {
            // The back key is ignored while the guide runs, input is locked, a new island is being
            // found, or the pet guide is active.
            if (Global.userData.guide == 0 && Input.GetKeyDown(KeyCode.Escape) && !Global.locked && Global.interactable
                && !Global.isFindingNewIsland && !PetGuide.isGuiding)
            {
                AndroidBtnBack.OnClick();
            }
        }
        //距离下次提示时间大于120时每60帧检测，小于等于120时每5帧检测
        if (NewDays.remainTime > 120 && (Time.frameCount % 60 == 0) && NewDays.UpdateRemainTime() <= 0) {
            EventCenter.Invoke("NewDays");
        }
        if (NewDays.remainTime <= 120 && (Time.frameCount % 5 == 0) && NewDays.UpdateRemainTime() <= 0) {
            EventCenter.Invoke("NewDays");
        }
    }

    /// <summary>
    /// Must match RemoveListeners entry for entry, because Logout removes exactly these handlers.
    /// </summary>
    void AddListeners()
    {
        EventCenter.AddListener("LoginSuccess", OnLoginSuccess);
        EventCenter.AddListener("GameStart", OnGameStart);
        EventCenter.AddListener("Logout", OnLogout);
        EventCenter.AddListener("BindAccount", OnBindAccount);
        EventCenter.AddListener("NewbieGuideFinish", OnGuideFinish);
    }

    void RemoveListeners()
    {
        EventCenter.RemoveListener("LoginSuccess", OnLoginSuccess);
        EventCenter.RemoveListener("GameStart", OnGameStart);
        EventCenter.RemoveListener("Logout", OnLogout);
        EventCenter.RemoveListener("BindAccount", OnBindAccount);
        EventCenter.RemoveListener("NewbieGuideFinish", OnGuideFinish);
    }

    #region BasicMethod
    /// <summary>
    /// Skipped during the guide. The int.MinValue default makes a missing response or a missing
    /// "ret" count as a failure; loadingActive is cleared on both outcomes.
    /// </summary>
    public IEnumerator UpdateGame()
    {
        if (Global.userData.guide > 0)
            yield break;

        Global.loadingActive = true;
        HTTPOperation operation = HTTP.Submit("game/update/");
        yield return operation;
        JsonData json = operation.GetJsonData();
        if (JsonUtils.GetInt(json, "ret", int.MinValue) == 0) {
            Global.userData.ParseFromUpdateGame(json);
            EventCenter.Invoke("MainPeoperty");
            // Buildings are refreshed only after the user data has been parsed, so they reflect
            // the new values.
            yield return Global.selfIsland.UpdateBuildings();
            CoroutineProxy.Start(UIMessage.LoginCheck());
            EventCenter.Invoke("GameUpdated");
        }
        Global.loadingActive = false;
    }
    #endregion

    #region EventHandle
    void OnLoginSuccess(object args)
    {
        // The "as" cast leaves loginJson null if the argument is not JsonData.
        loginJson = args as JsonData;
        Global.userData.Parse(loginJson);

        PaymentData.Init();
        NewDays.init();
        StartCoroutine(Pet.RepairSelfIsland(JsonUtils.GetJson(loginJson, "repair")));
        NativeInterface.RegisterNotify();
        NativeInterface.DisposePush();
    }

    void OnGameStart(object args) {
        // Unsubscribes itself, so this handler runs at most once per session.
        EventCenter.RemoveListener("GameStart", OnGameStart);
        Global.gameStatus = GameStatus.Playing;
        Global.camera.AddLitener();
        CoroutineProxy.Start(FeedbackPanel.InitNotice());
        MyChatMgr.instance.Init(JsonUtils.GetJson(loginJson, "chat"));
        CoroutineProxy.Start(ActivityCenter.InitData());
        UIMapGold.InitData();
        UIIslandUpgrade.CalculateBuildNum(null);
        PetCameraController.Init();
        if (Utils.IsAndroid())
        {
            CoroutineProxy.Start(DeviceQuality.RecordFPS());
            DeviceQuality.SetAntiAliasing();
        }
        // A new client is made at each game start; the static reference lets the next Reset
        // disconnect it.
        webSocketClient = new WebSocketClient();
        CoroutineProxy.Start(webSocketClient.Heartbeat());
        if (!string.IsNullOrEmpty(Config.BuglyAppId))
        {
            BuglyAgent.SetUserId(Global.userData.uid.ToString());
        }
        FriendsController.GetInstance ().RequestData ();
        // True only after the guide and when energy is below 10.
        FriendsController.GetInstance ().IsNoTiliTrigger = Global.userData.guide == 0 && Global.wheelData.energy < 10;
        Pet.LoadDatas();
        
        EventCenter.Invoke("UIMainToggle", true);
        if (Global.userData.guide == 0) {
            EventCenter.Invoke("UIMenuButtonToggle", true);
            EventCenter.Invoke("MainBuyActive",true);
        }
        else {
            EventCenter.Invoke("MainBuyActive",false);
        }

        // Assets are prefetched only on local-network reachability.
        if (Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork)
        {
            LoadViaWiFi();
        }
        CoroutineProxy.Start(LoginTaskQueue.Run(loginJson));
        CoroutineProxy.Start(MapModel.GetFishCount());
        CoroutineProxy.Start(MapManager.Instance.RequestMapData());
        GameObject obj = new GameObject("LanguageCacheFile");
        DontDestroyOnLoad(obj);
        LanguageCacheFile languageCacheFile = obj.AddComponent<LanguageCacheFile>();
        languageCacheFile.Init();

	}

	void OnGuideFinish(object args)
	{
		Pet.LoadDatas();
	}

	/// <summary>
    /// 连接wifi的时候加载指定岛屿资源
    /// </summary>
    void LoadViaWiFi()
    {
        // Scans island ids from 1 to maxIslandId for the first bundle that is neither cached nor
        // packed. For example, with maxIslandId 3 and islands 1 and 2 cached, the loop breaks at 3
        // and fetches that bundle. If every bundle is present, the loop leaves islandId at
        // maxIslandId + 1 and the method returns. Only one bundle is fetched per call, and it is
        // unloaded right after loading.
        string islandAssetBundleName = null;
        int islandId;
        for (islandId = 1; islandId <= Global.userData.maxIslandId; islandId++)
        {
            islandAssetBundleName = AssetBundleManager.islandAssets[islandId].islandAssetBundle;
            if (!AssetBundleManager.IsCached(islandAssetBundleName) && !Island.IsPackedAssetBundle(islandAssetBundleName))
            {
                break;
            }
        }
        if (islandId > Global.userData.maxIslandId)
            return;
        AssetBundleManager.Load(islandAssetBundleName);
        AssetBundleManager.Unload(islandAssetBundleName, true);
    }

    void OnBindAccount(object o)
    {
        // Bind flow: a Facebook login succeeds, OnFBLoginSuccess runs, and then the BindAccount
        // coroutine posts the access token.
        FacebookDelegate.Login(OnFBLoginSuccess, OnFBLoginFail);
    }

    IEnumerator BindAccount()
    {
        Debug.Log("BindAccount");
        Global.loadingActive = true;
        WWWForm form = new WWWForm();
        form.AddField("access_token", FacebookDelegate.AccessToken);
        FacebookDelegate.AddFields(form);

        HTTPOperation operation = HTTP.Submit("game/bind/", form);
        yield return operation;
        // Cleared before the result is checked, so the loading state ends on both branches.
        Global.loadingActive = false;
        
        JsonData json = operation.GetJsonData();
        int ret = JsonUtils.GetInt(json, "ret", int.MinValue);
        // The argument 1 reaches Logout, which stores it as autoLoginType.
        if (ret == 0 || ret == 1) { // 成功绑定或者是当前FB账号id对应的账号已存在
            EventCenter.Invoke("Logout", 1);
        }
        else {
            NetUtils.BadNetwork();
        }
    }

    void OnFBLoginSuccess()
    {
        StartCoroutine(BindAccount());
    }

    void OnFBLoginFail(bool canceled, string error)
    {
        TopTip.Show(Language.GetText("Common.connectFBFailed"));
    }


    void OnLogout(object args)
    {
        StartCoroutine(Logout(args));
    }

    /// <summary>
    /// A null argument gives -1; any other argument must be an int or the cast throws. Listeners
    /// are removed and the status is reset before coroutines stop. The login scene loads before
    /// island assets are unloaded, and this object is destroyed last.
    /// </summary>
    IEnumerator Logout(object args)
    {
        RemoveListeners();
        Global.gameStatus = GameStatus.Login;
        Global.autoLoginType = args == null ? -1 : (int)args;
        CoroutineProxy.StopAll();
        yield return LoginController.LoadScene();
        AssetBundleManager.UnloadIslandAssets();
        GC.Collect();
        Destroy(this.gameObject);
    }
    #endregion

    /// <summary>
    /// Clears shared static state and stops sounds, then disconnects any socket left by a previous
    /// session. Called from Awake.
    /// </summary>
    void Reset()
    {
        Wheel.playing = false;
        Global.Reset();
        Popup.Reset();
        EventCenter.RemoveAll();
        Pet.Reset();
        LightmapSetter.RemoveAll();
        AudioPlayer.StopAllSound();
        if (webSocketClient != null)
        {
            webSocketClient.Disconnect();
        }
        MapShipGuide.needInit = true;
        MapModel.Value_NeedMapShipGuide = false;
    }

    #region HTTP
    void GameHTTPBeforeRequest(ref string url, ref WWWForm wwwForm)
    {
        if (Debug.enabled)
        {
            Debug.Log(" BeforeRequest: "+ url);
        }
        
        // url and wwwForm are passed by ref, so the default fields and the base-URL prefix reach
        // the request that is actually sent.
        wwwForm = NetUtils.AddDefaultFields(wwwForm);
        url = NetUtils.AddCGIBaseURL(url);
    }

    void GameHTTPBeforeCallback(HTTPCallback callback, HTTPOperation operation)
    {
        UnityEngine.WWW www = operation.www;
        JsonData json = null;
        // A response falls into one of three cases: a transport error, not done (logged as a
        // timeout), or done. Only a done response is parsed, and a parse failure leaves json null.
        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.LogError(www.url+": "+operation.GetErrorLog());
        }
        else if (!www.isDone)
        {
            Debug.LogError(www.url + ": Request timeout.");
        }
        else
        {
            if (Debug.enabled)
            {
                Debug.Log(www.url+": "+www.text);
            }
            try
            {
                json = JsonMapper.ToObject(www.text);
            }
            catch (Exception e)
            {
                Debug.LogError(e.StackTrace);
            }
        }
        if (callback != null)
        {
            // The callback gets only the "_d" payload, with "_t" copied into it. It is still
            // called with null on error, timeout, bad JSON or a missing "_d", so callers must
            // handle null.
            JsonData args = json != null && json.Keys.Contains("_d") ? json["_d"] : null;
            if (args != null && json.Keys.Contains("_t"))
            {
                args["_t"] = json["_t"];
            }
            callback(args);
        }

        // Fires on transport success even if the JSON could not be parsed.
        if (www != null && string.IsNullOrEmpty(www.error) && www.isDone)
        {
            EventCenter.Invoke("RequestSuccess");
        }

    }
    #endregion

}
