// The start: plays Unity's part. Builds scene 0 (StartScene), scene 1 (GameController) and the prefabs the start chain loads,
// steps frames and prints what the game does, until the login buttons are shown or the chain asks for an asset that isn't there.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using com.adjust.sdk;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

static class Program
{
	/// <summary>
	/// Holds each path that Prefab registered outside "Prefabs/". A requested path missing from
	/// this set ends the run as a missing asset.
	/// </summary>
	static HashSet<string> sRegistered = new HashSet<string>();

	static int Main()
	{
		// The player's data folder lives under the system temp folder and is deleted first, so
		// each run starts without files from an earlier run.
		EngineHost.DataRoot = Path.Combine(Path.GetTempPath(), "game-host");
		if (Directory.Exists(EngineHost.DataRoot)) Directory.Delete(EngineHost.DataRoot, true);
		// CallerFilePath gives this source file's path, and ../src/Assets/Resources is resolved
		// from its folder.
		EngineHost.ResourcesRoot = Path.GetFullPath(Path.Combine(SourceFolder(), "..", "src", "Assets", "Resources"));
		// The platform folder's bundle and the audio bundle are written before any scene loads,
		// alongside the per-folder bundles that Prefab adds.
		Bundle(Utils.GetPlatformFolder());
		Bundle(Config.AudioAssetBundle);
		RegisterPrefabs();
		EngineHost.RegisterScene(0, BuildStartScene);
		// Scene 1 gets a GameController object; the CGI base address is then pointed at a local
		// address for the rest of the run.
		EngineHost.RegisterScene(1, () =>
		{
			new GameObject("GameController", typeof(GameController));
			Global.CgiBaseUrl = "http://127.0.0.1:9/";
		});
		SceneManager.sceneLoaded += (scene, mode) => Say("scene " + scene.buildIndex + " loaded");
		string failure = null;
		// Only the first exception is kept: the first two lines of its message, trimmed and joined
		// by a space. Later exceptions leave it unchanged.
		Application.logMessageReceivedThreaded += (message, trace, type) => { if (type == LogType.Exception) failure = failure ?? string.Join(" ", message.Split('\n').Take(2).Select(l => l.Trim())); };
		SceneManager.LoadScene(0);

		// The paths the game asked GameAssets for (its own request table): one not registered here is an asset that isn't there.
		var requests = (Dictionary<string, GameAssetRequest>)typeof(GameAssets).GetField("requests", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
		var seen = new HashSet<string>();
		string missing = null, state = State();
		// On each step, new request paths are printed once, the first unregistered one is
		// remembered, and the state line is printed only when it changes. The loop stops on a
		// missing asset, an exception or the buttons showing.
		bool shown = EngineHost.RunUntil(() =>
		{
			// seen.Add lets through only unseen paths; ToArray runs that filter once, before
			// printing.
			foreach (string path in requests.Keys.Where(seen.Add).ToArray())
			{
				Say("asks for " + path);
				if (!sRegistered.Contains(path)) missing = missing ?? path;
			}
			string now = State();
			if (now != state) Say(state = now);
			return missing != null || failure != null || now.EndsWith("login buttons shown");
		}, 300) && missing == null && failure == null;
		// The missing asset is checked first, so it is reported even when an exception was also
		// recorded.
		if (missing != null) Say("stopped: the chain asked for \"" + missing + "\", which isn't there");
		else if (failure != null) Say("stopped: the chain broke: " + failure);
		else if (!shown) Say("stopped: no login buttons after " + Time.frameCount + " frames");
		// Returns exit code 0 only when the buttons showed with no missing asset and no exception;
		// every other outcome returns 1.
		return shown ? 0 : 1;
	}

	/// <summary>
	/// Builds a summary such as "game status Login, login UI up" once a LoginController exists. It
	/// adds ", login buttons shown" while the FacebookButtons object is active in the hierarchy.
	/// </summary>
	static string State()
	{
		LoginController login = UnityEngine.Object.FindObjectOfType<LoginController>();
		FacebookButtons buttons = UnityEngine.Object.FindObjectOfType<FacebookButtons>();
		return "game status " + Global.gameStatus + (login == null ? "" : ", login UI up")
			+ (buttons != null && buttons.gameObject.activeInHierarchy ? ", login buttons shown" : "");
	}

	static string SourceFolder([CallerFilePath] string file = null) { return Path.GetDirectoryName(file); }

	static void Say(string text) { Console.WriteLine("[frame {0,3}] {1}", Time.frameCount, text); }

	static void BuildStartScene()
	{
		// Node leaves the root inactive, so StartScene gets its splash and scaler before
		// SetActive(true) lets it receive messages.
		GameObject root = Node("StartScene", null, typeof(Canvas), typeof(CanvasScaler));
		StartScene start = root.AddComponent<StartScene>();
		start.splash = Node("splash", root.transform, typeof(Image)).GetComponent<Image>();
		start.canvasScaler = root.GetComponent<CanvasScaler>();
		root.SetActive(true);
	}

	static void RegisterPrefabs()
	{
		Prefab("Prefabs/Common/Native", Node("Native", null, typeof(AndroidNative), typeof(PushDelegate), typeof(FacebookDelegate)));
		Prefab("Prefabs/Common/GlobalCanvas", Node("GlobalCanvas", null, typeof(Canvas)));
		Prefab("Prefabs/Common/Adjust", Node("Adjust", null, typeof(Adjust)));
		TopTip tip = Node("TopTip", null, typeof(TopTip)).GetComponent<TopTip>();
		tip.panel = Node("panel", tip.transform).GetComponent<RectTransform>();
		Node("text", tip.panel, typeof(Text));
		Prefab("TopTip/TopTip", tip.gameObject);
		Prefab("Common/ShopAssets", Node("ShopAssets", null, typeof(ObjectCache)));
		Prefab("Common/HeadAssets", Node("HeadAssets", null, typeof(SpriteAssets)));
		Prefab("Common/PetIcon", Node("PetIcon", null, typeof(SpriteAssets)));
		Prefab("Common/vip", Node("vip", null, typeof(Image), typeof(VIPImgAsset)));
		// These prefabs carry no components. Each is named after the text past the first slash, so
		// "Main/UI_Main" yields "UI_Main".
		foreach (string path in new[] { "Common/Loading", "Main/UI_Main", "Main/UI_Menu", "Wheel/Wheel", "Common/SecondPopMask" })
			Prefab(path, Node(path.Substring(path.IndexOf('/') + 1), null));
		Prefab("Common/FriendSrcIcon", Node("FriendSrcIcon", null, typeof(FriendSrcIconSprite)));

		LoginController login = Node("Login", null, typeof(Canvas), typeof(CanvasGroup), typeof(LoginController)).GetComponent<LoginController>();
		login.popRect = Node("Pop", login.transform).GetComponent<RectTransform>();
		login.loginButtons = Node("LoginButtons", login.transform, typeof(LoginButtons)).GetComponent<LoginButtons>();
		Node("Logo", login.transform, typeof(GameLogo)).GetComponent<GameLogo>().loginButtons = login.loginButtons.transform;
		LoadingProgress loading = Node("Loading", login.transform, typeof(LoadingProgress)).GetComponent<LoadingProgress>();
		loading.gameObject.SetActive(false);
		loading.mask = Node("Mask", loading.transform).GetComponent<RectTransform>();
		loading.tips = Node("Tips", loading.transform, typeof(Text)).GetComponent<Text>();
		login.loadingPanel = loading.transform;
		login.describe = Node("Describe", loading.transform, typeof(Text)).GetComponent<Text>();
		Prefab("Login/Login", login.gameObject);
		FacebookButtons buttons = Node("FacebookButtons", null, typeof(FacebookButtons)).GetComponent<FacebookButtons>();
		buttons.guestButton = Node("Guest", buttons.transform, typeof(Image), typeof(Button)).GetComponent<Button>();
		buttons.facebookButton = Node("Facebook", buttons.transform, typeof(Image), typeof(Button)).GetComponent<Button>();
		Prefab("Login/FacebookButtons", buttons.gameObject);
		Prefab("Login/Logo_Facebook", Node("Logo_Facebook", null, typeof(Image)));
	}

	// A prefab: built inactive (no messages), registered (a GameAssets path also gets its bundle, "assets/<dir>"), then active as an asset is.
	static void Prefab(string path, GameObject root)
	{
		EngineHost.RegisterAsset(path, root);
		root.SetActive(true);
		// Paths under "Prefabs/" stop here and are neither tracked nor bundled. Other paths get
		// the bundle named after their folder in lower case, so "TopTip/TopTip" adds directory +
		// "toptip".
		if (path.StartsWith("Prefabs/")) return;
		sRegistered.Add(path);
		Bundle(GameAssetRequest.directory + path.Substring(0, path.LastIndexOf('/')).ToLower());
	}

	// An asset bundle file in the player's StreamingAssets, as the build ships it; what it holds is what the host registered.
	static void Bundle(string name)
	{
		string file = Path.Combine(Application.streamingAssetsPath, Config.AssetBundlePath, Utils.GetPlatformFolder(), name);
		Directory.CreateDirectory(Path.GetDirectoryName(file));
		File.WriteAllBytes(file, new byte[1]);
	}

	static GameObject Node(string name, Transform parent, params Type[] components)
	{
		GameObject go = new GameObject(name, typeof(RectTransform));
		// Only a root is deactivated. A child keeps its active state and is attached with
		// worldPositionStays false, keeping its local layout.
		if (parent == null) go.SetActive(false);
		else go.transform.SetParent(parent, false);
		foreach (Type t in components) go.AddComponent(t);
		return go;
	}
}
