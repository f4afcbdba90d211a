/*
 * Drives the login flow of the game end to end inside the test engine host and checks what reaches
 * the loopback server, the player's globals, PlayerPrefs and the shown UI. The constructor starts
 * the host against a fresh LoopbackServer, and Dispose clears the host again. Each test first
 * registers the prefabs, bundles and scenes it needs under their Resources paths. It then sets the
 * flow going with a button click, an EventCenter event, a scene load or a native callback, and
 * steps frames with EngineHost.RunUntil until the expected state appears. Canned replies are
 * queued per CGI path before the request happens, and the recorded requests are read back by path
 * and form field. Helper methods build the login screen, the game screens and scene 2, and a small
 * websocket server plays the push service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static GameTestHost;

// Boot to the login screen, the guest, Facebook and QQ/WeChat logins, the login reply, game start, resume, relogin and logout,
// binding Facebook, server push, localised text and the push token report.
[Collection("Engine")]
public class LoginTests : IDisposable
{
	/// <summary>
	/// Records every request the game sends, by CGI path and decoded form, and answers each path
	/// with the reply queued for it through Reply.
	/// </summary>
	readonly LoopbackServer server = new LoopbackServer();
	/// <summary>
	/// Collects the argument of each "Logout" event so tests can check whether, and with which
	/// login type, the game logged out.
	/// </summary>
	readonly List<object> logouts = new List<object>();

	/// <summary>
	/// Runs before each test because xUnit creates a new instance per test, so the server, the
	/// logout list and the host state start empty each time.
	/// </summary>
	public LoginTests()
	{
		GameTestHost.Start(server);
		// Unloads the island assets and steps one frame before a test registers its own prefabs
		// and island entries.
		AssetBundleManager.UnloadIslandAssets();
		EngineHost.Step();
		EventCenter.AddListener("Logout", arg => logouts.Add(arg));
	}

	public void Dispose()
	{
		// Clears the host before disposing the server, so nothing left running in the host gets to
		// send to a closed server.
		GameTestHost.Clear();
		server.Dispose();
	}

	#region Host
	// The login screen's prefabs: Login (controller, buttons, loading bar with tips), the Facebook/guest buttons, the guest warning,
	// the tips panel, the top tip and the native object with the Facebook SDK's delegate.
	static void LoginPrefabs()
	{
		// Registers the Login prefab first, then the extra panels the login screen opens: the
		// platform buttons, the guest warning, the tips popup and the native object.
		LoginPrefab();

		GameObject buttons = Node("FacebookButtons", null, typeof(FacebookButtons));
		buttons.GetComponent<FacebookButtons>().guestButton = Node("Guest", buttons.transform, typeof(Button)).GetComponent<Button>();
		buttons.GetComponent<FacebookButtons>().facebookButton = Node("Facebook", buttons.transform, typeof(Button)).GetComponent<Button>();
		Prefab("Login/FacebookButtons", buttons);

		// The guest warning that the guest button opens; tests dismiss it with its cancel button
		// to go on with the guest login.
		GameObject remind = Node("FbRemind", null, typeof(CanvasGroup));
		FadePopup(remind);
		FbRemind fbRemind = remind.AddComponent<FbRemind>();
		fbRemind.fbRemind = remind.GetComponent<CanvasGroup>();
		fbRemind.confirmButton = Node("Confirm", remind.transform, typeof(Button)).GetComponent<Button>();
		fbRemind.cancelButton = Node("Cancel", remind.transform, typeof(Button)).GetComponent<Button>();
		fbRemind.spineAni = Node("Shark", remind.transform, typeof(SkeletonGraphic)).GetComponent<SkeletonGraphic>();
		Prefab("FBRemind/FbRemind", remind);

		GameObject tips = Node("Tips", null);
		TipsPanel panel = tips.AddComponent<TipsPanel>();
		GameObject popup = Node("Popup", tips.transform);
		// The popup starts inactive so the panel is hidden until a tip is set on it.
		popup.SetActive(false);
		panel.popup = FadePopup(popup);
		panel.tittle = Node("Title", popup.transform, typeof(Text)).GetComponent<Text>();
		panel.content = Node("Content", popup.transform, typeof(Text)).GetComponent<Text>();
		Prefab("SmallFunction/Tips", tips);

		TopTipPrefab();
		// One object holds the native bridge together with the push and Facebook delegates, as
		// StartServices instantiates it.
		Prefab("Prefabs/Common/Native", Node("Native", null, typeof(AndroidNative), typeof(PushDelegate), typeof(FacebookDelegate)));
	}

	// What StartScene sets up for the login scene: the native object (with the Facebook SDK's delegate) and the top tip.
	static void StartServices()
	{
		// Instantiated rather than only registered, so the delegates are live before any login
		// button is pressed.
		UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/Common/Native"));
		// Run drives the coroutine to its end and returns true when it completed.
		Assert.True(Run(TopTip.Initialize()));
	}

	// The login screen as StartScene leaves it: services up, then the login UI over scene 1 with its buttons shown.
	static void OpenLoginScreen()
	{
		LoginPrefabs();
		StartServices();
		// LoadScene is a coroutine, so the screen is only ready once the buttons are active in the
		// hierarchy, which the wait below checks.
		CoroutineProxy.Start(LoginController.LoadScene());
		Assert.True(EngineHost.RunUntil(() => Shown<FacebookButtons>() != null && Shown<FacebookButtons>().gameObject.activeInHierarchy));
	}

	// The login reply of player 1001, whose assets come from the test's server.
	string LoginReply()
	{
		// APP_ROOT is set to the loopback server's base URL so the asset config and language file
		// requests land on it. The building list has five entries, matching the five rows of the
		// price table.
		return "{\"_d\":{\"ret\":0,\"uid\":1001,\"mtkey\":\"mt-77\",\"skey\":\"sk-77\",\"name\":\"Captain Ann\",\"cur_pic\":5,\"money\":12500,"
			+ "\"diamond\":40,\"planet\":{\"star\":9,\"cur_planet\":2,\"building\":[{\"lv\":2,\"hp\":1},{\"lv\":1,\"hp\":1},{\"lv\":0,\"hp\":1},{\"lv\":0,\"hp\":1},{\"lv\":0,\"hp\":1}]},"
			+ "\"planetConfig\":{\"price\":[[100,200,300,400,500],[100,200,300,400,500],[100,200,300,400,500],[100,200,300,400,500],[100,200,300,400,500]]},\"planetCount\":3,\"AssetBundles\":\"config.json\",\"APP_ROOT\":\"" + server.BaseUrl + "\","
			+ "\"props\":{\"heart\":4,\"vip\":-1},\"deviceToken\":\"tok-1\"},\"_t\":1500000000}";
	}
	#endregion

	/// <summary>
	/// Decodes a WWWForm body into a dictionary. Each '&amp;' entry is split at its first '=' only,
	/// and both sides are URL-decoded, so "a=1&amp;b=x%3Dy" gives a = "1" and b = "x=y". Empty
	/// entries are skipped, and a repeated key keeps its last value.
	/// </summary>
	static Dictionary<string, string> Fields(WWWForm form)
	{
		var fields = new Dictionary<string, string>();
		foreach (string pair in Encoding.UTF8.GetString(form.data).Split('&', StringSplitOptions.RemoveEmptyEntries))
		{
			string[] kv = pair.Split('=', 2);
			fields[WebUtility.UrlDecode(kv[0])] = WebUtility.UrlDecode(kv[1]);
		}
		return fields;
	}

	#region FacebookUserData
	const string MeReply = "{\"name\":\"Ann Lee\",\"first_name\":\"Ann\",\"gender\":\"female\",\"email\":\"ann@example.com\",\"id\":\"1029384756\"}";

	[Fact]
	public void ParseReadsTheProfileOfTheMeReply()
	{
		// A well-formed profile reply must set valid and fill the id, name, gender and email
		// fields.
		var user = new FacebookUserData();
		user.Parse(MeReply);

		Assert.True(user.valid);
		Assert.Equal("1029384756", user.uid);
		Assert.Equal("Ann Lee", user.nick);
		Assert.Equal("female", user.gender);
		Assert.Equal("ann@example.com", user.email);
	}

	[Theory]
	[InlineData("<html>Service Unavailable</html>")]
	[InlineData("{\"error\":{\"message\":\"Invalid OAuth access token.\",\"code\":190}}")]
	[InlineData("")]
	[InlineData(null)]
	public void ParseOfABadReplyLeavesNoValidProfile(string reply)
	{
		var user = new FacebookUserData();
		// A good reply is parsed first, so the asserts show that a bad reply clears the earlier
		// profile rather than leaving the defaults untouched.
		user.Parse(MeReply);
		user.Parse(reply);

		Assert.False(user.valid);
		Assert.Equal(string.Empty, user.uid);
		Assert.Equal(string.Empty, user.nick);
	}
	#endregion

	#region Tencent
	[Fact]
	public void MsdkLoginFormCarriesTheQQSignIn()
	{
		// Login type 3 is the QQ sign-in; the cancel test below pairs 3 with QQ and 4 with WeChat.
		var user = new TencentUserData
		{
			loginType = 3,
			openid = "7A1C0F2E",
			accessToken = "qq-access",
			payToken = "qq-pay",
			pf = "desktop_m_qq-2002-android",
			pfKey = "pf-key"
		};

		// The form renames openid to siteuid and pfKey to pfkey. Comparing whole dictionaries also
		// shows that no other field is sent.
		Assert.Equal(new Dictionary<string, string>
		{
			{ "loginType", "3" },
			{ "siteuid", "7A1C0F2E" },
			{ "access_token", "qq-access" },
			{ "pay_token", "qq-pay" },
			{ "pf", "desktop_m_qq-2002-android" },
			{ "pfkey", "pf-key" }
		}, Fields(TencentDelegate.CreateMsdkLoginForm(user)));
	}
	#endregion

	#region Boot and login screen
	[Fact]
	public void BootLoadsTheLoginSceneAndShowsTheLoginButtons()
	{
		// The platform folder and audio bundles are what StartScene loads before it moves on to
		// the login scene.
		Bundle(Utils.GetPlatformFolder());
		Bundle(Config.AudioAssetBundle);
		LoginPrefabs();
		CommonPrefabs();
		// Each path's last segment becomes the node name, so "Common/Loading" registers a node
		// named "Loading".
		foreach (string path in new[] { "Common/Loading", "Main/UI_Main", "Main/UI_Menu", "Wheel/Wheel", "Common/SecondPopMask" })
			Prefab(path, Node(path.Substring(path.IndexOf('/') + 1), null));
		int sceneOne = 0;
		// Counts how often scene 1 is loaded; boot must load it exactly once.
		EngineHost.RegisterScene(1, () => sceneOne++);
		GameObject start = Node("StartScene", null, typeof(Canvas), typeof(CanvasScaler));
		StartScene startScene = start.AddComponent<StartScene>();
		startScene.splash = Node("splash", start.transform, typeof(Image)).GetComponent<Image>();
		startScene.canvasScaler = start.GetComponent<CanvasScaler>();

		// Activating StartScene starts the whole boot sequence that the wait below follows.
		start.SetActive(true);
		Assert.True(EngineHost.RunUntil(() => Shown<FacebookButtons>() != null && Shown<FacebookButtons>().gameObject.activeInHierarchy));

		Assert.Equal(1, sceneOne);
		Assert.NotNull(GameObject.Find("Native"));
		// The start scene is gone once the login scene takes over, and the loading panel stays
		// hidden until a login begins.
		Assert.Null(Shown<StartScene>());
		Assert.Equal(GameStatus.Login, Global.gameStatus);
		Assert.False(Shown<LoginController>().loadingPanel.gameObject.activeSelf);
		// Boot alone sends no login request, because no saved login type is set.
		Assert.Empty(server.Requests.FindAll(r => r.Cgi == "game/login/"));
	}
	[Fact]
	public void TencentBuildShowsItsTestNoticeOnceThenTheQQAndWeChatButtons()
	{
		// With the Tencent platform the login scene shows the test notice and the QQ/WeChat
		// buttons instead of the Facebook ones.
		Global.platform = Platform.Tencent;
		LoginPrefabs();
		GameObject buttons = Node("TencentButtons", null, typeof(TencentButtons));
		buttons.GetComponent<TencentButtons>().QQButton = Node("QQ", buttons.transform, typeof(Button)).GetComponent<Button>();
		buttons.GetComponent<TencentButtons>().WXButton = Node("WX", buttons.transform, typeof(Button)).GetComponent<Button>();
		Prefab("Login/TencentButtons", buttons);
		TecentTestPanel notice = Node("TencentTestPanel", null).AddComponent<TecentTestPanel>();
		notice.pop = FadePopup(notice.gameObject);
		notice.button = Node("OK", notice.transform, typeof(Button)).GetComponent<Button>();
		Prefab("SmallFunction/TencentTestPanel", notice.gameObject);
		StartServices();

		CoroutineProxy.Start(LoginController.LoadScene());
		// The buttons must not appear while the notice is up; they come only after the notice is
		// closed.
		Assert.True(EngineHost.RunUntil(() => (notice = Shown<TecentTestPanel>()) != null && notice.pop.visible));
		Assert.Null(Shown<TencentButtons>());
		notice.Close();
		Assert.True(EngineHost.RunUntil(() => Shown<TencentButtons>() != null));

		// Compared with == rather than Assert.Null, because Unity's overloaded == reports a
		// destroyed object as null while the C# reference is still set.
		Assert.True(notice == null);
		// The saved key is what keeps the notice from being shown on the next start.
		Assert.True(PlayerPrefs.HasKey("HaveShowTencentTest"));
		// Pressing the QQ button sets login type 3 and shows the connecting-to-QQ status before
		// any sign-in result arrives.
		Shown<TencentButtons>().QQButton.onClick.Invoke();
		Assert.Equal(3, Global.loginType);
		Assert.Equal(Language.GetText("Tencent.connectToQQ"), Shown<LoginController>().describe.text);
	}
	#endregion

	#region Guest login
	[Fact]
	public void GuestLoginSendsTheLoginRequestAndShowsTheServersRefusal()
	{
		OpenLoginScreen();
		// A negative ret is a refusal. The message's \r and \n are each expected to become a space
		// in the tip, which gives the two spaces asserted below.
		server.Reply("game/login/", "{\"_d\":{\"ret\":-10001,\"msg\":\"Server maintenance\\r\\nuntil 10:00 UTC\"},\"_t\":1500000000}");

		Shown<FacebookButtons>().guestButton.onClick.Invoke();
		Assert.True(EngineHost.RunUntil(() => Shown<FbRemind>() != null && Shown<FbRemind>().GetComponent<Popup>().visible));
		Shown<FbRemind>().cancelButton.onClick.Invoke();
		// Waits for the tip and for two failure reports, because the test expects the refused
		// login to be sent twice.
		Assert.True(EngineHost.RunUntil(() => Shown<TipsPanel>() != null && Shown<TipsPanel>().popup.visible && server.Requests.FindAll(r => r.Cgi == "report/info/").Count == 2, 3000));

		List<LoopbackServer.Request> logins = server.Requests.FindAll(r => r.Cgi == "game/login/");
		Assert.Equal(2, logins.Count);
		Dictionary<string, string> form = logins[0].Form;
		Assert.Equal("0", form["loginType"]);
		// No push token has been saved yet, so the guest login sends an empty deviceToken.
		Assert.Equal(string.Empty, form["deviceToken"]);
		Assert.Equal(SystemInfo.deviceModel, form["deviceModel"]);
		Assert.Equal(SystemInfo.deviceUniqueIdentifier, form["openudid"]);
		Assert.Equal("Android", form["assetBundlesFolder"]);
		// The login request carries _uid 0 because no player is logged in yet.
		Assert.Equal("0", form["_uid"]);
		Assert.Equal(0, Global.loginType);
		Assert.Contains(server.Requests, r => r.Cgi == "report/info/" && r.Form["subType"] == "LoginFailed" && r.Form["error"] == "ret:-10001");
		Assert.Equal("Server maintenance  until 10:00 UTC", Shown<TipsPanel>().content.text);
		// A refused login ends with exactly one Logout event.
		Assert.Single(logouts);
	}

	[Fact]
	public void LoginReplyFillsThePlayerAndTheGameAsksAppRootForTheAssetConfig()
	{
		OpenLoginScreen();
		server.Reply("game/login/", LoginReply());

		Shown<FacebookButtons>().guestButton.onClick.Invoke();
		Assert.True(EngineHost.RunUntil(() => Shown<FbRemind>() != null && Shown<FbRemind>().GetComponent<Popup>().visible));
		Shown<FbRemind>().cancelButton.onClick.Invoke();
		// This asset config request has no reply queued, so the login goes on to fail. The wait
		// ends when that failure has logged out and been reported.
		Assert.True(EngineHost.RunUntil(() => logouts.Count > 0 && server.Requests.Exists(r => r.Cgi == "report/info/"), 3000));

		// The player fields are filled from the reply before the asset step fails, and the uid and
		// device token are also saved to PlayerPrefs.
		Assert.Equal(1001, Global.userData.uid);
		Assert.Equal("Captain Ann", Global.userData.nick);
		Assert.Equal(12500, Global.userData.money);
		Assert.Equal(40, Global.userData.diamond);
		Assert.Equal(9, Global.userData.stars);
		Assert.Equal(5, Global.userData.head);
		Assert.Equal("1001", PlayerPrefs.GetString("User.uid"));
		Assert.Equal("tok-1", PlayerPrefs.GetString("deviceToken"));
		// the asset config comes from APP_ROOT; without it the login fails, is reported, and the game goes back to the login scene
		Assert.Contains(server.Requests, r => r.Cgi == "AssetBundles/Android/config.json");
		Assert.Equal("manifest", server.Requests.Find(r => r.Cgi == "report/info/").Form["error"]);
		Assert.Contains(Language.GetText("Common.loginFail"), QueuedTips());
		// The login type is saved for auto-login only after a login that succeeds; compare the
		// saved 0 in the full login test.
		Assert.False(PlayerPrefs.HasKey("AutoLoginType"));
	}

	[Fact]
	public void GuestWhoPlayedWithFacebookIsOfferedThatSaveFirst()
	{
		// A saved Facebook nick and star count make the guest button offer that save first,
		// instead of the guest warning.
		PlayerPrefs.SetString("Facebook.nick", "Captain Ann");
		PlayerPrefs.SetInt("Facebook.star", 9);
		OpenLoginScreen();
		GameObject go = Node("AnotherSavePanel", null, typeof(CanvasGroup));
		FadePopup(go);
		AnotherSavePanel save = go.AddComponent<AnotherSavePanel>();
		save.canvasGroup = go.GetComponent<CanvasGroup>();
		save.nickText = Node("Nick", go.transform, typeof(Text)).GetComponent<Text>();
		save.levelText = Node("Level", go.transform, typeof(Text)).GetComponent<Text>();
		save.confirmButton = Node("Confirm", go.transform, typeof(Button)).GetComponent<Button>();
		save.cancelButton = Node("Cancel", go.transform, typeof(Button)).GetComponent<Button>();
		save.closeButton = Node("Close", go.transform, typeof(Button)).GetComponent<Button>();
		save.spineAni = Node("Shark", go.transform, typeof(SkeletonGraphic)).GetComponent<SkeletonGraphic>();
		Prefab("AnotherSave/AnotherSavePanel", go);

		Shown<FacebookButtons>().guestButton.onClick.Invoke();
		Assert.True(EngineHost.RunUntil(() => (save = Shown<AnotherSavePanel>()) != null && save.GetComponent<Popup>().visible));
		Assert.Equal("Captain Ann", save.nickText.text);
		Assert.Equal("9", save.levelText.text);

		// Confirming switches to the Facebook login, type 1. No one signs in under the host, so it
		// ends with the failed-connection tip and sends no game login.
		save.confirmButton.onClick.Invoke();
		Assert.True(EngineHost.RunUntil(() => QueuedTips().Count > 0));

		Assert.Equal(1, Global.loginType);
		Assert.Equal(new[] { Language.GetText("Common.connectFBFailed") }, QueuedTips());
		Assert.Empty(server.Requests.FindAll(r => r.Cgi == "game/login/"));
	}

	[Fact]
	public void LoadingShowsTheLoginStatusAndATipForThePlayersIsland()
	{
		// Island 5 selects the island3_5 tip keys. With tip 1 set to null, only tip 0 is left to
		// show.
		PlayerPrefs.SetInt("IslandId", 5);
		Texts("Login.island3_5tips1", null); // the island's single tip
		OpenLoginScreen();
		server.Reply("game/login/", "{\"_d\":{\"ret\":-1}}", 200, 2000);

		Shown<FacebookButtons>().guestButton.onClick.Invoke();
		Assert.True(EngineHost.RunUntil(() => Shown<FbRemind>() != null && Shown<FbRemind>().GetComponent<Popup>().visible));
		Shown<FbRemind>().cancelButton.onClick.Invoke();
		// The status line reads prepareLogin while the login request is still pending, and the
		// game is then in Loading.
		Assert.True(EngineHost.RunUntil(() => Shown<LoginController>().describe.text == Language.GetText("Login.prepareLogin")));

		Assert.Equal(GameStatus.Loading, Global.gameStatus);
		Assert.Equal(Language.GetText("Login.island3_5tips0"), Shown<LoadingProgress>().tips.text);
		Time.timeScale = 10f; // the tip stays past its first eight seconds, and the game runs on
		float later = Time.time + 9f;
		// At time scale 10, nine game seconds pass in under a second of real time. The Task and
		// Wait(5000) bound the real time spent waiting.
		Assert.True(System.Threading.Tasks.Task.Run(() => EngineHost.RunUntil(() => Time.time > later)).Wait(5000));
		Assert.Equal(Language.GetText("Login.island3_5tips0"), Shown<LoadingProgress>().tips.text);
	}
	#endregion

	#region The whole login
	// Scene 2 as the build holds it: the game canvas, the main camera, the UI cameras, the own island with its controller.
	static void MainScene()
	{
		// The builder runs each time scene 2 loads, so every load gets a fresh canvas, cameras and
		// own island.
		EngineHost.RegisterScene(2, () =>
		{
			GameObject canvas = Node("Canvas", null, typeof(Canvas), typeof(CanvasGroup));
			canvas.AddComponent<GameCanvas>().modal = Node("Modal", canvas.transform);
			canvas.SetActive(true);
			MainCamera();
			new GameObject("UI Camera", typeof(Camera));
			new GameObject("UI Effect Camera", typeof(Camera));
			GameObject island = new GameObject("SelfIsland");
			// Components added to an inactive object do not run Awake until it is activated, so
			// the controller's canvas is already assigned when it wakes.
			island.SetActive(false);
			island.AddComponent<Island>();
			island.AddComponent<IslandController>().canvas = canvas.transform as RectTransform;
			island.SetActive(true);
		});
	}

	// The Common bundle's prefabs that GlobalAssets.LoadAssets keeps.
	static void CommonPrefabs()
	{
		Prefab("Common/ShopAssets", Node("ShopAssets", null, typeof(ObjectCache)));
		Prefab("Common/HeadAssets", Node("HeadAssets", null, typeof(SpriteAssets)));
		Prefab("Common/PetIcon", Node("PetIcon", null, typeof(SpriteAssets)));
		Prefab("Common/vip", Node("vip", null, typeof(Image), typeof(VIPImgAsset)));
		Prefab("Common/FriendSrcIcon", Node("FriendSrcIcon", null, typeof(FriendSrcIconSprite)));
	}

	// What StartScene loads for every screen (GlobalAssets), with the wheel whose renderers take the island's wheel texture,
	// and the prefabs the loading screen sets up: the build panel, the map guide, the activity bar.
	static void GameScreens()
	{
		CommonPrefabs();
		foreach (string path in new[] { "Common/Loading", "Main/UI_Main", "Main/UI_Menu", "Common/SecondPopMask", "Build/UI_Build" })
			Prefab(path, Node(path.Substring(path.IndexOf('/') + 1), null));
		// Part builds a Wheel with its referenced child parts; those parts are then given
		// renderers or deactivated.
		Wheel wheel = Part<Wheel>(null, "Wheel");
		Fill(wheel.wheelButton);
		foreach (Component part in new Component[] { wheel.cashKingPanel, wheel.rotate, wheel.staticDecoration.transform, wheel.buttonBase }) part.gameObject.AddComponent<MeshRenderer>();
		foreach (Component part in new Component[] { wheel.underPanel, wheel.energyPanel, wheel.pointer, wheel.leftDecoration.transform, wheel.rightDecoration.transform }) part.gameObject.SetActive(false);
		Node("Rotate", wheel.wheelRotate, typeof(MeshRenderer));
		Prefab("Wheel/Wheel", wheel.gameObject);
		Prefab("Decoration", Node("Decoration", null, typeof(MeshRenderer)));
		Prefab("Guide/MapGuide", Node("MapGuide", null, typeof(MapShipGuide)));
		Prefab("ActCenter/ActivityCenter", Part<ActivityCenter>(null, "ActivityCenter").gameObject);
		// Loads the common bundle's assets now, so the game screens find them already in place
		// during the login.
		Assert.True(Run(Global.assets.LoadAssets()));
	}

	[Fact]
	public void GuestLogsInLoadsTheIslandAndTheGameStarts()
	{
		OpenLoginScreen();
		GameScreens();
		MainScene();
		// The queued replies cover the asset config, the pay centre and every island, UI island,
		// wheel and scene bundle that the two-island config names.
		server.Reply("game/login/", LoginReply().Replace("config.json", "config-2.json")); // a config of its own: the game caches it on disk
		server.Reply("AssetBundles/Android/config-2.json", "{\"island\":[{\"id\":1,\"island\":\"island_1\",\"ui_island\":\"ui_island_1\",\"wheel\":\"wheel_1\",\"map\":\"map_1\",\"name\":\"Reef\"},"
			+ "{\"id\":2,\"island\":\"island_2\",\"ui_island\":\"ui_island_2\",\"wheel\":\"wheel_2\",\"map\":\"map_2\",\"name\":\"Lagoon\"}],\"scene\":[{\"id\":1,\"map_scene\":\"map_scene_1\",\"main_scene\":\"main_scene_1\"}]}");
		server.Reply("paycenter/get/", "{\"_d\":{\"ret\":0,\"list\":[]}}");
		foreach (string bundle in new[] { "island_1", "island_2", "ui_island_2", "wheel_2", "main_scene_1" }) Bundle(bundle);
		List<object> starts = Listen("GameStart");

		Shown<FacebookButtons>().guestButton.onClick.Invoke();
		Assert.True(EngineHost.RunUntil(() => Shown<FbRemind>() != null && Shown<FbRemind>().GetComponent<Popup>().visible));
		Shown<FbRemind>().cancelButton.onClick.Invoke();
		// Waits for either outcome, so a failed login ends the wait early instead of running to
		// the limit.
		Assert.True(EngineHost.RunUntil(() => starts.Count > 0 || logouts.Count > 0, 3000));
		string[] firstRequests = { "feedback/get/", "bigMap/fish", "bigMap/list", "msgcenter/get/" };
		// The login screen is gone and the game's first requests have been sent once the player is
		// in play.
		Assert.True(EngineHost.RunUntil(() => Shown<LoginController>() == null && Array.TrueForAll(firstRequests, cgi => server.Requests.Exists(r => r.Cgi == cgi))));

		Assert.Empty(logouts);
		Assert.Single(starts);
		Assert.Equal(GameStatus.Playing, Global.gameStatus);
		// Exactly one login request was sent, as a guest for the Android asset folder.
		LoopbackServer.Request login = Assert.Single(server.Requests, r => r.Cgi == "game/login/");
		Assert.Equal("0", login.Form["loginType"]);
		Assert.Equal("Android", login.Form["assetBundlesFolder"]);
		Assert.Equal(1001, Global.userData.uid);
		Assert.Equal("Captain Ann", Global.userData.nick);
		// The player starts on island 2, the cur_planet of the reply.
		Assert.Equal(2, Global.islandData.islandId);
		Assert.Equal(2, Global.userData.maxIslandId); // the asset config knows two islands
		Assert.Contains(server.Requests, r => r.Cgi == "AssetBundles/Android/config-2.json");
		Assert.True(Global.selfIsland != null && Global.camera != null && Global.canvas != null);
		// A successful guest login saves type 0, which the next start uses to log in without the
		// buttons.
		Assert.Equal(0, PlayerPrefs.GetInt("AutoLoginType", -1));
		// Requests after login carry the uid and mtkey from the login reply.
		Assert.Equal("1001", server.Requests.Find(r => r.Cgi == "feedback/get/").Form["_uid"]);
		Assert.Equal("mt-77", server.Requests.Find(r => r.Cgi == "feedback/get/").Form["_mtkey"]);
	}
	#endregion

	#region Facebook and QQ
	[Fact]
	public void FacebookLoginThatNobodySignsIntoGoesBackToTheButtons()
	{
		OpenLoginScreen();

		// The status text is set at once; the failure tip comes in a later frame.
		Shown<FacebookButtons>().facebookButton.onClick.Invoke();
		Assert.Equal(Language.GetText("Login.connectToFacebook"), Shown<LoginController>().describe.text);
		Assert.True(EngineHost.RunUntil(() => QueuedTips().Count > 0));

		Assert.Equal(new[] { "Could not connect to Facebook." }, QueuedTips());
		Assert.Equal(1, Global.loginType);
		// After the failure the buttons are back and the loading panel is hidden.
		Assert.True(Shown<LoginController>().loginButtons.gameObject.activeSelf);
		Assert.False(Shown<LoginController>().loadingPanel.gameObject.activeSelf);
		Assert.Empty(server.Requests.FindAll(r => r.Cgi == "game/login/"));
	}

	[Theory]
	[InlineData(3, "Tencent.QQLoginCanceled")]
	[InlineData(4, "Tencent.WXLoginCanceled")]
	public void TencentLoginThatTheUserCancelsSaysSo(int loginType, string tip)
	{
		OpenLoginScreen();

		// 3 calls the QQ login and any other value the WeChat login; the host's sign-in reports a
		// cancel, and each type shows its own cancel tip.
		if (loginType == 3) Shown<LoginController>().OnQQLogin();
		else Shown<LoginController>().OnWXLogin();
		Assert.True(EngineHost.RunUntil(() => QueuedTips().Count > 0));

		Assert.Equal(new[] { Language.GetText(tip) }, QueuedTips());
		Assert.True(Shown<LoginController>().loginButtons.gameObject.activeSelf);
		Assert.Empty(server.Requests.FindAll(r => r.Cgi == "game/login/"));
	}

	[Fact]
	public void BindingFacebookThatNobodySignsIntoSendsNoBindAndSaysSo()
	{
		LoginPrefabs();
		StartServices();

		// Argument 1 asks to bind the Facebook account, the same number the Facebook login uses as
		// its type.
		EventCenter.Invoke("BindAccount", 1);
		Assert.True(EngineHost.RunUntil(() => QueuedTips().Count > 0));

		Assert.Equal(new[] { Language.GetText("Common.connectFBFailed") }, QueuedTips());
		// No bind request and no logout follow a sign-in that fails.
		Assert.Empty(server.Requests.FindAll(r => r.Cgi == "game/bind/"));
		Assert.Empty(logouts);
	}
	#endregion

	#region Auto-login, relogin and logout
	[Fact]
	public void SavedLoginTypeLogsInWithoutTheButtons()
	{
		// A saved type 0 makes LoadScene log in as a guest straight away, without StartServices or
		// the buttons.
		PlayerPrefs.SetInt("AutoLoginType", 0);
		LoginPrefabs();
		server.Reply("game/login/", "{\"_d\":{\"ret\":-1}}");

		CoroutineProxy.Start(LoginController.LoadScene());
		Assert.True(EngineHost.RunUntil(() => server.Requests.Exists(r => r.Cgi == "game/login/")));

		Assert.Equal("0", server.Requests.Find(r => r.Cgi == "game/login/").Form["loginType"]);
		// The buttons are never created on the auto-login path.
		Assert.Null(Shown<FacebookButtons>());
	}

	[Fact]
	public void LogoutReloadsTheLoginSceneAndLogsInAgainAsTheSameType()
	{
		OpenLoginScreen();
		server.Reply("game/login/", "{\"_d\":{\"ret\":-1}}");
		// Kept so the test can show that this controller is destroyed by the reload.
		GameController first = Shown<GameController>();
		// Replaces the scene 1 builder for the reload. It creates a new GameController and points
		// the CGI base at this server again, so the relogin is recorded here.
		EngineHost.RegisterScene(1, () =>
		{
			new GameObject("GameController", typeof(GameController));
			Global.CgiBaseUrl = server.BaseUrl;
		});
		LoginController firstLogin = Shown<LoginController>();
		// Logout is only handled as a relogin while the game is in play.
		Global.gameStatus = GameStatus.Playing;

		EventCenter.Invoke("Logout", 0);
		Assert.True(EngineHost.RunUntil(() => server.Requests.Exists(r => r.Cgi == "game/login/")));

		// Unity's == is needed here too: the old controllers are destroyed, not cleared.
		Assert.True(first == null);
		Assert.True(firstLogin == null);
		Assert.NotNull(Shown<GameController>());
		Assert.Equal("0", server.Requests.Find(r => r.Cgi == "game/login/").Form["loginType"]);
		// The new login runs through the loading state with the logged-out type 0.
		Assert.Equal(GameStatus.Loading, Global.gameStatus);
	}

	[Fact]
	public void ReturningAfterTheReloginTimeLogsOutAsTheSameLoginType()
	{
		GameController controller = Shown<GameController>();
		Global.gameStatus = GameStatus.Playing;
		Global.loginType = 1;
		// One second past the relogin limit. The next resume must log out with the current type 1
		// and send nothing.
		Set(controller, "pauseTime", DateTime.Now.AddSeconds(-Config.ReloginTime - 1));

		controller.SendMessage("OnApplicationPause", false);

		Assert.Equal(new object[] { 1 }, logouts);
		Assert.Empty(server.Requests);
	}

	[Fact]
	public void ReturningAfterTheUpdateTimeRefreshesMoneyAndBuildings()
	{
		GameController controller = Shown<GameController>();
		Global.gameStatus = GameStatus.Playing;
		// Money 100 and the fresh island data are set so that the values asserted below can only
		// have come from the update reply.
		Global.userData.money = 100;
		Island island = Node("Island", null).AddComponent<Island>();
		island.data = Global.islandData;
		Global.selfIsland = island;
		var updated = new List<object>();
		EventCenter.AddListener("GameUpdated", arg => updated.Add(arg));
		server.Reply("game/update/", "{\"_d\":{\"ret\":0,\"money\":777,\"planet\":{\"building\":[{\"lv\":3,\"hp\":1},{\"lv\":1,\"hp\":0.5}]}}}");
		// One second past the update limit but short of the relogin limit, so the resume asks for
		// game/update/ instead of logging out.
		Set(controller, "pauseTime", DateTime.Now.AddSeconds(-Config.UpdateTime - 1));

		controller.SendMessage("OnApplicationPause", false);
		Assert.True(EngineHost.RunUntil(() => updated.Count > 0));

		Assert.Single(server.Requests, r => r.Cgi == "game/update/");
		Assert.Equal(777, Global.userData.money);
		// The reply lists two buildings; the three remaining slots of the five read 0. The half hp
		// of the second building is kept as 0.5.
		Assert.Equal(new[] { 3, 1, 0, 0, 0 }, Global.islandData.buildings);
		Assert.Equal(0.5f, Global.islandData.buildingHps[1]);
		Assert.Empty(logouts);
	}

	[Fact]
	public void ReturningAfterAShortPauseChangesNothing()
	{
		GameController controller = Shown<GameController>();
		Global.gameStatus = GameStatus.Playing;
		// Pausing stamps the pause time as now, so resuming at once crosses neither limit.
		controller.SendMessage("OnApplicationPause", true);

		controller.SendMessage("OnApplicationPause", false);
		// One frame lets any request the resume might start go out before the checks.
		EngineHost.Step();

		Assert.Empty(server.Requests);
		Assert.Empty(logouts);
	}
	#endregion

	#region Game start and server push
	[Fact]
	public void GameStartPutsThePlayerInTheGameAndRunsThePostLoginQueue()
	{
		LoginPrefabs();
		StartServices();
		MainCamera();
		// Island entries for ids 1 to 3, because the constructor unloaded the island assets.
		for (int id = 1; id <= 3; id++) AssetBundleManager.islandAssets[id] = new IslandAsset { islandId = id, islandAssetBundle = "island_" + id };
		LitJson.JsonData login = LitJson.JsonMapper.ToObject(LoginReply())["_d"];
		// vipReward 1 adds the VIP reward request to the post-login queue.
		login["vipReward"] = 1;
		// LoginSuccess stores the reply as the player's data, so that GameStart has a logged-in
		// player to start.
		EventCenter.Invoke("LoginSuccess", login);

		EventCenter.Invoke("GameStart");
		// its own requests, and the post-login queue's: the notice board, the VIP reward, the message check
		string[] cgis = { "feedback/get/", "bigMap/fish", "bigMap/list", "changeLog/get", "props/reward/", "msgcenter/get/" };
		Assert.True(EngineHost.RunUntil(() => Array.TrueForAll(cgis, cgi => server.Requests.Exists(r => r.Cgi == cgi))));

		Assert.Equal(GameStatus.Playing, Global.gameStatus);
		// The notice board is asked for a single entry, under the player's uid.
		Assert.Equal("1", server.Requests.Find(r => r.Cgi == "feedback/get/").Form["limit"]);
		Assert.Equal("1001", server.Requests.Find(r => r.Cgi == "feedback/get/").Form["_uid"]);
	}

	// Plays the game's push server: a websocket on 127.0.0.1 that records what the game sends and sends what the test gives.
	sealed class PushServer : IDisposable
	{
		/// <summary>
		/// Listens over HTTP and upgrades the first request it accepts to a websocket.
		/// </summary>
		readonly HttpListener mListener = new HttpListener();
		public readonly string Url;
		public readonly List<string> Received = new List<string>();
		public System.Net.WebSockets.WebSocket Socket;

		public PushServer()
		{
			// Port 0 lets the system choose a free port; the probe is stopped so the HttpListener
			// can take the same port.
			var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			mListener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			mListener.Start();
			Url = "ws://127.0.0.1:" + port + "/";
			// Accepts one client and then records each text frame, up to 4096 bytes, until the
			// client sends a close.
			System.Threading.Tasks.Task.Run(async () =>
			{
				Socket = (await (await mListener.GetContextAsync()).AcceptWebSocketAsync(null)).WebSocket;
				var buffer = new byte[4096];
				while (true)
				{
					var r = await Socket.ReceiveAsync(new ArraySegment<byte>(buffer), System.Threading.CancellationToken.None);
					if (r.MessageType == System.Net.WebSockets.WebSocketMessageType.Close) return;
					// Locked because the test thread reads Received while the pool thread adds to
					// it.
					lock (Received) Received.Add(Encoding.UTF8.GetString(buffer, 0, r.Count));
				}
			});
		}

		/// <summary>
		/// Blocks until sent. Socket is set only after the client connects, so callers wait for the
		/// client's first message first.
		/// </summary>
		public void Send(string message)
		{
			Socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(message)), System.Net.WebSockets.WebSocketMessageType.Text, true, System.Threading.CancellationToken.None).Wait();
		}

		public void Dispose() { mListener.Close(); }
	}

	// Frames until the push server's socket has done its part (it runs on the thread pool, not on the frame loop).
	static bool Until(Func<bool> done)
	{
		// The short sleep each frame gives the thread-pool socket time to move, because it does
		// not advance with the frame loop.
		return EngineHost.RunUntil(() => { System.Threading.Thread.Sleep(2); return done(); }, 2000);
	}

	[Fact]
	public void PushServerHearsTheLoginAndItsStealFeedbackAndGiftNewsReachThePlayer()
	{
		using (var push = new PushServer())
		{
			// socketUrl points the client at this server; the uid and mtkey set here must come
			// back in the login message.
			Global.userData.uid = 1001;
			Global.userData.mtkey = "mt-77";
			Global.userData.money = 5000;
			Global.userData.socketUrl = push.Url;
			LoginPrefabs();
			StartServices();
			// The client connects on creation and sends its login message first.
			var client = new WebSocketClient();
			Assert.True(Until(() => { lock (push.Received) return push.Received.Count > 0; }));

			LitJson.JsonData login = LitJson.JsonMapper.ToObject(push.Received[0]);
			Assert.Equal("login", (string)login["msgType"]);
			Assert.Equal(1001, (int)login["uid"]);
			Assert.Equal("mt-77", (string)login["mtkey"]);

			push.Send("{\"msgType\":\"UserSteal\",\"name\":\"Bob\",\"totalMoney\":5000,\"stealMoney\":300}");
			push.Send("{\"msgType\":\"Feedback\"}");
			Assert.True(Until(() => SettingsPanel.feedbackNoticeVisible));
			// The steal leaves 4700, which is 5000 less the 300 taken, and the feedback push turns
			// on the settings notice.
			Assert.Equal(4700, Global.userData.money);

			push.Send("{\"msgType\":\"AddAsset\",\"reason\":\"A gift from the crew\",\"money\":5200,\"diamond\":3}");
			// AddAsset carries the new total: money becomes 5200, not 4700 plus 5200, and its
			// reason is queued as a tip.
			Assert.True(Until(() => Global.userData.money == 5200));
			Assert.Equal(3, Global.userData.diamond);
			Assert.Equal(new[] { "A gift from the crew" }, QueuedTips());
			client.Disconnect();
		}
	}
	#endregion

	#region Localisation
	[Fact]
	public void TextWithALanguageKeyShowsItsTextInThePlayersLanguage()
	{
		GameObject go = Node("Status", null, typeof(Text));
		// The spaces around the key are there to show that the lookup still finds the text.
		go.AddComponent<Language>().key = " Login.prepareLogin ";

		go.SetActive(true);

		Assert.Equal("English", Language.CurrentLanguage);
		Assert.Equal("Logging in...", go.GetComponent<Text>().text);
		Assert.Equal(new[] { "Pets help you defend and attack.", "Invite friends to get free spins." }, Language.GetArray("Login.island6_tips"));

		// A language whose font is the built-in one, with effects off: the effect's colour paints the text.
		Language.fonts = new Font[1];
		Set(typeof(Language), "styleTypes", new[] { "DoNotChange" });
		Set(typeof(Language), "outlineRates", new[] { 1f });
		Set(typeof(Language), "lineSpacingRates", new[] { 1f });
		try
		{
			GameObject pet = Node("PetName", null, typeof(Text));
			pet.AddComponent<Language>().effect = Language.TextEffectType.PetBlue;
			pet.SetActive(true);
			// The PetBlue effect's colour is painted onto the text.
			Assert.Equal((Color)new Color32(8, 149, 180, 255), pet.GetComponent<Text>().color);
		}
		finally
		{
			// Restores English and reloads its tables, so later tests see the default texts and
			// styles.
			Language.CurrentLanguage = "English";
			Language.Initialize();
		}
	}

	[Fact]
	public void ANewerLanguageFileNamedAtLoginIsFetchedAndItsTextsShowAfterARestart()
	{
		server.Reply("paycenter/get/", "{\"_d\":{\"ret\":0,\"list\":[]}}");
		// The reply defines one key; after the restart it must replace the shipped text for that
		// key.
		server.Reply("AssetBundles/Android/Language_9f1c.txt", "Login.prepareLogin = Signing in...\n"); // under APP_ROOT, which the login reply points at this server
		LoginPrefabs();
		StartServices();
		MainCamera();
		for (int id = 1; id <= 3; id++) AssetBundleManager.islandAssets[id] = new IslandAsset { islandId = id, islandAssetBundle = "island_" + id };
		LitJson.JsonData login = LitJson.JsonMapper.ToObject(LoginReply())["_d"];
		// The upLanguage value is fetched from the Android asset folder under APP_ROOT, as the
		// requested path shows. It is saved as Localization/English/Language.txt under the
		// persistent data path.
		login["upLanguage"] = "English_Language_9f1c.txt";
		EventCenter.Invoke("LoginSuccess", login);
		EventCenter.Invoke("GameStart");
		string file = System.IO.Path.Combine(Application.persistentDataPath, "Localization", "English", "Language.txt");
		Assert.True(EngineHost.RunUntil(() => System.IO.File.Exists(file)));
		try
		{
			Language.CurrentLanguage = Language.CurrentLanguage; // the next start reads the texts afresh
			GameObject go = Node("Status", null, typeof(Text));
			go.AddComponent<Language>().key = "Login.prepareLogin";
			go.SetActive(true);

			Assert.Equal("Signing in...", go.GetComponent<Text>().text);
		}
		finally
		{
			// Deleted so the downloaded texts do not leak into other tests.
			System.IO.File.Delete(file);
			Language.CurrentLanguage = "English";
			Language.Initialize();
		}
	}

	[Fact]
	public void ALanguageFileThatFailsToDownloadIsNotSavedAndTheTextsStay()
	{
		server.Reply("paycenter/get/", "{\"_d\":{\"ret\":0,\"list\":[]}}");
		LoginPrefabs();
		StartServices();
		MainCamera();
		for (int id = 1; id <= 3; id++) AssetBundleManager.islandAssets[id] = new IslandAsset { islandId = id, islandAssetBundle = "island_" + id };
		LitJson.JsonData login = LitJson.JsonMapper.ToObject(LoginReply())["_d"];
		login["upLanguage"] = "English_Language_9f1c.txt"; // the server has no such file: the download fails
		EventCenter.Invoke("LoginSuccess", login);
		EventCenter.Invoke("GameStart");
		string file = System.IO.Path.Combine(Application.persistentDataPath, "Localization", "English", "Language.txt");
		// Waits for the request, then lets frames run so that a save, had one happened, would be
		// on disk before the check.
		Assert.True(EngineHost.RunUntil(() => server.Requests.Any(r => r.Cgi == "AssetBundles/Android/Language_9f1c.txt")));
		EngineHost.RunUntil(() => false, 30);
		try
		{
			// A failed download writes no file, so the shipped texts stay in use.
			Assert.False(System.IO.File.Exists(file));
		}
		finally
		{
			System.IO.File.Delete(file);
		}
	}
	#endregion

	#region Native bridges
	[Fact]
	public void PushRegistrationReportsTheTokenOnce()
	{
		Global.userData.uid = 1001;
		server.Reply("report/token/", "{\"_d\":{\"ret\":0}}");
		AndroidNative native = Node("Native", null).AddComponent<AndroidNative>();

		// The regId from the native callback is sent as the token, under the player's uid.
		native.OnRegistered("{\"regId\":\"gcm-4711\"}");
		// Frames run on after the first report so that any second report would be recorded too;
		// Assert.Single then proves there is only one.
		EngineHost.RunUntil(() => false, 30);

		LoopbackServer.Request report = Assert.Single(server.Requests, r => r.Cgi == "report/token/");
		Assert.Equal("gcm-4711", report.Form["token"]);
		Assert.Equal("1001", report.Form["_uid"]);
	}
	#endregion

	#region Day rollover
	[Fact]
	public void WhenTheServersDayEndsTheGameRaisesNewDaysOnce()
	{
		var days = Listen("NewDays");
		// UTC+1 puts the server's midnight 3600 seconds before the next UTC midnight, so
		// subtracting 3601 leaves one second to go.
		Config.TimeZone = 1;
		NewDays.init();
		NewDays.UpdateRemainTime((NewDays.LocalTimeStamp / 86400 + 1) * 86400 - 3601); // the server's clock says a second to midnight (UTC+1)
		// Sleeps past that second so the rollover is due on the next frames.
		System.Threading.Thread.Sleep(1100);

		EngineHost.RunUntil(() => false, 130);

		Assert.Single(days);
		// Right after the rollover almost a whole day of 86400 seconds remains.
		Assert.InRange(NewDays.remainTime, 86000, 86400);

		// Already 1800 seconds into the new server day, so about 86400 − 1800 = 84600 seconds
		// remain, and no second NewDays is raised.
		NewDays.UpdateRemainTime((NewDays.LocalTimeStamp / 86400 + 1) * 86400 - 1800); // half past midnight there: the day has already rolled over
		EngineHost.RunUntil(() => false, 130);

		Assert.Single(days);
		Assert.InRange(NewDays.remainTime, 84000, 84600);
	}

	[Fact]
	public void ALoginFortySecondsBeforeTheServersMidnightRollsTheDayOverNoSooner()
	{
		var days = Listen("NewDays");
		NewDays._GameStartTimeStamp = 0; // a fresh process
		server.Reply("paycenter/get/", "{\"_d\":{\"ret\":0,\"list\":[]}}");
		// the reply as the game's HTTP hook hands it on (the server's time in it): 23:59:20 at the server's UTC+1
		LitJson.JsonData login = LitJson.JsonMapper.ToObject(LoginReply().Replace("},\"_t\":1500000000}", ",\"timezone\":1,\"_t\":1800053960}}"))["_d"];

		EventCenter.Invoke("LoginSuccess", login);
		EngineHost.RunUntil(() => false, 130);

		// No NewDays may be raised before the server's midnight.
		Assert.Empty(days);
		Assert.InRange(NewDays.UpdateRemainTime(), 1, 40);
	}
	#endregion

	#region Back key
	[Fact]
	public void BackOnTheLoginScreenQuitsAndInPlayAsksFirst()
	{
		// Cleared so the quit question is the one with a cancel button, which the test checks
		// below.
		UIQuit.isForce = false;
		var log = new List<string>();
		// The test reads a quit from the "Application.Quit" log line, since the test host keeps
		// running.
		Application.logMessageReceivedThreaded += (text, stack, type) => log.Add(text);
		Global.gameStatus = GameStatus.Login;

		// On the login screen the back key quits at once.
		AndroidBtnBack.OnClick();
		Assert.Contains("Application.Quit", log);

		log.Clear();
		Global.gameStatus = GameStatus.Playing;
		MainCamera();
		Prefab("Confirm/UI_Quit", root =>
		{
			UIQuit quit = root.AddComponent<UIQuit>();
			quit.popup = FadePopup(root);
			quit.confirmButton = Node("Confirm", root, typeof(Button)).GetComponent<Button>();
			quit.cancelButton = Node("Cancel", root, typeof(Button)).GetComponent<Button>();
		});
		UIQuit shown = null;
		// In play the back key opens the quit question and does not quit.
		AndroidBtnBack.OnClick();
		Assert.True(EngineHost.RunUntil(() => (shown = Shown<UIQuit>()) != null && shown.popup.visible));
		Assert.True(shown.cancelButton.gameObject.activeSelf);
		Assert.DoesNotContain("Application.Quit", log);

		AndroidBtnBack.OnClick(); // back again takes the question away
		Assert.True(EngineHost.RunUntil(() => !shown.popup.visible));
		Assert.DoesNotContain("Application.Quit", log);
	}
	#endregion

	#region Facebook share
	[Theory]
	[InlineData("")]
	[InlineData("fb-77")]
	public void AShareThatFacebookRefusesSaysSoAndClearsTheLoading(string platformUid)
	{
		TopTips();
		// The feed and CDN URLs point at this server, which has no feed reply queued, so the share
		// is refused.
		Global.FeedUrl = server.BaseUrl + "feed/";
		Global.CdnUrl = server.BaseUrl;
		var shares = Listen("FBShare");
		bool done = false;

		// The loading indicator is on while the share runs. The callback sets done once Facebook's
		// answer is handled.
		FacebookDelegate.Share("olTime", () => done = true, Utils.Hash("platformUid", platformUid));
		Assert.True(Global.loadingActive);

		Assert.True(EngineHost.RunUntil(() => done));
		Assert.False(Global.loadingActive);
		Assert.Equal(new object[] { "fail" }, shares);
		EngineHost.Step();
		// After one step the tip may already be shown rather than queued, so both places are
		// searched.
		Assert.Contains(Language.GetText("Feed.false"), QueuedTips().Concat(ShownTips()));
	}
	#endregion

	#region Head images
	// A head in a row, as the rows hand their player's head on with BroadcastMessage("updateData").
	static Image Head(GameObject row)
	{
		// Each head carries the ImgUtils for "head" with an empty url, so the row's updateData
		// message sets its picture.
		Image head = Node("Head", row, typeof(Image)).GetComponent<Image>();
		ImgUtils img = head.gameObject.AddComponent<ImgUtils>();
		img.attr = "head";
		img.url = string.Empty;
		return head;
	}

	[Fact]
	public void AHeadShowsTheSpriteOrTheNumberedHeadItIsGiven()
	{
		CommonAssets();
		// Numbered heads count from 1, so "head/3" takes heads[2].
		Global.assets.heads[2] = new Sprite { name = "head3" };
		GameObject row = Node("Row", null);
		Image head = Head(row);
		row.SetActive(true);
		Sprite own = new Sprite { name = "own" };

		row.BroadcastMessage("updateData", Utils.Hash("head", own));
		Assert.Same(own, head.sprite);

		// head_display false keeps the sprite but disables the Image.
		row.BroadcastMessage("updateData", Utils.Hash("head", "head/3", "head_display", false));
		Assert.Equal("head3", head.sprite.name);
		Assert.False(head.enabled);
	}

	[Fact]
	public void AnInternetHeadShowsThePlaceholderUntilThePictureComesAndIsFetchedOnce()
	{
		CommonAssets();
		// heads[26] is the placeholder shown while an internet head is loading.
		Global.assets.heads[26] = new Sprite { name = "head27" };
		// A 4×6 PNG, so the height of 6 proves that the downloaded picture was applied rather than
		// the placeholder.
		byte[] png = new Texture2D(4, 6).EncodeToPNG();
		// The same free-port probe as the push server, for the picture host.
		var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		string url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
		probe.Stop();
		int asked = 0;
		using (var host = new HttpListener()) // the picture host: answers each picture as a PNG
		{
			host.Prefixes.Add(url);
			host.Start();
			System.Threading.Tasks.Task.Run(async () =>
			{
				while (host.IsListening)
				{
					HttpListenerContext c = await host.GetContextAsync();
					// Counts requests with Interlocked because it runs on a pool thread while the
					// test reads the count.
					System.Threading.Interlocked.Increment(ref asked);
					c.Response.ContentType = "image/png";
					c.Response.OutputStream.Write(png, 0, png.Length);
					c.Response.Close();
				}
			});
			GameObject row = Node("Row", null);
			Image first = Head(row), second = Head(row);
			row.SetActive(true);

			first.BroadcastMessage("updateData", Utils.Hash("head", url + "ann.png"));
			Assert.Equal("head27", first.sprite.name);
			Assert.True(EngineHost.RunUntil(() => first.sprite.texture != null));
			Assert.Equal(6, first.sprite.texture.height);

			// A second head with the same URL gets the cached texture at once, and the host is
			// asked only once.
			second.BroadcastMessage("updateData", Utils.Hash("head", url + "ann.png"));
			Assert.Same(first.sprite.texture, second.sprite.texture);
			Assert.Equal(1, asked);
		}
	}
	#endregion
}
