/*
 * Runs the login flow, starting from either the chosen button or a saved auto-login type. The flow
 * goes through the platform SDK, the server login request, a scene load, asset bundle downloads
 * and game setup, then fades this UI out when the game starts. The static LoadScene creates the
 * single instance, which survives scene loads. StartLogin is the central coroutine: it runs
 * InitializeGame alongside LoginRequest, then queues bundles whose progress Update polls each
 * frame. Five weighted progress slots drive the loading bar, and every failure goes through
 * OnLoginFail, which either returns to the buttons or logs out and destroys this object.
 */
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using LitJson;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LoginController : MonoBehaviour
{
	/// <summary>
	/// Phases timed by RecordCostTime and printed by AnalyzeCostTime once the game starts.
	/// </summary>
	public enum CostTime
	{
		Total,
		LoadScene,
		LoginRequest,
		InitializeGame,
		AssetBundle,
		AssetBundleInitialize
	}

	/// <summary>
	/// Current step of the flow; assigning it through the status property also updates the
	/// description text and Global.gameStatus.
	/// </summary>
	public enum LoginStatus
	{
		None,
		Facebook,
		QQ,
		WX,
		Login,
		LoadResource,
		InitializeGame
	}

	/// <summary>
	/// Slots of the loading bar; GetProgress weights them 0.15, 0.15, 0.2, 0.3 and 0.2, which add
	/// up to 1.
	/// </summary>
	public enum ProgressKeys
	{
		Scene,
		Initialize,
		Login,
		AssetBundle,
		AssetBundleInitialize
	}

	/// <summary>
	/// Compares and hashes the enum by its integer value for use as a dictionary key.
	/// </summary>
	public struct ProgressKeysComparer : IEqualityComparer<ProgressKeys>
	{
		public bool Equals(ProgressKeys x, ProgressKeys y)
		{
			return x == y;
		}

		public int GetHashCode(ProgressKeys obj)
		{
			return (int)obj;
		}
	}

	public struct CostTimeComparer : IEqualityComparer<CostTime>
	{
		public bool Equals(CostTime x, CostTime y)
		{
			return x == y;
		}

		public int GetHashCode(CostTime obj)
		{
			return (int)obj;
		}
	}

	/// <summary>
	/// Static because LoadScene is static; OnDestroy unloads it.
	/// </summary>
	private static GameAssetRequest request;

	/// <summary>
	/// The controller created by LoadScene; a later LoadScene destroys it and takes its place.
	/// </summary>
	private static LoginController mInstance;

	public RectTransform popRect;

	public Transform loadingPanel;

	public LoginButtons loginButtons;

	public Text describe;

	private CanvasGroup canvasGroup;

	/// <summary>
	/// True when at least one queued bundle is not cached yet, which makes Update show a download
	/// percentage.
	/// </summary>
	private bool needShowProgress;

	private Dictionary<ProgressKeys, float> progress = new Dictionary<ProgressKeys, float>(default(ProgressKeysComparer));

	/// <summary>
	/// Keyed by bundle name; Update looks up each key in bundleProgressWeights, so both
	/// dictionaries are filled together.
	/// </summary>
	private Dictionary<string, AssetBundleOperation> bundleOperations = new Dictionary<string, AssetBundleOperation>();

	private Dictionary<string, float> bundleProgressWeights = new Dictionary<string, float>();

	private LoginStatus mStatus;

	private Dictionary<CostTime, float> startTimes = new Dictionary<CostTime, float>(default(CostTimeComparer));

	private Dictionary<CostTime, float> completeTimes = new Dictionary<CostTime, float>(default(CostTimeComparer));

	/// <summary>
	/// Last value sent to the loading bar; -1 keeps Update idle until StartLogin sets 0, and
	/// reaching 1 stops the polling.
	/// </summary>
	private float totalProgress = -1f;

	/// <summary>
	/// -1 means the player picked a button, which adds a short pause in StartLogin for non-Tencent
	/// logins.
	/// </summary>
	private int autoLoginType = -1;

	private LoadingProgress _loading;

	private WaitForSeconds waitInterval = new WaitForSeconds(0.2f);

	/// <summary>
	/// Static, so the saved auto-login type is read from PlayerPrefs only on the first Start in the
	/// process.
	/// </summary>
	private static bool firstIn = true;

	private void Awake()
	{
		_loading = loadingPanel.GetComponent<LoadingProgress>();
		canvasGroup = GetComponent<CanvasGroup>();
		loginButtons.gameObject.SetActive(false);
		loadingPanel.gameObject.SetActive(false);
		// All five keys must exist before Update or GetProgress run, since both index the
		// dictionary directly.
		progress.Add(ProgressKeys.Scene, 0f);
		progress.Add(ProgressKeys.Initialize, 0f);
		progress.Add(ProgressKeys.Login, 0f);
		progress.Add(ProgressKeys.AssetBundle, 0f);
		progress.Add(ProgressKeys.AssetBundleInitialize, 0f);
		status = LoginStatus.None;
	}

	private IEnumerator Start()
	{
		// The key is written before the panel shows, so the test panel appears once per install
		// even if it is never closed.
		if (Global.platform == Platform.Tencent && !PlayerPrefs.HasKey("HaveShowTencentTest"))
		{
			PlayerPrefs.SetString("HaveShowTencentTest", string.Empty);
			yield return ShowTencentTest();
		}
		if (firstIn && Global.autoLoginType == -1)
		{
			Global.autoLoginType = PlayerPrefs.GetInt("AutoLoginType", -1);
		}
		// Global.autoLoginType is cleared right after the copy, so a later return to this screen
		// shows the buttons unless other code sets it again.
		autoLoginType = Global.autoLoginType;
		Global.autoLoginType = -1;
		// Values match Global.loginType: 0 guest, 1 Facebook, 3 QQ, 4 WX; any other value, -1
		// included, shows the buttons.
		switch (autoLoginType)
		{
		case 0:
			GuestLogin();
			break;
		case 1:
			FBLogin();
			break;
		case 3:
		case 4:
			TencentLogin(autoLoginType);
			break;
		default:
			loginButtons.gameObject.SetActive(true);
			yield return loginButtons.Load();
			break;
		}
		firstIn = false;
		CoroutineProxy.StartWithoutStop(UpdatePanel.CheckUpdate(false, false));
	}

	private IEnumerator ShowTencentTest()
	{
		GameAssetRequest request = GameAssets.LoadAsync<GameObject>("SmallFunction/TencentTestPanel");
		yield return request;
		GameObject go = Object.Instantiate(request.asset as GameObject);
		Popup pop = go.GetComponentInChildren<Popup>();
		yield return pop.Show(true);
		// Waits until the panel object is destroyed, so the auto-login does not start while the
		// panel is open.
		while (go != null)
		{
			yield return null;
		}
		request.Unload();
	}

	private void OnEnable()
	{
		EventCenter.AddListener("GameStart", OnGameStart);
		EventCenter.AddListener("Logout", OnLogout);
	}

	private void OnDisable()
	{
		EventCenter.RemoveListener("GameStart", OnGameStart);
		EventCenter.RemoveListener("Logout", OnLogout);
	}

	private void OnDestroy()
	{
		loginButtons = null;
		loadingPanel = null;
		request.Unload();
	}

	private void Update()
	{
		// Polling runs only between StartLogin setting 0 and the bar reaching exactly 1.
		if (totalProgress >= 0f && totalProgress < 1f)
		{
			float totalWeight = 0f;
			float weightedProgress = 0f;
			using (Dictionary<string, AssetBundleOperation>.Enumerator enumerator = bundleOperations.GetEnumerator())
			{
				// Weighted mean of bundle progress; for example weights 2 and 1 at progress 0.5
				// and 1 give (1 + 1) / 3 ≈ 0.67.
				while (enumerator.MoveNext())
				{
					float weight = bundleProgressWeights[enumerator.Current.Key];
					totalWeight += weight;
					weightedProgress += bundleOperations[enumerator.Current.Key].progress * weight;
					// Any finished bundle with an error aborts the login with a logout, and the
					// return skips this frame's progress update.
					if (enumerator.Current.Value.isDone && !string.IsNullOrEmpty(enumerator.Current.Value.error))
					{
						Debug.LogError(string.Format("Login failed: Load Asset Bundle failed. AssetBundle Name:{0}  Error:{1}", enumerator.Current.Key, enumerator.Current.Value.error));
						OnLoginFail(true, null);
						return;
					}
				}
			}
			if (totalWeight > 0f)
			{
				weightedProgress /= totalWeight;
			}
			// StartLogin waits for this slot to equal 1, so it moves on only when every queued
			// bundle reports full progress.
			progress[ProgressKeys.AssetBundle] = weightedProgress;
			UpdateProgress();
			if (status == LoginStatus.LoadResource && needShowProgress)
			{
				describe.text = string.Format(Language.GetText("Login.loadingResources1"), (int)(weightedProgress * 100f));
			}
		}
	}

	/// <summary>
	/// Creates the persistent login UI, replaces any earlier controller and loads scene 1; the
	/// controller stays disabled until a frame after the load, so its Start runs in the new scene.
	/// </summary>
	public static IEnumerator LoadScene()
	{
		request = GameAssets.LoadAsync<GameObject>("Login/Login");
		yield return request;
		GameObject go = Object.Instantiate(request.asset as GameObject);
		Object.DontDestroyOnLoad(go);
		if (mInstance != null)
		{
			Object.Destroy(mInstance.gameObject);
		}
		mInstance = go.GetComponent<LoginController>();
		mInstance.enabled = false;
		yield return new WaitForSeconds(0.3f);
		SceneManager.LoadScene(1);
		// SceneManager.LoadScene finishes on the next frame, so this wait lets scene 1 exist
		// before the controller is enabled.
		yield return 0;
		mInstance.enabled = true;
	}

	/// <summary>
	/// A stored Facebook nickname opens the AnotherSave panel and otherwise FbRemind opens; in
	/// both, cancel continues as guest, confirm goes to Facebook and close returns to the buttons.
	/// </summary>
	public void OnGuestLogin()
	{
		if (PlayerPrefs.HasKey("Facebook.nick"))
		{
			StartCoroutine(AnotherSave());
		}
		else
		{
			StartCoroutine(FbRemind());
		}
	}

	private IEnumerator FbRemind()
	{
		loginButtons.gameObject.SetActive(false);
		GameAssetRequest request = GameAssets.LoadAsync<GameObject>("FBRemind/FbRemind");
		yield return request;
		GameObject go = Object.Instantiate(request.asset as GameObject);
		FbRemind fbRemind = go.GetComponent<FbRemind>();
		fbRemind.OnCancel = GuestLogin;
		fbRemind.OnConfirm = FBLogin;
		fbRemind.OnClose = ReturnLogin;
		fbRemind.Show();
		// Unloads the panel asset only after the panel is destroyed or hidden.
		while (go != null && go.activeSelf)
		{
			yield return 0;
		}
		request.Unload();
	}

	private void GuestLogin()
	{
		loadingPanel.gameObject.SetActive(true);
		loginButtons.gameObject.SetActive(false);
		WWWForm wWWForm = new WWWForm();
		wWWForm.AddField("loginType", 0);
		Global.loginType = 0;
		// Guest login skips the SDK step and goes straight to the server request.
		StartCoroutine(StartLogin(wWWForm));
	}

	private IEnumerator AnotherSave()
	{
		loginButtons.gameObject.SetActive(false);
		GameAssetRequest request = GameAssets.LoadAsync<GameObject>("AnotherSave/AnotherSavePanel");
		yield return request;
		GameObject go = Object.Instantiate(request.asset as GameObject);
		go.transform.SetParent(base.transform, false);
		AnotherSavePanel anotherSavePanel = go.GetComponent<AnotherSavePanel>();
		anotherSavePanel.OnCancel = GuestLogin;
		anotherSavePanel.OnConfirm = FBLogin;
		anotherSavePanel.OnClose = ReturnLogin;
		anotherSavePanel.Show(PlayerPrefs.GetString("Facebook.nick"), PlayerPrefs.GetInt("Facebook.star"));
		while (go != null && go.activeSelf)
		{
			yield return 0;
		}
		request.Unload();
	}

	public void OnFBLogin()
	{
		FBLogin();
	}

	private void FBLogin()
	{
		loadingPanel.gameObject.SetActive(true);
		loginButtons.gameObject.SetActive(false);
		// The server request starts only from OnFBLoginSuccess; until then the description shows
		// the Facebook connection text.
		status = LoginStatus.Facebook;
		Global.loginType = 1;
		FacebookDelegate.Login(OnFBLoginSuccess, OnFBLoginFail);
	}

	private void OnFBLoginSuccess()
	{
		WWWForm wWWForm = new WWWForm();
		wWWForm.AddField("loginType", 1);
		wWWForm.AddField("access_token", FacebookDelegate.AccessToken);
		FacebookDelegate.AddFields(wWWForm);
		StartCoroutine(StartLogin(wWWForm));
	}

	private void OnFBLoginFail(bool cancelled, string error)
	{
		if (cancelled)
		{
			Debug.Log("Login failed: UserCanceled");
		}
		else
		{
			// On a real error the SDK session is cleared, while a cancel leaves it alone; both
			// cases return to the buttons without a logout.
			FacebookDelegate.Logout();
			Debug.LogError("Login failed: " + error);
		}
		OnLoginFail(false, Language.GetText("Common.connectFBFailed"));
	}

	public void OnQQLogin()
	{
		TencentLogin(3);
	}

	public void OnWXLogin()
	{
		TencentLogin(4);
	}

	private void TencentLogin(int loginType)
	{
		// In the editor a hard-coded switch can replace Tencent login with guest login.
		if (Application.isEditor && HardCode.Editor_UseGuestOnTencent())
		{
			GuestLogin();
			return;
		}
		Global.loginType = loginType;
		// 3 selects QQ; any other value selects WX.
		status = ((loginType != 3) ? LoginStatus.WX : LoginStatus.QQ);
		loadingPanel.gameObject.SetActive(true);
		loginButtons.gameObject.SetActive(false);
		TencentDelegate.Instance.Login(loginType, OnTencentLoginSuccess, OnTencentLoginFail);
	}

	private void OnTencentLoginSuccess(TencentUserData user)
	{
		StartCoroutine(StartLogin(TencentDelegate.CreateMsdkLoginForm(user)));
	}

	private void OnTencentLoginFail(bool isCancel)
	{
		// Uses Global.loginType set in TencentLogin: 4 picks the WX text and anything else the QQ
		// text, and a cancel replaces the failed text with the canceled one.
		string key = ((Global.loginType != 4) ? "Tencent.QQLoginFailed" : "Tencent.WXLoginFailed");
		if (isCancel)
		{
			key = ((Global.loginType != 4) ? "Tencent.QQLoginCanceled" : "Tencent.WXLoginCanceled");
		}
		OnLoginFail(false, Language.GetText(key));
	}

	/// <summary>
	/// Order matters: scene 2 loads first, UI setup overlaps the server request, and bundles are
	/// chosen only after the server reply's asset config is parsed.
	/// </summary>
	private IEnumerator StartLogin(WWWForm form)
	{
		status = LoginStatus.Login;
		if (autoLoginType == -1 && Global.platform != Platform.Tencent)
		{
			yield return new WaitForSeconds(0.5f);
		}
		RecordCostTime(CostTime.Total);
		// Setting 0 switches on the polling in Update.
		totalProgress = 0f;
		RecordCostTime(CostTime.LoadScene);
		yield return SceneManager.LoadSceneAsync(2);
		RecordCostTime(CostTime.LoadScene, true);
		progress[ProgressKeys.Scene] = 1f;
		yield return 0;
		// Started but not awaited, so UI setup overlaps the login request; it is awaited after the
		// asset config is checked.
		Coroutine initGameCoroutine = StartCoroutine(InitializeGame());
		yield return LoginRequest(form);
		status = LoginStatus.LoadResource;
		yield return AssetBundleManager.ParseIslandAssets(Global.userData.assetBundlesConfig);
		if (!AssetBundleManager.isInitialized)
		{
			Debug.LogError("Login failed: Load config or manifest failed.");
			ReportLogin("LoginFailed", "manifest");
			OnLoginFail(true, null);
			yield break;
		}
		RecordCostTime(CostTime.AssetBundle);
		GuideServer.ReportForLogin(2);
		// Waiting here guarantees InitializeGame is done before the island's bundles are queued.
		yield return initGameCoroutine;
		int islandId = Global.islandData.islandId;
		IslandAsset islandAsset = AssetBundleManager.islandAssets[islandId];
		ScenesAssets sceneAssets = AssetBundleManager.scenesAssets[MapModel.GetSceneNumFromIslandNum(islandId)];
		// The four bundle names must differ, since Dictionary.Add throws on a duplicate key.
		bundleProgressWeights.Add(islandAsset.islandAssetBundle, AssetBundleManager.GetWeight(islandAsset.islandAssetBundle));
		bundleProgressWeights.Add(islandAsset.uiIslandAssetBundle, AssetBundleManager.GetWeight(islandAsset.uiIslandAssetBundle));
		bundleProgressWeights.Add(islandAsset.wheelAssetBundle, AssetBundleManager.GetWeight(islandAsset.wheelAssetBundle));
		bundleProgressWeights.Add(sceneAssets.mainSceneAssetBundle, AssetBundleManager.GetWeight(sceneAssets.mainSceneAssetBundle));
		bundleOperations.Add(islandAsset.islandAssetBundle, AssetBundleManager.Load(islandAsset.islandAssetBundle));
		bundleOperations.Add(islandAsset.uiIslandAssetBundle, AssetBundleManager.Load(islandAsset.uiIslandAssetBundle));
		bundleOperations.Add(islandAsset.wheelAssetBundle, AssetBundleManager.Load(islandAsset.wheelAssetBundle));
		bundleOperations.Add(sceneAssets.mainSceneAssetBundle, AssetBundleManager.Load(sceneAssets.mainSceneAssetBundle));
		Island.CacheAssetBundle(islandId);
		// On Android, each packed island bundle up to maxIslandId that is not already queued is
		// also loaded and counted in the progress, then Unload with true is called on it.
		if (Application.platform == RuntimePlatform.Android)
		{
			for (int i = 1; i <= Global.userData.maxIslandId; i++)
			{
				string text = AssetBundleManager.islandAssets[i].islandAssetBundle;
				if (!bundleOperations.ContainsKey(text) && Island.IsPackedAssetBundle(text))
				{
					bundleProgressWeights.Add(text, AssetBundleManager.GetWeight(text));
					bundleOperations.Add(text, AssetBundleManager.Load(text));
					AssetBundleManager.Unload(text, true);
				}
			}
		}
		// The percentage text is shown only if at least one queued bundle is not cached already.
		needShowProgress = false;
		foreach (KeyValuePair<string, AssetBundleOperation> bundleOperation in bundleOperations)
		{
			if (!AssetBundleManager.IsCached(bundleOperation.Key))
			{
				needShowProgress = true;
				break;
			}
		}
		while (progress[ProgressKeys.AssetBundle] != 1f)
		{
			yield return 0;
		}
		RecordCostTime(CostTime.AssetBundle, true);
		GuideServer.ReportForLogin(3);
		status = LoginStatus.InitializeGame;
		yield return AssetBundleInitialize();
		// The login type is saved only after full success, so the next launch auto-logs in the
		// same way.
		PlayerPrefs.SetInt("AutoLoginType", Global.loginType);
	}

	private void OnLogout(object args)
	{
		base.enabled = false;
	}

	/// <summary>
	/// Spaces the UI setup steps 0.2 s apart using the shared waitInterval, then marks the
	/// Initialize slot full.
	/// </summary>
	private IEnumerator InitializeGame()
	{
		RecordCostTime(CostTime.InitializeGame);
		yield return waitInterval;
		UIMain.Initialize();
		yield return waitInterval;
		UIMenu.Initialize();
		yield return waitInterval;
		RecordCostTime(CostTime.InitializeGame, true);
		progress[ProgressKeys.Initialize] = 1f;
	}

	/// <summary>
	/// Initializes the game systems one after another with 0.2 s pauses. Global.selfIsland.data
	/// must be set before CreatIsland. BeyondFriendButton starts without being awaited.
	/// </summary>
	private IEnumerator AssetBundleInitialize()
	{
		RecordCostTime(CostTime.AssetBundleInitialize);
		yield return NewbieGuide.Initialize();
		yield return waitInterval;
		yield return Wheel.Initialize();
		yield return waitInterval;
		Global.selfIsland.data = Global.islandData;
		yield return Global.selfIsland.CreatIsland();
		yield return waitInterval;
		yield return UIIslandUpgrade.Initialize();
		yield return waitInterval;
		yield return BigMapScene.Init();
		yield return waitInterval;
		yield return SharkAssistant.Init();
		yield return waitInterval;
		yield return ActivityCenter.Initialize();
		yield return waitInterval;
		if (Global.userData.beyondFriend != null)
		{
			StartCoroutine(BeyondFriendButton.Initialize());
			yield return waitInterval;
		}
		RecordCostTime(CostTime.AssetBundleInitialize, true);
		progress[ProgressKeys.AssetBundleInitialize] = 1f;
	}

	/// <summary>
	/// Posts the form to game/login/ at most twice. A reply counts as success only when ret is 0,
	/// and a missing ret reads as int.MinValue and fails.
	/// </summary>
	private IEnumerator LoginRequest(WWWForm form)
	{
		form.AddField("deviceToken", PlayerPrefs.GetString("deviceToken", string.Empty));
		form.AddField("deviceModel", SystemInfo.deviceModel);
		form.AddField("openudid", NativeInterface.deviceUniqueIdentifier);
		form.AddField("assetBundlesFolder", Utils.GetPlatformFolder());
		string msg = null;
		int retryTimes = 0;
		RecordCostTime(CostTime.LoginRequest);
		while (true)
		{
			HTTPOperation operation = HTTP.Submit("game/login/", form);
			yield return operation;
			JsonData json = operation.GetJsonData();
			if (JsonUtils.GetInt(json, "ret", int.MinValue) != 0)
			{
				JsonData retData = JsonUtils.GetJson(json, "ret");
				// The failure cause is taken in this order: transport error, ret code, raw
				// response text, then unknown.
				if (!string.IsNullOrEmpty(operation.error))
				{
					ReportLogin("LoginFailed", operation.error);
					Debug.LogError("Login request failed: " + operation.GetErrorLog());
				}
				else if (retData != null)
				{
					int num = JsonUtils.ToInt(retData);
					switch (num)
					{
					// A -10001 reply carries a server message flattened to one line, and ret 1
					// clears the Facebook session.
					case -10001:
						msg = JsonUtils.GetString(json, "msg", string.Empty).Replace("\r", " ").Replace("\n", " ");
						break;
					case 1:
						FacebookDelegate.Logout();
						break;
					}
					ReportLogin("LoginFailed", "ret:" + num);
					Debug.LogError("Login request failed: ret=" + num);
				}
				else if (!string.IsNullOrEmpty(operation.text))
				{
					Debug.LogError("Login request failed: " + operation.text);
					ReportLogin("LoginFailed", operation.text);
				}
				else
				{
					Debug.LogError("Login request failed:  unknown error.");
					ReportLogin("LoginFailed", "unknown error");
				}
				// The second failure ends the login with a logout. msg keeps any earlier -10001
				// message, while the tips panel is used only when the last reply was -10001.
				if (++retryTimes == 2)
				{
					OnLoginFail(true, msg, retData != null && JsonUtils.ToInt(retData) == -10001);
					yield break;
				}
				continue;
			}
			PushDelegate.SetBackgroundStatus(JsonUtils.GetInt(json, "isOPush", int.MinValue));
			// Listeners receive the whole response JSON.
			EventCenter.Invoke("LoginSuccess", json);
			break;
		}
		RecordCostTime(CostTime.LoginRequest, true);
		GuideServer.ReportForLogin(1);
		progress[ProgressKeys.Login] = 1f;
	}

	private void UpdateProgress()
	{
		// The bar is updated only when the weighted total changes.
		float progress = GetProgress();
		if (progress != totalProgress)
		{
			totalProgress = progress;
			_loading.SetProgress(totalProgress);
		}
	}

	private float GetProgress()
	{
		// Example: scene and login done with bundles half loaded gives 0.15 + 0.2 + 0.3 × 0.5 =
		// 0.5.
		return 0.15f * progress[ProgressKeys.Scene] + 0.15f * progress[ProgressKeys.Initialize] + 0.2f * progress[ProgressKeys.Login] + 0.3f * progress[ProgressKeys.AssetBundle] + 0.2f * progress[ProgressKeys.AssetBundleInitialize];
	}

	private void OnGameStart(object args)
	{
		// AnalyzeCostTime indexes every phase, so each one must have been both started and
		// finished by this point.
		RecordCostTime(CostTime.Total, true);
		AnalyzeCostTime();
		Global.camera.cameraEnabled = true;
		CoroutineProxy.Start(FadeOutLoading());
	}

	private IEnumerator FadeOutLoading()
	{
		CanvasGroup canvasGroup = GetComponent<CanvasGroup>();
		canvasGroup.alpha = 1f;
		// Fades alpha from 1 to 0 over one second, then destroys the login object.
		Tweener tweener = HOTween.To(canvasGroup, 1f, new TweenParms().Prop("alpha", 0));
		while (!((ABSTweenComponent)tweener).isComplete)
		{
			yield return 0;
		}
		Object.Destroy(base.gameObject);
	}

	/// <summary>
	/// An empty message falls back to the generic login-failure text. needLogout raises Logout and
	/// destroys this object; otherwise the buttons come back. status is reset to None either way.
	/// </summary>
	private void OnLoginFail(bool needLogout, string message, bool showTipsPanel = false)
	{
		if (showTipsPanel)
		{
			TipsPanel.Show(string.IsNullOrEmpty(message) ? Language.GetText("Common.loginFail") : message, string.Empty);
		}
		else
		{
			TopTip.Show(string.IsNullOrEmpty(message) ? Language.GetText("Common.loginFail") : message);
		}
		if (needLogout)
		{
			EventCenter.Invoke("Logout", null);
			Object.Destroy(base.gameObject);
		}
		else
		{
			ReturnLogin();
		}
		status = LoginStatus.None;
	}

	private void ReturnLogin()
	{
		loginButtons.gameObject.SetActive(true);
		loadingPanel.gameObject.SetActive(false);
		// Load instantiates only the buttons that are not already present, so calling it again
		// adds no duplicates.
		StartCoroutine(loginButtons.Load());
	}

	/// <summary>
	/// Acts only on a new value: None sets Global.gameStatus to Login, every other step sets it to
	/// the value after Login, and the matching localized text is shown.
	/// </summary>
	private LoginStatus status
	{
		get
		{
			return mStatus;
		}
		set
		{
			if (mStatus != value)
			{
				mStatus = value;
				Global.gameStatus = ((mStatus == LoginStatus.None) ? GameStatus.Login : GameStatus.Login + 1);
				switch (mStatus)
				{
				case LoginStatus.Facebook:
					describe.text = Language.GetText("Login.connectToFacebook");
					break;
				case LoginStatus.QQ:
					describe.text = Language.GetText("Tencent.connectToQQ");
					break;
				case LoginStatus.WX:
					describe.text = Language.GetText("Tencent.connectToWX");
					break;
				case LoginStatus.Login:
					describe.text = Language.GetText("Login.prepareLogin");
					break;
				case LoginStatus.LoadResource:
					describe.text = Language.GetText("Login.loadingResources0");
					break;
				case LoginStatus.InitializeGame:
					describe.text = Language.GetText("Login.initializeGame");
					break;
				default:
					describe.text = string.Empty;
					break;
				}
			}
		}
	}

	private void ReportLogin(string subType, string error = "")
	{
		WWWForm wWWForm = new WWWForm();
		wWWForm.AddField("type", "loginProgress");
		wWWForm.AddField("subType", subType);
		if (!string.IsNullOrEmpty(error))
		{
			wWWForm.AddField("error", error);
		}
		// The report is sent without waiting for the response.
		HTTP.Submit("report/info/", wWWForm);
	}

	/// <summary>
	/// Calling again for the same phase overwrites its earlier time.
	/// </summary>
	private void RecordCostTime(CostTime type, bool isDone = false)
	{
		if (isDone)
		{
			completeTimes[type] = Time.time;
		}
		else
		{
			startTimes[type] = Time.time;
		}
	}

	private void AnalyzeCostTime()
	{
		CostTime[] array = new CostTime[6]
		{
			CostTime.Total,
			CostTime.LoadScene,
			CostTime.InitializeGame,
			CostTime.LoginRequest,
			CostTime.AssetBundle,
			CostTime.AssetBundleInitialize
		};
		foreach (CostTime costTime in array)
		{
			// Durations come from Time.time, so they are seconds of scaled game time.
			float num = completeTimes[costTime] - startTimes[costTime];
			Debug.Log(string.Format("Cost Time:{0} ({1})", num.ToString("F4"), costTime.ToString()));
		}
	}
}
