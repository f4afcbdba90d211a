using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static GameTestHost;

// The big map's jobs as the game runs them: entering and leaving the map, the map guide, buying a fishing ship, collecting the fish, the gold mine.
[Collection("Engine")]
public class MapTests : IDisposable
{
	// Three islands: the first with all its ships, the second with none yet, the third still locked.
	const string MapList = "{\"_d\":{\"ret\":0,\"island\":["
		+ "{\"level\":3,\"ship\":[{\"money\":0,\"reward\":5},{\"money\":50,\"reward\":8},{\"money\":80,\"reward\":12}]},"
		+ "{\"level\":0,\"ship\":[{\"money\":100,\"reward\":10},{\"money\":200,\"reward\":20},{\"money\":300,\"reward\":30}],"
		+ "\"friends\":[{\"uid\":7,\"cur_pic\":2,\"name\":\"Ann\",\"fb_pic\":\"\"}]},"
		+ "{\"level\":0,\"ship\":[{\"money\":400,\"reward\":40},{\"money\":500,\"reward\":50},{\"money\":600,\"reward\":60}]}]}}";
	const string FishReply = "{\"_d\":{\"ret\":0,\"fish\":340,\"collectFish\":4,\"recoverTime\":10,\"indicatorTime\":60}}";

	readonly LoopbackServer server = new LoopbackServer();

	public MapTests()
	{
		GameTestHost.Start(server);
		// a fresh start: no map or guide left in the game's statics by an earlier test
		Set(typeof(MapManager), "mInstance", null);
		MapModel.maxRotation = 0;
		MapShipGuide.needInit = true;
		MapShipGuide.isGuiding = false;
		ShipLevelUp.isBuying = false;
		Global.userData.uid = 1001;
		Global.userData.maxIslandId = 3;
		Global.islandData.islandId = 2;
		Global.userData.money = 1000;
		TopTips();
	}

	public void Dispose()
	{
		AssetBundleManager.scenesAssets.Clear();
		GameTestHost.Clear();
		server.Dispose();
	}

	#region Host
	static Transform[] Nodes(GameObject parent, int count, params Type[] components)
	{
		var nodes = new Transform[count];
		for (int i = 0; i < count; i++) nodes[i] = Node("e" + i, parent, components).transform;
		return nodes;
	}

	void LoadMapData()
	{
		server.Reply("bigMap/list", MapList);
		Assert.True(Run(MapManager.Instance.RequestMapData()));
	}

	// The build's map prefabs and asset bundles: the map UI, the map guide, the 3D map with three islands in one sea scene.
	static GameObject[] MapPrefabs()
	{
		GameObject ui = Node("UI_Map", null);
		UI_Map uiMap = ui.AddComponent<UI_Map>();
		GameObject panels = Node("UI", ui);
		foreach (string name in new[] { "Right", "Left", "TotalFishUI" }) Node(name, panels);
		Set(uiMap, "Back_FromMapToIsland", Node("Back_FromMapToIsland", panels));
		uiMap.FishCollect = Node("FishCollect", ui);
		GameObject states = Node("states", uiMap.FishCollect);
		Node("canCollect", states);
		Node("cannotCollect", states);
		Node("count", uiMap.FishCollect, typeof(Text));
		GameObject fishCount = Node("FishCount", ui, typeof(Text), typeof(Animator));
		MapFishCount mapFishCount = fishCount.AddComponent<MapFishCount>();
		mapFishCount.text_fishNumPerDay = Node("PerDay", fishCount, typeof(Text)).GetComponent<Text>();
		Set(uiMap, "mMapFishCount", mapFishCount);
		Prefab("Map/UI_Map", ui);

		GameObject friends = Node("FriendForMap", null);
		FriendForMap friendForMap = friends.AddComponent<FriendForMap>();
		foreach (string name in new[] { "oneFriendGO", "twoFriendGO", "threeFriendGO", "jiantou" }) Set(friendForMap, name, Node(name, friends));
		Node("head", Node("slot", friends.transform.GetChild(0).gameObject));
		Prefab("Map/FriendForMap", friends);
		LoadBundle("assets/map");

		GameObject guide = Node("MapGuide", null);
		MapShipGuide mapShipGuide = guide.AddComponent<MapShipGuide>();
		GameObject mask = Node("Mask", guide, typeof(CanvasGroup));
		mask.SetActive(false);
		GuideMask guideMask = mask.AddComponent<GuideMask>();
		guideMask.top = Node("Top", mask).GetComponent<RectTransform>();
		guideMask.bottom = Node("Bottom", mask).GetComponent<RectTransform>();
		guideMask.right = Node("Right", mask).GetComponent<RectTransform>();
		guideMask.left = Node("Left", mask).GetComponent<RectTransform>();
		guideMask.clickArea = Node("ClickArea", mask).GetComponent<RectTransform>();
		guideMask.clickAreaChild = Node("Highlight", mask, typeof(Image)).GetComponent<RectTransform>();
		Set(mapShipGuide, "mask", guideMask);
		Set(mapShipGuide, "Welcome", Node("Welcome", guide));
		GuideClick finger = Node("Finger", guide).AddComponent<GuideClick>();
		finger.content = Node("Hand", finger.gameObject).transform;
		Set(mapShipGuide, "clickfinger", finger.gameObject);
		GameObject seaArea = Node("SeaAreaUIForNewbieGuide", null);
		Node("Area", seaArea);
		Prefab("Map/SeaAreaUIForNewbieGuide", seaArea);
		Prefab("Guide/MapGuide", guide);
		LoadBundle("assets/guide");

		GameObject gangkou = Node("gangkou", null);
		var ships = new GameObject[3];
		for (int i = 0; i < 3; i++) ships[i] = Node("Chuan" + (i + 1), gangkou);
		Set(gangkou.AddComponent<MapGangkou>(), "ships", ships);
		gangkou.SetActive(true);
		GameObject map = Node("DaDiTu", null);
		MapScene scene = map.AddComponent<MapScene>();
		map.AddComponent<MapOperate>();
		map.AddComponent<ShipClick>();
		Set(scene, "isLandRoot", Node("Islands", map));
		scene.roadSAndSceneSRoot = Node("Roads", map).AddComponent<RoadsRoot>();
		scene.background = Node("Background", map);
		scene.Scene = Node("Scene", map);
		Set(scene, "sky", Node("Sky", Node("SkyBox", map), typeof(MeshRenderer)));
		Set(scene, "gangkouPrefab", gangkou);
		Prefab("Map/DaDiTu", map);
		Prefab("Map/ShipLevelUp", ShipPanel());

		GameObject island = Node("Island", null);
		Node("ShipPosition", island);
		Node("Root", island);
		Prefab("Island", island);
		GameObject road = Node("Road", null);
		RoadsRootChildren roads = road.AddComponent<RoadsRootChildren>();
		roads.Roads = new GameObject[3];
		for (int i = 0; i < 3; i++) roads.Roads[i] = Node("Road" + (i + 1), road);
		Prefab("Road", road);
		for (int i = 1; i <= 3; i++)
		{
			AssetBundleManager.islandAssets[i] = new IslandAsset { islandId = i, sceneIndex = 1, mapAssetBundle = "map_" + i };
			LoadBundle("map_" + i);
		}
		AssetBundleManager.scenesAssets[1] = new ScenesAssets { sceneId = 1, mapSceneAssetBundle = "map_scene_1" };
		LoadBundle("map_scene_1");
		return ships;
	}

	// What the "Map" menu item does (UIMenu.ClickEventHandler): the map UI, then into the map.
	void EnterMap()
	{
		MainCamera();
		LoadingPagePrefab();
		MapPrefabs();
		Assert.True(Run(MapManager.Instance.InitMapUI()));
		MapManager.Instance.ToMap();
	}
	#endregion

	#region Enter and leave the map
	[Fact]
	public void EnteringTheMapBuildsItsPartsAndRequestsTheMapData()
	{
		server.Reply("bigMap/list", MapList);
		server.Reply("bigMap/fish", FishReply);
		bool entered = false;
		EventCenter.AddListener("MapEnter", o => entered = true);

		EnterMap();
		Assert.True(EngineHost.RunUntil(() => MapManager.Instance.mapModel.canMove, 3000));

		Assert.Contains(server.Requests, r => r.Cgi == "bigMap/list");
		Assert.Contains(server.Requests, r => r.Cgi == "bigMap/fish");
		Assert.True(entered);
		Assert.Equal(CameraStatus.Map, Global.camera.status);
		Assert.True(MapManager.Instance.map.mapScene.IsInitAllParts);
		Assert.True(MapManager.Instance.uiMap.gameObject.activeSelf);
		Assert.True(MapManager.Instance.map.ShipLevelUpIsInit());
		// the map opens on the first island whose next ship is affordable, with its harbour placed there
		Assert.Equal(2, MapManager.Instance.mapModel.CurrentIslandNum);
		Transform shipPosition = MapManager.Instance.map.GetShipPositonByNO(2);
		Assert.NotNull(shipPosition.GetComponentInChildren<MapGangkou>());
		Assert.Equal(340, Global.userData.fishCount);
		Assert.Equal("12", MapManager.Instance.uiMap.GetComponentInChildren<MapFishCount>().text_fishNumPerDay.text);
		// island 2's friend over the island
		Assert.True(EngineHost.RunUntil(() => Shown<FriendForMap>().transform.GetChild(0).gameObject.activeSelf));
	}

	[Fact]
	public void WithoutMapDataTheCameraGoesBackToTheIsland()
	{
		server.Reply("bigMap/list", "Internal error", 500);

		EnterMap();
		Assert.True(EngineHost.RunUntil(() => MapManager.Instance.uiMap == null, 3000));

		Assert.Contains(server.Requests, r => r.Cgi == "bigMap/list");
		Assert.Equal(CameraStatus.Play, Global.camera.status);
		Assert.Null(MapManager.Instance.map.mapScene);
		Assert.False(Global.locked);
		Assert.False(MapManager.Instance.mapModel.requesting);
		Assert.False(MapManager.Instance.mapModel.requestSuccess);
		Assert.Null(MapManager.Instance.mapModel.IslandInfos);
	}

	[Fact]
	public void LeavingTheMapReturnsToTheIsland()
	{
		server.Reply("bigMap/list", MapList);
		server.Reply("bigMap/fish", FishReply);
		EnterMap();
		Assert.True(EngineHost.RunUntil(() => MapManager.Instance.mapModel.canMove, 3000));

		MapManager.Instance.uiMap.BackToIsland();
		Assert.True(EngineHost.RunUntil(() => MapManager.Instance.uiMap == null, 3000));

		Assert.Equal(CameraStatus.Play, Global.camera.status);
		Assert.Equal(-1, MapManager.Instance.mapModel.CurrentIslandNum);
		Assert.True(MapManager.Instance.map.mapScene == null);
		Assert.False(MapManager.Instance.mapModel.canMove);
	}
	#endregion

	#region Map guide
	[Fact]
	public void APlayerWithoutShipsIsGuidedToTheFirstIslandsHarbour()
	{
		server.Reply("bigMap/list", MapList.Replace("\"level\":3", "\"level\":0"));
		server.Reply("bigMap/fish", "{\"_d\":{\"ret\":0,\"fish\":0,\"collectFish\":12,\"recoverTime\":10,\"indicatorTime\":3600}}");

		EnterMap();
		Assert.True(EngineHost.RunUntil(() => MapShipGuide.isGuiding && MapManager.Instance.mapshipguide.GetComponentInChildren<GuideClick>().content.gameObject.activeSelf, 3000));

		Assert.True(MapModel.Value_NeedMapShipGuide);
		Assert.Equal(1, MapManager.Instance.mapModel.CurrentIslandNum);
		Assert.Equal(MapShipGuideStatus.SeaArea, MapManager.Instance.mapshipguide.CurrentMapShipGuideStatus);

		// the player taps island 2's ship instead (what a raycast hit on it runs): the guide steps aside, the map keeps taking taps
		MapManager.Instance.mapModel.canMove = true;
		CoroutineProxy.Start((IEnumerator)typeof(ShipClick).GetMethod("ShowUI", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(MapManager.Instance.map.shipClick, new object[] { 2, true }));
		Assert.True(EngineHost.RunUntil(() => MapManager.Instance.mapshipguide.CurrentMapShipGuideStatus == MapShipGuideStatus.Hide, 600));
		Assert.True(MapShipGuide.canRaycast);
	}
	#endregion

	#region Map data
	[Fact]
	public void MapDataGivesEachIslandItsShipsAndNextPrice()
	{
		LoadMapData();

		MapModel model = MapManager.Instance.mapModel;
		Assert.Equal("bigMap/list", Assert.Single(server.Requests).Cgi);
		Assert.True(model.requestSuccess);
		Assert.Equal(3, model.totalMap);
		Assert.Equal(0, model.IslandInfos[1].CurrentlLevel);
		Assert.Equal("Ann", Assert.Single(model.IslandInfos[1].Friends).Name);
		Assert.Equal(long.MaxValue, model.GetMoneyForUpgradeShip(1));
		Assert.Equal(100, model.GetMoneyForUpgradeShip(2));
		Assert.Equal(1, model.CanLevelUpShips());
		Assert.False(MapModel.Value_NeedMapShipGuide);
	}

	[Fact]
	public void RotationPicksTheIslandInView()
	{
		LoadMapData();
		MapModel model = MapManager.Instance.mapModel;

		model.Rotation = model.GetRotation4IslandNO(3);
		Assert.Equal(3, model.CurrentIslandNum);
		model.Rotation = model.GetRotation4IslandNO(2) + 0.005f;
		Assert.Equal(2, model.CurrentIslandNum);
		model.Rotation = 5f;
		Assert.Equal(3, model.GetCurrentIslandNumber());
	}

	[Fact]
	public void FishCountComesFromTheServerAndStartsTheCollectCount()
	{
		server.Reply("bigMap/fish", FishReply);

		Assert.True(Run(MapModel.GetFishCount()));

		Assert.Equal("bigMap/fish", Assert.Single(server.Requests).Cgi);
		Assert.Equal(340, Global.userData.fishCount);
		Assert.Equal(4, MapManager.Instance.collectFishController.fishCollect);
		Assert.True(MapManager.Instance.collectFishController.Working);
	}
	#endregion

	#region Buy a ship
	// The host's part: the map with island 2's harbour (its three ship models), and the ship panel (ShipLevelUp prefab).
	static GameObject[] BuildHarbour()
	{
		GameObject island = Node("2", null);
		island.SetActive(true);
		GameObject gangkouGo = Node("gangkou 0", Node("ShipPosition", island));
		var ships = new GameObject[3];
		for (int i = 0; i < 3; i++) ships[i] = Node("Chuan" + (i + 1), gangkouGo);
		MapGangkou gangkou = gangkouGo.AddComponent<MapGangkou>();
		Set(gangkou, "ships", ships);
		gangkou.SetLevel(0);

		GameObject map = Node("DaDiTu", null);
		MapScene scene = map.AddComponent<MapScene>();
		MapOperate operate = map.AddComponent<MapOperate>();
		ShipClick click = map.AddComponent<ShipClick>();
		Set(scene, "isLands", new GameObject[] { null, island, null });
		MapManager.Instance.map.SetModel(scene, operate, click);
		operate.SetModel(MapManager.Instance.map);
		return ships;
	}

	// The ship panel (ShipLevelUp prefab): three ship tiers, built inactive.
	static GameObject ShipPanel()
	{
		GameObject panel = Node("ShipLevelUp", null, typeof(CanvasGroup));
		ShipLevelUp shipLevelUp = panel.AddComponent<ShipLevelUp>();
		var elements = new GameObject[3];
		for (int i = 0; i < 3; i++)
		{
			elements[i] = Node("UIShipElement" + i, panel);
			elements[i].SetActive(false);
			UIShipElement element = elements[i].AddComponent<UIShipElement>();
			Set(element, "ships", Node("ships", elements[i]).transform);
			Set(element, "shipsElement", Nodes(elements[i], 2));
			Transform[] fishing = Nodes(elements[i], 2);
			foreach (Transform f in fishing) Node("count", f.gameObject, typeof(Text));
			Set(element, "fishingElement", fishing);
			Set(element, "chooseElement", Nodes(elements[i], 5, typeof(Text)));
		}
		Set(shipLevelUp, "uiShipelements", elements);
		Set(shipLevelUp, "button", Node("button", panel));
		Set(shipLevelUp, "shipLevels", Node("shipLevels", panel));
		Set(shipLevelUp, "notice", Node("notice", panel));
		shipLevelUp.background = Node("background", panel);
		return panel;
	}

	// The panel as ShipClick opens it on island 2.
	static ShipLevelUp OpenShipPanel()
	{
		MapManager.Instance.mapModel.CurrentIslandNum = 2;
		GameObject panel = ShipPanel();
		ShipLevelUp shipLevelUp = panel.GetComponent<ShipLevelUp>();
		shipLevelUp.SetModel(MapManager.Instance.map.shipClick);
		panel.SetActive(true);
		EngineHost.Step();
		return shipLevelUp;
	}

	[Fact]
	public void BuyingAShipSendsBigMapBuyAndShowsTheNewShip()
	{
		LoadMapData();
		server.Reply("bigMap/buy", "{\"_d\":{\"ret\":0,\"money\":900,\"planet\":2,\"level\":1,\"collectFish\":7,\"recoverTime\":20,\"indicatorTime\":60}}");
		GameObject[] ships = BuildHarbour();
		ShipLevelUp shipLevelUp = OpenShipPanel();

		shipLevelUp.click();
		Assert.True(EngineHost.RunUntil(() => ships[0].activeSelf, 300));

		LoopbackServer.Request request = Assert.Single(server.Requests, r => r.Cgi == "bigMap/buy");
		Assert.Equal("2", request.Form["planet"]);
		Assert.Equal("1", request.Form["level"]);
		Assert.Equal(900, Global.userData.money);
		Assert.Equal(1, MapManager.Instance.mapModel.IslandInfos[1].CurrentlLevel);
		Assert.Equal(200, MapManager.Instance.mapModel.GetMoneyForUpgradeShip(2));
		Assert.Equal(7, MapManager.Instance.collectFishController.fishCollect);
		Assert.False(ships[1].activeSelf);
		// the map takes taps again once the panel has closed
		Assert.True(EngineHost.RunUntil(() => !ShipLevelUp.isBuying, 300));
	}

	[Fact]
	public void TooLittleMoneyOpensTheQuickPaymentForTheShipsPrice()
	{
		LoadMapData();
		Global.userData.money = 40;
		BuildHarbour();
		ShipLevelUp shipLevelUp = OpenShipPanel();

		shipLevelUp.click();
		EngineHost.Step();

		Assert.DoesNotContain(server.Requests, r => r.Cgi == "bigMap/buy");
		Assert.Equal(100, ShortCutManager.quickPayMoeny);
		Assert.False(ShipLevelUp.isBuying);
	}

	[Fact]
	public void AnIslandWithAllItsShipsBuysNothingAndKeepsTakingTaps()
	{
		LoadMapData();
		BuildHarbour();
		ShipLevelUp shipLevelUp = OpenShipPanel();
		MapManager.Instance.mapModel.CurrentIslandNum = 1;

		shipLevelUp.click();
		EngineHost.Step();

		Assert.DoesNotContain(server.Requests, r => r.Cgi == "bigMap/buy");
		Assert.False(ShipLevelUp.isBuying);
	}

	[Fact]
	public void RefusedPurchaseKeepsTheMoneyAndTheShips()
	{
		LoadMapData();
		server.Reply("bigMap/buy", "{\"_d\":{\"ret\":-41}}");
		GameObject[] ships = BuildHarbour();
		ShipLevelUp shipLevelUp = OpenShipPanel();

		shipLevelUp.click();
		Assert.True(EngineHost.RunUntil(() => !ShipLevelUp.isBuying, 300));

		Assert.Single(server.Requests, r => r.Cgi == "bigMap/buy");
		Assert.Equal(1000, Global.userData.money);
		Assert.Equal(0, MapManager.Instance.mapModel.IslandInfos[1].CurrentlLevel);
		Assert.True(MapManager.Instance.mapModel.canMove);
		Assert.False(ships[0].activeSelf);
	}
	#endregion

	#region Collect fish
	// The host's part: the map UI (UI_Map prefab) with its fish-collect button and effects.
	static UI_Map BuildMapUI()
	{
		GameObject root = Node("UI_Map", null);
		UI_Map uiMap = root.AddComponent<UI_Map>();
		uiMap.FishCollect = Node("FishCollect", root);
		GameObject states = Node("states", uiMap.FishCollect);
		Node("canCollect", states);
		Node("cannotCollect", states);
		Node("count", uiMap.FishCollect, typeof(Text));
		Set(uiMap, "fishUIshaker", Node("shaker", root).AddComponent<UIShaker>());
		Set(uiMap, "FishLoading", Node("FishLoading", root, typeof(Image)).GetComponent<Image>());
		Set(uiMap, "FishCollectClickEffect", Node("ClickEffect", root, typeof(ParticleSystem)));
		Set(uiMap, "FishIncreaseEffect", Node("IncreaseEffect", root, typeof(ParticleSystem)));
		Set(uiMap, "FishPrototype", Node("FishPrototype", root));
		Set(uiMap, "FishEndPositin", Node("FishEndPosition", root));
		MapManager.Instance.uiMap = uiMap;
		return uiMap;
	}

	[Fact]
	public void CollectingFishSendsTheCollectAndAddsTheFishToThePlayer()
	{
		server.Reply("bigMap/collect", "{\"_d\":{\"ret\":0,\"fish\":112,\"collectFish\":0,\"recoverTime\":60,\"indicatorTime\":60}}");
		UI_Map uiMap = BuildMapUI();
		CollectFishController controller = MapManager.Instance.collectFishController;
		controller.fishCollect = 12;
		Global.userData.fishCount = 100;
		var records = new List<Hashtable>();
		EventCenter.AddListener("DailyTaskRecord", o => records.Add((Hashtable)o));

		uiMap.CollectFish();
		Assert.True(EngineHost.RunUntil(() => Global.userData.fishCount == 112 && !controller.Collecting, 300));

		LoopbackServer.Request request = Assert.Single(server.Requests);
		Assert.Equal("bigMap/collect", request.Cgi);
		Assert.Equal("12", request.Form["fish"]);
		Assert.Equal(0, controller.fishCollect);
		Assert.Contains(records, r => (string)r["id"] == "collectFish");
		Assert.True(EngineHost.RunUntil(() => !uiMap.UIAnimation(), 300));
	}

	[Fact]
	public void FailedCollectKeepsTheFishAndLetsThePlayerLeaveTheMap()
	{
		server.Reply("bigMap/collect", "Internal error", 500);
		UI_Map uiMap = BuildMapUI();
		CollectFishController controller = MapManager.Instance.collectFishController;
		controller.fishCollect = 12;
		Global.userData.fishCount = 100;

		uiMap.CollectFish();
		Assert.True(EngineHost.RunUntil(() => server.Requests.Count == 1 && !controller.Collecting, 300));

		Assert.Equal(100, Global.userData.fishCount);
		Assert.Equal(12, controller.fishCollect);
		Assert.True(EngineHost.RunUntil(() => !uiMap.UIAnimation(), 300));
	}

	[Fact]
	public void TooFewFishAreNotCollected()
	{
		UI_Map uiMap = BuildMapUI();
		MapManager.Instance.collectFishController.fishCollect = 0;

		uiMap.CollectFish();
		EngineHost.Step();

		Assert.Empty(server.Requests);
		Assert.False(uiMap.UIAnimation());
	}
	#endregion

	#region Gold mine
	const string MineList = "{\"_d\":{\"ret\":0,\"nowGrade\":1,\"maxGrade\":5,\"sumProduct\":8640,\"maxProduct\":500,\"nextProduct\":100,"
		+ "\"nextUpMoney\":300,\"getMoney\":20,\"open\":2,\"star\":9,\"totalMoney\":1200}}";

	[Fact]
	public void GoldMineDataComesFromTheServerAndARefreshCountsNoSpending()
	{
		server.Reply("mineShell/list/", MineList);
		long spent = -1;
		EventCenter.AddListener("MoneyCost", o => spent = (long)o);

		UIMapGold.InitData();
		Assert.True(EngineHost.RunUntil(() => MapGoldData.requestSuccess));

		Assert.Equal("mineShell/list/", Assert.Single(server.Requests).Cgi);
		Assert.Equal(1, UIMapGold.mapGoldData.levelNow);
		Assert.Equal(300, UIMapGold.mapGoldData.levelupCost);
		Assert.Equal(1200, Global.userData.money);
		Assert.Equal(9, Global.userData.__stars);
		// a new island lists the mine again: nothing was bought
		EventCenter.Invoke("NewIsland");
		Assert.True(EngineHost.RunUntil(() => server.Requests.FindAll(r => r.Cgi == "mineShell/list/").Count == 2 && MapGoldData.requestSuccess));
		Assert.Equal(-1, spent);
	}
	#endregion
}
