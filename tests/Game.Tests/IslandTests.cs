/*
 * Drives the own island through the engine host as the game itself runs it. Each test builds only
 * the parts it needs (the scene, the build panel, the repair panel, the effect or shield prefabs),
 * queues the loopback server's reply, acts as the player or server would, then checks money,
 * levels, HP, requests sent and events raised. The constructor sets the shared Global state and
 * records selected events, and Dispose clears all of it for the next test in the Engine
 * collection. The order is fixed: Scene before BuildPanel, ToIsland before clicks, and
 * server.Reply before the click that sends the request.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static GameTestHost;

// The own island's jobs as the game runs them: building and repairing, the build panel, the 3D island and its camera.
[Collection("Engine")]
public class IslandTests : IDisposable
{
	// Island 1 of 2: building 1 at level 1, building 2 damaged at level 1, building 4 done; prices per building and level.
	const string Planet = "{\"cur_planet\":1,\"star\":3,\"shield\":0,\"building\":[{\"lv\":1,\"hp\":1},{\"lv\":1,\"hp\":0.5},{\"lv\":0,\"hp\":1},{\"lv\":5,\"hp\":1},{\"lv\":0,\"hp\":1}]}";
	/// <summary>
	/// One row per building and one column per level, so building b at level l costs
	/// Prices[b-1][l-1]. For example, building 1 level 2 costs 200, which takes money from 1000 to
	/// 800.
	/// </summary>
	const string Prices = "[[100,200,300,400,500],[110,210,310,410,510],[120,220,320,420,520],[130,230,330,430,530],[140,240,340,440,540]]";

	readonly LoopbackServer server = new LoopbackServer();
	/// <summary>
	/// Entries read "event:arg", filled by the listeners the constructor adds.
	/// </summary>
	readonly List<string> events = new List<string>();

	public IslandTests()
	{
		// Start runs Clear and Global.Reset, so the user and island values below are set on that
		// fresh state rather than before it.
		GameTestHost.Start(server);
		Global.userData.uid = 1001;
		Global.userData.maxIslandId = 2;
		Global.userData.money = 1000;
		Global.userData.stars = 3;
		// Maps island 1 to the two bundle names that Scene loads before it builds the island.
		AssetBundleManager.islandAssets[1] = new IslandAsset { islandId = 1, islandAssetBundle = "island_1", uiIslandAssetBundle = "uiisland_1" };
		// After this parse the tests expect levels {1,1,0,5,0} and HPs {1,0.5,1,1,1}, as the
		// failure tests assert for the untouched state.
		Global.islandData.Parse(JsonMapper.ToObject("{\"uid\":1001,\"name\":\"Me\",\"planetConfig\":{\"price\":" + Prices + "},\"planet\":" + Planet + "}"));
		TopTips();
		// A Hashtable argument is logged by its "id" and anything else as it is, giving entries
		// such as "WindowChange:BackInfo" or "DailyTaskRecord:building".
		foreach (string name in new[] { "CameraStatus", "WheelActive", "StarFly", "UpdateNoticeNum", "DailyTaskRecord", "WindowChange" })
			EventCenter.AddListener(name, a => events.Add(name + ":" + (a is Hashtable h ? h["id"] : a)));
	}

	public void Dispose()
	{
		// Clearing runs before the server closes, so nothing left in the engine is still holding
		// the game's HTTP hooks when the port goes away.
		GameTestHost.Clear();
		server.Dispose();
	}

	#region Host
	// The main scene: the game canvas, the main camera (its clips end when the host says), the own island with its controller.
	internal static Island Scene()
	{
		GameObject canvas = Node("Canvas", null, typeof(CanvasGroup));
		canvas.AddComponent<GameCanvas>().modal = Node("Modal", canvas.transform);
		canvas.SetActive(true);
		MainCamera();
		LoadBundle("island_1");
		LoadBundle("uiisland_1");
		GameObject go = new GameObject("SelfIsland");
		// Components added to an inactive GameObject don't get Awake until it is activated, so
		// Island and IslandController see the canvas field already set.
		go.SetActive(false);
		Island island = go.AddComponent<Island>();
		go.AddComponent<IslandController>().canvas = canvas.transform as RectTransform;
		go.SetActive(true);
		Global.selfIsland.data = Global.islandData;
		// The island is created only once its bundle reports loaded; CreatIsland then runs to its
		// end.
		Assert.True(EngineHost.RunUntil(() => Island.IsIslandLoaded(1)));
		Assert.True(Run(Global.selfIsland.CreatIsland()));
		return island;
	}

	// The build panel of the build's Build/UI_Build prefab: a 5x5 grid of images (with their click) and prices, the head button.
	internal static UIIslandUpgrade BuildPanel()
	{
		GameObject root = Node("UI_Build", null);
		UIIslandUpgrade ui = root.AddComponent<UIIslandUpgrade>();
		// The test of the panel expects this material on the images of levels beyond the next one,
		// looking it up by the name BuildingSketch.
		root.AddComponent<ObjectCache>().objects = new UnityEngine.Object[] { new Material((Shader)null) { name = "BuildingSketch" } };
		Transform container = Node("Container", root.transform).transform;
		GameObject content = Node("Content", container, typeof(CanvasGroup));
		FadePopup(content);
		Transform images = Node("Images", content.transform).transform, prices = Node("Prices", content.transform).transform;
		// Images/i/j is building i at level j. Item "1/2" sends id 1 and index 2 and puts building
		// 0 at level 2.
		for (int i = 1; i <= 5; i++)
		{
			Transform imageRow = Node(i.ToString(), images).transform, priceRow = Node(i.ToString(), prices).transform;
			for (int j = 1; j <= 5; j++)
			{
				GameObject image = Node(j.ToString(), imageRow, typeof(Image), typeof(Button), typeof(ClickDelegate), typeof(ItemImageManager));
				// Every image raises the same "upgradeEvt" click, which the panel tells apart by
				// the image's place in the grid.
				image.GetComponent<ClickDelegate>().type = "upgradeEvt";
				Node("i", image.transform, typeof(Image), typeof(IslandUpgradeItem));
				UITextManager text = Node(j.ToString(), priceRow, typeof(Text)).AddComponent<UITextManager>();
				text.attr = "price";
			}
		}
		GameObject head = Node("Button", container, typeof(Animator));
		ui.buildAnimator = Node("Container", head.transform, typeof(Animator)).GetComponent<Animator>();
		ui.closeButton = Node("Close", content.transform, typeof(Button)).GetComponent<Button>();
		Prefab("Build/UI_Build", root);
		LoadBundle("assets/build");
		// Initialize instantiates the registered prefab, so the panel the tests use is the one
		// found in the scene, not the root built here.
		Assert.True(Run(UIIslandUpgrade.Initialize()));
		return Shown<UIIslandUpgrade>();
	}

	// The camera flies to the island: the host ends the clip as the animator's event does.
	internal static void ToIsland()
	{
		CoroutineProxy.Start(Global.camera.Play(CameraStatus.Island));
		// Waiting for ToIsland means the flight clip is running. PauseAnimation then plays the
		// clip's end, and the camera is idle once busy clears.
		Assert.True(EngineHost.RunUntil(() => Global.camera.status == CameraStatus.ToIsland));
		Global.camera.PauseAnimation(CameraStatus.Island);
		Assert.True(EngineHost.RunUntil(() => !Global.camera.busy));
	}

	static Transform Find(string path)
	{
		// GameObject.Find only finds active objects, so this relies on the panel instance being
		// active.
		return GameObject.Find("UI_Build").transform.FindChild(path);
	}

	// The player opens the build panel from its head button and clicks a building's next level.
	static void Click(UIIslandUpgrade ui, string item)
	{
		Open(ui);
		Find("Container/Content/Images/" + item).GetComponent<ClickDelegate>().click();
	}

	static void Open(UIIslandUpgrade ui)
	{
		ui.OnBuildButton();
		// A click counts only once the content is shown and the camera has stopped focusing, so
		// items aren't clicked mid-flight.
		Assert.True(EngineHost.RunUntil(() => Find("Container/Content").gameObject.activeInHierarchy && !Global.camera.focusing));
	}

	// The build's Island/Shield prefab (Resources): the shield with its flicker.
	static void ShieldPrefab()
	{
		GameObject root = Node("Shield", null);
		// The flicker field is set by reflection, as the prefab's serialized reference would be.
		Set(root.AddComponent<Shield>(), "flicker", Node("Flicker", root));
		Prefab("Prefabs/Island/Shield", root);
	}

	// The build's BuildEffect prefabs: the Spine celebration and its particles.
	static void BuildEffectPrefabs()
	{
		GameObject effect = Node("BuildEffect", null);
		Node("Spine", effect.transform, typeof(Spine.Unity.SkeletonGraphic));
		Prefab("BuildEffect/BuildEffect", effect);
		Prefab("BuildEffect/BuildParticle", Node("BuildParticle", null));
		LoadBundle("assets/buildeffect");
	}

	// Every building at its last level, or all but the first.
	static void Complete(bool complete)
	{
		// Completion is all five buildings at level 5. With false, building 0 stays at 4, so the
		// island is one level short. HPs are reset so no building is damaged.
		for (int i = 0; i < 5; i++) Global.islandData.buildings[i] = complete || i > 0 ? 5 : 4;
		Global.islandData.buildingHps = new[] { 1f, 1f, 1f, 1f, 1f };
	}

	// The build's Island/RepairPanel prefab: one repair button a building.
	static void RepairPanelPrefab()
	{
		GameObject root = Node("RepairPanel", null);
		RepairPanel panel = root.AddComponent<RepairPanel>();
		// Index i matches building i, so buttons[1] repairs the damaged second building.
		for (int i = 0; i < 5; i++) panel.buttons[i] = Node("Repair" + i, root.transform, typeof(Image), typeof(Button)).AddComponent<RepairButton>();
		Prefab("Island/RepairPanel", root);
		LoadBundle("assets/island");
	}

	static string Name(Island island, int index)
	{
		GameObject building = island.GetBuilding(index);
		return building == null ? null : building.name;
	}

	static bool Celebrating(Island island)
	{
		// A celebration counts only while an active BuildParticle child of the island exists.
		foreach (Transform child in island.transform) if (child.name.StartsWith("BuildParticle") && child.gameObject.activeSelf) return true;
		return false;
	}

	static Transform Child(Transform parent, string prefix)
	{
		foreach (Transform child in parent) if (child.name.StartsWith(prefix)) return child;
		return null;
	}
	#endregion

	#region Build
	[Fact]
	public void BuildingTheNextLevelSendsItAndShowsTheNewBuildingWithTheServersMoney()
	{
		// The reply raises building 0 to level 2 and stars to 4. Only building 0 has
		// {"lv":1,"hp":1}, because building 1's HP is 0.5, so Replace changes just that one.
		Island island = Scene();
		UIIslandUpgrade ui = BuildPanel();
		ToIsland();
		server.Reply("userplanet/buy/", "{\"_d\":{\"ret\":0,\"money\":790,\"planet\":" + Planet.Replace("\"star\":3", "\"star\":4").Replace("{\"lv\":1,\"hp\":1}", "{\"lv\":2,\"hp\":1}") + "},\"_t\":1500000000}");

		Click(ui, "1/2");
		// The price and the new level are applied as soon as the player clicks, before the reply:
		// 1000 - 200 = 800. The server's 790 then replaces it.
		Assert.Equal(800, Global.userData.money);
		Assert.Equal(2, Global.islandData.buildings[0]);
		Assert.True(EngineHost.RunUntil(() => Global.userData.money == 790 && events.Exists(e => e.StartsWith("StarFly:"))));

		LoopbackServer.Request request = Assert.Single(server.Requests, r => r.Cgi == "userplanet/buy/");
		Assert.Equal("1", request.Form["id"]);
		Assert.Equal("2", request.Form["index"]);
		// Building names read number_level_status, so "1_2_0" is building 1, level 2, intact.
		Assert.Equal("1_2_0", Name(island, 0));
		Assert.Equal(4, Global.userData.__stars);
		Assert.Equal(200, Global.userData.MoneyHaveCost);
		Assert.Contains("DailyTaskRecord:building", events);
	}

	[Fact]
	public void RepairingADamagedBuildingFromItsRepairButtonSendsItAndRebuildsIt()
	{
		Island island = Scene();
		BuildPanel();
		RepairPanelPrefab();
		// Removing the controller's OnGameStart lets GameStart reach the repair panel without
		// starting the whole island scene.
		WithoutGameStart(Shown<GameController>());
		EventCenter.Invoke("GameStart");
		ToIsland();
		RepairPanel panel = null;
		// Only the damaged building shows its repair button. The intact building 0 does not, as
		// the next line checks.
		Assert.True(EngineHost.RunUntil(() => (panel = Shown<RepairPanel>()) != null && panel.buttons[1].gameObject.activeSelf));
		Assert.False(panel.buttons[0].gameObject.activeSelf);
		Assert.Equal("2_1_1", Name(island, 1));
		EngineHost.Step();
		// The reply restores building 1's HP to 1, so it reloads as "2_1_0".
		server.Reply("userplanet/repair/", "{\"_d\":{\"ret\":0,\"money\":945,\"planet\":" + Planet.Replace("\"hp\":0.5", "\"hp\":1") + "},\"_t\":1500000000}");

		panel.buttons[1].GetComponent<Button>().onClick.Invoke();
		Assert.Equal(945, Global.userData.money); // 55: the repair costs what the damage took of the level's price
		Assert.True(EngineHost.RunUntil(() => server.Requests.Count > 0 && !UIIslandUpgrade.isRequesting && Name(island, 1) == "2_1_0"));

		LoopbackServer.Request request = Assert.Single(server.Requests, r => r.Cgi == "userplanet/repair/");
		// A repair sends the building number and its current level, not a new one.
		Assert.Equal("2", request.Form["id"]);
		Assert.Equal("1", request.Form["index"]);
		// Stars stay at 3 and no StarFly is raised, because a repair adds no level.
		Assert.Equal(3, Global.userData.__stars);
		Assert.DoesNotContain(events, e => e.StartsWith("StarFly:"));
		Assert.True(EngineHost.RunUntil(() => !panel.buttons[1].gameObject.activeSelf));
	}

	[Theory]
	[InlineData("1/2", "userplanet/buy/", "{\"_d\":{\"ret\":-6,\"money\":150}}", 150)]
	[InlineData("1/2", "userplanet/buy/", "Internal error", 1000)]
	[InlineData("2/1", "userplanet/repair/", "{\"_d\":{\"ret\":-5,\"money\":40}}", 40)]
	[InlineData("2/1", "userplanet/repair/", "{\"_d\":{\"ret\":-1}}", 1000)]
	public void AFailedBuildOrRepairGivesTheMoneyBackAndPutsTheBuildingBack(string item, string cgi, string reply, long money)
	{
		Island island = Scene();
		UIIslandUpgrade ui = BuildPanel();
		ToIsland();
		// A reply that isn't JSON is served with status 500, for the transport-failure case.
		server.Reply(cgi, reply, reply.StartsWith("{") ? 200 : 500);

		Click(ui, item);
		// The price must already be taken when the click happens, or the rollback below would
		// prove nothing.
		Assert.NotEqual(1000, Global.userData.money);
		Assert.True(EngineHost.RunUntil(() => server.Requests.Count > 0 && !UIIslandUpgrade.isRequesting));
		// The condition is never true, so this just runs 90 frames for the rollback and any
		// building reload to finish.
		EngineHost.RunUntil(() => false, 90);

		// When the failed reply carries money, that value is kept (150, 40). Otherwise the local
		// deduction is undone and money is back at 1000.
		Assert.Equal(money, Global.userData.money);
		Assert.Equal(new[] { 1, 1, 0, 5, 0 }, Global.islandData.buildings);
		Assert.Equal(new[] { 1f, 0.5f, 1f, 1f, 1f }, Global.islandData.buildingHps);
		Assert.Equal(3, Global.userData.__stars);
		Assert.Equal("1_1_0", Name(island, 0));
		Assert.Equal("2_1_1", Name(island, 1));
		Assert.DoesNotContain("DailyTaskRecord:building", events);
	}

	[Fact]
	public void AFailedBuildOfADestroyedBuildingPutsItBackDestroyed()
	{
		// Set before Scene so building 0 is loaded destroyed, with HP 0.
		Global.islandData.buildingHps[0] = 0;
		Scene();
		UIIslandUpgrade ui = BuildPanel();
		ToIsland();
		server.Reply("userplanet/buy/", "{\"_d\":{\"ret\":-1}}");

		Click(ui, "1/2");
		Assert.True(EngineHost.RunUntil(() => server.Requests.Count > 0 && !UIIslandUpgrade.isRequesting));
		EngineHost.RunUntil(() => false, 90);

		// The level returns to 1 and the HP stays 0; the rollback doesn't turn the building into
		// an intact one.
		Assert.Equal(1, Global.islandData.buildings[0]);
		Assert.Equal(0f, Global.islandData.buildingHps[0]);
	}

	[Theory]
	[InlineData("1/1")] // the level it has: no downgrade or rebuy
	[InlineData("1/3")] // no skipped level
	[InlineData("2/2")] // a damaged building is repaired first
	[InlineData("4/5")] // done
	public void AnItemThatIsNotTheNextStepSendsNothing(string item)
	{
		Scene();
		UIIslandUpgrade ui = BuildPanel();
		ToIsland();

		// None of these items is the next step, so nothing changes locally and no request goes
		// out.
		Click(ui, item);

		Assert.False(UIIslandUpgrade.isRequesting);
		Assert.Equal(1000, Global.userData.money);
		Assert.Equal(new[] { 1, 1, 0, 5, 0 }, Global.islandData.buildings);
		Assert.Empty(server.Requests);
	}

	[Fact]
	public void ABuildThePlayerCannotAffordOffersTheQuickPaymentForItsPrice()
	{
		Scene();
		UIIslandUpgrade ui = BuildPanel();
		ToIsland();
		// Building 3 level 1 costs 120, leaving 30, which the reply confirms. Building 1 level 2
		// at 200 is then out of reach.
		Global.userData.money = 150;
		server.Reply("userplanet/buy/", "{\"_d\":{\"ret\":0,\"money\":30,\"planet\":" + Planet.Replace("{\"lv\":0,\"hp\":1},{\"lv\":5", "{\"lv\":1,\"hp\":1},{\"lv\":5") + "},\"_t\":1500000000}");

		Click(ui, "3/1"); // 120: affordable
		// The first build is still awaiting its reply at this point. The second click's Open waits
		// long enough for that reply to land.
		Assert.True(UIIslandUpgrade.isRequesting);
		// Zeroed so the 200 checked below can only come from the second click.
		ShortCutManager.quickPayMoeny = 0;
		Click(ui, "1/2");

		Assert.Equal(30, Global.userData.money);
		// The quick payment is offered for the full price of the level, 200, not for the shortfall
		// of 170.
		Assert.Equal(200, ShortCutManager.quickPayMoeny);
		Assert.DoesNotContain(server.Requests, r => r.Form.TryGetValue("id", out string id) && id == "1");
	}
	#endregion

	#region Panel
	[Fact]
	public void MoneyCountsTheAffordableBuildsAndThePanelOffersOnlyTheNextLevels()
	{
		Scene();
		UIIslandUpgrade ui = BuildPanel();
		ToIsland();

		Global.userData.money = 100;
		// With 100, only the repair of building 2 (110 × 0.5 = 55) is affordable. With 1000 there
		// are four: that repair, building 1 level 2 (200), building 3 level 1 (120) and building 5
		// level 1 (140).
		Assert.Equal(1, UIIslandUpgrade.canBuildNum); // the repair (55) only
		events.Clear();
		Global.userData.money = 1000;
		Assert.Equal(4, UIIslandUpgrade.canBuildNum);
		Assert.Contains("UpdateNoticeNum:", events);

		ui.OnBuildButton();
		Assert.True(EngineHost.RunUntil(() => Find("Container/Content").gameObject.activeInHierarchy));
		// One more frame before the button and price states are read.
		EngineHost.Step();
		Assert.True(Find("Container/Content/Images/1/2").GetComponent<Button>().enabled);
		Assert.True(Find("Container/Content/Images/2/1").GetComponent<Button>().enabled);
		Assert.False(Find("Container/Content/Images/1/3").GetComponent<Button>().enabled);
		// Building 1 already has level 1, so that price is hidden.
		Assert.False(Find("Container/Content/Prices/1/1").GetComponent<Text>().enabled); // done: no price
		Assert.True(Find("Container/Content/Prices/1/2").GetComponent<Text>().enabled);
		Assert.Equal("BuildingSketch", Find("Container/Content/Images/1/3").GetComponent<Image>().material.name);
		Assert.NotEqual("BuildingSketch", Find("Container/Content/Images/1/2").GetComponent<Image>().material?.name);
		Assert.Contains("WindowChange:BackInfo", events);
	}
	#endregion

	#region Island
	[Fact]
	public void TheItemsOwnBuyButtonBuildsItsLevelToo()
	{
		Scene();
		UIIslandUpgrade ui = BuildPanel();
		ToIsland();
		Open(ui);

		// The item's own buy button takes the same path as the grid click: the 200 is deducted and
		// the same id and index are sent.
		Find("Container/Content/Images/1/2/i").GetComponent<IslandUpgradeItem>().upgrade();

		Assert.Equal(800, Global.userData.money);
		Assert.True(EngineHost.RunUntil(() => server.Requests.Exists(r => r.Cgi == "userplanet/buy/" && r.Form["id"] == "1" && r.Form["index"] == "2")));
	}

	[Fact]
	public void ABuildingAtItsLastLevelPlaysTheCelebrationOverTheIsland()
	{
		Island island = Scene();
		BuildEffectPrefabs();
		Transform canvas = Global.canvas.transform;

		// The effect lives as a BuildEffect component on the game canvas, which removes itself
		// when done and leaves the island's particle behind.
		EventCenter.Invoke("BuildEffect", 0);
		Assert.NotNull(canvas.GetComponent<BuildEffect>());
		Assert.True(EngineHost.RunUntil(() => canvas.GetComponent<BuildEffect>() == null));

		Assert.Equal("zhengxiangjili", canvas.GetComponentInChildren<Spine.Unity.SkeletonGraphic>(true).startingAnimation);
		Assert.True(Celebrating(island));
	}

	[Fact]
	public void ACelebrationThatTheCompletedIslandSkipsLeavesTheNextOnesFree()
	{
		Island island = Scene();
		BuildEffectPrefabs();
		ToIsland();
		Transform canvas = Global.canvas.transform;
		// A running focus delays the celebration, and the island is completed meanwhile, so that
		// celebration is skipped.
		Global.camera.Focus(Vector3.one, 1.8f); // the build's camera flight: the celebration waits for it

		EventCenter.Invoke("BuildEffect", 0);
		Complete(true);
		Assert.True(EngineHost.RunUntil(() => !Global.camera.focusing && canvas.GetComponent<BuildEffect>() == null));
		Assert.False(Celebrating(island));

		// The skipped one must not block later ones: with the island short of completion again,
		// the next BuildEffect celebrates.
		Complete(false); // the next island's building
		EventCenter.Invoke("BuildEffect", 0);
		Assert.True(EngineHost.RunUntil(() => Celebrating(island)));
	}

	[Fact]
	public void AGainedShieldFlickersAroundTheIslandAndGoes()
	{
		Island island = Scene();
		ShieldPrefab();

		// The shield and its flicker show at once and are hidden again within 100 frames.
		EventCenter.Invoke("GetShield");
		Assert.True(island.shield.gameObject.activeSelf);
		Assert.True(island.shield.transform.FindChild("Flicker").gameObject.activeSelf);
		Assert.True(EngineHost.RunUntil(() => !island.shield.gameObject.activeSelf, 100));
	}

	[Fact]
	public void AnAttackOnTheOwnIslandCracksTheShieldOrDamagesTheBuilding()
	{
		Island island = Scene();
		ShieldPrefab();
		GameObject building = island.GetBuilding(0);

		// A "defense" result shows the shield and a DefendBomb, and building 0 stays the same
		// object.
		WebSocketClient.OnSelfBeAttacked(JsonMapper.ToObject("{\"id\":1,\"result\":\"defense\",\"name\":\"Pirate\"}"));
		Assert.True(island.shield.gameObject.activeSelf);
		Assert.NotNull(GameObject.Find("DefendBomb(Clone)"));
		EngineHost.Step();
		Assert.Same(building, island.GetBuilding(0));

		// A "damage" result carries the new planet. Building 0 drops to HP 0.5 and is reloaded as
		// "1_1_1", with a BuildingBomb child on the island.
		WebSocketClient.OnSelfBeAttacked(JsonMapper.ToObject("{\"id\":1,\"result\":\"damage\",\"name\":\"Pirate\",\"planet\":" + Planet.Replace("{\"lv\":1,\"hp\":1}", "{\"lv\":1,\"hp\":0.5}") + "}"));
		Assert.True(EngineHost.RunUntil(() => Name(island, 0) == "1_1_1"));
		Assert.NotNull(Child(island.transform, "BuildingBomb"));
		Assert.Equal(0.5f, Global.islandData.buildingHps[0]);
	}

	[Fact]
	public void UpdatingTheIslandReloadsOnlyTheBuildingsThatChanged()
	{
		Island island = Scene();
		GameObject[] before = new GameObject[5];
		for (int i = 0; i < 5; i++) before[i] = island.GetBuilding(i);
		// Only building 3 changes, from level 0 to 1.
		Global.islandData.ParseBuildings(JsonMapper.ToObject(Planet.Replace("{\"lv\":0,\"hp\":1},{\"lv\":5", "{\"lv\":1,\"hp\":1},{\"lv\":5")));

		Assert.True(Run(island.UpdateBuildings()));

		// Unchanged buildings keep their GameObjects; only the changed one is replaced, as
		// "3_1_0".
		Assert.Same(before[0], island.GetBuilding(0));
		Assert.Same(before[1], island.GetBuilding(1));
		Assert.Same(before[3], island.GetBuilding(3));
		Assert.Equal("3_1_0", Name(island, 2));
	}

	[Theory]
	[InlineData(2, true)]
	[InlineData(1, false)] // the last island: nothing more to find
	public void TheCompletedIslandLooksForTheNextOneWhenTheCameraComesToIt(int maxIslandId, bool asks)
	{
		// Set before Scene, and Complete as well, so the island is complete when the camera
		// arrives.
		Global.userData.maxIslandId = maxIslandId;
		Complete(true);
		Scene();

		ToIsland();

		// RunUntil returns whether the condition came true within the frame limit. With
		// maxIslandId 1, 30 frames without the request is the expected result.
		Assert.Equal(asks, EngineHost.RunUntil(() => server.Requests.Exists(r => r.Cgi == "userplanet/next/"), asks ? 1000 : 30));
	}

	[Fact]
	public void SwipingFliesTheCameraFromTheWheelToTheIslandAndBack()
	{
		Scene();

		Global.camera.OnFingerSwipe(new Lean.LeanFinger { Direction = Lean.SwipeDirection.Left });
		Assert.True(EngineHost.RunUntil(() => Global.camera.status == CameraStatus.ToIsland));
		// The swipe's clip doesn't move the camera here, so the test sets where the clip would
		// leave it before playing its end.
		Global.camera.transform.position = new Vector3(0f, 12f, -20f); // where the clip leaves it, above the sea
		Global.camera.PauseAnimation(CameraStatus.Island); // the clip's end event
		Assert.True(EngineHost.RunUntil(() => !Global.camera.busy));
		Vector3 atIsland = Global.camera.transform.position;
		// Twisting turns the camera around the island without changing its height.
		Global.camera.twistDegrees -= 30; // what a twist gesture does in the camera's Update
		Assert.Equal(atIsland.y, Global.camera.transform.position.y);
		Assert.True(Run(Global.camera.TwistAndPitchBack()));
		// Vector3's == is Unity's approximate comparison, so the position only has to return
		// within a small tolerance.
		Assert.True(atIsland == Global.camera.transform.position);
		Global.camera.OnFingerSwipe(new Lean.LeanFinger { Direction = Lean.SwipeDirection.Right });
		Assert.True(EngineHost.RunUntil(() => Global.camera.status == CameraStatus.ToPlay));

		// The wheel is switched off as the flight starts and on again once the camera reaches the
		// island.
		Assert.Equal(new[] { "CameraStatus:ToIsland", "WheelActive:False", "CameraStatus:Island", "WheelActive:True", "CameraStatus:ToPlay" },
			events.FindAll(e => e.StartsWith("CameraStatus:") || e.StartsWith("WheelActive:")));
	}

	// What AttackController.ShowHp and ChangeHp do with the build's Hp/HP prefab over the attacked building.
	[Fact]
	public void TheHpBarOverAnAttackedBuildingDropsToItsNewHpAndGoesAtZero()
	{
		// The HP bar is placed over the attacked island, so that island is set to the scene's.
		Global.attackIsland = Scene();
		GameObject prefab = Node("HP", null, typeof(CanvasGroup));
		HpManager manager = prefab.AddComponent<HpManager>();
		Set(manager, "mask", Node("Mask", prefab).transform);
		// Ten segments with codes 1 to 10, each with an Image child, so an HP of h lights round(h
		// × 10) of them. ChangeHp(0.3f) gives 3.
		for (int i = 1; i <= 10; i++)
		{
			HpItem item = Node("Hp" + i, prefab.transform).AddComponent<HpItem>();
			item.code = i;
			Set(item, "img", Node("Image", item, typeof(Image)).GetComponent<Image>());
		}
		GameObject hp = UnityEngine.Object.Instantiate(Prefab("Hp/HP", prefab));
		// The bar is shown over building 1, then set to full HP before the drop.
		hp.AddComponent<HpItemFixed>().Show(1, 0);
		hp.BroadcastMessage("UpdateData", Utils.Hash("hpValue", 1f));

		hp.GetComponent<HpManager>().ChangeHp(0.3f);
		Assert.True(EngineHost.RunUntil(() => hp.GetComponent<HpManager>().currentHp == 3));
		EngineHost.Step();
		Image[] images = hp.GetComponentsInChildren<Image>(true);
		// Neither the root nor Mask has an Image, so the ten images are the segments in order. The
		// first three stay enabled.
		Assert.Equal(new[] { true, true, true, false, false, false, false, false, false, false }, Array.ConvertAll(images, image => image.enabled));
		hp.GetComponent<HpManager>().ChangeHp(0f);
		// At zero the bar destroys itself. Unity's == null then holds for the destroyed object.
		Assert.True(EngineHost.RunUntil(() => hp == null, 150));
	}
	#endregion

	#region Data
	[Theory]
	[InlineData(1f, 0)]
	[InlineData(0.5f, 1)] // damaged: repaired for the lost share of its price
	[InlineData(0f, 2)] // destroyed: built again
	public void ABuildingsHpGivesItsState(float hp, int status)
	{
		Global.islandData.buildingHps[0] = hp;
		// HP 1 is state 0 (intact), a part of 1 is state 1 (damaged), and 0 is state 2
		// (destroyed).
		Assert.Equal(status, Global.islandData.GetBuildingStatus(0));
	}

	[Fact]
	public void TheIslandsWorthCountsEveryLevelBuiltAndTheKeptShareOfADamagedOne()
	{
		// Building 1 counts its level 1 (100), building 2 half of 110 (55), and building 4 all
		// five levels (130 to 530). Buildings 3 and 5 have no level, so the island isn't complete.
		Assert.Equal(100 + 55 + 130 + 230 + 330 + 430 + 530, Global.islandData.GetTotalPrice());
		Assert.False(Global.islandData.isCompleted);
	}
	#endregion
}
