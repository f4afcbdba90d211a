/*
 * Drives the newbie guide and the pet guide against a loopback server that records each request
 * and answers with scripted replies. The constructor builds a fresh game host for each test, and
 * Dispose wipes the statics afterwards, so each test begins from a clean engine. A typical test
 * saves the player's local guide state with StartAt, builds the prefabs that step loads, runs
 * NewbieGuide.Initialize, and then raises the game's events. It then steps engine frames until the
 * expected number of "guideNew/process/" reports arrive, and checks their form fields and the
 * resulting user data. Order matters: StartAt comes before Initialize, and every prefab is
 * registered before the code under test loads it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using LitJson;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static GameTestHost;

// The newbie guide as the game runs it: the local guide server, the step reports, the forced steps, the free energy at the end, skipping; the pet guide.
[Collection("Engine")]
public class GuideTests : IDisposable
{
	/// <summary>
	/// A successful reply to a guide report. Its star 7 is the value the final-report test expects
	/// in Global.userData.stars, and its planet holds two buildings at level 1.
	/// </summary>
	const string Done = "{\"_d\":{\"ret\":0,\"data\":{\"star\":7,\"planet\":{\"cur_planet\":1,\"building\":[{\"lv\":1},{\"lv\":1},{\"lv\":0},{\"lv\":0},{\"lv\":0}]}}}}";

	/// <summary>
	/// xUnit creates a new instance of this class for each test, so every test gets its own server
	/// and its own constructor run.
	/// </summary>
	readonly LoopbackServer server = new LoopbackServer();

	public GuideTests()
	{
		GameController controller = GameTestHost.Start(server);
		// One frame lets GameController's Start run, which loads the Adjust prefab that
		// GameTestHost.Start registered.
		EngineHost.Step();
		// With OnGameStart unhooked, a test's "GameStart" event reaches only the guide and does
		// not build the whole island scene.
		WithoutGameStart(controller);
		// uid 1001 is the suffix of the PlayerPrefs key "NewbieGuide.data_1001" that StartAt
		// writes.
		Global.userData.uid = 1001;
		Global.userData.maxIslandId = 3;
		// Two reward sets, "vis" and "fb". The guest test expects "vis": tili 20, and money 1200 +
		// 300 = 1500.
		Global.userData.guideReward = JsonMapper.ToObject("{\"vis\":{\"money\":300,\"tili\":20},\"fb\":{\"money\":900,\"tili\":50}}");
	}

	public void Dispose()
	{
		// The skill selector's static state is cleaned before Clear resets the engine it lives in.
		UISkillSelector.CleanUsing();
		GameTestHost.Clear();
		// The server is disposed last, after nothing in the game can still send to it.
		server.Dispose();
	}

	#region Host
	// The login reply's "guideInfo": one scripted reply per step (index guide - 1).
	static JsonData GuideInfo()
	{
		// Eleven entries: step n reads entry n - 1. Any step without a script gets an empty
		// object.
		var steps = new string[11];
		for (int i = 0; i < steps.Length; i++) steps[i] = "{}";
		// Step 6, the be-attacked step. The attacker named here is the "Shark" that test asserts.
		steps[5] = "{\"d\":{\"name\":\"Shark\"}}";
		// Step 7's pet list holds pet 6. In the revenge test the shark option comes from this
		// list, and no "petNew/list/" request is made.
		steps[6] = "{\"petNew_list\":{\"ret\":0,\"heart\":3,\"fish\":0,\"pMaxLv\":10,\"tnum\":1,\"pet\":[{\"id\":6,\"isType\":1,\"type\":\"fire\",\"lv\":1,\"mp\":10,\"maxMP\":10,\"sp\":3,\"st\":1}]}}";
		// Step 10's money, 5000, is the scripted end money the skip test's 4750 is derived from.
		steps[9] = "{\"d\":{\"money\":5000}}";
		// Step 11's tili 0 is the energy the skip test expects after jumping to the free energy.
		steps[10] = "{\"d\":{\"tili\":0}}";
		return JsonMapper.ToObject("[" + string.Join(",", steps) + "]");
	}

	// A player who comes back at a step of the guide: the local guide state the game saved.
	static void StartAt(int step, int tili = 3)
	{
		// Saved local state: money 1200, star 2, shield 1, and the first two buildings at level 1.
		// The default tili 3 can be overridden, as the skip test does with 6.
		PlayerPrefs.SetString("NewbieGuide.data_1001", "{\"money\":1200,\"tili\":" + tili + ",\"star\":2,\"shield\":1,\"guide\":" + step
			+ ",\"building\":[{\"lv\":1,\"st\":0,\"hp\":1},{\"lv\":1,\"st\":0,\"hp\":1},{\"lv\":0,\"st\":0,\"hp\":1},{\"lv\":0,\"st\":0,\"hp\":1},{\"lv\":0,\"st\":0,\"hp\":1}]}");
		// Global.userData.guide is kept in step with the saved state. Some tests later reset it to
		// 1 to show that the saved state alone decides where the guide resumes.
		Global.userData.guide = step;
		// The null second argument leaves the buildings to the saved state, unlike the "1_2, 3_1"
		// case below.
		GuideServer.Initialize(GuideInfo(), null);
	}

	/// <summary>
	/// Builds the node inactive before adding T, so T's Awake does not run until the caller has
	/// filled its fields and activated it.
	/// </summary>
	static T Inactive<T>(string name, GameObject parent, params Type[] components) where T : Component
	{
		GameObject go = Node(name, parent, components);
		go.SetActive(false);
		return go.AddComponent<T>();
	}

	// The game canvas (its layer under the UI) and the UI camera the guide canvas is put on.
	static void Canvases()
	{
		GameObject go = Node("Canvas", null, typeof(Canvas), typeof(CanvasGroup));
		GameCanvas canvas = go.AddComponent<GameCanvas>();
		canvas.modal = Node("Modal", go);
		canvas.underUI = Inactive<CanvasLayer>("UnderUI", go);
		// Activated only after modal and underUI are assigned, so GameCanvas wakes with both
		// already set.
		go.SetActive(true);
		// The UI camera the guide canvas is put on.
		Global.uiCamera = new GameObject("UI Camera", typeof(Camera)).GetComponent<Camera>();
	}

	// A dim mask: four panels round the hole over the target.
	static GuideMask Mask(string name, GameObject parent)
	{
		GuideMask mask = Inactive<GuideMask>(name, parent, typeof(CanvasGroup));
		RectTransform Rect(string n, GameObject p) { return Node(n, p).GetComponent<RectTransform>(); }
		mask.top = Rect("Top", mask.gameObject);
		mask.bottom = Rect("Bottom", mask.gameObject);
		mask.right = Rect("Right", mask.gameObject);
		mask.left = Rect("Left", mask.gameObject);
		mask.clickArea = Rect("ClickArea", mask.gameObject);
		// The highlight is an Image child of the click area, which covers the hole over the
		// target.
		mask.clickAreaChild = Node("Highlight", mask.clickArea.gameObject, typeof(UnityEngine.UI.Image)).GetComponent<RectTransform>();
		return mask;
	}

	// The "Guide/NewbieGuide" prefab: guide canvas, finger, swipe hint, texts, masks.
	static void GuidePrefab()
	{
		// No parent, so the root stays inactive while its fields are wired. Prefab then registers
		// it and activates it.
		GameObject root = Node("NewbieGuide", null, typeof(Canvas));
		NewbieGuide guide = root.AddComponent<NewbieGuide>();
		guide.canvas = root.GetComponent<Canvas>();
		guide.click = Node("Click", root).AddComponent<GuideClick>();
		guide.click.content = Node("Finger", guide.click.gameObject).transform;
		guide.swipe = Node("Swipe", root).AddComponent<GuideSwipe>();
		guide.swipe.content = Node("Hand", guide.swipe.gameObject).transform;
		guide.texts = Node("Texts", root, typeof(CanvasGroup)).AddComponent<GuideText>();
		guide.texts.canvasGroup = guide.texts.GetComponent<CanvasGroup>();
		guide.texts.steal = Node("steal", guide.texts.gameObject);
		guide.texts.attack1 = Node("attack1", guide.texts.gameObject);
		guide.texts.attack2 = Node("attack2", guide.texts.gameObject);
		guide.texts.revenge = Node("revenge", guide.texts.gameObject);
		// These fields are assigned by name through reflection with Set.
		foreach (string text in new[] { "welcome", "introduce", "buyBuilding", "toPlay" }) Set(guide.texts, text, Node(text, guide.texts.gameObject));
		guide.texts.useSkill = Node("useSkill", guide.texts.gameObject);
		guide.texts.nextButton = Node("Next", guide.texts.gameObject);
		guide.texts.role = Node("Role", guide.texts.gameObject);
		guide.mask = Mask("Mask", root);
		guide.topMask = Mask("TopMask", root);
		guide.maskNormalTop = Node("Top", root).GetComponent<RectTransform>();
		GameObject wheelMask = Node("WheelMask", root, typeof(CanvasGroup));
		guide.wheelMask = wheelMask.AddComponent<WheelMask>();
		guide.wheelMask.canvasGroup = wheelMask.GetComponent<CanvasGroup>();
		Prefab("Guide/NewbieGuide", root);
	}

	/// <summary>
	/// Every recorded guide report, in the order received. Tests use its Count as the condition for
	/// RunUntil.
	/// </summary>
	List<LoopbackServer.Request> Reports()
	{
		return server.Requests.FindAll(r => r.Cgi == "guideNew/process/");
	}
	#endregion

	#region Local guide server
	[Fact]
	public void ANewGuideStartsFromTheLocalGuideState()
	{
		Global.userData.guide = 1;
		Global.islandData.shield = 2;

		// The test expects "1_2, 3_1" to produce buildings {2,0,1,0,0}, and the shield to drop
		// from 2 to 0.
		GuideServer.Initialize(GuideInfo(), "1_2, 3_1");

		Assert.Equal(1, Global.userData.guide);
		Assert.Equal(50000, Global.userData.money);
		Assert.Equal(8, Global.wheelData.energy);
		Assert.Equal(0, Global.islandData.shield);
		Assert.Equal(1, Global.islandData.islandId);
		Assert.Equal(new[] { 2, 0, 1, 0, 0 }, Global.islandData.buildings);
	}

	[Fact]
	public void AFinishedStepIsReportedAndTheGuideGoesOnFromItAfterARestart()
	{
		server.Reply("guideNew/process/", Done);
		StartAt(4);

		// A subStep of 0 reports step 4 as finished ("finish" 1) and moves the guide to 5.
		GuideServer.StepChanged(0);
		Assert.True(EngineHost.RunUntil(() => Reports().Count == 1));

		LoopbackServer.Request report = Reports()[0];
		Assert.Equal("4", report.Form["step"]);
		Assert.Equal("0", report.Form["subStep"]);
		Assert.Equal("1", report.Form["finish"]);
		Assert.Equal(5, Global.userData.guide);
		// Resetting the user's step and re-initializing shows that the saved local state kept step
		// 5.
		Global.userData.guide = 1;
		GuideServer.Initialize(GuideInfo(), null);
		Assert.Equal(5, Global.userData.guide);
	}

	[Fact]
	public void LoginStepsAreReportedOnlyInTheFirstStep()
	{
		server.Reply("guideNew/process/", Done);
		StartAt(1);
		// At step 1 a login sub-step is reported as unfinished ("finish" 0) with its subStep.
		GuideServer.ReportForLogin(2);
		Assert.True(EngineHost.RunUntil(() => Reports().Count == 1));
		Assert.Equal("1", Reports()[0].Form["step"]);
		Assert.Equal("2", Reports()[0].Form["subStep"]);
		Assert.Equal("0", Reports()[0].Form["finish"]);

		StartAt(3);
		GuideServer.ReportForLogin(3);
		// Thirty frames give a report from step 3 time to be sent. The single report left proves
		// none was.
		for (int i = 0; i < 30; i++) EngineHost.Step();
		Assert.Single(Reports());
	}
	#endregion

	#region Step 1: build
	[Fact]
	public void TheBuildStepRevealsTheIslandAndLeadsToTheFirstBuildingThenToTheWheel()
	{
		server.Reply("guideNew/process/", Done);
		// The island 1 asset entry that the build step's island reveal needs.
		AssetBundleManager.islandAssets[1] = new IslandAsset { islandId = 1, islandAssetBundle = "island_1", uiIslandAssetBundle = "uiisland_1" };
		// The third building's price row starts at 100. It is the building the guide leads to
		// ("3/1" in the panel).
		Global.islandData.Parse(JsonMapper.ToObject("{\"uid\":1001,\"planetConfig\":{\"price\":[[1,2,3,4,5],[1,2,3,4,5],[100,200,300,400,500],[1,2,3,4,5],[1,2,3,4,5]]},"
			+ "\"planet\":{\"cur_planet\":1,\"building\":[{\"lv\":0},{\"lv\":0},{\"lv\":0},{\"lv\":0},{\"lv\":0}]}}"));
		StartAt(1);
		Canvases();
		GuidePrefab();
		// Run pumps frames until the Initialize coroutine has ended.
		Assert.True(Run(NewbieGuide.Initialize()));
		EngineHost.Step();
		// the island scene and its build panel (as IslandTests builds them), loaded after the guide as at login
		IslandTests.Scene();
		UIIslandUpgrade panel = IslandTests.BuildPanel();
		Global.canvas.gameObject.AddComponent<Canvas>();
		NewbieGuide.SetMaskTarget("Money", (RectTransform)Node("Gold", Global.canvas).transform, Vector2.one); // UIMain's money counter
		UIIslandUpgrade.CalculateBuildNum(null); // GameController's part of GameStart
		EventCenter.Invoke("GameStart");
		GuideClick finger = Shown<GuideClick>();
		Transform images = panel.transform.FindChild("Container/Content/Images");

		// welcome, the island shown, then the finger on the build button
		Assert.True(EngineHost.RunUntil(() => finger.target != null && finger.target.transform == panel.transform.FindChild("Container/Button"), 900));
		Assert.Equal(CameraStatus.Island, Global.camera.status);
		panel.OnBuildButton();
		Assert.True(EngineHost.RunUntil(() => Reports().Count == 1));
		// Pressing the build button is reported as subStep 4.
		Assert.Equal("4", Reports()[0].Form["subStep"]);

		// the finger on the guide's building; buying it is answered by the guide server
		Assert.True(EngineHost.RunUntil(() => finger.target != null && finger.target.transform == images.FindChild("3/1"), 900));
		images.FindChild("3/1").GetComponent<ClickDelegate>().click();
		// The purchase is answered by the guide server, not "userplanet/buy/". The guide moves to
		// 2 and the third building becomes level 1.
		Assert.True(EngineHost.RunUntil(() => Reports().Count == 2 && Global.userData.guide == 2, 300));
		Assert.DoesNotContain(server.Requests, r => r.Cgi == "userplanet/buy/");
		Assert.Equal(1, Global.islandData.buildings[2]);
		Assert.Equal("1", Reports()[1].Form["finish"]);

		// the panel closed: the player is sent back to the wheel
		panel.OnClose();
		// Closing the panel shows the "toPlay" text sending the player to the wheel.
		Assert.True(EngineHost.RunUntil(() => Shown<GuideText>().toPlay.activeSelf, 300));
		WheelButtonTarget();
		// Moving the camera to Play reports step 2, subStep 1, and enables the wheel button under
		// the finger.
		CoroutineProxy.Start(Global.camera.Play(CameraStatus.Play));
		Assert.True(EngineHost.RunUntil(() => Reports().Count == 3, 900));
		Assert.Equal("2", Reports()[2].Form["step"]);
		Assert.Equal("1", Reports()[2].Form["subStep"]);
		Assert.True(EngineHost.RunUntil(() => finger.target.transform.name == "WheelButton" && NewbieGuide.wheelButtonEnabled, 600));
	}

	// WheelButton's part: its Start gives the guide the wheel's button.
	static void WheelButtonTarget() { NewbieGuide.SetClickTarget("Wheel", new GameObject("WheelButton", typeof(RectTransform)).transform); }

	[Fact]
	public void ABuildingBoughtDuringTheGuideStaysPaidForAfterARestart()
	{
		Global.islandData.Parse(JsonMapper.ToObject("{\"uid\":1001,\"planetConfig\":{\"price\":[[1,2,3,4,5],[1,2,3,4,5],[100,200,300,400,500],[1,2,3,4,5],[1,2,3,4,5]]}}"));
		StartAt(3);
		UIIslandUpgrade panel = IslandTests.BuildPanel();

		// Buying the third building at level 1 costs 100 from its price row, so the saved 1200
		// falls to 1100.
		panel.transform.FindChild("Container/Content/Images/3/1").GetComponent<ClickDelegate>().click();
		Assert.Equal(1100, Global.userData.money);
		for (int i = 0; i < 5; i++) EngineHost.Step(); // the guide server's answer, a frame later as a server's

		// After a restart from the saved state, the money and the bought building are both kept.
		GuideServer.Initialize(GuideInfo(), null);
		Assert.Equal(1100, Global.userData.money);
		Assert.Equal(1, Global.islandData.buildings[2]);
	}
	#endregion

	#region Step 2: the first spin
	[Fact]
	public void TheFirstSpinIsAnsweredByTheGuideServerWithTheScriptedPrize()
	{
		server.Reply("guideNew/process/", Done);
		// the real wheel, as PetWheelTests builds it (its items: slot 8 is $1000)
		Wheel wheel = PetWheelTests.BuildWheel();
		StartAt(2);
		// Writes rewardId 8 into step 2's entry, which is the second element of the array.
		GuideServer.Initialize(JsonMapper.ToObject(GuideInfo().ToJson().Replace("[{},{}", "[{},{\"d\":{\"rewardId\":8}}")), null);
		EngineHost.Step();

		wheel.PlayWheel();
		Assert.True(EngineHost.RunUntil(() => Reports().Count == 1, 600));

		// The spin is answered locally, so no "zhuanpan/play/" request is made.
		Assert.DoesNotContain(server.Requests, r => r.Cgi == "zhuanpan/play/");
		Assert.Equal("2", Reports()[0].Form["step"]);
		Assert.Equal("1", Reports()[0].Form["finish"]);
		Assert.Equal(3, Global.userData.guide);
		// 1200 saved money plus the $1000 of slot 8 gives 2200 once the prize is paid.
		Assert.True(EngineHost.RunUntil(() => Global.userData.money == 2200, 600));
	}
	#endregion

	#region Forced steps: steal, attack
	[Fact]
	public void TheStealStepShowsItsTextAtTheWheelPauseAndReportsTheSteal()
	{
		server.Reply("guideNew/process/", Done);
		StartAt(9);
		Canvases();
		GuidePrefab();
		Assert.True(Run(NewbieGuide.Initialize()));
		EngineHost.Step();
		EventCenter.Invoke("GameStart");
		EventCenter.Invoke("StealStatus", (int)StealStatus.Ready);
		EngineHost.Step();

		// The steal text appears only while the wheel animation is paused.
		NewbieGuide.wheelAnimationPaused = true;
		Assert.True(EngineHost.RunUntil(() => Shown<GuideText>().steal.activeSelf));
		NewbieGuide.wheelAnimationPaused = false;
		EngineHost.Step();
		// The Stealing status is reported as subStep 2.
		EventCenter.Invoke("StealStatus", (int)StealStatus.Stealing);
		Assert.True(EngineHost.RunUntil(() => Reports().Count == 1));
		Assert.Equal("2", Reports()[0].Form["subStep"]);

		// The confirm button is registered before Stole, so the finger has a target to show on.
		NewbieGuide.SetClickTarget("ConfirmButton", new GameObject("Confirm", typeof(RectTransform)).transform);
		EventCenter.Invoke("StealStatus", (int)StealStatus.Stole);
		Assert.True(EngineHost.RunUntil(() => Shown<GuideClick>().content.gameObject.activeSelf));
		// Backing finishes step 9 and moves the guide to 10.
		EventCenter.Invoke("StealStatus", (int)StealStatus.Backing);
		Assert.True(EngineHost.RunUntil(() => Reports().Count == 2));

		Assert.Equal("9", Reports()[1].Form["step"]);
		Assert.Equal("1", Reports()[1].Form["finish"]);
		Assert.Equal(10, Global.userData.guide);
	}


	[Fact]
	public void TheAttackStepWalksThePlayerThroughTheShotAndReportsIt()
	{
		server.Reply("guideNew/process/", Done);
		StartAt(3);
		Canvases();
		GuidePrefab();
		var wheel = new List<object>();
		// Records the argument of each wheel change the guide asks for. One change, with true, is
		// expected.
		EventCenter.AddListener("ChangeWheelForNewBieGuide", o => wheel.Add(o));
		Assert.True(Run(NewbieGuide.Initialize()));
		EngineHost.Step();
		EventCenter.Invoke("GameStart");
		EventCenter.Invoke("AttackStatus", (int)AttackStatus.Ready);

		Assert.True(EngineHost.RunUntil(() => Shown<GuideText>().attack2.activeSelf, 600));
		Assert.Equal(true, Assert.Single(wheel));
		NewbieGuide.SetClickTarget("AttackSelect", new GameObject("Select", typeof(RectTransform)).transform);
		// The attack select being shown puts the finger on its registered target.
		NewbieGuide.InvokeEvent(GuideEvent.AttackSelectShow);
		Assert.True(EngineHost.RunUntil(() => Shown<GuideClick>().content.gameObject.activeSelf));
		// Flying is reported as subStep 2. Shooted, then Backing, finishes step 3.
		EventCenter.Invoke("AttackStatus", (int)AttackStatus.Flying);
		Assert.True(EngineHost.RunUntil(() => Reports().Count == 1));
		Assert.Equal("2", Reports()[0].Form["subStep"]);

		NewbieGuide.SetClickTarget("ConfirmButton", new GameObject("Confirm", typeof(RectTransform)).transform);
		EventCenter.Invoke("AttackStatus", (int)AttackStatus.Shooted);
		EngineHost.Step();
		EventCenter.Invoke("AttackStatus", (int)AttackStatus.Backing);
		Assert.True(EngineHost.RunUntil(() => Reports().Count == 2));

		Assert.Equal("3", Reports()[1].Form["step"]);
		Assert.Equal("1", Reports()[1].Form["finish"]);
		Assert.Equal(4, Global.userData.guide);
	}
	#endregion

	#region Forced step: revenge
	[Fact]
	public void TheRevengeStepLeadsToTheRevengeTabAndTheSharksSkill()
	{
		server.Reply("guideNew/process/", Done);
		StartAt(8);
		Canvases();
		GuidePrefab();
		// UISkillSelector.Show loads these prefabs later in the test.
		SkillSelectorPrefabs();
		Assert.True(Run(NewbieGuide.Initialize()));
		EngineHost.Step();
		EventCenter.Invoke("GameStart");
		EventCenter.Invoke("AttackStatus", (int)AttackStatus.Ready);
		GuideClick finger = Shown<GuideClick>();
		Transform tab = new GameObject("RevengeTab", typeof(RectTransform)).transform;
		NewbieGuide.SetClickTarget("RevengeTab", tab);
		// The same tab is both the click target and the mask target.
		NewbieGuide.SetMaskTarget("AttackFriendsTab", (RectTransform)tab, Vector2.one);
		Assert.True(EngineHost.RunUntil(() => Shown<GuideText>().revenge.activeSelf));
		Assert.True(EngineHost.RunUntil(() => finger.target != null && finger.target.transform == tab, 600));

		// the tab opened, then the revenge button pressed
		NewbieGuide.InvokeEvent(GuideEvent.AttackTabChanged, 2);
		Assert.True(EngineHost.RunUntil(() => Reports().Count == 1));
		Transform button = new GameObject("RevengeButton", typeof(RectTransform)).transform;
		NewbieGuide.SetClickTarget("RevengeButton", button);
		NewbieGuide.SetMaskTarget("RevengeButton", (RectTransform)button, Vector2.one);
		Assert.True(EngineHost.RunUntil(() => finger.target != null && finger.target.transform == button));
		NewbieGuide.InvokeEvent(GuideEvent.AttackTabChanging, true);
		Assert.True(EngineHost.RunUntil(() => Reports().Count == 2));

		// the skill row (its pets from the guide server): the finger on the shark's option
		Pet.LoadDatas();
		Assert.True(EngineHost.RunUntil(() => !Pet.isLoading && Pet.datas.ContainsKey(6)));
		CoroutineProxy.Start(UISkillSelector.Show(new[] { 6 }));
		// GetChild(0) is the option's "icon" node, the first child built in SkillSelectorPrefabs.
		Assert.True(EngineHost.RunUntil(() => UISkillSelector.GetOptionByID(6) != null && finger.target != null && finger.target.transform == UISkillSelector.GetOptionByID(6).GetChild(0), 600));
		UISkillSelector.GetOptionByID(6).GetComponent<Button>().onClick.Invoke();
		Assert.True(EngineHost.RunUntil(() => Reports().Count == 3));
		Assert.True(UISkillSelector.isUsingShark);

		// The three reports of step 8, in order, as subSteps 2, 3 and 4.
		Assert.Equal(new[] { "2", "3", "4" }, Reports().ConvertAll(r => r.Form["subStep"]));
		Assert.All(Reports(), r => Assert.Equal("8", r.Form["step"]));
		Assert.DoesNotContain(server.Requests, r => r.Cgi == "petNew/list/");
	}
	#endregion

	#region Pet guide: the octopus, then the pet book
	// The "Guide/PetGuide" prefab: finger, swipe hint, texts, masks.
	static void PetGuidePrefab()
	{
		GameObject root = Node("PetGuide", null);
		PetGuide guide = root.AddComponent<PetGuide>();
		guide.click = Node("Click", root).AddComponent<GuideClick>();
		guide.click.content = Node("Finger", guide.click.gameObject).transform;
		guide.swipe = Node("Swipe", root).AddComponent<GuideSwipe>();
		guide.swipe.content = Node("Hand", guide.swipe.gameObject).transform;
		// Built inactive so PetGuideTexts wakes only after its canvas group and texts are set.
		guide.texts = Inactive<PetGuideTexts>("Texts", root, typeof(CanvasGroup));
		guide.texts.canvasGroup = guide.texts.GetComponent<CanvasGroup>();
		foreach (string text in new[] { "getNewPet", "skillInfo", "toUIPet", "introMana", "feed", "levelUp" }) Set(guide.texts, text, Node(text, guide.texts.gameObject));
		// The role node sits under the root, not under the texts.
		guide.texts.role = Node("Role", root);
		guide.mask = Mask("Mask", root);
		guide.topMask = Mask("TopMask", root);
		guide.maskNormalTop = Node("Top", root).GetComponent<RectTransform>();
		Prefab("Guide/PetGuide", root);
	}

	[Fact]
	public void ThePetGuideLeadsToTheOctopusSkillThenIntoThePetBooksFirstSocket()
	{
		// Pet 1 is on. Pet 4, a "steal" type with full mp, is not on; it is the octopus the guide
		// points to.
		server.Reply("petNew/list/", "{\"_d\":{\"ret\":0,\"heart\":3,\"fish\":500,\"pMaxLv\":10,\"tnum\":2,\"pet\":["
			+ "{\"id\":1,\"isType\":0,\"isOn\":1,\"lv\":1,\"mp\":1,\"maxMP\":10,\"st\":1},"
			+ "{\"id\":4,\"isType\":1,\"type\":\"steal\",\"isOn\":0,\"lv\":1,\"mp\":10,\"maxMP\":10,\"sp\":3,\"st\":0}]}}");
		// Guide 0: the newbie guide is over, so only the pet guide runs.
		Global.userData.guide = 0;
		Global.gameStatus = GameStatus.Playing;
		Global.mainUIVisible = true;
		MainCamera().status = CameraStatus.Play;
		CommonAssets();
		PetWheelTests.PetCameras();
		SkillSelectorPrefabs();
		PetWheelTests.PetBookPrefabs();
		PetWheelTests.PetModelPrefab<GoldFish>(1);
		PetWheelTests.PetModelPrefab<Octopus>(4);
		PetWheelTests.PetModelPrefab<Starfish>(5);
		PetEntrancePrefab();
		PetGuidePrefab();
		Pet.LoadDatas();
		// Waits until the pet data has loaded and the pet entrance is shown.
		Assert.True(EngineHost.RunUntil(() => !Pet.isLoading && Pet.datas.ContainsKey(4) && UIPetEntrance.visible));
		PetGuide.SetGuideStep(4, 1); // the octopus just won on the wheel

		// what StealController does on the steal: the guide, while the skill row opens
		Global.camera.status = CameraStatus.Steal;
		// Chains GuideCheckPet after GuideSteal, while the skill row opens alongside them.
		CoroutineProxy.Start(Then(PetGuide.GuideSteal(), () => CoroutineProxy.Start(PetGuide.GuideCheckPet(4))));
		CoroutineProxy.Start(UISkillSelector.Show(new[] { 4 }));
		Assert.True(EngineHost.RunUntil(() => PetGuide.guide != null && UISkillSelector.GetOptionByID(4) != null
			&& PetGuide.guide.click.target != null && PetGuide.guide.click.target.transform == UISkillSelector.GetOptionByID(4).GetChild(0), 300));
		UISkillSelector.GetOptionByID(4).GetComponent<Button>().onClick.Invoke();
		// Choosing the octopus moves the pet guide to its Carry step.
		Assert.True(EngineHost.RunUntil(() => PetGuide.isValidStep(4, (int)PetGuideSign.Carry)));

		// back on the island: the finger on the pet entrance, then in the book on the first socket
		Assert.True(EngineHost.RunUntil(() => !Global.isPopup));
		Global.camera.status = CameraStatus.Play;
		Assert.True(EngineHost.RunUntil(() => PetGuide.guide.click.target.transform == UIPetEntrance.btn && PetGuide.guide.texts.toUIPet.activeSelf, 300));
		CoroutineProxy.Start(UIPet.ShowPets());
		// Inside the pet book the finger moves to the carry area, with the mana text shown.
		Assert.True(EngineHost.RunUntil(() => PetGuide.uiPetShow && PetGuide.guide.click.target.transform == UIPet.GetTransForPetGuide(PetGuideTrans.carryArea), 300));
		Assert.True(PetGuide.guide.texts.introMana.activeSelf);
	}
	#endregion

	#region Forced step: be attacked
	[Fact]
	public void TheBeAttackedStepFakesTheScriptedAttackerHittingTheShield()
	{
		server.Reply("guideNew/process/", Done);
		StartAt(6);
		Canvases();
		GuidePrefab();
		MainCamera();
		var attacks = new List<JsonData>();
		// Collects the attack data the guide fakes on the "SelfBeAttacked" event.
		EventCenter.AddListener("SelfBeAttacked", o => attacks.Add((JsonData)o));
		Assert.True(Run(NewbieGuide.Initialize()));
		EngineHost.Step();
		EventCenter.Invoke("GameStart");

		Assert.True(EngineHost.RunUntil(() => attacks.Count == 1 && Reports().Count == 1));

		Assert.Equal("Shark", (string)attacks[0]["name"]);
		Assert.True((bool)attacks[0]["defend"]);
		Assert.Equal(1, (int)attacks[0]["id"]);
		Assert.True(GuideServer.IsAttacker("Shark"));
		// The shield takes the hit, so the saved shield 1 drops to 0.
		Assert.Equal(0, Global.islandData.shield);
		Assert.Equal("6", Reports()[0].Form["step"]);
		Assert.Equal(7, Global.userData.guide);
	}
	#endregion

	#region Free energy and the end of the guide
	// The "GuideFreeEnergy/GuideFreeEnergy" popup.
	static void FreeEnergyPrefab()
	{
		GameObject root = Node("GuideFreeEnergy", null, typeof(CanvasGroup));
		FadePopup(root);
		GuideFreeEnergy panel = root.AddComponent<GuideFreeEnergy>();
		// The guest and Facebook texts. Which one shows depends on the login type.
		panel.guestTexts = Node("Guest", root);
		panel.facebookTexts = Node("Facebook", root);
		Prefab("GuideFreeEnergy/GuideFreeEnergy", root);
	}

	[Fact]
	public void FreeEnergyGivesTheGuestRewardAndTheFinalReportEndsTheGuide()
	{
		server.Reply("guideNew/process/", Done);
		StartAt(11);
		// A guest login selects the "vis" reward and the guest texts.
		Global.loginType = (int)LoginType.Guest;
		Global.userData.mNick = "Ann";
		Canvases();
		GuidePrefab();
		FreeEnergyPrefab();
		bool finished = false;
		EventCenter.AddListener("NewbieGuideFinish", o => finished = true);
		Assert.True(Run(NewbieGuide.Initialize()));
		EngineHost.Step();
		EventCenter.Invoke("GameStart");

		Assert.True(EngineHost.RunUntil(() => Shown<GuideFreeEnergy>() != null && Shown<GuideFreeEnergy>().GetComponent<Popup>().visible));
		GuideFreeEnergy panel = Shown<GuideFreeEnergy>();
		Assert.True(panel.guestTexts.activeSelf);
		panel.OnGetReward();
		Assert.True(EngineHost.RunUntil(() => finished));

		LoopbackServer.Request report = Assert.Single(Reports());
		Assert.Equal("11", report.Form["step"]);
		// The report carries the nick set above, and the reward added to the saved money and tili
		// (1200 + 300, and 20).
		Assert.Equal("Ann", report.Form["name"]);
		Assert.Equal("1500", report.Form["money"]);
		Assert.Equal("20", report.Form["tili"]);
		// Matches the saved state's first two buildings at level 1.
		Assert.Equal("0_1_1,0_2_1", report.Form["build"]);
		Assert.Equal(0, Global.userData.guide);
		Assert.Equal(7, Global.userData.stars);
		// Once the final report is taken, the local guide state is deleted and the guide step
		// becomes 0.
		Assert.False(PlayerPrefs.HasKey("NewbieGuide.data_1001"));
		Assert.True(EngineHost.RunUntil(() => Global.userData.money == 1500));
	}

	[Fact]
	public void AFailedFinalReportIsRetriedUntilTheServerTakesIt()
	{
		// Every guide report fails until the reply is swapped below.
		server.Reply("guideNew/process/", "Internal error", 500);
		StartAt(11);

		GuideServer.StepChanged();
		// At least three reports show the final report being retried. Meanwhile the guide stays at
		// 11 and the game stays locked.
		Assert.True(EngineHost.RunUntil(() => Reports().Count >= 3, 600));
		Assert.Equal(11, Global.userData.guide);
		Assert.True(Global.locked);

		// The next retry succeeds, which ends the guide and unlocks the game.
		server.Reply("guideNew/process/", Done);
		Assert.True(EngineHost.RunUntil(() => Global.userData.guide == 0, 600));
		Assert.False(Global.locked);
	}
	#endregion

	#region Skip
	// The "SmallFunction/SkipConfirm" popup.
	static void SkipConfirmPrefab()
	{
		GameObject root = Node("SkipConfirm", null, typeof(CanvasGroup));
		SkipConfirm confirm = root.AddComponent<SkipConfirm>();
		// The popup is the fade popup that FadePopup puts on the root.
		confirm.popup = FadePopup(root);
		Prefab("SmallFunction/SkipConfirm", root);
	}

	[Fact]
	public void SkippingJumpsToTheFreeEnergyWithTheScriptedMoneyAndNoEnergy()
	{
		// The saved tili of 6 lets the final check show that the skip replaced it with step 11's
		// 0.
		StartAt(5, tili: 6);
		// Only the first column of prices is set. It is the one the spent money is computed from.
		Global.islandData.prices = new int[5, 5];
		Global.islandData.prices[0, 0] = 100;
		Global.islandData.prices[1, 0] = 200;
		Global.islandData.prices[2, 0] = 50;
		SkipConfirmPrefab();
		var energy = new List<Hashtable>();
		EventCenter.AddListener("AddEnergy", o => energy.Add((Hashtable)o));
		// the skip button slides in on the island while the guide is on a step that may be skipped
		NewbieGuide.skipGuideEnabled = true;
		Global.gameStatus = GameStatus.Playing;
		MainCamera().status = CameraStatus.Play;
		// Built inactive, so SkipButton wakes only once its button is set.
		SkipButton skip = Inactive<SkipButton>("Skip", null);
		skip.button = Node("Button", skip.gameObject).GetComponent<RectTransform>();
		skip.gameObject.SetActive(true);
		// One frame on the island with skipping enabled brings the skip button in.
		EngineHost.Step();
		Assert.True(skip.button.gameObject.activeSelf);
		skip.OnSkip();
		Assert.True(EngineHost.RunUntil(() => Shown<SkipConfirm>() != null && Shown<SkipConfirm>().popup.visible));

		// Confirming jumps straight to the free energy step, with one AddEnergy event carrying 0.
		Shown<SkipConfirm>().OnSkip();
		Assert.True(EngineHost.RunUntil(() => Global.userData.guide == GuideStep.FreeEnergy));

		Assert.Equal(0, (int)Assert.Single(energy)["energy"]);
		// the scripted end money less what the player spent beyond the guide's own building
		Assert.Equal(4750, Global.userData.money);
		// the saved guide state (what a restart resumes from) has the skip's energy
		Global.userData.guide = 1;
		GuideServer.Initialize(GuideInfo(), null);
		Assert.Equal(GuideStep.FreeEnergy, Global.userData.guide);
		Assert.Equal(0, Global.wheelData.energy);
	}
	#endregion
}
