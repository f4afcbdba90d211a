/*
 * Drives the big map's features through the game's own code against a LoopbackServer, with no real
 * server. Each test first registers a canned reply for every CGI path the code will call, because
 * the server answers 404 to any path with no reply. It then builds the prefabs and nodes the game
 * looks up, calls the game's entry point, and pumps the engine with EngineHost.RunUntil or Step
 * until a condition holds. Finally it asserts on the requests the server recorded and on the
 * game's static state. The constructor resets that static state before each test and Dispose
 * clears it afterwards, since every test shares the same statics.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static GameTestHost;

// The big map's jobs as the game runs them: entering and leaving the map, the map guide, buying a fishing ship, collecting the fish, the gold mine; finding a new island; the top-bar counters.
[Collection("Engine")]
public class MapTests : IDisposable
{
	// Three islands: the first with all its ships, the second with none yet, the third still locked.
	const string MapList = "{\"_d\":{\"ret\":0,\"island\":["
		+ "{\"level\":3,\"ship\":[{\"money\":0,\"reward\":5},{\"money\":50,\"reward\":8},{\"money\":80,\"reward\":12}]},"
		+ "{\"level\":0,\"ship\":[{\"money\":100,\"reward\":10},{\"money\":200,\"reward\":20},{\"money\":300,\"reward\":30}],"
		+ "\"friends\":[{\"uid\":7,\"cur_pic\":2,\"name\":\"Ann\",\"fbpic\":\"\"}]},"
		+ "{\"level\":0,\"ship\":[{\"money\":400,\"reward\":40},{\"money\":500,\"reward\":50},{\"money\":600,\"reward\":60}]}]}}";
	/// <summary>
	/// Reply for bigMap/fish. Tests read its fish 340 back as Global.userData.fishCount and its
	/// collectFish 4 as the collect controller's fishCollect.
	/// </summary>
	const string FishReply = "{\"_d\":{\"ret\":0,\"fish\":340,\"collectFish\":4,\"recoverTime\":10,\"indicatorTime\":60}}";

	/// <summary>
	/// Each test gets its own listener on a free loopback port, so the recorded requests hold only
	/// that test's calls.
	/// </summary>
	readonly LoopbackServer server = new LoopbackServer();

	public MapTests()
	{
		// Hands the server to the host before any static is reset, so that later requests from the
		// game go to this test's port.
		GameTestHost.Start(server);
		// a fresh start: no map or guide left in the game's statics by an earlier test
		Set(typeof(MapManager), "mInstance", null);
		MapModel.maxRotation = 0;
		MapShipGuide.needInit = true;
		MapShipGuide.isGuiding = false;
		// A true value here would hold the map back from taps as if a purchase were still running;
		// several tests assert it ends false.
		ShipLevelUp.isBuying = false;
		// uid 1001 matches the uid in the island data parsed by the find-new-island test.
		Global.userData.uid = 1001;
		Global.userData.maxIslandId = 3;
		// The player starts on island 2, which is the island that BuildHarbour and OpenShipPanel
		// set up.
		Global.islandData.islandId = 2;
		// 1000 is the base that several assertions count from: a refused purchase leaves 1000, the
		// buy reply sets 900, and the top-bar counter shows "1,000".
		Global.userData.money = 1000;
		TopTips();
	}

	public void Dispose()
	{
		// Drops the scene entries that MapPrefabs and the find-island test register under scene 1.
		AssetBundleManager.scenesAssets.Clear();
		GameTestHost.Clear();
		// Closing the listener makes the server's pending GetContextAsync throw, which ends its
		// Serve loop.
		server.Dispose();
	}

	#region Host
	/// <summary>
	/// Makes count children named "e0", "e1" and so on under parent through Node, each with the
	/// given component types, and returns their transforms for array fields that expect
	/// Transform[].
	/// </summary>
	static Transform[] Nodes(GameObject parent, int count, params Type[] components)
	{
		var nodes = new Transform[count];
		for (int i = 0; i < count; i++) nodes[i] = Node("e" + i, parent, components).transform;
		return nodes;
	}

	/// <summary>
	/// Loads the three-island list and runs MapModel's request to the end. The assertion requires
	/// Run to report true, so a test never goes on with an empty model.
	/// </summary>
	void LoadMapData()
	{
		server.Reply("bigMap/list", MapList);
		Assert.True(Run(MapManager.Instance.RequestMapData()));
	}

	// The build's map prefabs and asset bundles: the map UI, the map guide, the 3D map with three islands in one sea scene.
	static GameObject[] MapPrefabs()
	{
		// The map UI tree; its node names are the paths the game finds them by, such as
		// "UI/TotalFishUI/Total/PerDay/Day".
		GameObject ui = Node("UI_Map", null);
		UI_Map uiMap = ui.AddComponent<UI_Map>();
		GameObject panels = Node("UI", ui);
		foreach (string name in new[] { "Right", "Left" }) Node(name, panels);
		GameObject totalFish = Node("Total", Node("TotalFishUI", panels));
		Node("Icon", totalFish);
		GameObject perDay = Node("PerDay", totalFish);
		foreach (string name in new[] { "Icon", "Count", "Day" }) Node(name, perDay, typeof(Text)); // "Day": the fish total's '/day'
		// Set fills the named field on the component, which is how the prefab's inspector links
		// are given here.
		Set(uiMap, "Back_FromMapToIsland", Node("Back_FromMapToIsland", panels));
		uiMap.FishCollect = Node("FishCollect", ui);
		GameObject states = Node("states", uiMap.FishCollect);
		Node("canCollect", states);
		Node("cannotCollect", states);
		Node("count", uiMap.FishCollect, typeof(Text));
		Set(uiMap, "FishPrototype", Node("FishPrototype", ui));
		GameObject fishCount = Node("FishCount", ui, typeof(Text), typeof(Animator));
		MapFishCount mapFishCount = fishCount.AddComponent<MapFishCount>();
		mapFishCount.text_fishNumPerDay = Node("PerDay", fishCount, typeof(Text)).GetComponent<Text>();
		Set(uiMap, "mMapFishCount", mapFishCount);
		Prefab("Map/UI_Map", ui);

		GameObject friends = Node("FriendForMap", null);
		FriendForMap friendForMap = friends.AddComponent<FriendForMap>();
		// The four nodes are created in this order, so child 0 of "FriendForMap" is "oneFriendGO".
		// The first entering test waits on that child, because island 2 has exactly one friend.
		foreach (string name in new[] { "oneFriendGO", "twoFriendGO", "threeFriendGO", "jiantou" }) Set(friendForMap, name, Node(name, friends));
		// The slot's head gets both an Image and a HeadImage, the parts a friend's picture is
		// shown with.
		Node("head", Node("slot", friends.transform.GetChild(0).gameObject), typeof(Image), typeof(HeadImage));
		Prefab("Map/FriendForMap", friends);
		LoadBundle("assets/map");

		GameObject guide = Node("MapGuide", null);
		MapShipGuide mapShipGuide = guide.AddComponent<MapShipGuide>();
		GameObject mask = Node("Mask", guide, typeof(CanvasGroup));
		// The guide mask starts hidden, as in the prefab.
		mask.SetActive(false);
		GuideMask guideMask = mask.AddComponent<GuideMask>();
		guideMask.top = Node("Top", mask).GetComponent<RectTransform>();
		guideMask.bottom = Node("Bottom", mask).GetComponent<RectTransform>();
		guideMask.right = Node("Right", mask).GetComponent<RectTransform>();
		guideMask.left = Node("Left", mask).GetComponent<RectTransform>();
		guideMask.clickArea = Node("ClickArea", mask).GetComponent<RectTransform>();
		guideMask.clickAreaChild = Node("Highlight", mask, typeof(Image)).GetComponent<RectTransform>();
		Set(mapShipGuide, "mask", guideMask);
		GameObject welcome = Node("Welcome", guide);
		Set(mapShipGuide, "Welcome", welcome);
		Set(mapShipGuide, "WelComeText", Node("Text", welcome, typeof(Text)).GetComponent<Text>());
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
		// The harbour's three ship models, one for each ship tier in the map list.
		for (int i = 0; i < 3; i++) ships[i] = Node("Chuan" + (i + 1), gangkou);
		Set(gangkou.AddComponent<MapGangkou>(), "ships", ships);
		// The harbour prefab is left active, unlike the guide mask.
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
		// The ship panel registered here is the same tree that ShipPanel builds for the purchase
		// tests.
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
		// Registers islands 1 to 3, each with its own map bundle map_1 to map_3 and all of them
		// with sceneIndex 1. They therefore share the single scene entry registered next.
		for (int i = 1; i <= 3; i++)
		{
			AssetBundleManager.islandAssets[i] = new IslandAsset { islandId = i, sceneIndex = 1, mapAssetBundle = "map_" + i };
			LoadBundle("map_" + i);
		}
		AssetBundleManager.scenesAssets[1] = new ScenesAssets { sceneId = 1, mapSceneAssetBundle = "map_scene_1" };
		LoadBundle("map_scene_1");
		// Returns the harbour's ship models so a caller can check which tiers are shown.
		return ships;
	}

	// What the "Map" menu item does (UIMenu.ClickEventHandler): the map UI, then into the map.
	void EnterMap()
	{
		// Shared assets, the camera, the loading page and the map prefabs are registered before
		// InitMapUI and ToMap run, so both find what they load.
		CommonAssets();
		MainCamera();
		LoadingPagePrefab();
		MapPrefabs();
		Assert.True(Run(MapManager.Instance.InitMapUI()));
		// ToMap is not run to its end here; tests wait for mapModel.canMove as the sign that the
		// entry has finished.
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
		// Sets the flag through the "MapEnter" event rather than through a return value, so the
		// test checks that the event is raised.
		EventCenter.AddListener("MapEnter", o => entered = true);

		EnterMap();
		// canMove turning true marks the end of the camera move into the map; it is polled for up
		// to 3000.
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
		// The harbour is placed under island 2's ship position, the island the map opened on.
		Transform shipPosition = MapManager.Instance.map.GetShipPositonByNO(2);
		Assert.NotNull(shipPosition.GetComponentInChildren<MapGangkou>());
		// 340 comes from FishReply's fish field.
		Assert.Equal(340, Global.userData.fishCount);
		// "12" is the same number as the reward of island 1's third ship in MapList, the one full
		// island in the list.
		Assert.Equal("12", MapManager.Instance.uiMap.GetComponentInChildren<MapFishCount>().text_fishNumPerDay.text);
		// island 2's friend over the island
		Assert.True(EngineHost.RunUntil(() => Shown<FriendForMap>().transform.GetChild(0).gameObject.activeSelf));
	}

	[Fact]
	public void TheMapScreenOpensWithItsPerDayLabelFilled()
	{
		// Uses the same replies as the first test; only the static "/day" label of the per-day
		// total is checked.
		server.Reply("bigMap/list", MapList);
		server.Reply("bigMap/fish", FishReply);

		EnterMap();
		Assert.True(EngineHost.RunUntil(() => MapManager.Instance.mapModel.canMove, 3000));

		// The path follows the nodes built in MapPrefabs: UI, TotalFishUI, Total, PerDay, Day.
		Assert.Equal("/day", MapManager.Instance.uiMap.transform.Find("UI/TotalFishUI/Total/PerDay/Day").GetComponent<Text>().text);
	}

	[Fact]
	public void AFriendOnTheMapShowsTheirFacebookPicture()
	{
		// Swaps Ann's picture number and empty Facebook picture for a URL on this test server. The
		// server has no reply set for that path and answers 404, but the test only needs the
		// request to arrive.
		server.Reply("bigMap/list", MapList.Replace("\"cur_pic\":2,\"name\":\"Ann\",\"fbpic\":\"\"", "\"cur_pic\":0,\"name\":\"Ann\",\"fbpic\":\"" + server.BaseUrl + "pictures/ann.jpg\""));
		server.Reply("bigMap/fish", FishReply);

		EnterMap();

		Assert.True(EngineHost.RunUntil(() => server.Requests.Exists(r => r.Cgi == "pictures/ann.jpg"), 3000));
	}

	[Fact]
	public void WithoutMapDataTheCameraGoesBackToTheIsland()
	{
		// A 500 status on the list makes the map data request fail.
		server.Reply("bigMap/list", "Internal error", 500);

		EnterMap();
		// The map UI going away marks the end of the fallback back to the island.
		Assert.True(EngineHost.RunUntil(() => MapManager.Instance.uiMap == null, 3000));

		Assert.Contains(server.Requests, r => r.Cgi == "bigMap/list");
		Assert.Equal(CameraStatus.Play, Global.camera.status);
		// The checks that follow pin the state a failed entry leaves behind: no scene, the global
		// lock released, no request in flight and no island data kept.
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

		// Leaves the map through the UI's back action, the same path as the back button.
		MapManager.Instance.uiMap.BackToIsland();
		Assert.True(EngineHost.RunUntil(() => MapManager.Instance.uiMap == null, 3000));

		Assert.Equal(CameraStatus.Play, Global.camera.status);
		// -1 marks that no island is current once the map is closed.
		Assert.Equal(-1, MapManager.Instance.mapModel.CurrentIslandNum);
		Assert.True(MapManager.Instance.map.mapScene == null);
		Assert.False(MapManager.Instance.mapModel.canMove);
	}
	#endregion

	#region Map guide
	[Fact]
	public void APlayerWithoutShipsIsGuidedToTheFirstIslandsHarbour()
	{
		// Setting island 1's level to 0 leaves the player with no ships on any island, which is
		// the condition for the ship guide.
		server.Reply("bigMap/list", MapList.Replace("\"level\":3", "\"level\":0"));
		// collectFish 12 gives the guide fish to collect later; indicatorTime 3600 differs from
		// FishReply's 60.
		server.Reply("bigMap/fish", "{\"_d\":{\"ret\":0,\"fish\":0,\"collectFish\":12,\"recoverTime\":10,\"indicatorTime\":3600}}");

		EnterMap();
		// The guide counts as started only when its flag is set and the finger's hand is shown.
		Assert.True(EngineHost.RunUntil(() => MapShipGuide.isGuiding && MapManager.Instance.mapshipguide.GetComponentInChildren<GuideClick>().content.gameObject.activeSelf, 3000));

		Assert.True(MapModel.Value_NeedMapShipGuide);
		// The guide moves the map to island 1 even though island 2 is the current island set in
		// the constructor.
		Assert.Equal(1, MapManager.Instance.mapModel.CurrentIslandNum);
		Assert.Equal(MapShipGuideStatus.SeaArea, MapManager.Instance.mapshipguide.CurrentMapShipGuideStatus);

		// the player taps island 2's ship instead (what a raycast hit on it runs): the guide steps aside, the map keeps taking taps
		MapManager.Instance.mapModel.canMove = true;
		// ShowUI is looked up across access levels and invoked with island 2, as a tap on that
		// island's ship would do. The map's ShipClick instance is passed as its target.
		CoroutineProxy.Start((IEnumerator)typeof(ShipClick).GetMethod("ShowUI", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(MapManager.Instance.map.shipClick, new object[] { 2, true }));
		// Tapping an island other than the one guided to moves the guide to its Hide status.
		Assert.True(EngineHost.RunUntil(() => MapManager.Instance.mapshipguide.CurrentMapShipGuideStatus == MapShipGuideStatus.Hide, 600));
		Assert.True(MapShipGuide.canRaycast);
	}

	[Fact]
	public void TheMapGuideLeadsFromTheFirstShipTierToCollectingTheFish()
	{
		server.Reply("bigMap/list", MapList.Replace("\"level\":3", "\"level\":0"));
		server.Reply("bigMap/fish", "{\"_d\":{\"ret\":0,\"fish\":0,\"collectFish\":12,\"recoverTime\":10,\"indicatorTime\":3600}}");
		// The buy reply keeps money at 1000, since island 1's first ship costs 0 in MapList.
		server.Reply("bigMap/buy", "{\"_d\":{\"ret\":0,\"money\":1000,\"planet\":1,\"level\":1,\"collectFish\":12,\"recoverTime\":20,\"indicatorTime\":3600}}");
		// The collect reply empties collectFish to 0 and sets the total to 12.
		server.Reply("bigMap/collect", "{\"_d\":{\"ret\":0,\"fish\":12,\"collectFish\":0,\"recoverTime\":60,\"indicatorTime\":60}}");
		// Gives the key MapGuide.CollectFish the text that is later looked for among the guide's
		// labels.
		Texts("MapGuide.CollectFish", "Collect your fish!");
		EnterMap();
		MapShipGuide guide = null;
		// Captures the guide inside the polled lambda, because it only exists once the map has
		// been entered.
		Assert.True(EngineHost.RunUntil(() => (guide = MapManager.Instance.mapshipguide) != null && guide.CurrentMapShipGuideStatus == MapShipGuideStatus.SeaArea, 3000));
		GuideClick finger = guide.GetComponentInChildren<GuideClick>();

		// the player taps island 1's harbour, as the finger says (what a raycast hit on it runs): the finger moves to the free tier
		CoroutineProxy.Start((IEnumerator)typeof(ShipClick).GetMethod("ShowUI", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(MapManager.Instance.map.shipClick, new object[] { 1, true }));
		// The finger must point at the map's LevelZero node, the free first tier on the opened
		// panel.
		Assert.True(EngineHost.RunUntil(() => guide.CurrentMapShipGuideStatus == MapShipGuideStatus.UIShip && finger.target != null && finger.target.transform == MapManager.Instance.map.LevelZero, 600));
		// Map taps are off while the guide holds the player on the panel.
		Assert.False(MapShipGuide.canRaycast);

		// the free ship bought: the finger goes to the fish-collect button
		Shown<ShipLevelUp>().click();
		Assert.True(EngineHost.RunUntil(() => guide.CurrentMapShipGuideStatus == MapShipGuideStatus.FishCollect && finger.target != null && finger.target.transform == MapManager.Instance.uiMap.MapShipGuide_FishCollect, 600));
		// planet 1 shows the purchase went to the guided island, not to the current island 2.
		Assert.Equal("1", Assert.Single(server.Requests, r => r.Cgi == "bigMap/buy").Form["planet"]);
		Assert.Contains("Collect your fish!", guide.GetComponentsInChildren<Text>(true).Select(t => t.text));

		// collecting ends the guide
		MapManager.Instance.uiMap.CollectFish();
		// guide == null uses Unity's check for a destroyed object, so this waits for the guide to
		// be destroyed and for the collect request to be sent.
		Assert.True(EngineHost.RunUntil(() => guide == null && server.Requests.Exists(r => r.Cgi == "bigMap/collect"), 600));
		// "12" is the collectFish value from the buy reply.
		Assert.Equal("12", server.Requests.Find(r => r.Cgi == "bigMap/collect").Form["fish"]);
		Assert.False(MapShipGuide.isGuiding);
		Assert.True(MapShipGuide.canRaycast);
	}
	#endregion

	#region Map data
	[Fact]
	public void MapDataGivesEachIslandItsShipsAndNextPrice()
	{
		// Only the list reply is set, so any other request would receive 404.
		LoadMapData();

		MapModel model = MapManager.Instance.mapModel;
		Assert.Equal("bigMap/list", Assert.Single(server.Requests).Cgi);
		Assert.True(model.requestSuccess);
		Assert.Equal(3, model.totalMap);
		// IslandInfos is zero-based: index 1 is island 2, which has level 0.
		Assert.Equal(0, model.IslandInfos[1].CurrentlLevel);
		Assert.Equal("Ann", Assert.Single(model.IslandInfos[1].Friends).Name);
		// Island 1 owns all three of its ships, so there is no next price and the model returns
		// long.MaxValue.
		Assert.Equal(long.MaxValue, model.GetMoneyForUpgradeShip(1));
		// Island 2 is at level 0, so its next price is its first ship's money, 100.
		Assert.Equal(100, model.GetMoneyForUpgradeShip(2));
		Assert.Equal(1, model.CanLevelUpShips());
		// Island 1 has ships in this list, so no guide is needed.
		Assert.False(MapModel.Value_NeedMapShipGuide);
	}

	[Fact]
	public void RotationPicksTheIslandInView()
	{
		LoadMapData();
		MapModel model = MapManager.Instance.mapModel;

		// Rotating to the value that GetRotation4IslandNO gives for an island makes that island
		// the current one.
		model.Rotation = model.GetRotation4IslandNO(3);
		Assert.Equal(3, model.CurrentIslandNum);
		// A small offset of 0.005 past island 2's rotation still selects island 2.
		model.Rotation = model.GetRotation4IslandNO(2) + 0.005f;
		Assert.Equal(2, model.CurrentIslandNum);
		model.Rotation = 5f;
		// Checks GetCurrentIslandNumber on its own for a raw rotation of 5, which maps to island
		// 3.
		Assert.Equal(3, model.GetCurrentIslandNumber());
	}

	[Fact]
	public void FishCountComesFromTheServerAndStartsTheCollectCount()
	{
		server.Reply("bigMap/fish", FishReply);

		// A static request: no map has to be built for the fish count.
		Assert.True(Run(MapModel.GetFishCount()));

		Assert.Equal("bigMap/fish", Assert.Single(server.Requests).Cgi);
		Assert.Equal(340, Global.userData.fishCount);
		Assert.Equal(4, MapManager.Instance.collectFishController.fishCollect);
		// The reply's collectFish 4 sets the controller going.
		Assert.True(MapManager.Instance.collectFishController.Working);
	}
	#endregion

	#region Buy a ship
	// The host's part: the map with island 2's harbour (its three ship models), and the ship panel (ShipLevelUp prefab).
	static GameObject[] BuildHarbour()
	{
		// The node is named "2" and goes into slot 1 of isLands below, where island 2's harbour is
		// looked up.
		GameObject island = Node("2", null);
		island.SetActive(true);
		GameObject gangkouGo = Node("gangkou 0", Node("ShipPosition", island));
		var ships = new GameObject[3];
		for (int i = 0; i < 3; i++) ships[i] = Node("Chuan" + (i + 1), gangkouGo);
		MapGangkou gangkou = gangkouGo.AddComponent<MapGangkou>();
		Set(gangkou, "ships", ships);
		// Level 0 shows no ships. After a level 1 purchase only ships[0] should show.
		gangkou.SetLevel(0);

		GameObject map = Node("DaDiTu", null);
		MapScene scene = map.AddComponent<MapScene>();
		MapOperate operate = map.AddComponent<MapOperate>();
		ShipClick click = map.AddComponent<ShipClick>();
		// Only island 2's slot is filled; the tests that use this harbour act on island 2.
		Set(scene, "isLands", new GameObject[] { null, island, null });
		// Links the model both ways, the map to its scene, operate and click parts, and the
		// operate part back to the map, as the full map setup would.
		MapManager.Instance.map.SetModel(scene, operate, click);
		operate.SetModel(MapManager.Instance.map);
		return ships;
	}

	// The ship panel (ShipLevelUp prefab): three ship tiers, built inactive.
	static GameObject ShipPanel()
	{
		// The panel has a CanvasGroup like the prefab. Its tiers start inactive, so the panel
		// itself turns on the ones it uses.
		GameObject panel = Node("ShipLevelUp", null, typeof(CanvasGroup));
		ShipLevelUp shipLevelUp = panel.AddComponent<ShipLevelUp>();
		var elements = new GameObject[3];
		for (int i = 0; i < 3; i++)
		{
			elements[i] = Node("UIShipElement" + i, panel);
			elements[i].SetActive(false);
			UIShipElement element = elements[i].AddComponent<UIShipElement>();
			Set(element, "ships", Node("ships", elements[i]).transform);
			// Two ship slots and two fishing slots per tier; each fishing slot has a "count" Text.
			Set(element, "shipsElement", Nodes(elements[i], 2));
			Transform[] fishing = Nodes(elements[i], 2);
			foreach (Transform f in fishing) Node("count", f.gameObject, typeof(Text));
			Set(element, "fishingElement", fishing);
			// Five Text choices for each tier.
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
		// The island is set first, so the panel reads island 2's data when it is set up.
		MapManager.Instance.mapModel.CurrentIslandNum = 2;
		GameObject panel = ShipPanel();
		ShipLevelUp shipLevelUp = panel.GetComponent<ShipLevelUp>();
		// The model is set before the panel is activated, so its activation finds the ShipClick it
		// works through.
		shipLevelUp.SetModel(MapManager.Instance.map.shipClick);
		panel.SetActive(true);
		// One engine step lets the activated panel run its start-up before the test clicks.
		EngineHost.Step();
		return shipLevelUp;
	}

	[Fact]
	public void BuyingAShipSendsBigMapBuyAndShowsTheNewShip()
	{
		LoadMapData();
		// The reply sets money to 900, the level to 1 and collectFish to 7 for island 2.
		server.Reply("bigMap/buy", "{\"_d\":{\"ret\":0,\"money\":900,\"planet\":2,\"level\":1,\"collectFish\":7,\"recoverTime\":20,\"indicatorTime\":60}}");
		GameObject[] ships = BuildHarbour();
		ShipLevelUp shipLevelUp = OpenShipPanel();

		shipLevelUp.click();
		// The purchase has landed once the first ship model shows.
		Assert.True(EngineHost.RunUntil(() => ships[0].activeSelf, 300));

		LoopbackServer.Request request = Assert.Single(server.Requests, r => r.Cgi == "bigMap/buy");
		Assert.Equal("2", request.Form["planet"]);
		// The requested level is the next level: 0 + 1.
		Assert.Equal("1", request.Form["level"]);
		Assert.Equal(900, Global.userData.money);
		Assert.Equal(1, MapManager.Instance.mapModel.IslandInfos[1].CurrentlLevel);
		// After the purchase the next price is island 2's second ship, 200.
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
		// 40 is below island 2's next price of 100.
		Global.userData.money = 40;
		BuildHarbour();
		ShipLevelUp shipLevelUp = OpenShipPanel();

		shipLevelUp.click();
		EngineHost.Step();

		Assert.DoesNotContain(server.Requests, r => r.Cgi == "bigMap/buy");
		// The quick payment is opened for the ship's full price of 100, not the missing 60.
		Assert.Equal(100, ShortCutManager.quickPayMoeny);
		Assert.False(ShipLevelUp.isBuying);
	}

	[Fact]
	public void AnIslandWithAllItsShipsBuysNothingAndKeepsTakingTaps()
	{
		LoadMapData();
		BuildHarbour();
		ShipLevelUp shipLevelUp = OpenShipPanel();
		// Set after the panel has been opened, so the click acts on island 1, which owns all its
		// ships.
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
		// A ret of -41 is a refused purchase with no data.
		server.Reply("bigMap/buy", "{\"_d\":{\"ret\":-41}}");
		GameObject[] ships = BuildHarbour();
		ShipLevelUp shipLevelUp = OpenShipPanel();

		shipLevelUp.click();
		Assert.True(EngineHost.RunUntil(() => !ShipLevelUp.isBuying, 300));

		Assert.Single(server.Requests, r => r.Cgi == "bigMap/buy");
		// Money stays at the 1000 set in the constructor; nothing is taken on a refusal.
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
		// The tree holds only the fields the collect flow touches. The UI is assigned to
		// MapManager.Instance.uiMap below, since the controller works through the manager and not
		// through this return value.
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
		// The reply's fish 112 is what the player should hold after collecting: 100 + 12.
		server.Reply("bigMap/collect", "{\"_d\":{\"ret\":0,\"fish\":112,\"collectFish\":0,\"recoverTime\":60,\"indicatorTime\":60}}");
		UI_Map uiMap = BuildMapUI();
		CollectFishController controller = MapManager.Instance.collectFishController;
		controller.fishCollect = 12;
		Global.userData.fishCount = 100;
		var records = new List<Hashtable>();
		// Daily task records arrive as Hashtables with an "id" key.
		EventCenter.AddListener("DailyTaskRecord", o => records.Add((Hashtable)o));

		uiMap.CollectFish();
		// Waits for the total to change and for the controller to finish collecting.
		Assert.True(EngineHost.RunUntil(() => Global.userData.fishCount == 112 && !controller.Collecting, 300));

		LoopbackServer.Request request = Assert.Single(server.Requests);
		Assert.Equal("bigMap/collect", request.Cgi);
		// The form sends the controller's count, 12.
		Assert.Equal("12", request.Form["fish"]);
		Assert.Equal(0, controller.fishCollect);
		Assert.Contains(records, r => (string)r["id"] == "collectFish");
		// The collect animation must end as well, which is what lets the player leave the map.
		Assert.True(EngineHost.RunUntil(() => !uiMap.UIAnimation(), 300));
	}

	[Fact]
	public void FailedCollectKeepsTheFishAndLetsThePlayerLeaveTheMap()
	{
		// A 500 status makes the collect request fail.
		server.Reply("bigMap/collect", "Internal error", 500);
		UI_Map uiMap = BuildMapUI();
		CollectFishController controller = MapManager.Instance.collectFishController;
		controller.fishCollect = 12;
		Global.userData.fishCount = 100;

		uiMap.CollectFish();
		// One recorded request plus the controller leaving its collecting state marks the end of
		// the failed try.
		Assert.True(EngineHost.RunUntil(() => server.Requests.Count == 1 && !controller.Collecting, 300));

		Assert.Equal(100, Global.userData.fishCount);
		Assert.Equal(12, controller.fishCollect);
		// The animation still ends after a failure, so leaving the map stays possible.
		Assert.True(EngineHost.RunUntil(() => !uiMap.UIAnimation(), 300));
	}

	[Fact]
	public void TooFewFishAreNotCollected()
	{
		UI_Map uiMap = BuildMapUI();
		// With nothing to collect, no request is sent and no animation starts.
		MapManager.Instance.collectFishController.fishCollect = 0;

		uiMap.CollectFish();
		EngineHost.Step();

		Assert.Empty(server.Requests);
		Assert.False(uiMap.UIAnimation());
	}
	#endregion

	#region Gold mine
	/// <summary>
	/// Mine data: grade 1 of 5, next grade costing 300, and totalMoney 1200 with star 9 for the
	/// player.
	/// </summary>
	const string MineList = "{\"_d\":{\"ret\":0,\"nowGrade\":1,\"maxGrade\":5,\"sumProduct\":8640,\"maxProduct\":500,\"nextProduct\":100,"
		+ "\"nextUpMoney\":300,\"getMoney\":20,\"open\":2,\"star\":9,\"totalMoney\":1200}}";

	[Fact]
	public void GoldMineDataComesFromTheServerAndARefreshCountsNoSpending()
	{
		// The path keeps its trailing slash. The server matches the path with only its leading "/"
		// removed, so "mineShell/list" would receive 404.
		server.Reply("mineShell/list/", MineList);
		// -1 stays only if no MoneyCost event is raised.
		long spent = -1;
		EventCenter.AddListener("MoneyCost", o => spent = (long)o);

		UIMapGold.InitData();
		Assert.True(EngineHost.RunUntil(() => MapGoldData.requestSuccess));

		Assert.Equal("mineShell/list/", Assert.Single(server.Requests).Cgi);
		Assert.Equal(1, UIMapGold.mapGoldData.levelNow);
		Assert.Equal(300, UIMapGold.mapGoldData.levelupCost);
		// totalMoney 1200 replaces the constructor's 1000.
		Assert.Equal(1200, Global.userData.money);
		Assert.Equal(9, Global.userData.__stars);
		// a new island lists the mine again: nothing was bought
		EventCenter.Invoke("NewIsland");
		Assert.True(EngineHost.RunUntil(() => server.Requests.FindAll(r => r.Cgi == "mineShell/list/").Count == 2 && MapGoldData.requestSuccess));
		Assert.Equal(-1, spent);
	}
	// The "Mapgold/UI_MapGold" panel: its popup first, the counters, the claim button with its particles.
	static UIMapGold MapGoldPanel()
	{
		GameObject root = Node("UI_MapGold", null);
		// The popup node is made first, before the UIMapGold component is added.
		FadePopup(Node("Panel", root, typeof(CanvasGroup)));
		UIMapGold ui = root.AddComponent<UIMapGold>();
		Fill(ui);
		// A Text three levels down under the unlock node.
		Node("Text", Node("b", Node("a", ui.unlock)), typeof(Text));
		Node("Glow", ui.claim);
		Node("Particle", ui.claim, typeof(ParticleSystem));
		Prefab("Mapgold/UI_MapGold", root);
		return ui;
	}

	// The mine listed, its panel loaded (as PearlController.GoToMapGold does).
	UIMapGold OpenMapGold()
	{
		// The list reply is set before InitData so the first request is answered; Initialize then
		// runs on the loaded data.
		server.Reply("mineShell/list/", MineList);
		CommonAssets();
		MainCamera();
		MapGoldPanel();
		UIMapGold.InitData();
		Assert.True(EngineHost.RunUntil(() => MapGoldData.requestSuccess));
		Assert.True(Run(UIMapGold.Initialize()));
		EngineHost.Step();
		return UIMapGold.uiMapGold;
	}

	[Fact]
	public void LevellingUpTheMineBuysTheNextGradeAndCountsTheSpending()
	{
		UIMapGold ui = OpenMapGold();
		// The buy reply is the list with grade 2, totalMoney 900 and star 10. "1200" occurs only
		// in totalMoney, so one Replace changes just that field.
		server.Reply("mineShell/buy/", MineList.Replace("\"nowGrade\":1", "\"nowGrade\":2").Replace("1200", "900").Replace("\"star\":9", "\"star\":10"));
		List<object> stars = Listen("StarChanged");
		// Spending is compared against the value before the purchase rather than against zero.
		long spentBefore = Global.userData.MoneyHaveCost;

		ui.LevelUp();
		Assert.True(EngineHost.RunUntil(() => UIMapGold.mapGoldData.levelNow == 2));

		Assert.Single(server.Requests, r => r.Cgi == "mineShell/buy/");
		Assert.Equal(900, Global.userData.money);
		Assert.Equal(10, Global.userData.__stars);
		Assert.Single(stars);
		// The spending grows by the 300 grade cost.
		Assert.Equal(spentBefore + 300, Global.userData.MoneyHaveCost);
		Assert.False(ui.onRequestLevelUp);
	}

	[Fact]
	public void TooLittleMoneyForTheMineOpensTheQuickPaymentAndAMaxedMineSaysSo()
	{
		UIMapGold ui = OpenMapGold();
		// 100 is below the grade cost of 300.
		Global.userData.money = 100;
		ui.LevelUp();
		// The game may open the quick payment a little later, so this polls for up to 60 before
		// asserting.
		EngineHost.RunUntil(() => ShortCutManager.quickPayMoeny == 300, 60);
		Assert.Equal(300, ShortCutManager.quickPayMoeny);

		// At the maximum grade the level-up gives a tip instead of a request.
		UIMapGold.mapGoldData.levelNow = UIMapGold.mapGoldData.levelMax;
		ui.LevelUp();
		EngineHost.Step();
		// The tip may still be queued or already shown, so both lists are checked.
		Assert.Contains(Language.GetText("UI.MapGold.levelMax"), QueuedTips().Concat(ShownTips()));
		Assert.DoesNotContain(server.Requests, r => r.Cgi == "mineShell/buy/");
	}

	[Fact]
	public void ClaimingTheMineSendsItsGoldAndEmptiesItDownToWhatIsLeft()
	{
		UIMapGold ui = OpenMapGold();
		// The reply sets the player's money to 1351 and leaves 0 in the mine.
		server.Reply("mineShell/money/", "{\"_d\":{\"ret\":0,\"totalMoney\":1351,\"retain\":0}}");
		// A fractional amount: 150.4 is sent as "151", rounded up.
		UIMapGold.mapGoldData.curMoney = 150.4f;
		List<object> claims = Listen("GoldClaim");
		List<object> records = Listen("DailyTaskRecord");

		ui.Claim();
		Assert.True(EngineHost.RunUntil(() => claims.Count == 1));

		Assert.Equal("151", Assert.Single(server.Requests, r => r.Cgi == "mineShell/money/").Form["money"]);
		Assert.Equal(1351, Global.userData.__money);
		// The claim event carries the panel's coin position, the same object.
		Assert.Same(ui.CoinPos, claims[0]);
		Assert.Contains(records, r => (string)((Hashtable)r)["id"] == "collectMine" && (int)((Hashtable)r)["record"] == 151);
		// With retain 0 the mine empties, and the claim ends.
		Assert.True(EngineHost.RunUntil(() => !ui.onClaim && UIMapGold.mapGoldData.curMoney == 0, 300));
	}
	#endregion

	#region Find a new island
	// The "NewIsland/FindNewIslandPanel" popup and the camera path its flight plays.
	static FindNewIslandPanel FindNewIslandPrefab()
	{
		// Both the popup's CanvasGroup and its fade are on the root, and a camera path animator
		// object is added for the flight.
		GameObject root = Node("FindNewIslandPanel", null, typeof(CanvasGroup));
		FadePopup(root);
		FindNewIslandPanel panel = root.AddComponent<FindNewIslandPanel>();
		Fill(panel);
		Prefab("NewIsland/FindNewIslandPanel", root);
		LoadBundle("assets/newisland");
		new GameObject("FindNewIslandCameraPath").AddComponent<CameraPathAnimator>();
		return panel;
	}

	[Fact]
	public void ACompletedIslandShowsTheFindPanelAfterTheFlightAndARefusalRebuildsTheIsland()
	{
		const string Building = "{\"lv\":5,\"hp\":1}";
		// Island 1 with all five buildings at level 5 and hp 1, and a 5×5 price table, is a
		// completed island.
		Global.islandData.Parse(LitJson.JsonMapper.ToObject("{\"uid\":1001,\"planetConfig\":{\"price\":[[1,2,3,4,5],[1,2,3,4,5],[1,2,3,4,5],[1,2,3,4,5],[1,2,3,4,5]]},"
			+ "\"planet\":{\"cur_planet\":1,\"building\":[" + string.Join(",", Enumerable.Repeat(Building, 5)) + "]}}"));
		AssetBundleManager.islandAssets[1] = new IslandAsset { islandId = 1, islandAssetBundle = "island_1", uiIslandAssetBundle = "uiisland_1", sceneIndex = 1 };
		// Island 2's bundles are loaded through Bundle, so moving on to it would find them; island
		// 1 only names its bundles.
		AssetBundleManager.islandAssets[2] = new IslandAsset { islandId = 2, islandAssetBundle = Bundle("island_2"), uiIslandAssetBundle = Bundle("uiisland_2"), wheelAssetBundle = Bundle("wheel_2"), sceneIndex = 1 };
		AssetBundleManager.scenesAssets[1] = new ScenesAssets { sceneId = 1, mainSceneAssetBundle = Bundle("main_scene_1") };
		// the refusal carries the island as the server has it: its first building back to level 4
		server.Reply("userplanet/next/", "{\"_d\":{\"ret\":-2,\"data\":{\"planet\":{\"cur_planet\":1,\"building\":[{\"lv\":4,\"hp\":1}," + string.Join(",", Enumerable.Repeat(Building, 4)) + "]}}}}");
		Texts("FindNewIsland.title", "A new island!");
		FindNewIslandPrefab();
		List<object> toggles = Listen("UIMainToggle");
		// the island scene as IslandTests builds it; the camera comes to the completed island
		IslandTests.Scene();
		IslandTests.ToIsland();

		FindNewIslandPanel panel = null;
		// The panel counts as shown once its Popup is visible, after the camera flight.
		Assert.True(EngineHost.RunUntil(() => (panel = Shown<FindNewIslandPanel>()) != null && panel.GetComponent<Popup>().visible, 600));
		// Only userplanet/next/ has been sent at this point.
		Assert.Equal("userplanet/next/", Assert.Single(server.Requests).Cgi);
		Assert.True(FindNewIslandPanel.isCameraAtEndPos);
		Assert.Equal("A new island!", panel.title1.text);
		Assert.True(Global.isFindingNewIsland);

		EngineHost.Step(); // the shown panel's Start hooks its button up
		panel.confirmButton.onClick.Invoke();
		// The first building drops to the level 4 from the refusal, and the lock is released.
		Assert.True(EngineHost.RunUntil(() => Global.islandData.buildings[0] == 4 && !Global.locked, 300));
		// Confirming the refusal sends no further request.
		Assert.Single(server.Requests);
		Assert.Contains(true, toggles);
		Assert.True(Global.buildButtonVisible);
		Assert.False(Global.isFindingNewIsland); // the map and its guide are not held back by a find that never happened
		// The island's first building object is rebuilt for the level from the refusal.
		Assert.True(EngineHost.RunUntil(() => Global.selfIsland.GetBuilding(0).name == "1_4_0", 300));
	}
	[Fact]
	public void TheNewIslandsGiftBoxShowsTheCannonThenTheIslandUpgradeEachWithItsText()
	{
		// Each prefab is built by a lambda that adds and fills its component.
		Prefab("NewIslandGift/GiftBox", root => Fill(root.AddComponent<GiftBox>()));
		Prefab("SmallFunction/UI_FindNewIsland", root => Fill(root.AddComponent<UIFindNewIsland>()));
		// Cleared so that Init builds a new GiftBox rather than reusing one from an earlier test.
		GiftBox.Instance = null;

		Assert.True(Run(GiftBox.Init())); // what the find does once the new island is built
		GiftBox box = GiftBox.Instance;
		// The private "texts" field is read by reflection to reach the text panel the box drives.
		UIFindNewIsland texts = (UIFindNewIsland)typeof(GiftBox).GetField("texts", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
		bool opened = false;
		// Then runs the callback once OpenGiftBox's coroutine has finished.
		CoroutineProxy.Start(Then(box.OpenGiftBox(), () => opened = true));

		// The first stage shows the cannon and its text.
		Assert.True(EngineHost.RunUntil(() => box.cannon.activeSelf && texts.CannonInfo.activeSelf, 300));
		// The second stage swaps the cannon for the island upgrade effect and its text.
		Assert.True(EngineHost.RunUntil(() => box.islandUpgradeEffect.activeSelf && texts.IslandInfo.activeSelf && !box.cannon.activeSelf, 300));
		Assert.True(EngineHost.RunUntil(() => opened, 300));
		// After the box has opened, the effect and its text are hidden and the effect mask is left
		// on.
		Assert.False(box.islandUpgradeEffect.activeSelf);
		Assert.True(box.effectMask.activeSelf);
		Assert.False(texts.IslandInfo.activeSelf);
	}
	#endregion

	#region Top-bar counters
	[Fact]
	public void TheMoneyCounterCountsUpToTheNewMoney()
	{
		GameObject bar = Node("TopBar", null);
		MainUIMoney counter = Node("Money", bar, typeof(Text), typeof(Animator)).AddComponent<MainUIMoney>();
		bar.SetActive(true);
		// The counter starts from the constructor's 1000, formatted with a thousands separator.
		Assert.Equal("1,000", counter.GetComponent<Text>().text);

		Global.userData.money = 3500;
		EngineHost.Step();
		// One step after the change the text is not yet at the new total; it counts up over
		// further steps.
		Assert.NotEqual("3,500", counter.GetComponent<Text>().text);
		Assert.True(EngineHost.RunUntil(() => counter.GetComponent<Text>().text == "3,500", 200));
	}

	[Fact]
	public void AFlyingStarBringsTheStarCounterUpToTheStarsEarned()
	{
		// A game canvas with its modal and world parts, and a UI camera, which the flying star
		// needs.
		GameObject go = Node("Canvas", null, typeof(Canvas), typeof(CanvasGroup));
		GameCanvas canvas = go.AddComponent<GameCanvas>();
		canvas.modal = Node("Modal", go);
		canvas.world = Node("World", go, typeof(Canvas)).GetComponent<Canvas>();
		go.SetActive(true);
		Global.uiCamera = new GameObject("UI Camera", typeof(Camera)).GetComponent<Camera>();
		MainCamera();
		Prefab("Island/StarFly", Node("StarFly", null, typeof(StarFly)));
		GameObject bar = Node("TopBar", null);
		Text count = Node("Stars", bar, typeof(Text)).GetComponent<Text>();
		count.gameObject.AddComponent<MainUIStar>();
		StarGain gain = Node("StarGain", bar, typeof(Animator)).AddComponent<StarGain>();
		gain.effect = Node("Effect", Node("EffectRoot", bar), typeof(ParticleSystem)).GetComponent<ParticleSystem>();
		Set(gain, "aniController", gain.GetComponent<Animator>());
		bar.SetActive(true);
		EngineHost.Step();
		// stars is the count on show and __stars is the count it should reach.
		Global.userData.stars = 4;
		Global.userData.__stars = 5; // the server's new count, shown once the star lands

		EventCenter.Invoke("StarFly", Vector3.zero);
		// While one star is in flight the counter still shows 4.
		Assert.True(EngineHost.RunUntil(() => StarFly.activeCount == 1, 100));
		Assert.Equal("4", count.text);
		// Once the star has landed and none are left flying, the counter shows the new count of 5.
		Assert.True(EngineHost.RunUntil(() => count.text == "5" && StarFly.activeCount == 0, 100));
	}
	#endregion
}
