using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Signing in: the Facebook profile and the QQ/WeChat sign-in the login form carries, and a guest login through the login screen.
[Collection("Engine")]
public class LoginTests : IDisposable
{
	readonly LoopbackServer server = new LoopbackServer();

	public LoginTests()
	{
		EngineHost.Reset();
		EventCenter.RemoveAll();
		Global.Reset();
		Popup.Reset();
		((IDictionary)typeof(GameAssets).GetField("requests", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
	}

	public void Dispose()
	{
		HTTP.beforeReqeust = null;
		HTTP.beforeCallback = null;
		EventCenter.RemoveAll();
		EngineHost.Reset();
		server.Dispose();
	}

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
		var user = new TencentUserData
		{
			loginType = 3,
			openid = "7A1C0F2E",
			accessToken = "qq-access",
			payToken = "qq-pay",
			pf = "desktop_m_qq-2002-android",
			pfKey = "pf-key"
		};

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

	#region Guest login
	// What GameController.Awake does: the game's request and reply hooks, the base URL pointed at the test's server.
	void InstallGameHooks()
	{
		PlayerPrefs.SetString("User.Language", "English");
		GameObject go = new GameObject("GameController");
		go.SetActive(false);
		GameController controller = go.AddComponent<GameController>();
		HTTP.beforeReqeust = (HTTP.BeforeRequest)Delegate.CreateDelegate(typeof(HTTP.BeforeRequest), controller, "GameHTTPBeforeRequest");
		HTTP.beforeCallback = (HTTP.BeforeCallback)Delegate.CreateDelegate(typeof(HTTP.BeforeCallback), controller, "GameHTTPBeforeCallback");
		Global.CgiBaseUrl = server.BaseUrl;
	}

	// A prefab of the build: its asset bundle file in StreamingAssets, the prefab registered, active as an asset is.
	static T Prefab<T>(string path, GameObject root) where T : Component
	{
		string bundle = Path.Combine(Application.streamingAssetsPath, Config.AssetBundlePath, Utils.GetPlatformFolder(), "assets", path.Substring(0, path.IndexOf('/')).ToLower());
		Directory.CreateDirectory(Path.GetDirectoryName(bundle));
		File.WriteAllBytes(bundle, new byte[1]);
		EngineHost.RegisterAsset(path, root);
		root.SetActive(true);
		return root.GetComponent<T>();
	}

	static GameObject Node(string name, Transform parent, params Type[] components)
	{
		GameObject go = new GameObject(name, typeof(RectTransform));
		if (parent == null) go.SetActive(false);
		else go.transform.SetParent(parent, false);
		foreach (Type t in components) go.AddComponent(t);
		return go;
	}

	static Popup FadePopup(GameObject go)
	{
		Popup popup = go.AddComponent<Popup>();
		popup.type = PopupType.Fade;
		return popup;
	}

	// The login screen's prefabs: Login (controller, buttons, loading bar), the Facebook/guest buttons, the guest warning, the tips panel.
	static void LoginPrefabs()
	{
		GameObject login = Node("Login", null, typeof(CanvasGroup));
		LoginController controller = login.AddComponent<LoginController>();
		controller.loginButtons = Node("LoginButtons", login.transform, typeof(LoginButtons)).GetComponent<LoginButtons>();
		GameObject loading = Node("Loading", login.transform, typeof(LoadingProgress));
		loading.GetComponent<LoadingProgress>().mask = (RectTransform)Node("Mask", loading.transform).transform;
		controller.loadingPanel = loading.transform;
		controller.describe = Node("Describe", loading.transform, typeof(Text)).GetComponent<Text>();
		Prefab<LoginController>("Login/Login", login);

		GameObject buttons = Node("FacebookButtons", null, typeof(FacebookButtons));
		buttons.GetComponent<FacebookButtons>().guestButton = Node("Guest", buttons.transform, typeof(Button)).GetComponent<Button>();
		buttons.GetComponent<FacebookButtons>().facebookButton = Node("Facebook", buttons.transform, typeof(Button)).GetComponent<Button>();
		Prefab<FacebookButtons>("Login/FacebookButtons", buttons);

		GameObject remind = Node("FbRemind", null, typeof(CanvasGroup));
		FadePopup(remind);
		FbRemind fbRemind = remind.AddComponent<FbRemind>();
		fbRemind.fbRemind = remind.GetComponent<CanvasGroup>();
		fbRemind.confirmButton = Node("Confirm", remind.transform, typeof(Button)).GetComponent<Button>();
		fbRemind.cancelButton = Node("Cancel", remind.transform, typeof(Button)).GetComponent<Button>();
		fbRemind.spineAni = Node("Shark", remind.transform, typeof(SkeletonGraphic)).GetComponent<SkeletonGraphic>();
		Prefab<FbRemind>("FBRemind/FbRemind", remind);

		GameObject tips = Node("Tips", null);
		TipsPanel panel = tips.AddComponent<TipsPanel>();
		GameObject popup = Node("Popup", tips.transform);
		popup.SetActive(false);
		panel.popup = FadePopup(popup);
		panel.tittle = Node("Title", popup.transform, typeof(Text)).GetComponent<Text>();
		panel.content = Node("Content", popup.transform, typeof(Text)).GetComponent<Text>();
		Prefab<TipsPanel>("SmallFunction/Tips", tips);
	}

	[Fact]
	public void GuestLoginSendsTheLoginRequestAndShowsTheServersRefusal()
	{
		InstallGameHooks();
		LoginPrefabs();
		server.Reply("game/login/", "{\"_d\":{\"ret\":-10001,\"msg\":\"Server maintenance\\r\\nuntil 10:00 UTC\"},\"_t\":1500000000}");
		var logouts = new List<object>();
		EventCenter.AddListener("Logout", arg => logouts.Add(arg));

		CoroutineProxy.Start(LoginController.LoadScene());
		Assert.True(EngineHost.RunUntil(() => UnityEngine.Object.FindObjectOfType<FacebookButtons>() != null));
		UnityEngine.Object.FindObjectOfType<FacebookButtons>().guestButton.onClick.Invoke();
		Assert.True(EngineHost.RunUntil(() => UnityEngine.Object.FindObjectOfType<FbRemind>() != null && UnityEngine.Object.FindObjectOfType<FbRemind>().GetComponent<Popup>().visible));
		UnityEngine.Object.FindObjectOfType<FbRemind>().cancelButton.onClick.Invoke();
		Assert.True(EngineHost.RunUntil(() => UnityEngine.Object.FindObjectOfType<TipsPanel>() != null && UnityEngine.Object.FindObjectOfType<TipsPanel>().popup.visible, 3000));

		List<LoopbackServer.Request> logins = server.Requests.FindAll(r => r.Cgi == "game/login/");
		Assert.Equal(2, logins.Count);
		Dictionary<string, string> form = logins[0].Form;
		Assert.Equal("0", form["loginType"]);
		Assert.Equal(string.Empty, form["deviceToken"]);
		Assert.Equal(SystemInfo.deviceModel, form["deviceModel"]);
		Assert.Equal(SystemInfo.deviceUniqueIdentifier, form["openudid"]);
		Assert.Equal("Android", form["assetBundlesFolder"]);
		Assert.Equal("0", form["_uid"]);
		Assert.Equal(0, Global.loginType);
		Assert.Contains(server.Requests, r => r.Cgi == "report/info/" && r.Form["subType"] == "LoginFailed" && r.Form["error"] == "ret:-10001");
		Assert.Equal("Server maintenance  until 10:00 UTC", UnityEngine.Object.FindObjectOfType<TipsPanel>().content.text);
		Assert.Single(logouts);
		Assert.Null(UnityEngine.Object.FindObjectOfType<LoginController>());
	}
	#endregion
}
