/*
 * Drives the game's wheel and pet code against a LoopbackServer that answers each cgi path with a
 * queued reply, then checks the requests it recorded, the game's static state and the UI objects
 * built by hand. Each test first queues its replies, then builds the GameObjects the game expects
 * and registers them as Resources assets or prefabs under the paths the game loads. After that it
 * acts, and steps the engine with EngineHost.RunUntil until the awaited condition holds. Events
 * raised through EventCenter are gathered into lists and compared whole. The constructor and
 * Dispose bracket every test, so no reply, request or object carries over.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using LitJson;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static GameTestHost;

// The wheel's spins, prizes, energy and cash-king banner, and the pets' roster, carrying, feeding, level-up, skills,
// entrance and detail page, as the game runs them against the server's replies.
[Collection("Engine")]
public class PetWheelTests : IDisposable
{
	// ten slots (the wheel turns 36° a slot); slot 2 is a 500-coin prize
	const string WheelInfo = "{\"maxTili\":50,\"tili\":31,\"recover\":600,\"time\":60,\"info\":["
		+ "{\"id\":1,\"type\":\"money\",\"value\":100},{\"id\":5,\"type\":\"money\",\"value\":500},{\"id\":2,\"type\":\"fire\",\"value\":0},"
		+ "{\"id\":3,\"type\":\"money\",\"value\":5000},{\"id\":4,\"type\":\"steal\",\"value\":0},{\"id\":6,\"type\":\"money\",\"value\":2000},"
		+ "{\"id\":7,\"type\":\"tili\",\"value\":10},{\"id\":8,\"type\":\"money\",\"value\":1000},{\"id\":9,\"type\":\"shield\",\"value\":1},"
		+ "{\"id\":10,\"type\":\"money\",\"value\":3000}]}";
	// pet 1 carried, pet 4 owned and resting, pet 6 not owned yet (the short form)
	const string PetList = "{\"_d\":{\"ret\":0,\"heart\":3,\"fish\":500,\"pMaxLv\":10,\"tnum\":2,\"pet\":["
		+ "{\"id\":1,\"rare\":0,\"isType\":0,\"isOn\":1,\"rate\":5,\"nextRate\":6,\"lv\":1,\"upLv\":50,\"mp\":1,\"maxMP\":10,\"st\":1},"
		+ "{\"id\":4,\"rare\":0,\"isType\":1,\"type\":\"steal\",\"isOn\":0,\"rate\":10,\"nextRate\":12,\"lv\":2,\"upLv\":100,\"mp\":5,"
		+ "\"maxMP\":10,\"sp\":3,\"nextSp\":4,\"st\":0,\"petMaxLv\":30,\"time\":60,\"recoverTime\":720},"
		+ "{\"id\":6,\"rare\":1,\"isType\":1,\"type\":\"fire\"}]}}";

	/// <summary>
	/// Replies are queued per cgi before a test acts. Requests records each call with its Cgi and
	/// Form fields, in order, so tests can assert both which calls were made and how many.
	/// </summary>
	readonly LoopbackServer server = new LoopbackServer();
	/// <summary>
	/// Filled only by the listeners a test adds, so a whole-list comparison such as new object[] {
	/// 4 } proves exactly one matching event was raised.
	/// </summary>
	readonly List<object> events = new List<object>();

	/// <summary>
	/// xUnit builds a new instance for each test, so this setup and Dispose run around every single
	/// test.
	/// </summary>
	public PetWheelTests()
	{
		GameTestHost.Start(server);
		// The uid takes part in per-player keys: the detail test reads PlayerPrefs "PetNew10014",
		// which is "PetNew" + 1001 + pet 4. The guide test switches to 1002 to show that another
		// player has no step.
		Global.userData.uid = 1001;
	}

	public void Dispose()
	{
		UISkillSelector.CleanUsing();
		UIPetDetail.isShowing = false; // the game's own statics that outlive the engine's reset
		// The host is cleared before the server is disposed, after the game statics above are
		// reset.
		GameTestHost.Clear();
		server.Dispose();
	}

	// A pet's model prefab (Resources "Prefabs/Pet/{id}"): the model's script, its animated body as first child.
	internal static void PetModelPrefab<T>(int id) where T : PetModel
	{
		// The root stays inactive while it is assembled. In Unity a component added to an inactive
		// object gets its Awake only on activation, so T first sees its Body child in place.
		GameObject root = new GameObject(id.ToString(), typeof(Animator));
		root.SetActive(false);
		// Created before anything else under the root, so it is child 0, the animated body the
		// model script expects.
		Node("Body", root.transform, typeof(Animator), typeof(SphereCollider));
		root.AddComponent<T>();
		// Registered as "Prefabs/Pet/" + id; for example, id 5 becomes "Prefabs/Pet/5", and its
		// instances are named "5(Clone)", which tests look up with GameObject.Find.
		EngineHost.RegisterAsset("Prefabs/Pet/" + id, root);
		root.SetActive(true);
	}

	// The pet render cameras (GameController starts them after login); the models they draw are registered as they're asked for.
	internal static void PetCameras()
	{
		// Inactive while built, like the model prefabs, so PetShow's container field is already
		// set when it wakes.
		GameObject petCamera = new GameObject("PetCamera", typeof(Camera));
		petCamera.SetActive(false);
		Node("GameObject", petCamera.transform);
		// Set assigns the named field "container" on the PetShow to the Container child's
		// transform.
		Set(petCamera.AddComponent<PetShow>(), "container", Node("Container", petCamera.transform).transform);
		EngineHost.RegisterAsset("Prefabs/Pet/PetCamera", petCamera);
		// The camera prefab is registered before Init is called, so it is present under
		// "Prefabs/Pet/PetCamera" by then.
		PetCameraController.Init();
	}

	static string EnergyText(Wheel wheel)
	{
		// The path picks the meter's Text, not the EnergyPanel/Energy mesh of the same name. It
		// reads "energy/max", for example "31/50" right after WheelInfo is parsed.
		return wheel.transform.FindChild("EnergyPanel/EnergyMeter/Container/Energy").GetComponent<Text>().text;
	}

	// What the wheel prefab holds for a spin: the Wheel, its rotating body and the prize effects under it (a live wheel, or
	// the Wheel/Wheel prefab itself).
	internal static Wheel BuildWheel() { return BuildWheelAs(false); }

	static Wheel BuildWheelAs(bool prefab)
	{
		// The wheel data is parsed before any wheel exists: energy 31 of 50, and the ten slots in
		// the order of the info array, with no regard to their ids.
		Global.wheelData.Parse(JsonMapper.ToObject(WheelInfo));
		GameObject root = new GameObject("Wheel");
		// Kept inactive until every field below is assigned, so the Wheel and its parts wake up
		// fully wired.
		root.SetActive(false);
		Wheel wheel = root.AddComponent<Wheel>();
		wheel.buttonContainer = Node("Button", root.transform).transform;
		wheel.buttonBase = Node("Base", wheel.buttonContainer, typeof(MeshRenderer)).transform;

		GameObject body = Node("WheelBody", root.transform);
		wheel.wheelBody = body.transform;
		wheel.rotate = Node("Rotate", body.transform, typeof(MeshRenderer)).transform;
		wheel.staticDecoration = Node("StaticDecoration", body.transform, typeof(MeshRenderer));
		wheel.wheelRotate = body.AddComponent<WheelRotate>();
		wheel.wheelRotate.Canvas = Node("Canvas", body.transform, typeof(CanvasGroup)).GetComponent<CanvasGroup>();
		// The cash king's name and head Texts sit under WheelBody/Canvas/Container/CashKing. Each
		// Text's UITextManager attr names the field it shows; the tests read "Rich" and "head/3"
		// for cur_pic 3.
		Transform cashKing = Node("CashKing", Node("Container", wheel.wheelRotate.Canvas.transform).transform).transform;
		foreach (string attr in new[] { "name", "head" })
			Node(attr, cashKing, typeof(Text), typeof(UITextManager)).GetComponent<UITextManager>().attr = attr;
		wheel.cashKingPanel = Node("CashKingPanel", root.transform, typeof(MeshRenderer)).transform;

		GameObject effects = Node("Effect", root.transform);
		WheelEffect effect = wheel.wheelEffect = effects.AddComponent<WheelEffect>();
		effect.border = Node("Border", effects.transform, typeof(Image), typeof(FadeImage)).GetComponent<FadeImage>();
		effect.changingItem = Node("ChangingItem", effects.transform, typeof(Image)).GetComponent<Image>();
		effect.addEnergy = Node("AddEnergy", effects.transform, typeof(Text)).GetComponent<Text>();
		effect.RotateEffect = Node("RotateEffect", effects.transform);
		EffectObj rotateEffect = effect.RotateEffect.AddComponent<EffectObj>();
		rotateEffect.Ani0 = Node("Ani0", effect.RotateEffect.transform, typeof(ParticleSystem));
		rotateEffect.Ani4 = Node("Ani4", effect.RotateEffect.transform);
		effect.LightEffect = Node("Light", effects.transform);
		effect.tiliEffectTrans = Node("TiliEffect", effects.transform).transform;
		// Three coin bursts, all hidden at first; the first spin test expects Coins[0] to show for
		// the 500-coin prize.
		effect.Coins = new[] { Node("Coins0", effects.transform), Node("Coins1", effects.transform), Node("Coins2", effects.transform) };
		foreach (GameObject coins in effect.Coins) coins.SetActive(false);
		// Steal and CashkingChange get no field, so they can only be found by name; both start
		// hidden.
		Node("Steal", effects.transform).SetActive(false);
		Node("CashkingChange", effects.transform).SetActive(false);
		effect.Shield = Node("Shield", effects.transform, typeof(Animator));
		effect.Shield.SetActive(false);
		// The energy effect prefab is an empty inactive object with no components.
		effect.energyEffectPrefab = new GameObject("EnergyEffect");
		effect.energyEffectPrefab.SetActive(false);

		GameObject panel = Node("EnergyPanel", root.transform);
		Node("Energy", panel.transform, typeof(MeshRenderer));
		GameObject meter = Node("EnergyMeter", panel.transform);
		Transform container = Node("Container", meter.transform).transform;
		Transform extraText = Node("ExtraText", container).transform;
		// Set wires WheelEnergy's fields "energy", "nextTime" and "extra" by name to the three
		// Texts under the meter's container.
		WheelEnergy energy = meter.AddComponent<WheelEnergy>();
		Set(energy, "energy", Node("Energy", container, typeof(Text)).GetComponent<Text>());
		Set(energy, "nextTime", Node("nextTime", extraText, typeof(Text)).GetComponent<Text>());
		Set(energy, "extra", Node("ExtraSpins", extraText, typeof(Text)).GetComponent<Text>());
		// With prefab set, the root is registered under "Wheel/Wheel" and handed to
		// Wheel.Initialize by the login test; otherwise it is activated in place as a live wheel.
		if (prefab) Prefab("Wheel/Wheel", root);
		else root.SetActive(true);
		return wheel;
	}

	static void LoadPets()
	{
		Pet.LoadDatas();
		// Needs a queued petNew/list/ reply. A refused or empty roster never satisfies the
		// condition, so the assert fails rather than the test running on without pets.
		Assert.True(EngineHost.RunUntil(() => !Pet.isLoading && Pet.datas.Count > 0));
	}

	// A spin the server answers with these fields of its reply's data (rewardId: the 1-based slot).
	Wheel Spin(string data)
	{
		// The fields are wrapped as {"_d":{"ret":0,"data":{...}}}, the shape of a successful play
		// reply.
		server.Reply("zhuanpan/play/", "{\"_d\":{\"ret\":0,\"data\":{" + data + "}}}");
		Wheel wheel = BuildWheel();
		// One step lets the new wheel start up before PlayWheel is called. The wheel is returned
		// at once, and each caller waits for the prize it expects.
		EngineHost.Step();
		wheel.PlayWheel();
		return wheel;
	}

	// The pet book's detail page (UI_Pet's Container/detail) with the fields its prefab sets, and the feeding effect it plays.
	static UIPetDetail BuildDetail(GameObject container = null)
	{
		// With no container given, the page gets a standalone "Container" root of its own.
		// PetBookPrefabs passes UI_Pet's Container instead.
		bool own = container == null;
		if (own) container = Node("Container", null);
		GameObject go = Node("detail", container.transform);
		UIPetDetail detail = go.AddComponent<UIPetDetail>();
		Node("Information", go.transform);
		foreach (string group in new[] { "canvasGroup", "effectMask" })
			Set(detail, group, Node(group, go.transform, typeof(CanvasGroup)).GetComponent<CanvasGroup>());
		foreach (string text in new[] { "titleLevel", "titleName", "energyText", "describe", "txtBtnBottom" })
			Set(detail, text, Node(text, go.transform, typeof(Text)).GetComponent<Text>());
		// The cost Text sits under "cost", so tests read it as "cost/lvUpConsume"; it shows the
		// pet's upLv, for example "100" for pet 4.
		Set(detail, "lvUpConsume", Node("lvUpConsume", Node("cost", go.transform).transform, typeof(Text), typeof(Outline)).GetComponent<Text>());
		foreach (string child in new[] { "unknown", "descCommon", "descUnlock", "goEnergy" })
			Set(detail, child, Node(child, go.transform));
		foreach (string rect in new[] { "volume", "petEffectPos", "updateInfo" })
			Set(detail, rect, Node(rect, go.transform).GetComponent<RectTransform>());
		foreach (string button in new[] { "btnFeed", "btnLvUp" })
			Set(detail, button, Node(button, go.transform, typeof(Button)).GetComponent<Button>());
		// line1 and line2 each get three Texts, line10 to line12 and line20 to line22, set as
		// arrays. The level-up test later moves both rows into a scroll viewport.
		foreach (string line in new[] { "line1", "line2" })
		{
			Transform row = Node(line, go.transform).transform;
			Set(detail, line, new[] { 0, 1, 2 }.Select(i => Node(line + i, row, typeof(Text)).GetComponent<Text>()).ToArray());
		}
		Set(detail, "shadow", Node("shadow", go.transform, typeof(Image)).GetComponent<Image>());
		// Only a container made here is activated, and only after every field is set. A passed-in
		// container is left to its prefab.
		if (own) container.SetActive(true);

		// The feeding effect is kept inactive while its hit, mask and three moving children are
		// set. It is registered as "Prefabs/Pet/Effect/addEnergy"; the detail test waits on
		// PetAddEnergyEffect.isPlaying.
		GameObject effect = new GameObject("addEnergy");
		effect.SetActive(false);
		PetAddEnergyEffect addEnergy = effect.AddComponent<PetAddEnergyEffect>();
		addEnergy.hit = Node("hit", effect.transform);
		addEnergy.mask = Node("mask", effect.transform);
		addEnergy.movings = new[] { 0, 1, 2 }.Select(i => Node("moving" + i, effect.transform).transform).ToArray();
		EngineHost.RegisterAsset("Prefabs/Pet/Effect/addEnergy", effect);
		effect.SetActive(true);
		return detail;
	}

	#region Wheel
	[Fact]
	public void SpinSendsPlayAndStopsOnTheRepliedSlotWithItsPrize()
	{
		// rewardId 2 is the second entry of WheelInfo: id 5, money 500. The reply also carries
		// energy 30, money 10500 and the server time _t.
		server.Reply("zhuanpan/play/", "{\"_d\":{\"ret\":0,\"data\":{\"rewardId\":2,\"tili\":30,\"money\":10500,\"time\":90}},\"_t\":1500000000}");
		Global.userData.money = 10000;
		EventCenter.AddListener("MoneyChanged", m => events.Add(m));
		Wheel wheel = BuildWheel();
		EngineHost.Step();

		wheel.PlayWheel();
		Assert.True(Wheel.playing);
		// The money is taken from the reply's money field, 10500, not added to the 10000 already
		// held.
		Assert.True(EngineHost.RunUntil(() => Global.userData.money == 10500, 3000));

		Assert.Equal("zhuanpan/play/", Assert.Single(server.Requests).Cgi);
		Assert.Equal(324f, wheel.wheelRotate.transform.localEulerAngles.z, 0.5f); // slot 2 under the pointer
		Assert.True(wheel.wheelEffect.Coins[0].activeSelf); // the small coin burst of prize 5
		// MoneyChanged carries the new total as a long, so 10500L must match in type as well as
		// value.
		Assert.Equal(new object[] { 10500L }, events);
		Assert.Equal("30/50", EnergyText(wheel));
		// The spin ends on its own after the prize, with no further input.
		Assert.True(EngineHost.RunUntil(() => !Wheel.playing));
	}

	[Fact]
	public void FailedSpinStopsWithoutPrizeAndGivesTheSpinBack()
	{
		// A 500 status with a plain-text body makes the play request fail.
		server.Reply("zhuanpan/play/", "Internal error", 500);
		Global.userData.money = 10000;
		Wheel wheel = BuildWheel();
		EngineHost.Step();

		wheel.PlayWheel();
		// The spin is taken as soon as the wheel is pressed: 31 drops to 30 before any reply comes
		// back.
		Assert.True(EngineHost.RunUntil(() => Global.wheelData.energy == 30));
		// After the failure the spin is handed back, 30 to 31, and the wheel stops.
		Assert.True(EngineHost.RunUntil(() => Global.wheelData.energy == 31 && !Wheel.playing, 3000));

		Assert.Single(server.Requests);
		Assert.Equal("31/50", EnergyText(wheel));
		Assert.Equal(10000, Global.userData.money);
		// No coin burst is shown, since no prize was given.
		Assert.DoesNotContain(wheel.wheelEffect.Coins, c => c.activeSelf);
	}

	[Fact]
	public void FireSlotHandsTheRepliedTargetOnToTheAttack()
	{
		var handedOn = new List<string>();
		JsonData attack = null;
		EventCenter.AddListener("AttackInitialize", e => handedOn.Add("AttackInitialize"));
		EventCenter.AddListener("Attack", e => attack = (JsonData)e);
		// rewardId 3 is the third entry, type fire. The reply's uid 2002 is the target passed on.
		Spin("\"rewardId\":3,\"tili\":30,\"time\":90,\"uid\":2002");

		Assert.True(EngineHost.RunUntil(() => attack != null, 3000));
		// AttackInitialize comes first, and only once, before the Attack event carries the reply's
		// data.
		Assert.Equal(new[] { "AttackInitialize" }, handedOn);
		Assert.Equal(2002, JsonUtils.GetInt(attack, "uid"));
		Assert.Equal(30, Global.wheelData.energy);
	}

	[Fact]
	public void StealSlotHandsTheThreeRepliedIslandsOnToTheSteal()
	{
		bool prepared = false;
		IslandData[] islands = null;
		EventCenter.AddListener("StealInitialize", e => prepared = true);
		EventCenter.AddListener("Steal", e => islands = (IslandData[])e);
		// rewardId 5 is the fifth entry, type steal. Each stealTarget entry becomes an IslandData,
		// with its name mapped to nick.
		Spin("\"rewardId\":5,\"tili\":30,\"time\":90,\"stealTarget\":[{\"uid\":7,\"name\":\"Ann\"},{\"uid\":8,\"name\":\"Bo\"},{\"uid\":9,\"name\":\"Cy\"}]");

		Assert.True(EngineHost.RunUntil(() => islands != null, 3000));
		Assert.True(prepared);
		// The three islands keep the reply's order: 7, 8, 9.
		Assert.Equal(new[] { 7, 8, 9 }, Array.ConvertAll(islands, i => i.uid));
		Assert.Equal("Cy", islands[2].nick);
	}

	[Fact]
	public void SpinsSlotAddsTheRepliedEnergyWithOneBarEffect()
	{
		int barEffects = 0;
		EventCenter.AddListener("TiliEffect", e => barEffects++);
		// rewardId 7 is the seventh entry: tili with value 10. The reply's tili of 40 is the new
		// total.
		Wheel wheel = Spin("\"rewardId\":7,\"tili\":40,\"time\":90");

		Assert.True(EngineHost.RunUntil(() => Global.wheelData.energy == 40, 3000));
		// One more step after the energy reaches 40, so the meter's Text shows it.
		EngineHost.Step();
		Assert.Equal("40/50", EnergyText(wheel));
		// The "+10" shown comes from the slot's value in WheelInfo; the reply only gives the
		// total.
		Assert.Equal("+10", wheel.wheelEffect.addEnergy.text);
		Assert.Equal(1, barEffects); // the spin's own; the prize's energy comes "noeffect", after its own effect
	}

	[Fact]
	public void ShieldSlotSetsTheRepliedShieldsAndTheSpinEndsWhenTheShieldFlies()
	{
		object flown = null;
		EventCenter.AddListener("ShieldFly", e => flown = e);
		// rewardId 9 is the ninth entry, type shield. The reply's shield and preShield go straight
		// into Global.islandData.
		Wheel wheel = Spin("\"rewardId\":9,\"tili\":30,\"time\":90,\"shield\":2,\"preShield\":1");

		Assert.True(EngineHost.RunUntil(() => wheel.wheelEffect.Shield.activeSelf, 3000));
		Assert.Equal(2, Global.islandData.shield);
		Assert.Equal(1, Global.islandData.preShield);
		Assert.True(Wheel.playing); // until the shield's animation ends (its animation event)
		// Called directly here in place of the shield animation's event; the spin ends only after
		// this call.
		wheel.wheelEffect.ShieldRotateFinished();
		Assert.True(EngineHost.RunUntil(() => flown != null));
		Assert.False(Wheel.playing);
	}

	[Fact]
	public void EnergyIsExchangedWhenTheCountdownEnds()
	{
		// The exchange reply gives 32 energy and a 600-second countdown.
		server.Reply("zhuanpan/exchange", "{\"_d\":{\"ret\":0,\"data\":{\"tili\":32,\"time\":600}}}");
		Wheel wheel = BuildWheel();
		// The countdown is set after the wheel is built, so the exchange is due in about 3
		// seconds.
		Global.wheelData.nextEnergyTime = 3;
		float start = Time.time;
		// Halfway through the countdown nothing has been asked of the server yet.
		EngineHost.RunUntil(() => Time.time - start > 1.5f);
		Assert.Empty(server.Requests);

		// Once the 3 seconds are up, the exchange is sent, and its reply sets the energy from 31
		// to 32.
		Assert.True(EngineHost.RunUntil(() => Global.wheelData.energy == 32, 300));
		Assert.Equal("zhuanpan/exchange", Assert.Single(server.Requests).Cgi);
		Assert.Equal("32/50", EnergyText(wheel));
		Assert.InRange(Global.wheelData.nextEnergyTime, 590, 600); // the next countdown runs from the reply's time
	}

	[Fact]
	public void SpinAfterThreeSpinsAsksForThePetRewardAndShowsTheNewPet()
	{
		// The reward reply grants pet 4 and sets energy to 30. The roster reply that follows is
		// what the new-pet popup shows.
		server.Reply("zhuanpan/reward/", "{\"_d\":{\"ret\":0,\"tili\":30,\"petId\":4}}");
		server.Reply("petNew/list/", PetList);
		MainCamera();
		// Wheel/WheelReward is registered as an empty prefab.
		Prefab("Wheel/WheelReward", root => { });
		// The new-pet popup prefab: a fading popup with name and skill Texts.
		Prefab("SmallFunction/UI_NewPet", root =>
		{
			UINewPet newPet = root.AddComponent<UINewPet>();
			newPet.popup = FadePopup(root);
			newPet.petName = Node("Name", root.transform, typeof(Text)).GetComponent<Text>();
			newPet.petSkillInfo = Node("Skill", root.transform, typeof(Text)).GetComponent<Text>();
		});
		// Three spins are counted as used, so the next press asks for the pet reward.
		for (int i = 0; i < 3; i++) Global.wheelData.NotifyUseEnergy();
		Wheel wheel = BuildWheel();
		EngineHost.Step();

		wheel.PlayWheel();
		// Exactly two requests: zhuanpan/reward/ and then petNew/list/. No zhuanpan/play/ is sent
		// for this press.
		Assert.True(EngineHost.RunUntil(() => UINewPet.Instance != null && UINewPet.Instance.popup.visible && server.Requests.Count == 2, 3000));
		Assert.Equal(new[] { "zhuanpan/reward/", "petNew/list/" }, server.Requests.ConvertAll(r => r.Cgi));
		Assert.True(EngineHost.RunUntil(() => !Wheel.playing && Pet.datas.Count > 0));
		Assert.Equal(30, Global.wheelData.energy);
		Assert.True(Global.wheelData.isPetGuided); // a carried pet in the roster: the pet entrance may show
	}

	[Fact]
	public void NewCashKingWaitsForThePlayCameraThenShowsOnTheWheel()
	{
		Wheel wheel = BuildWheel();
		Text name = wheel.transform.FindChild("WheelBody/Canvas/Container/CashKing/name").GetComponent<Text>();
		EngineHost.Step();
		// a steal's reply named the next cash king while the camera was away
		Global.wheelData.cashKing = new BasicInfo { name = "Rich", money = 12000, cur_pic = 3 };
		// The change is announced with false, and the camera has not reported Play.
		EventCenter.Invoke("CashKingChange", false);
		float start = Time.time;
		EngineHost.RunUntil(() => Time.time - start > 2f);
		// A null text counts as empty here: nothing has been shown after 2 seconds away from the
		// play camera.
		Assert.Equal(string.Empty, name.text ?? string.Empty);

		// The Play camera status lets the waiting cash king show.
		EventCenter.Invoke("CameraStatus", CameraStatus.Play);
		Assert.True(EngineHost.RunUntil(() => name.text == "Rich"));
		// The head Text shows "head/" followed by cur_pic, here 3.
		Assert.Equal("head/3", wheel.transform.FindChild("WheelBody/Canvas/Container/CashKing/head").GetComponent<Text>().text);
	}

	[Fact]
	public void PressWithoutEnergyFlashesTheEnergyRed()
	{
		Wheel wheel = BuildWheel();
		EngineHost.Step();
		Text energy = wheel.transform.FindChild("EnergyPanel/EnergyMeter/Container/Energy").GetComponent<Text>();

		wheel.EnergyNotEnough(); // what WheelButton calls on a press with no spins left
		// The energy Text turns pure red at once, then fades back to white over the next frames.
		Assert.Equal(new Color32(255, 0, 0, 255), (Color32)energy.color);
		Assert.True(EngineHost.RunUntil(() => energy.color == Color.white));
	}

	[Fact]
	public void ShieldSlotWithAllShieldsUpTurnsIntoTheSpinBack()
	{
		// fullShield 1 with every shield up: the reply's tili stays 31, yet the meter shows the
		// spin as spent.
		Wheel wheel = Spin("\"rewardId\":9,\"tili\":31,\"time\":90,\"shield\":3,\"preShield\":3,\"fullShield\":1");
		Assert.True(EngineHost.RunUntil(() => wheel.wheelEffect.Shield.activeSelf, 3000));
		Assert.Equal(31, Global.wheelData.energy);
		Assert.Equal("30/50", EnergyText(wheel)); // shown once the shield has turned into the spin

		EventCenter.Invoke("WheelShieldToSpin", Utils.Hash("source", "Wheel")); // what UIMain does when its shield bar is full
		// The spin given back shows as "+1", and the meter returns to 31/50.
		Assert.True(EngineHost.RunUntil(() => wheel.wheelEffect.addEnergy.text == "+1"));
		Assert.Equal("31/50", EnergyText(wheel));
	}

	[Fact]
	public void LoginBuildsTheWheelWithItsIslandsLooksAndTheCashKing()
	{
		Global.islandData.islandId = 1;
		// Island 1's assets name "wheel_1" as its wheel bundle, which is loaded right after.
		AssetBundleManager.islandAssets[1] = new IslandAsset { islandId = 1, wheelAssetBundle = "wheel_1" };
		LoadBundle("wheel_1");
		Prefab("Decoration", root => Node("Shell", root, typeof(MeshRenderer))); // the island's wheel bundle
		// Both textures are registered with names marked "wheel_1/" so the asserts can tell where
		// each material's texture came from.
		foreach (string texture in new[] { "Texture", "Button" }) EngineHost.RegisterAsset(texture, new Texture2D(4, 4) { name = "wheel_1/" + texture });
		// Initialize runs only once the bundle has loaded.
		Assert.True(EngineHost.RunUntil(() => AssetBundleManager.GetLoaded("wheel_1") != null));
		Global.assets.wheelPrefab = BuildWheelAs(true).gameObject; // what GlobalAssets loaded
		Global.wheelData.cashKing = new BasicInfo { name = "Rich", money = 12000, cur_pic = 3 };
		List<object> looks = Listen("ChangeWheelForNewBieGuide");

		Assert.True(Run(Wheel.Initialize())); // as LoginController does after login
		Wheel wheel = Shown<Wheel>();
		// The instance is named "Wheel", not "Wheel(Clone)".
		Assert.Equal("Wheel", wheel.name);
		// The bundle's Decoration is placed under WheelBody, and its mesh uses the bundle's
		// Texture.
		Transform decoration = wheel.transform.FindChild("WheelBody/Decoration");
		Assert.NotNull(decoration);
		Assert.Equal("wheel_1/Texture", decoration.GetComponentInChildren<MeshRenderer>().sharedMaterial.mainTexture.name);
		// The button's base mesh uses the bundle's Button texture.
		Assert.Equal("wheel_1/Button", wheel.buttonBase.GetComponent<MeshRenderer>().sharedMaterial.mainTexture.name);
		Assert.Equal(new object[] { true }, looks); // no newbie guide: the plain wheel
		Assert.Equal("Rich", wheel.transform.FindChild("WheelBody/Canvas/Container/CashKing/name").GetComponent<Text>().text);

		Assert.True(Run(Wheel.Initialize())); // a second login keeps the one wheel
		Assert.Single(UnityEngine.Object.FindObjectsOfType<Wheel>());
	}
	#endregion

	#region Pet
	[Fact]
	public void LevelUpSendsThePetAndAppliesTheReply()
	{
		server.Reply("petNew/list/", PetList);
		// The reply maps onto the pet as lv to level, maxMP to mpMax, upLv to levelUpConsume, sp
		// to mpConsume and nextRate to nextRate. Its fish value becomes the player's fishCount.
		server.Reply("petNew/upGrade/", "{\"_d\":{\"ret\":0,\"lv\":3,\"mp\":10,\"maxMP\":12,\"sp\":4,\"nextSp\":5,\"upLv\":150,\"fish\":400,\"rate\":12,\"nextRate\":14,\"time\":60}}");
		EventCenter.AddListener("PetDataChange", e => events.Add(((Hashtable)e)["id"]));
		LoadPets();
		PetData pet = Pet.datas[4];
		// Before the upgrade, pet 4 is at level 2, as in PetList.
		Assert.Equal(2, pet.level);

		Pet.LevelUp(4);
		Assert.True(EngineHost.RunUntil(() => events.Count > 0));

		LoopbackServer.Request request = Assert.Single(server.Requests, r => r.Cgi == "petNew/upGrade/");
		// The pet goes out as the form field _id, written as text.
		Assert.Equal("4", request.Form["_id"]);
		// PetDataChange is raised once, with a Hashtable whose "id" is 4.
		Assert.Equal(new object[] { 4 }, events);
		Assert.Equal(3, pet.level);
		Assert.Equal(10, pet.mp);
		Assert.Equal(12, pet.mpMax);
		Assert.Equal(150, pet.levelUpConsume);
		Assert.Equal(4, pet.mpConsume);
		Assert.Equal(14, pet.nextRate);
		Assert.Equal(400, Global.userData.fishCount);
	}

	[Fact]
	public void RosterKeepsOwnedRestingAndUnownedPetsApart()
	{
		server.Reply("petNew/list/", PetList);
		LoadPets();

		// st 1 is carry and st 0 is rest. Pet 6 has no st or other owned fields and is treated as
		// not owned.
		Assert.Equal(PetStatus.carry, Pet.datas[1].status);
		Assert.Equal(PetStatus.rest, Pet.datas[4].status);
		Assert.Equal(PetStatus.notOwn, Pet.datas[6].status);
		Assert.Equal(new[] { 1 }, Pet.carryList); // listed once, though the status setter and the roster both add carried pets
		// Pet 4's type steal puts it in stealShows. Pet 1, with isType 0, is in neither show list.
		Assert.Equal(new[] { 4 }, Pet.stealShows);
		Assert.Equal(new[] { 6 }, Pet.attackShows); // shown though not owned: its skill button offers the unlock tip
		// pMaxLv sets Pet.maxLevel, and the roster's heart count becomes the player's heart.
		Assert.Equal(10, Pet.maxLevel);
		Assert.Equal(3, Global.userData.heart);

		// The status setter alone keeps carryList in step: carrying 4 and resting 1 leaves just 4.
		Pet.datas[4].status = PetStatus.carry;
		Pet.datas[1].status = PetStatus.rest;
		Assert.Equal(new[] { 4 }, Pet.carryList);
	}

	[Fact]
	public void RosterRefusedByTheServerIsAskedForAgainLater()
	{
		// ret 1 means the server refused the roster.
		server.Reply("petNew/list/", "{\"_d\":{\"ret\":1}}");
		Pet.LoadDatas();
		// The refused load ends without pets; loading stops and datas stays empty.
		Assert.True(EngineHost.RunUntil(() => server.Requests.Count == 1 && !Pet.isLoading));
		Assert.Empty(Pet.datas);
		float refused = Time.time;

		// The second reply is queued only after the refusal, so the retry gets a good roster.
		server.Reply("petNew/list/", PetList);
		EngineHost.RunUntil(() => Time.time - refused > 1.9f);
		Assert.Single(server.Requests); // nothing asked before the 2 s back-off
		// The retry is a second petNew/list/ request, and it fills the roster.
		Assert.True(EngineHost.RunUntil(() => Pet.datas.Count > 0));
		Assert.Equal(2, server.Requests.Count);
	}

	[Fact]
	public void CarryChangesAreSentAndTheRepliedStatusApplied()
	{
		server.Reply("petNew/list/", PetList);
		// The reply keeps both pets carried: first pet 4, then pet 1.
		server.Reply("petNew/status/", "{\"_d\":{\"ret\":0,\"pet\":[{\"id\":4,\"st\":1,\"time\":60},{\"id\":1,\"st\":1,\"time\":60}]}}");
		LoadPets();
		// what UIPets.ReplaceCarry does when pet 4 is put on pet 1's socket
		Pet.datas[4].status = PetStatus.carry;
		Pet.datas[1].status = PetStatus.rest;

		Pet.RequestStatusChange(); // as UIPet.HidePanel does when the panel closes
		// isCarring is set as soon as the request is made and cleared when the reply has been
		// applied.
		Assert.True(Pet.isCarring);
		Assert.True(EngineHost.RunUntil(() => !Pet.isCarring));

		LoopbackServer.Request request = Assert.Single(server.Requests, r => r.Cgi == "petNew/status/");
		// _id holds the carried pet 4, and _pid holds pet 1, which was set to rest.
		Assert.Equal("4", request.Form["_id"]);
		Assert.Equal("1", request.Form["_pid"]);
		Assert.Equal(new[] { 4, 1 }, Pet.carryList); // the server kept pet 1 carried too
	}

	[Fact]
	public void RefusedCarryChangeReloadsTheRoster()
	{
		server.Reply("petNew/list/", PetList);
		// ret 3 refuses the change.
		server.Reply("petNew/status/", "{\"_d\":{\"ret\":3}}");
		LoadPets();
		Pet.datas[4].status = PetStatus.carry;

		Pet.RequestStatusChange();
		// The refusal leads to a third request, petNew/list/, after the first list and the status
		// call.
		Assert.True(EngineHost.RunUntil(() => server.Requests.Count == 3 && !Pet.isLoading && Pet.datas.Count > 0));
		Assert.Equal("petNew/list/", server.Requests[2].Cgi);
		// The reloaded roster brings back the server's statuses: pet 4 resting and only pet 1
		// carried.
		Assert.Equal(PetStatus.rest, Pet.datas[4].status);
		Assert.Equal(new[] { 1 }, Pet.carryList);
	}

	[Fact]
	public void FeedingSendsThePetAndFillsItsEnergyOnce()
	{
		server.Reply("petNew/list/", PetList);
		// The feed reply gives 2 hearts left and mp 10, which fills pet 4's maxMP of 10.
		server.Reply("petNew/feed/", "{\"_d\":{\"ret\":0,\"heart\":2,\"lv\":2,\"mp\":10,\"time\":0}}");
		var changes = new List<Hashtable>();
		EventCenter.AddListener("PetDataChange", e => changes.Add((Hashtable)e));
		EventCenter.AddListener("DailyTaskRecord", e => events.Add(((Hashtable)e)["id"]));
		LoadPets();

		Pet.Feed(4);
		Assert.True(EngineHost.RunUntil(() => changes.Count > 0));
		LoopbackServer.Request request = Assert.Single(server.Requests, r => r.Cgi == "petNew/feed/");
		// The request carries _feed "1" together with the pet's _id.
		Assert.Equal("1", request.Form["_feed"]);
		Assert.Equal("4", request.Form["_id"]);
		Assert.Equal(4, changes[0]["id"]);
		Assert.Equal(10, Pet.datas[4].mp);
		Assert.Equal(2, Global.userData.heart);
		// A fed pet records the daily task "petFeedheart" once.
		Assert.Equal(new object[] { "petFeedheart" }, events);

		Pet.Feed(4); // full now: nothing is sent
		EngineHost.Step();
		// Still one feed request: with mp equal to maxMP, Feed sends nothing.
		Assert.Single(server.Requests, r => r.Cgi == "petNew/feed/");
	}

	[Theory]
	[InlineData(0, 6)]    // its next point is due: one more
	[InlineData(3600, 5)] // the next point an hour away
	public void PetEnergyRecoversAPointWhenItsTimeComes(int secondsToNext, int mp)
	{
		// time is the number of seconds until the next point, and recoverTime is 720. At time 0
		// the point is already due, so mp 5 becomes 6 as soon as the pet is built.
		PetData pet = new PetData(JsonMapper.ToObject("{\"id\":4,\"isType\":1,\"type\":\"steal\",\"lv\":1,\"mp\":5,\"maxMP\":10,\"st\":1,"
			+ "\"time\":" + secondsToNext + ",\"recoverTime\":720}"));
		Assert.Equal(mp, pet.mp);
	}

	[Fact]
	public void SkillRowOffersToFeedAPetShortOfEnergyAndUsesAReadyPetsSkill()
	{
		// Pet 3 (shield) is full at 10/10. Pet 6 (fire) has 1/10, with its next point an hour
		// away.
		server.Reply("petNew/list/", "{\"_d\":{\"ret\":0,\"heart\":3,\"fish\":0,\"pMaxLv\":10,\"tnum\":2,\"pet\":["
			+ "{\"id\":3,\"isType\":1,\"type\":\"shield\",\"lv\":1,\"mp\":10,\"maxMP\":10,\"sp\":3,\"st\":1},"
			+ "{\"id\":6,\"isType\":1,\"type\":\"fire\",\"lv\":1,\"mp\":1,\"maxMP\":10,\"sp\":5,\"st\":1,\"time\":3600}]}}");
		// Pet 3's model prefab, registered under "Prefabs/Pet/3"; its instance appears as
		// "3(Clone)".
		PetModelPrefab<Turtle>(3);
		SkillSelectorPrefabs();
		LoadPets();

		CoroutineProxy.Start(UISkillSelector.Show(Pet.attackShows.ToArray()));
		Assert.True(EngineHost.RunUntil(() => UISkillSelector.GetOptionByID(6) != null)); // the row opens: pet 3 is ready
		// Tapping pet 6, which is short of energy, opens its panel with the feed button and shows
		// "1/10".
		UISkillSelector.GetOptionByID(6).GetComponent<Button>().onClick.Invoke();
		Transform panel = UISkillSelector.GetOptionByID(6).root.FindChild("content/panel");
		Assert.True(panel.FindChild("btnFeed").gameObject.activeSelf);
		Assert.Equal("1/10", Shown<UISkillSelector>().transform.FindChild("energyText").GetComponent<Text>().text);
		// The panel's contentBtn sends a feed request for pet 6.
		panel.FindChild("contentBtn").GetComponent<Button>().onClick.Invoke();
		Assert.True(EngineHost.RunUntil(() => server.Requests.Exists(r => r.Cgi == "petNew/feed/")));
		Assert.Equal("6", server.Requests.Find(r => r.Cgi == "petNew/feed/").Form["_id"]);

		// Tapping the ready pet 3 uses its skill: the effect plays with the pet in use, and its
		// model comes out and then goes away.
		UISkillSelector.GetOptionByID(3).GetComponent<Button>().onClick.Invoke();
		Assert.True(EngineHost.RunUntil(() => UISkillSelector.isPlayingEffect));
		Assert.True(UISkillSelector.isUsingPet);
		Assert.NotNull(GameObject.Find("3(Clone)")); // the turtle comes out
		Assert.True(EngineHost.RunUntil(() => !UISkillSelector.isPlayingEffect && GameObject.Find("3(Clone)") == null));
	}

	[Fact]
	public void GuideStepBelongsToThePlayerAndEndsWhenThePetIsFed()
	{
		server.Reply("petNew/list/", PetList);
		LoadPets();
		// The step is saved under the current uid, 1001.
		PetGuide.SetGuideStep(4, (int)PetGuideSign.Carry); // where the octopus steal guide hands on to the pet book
		Assert.True(PetGuide.isValidStep(4, (int)PetGuideSign.Carry));
		Global.userData.uid = 1002;
		Assert.Equal(0, PetGuide.GetGuideStep(4)); // another player on this phone has no step

		Global.userData.uid = 1001;
		Pet.Feed(4);
		// Feeding pet 4 clears its step at once, before any reply; no feed reply is queued here.
		Assert.Equal(0, PetGuide.GetGuideStep(4));
	}

	[Fact]
	public void EntranceShowsOnceTheRosterIsBackWithItsBadges()
	{
		server.Reply("petNew/list/", PetList);
		// The entrance is tested in the Playing state with the main UI visible.
		Global.gameStatus = GameStatus.Playing;
		Global.mainUIVisible = true;
		MainCamera();
		PetCameras(); // the seahorse drawn on the button
		// Model 5 is registered for the pet cameras to draw.
		PetModelPrefab<Starfish>(5);
		PetEntrancePrefab();

		LoadPets();
		// The entrance shows only after LoadPets has brought the roster back.
		Assert.True(EngineHost.RunUntil(() => UIPetEntrance.visible));
		Transform button = UIPetEntrance.btn;
		Assert.True(button.gameObject.activeInHierarchy);
		// The icon's texture comes from the pet cameras set up above.
		Assert.NotNull(button.parent.FindChild("Icon").GetComponent<RawImage>().texture);
		Assert.True(button.parent.FindChild("newIcon").gameObject.activeSelf); // pets 1 and 4 not looked at yet
		Assert.True(button.parent.FindChild("up").gameObject.activeSelf);      // pet 4's level-up is affordable
	}

	[Fact]
	public void DetailPageShowsThePetAndItsFeedButtonFillsTheEnergyBar()
	{
		server.Reply("petNew/list/", PetList);
		server.Reply("petNew/feed/", "{\"_d\":{\"ret\":0,\"heart\":2,\"lv\":2,\"mp\":10,\"time\":0}}");
		// TopTips sets up the tip that the second feed press shows on the canvas.
		TopTips();
		RectTransform canvas = CanvasSingleton.GetCanvas();
		LoadPets();
		UIPetDetail detail = BuildDetail();
		Text energy = detail.transform.FindChild("energyText").GetComponent<Text>();
		// One step lets the page start before Show is called.
		EngineHost.Step();

		detail.Show(4); // what UIPet.Go2Detail does for a card's click
		Assert.True(UIPetDetail.isShowing);
		// Pet 4's lv 2 and upLv 100 appear as text, and its energy as "5/10".
		Assert.Equal("2", detail.transform.FindChild("titleLevel").GetComponent<Text>().text);
		Assert.Equal("100", detail.transform.FindChild("cost/lvUpConsume").GetComponent<Text>().text);
		Assert.Equal("5/10", energy.text);
		Assert.Equal(1, PlayerPrefs.GetInt("PetNew10014")); // no longer "new"
		// The feed button is pressed only once Global.locked is clear.
		EngineHost.RunUntil(() => !Global.locked);

		detail.OnBtnFeedClick();
		Assert.True(EngineHost.RunUntil(() => PetAddEnergyEffect.isPlaying)); // the reply's hearts fly into the pet
		Assert.Equal("4", Assert.Single(server.Requests, r => r.Cgi == "petNew/feed/").Form["_id"]);
		// The bar reaches "10/10" only after the effect has finished.
		Assert.True(EngineHost.RunUntil(() => energy.text == "10/10" && !PetAddEnergyEffect.isPlaying, 300));

		detail.OnBtnFeedClick(); // full: a tip, no request
		EngineHost.Step();
		Assert.Single(server.Requests, r => r.Cgi == "petNew/feed/");
		// The second press only shows a TopTip on the canvas.
		Assert.True(canvas.GetComponentInChildren<TopTip>().gameObject.activeSelf);
	}

	[Fact]
	public void LockedPetInTheSkillRowShowsHowToUnlockIt()
	{
		// Pet 6 has only id, rare, isType and type, so it is not owned.
		server.Reply("petNew/list/", PetList); // pet 6 not owned yet
		SkillSelectorPrefabs();
		// The unlock tip prefab: a container with a CanvasGroup and a box with name, title, skill
		// and unlock Texts and a Go button. Its layout elements are set as arrays.
		Prefab("PetSkill/UI_PetUnlockTip", root =>
		{
			root.AddComponent<Button>(); // the dark background closes the tip
			Transform box = Node("box", Node("container", root.transform, typeof(CanvasGroup)).transform).transform;
			Node("name", box, typeof(Text));
			Node("btnGo", box, typeof(Button));
			UIPetUnlockTip tip = root.AddComponent<UIPetUnlockTip>();
			Set(tip, "leTitle", new[] { Node("title", box, typeof(Text), typeof(LayoutElement)).GetComponent<LayoutElement>() });
			Set(tip, "leContent", new[] { "skill", "unlock" }.Select(n => Node(n, box, typeof(Text), typeof(LayoutElement)).GetComponent<LayoutElement>()).ToArray());
		});
		LoadPets();
		// Show is given Pet.attackShows, which here holds only pet 6.
		CoroutineProxy.Start(UISkillSelector.Show(Pet.attackShows.ToArray()));
		Assert.True(EngineHost.RunUntil(() => UISkillSelector.active));
		Shown<UISkillSelector>().transform.FindChild("icon").GetComponent<Button>().onClick.Invoke(); // no pet ready: the row opens on a tap
		Assert.True(EngineHost.RunUntil(() => UISkillSelector.GetOptionByID(6) != null));

		UISkillSelector.GetOptionByID(6).GetComponent<Button>().onClick.Invoke();
		// The tip fades in: it counts as shown once its container's alpha passes 0.99.
		Assert.True(EngineHost.RunUntil(() => Shown<UIPetUnlockTip>() != null
			&& Shown<UIPetUnlockTip>().transform.FindChild("container").GetComponent<CanvasGroup>().alpha > 0.99f));
		Assert.False(Shown<UIPetUnlockTip>().transform.FindChild("container/box/btnGo").gameObject.activeSelf); // the shark has no "Go"
		// The tip sends nothing; the only requests are roster loads.
		Assert.Empty(server.Requests.FindAll(r => r.Cgi != "petNew/list/"));
	}

	[Fact]
	public void AbilityIconTapShowsItsDescriptionUnderTheIcon()
	{
		var carryEffects = new List<object>();
		EventCenter.AddListener("PetCarryEffect", e => carryEffects.Add(e));
		Prefab("Pet/UI_PetPropDesc", root =>
			Set(root.AddComponent<UIPetPropDesc>(), "_content", Node("Text", root.transform, typeof(Text)).GetComponent<Text>()));
		GameObject icon = new GameObject("Ability", typeof(RectTransform), typeof(Image), typeof(Button), typeof(UIPetPropBtn));
		// The icon's world position is what the description is placed against.
		icon.transform.position = new Vector3(3, 4, 0);
		// One step lets the icon's UIPetPropBtn start before it is clicked.
		EngineHost.Step();

		icon.GetComponent<Button>().onClick.Invoke();
		Assert.True(EngineHost.RunUntil(() => carryEffects.Count > 0));
		UIPetPropDesc desc = Shown<UIPetPropDesc>();
		Assert.True(EngineHost.RunUntil(() => desc.transform.localScale == Vector3.one)); // it pops up
		Assert.Equal(new object[] { false }, carryEffects); // the carry sockets' effects pause under it
		// The description is placed at the icon's x, 3, to three decimals.
		Assert.Equal(3f, desc.transform.position.x, 3);
	}

	[Fact]
	public void StarfishRepairsTheOwnIslandsDamagedBuildingOnceTheGameIsPlaying()
	{
		// the own island 1: building 2 at level 1, half destroyed (as IslandTests builds it)
		Global.userData.maxIslandId = 2;
		// Island 1's island and UI bundles are named here and loaded below, before the island is
		// created.
		AssetBundleManager.islandAssets[1] = new IslandAsset { islandId = 1, islandAssetBundle = "island_1", uiIslandAssetBundle = "uiisland_1" };
		// Five building slots; only the second has hp 0.5. That is index 1 of buildingHps.
		Global.islandData.Parse(JsonMapper.ToObject("{\"uid\":1001,\"planet\":{\"cur_planet\":1,\"building\":[{\"lv\":1,\"hp\":1},{\"lv\":1,\"hp\":0.5},{\"lv\":0,\"hp\":1},{\"lv\":0,\"hp\":1},{\"lv\":0,\"hp\":1}]}}"));
		MainCamera();
		LoadBundle("island_1");
		LoadBundle("uiisland_1");
		Island island = new GameObject("SelfIsland", typeof(Island), typeof(IslandController)).GetComponent<Island>();
		Global.selfIsland.data = Global.islandData;
		Assert.True(EngineHost.RunUntil(() => Island.IsIslandLoaded(1)));
		Assert.True(Run(island.CreatIsland()));
		// The damaged building is named "2_1_1".
		Assert.Equal("2_1_1", island.GetBuilding(1).name);
		PetModelPrefab<Starfish>(5);
		// BuildingRepair is registered as an empty object.
		EngineHost.RegisterAsset("Prefabs/Island/BuildingRepair", new GameObject("BuildingRepair"));

		CoroutineProxy.Start(Pet.RepairSelfIsland(JsonMapper.ToObject("{\"2\":[0.5,1]}"))); // the login reply's "repair"
		// The condition is never true, so this runs a fixed 30 steps without asserting.
		EngineHost.RunUntil(() => false, 30);
		Assert.Equal(0.5f, Global.islandData.buildingHps[1]); // not before the island is on screen
		// Playing is the status the repair waits for.
		Global.gameStatus = GameStatus.Playing;

		// The building is replaced by one named "2_1_0", and that object is active.
		Assert.True(EngineHost.RunUntil(() => island.GetBuilding(1) != null && island.GetBuilding(1).name == "2_1_0" && island.GetBuilding(1).activeSelf));
		Assert.Equal(1f, Global.islandData.buildingHps[1]);
		// Model 5's instance, "5(Clone)", is removed after the repair.
		Assert.True(EngineHost.RunUntil(() => GameObject.Find("5(Clone)") == null, 200)); // the starfish leaves
	}

	[Fact]
	public void DetailPagesLevelUpButtonSendsThePetAndShowsTheNewLevelAfterTheBurst()
	{
		server.Reply("petNew/list/", PetList);
		// Unlike the feed reply, this one sets mp 5 and raises the cost to upLv 150 and fish to
		// 400.
		server.Reply("petNew/upGrade/", "{\"_d\":{\"ret\":0,\"lv\":3,\"mp\":5,\"maxMP\":12,\"sp\":4,\"nextSp\":5,\"upLv\":150,\"fish\":400,\"rate\":12,\"nextRate\":14,\"time\":60}}");
		LoadPets();
		UIPetDetail detail = BuildDetail();
		// the stats' rows sit in the masked viewport of the scroll view under updateInfo
		GameObject scroll = Node("Scroll", detail.transform.FindChild("updateInfo"), typeof(ScrollRect));
		RectTransform viewport = scroll.GetComponent<ScrollRect>().viewport = (RectTransform)Node("Viewport", scroll, typeof(RectMask2D)).transform;
		// SetParent with false keeps each row's local layout inside the viewport.
		foreach (string line in new[] { "line1", "line2" }) detail.transform.FindChild(line).SetParent(viewport, false);
		// The two level-up effects are registered: lvUpEn as an empty object, and lvUp with its
		// main, hit and three moving children.
		Prefab("Prefabs/Pet/Effect/lvUpEn", new GameObject("lvUpEn"));
		Prefab("Prefabs/Pet/Effect/lvUp", root =>
		{
			PetLvUpEffect effect = root.AddComponent<PetLvUpEffect>();
			effect.mainEffect = Node("main", root);
			effect.hit = Node("hit", root);
			effect.movings = new[] { 0, 1, 2 }.Select(i => Node("moving" + i, root).transform).ToArray();
		});
		var clicks = new List<object>();
		// Only PetRawImg events whose Hashtable has a "click" key are counted, by the pet's id.
		EventCenter.AddListener("PetRawImg", e => { if (((Hashtable)e).ContainsKey("click")) clicks.Add(((Hashtable)e)["id"]); });
		EngineHost.Step();
		detail.Show(4);
		Text level = detail.transform.FindChild("titleLevel").GetComponent<Text>();
		EngineHost.RunUntil(() => !Global.locked);

		detail.transform.FindChild("btnLvUp").GetComponent<Button>().onClick.Invoke();
		Assert.True(EngineHost.RunUntil(() => clicks.Count > 0, 300)); // the burst reaches the pet, which plays its click motion
		Assert.Equal("4", Assert.Single(server.Requests, r => r.Cgi == "petNew/upGrade/").Form["_id"]);
		// When the burst reaches the pet, the title still shows the old level, 2.
		Assert.Equal("2", level.text);
		// The new level 3 shows only later, once the page is unlocked again.
		Assert.True(EngineHost.RunUntil(() => level.text == "3" && !Global.locked, 300));
		Assert.Equal("150", detail.transform.FindChild("cost/lvUpConsume").GetComponent<Text>().text);
		Assert.Equal(400, Global.userData.fishCount);
	}

	[Fact]
	public void SharkAssistantPeeksOnTheMapAndItsTapOpensTheAssistantPanel()
	{
		// Island 2 in the Playing state, with the camera on the map.
		Global.islandData.islandId = 2;
		Global.gameStatus = GameStatus.Playing;
		MainCamera().status = CameraStatus.Map;
		// A canvas with modal and underUI layers, where the shark gets placed.
		GameObject canvas = Node("Canvas", null, typeof(Canvas), typeof(CanvasGroup));
		GameCanvas layers = canvas.AddComponent<GameCanvas>();
		layers.modal = Node("Modal", canvas);
		canvas.SetActive(true);
		layers.underUI = Part<CanvasLayer>(canvas, "UnderUI");
		Prefab("Main/SharkAssistant", root => root.AddComponent<SharkAssistant>().animator = root.AddComponent<Animator>());
		Prefab("Main/UIAssistant", root => root.AddComponent<UIAssistant>().popup = FadePopup(root));
		List<object> windows = Listen("WindowChange");
		// what LoginController runs after login
		Assert.True(Run((IEnumerator)typeof(SharkAssistant).GetMethod("Init", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null)));
		SharkAssistant shark = SharkAssistant.mInstance;
		EngineHost.Step();
		Assert.True(shark.animator.GetBool("Show1"));
		// The shark is parented to the underUI layer's adaptive transform.
		Assert.Same(layers.underUI.adaptive, shark.transform.parent);

		shark.Click();
		Assert.True(EngineHost.RunUntil(() => UIAssistant.visible));
		// Opening the panel raises exactly one WindowChange, whose BackInfo names the panel's
		// instance.
		Assert.Equal("UIAssistant(Clone)", ((BackInfo)Assert.Single(windows)).name);
		EngineHost.Step();
		Assert.False(shark.animator.GetBool("Show1")); // it hides under its own panel
	}

	// The pet book (Pet bundle): UI_Pet with its card list, carry sockets, fish and heart counters and detail page; and its card.
	internal static void PetBookPrefabs()
	{
		Prefab("Pet/UI_PetCard", root =>
		{
			// The RectMask2D on the card's root is there for the energy light.
			root.AddComponent<RectMask2D>(); // the energy light's mask
			UIPetCard card = root.AddComponent<UIPetCard>();
			Set(card, "rawImg", Node("rawImg", root, typeof(RawImage)).transform);
			Set(card, "energyBar", Node("energyBar", root, typeof(Image)).transform);
			// iconGray is six empty sprite slots.
			Set(card, "iconGray", new Sprite[6]);
			Fill(card);
		});
		Prefab("Pet/UI_Pet", root =>
		{
			FadePopup(root);
			Transform container = Node("Container", root).transform;
			foreach (string side in new[] { "left", "right" })
			{
				// The left and right sides each get a Text and a "+" button; in the book test the
				// left shows fish (500) and the right shows hearts (3).
				Node("Text", Node(side, container), typeof(Text));
				Node("+", container.FindChild(side), typeof(Button));
			}
			GameObject pets = Node("pets", container, typeof(CanvasGroup));
			Node("row1", Node("rest", pets));
			Node("row2", pets.transform.FindChild("rest"));
			GameObject carry = Node("carry_", pets);
			Node("sockets", carry);
			// The socket is built as a root of its own, registered as "Prefabs/Pet/socket", and
			// set as the carry area's carryPre.
			UIPetCarry socket = Node("socket", null, typeof(Image)).AddComponent<UIPetCarry>();
			Fill(socket);
			Prefab("Prefabs/Pet/socket", socket.gameObject); // the socket prefab the carry area holds
			Set(carry.AddComponent<UIPetCarryArea>(), "carryPre", socket.gameObject);
			UIPets list = pets.AddComponent<UIPets>();
			// The list's effects are three separate root objects: start, line and end.
			Set(list, "effects", new[] { Node("start", null), Node("line", null), Node("end", null) });
			Set(list, "spirits", Node("spirits", pets));
			// The detail page is built inside UI_Pet's Container, so building the book also
			// registers the feeding effect.
			BuildDetail(container.gameObject);
			Fill(root.AddComponent<UIPet>());
		});
	}

	[Fact]
	public void PetBookLoadsTheRosterAndCarriesARestingPetOnAnEmptySocketSentOnClose()
	{
		server.Reply("petNew/list/", PetList);
		// The close reply carries both pets as carried, matching the "1,4" that is sent.
		server.Reply("petNew/status/", "{\"_d\":{\"ret\":0,\"pet\":[{\"id\":1,\"st\":1},{\"id\":4,\"st\":1}]}}");
		MainCamera();
		CommonAssets();
		PetCameras();
		PetModelPrefab<GoldFish>(1);
		PetModelPrefab<Octopus>(4);
		PetBookPrefabs();
		List<object> windows = Listen("WindowChange");

		CoroutineProxy.Start(UIPet.ShowPets()); // the pet entrance's click
		// The book counts as loaded once it is active and has a card for the unowned pet 6.
		Assert.True(EngineHost.RunUntil(() => UIPet.active && UIPet.FindPetCard(6) != null, 300));
		UIPet book = Shown<UIPet>();
		// Opening the book fetches the roster once and raises one WindowChange.
		Assert.Equal("petNew/list/", Assert.Single(server.Requests).Cgi);
		Assert.Single(windows);
		Assert.Equal("500", book.transform.FindChild("Container/left/Text").GetComponent<Text>().text);
		Assert.Equal("3", book.transform.FindChild("Container/right/Text").GetComponent<Text>().text);
		// An unowned pet's card shows "???" as its nick.
		Assert.Equal("???", UIPet.FindPetCard(6).transform.FindChild("nick").GetComponent<Text>().text);
		UIPetCarry[] sockets = book.GetComponentsInChildren<UIPetCarry>();
		Assert.Equal(new[] { 1, 0, -2 }, sockets.Select(c => c.id)); // pet 1 carried, one free socket, one locked

		// Clicking the free socket masks the book while a card is chosen.
		sockets[1].OnClick();
		Assert.True(UIPet.isMask);
		UIPet.FindPetCard(4).OnPointerClick();
		// The card's flight ends with pet 4 in the socket, the mask gone and Global.locked clear.
		Assert.True(EngineHost.RunUntil(() => sockets[1].id == 4 && !UIPet.isMask && !Global.locked, 300)); // pet 4 flies into the socket
		Assert.Equal(new[] { 1, 4 }, Pet.carryList);
		// Still only the roster request: carrying a pet sends nothing until the book closes.
		Assert.Single(server.Requests);

		book.OnClickBtnBack(); // back: the book closes and sends the carried pets
		Assert.True(EngineHost.RunUntil(() => server.Requests.Count == 2 && !Pet.isCarring));
		// The carried pets go out together in _id as "1,4".
		Assert.Equal("1,4", server.Requests[1].Form["_id"]);
		Assert.False(UIPet.active);
	}
	#endregion
}
