// The tests' host: a fresh engine and game state (with the game's statics that outlive EngineHost.Reset), then the
// GameController object of scene 1, whose Awake hooks the game's HTTP client up, with the base URL pointed at the test's
// loopback server; and the builders the tests share (nodes, prefabs with their bundles, language texts, top tips).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using com.adjust.sdk;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;

public static class GameTestHost
{
	const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
	static readonly Dictionary<string, string> sTexts = new Dictionary<string, string>();

	public static GameController Start(LoopbackServer server)
	{
		Clear();
		Global.Reset();
		PlayerPrefs.SetString("User.Language", "English");
		Prefab("Prefabs/Common/Adjust", Node("Adjust", null, typeof(Adjust))); // what GameController's Start loads
		GameController controller = new GameObject("GameController").AddComponent<GameController>();
		Global.CgiBaseUrl = server.BaseUrl;
		return controller;
	}

	// A fresh game process: the engine, and the game's statics that outlive EngineHost.Reset.
	public static void Clear()
	{
		HTTP.beforeReqeust = null;
		HTTP.beforeCallback = null;
		EventCenter.RemoveAll();
		EngineHost.Reset();
		Popup.Reset();
		Field<IDictionary>(typeof(GameAssets), "requests").Clear();
		Field<Queue>(typeof(TopTip), "queue").Clear();
		Field<IDictionary>(typeof(Pet), "models").Clear();
		Field<IDictionary>(typeof(Pet), "petEffects").Clear();
		Set(typeof(Global), "mAssets", null);
		Set(typeof(LoginController), "firstIn", true);
		Set(typeof(PayController), "payChannel", new PayGoogle());
		PayController.loadingActive = false;
		foreach (FieldInfo field in typeof(FacebookDelegate).GetFields(BindingFlags.NonPublic | BindingFlags.Static))
			if (typeof(Delegate).IsAssignableFrom(field.FieldType)) field.SetValue(null, null);
		AssetBundleManager.islandAssets.Clear();
		Global.autoLoginType = -1;
		Global.platform = Platform.Oasis;
		SettingsPanel.feedbackNoticeVisible = false;
		foreach (var kv in sTexts) if (kv.Value == null) LanguageTexts.Remove(kv.Key); else LanguageTexts[kv.Key] = kv.Value;
		sTexts.Clear();
	}

	// The login scene's own GameStart (the whole island scene) plays no part in a job.
	public static void WithoutGameStart(GameController controller)
	{
		EventCenter.RemoveListener("GameStart", (UnityAction<object>)Delegate.CreateDelegate(typeof(UnityAction<object>), controller, "OnGameStart"));
	}

	public static T Field<T>(Type type, string name) { return (T)type.GetField(name, Any).GetValue(null); }

	// A field of an object (of a type: a static field), public or not.
	public static void Set(object target, string name, object value)
	{
		Type type = target as Type ?? target.GetType();
		type.GetField(name, Any).SetValue(target is Type ? null : target, value);
	}

	// A UI node (RectTransform first) under a GameObject or a component's; one without a parent is built inactive (no messages).
	public static GameObject Node(string name, UnityEngine.Object parent, params Type[] components)
	{
		GameObject go = new GameObject(name, typeof(RectTransform));
		if (parent == null) go.SetActive(false);
		else go.transform.SetParent((parent as GameObject)?.transform ?? ((Component)parent).transform, false);
		foreach (Type t in components) if (go.GetComponent(t) == null) go.AddComponent(t);
		return go;
	}

	// A prefab of the build: registered (a GameAssets path also gets its asset bundle file), then active as an asset is.
	public static GameObject Prefab(string path, GameObject root)
	{
		if (!path.StartsWith("Prefabs/") && path.Contains('/')) Bundle(GameAssetRequest.directory + path.Substring(0, path.LastIndexOf('/')).ToLower());
		EngineHost.RegisterAsset(path, root);
		root.SetActive(true);
		return root;
	}

	public static GameObject Prefab(string path, Action<GameObject> build)
	{
		GameObject root = Node(Path.GetFileName(path), null);
		build(root);
		return Prefab(path, root);
	}

	// An asset bundle file in the player's StreamingAssets, as the build ships it; what it holds is what the host registered.
	public static string Bundle(string name)
	{
		string file = Path.Combine(Application.streamingAssetsPath, Config.AssetBundlePath, Utils.GetPlatformFolder(), name);
		Directory.CreateDirectory(Path.GetDirectoryName(file));
		if (!File.Exists(file)) File.WriteAllBytes(file, new byte[1]); // not again while a load reads it
		return name;
	}

	// A bundle the game has already loaded (as it does the island bundles after login).
	public static void LoadBundle(string name) { AssetBundleManager.Load(Bundle(name)); }

	public static Popup FadePopup(GameObject go)
	{
		Popup popup = go.GetComponent<Popup>() ?? go.AddComponent<Popup>();
		popup.type = PopupType.Fade;
		return popup;
	}

	// The main camera; its animator's clips end when the host says.
	public static GameCamera MainCamera()
	{
		return new GameObject("Main Camera", typeof(Camera), typeof(Animator), typeof(Shaker)).AddComponent<GameCamera>();
	}

	// The loading page the camera shows on its way to the dungeon or the map.
	public static void LoadingPagePrefab()
	{
		GameObject loading = Node("LoadingPage", null);
		Node("progress", loading, typeof(Text));
		Node("animation", loading, typeof(Spine.Unity.SkeletonGraphic)).AddComponent<LoadingAnimation>();
		Prefab("LoadingPage/LoadingPage", loading);
	}

	// A scroll view laying its items out in a column, with the game's VirtualList on it.
	public static VirtualList List(UnityEngine.Object parent, string name = "List")
	{
		GameObject go = Node(name, parent, typeof(ScrollRect));
		go.SetActive(false);
		((RectTransform)go.transform).sizeDelta = new Vector2(400f, 600f);
		go.GetComponent<ScrollRect>().content = (RectTransform)Node("Content", go, typeof(VerticalLayoutGroup)).transform;
		VirtualList list = go.AddComponent<VirtualList>();
		go.SetActive(true);
		return list;
	}

	// A part of a prefab as the build holds it (one without a parent is left inactive): see Fill.
	public static T Part<T>(UnityEngine.Object parent, string name, params Type[] with) where T : Component
	{
		GameObject go = Node(name, parent);
		go.SetActive(false);
		foreach (Type type in with) go.AddComponent(type);
		T part = go.AddComponent<T>();
		Fill(part);
		if (parent != null) go.SetActive(true);
		return part;
	}

	// Each serialized field of the part still empty gets a child of its own: a GameObject with a Text, a VirtualList with
	// its scroll view, or the field's component (a HeadImage with its Image) on a child; not the Friends hub its parts are handed.
	public static void Fill(Component part)
	{
		foreach (FieldInfo f in part.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
		{
			object value = f.GetValue(part);
			if (!(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || value != null && !value.Equals(null)) continue;
			if (f.FieldType == typeof(VirtualList)) { f.SetValue(part, List(part, f.Name)); continue; }
			GameObject go = Node(f.Name, part, f.FieldType == typeof(HeadImage) ? typeof(Image) : typeof(RectTransform));
			if (f.FieldType == typeof(GameObject)) f.SetValue(part, go.AddComponent<Text>().gameObject);
			else if (typeof(Component).IsAssignableFrom(f.FieldType) && f.FieldType != typeof(UIMyFriends)) f.SetValue(part, go.GetComponent(f.FieldType) ?? go.AddComponent(f.FieldType));
		}
	}

	// What GlobalAssets.LoadAssets keeps for every screen: the heads, the VIP badge, the loading spinner, the wanted and pet icons.
	public static void CommonAssets()
	{
		Global.assets.heads = new Sprite[30];
		Global.assets.vip = Node("vip", null, typeof(Image), typeof(Button), typeof(VIPImgAsset)).GetComponent<VIPImgAsset>();
		Global.assets.loadingPrefab = Node("Loading", null);
		Global.assets.wantedAndPetIcon = Node("PetIcons", null, typeof(SpriteAssets)).GetComponent<SpriteAssets>();
		Global.assets.wantedAndPetIcon.sprites = new Sprite[7];
	}

	// The attack screen's pet skill row: the selector and its option button (PetSkill bundle).
	public static void SkillSelectorPrefabs()
	{
		Prefab("PetSkill/UI_SkillPet", root =>
		{
			root.AddComponent<Button>();
			Node("icon", root.transform, typeof(Image));
			Node("mp", root.transform, typeof(Image));
			UISkillPet option = root.AddComponent<UISkillPet>();
			Set(option, "iconOwn", new Sprite[6]);
			Set(option, "iconNotOwn", new Sprite[6]);
		});
		Prefab("PetSkill/UI_SkillSelector", root =>
		{
			FadePopup(root);
			UISkillSelector selector = root.AddComponent<UISkillSelector>();
			foreach (string text in new[] { "left", "petNick", "contentText", "energyText" })
				Set(selector, text, Node(text, root.transform, typeof(Text)).GetComponent<Text>());
			foreach (string rect in new[] { "soon", "energyVolume", "petSocket" })
				Set(selector, rect, Node(rect, root.transform).GetComponent<RectTransform>());
			Set(selector, "icon", Node("icon", root.transform, typeof(Button)).GetComponent<RectTransform>());
			GameObject content = Node("content", root.transform, typeof(Image));
			Set(selector, "content", content);
			Transform panel = Node("panel", content.transform).transform;
			foreach (string go in new[] { "energy", "btnUse", "btnFeed" })
				Set(selector, go, Node(go, panel));
			foreach (string button in new[] { "contentBtn", "btnCloseContent" })
				Set(selector, button, Node(button, panel, typeof(Button)).GetComponent<Button>());
		});
	}

	// The activity bar's pet button (ActCenter/UI_PetEntrance): the icon, its badges.
	public static void PetEntrancePrefab()
	{
		Prefab("ActCenter/UI_PetEntrance", root =>
		{
			Transform container = Node("Container", root.transform).transform;
			Node("Button", container, typeof(Image), typeof(Button));
			UIPetEntrance entrance = root.AddComponent<UIPetEntrance>();
			Set(entrance, "icon", Node("Icon", container, typeof(RawImage)).GetComponent<RawImage>());
			foreach (string badge in new[] { "newIcon", "up", "notice" }) Set(entrance, badge, Node(badge, container));
		});
	}

	// Confirm/ConfirmPanel: the result text, the confirm button and the share toggle.
	public static void ConfirmPanelPrefab()
	{
		GameObject go = Node("ConfirmPanel", null);
		FadePopup(go);
		ConfirmPanel panel = go.AddComponent<ConfirmPanel>();
		panel.content = Node("Text", go, typeof(Text)).GetComponent<Text>();
		panel.main = (RectTransform)go.transform;
		panel.confirmButton = Node("Confirm", go, typeof(Image), typeof(Button)).GetComponent<Button>();
		panel.shareToggle = Node("Share", go, typeof(Toggle)).GetComponent<Toggle>();
		panel.msgIcons = Node("Icons", go).transform;
		panel.detailPrefab = Prefab("Confirm/Detail", Node("Detail", null));
		Node("detail", go, typeof(CanvasGroup));
		Prefab("Confirm/ConfirmPanel", go);
		LoadBundle("assets/confirm");
	}

	// Login/Login: the login controller, its buttons, its loading bar with tips.
	public static void LoginPrefab()
	{
		GameObject login = Node("Login", null, typeof(CanvasGroup));
		LoginController controller = login.AddComponent<LoginController>();
		controller.loginButtons = Node("LoginButtons", login.transform, typeof(LoginButtons)).GetComponent<LoginButtons>();
		LoadingProgress loading = Node("Loading", login.transform, typeof(LoadingProgress)).GetComponent<LoadingProgress>();
		loading.mask = (RectTransform)Node("Mask", loading.transform).transform;
		loading.tips = Node("Tips", loading.transform, typeof(Text)).GetComponent<Text>();
		controller.loadingPanel = loading.transform;
		controller.describe = Node("Describe", loading.transform, typeof(Text)).GetComponent<Text>();
		Prefab("Login/Login", login);
	}

	// What listeners of the event are handed, in order.
	public static List<object> Listen(string name)
	{
		var args = new List<object>();
		EventCenter.AddListener(name, arg => args.Add(arg));
		return args;
	}

	public static bool Run(IEnumerator routine)
	{
		bool done = false;
		CoroutineProxy.Start(Then(routine, () => done = true));
		return EngineHost.RunUntil(() => done);
	}

	public static IEnumerator Then(IEnumerator routine, Action after)
	{
		yield return routine;
		after();
	}

	// What the language file says for these keys (key, text, key, text ...; a null text: it lacks the key), for this test only.
	public static void Texts(params string[] pairs)
	{
		for (int i = 0; i < pairs.Length; i += 2)
		{
			if (!sTexts.ContainsKey(pairs[i])) sTexts[pairs[i]] = LanguageTexts.TryGetValue(pairs[i], out string before) ? before : null;
			if (pairs[i + 1] == null) LanguageTexts.Remove(pairs[i]); else LanguageTexts[pairs[i]] = pairs[i + 1];
		}
	}

	// A Tencent invite (QQ/WeChat) has no sign in the game but the title it looks up for the share: each title is
	// blanked, so the game's logger (on, as @LOG leaves it) names the one it looked up.
	public static List<string> TencentInvites()
	{
		var log = new List<string>();
		for (int i = 0; Language.ContainsKey("Tencent.Invite.desc" + i); i++) Texts("Tencent.Invite.tittle" + i, "");
		Debug.enabled = true;
		Application.logMessageReceivedThreaded += (text, stack, type) => { if (text.Contains("Tencent.Invite.tittle")) log.Add(text); };
		return log;
	}

	static Dictionary<string, string> LanguageTexts => Field<Dictionary<string, string>>(typeof(Language), "dictionary");

	// StartScene's top tip prefab (TopTip bundle) and the global canvas it shows on.
	public static void TopTipPrefab()
	{
		TopTip tip = Node("TopTip", null, typeof(TopTip)).GetComponent<TopTip>();
		tip.panel = (RectTransform)tip.transform;
		tip.mask = Node("Mask", tip.transform);
		Node("Text", tip.mask, typeof(Text));
		Prefab("TopTip/TopTip", tip.gameObject);
		Prefab("Prefabs/Common/GlobalCanvas", Node("GlobalCanvas", null, typeof(Canvas)));
	}

	// What StartScene loads first: the top tip pool that TopTip.Show and NetUtils.BadNetwork use.
	public static void TopTips()
	{
		TopTipPrefab();
		Assert.True(Run(TopTip.Initialize()));
	}

	public static T Shown<T>() where T : UnityEngine.Object { return UnityEngine.Object.FindObjectOfType<T>(); }

	// The messages TopTip.Show has queued (shown one after another), and the texts of the tips on screen.
	public static List<string> QueuedTips() { return Field<Queue>(typeof(TopTip), "queue").Cast<TopTipData>().Select(t => t.message).ToList(); }

	public static List<string> ShownTips() { return UnityEngine.Object.FindObjectsOfType<TopTip>().Select(t => t.GetComponentInChildren<Text>().text).ToList(); }
}
