using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using LitJson;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The wheel's spin and the pets' roster and level-up, as the game runs them against the server's replies.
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

	readonly LoopbackServer server = new LoopbackServer();
	readonly List<object> events = new List<object>();

	public PetWheelTests()
	{
		EngineHost.Reset();
		EventCenter.RemoveAll();
		Global.Reset();
		Pet.Reset();
		// What GameController.Awake does: the game's request and reply hooks, the base URL pointed at the test's server.
		PlayerPrefs.SetString("User.Language", "English");
		GameObject go = new GameObject("GameController");
		go.SetActive(false);
		GameController controller = go.AddComponent<GameController>();
		HTTP.beforeReqeust = (HTTP.BeforeRequest)Delegate.CreateDelegate(typeof(HTTP.BeforeRequest), controller, "GameHTTPBeforeRequest");
		HTTP.beforeCallback = (HTTP.BeforeCallback)Delegate.CreateDelegate(typeof(HTTP.BeforeCallback), controller, "GameHTTPBeforeCallback");
		new GameObject("MyFriendsMgr").AddComponent<MyFriendsMgr>();
		Global.userData.uid = 1001;
		Global.CgiBaseUrl = server.BaseUrl;
	}

	public void Dispose()
	{
		HTTP.beforeReqeust = null;
		HTTP.beforeCallback = null;
		Pet.Reset();
		EventCenter.RemoveAll();
		EngineHost.Reset();
		Wheel.playing = false;
		server.Dispose();
	}

	static GameObject Node(string name, Transform parent, params Type[] components)
	{
		GameObject go = new GameObject(name, components);
		go.transform.SetParent(parent, false);
		return go;
	}

	static void Field(object target, string name, object value)
	{
		target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
	}

	static string EnergyText(Wheel wheel)
	{
		return wheel.transform.FindChild("EnergyPanel/EnergyMeter/Container/Energy").GetComponent<Text>().text;
	}

	// What the wheel prefab holds for a spin: the Wheel, its rotating body and the prize effects under it.
	static Wheel BuildWheel()
	{
		Global.wheelData.Parse(JsonMapper.ToObject(WheelInfo));
		GameObject root = new GameObject("Wheel");
		root.SetActive(false);
		Wheel wheel = root.AddComponent<Wheel>();
		wheel.buttonContainer = Node("Button", root.transform).transform;

		GameObject body = Node("WheelBody", root.transform);
		Node("Rotate", body.transform, typeof(MeshRenderer));
		wheel.wheelRotate = body.AddComponent<WheelRotate>();
		wheel.wheelRotate.Canvas = Node("Canvas", body.transform, typeof(CanvasGroup)).GetComponent<CanvasGroup>();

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
		effect.Coins = new[] { Node("Coins0", effects.transform), Node("Coins1", effects.transform), Node("Coins2", effects.transform) };
		foreach (GameObject coins in effect.Coins) coins.SetActive(false);

		GameObject panel = Node("EnergyPanel", root.transform);
		Node("Energy", panel.transform, typeof(MeshRenderer));
		GameObject meter = Node("EnergyMeter", panel.transform);
		Transform container = Node("Container", meter.transform).transform;
		Transform extraText = Node("ExtraText", container).transform;
		WheelEnergy energy = meter.AddComponent<WheelEnergy>();
		Field(energy, "energy", Node("Energy", container, typeof(Text)).GetComponent<Text>());
		Field(energy, "nextTime", Node("nextTime", extraText, typeof(Text)).GetComponent<Text>());
		Field(energy, "extra", Node("ExtraSpins", extraText, typeof(Text)).GetComponent<Text>());
		root.SetActive(true);
		return wheel;
	}

	static void LoadPets()
	{
		Pet.LoadDatas();
		Assert.True(EngineHost.RunUntil(() => !Pet.isLoading && Pet.datas.Count > 0));
	}

	#region Wheel
	[Fact]
	public void SpinSendsPlayAndStopsOnTheRepliedSlotWithItsPrize()
	{
		server.Reply("zhuanpan/play/", "{\"_d\":{\"ret\":0,\"data\":{\"rewardId\":2,\"tili\":30,\"money\":10500,\"time\":90}},\"_t\":1500000000}");
		Global.userData.money = 10000;
		EventCenter.AddListener("MoneyChanged", m => events.Add(m));
		Wheel wheel = BuildWheel();
		EngineHost.Step();

		wheel.PlayWheel();
		Assert.True(Wheel.playing);
		Assert.True(EngineHost.RunUntil(() => Global.userData.money == 10500, 3000));

		Assert.Equal("zhuanpan/play/", Assert.Single(server.Requests).Cgi);
		Assert.Equal(324f, wheel.wheelRotate.transform.localEulerAngles.z, 0.5f); // slot 2 under the pointer
		Assert.True(wheel.wheelEffect.Coins[0].activeSelf); // the small coin burst of prize 5
		Assert.Equal(new object[] { 10500L }, events);
		Assert.Equal("30/50", EnergyText(wheel));
		Assert.True(EngineHost.RunUntil(() => !Wheel.playing));
	}

	[Fact]
	public void FailedSpinStopsWithoutPrizeAndGivesTheSpinBack()
	{
		server.Reply("zhuanpan/play/", "Internal error", 500);
		Global.userData.money = 10000;
		Wheel wheel = BuildWheel();
		EngineHost.Step();

		wheel.PlayWheel();
		Assert.True(EngineHost.RunUntil(() => Global.wheelData.energy == 30));
		Assert.True(EngineHost.RunUntil(() => Global.wheelData.energy == 31 && !Wheel.playing, 3000));

		Assert.Single(server.Requests);
		Assert.Equal("31/50", EnergyText(wheel));
		Assert.Equal(10000, Global.userData.money);
		Assert.DoesNotContain(wheel.wheelEffect.Coins, c => c.activeSelf);
	}
	#endregion

	#region Pet
	[Fact]
	public void LevelUpSendsThePetAndAppliesTheReply()
	{
		server.Reply("petNew/list/", PetList);
		server.Reply("petNew/upGrade/", "{\"_d\":{\"ret\":0,\"lv\":3,\"mp\":10,\"maxMP\":12,\"sp\":4,\"nextSp\":5,\"upLv\":150,\"fish\":400,\"rate\":12,\"nextRate\":14,\"time\":60}}");
		EventCenter.AddListener("PetDataChange", e => events.Add(((Hashtable)e)["id"]));
		LoadPets();
		PetData pet = Pet.datas[4];
		Assert.Equal(2, pet.level);

		Pet.LevelUp(4);
		Assert.True(EngineHost.RunUntil(() => events.Count > 0));

		LoopbackServer.Request request = Assert.Single(server.Requests, r => r.Cgi == "petNew/upGrade/");
		Assert.Equal("4", request.Form["_id"]);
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

		Assert.Equal(PetStatus.carry, Pet.datas[1].status);
		Assert.Equal(PetStatus.rest, Pet.datas[4].status);
		Assert.Equal(PetStatus.notOwn, Pet.datas[6].status);
		Assert.Equal(new[] { 1 }, Pet.carryList); // listed once, though the status setter and the roster both add carried pets
		Assert.Equal(new[] { 4 }, Pet.stealShows);
		Assert.Equal(new[] { 6 }, Pet.attackShows); // shown though not owned: its skill button offers the unlock tip
		Assert.Equal(10, Pet.maxLevel);
		Assert.Equal(3, Global.userData.heart);

		Pet.datas[4].status = PetStatus.carry;
		Pet.datas[1].status = PetStatus.rest;
		Assert.Equal(new[] { 4 }, Pet.carryList);
	}

	[Fact]
	public void RosterRefusedByTheServerIsAskedForAgainLater()
	{
		server.Reply("petNew/list/", "{\"_d\":{\"ret\":1}}");
		Pet.LoadDatas();
		Assert.True(EngineHost.RunUntil(() => server.Requests.Count == 1 && !Pet.isLoading));
		Assert.Empty(Pet.datas);
		float refused = Time.time;

		server.Reply("petNew/list/", PetList);
		EngineHost.RunUntil(() => Time.time - refused > 1.9f);
		Assert.Single(server.Requests); // nothing asked before the 2 s back-off
		Assert.True(EngineHost.RunUntil(() => Pet.datas.Count > 0));
		Assert.Equal(2, server.Requests.Count);
	}
	#endregion
}
