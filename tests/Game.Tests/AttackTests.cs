using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using LitJson;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The attack and steal jobs as the game runs them: the wheel's event, the island building click, the server's reply.
[Collection("Engine")]
public class AttackTests : IDisposable
{
	const string FireTarget = "{\"uid\":2002,\"name\":\"Pirate\",\"cur_pic\":3,\"fbpic\":\"\",\"planet\":{\"cur_planet\":1,\"star\":7,\"shield\":0,"
		+ "\"building\":[{\"lv\":2,\"hp\":1},{\"lv\":1,\"hp\":1},{\"lv\":0,\"hp\":1},{\"lv\":0,\"hp\":1},{\"lv\":0,\"hp\":1}]}}";
	const string StealInfo = "{\"king\":false,\"money\":300,\"name\":\"Ann\",\"cur_flag\":1,\"cur_pic\":2,\"fbpic\":\"\"}";

	readonly LoopbackServer server = new LoopbackServer();
	readonly List<AttackStatus> attackStatus = new List<AttackStatus>();
	readonly List<StealStatus> stealStatus = new List<StealStatus>();
	readonly List<object> dailyTasks = new List<object>();

	public AttackTests()
	{
		EngineHost.Reset();
		EventCenter.RemoveAll();
		Global.Reset();
		Popup.Reset();
		InstallGameHooks();
		Global.userData.maxIslandId = 1;
		Global.userData.money = 5000;
		AssetBundleManager.islandAssets[1] = new IslandAsset { islandId = 1, islandAssetBundle = "island_1" };
		EventCenter.AddListener("AttackStatus", s => attackStatus.Add((AttackStatus)s));
		EventCenter.AddListener("StealStatus", s => stealStatus.Add((StealStatus)s));
		EventCenter.AddListener("DailyTaskRecord", t => dailyTasks.Add(((Hashtable)t)["id"]));
		Camera();
		TopTips();
	}

	public void Dispose()
	{
		HTTP.beforeReqeust = null;
		HTTP.beforeCallback = null;
		EventCenter.RemoveAll();
		EngineHost.Reset();
		AssetBundleManager.islandAssets.Remove(1);
		server.Dispose();
	}

	#region Host
	// What GameController.Awake does: the game's request and reply hooks, the base URL pointed at the test's server.
	void InstallGameHooks()
	{
		PlayerPrefs.SetString("User.Language", "English");
		GameObject go = new GameObject("GameController");
		go.SetActive(false);
		GameController controller = go.AddComponent<GameController>();
		HTTP.beforeReqeust = (HTTP.BeforeRequest)Delegate.CreateDelegate(typeof(HTTP.BeforeRequest), controller, "GameHTTPBeforeRequest");
		HTTP.beforeCallback = (HTTP.BeforeCallback)Delegate.CreateDelegate(typeof(HTTP.BeforeCallback), controller, "GameHTTPBeforeCallback");
		Global.userData.uid = 1001;
		Global.CgiBaseUrl = server.BaseUrl;
	}

	// The main camera; its animator's clips end at once (the host calls the clip-end event the camera waits for).
	static void Camera()
	{
		GameObject go = new GameObject("Main Camera", typeof(Camera), typeof(Animator), typeof(Shaker));
		go.AddComponent<GameCamera>();
	}

	// What StartScene loads first: the top tip that NetUtils.BadNetwork shows.
	static void TopTips()
	{
		GameObject tip = Node("TopTip", null);
		TopTip topTip = tip.AddComponent<TopTip>();
		topTip.panel = tip.transform as RectTransform;
		topTip.mask = Node("Mask", tip.transform).gameObject;
		Node("Text", topTip.mask.transform, typeof(Text));
		Prefab("TopTip/TopTip", tip);
		Bundle("assets/toptip");
		Prefab("Prefabs/Common/GlobalCanvas", Node("GlobalCanvas", null, typeof(Canvas)));
		bool done = false;
		IEnumerator Load() { yield return TopTip.Initialize(); done = true; }
		CoroutineProxy.Start(Load());
		Assert.True(EngineHost.RunUntil(() => done));
	}

	static bool Run(Func<bool> done, int frames = 3000)
	{
		return EngineHost.RunUntil(() =>
		{
			GameCamera camera = Global.camera;
			if (camera.status == CameraStatus.ToAttack) camera.PauseAnimation(CameraStatus.Attack);
			else if (camera.status == CameraStatus.ToSteal) camera.PauseAnimation(CameraStatus.Steal);
			else if (camera.status == CameraStatus.ToStealSelected) camera.PauseAnimation(CameraStatus.StealSelected);
			else if (camera.status == CameraStatus.ToPlay) camera.PauseAnimation(CameraStatus.Play);
			return done();
		}, frames);
	}

	// An asset bundle file in the player's StreamingAssets, as the build ships it; its assets are what the host registered.
	static void Bundle(string name)
	{
		string file = Path.Combine(Application.streamingAssetsPath, Config.AssetBundlePath, Utils.GetPlatformFolder(), name);
		Directory.CreateDirectory(Path.GetDirectoryName(file));
		File.WriteAllBytes(file, new byte[1]);
		AssetBundleManager.Load(name);
	}

	// A prefab: built inactive (no messages), registered, then active as an asset is.
	static GameObject Prefab(string path, GameObject root)
	{
		EngineHost.RegisterAsset(path, root);
		root.SetActive(true);
		return root;
	}

	static GameObject Node(string name, Transform parent, params Type[] components)
	{
		GameObject go = new GameObject(name, typeof(RectTransform));
		if (parent == null) go.SetActive(false);
		else go.transform.SetParent(parent, false);
		foreach (Type t in components) go.AddComponent(t);
		return go;
	}

	static T[] Buttons<T>(Transform parent, int count) where T : Component
	{
		var buttons = new T[count];
		for (int i = 0; i < count; i++) buttons[i] = Node("Button" + i, parent, typeof(Image), typeof(Button), typeof(T)).GetComponent<T>();
		return buttons;
	}

	static void FadePopup(GameObject go)
	{
		go.AddComponent<Popup>().type = PopupType.Fade;
	}

	// The attack island with its controller, the cannon and shells of Resources/Prefabs/Island, and Attack/AttackSelect.
	static void AttackScene()
	{
		GameObject cannon = Node("AttackCannon", null);
		GameObject model = Node("AttackCannon", cannon.transform, typeof(Animation));
		Node("Bone006", Node("Bone01", Node("Dummy01", model.transform).transform).transform);
		Node("sharkEffect", model.transform);
		Prefab("Prefabs/Island/AttackCannon", cannon);
		foreach (string shell in new[] { "Prefabs/Island/AttackShell", "Prefabs/Island/AttackElecShell" })
			Prefab(shell, Node("Shell", null, typeof(Rigidbody), typeof(BoxCollider), typeof(Autorotation), typeof(Shell)));

		GameObject selectGo = Node("AttackSelect", null);
		AttackSelect select = selectGo.AddComponent<AttackSelect>();
		select.buttons = Buttons<IslandButton>(selectGo.transform, 5);
		select.noBuildingTip = Node("Tip", selectGo.transform).transform;
		Prefab("Attack/AttackSelect", selectGo);
		GameObject loading = Node("AttackIslandLoading", null);
		loading.AddComponent<IslandLoading>().text = Node("Text", loading.transform, typeof(Text)).GetComponent<Text>();
		Prefab("Attack/AttackIslandLoading", loading);
		GameObject hp = Node("HP", null, typeof(CanvasGroup), typeof(HpManager));
		typeof(HpManager).GetField("mask", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(hp.GetComponent<HpManager>(), Node("Mask", hp.transform).transform);
		Prefab("Hp/HP", hp);
		Bundle("island_1");
		Bundle("assets/attack");
		Bundle("assets/hp");

		GameObject island = new GameObject("AttackIsland");
		island.transform.position = new Vector3(20f, 0f, -20f); // out in the sea before the camera, as the main scene places it
		island.AddComponent<Island>();
		island.AddComponent<AttackController>();
	}

	// Wheel result "fire" on the loaded attack, then waits for the building buttons.
	static AttackSelect Aim()
	{
		AttackScene();
		EventCenter.Invoke("AttackInitialize");
		Run(() => Time.time > 0.5f);
		EventCenter.Invoke("Attack", JsonMapper.ToObject("{\"fireTarget\":" + FireTarget + "}"));
		AttackSelect select = null;
		Assert.True(Run(() => (select = UnityEngine.Object.FindObjectOfType<AttackSelect>()) != null && select.buttons[1].button.interactable));
		return select;
	}

	static Text Label(Transform parent)
	{
		return Node("Text", parent, typeof(Text)).GetComponent<Text>();
	}

	// The three steal islands with their controller, and the Steal/Steal and Steal/StealSelect prefabs.
	static void StealScene()
	{
		GameObject panel = Node("CashKingPanel", null, typeof(CanvasGroup));
		CashKingPanel cashKing = panel.AddComponent<CashKingPanel>();
		cashKing.canvasGroup = panel.GetComponent<CanvasGroup>();
		FadePopup(Node("Popup", panel.transform));
		cashKing.content = cashKing.headContainer = Node("Head", panel.transform).transform;
		cashKing.head = Node("Image", cashKing.headContainer, typeof(Image)).GetComponent<Image>();
		cashKing.border = Node("Border", panel.transform, typeof(Image)).GetComponent<Image>();
		cashKing.crown = Node("Crown", panel.transform, typeof(Image)).GetComponent<Image>();
		cashKing.nick = Label(panel.transform);
		cashKing.money = Label(panel.transform);

		GameObject users = Node("StealUserPanel", null);
		StealUserPanel userPanel = users.AddComponent<StealUserPanel>();
		userPanel.users = new StealUser[3];
		for (int i = 0; i < 4; i++)
		{
			StealUser user = Node("User" + i, users.transform).AddComponent<StealUser>();
			user.container = Node("Container", user.transform).transform;
			user.nick = Label(user.container);
			user.crown = Node("Crown", user.container).gameObject;
			if (i < 3) userPanel.users[i] = user;
			else userPanel.selectedUser = user;
		}

		GameObject loadings = Node("StealIslandLoading", null);
		StealIslandLoading islandLoading = loadings.AddComponent<StealIslandLoading>();
		for (int i = 0; i < 3; i++)
		{
			islandLoading.loadings[i] = Node("Loading" + i, loadings.transform).AddComponent<IslandLoading>();
			islandLoading.loadings[i].text = Label(islandLoading.loadings[i].transform);
		}

		GameObject money = Node("StealMoney", null);
		StealMoney stealMoney = money.AddComponent<StealMoney>();
		stealMoney.container = Node("Container", money.transform).transform;
		stealMoney.money = Label(stealMoney.container);
		stealMoney.extraMoney = Label(stealMoney.container);
		stealMoney.cashKing = Node("CashKing", stealMoney.container).gameObject;

		GameObject steal = Node("Steal", null);
		StealAssets assets = steal.AddComponent<StealAssets>();
		assets.cashKingPanel = Prefab("Steal/CashKingPanel", panel);
		assets.userPanel = Prefab("Steal/StealUserPanel", users);
		assets.islandLoading = Prefab("Steal/StealIslandLoading", loadings);
		assets.stealMoney = Prefab("Steal/StealMoney", money);
		Prefab("Steal/Steal", steal);

		GameObject selectGo = Node("StealSelect", null);
		selectGo.AddComponent<StealSelect>().buttons = Buttons<IslandButton>(selectGo.transform, 3);
		Prefab("Steal/StealSelect", selectGo);
		Bundle("island_1");
		Bundle("assets/steal");

		GameObject go = new GameObject("StealIslands");
		go.SetActive(false);
		StealController controller = go.AddComponent<StealController>();
		for (int i = 0; i < 3; i++)
		{
			controller.islands[i] = new GameObject("StealIsland" + i).AddComponent<Island>();
			controller.islands[i].transform.SetParent(go.transform, false);
			controller.islands[i].transform.localPosition = new Vector3(20f + 10f * i, 0f, -20f);
		}
		go.SetActive(true);
	}

	// Wheel result "steal" on the loaded steal islands, then waits for the three island buttons.
	static StealSelect Pick()
	{
		StealScene();
		EventCenter.Invoke("StealInitialize");
		Run(() => Time.time > 0.5f);
		var targets = new IslandData[3];
		for (int i = 0; i < 3; i++)
		{
			targets[i] = new IslandData();
			targets[i].Parse(JsonMapper.ToObject(FireTarget.Replace("2002", (3000 + i).ToString())));
		}
		EventCenter.Invoke("Steal", targets);
		StealSelect select = null;
		Assert.True(Run(() => (select = UnityEngine.Object.FindObjectOfType<StealSelect>()) != null && select.buttons[2].button.interactable));
		return select;
	}
	#endregion

	#region Attack
	[Fact]
	public void AttackOnABuildingSendsTheTargetAndAppliesTheRepliedMoney()
	{
		server.Reply("userweapon/attack/", "{\"_d\":{\"ret\":0,\"shield\":0,\"hp\":0.5,\"money\":6000,\"reward\":1000,\"siteuid\":\"0\"},\"_t\":1500000000}");
		AttackSelect select = Aim();
		Assert.False(select.buttons[2].gameObject.activeSelf); // level 0: no building to aim at

		select.buttons[1].button.onClick.Invoke();
		Assert.True(Run(() => Global.userData.__money == 6000));
		Assert.Equal(5000, Global.userData.money);
		Assert.True(Run(() => attackStatus.Contains(AttackStatus.Shooted)));
		Assert.Equal(6000, Global.userData.money); // shown once the shell hits

		LoopbackServer.Request request = Assert.Single(server.Requests, r => r.Cgi == "userweapon/attack/");
		Assert.Equal("2002", request.Form["puid"]);
		Assert.Equal("2", request.Form["id"]);
		Assert.Equal("0", request.Form["tab"]);
		Assert.Equal("0", request.Form["type"]);
		Assert.False(request.Form.ContainsKey("pid"));
		Assert.Equal(new object[] { "attack" }, dailyTasks);
		Assert.Equal(new[] { AttackStatus.Prepare, AttackStatus.Ready, AttackStatus.Shooting, AttackStatus.Flying, AttackStatus.Shooted }, attackStatus);
	}

	[Fact]
	public void AttackWhoseRequestFailsTurnsTheCannonBackAndOffersTheBuildingsAgain()
	{
		server.Reply("userweapon/attack/", "Internal error", 500);
		AttackSelect select = Aim();

		select.buttons[0].button.onClick.Invoke();
		Assert.True(Run(() => attackStatus.Count > 3));
		Assert.True(Run(() => select.buttons[0].button.interactable));

		Assert.Single(server.Requests, r => r.Cgi == "userweapon/attack/");
		Assert.Equal(new[] { AttackStatus.Prepare, AttackStatus.Ready, AttackStatus.Shooting, AttackStatus.Ready }, attackStatus);
		Assert.Equal(5000, Global.userData.__money);
		Assert.Empty(dailyTasks);
	}
	#endregion

	#region Steal
	[Fact]
	public void StealFromAnIslandSendsItsIndexAndAppliesTheRepliedMoney()
	{
		server.Reply("userweapon/steal/", "{\"_d\":{\"ret\":0,\"data\":{\"stealInfo\":[" + StealInfo + "," + StealInfo.Replace("Ann", "Bob").Replace("false", "true") + ","
			+ StealInfo.Replace("Ann", "Cid") + "],\"siteuid\":\"0\",\"king\":false,\"isChanged\":0,\"money\":5300}},\"_t\":1500000000}");
		StealSelect select = Pick();

		select.buttons[1].button.onClick.Invoke();
		Assert.True(Run(() => stealStatus.Contains(StealStatus.Stole)));

		LoopbackServer.Request request = Assert.Single(server.Requests, r => r.Cgi == "userweapon/steal/");
		Assert.Equal("1", request.Form["id"]);
		Assert.False(request.Form.ContainsKey("pid"));
		Assert.Equal(5300, Global.userData.__money);
		Assert.Equal(5300, Global.userData.money);
		Assert.Equal(new object[] { "steal" }, dailyTasks);
		Assert.Equal(new[] { StealStatus.Prepare, StealStatus.Ready, StealStatus.Stealing, StealStatus.Stole }, stealStatus);
		Assert.Equal("Bob", UnityEngine.Object.FindObjectOfType<StealUserPanel>().selectedUser.nick.text);
	}

	[Fact]
	public void StealWhoseRequestFailsOffersTheIslandsAgain()
	{
		server.Reply("userweapon/steal/", "Internal error", 500);
		StealSelect select = Pick();

		select.buttons[0].button.onClick.Invoke();
		Assert.True(Run(() => stealStatus.Count > 3));
		Assert.True(Run(() => select.buttons[0].button.interactable));

		Assert.Single(server.Requests, r => r.Cgi == "userweapon/steal/");
		Assert.Equal(new[] { StealStatus.Prepare, StealStatus.Ready, StealStatus.Stealing, StealStatus.Ready }, stealStatus);
		Assert.Equal(5000, Global.userData.__money);
		Assert.Empty(dailyTasks);
	}
	#endregion
}
