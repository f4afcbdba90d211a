/*
 * Drives the dungeon (boss raid) through the real scene and UI code against a loopback server.
 * Each test builds the prefabs it needs from bare nodes, queues canned replies per server path,
 * triggers a button or an EventCenter event, then steps the engine until the expected state shows.
 * The constructor resets the scene manager's statics and the data base. EnterLobby is where every
 * flow starts, and JoinOwnBoss and ShowFriends build on it. Shots go through "DungeonShoot" and
 * "DungeonShellBomb", friends' hits through "DungeonWebsocket", and the server's last request is
 * checked for its path and form fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LitJson;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static GameTestHost;

// The dungeon (boss raid) jobs as the game runs them: the lobby, summoning and joining a boss, the cannon, friends' hits,
// the reward popups and lists, inviting friends, the rules.
[Collection("Engine")]
public class DungeonTests : IDisposable
{
	/// <summary>
	/// The player's own boss "1001_7" has 3000 of 4500 hp left. The lobby shows remain_attack 5 as
	/// the shell count and props_summon 1 over summon_num 2 as "1/2". Tests derive variants by
	/// string Replace, so substrings such as "\"has_reward\":0" and "1001_7" must stay exactly as
	/// written here.
	/// </summary>
	const string Entrance = "{\"_d\":{\"ret\":0,\"data\":{\"my_dungeon\":\"1001_7\",\"hp\":4500,\"remain_hp\":3000,\"remain_attack\":5,"
		+ "\"summon_num\":2,\"props_summon\":1,\"attack_num\":10,\"dungeon_expire\":7200,\"get_call_time\":90,\"call_limit\":1,\"call_num\":0,"
		+ "\"has_reward\":0,\"downTime\":3600,\"reward_tips\":{\"minDamage\":100,\"mDamage\":500,\"reward\":[{\"money\":1000,\"tili\":5},{\"money\":500,\"tili\":0}]},"
		+ "\"attack_info\":{\"perfect\":100,\"min\":50,\"max\":80,\"rage_time\":10,\"attack_num\":20,\"perfect_num\":3}}}}";
	/// <summary>
	/// The join reply ranks Me (uid 1001, 300 damage) above Ann (200). The friend-hit test relies
	/// on Ann moving ahead once another 200 is added.
	/// </summary>
	const string Join = "{\"_d\":{\"ret\":0,\"data\":{\"dungeon_id\":\"1001_7\",\"hp\":4500,\"remain_hp\":3000,\"remain_time\":600,\"attack_num\":10,"
		+ "\"remain_attack\":5,\"first\":0,\"player_list\":[{\"uid\":\"1001\",\"name\":\"Me\",\"damage\":300},{\"uid\":\"2002\",\"name\":\"Ann\",\"damage\":200}]}}}";

	// One server for the class: a new listener's first answer takes long (each test sets the replies it needs).
	static readonly LoopbackServer server = new LoopbackServer();
	/// <summary>
	/// Filled by listeners that some tests add. xUnit builds a new class instance for each test, so
	/// every test starts with an empty list.
	/// </summary>
	readonly List<object> events = new List<object>();

	public DungeonTests()
	{
		GameTestHost.Start(server);
		// The scene manager keeps its asset and object lists, its singleton, its data and its
		// coroutine in statics. Clearing them by reflection keeps one test's lair from being
		// reused in the next.
		Field<IDictionary>(typeof(DungeonSceneManager), "assetList").Clear();
		Field<IDictionary>(typeof(DungeonSceneManager), "objList").Clear();
		foreach (string field in new[] { "mInstance", "mData", "coroutine" }) Set(typeof(DungeonSceneManager), field, null);
		DungeonData.dataBase = new DungeonDataBase();
		UIDungeonRewardGet.isClaim = false;
		// uid 1001 is the "Me" row in the replies and the prefix of the own boss id "1001_7".
		Global.userData.uid = 1001;
		// Texts takes alternating key and text pairs. The three network keys share one text, so
		// every failure tip reads "Bad network".
		Texts("UI.Dungeon.Main.Attack", "Attack", "UI.Dungeon.Main.Summon", "Summon", "UI.Dungeon.Battle.Complete", "Already beaten",
			"Common.badNetworks0", "Bad network", "Common.badNetworks1", "Bad network", "Common.badNetworks2", "Bad network");
		MainCamera();
		LoadingPagePrefab();
		TopTips();
		DungeonPrefabs();
	}

	public void Dispose()
	{
		// Only the unlock test sets extDatas; resetting it here keeps that activity data out of
		// later tests.
		ActivityModule.mInstance.extDatas = null;
		GameTestHost.Clear();
	}

	#region Host
	/// <summary>
	/// Node creates the child with T already attached, and the component is returned so the caller
	/// can assign it to a field.
	/// </summary>
	static T Add<T>(string name, GameObject parent) where T : Component
	{
		return Node(name, parent, typeof(T)).GetComponent<T>();
	}

	// Dungeon/Dungeon (the lair with its manager), its water weed, background and boss, the lobby UI and exit button.
	static void DungeonPrefabs()
	{
		// Components are wired through public fields or, via Set, by private field name, so the
		// strings passed to Set must match the fields the scene code reads.
		GameObject root = Node("Dungeon", null);
		DungeonSceneManager manager = root.AddComponent<DungeonSceneManager>();
		manager.container = Node("Container", root);
		manager.damageDisplay = Node("DamageDisplay", root);
		manager.damageNumber = Node("DamageNumber", root, typeof(Text));
		Add<Image>("Miss", manager.damageNumber).gameObject.SetActive(false);
		manager.cannon = Node("Cannon", root);
		Node("Trail", manager.cannon, typeof(TrailRenderer));
		// The attack controller sits on the cannon node, and the Touch node's
		// DungeonClickController is linked to it; the cannon test presses that touch controller.
		DungeonAttackController controller = manager.cannon.AddComponent<DungeonAttackController>();
		controller.cannonAni = Add<SkeletonGraphic>("CannonAni", manager.cannon);
		Set(controller, "pointer", Node("Pointer", manager.cannon, typeof(Image)).transform);
		Set(controller, "dial", Node("Dial", manager.cannon, typeof(Image)).transform);
		Set(controller, "circle", Node("Circle", manager.cannon, typeof(Image)).transform);
		GameObject shell = Node("Shell", manager.cannon);
		Node("Ball", shell);
		Set(controller, "shell", shell);
		Set(controller, "cannonShootEffect", Node("ShootEffect", manager.cannon));
		Add<DungeonClickController>("Touch", manager.cannon).controller = controller;
		manager.shell = Node("FriendShell", root, typeof(DungeonShellPath));
		manager.selfShell = Node("SelfShell", root);
		Node("Ball", manager.selfShell);
		manager.shellParent = Node("ShellParent", root);
		// Two shell paths, Path0 and Path1, each holding a Target child.
		for (int i = 0; i < 2; i++) Node("Target", Node("Path" + i, manager.shellParent));
		// Each effect node is named after the manager field it fills.
		foreach (string name in new[] { "shellBombEffect", "shellBombPerfectEffect", "friendShellBoomEffect", "bossWeakEffect", "bossLoudEffect", "rageContainer" })
			Set(manager, name, Node(name, root));
		Set(manager, "pointerPeferctEffect", Node("PointerPerfect", root));
		manager.popEffect = Node("Pop", root);
		// Pop0 to Pop2 sit under the pop effect.
		for (int i = 0; i < 3; i++) Node("Pop" + i, manager.popEffect);
		manager.rageImg = Node("Rage", root);
		Add<Image>("Fill", manager.rageImg);
		manager.BossHp = Add<DungeonHpManager>("BossHp", root);
		manager.BossHp.hpObj = Node("Bar", manager.BossHp.gameObject);
		((RectTransform)manager.BossHp.hpObj.transform).sizeDelta = new Vector2(300, 20);
		manager.BossHp.Hp = Add<Text>("Hp", manager.BossHp.gameObject);
		manager.bgShaker = Add<Shaker>("Bg", Node("BgRoot", root));
		manager.shuicaoEnterContainer = Node("Shuicao", root).transform;
		// Prefab stores the built object under its resource path; the following nodes are stored
		// the same way without being attached to the lair.
		Prefab("Dungeon/Dungeon", root);
		Prefab("Dungeon/ShuicaoEnter", Node("ShuicaoEnter", null, typeof(SkeletonGraphic)));
		Prefab("Dungeon/Bg", Node("Bg", null));
		Prefab("Dungeon/Role", Node("Role", null, typeof(SkeletonGraphic)));

		// The lobby UI: the gift animator with its badge child, the summon dialog with three cost
		// nodes, and the status, count and description texts the lobby tests read.
		GameObject ui = Node("UI_DungeonMain", null);
		UIDungeonMain main = ui.AddComponent<UIDungeonMain>();
		GameObject panel = Node("Panel", ui);
		Node("Bottom", panel);
		Node("Rules", panel);
		main.rewardAni = Add<Animator>("Gift", ui);
		Node("Badge", main.rewardAni.gameObject);
		main.summonSuccessEffect = Node("SummonSuccess", ui);
		main.summonBtnEffect = Node("SummonEffect", ui);
		main.dialog = Node("Dialog", ui);
		GameObject dialog = Node("Content", main.dialog);
		Add<Text>("Time", dialog);
		for (int i = 1; i < 4; i++) Node("Cost" + i, dialog);
		main.summonStatus = Add<Text>("Status", ui);
		main.summonNum = Add<Text>("SummonNum", ui);
		main.shellNum = Add<Text>("ShellNum", ui);
		main.summonDesc = Add<Text>("Desc", ui);
		Prefab("Dungeon/UI_DungeonMain", ui);

		// The exit popup whose Click the exit test calls.
		GameObject exit = Node("UI_DungeonExit", null, typeof(UIDungeonExit));
		Node("Button", Node("Panel", exit));
		Prefab("DungeonUI/UI_DungeonExit", exit);
	}

	// DungeonUI/UI_DungeonBattle and its damage row, Dungeon/Perfect and Dungeon/BossWeakEffect.
	static void BattlePrefabs()
	{
		// The ranking row; the battle test collects these rows under the battle list and reads
		// data.name from each.
		GameObject row = Node("UI_DungeonDamageItem", null, typeof(LayoutElement));
		UIDungeonDamageItem item = row.AddComponent<UIDungeonDamageItem>();
		Set(item, "damage", Add<Text>("Damage", row));
		Set(item, "nick", Add<Text>("Nick", row));
		Set(item, "line", Node("Line", row));
		Set(item, "bg", Node("Bg", row));
		Set(item, "cannonIcon", Add<Animator>("Icon", row));
		Prefab("DungeonUI/UI_DungeonDamageItem", row);

		GameObject ui = Node("UI_DungeonBattle", null);
		UIDungeonBattle battle = ui.AddComponent<UIDungeonBattle>();
		GameObject panel = Node("Panel", ui);
		battle.listUI = (RectTransform)Node("List", panel).transform;
		Node("Shells", panel);
		// The list the ranking rows go into is the same transform as listUI.
		battle.list = battle.listUI;
		battle.timeRemainText = Add<Text>("Time", ui);
		battle.shellNum = Add<Text>("ShellNum", ui);
		battle.inviteBtn = Node("Invite", ui);
		Prefab("DungeonUI/UI_DungeonBattle", ui);

		GameObject perfect = Node("Perfect", null);
		// All four texts start inactive, so any text that shows comes from the code under test.
		for (int i = 0; i < 4; i++) Node("Text" + i, perfect).SetActive(false);
		Prefab("Dungeon/Perfect", perfect);
		Prefab("Dungeon/BossWeakEffect", Node("BossWeakEffect", null));
	}

	// The player opens the dungeon (the daily task or activity button) and the entrance reply comes.
	DungeonSceneManager EnterLobby(string entrance = Entrance)
	{
		// The entrance reply is queued before the coroutine runs, because EnterDungeon requests it
		// on its way in.
		server.Reply("dungeon/entrance", entrance);
		// Run drives the coroutine and must return true, which the failed-entrance test expects
		// even when the server refuses.
		Assert.True(Run(DungeonSceneManager.EnterDungeon(0)));
		return DungeonSceneManager.mInstance;
	}
	#endregion

	#region Lobby
	[Fact]
	public void EnteringTheDungeonShowsTheLairWithTheOwnBossAndTheServersCounts()
	{
		DungeonSceneManager manager = EnterLobby();

		// The last request shows the entrance was the only call made on the way in.
		Assert.Equal("dungeon/entrance", server.Requests.Last().Cgi);
		Assert.Equal(CameraStatus.Dungeon, Global.camera.status);
		Assert.False(Global.locked);
		// Shell 5 and summon 1 are the remain_attack and props_summon of Entrance.
		Assert.Equal(5, Global.userData.shell);
		Assert.Equal(1, Global.userData.summon);
		// With a non-empty my_dungeon the boss flies; the summon test blanks the id and expects
		// "sleep".
		Assert.Equal("fly", manager.boss.startingAnimation);
		Assert.True(manager.BossHp.gameObject.activeSelf);
		Assert.Equal("3000/4500", manager.BossHp.Hp.text);
		// The lobby UI is waited for instead of read at once, because it shows up over later
		// frames.
		Assert.True(EngineHost.RunUntil(() => UIDungeonMain.mInstance.visible && UIDungeonMain.mInstance.shellNum.text == "5"));
		Assert.Equal("Attack", UIDungeonMain.mInstance.summonStatus.text);
	}

	[Fact]
	public void AFailedEntranceTakesTheCameraBackAndSaysTheNetworkIsBad()
	{
		// ret -1 is a refusal: the camera goes back to Play, the lock is released and no lobby UI
		// is created.
		server.Reply("dungeon/entrance", "{\"_d\":{\"ret\":-1}}");
		Assert.True(Run(DungeonSceneManager.EnterDungeon(0)));

		Assert.Equal(CameraStatus.Play, Global.camera.status);
		Assert.False(Global.locked);
		Assert.Null(UIDungeonMain.mInstance);
		Assert.True(EngineHost.RunUntil(() => ShownTips().Contains("Bad network")));
	}

	[Fact]
	public void TheExitButtonLeavesTheLairAndShowsTheIslandAgain()
	{
		DungeonSceneManager manager = EnterLobby();
		var mainUI = new List<object>();
		// Records the "notice" flag of each ActivitiesUpdate hashtable.
		EventCenter.AddListener("ActivitiesUpdate", o => events.Add(((Hashtable)o)["notice"]));
		EventCenter.AddListener("UIMainToggle", o => mainUI.Add(o));
		Assert.True(EngineHost.RunUntil(() => UIDungeonMain.mInstance.visible));

		UIDungeonExit.mInstance.Click();
		// Waits for both the camera's return and a UIMainToggle carrying true.
		Assert.True(EngineHost.RunUntil(() => Global.camera.status == CameraStatus.Play && mainUI.Contains(true)));

		// Leaving raises exactly one ActivitiesUpdate, and its notice is false.
		Assert.Equal(new object[] { false }, events);
		Assert.Null(DungeonSceneManager.mInstance);
		Assert.Null(UIDungeonMain.mInstance);
		// An empty id means the lair's data was reset on the way out.
		Assert.Equal(string.Empty, DungeonData.dataBase.id);
	}
	#endregion

	#region Battle
	// The own boss is summoned with a summon stone: the popup's button creates it, the boss wakes up and the battle starts.
	[Fact]
	public void SummoningTheOwnBossCreatesItWakesItAndStartsTheBattle()
	{
		BattlePrefabs();
		GameObject popup = Node("UI_DungeonUseSummon", null);
		UIDungeonUseSummon useSummon = popup.AddComponent<UIDungeonUseSummon>();
		// FadePopup gives the popup the show and hide behaviour that Shown<T> waits for.
		useSummon.popup = FadePopup(popup);
		useSummon.detail = Add<Text>("Detail", popup);
		Prefab("DungeonUI/UI_DungeonUseSummon", popup);
		// With the boss id removed, my_dungeon is empty, so the boss sleeps and Create must summon
		// a new boss instead of joining one.
		DungeonSceneManager manager = EnterLobby(Entrance.Replace("1001_7", string.Empty));
		Assert.Equal("sleep", manager.boss.startingAnimation);
		// "1/2" is props_summon 1 over summon_num 2.
		Assert.True(EngineHost.RunUntil(() => UIDungeonMain.mInstance.summonNum.text == "1/2"));
		// The create reply brings the new id "1001_8" with full hp and props_summon 0.
		server.Reply("dungeon/create", "{\"_d\":{\"ret\":0,\"data\":{\"dungeon_id\":\"1001_8\",\"props_summon\":0,\"hp\":4500,\"remain_hp\":4500,"
			+ "\"remain_time\":3600,\"call_num\":0,\"attack_num\":10,\"remain_attack\":5,\"first\":0}}}");

		UIDungeonMain.mInstance.Create();
		Assert.True(EngineHost.RunUntil(() => Shown<UIDungeonUseSummon>() != null));
		// The popup's button sends dungeon/create; the battle only opens after the boss has woken,
		// hence the limit of 600.
		Shown<UIDungeonUseSummon>().EnterDungeon();
		Assert.True(EngineHost.RunUntil(() => UIDungeonBattle.mInstance != null && UIDungeonBattle.mInstance.show, 600));

		Assert.Equal("dungeon/create", server.Requests.Last().Cgi);
		Assert.Equal("1001_8", DungeonData.dataBase.joinId);
		Assert.Equal("fly", manager.boss.startingAnimation);
		// props_summon 0 in the create reply becomes summon 0, shown as "0/2".
		Assert.Equal(0, Global.userData.summon);
		Assert.Equal("0/2", UIDungeonMain.mInstance.summonNum.text);
		Assert.Equal("4500/4500", manager.BossHp.Hp.text);
	}

	// The own boss is already there: its button joins it, and the battle shows the damage ranking and the shells.
	UIDungeonBattle JoinOwnBoss()
	{
		BattlePrefabs();
		EnterLobby();
		server.Reply("dungeon/join", Join);
		// With my_dungeon set, Create joins the existing boss instead of summoning.
		UIDungeonMain.mInstance.Create();
		Assert.True(EngineHost.RunUntil(() => UIDungeonBattle.mInstance != null && UIDungeonBattle.mInstance.show));
		return UIDungeonBattle.mInstance;
	}

	[Fact]
	public void JoiningTheOwnBossShowsTheDamageRankingAndTheShells()
	{
		UIDungeonBattle battle = JoinOwnBoss();

		LoopbackServer.Request join = server.Requests.Last();
		Assert.Equal("dungeon/join", join.Cgi);
		// The join sends the own boss id as the dungeon_id form field.
		Assert.Equal("1001_7", join.Form["dungeon_id"]);
		Assert.True(battle.inBattle);
		// Rows keep the order of the reply's player_list.
		Assert.Equal(new[] { "Me", "Ann" }, battle.list.GetComponentsInChildren<UIDungeonDamageItem>().Select(i => i.data.name));
		Assert.Equal("5/10", battle.shellNum.text);
		// Opening the battle hides the lobby UI.
		Assert.True(EngineHost.RunUntil(() => !UIDungeonMain.mInstance.visible));
	}

	// The player's first boss: the guide shows the summon and shoot hints in turn, then points at the cannon.
	[Fact]
	public void TheFirstBattleGuidesThePlayerToTheCannon()
	{
		// "{0}" in the summon hint is filled with the boss name text, giving "Summon the octopus".
		Texts("UI.Dungeon.GuideSummon", "Summon the {0}", "UI.Dungeon.BossName", "octopus");
		GameObject ui = Node("DungeonGuide", null);
		DungeonGuide guide = ui.AddComponent<DungeonGuide>();
		guide.click = Node("Click", ui).AddComponent<GuideClick>();
		guide.click.content = Node("Hand", guide.click.gameObject).transform;
		guide.summonGuide = Node("Summon", ui);
		guide.shootGuide = Node("Shoot", ui);
		guide.nextBtn = Node("Next", ui);
		guide.summonText = Add<Text>("Text", guide.summonGuide);
		// The three hints start inactive, so only the guide can show them.
		foreach (GameObject hint in new[] { guide.summonGuide, guide.shootGuide, guide.nextBtn }) hint.SetActive(false);
		Prefab("Guide/DungeonGuide", ui);
		BattlePrefabs();
		EnterLobby();
		// first 1 marks the player's first battle, which starts the guide.
		server.Reply("dungeon/join", Join.Replace("\"first\":0", "\"first\":1"));

		UIDungeonMain.mInstance.Create();
		Assert.True(EngineHost.RunUntil(() => DungeonGuide.guide != null && DungeonGuide.guide.summonGuide.activeSelf));
		Assert.Equal("Summon the octopus", DungeonGuide.guide.summonText.text);
		Assert.True(DungeonGuide.guide.inGuide);
		// The cannon stays hidden while the summon hint is up.
		Assert.False(DungeonSceneManager.mInstance.cannon.activeSelf);
		Assert.True(EngineHost.RunUntil(() => DungeonGuide.guide.shootGuide.activeSelf));
		// The shoot hint is followed by the battle opening, given up to 400 to happen.
		Assert.True(EngineHost.RunUntil(() => UIDungeonBattle.mInstance.show, 400));

		Assert.False(DungeonGuide.guide.inGuide);
		// When the guide ends, its click target is the cannon.
		Assert.Equal(DungeonSceneManager.mInstance.cannon.transform, DungeonGuide.guide.click.target.transform);
		Assert.True(EngineHost.RunUntil(() => DungeonSceneManager.mInstance.cannon.activeSelf));
	}

	/// <summary>
	/// Each row is a reply body, its HTTP status and the tip expected: ret -4 is a boss already
	/// beaten, and an empty 500 reply is a bad network.
	/// </summary>
	[Theory]
	[InlineData("{\"_d\":{\"ret\":-4}}", 200, "Already beaten")]
	[InlineData("", 500, "Bad network")]
	public void AJoinTheServerRefusesStaysInTheLobby(string reply, int status, string tip)
	{
		BattlePrefabs();
		EnterLobby();
		server.Reply("dungeon/join", reply, status);

		UIDungeonMain.mInstance.Create();
		Assert.True(EngineHost.RunUntil(() => ShownTips().Contains(tip)));
		// The predicate never holds, so the engine simply runs to the limit of 30 to let any late
		// change to the battle happen.
		EngineHost.RunUntil(() => false, 30);

		// The battle UI exists but never entered the battle or showed.
		Assert.False(UIDungeonBattle.mInstance.inBattle);
		Assert.False(UIDungeonBattle.mInstance.show);
	}

	/// <summary>
	/// After a shot the boss has 2900 left (100 less than the join's 3000), four shells remain, and
	/// Me's damage is 400, which is 300 plus 100. The weak test replaces the status and weak_time
	/// pair.
	/// </summary>
	const string Attack = "{\"_d\":{\"ret\":0,\"data\":{\"hp\":4500,\"remain_hp\":2900,\"attack_num\":10,\"remain_attack\":4,\"status\":0,\"weak_time\":0,"
		+ "\"player_list\":[{\"uid\":\"1001\",\"name\":\"Me\",\"damage\":400},{\"uid\":\"2002\",\"name\":\"Ann\",\"damage\":200}]}}}";

	// The pointer's zone at release, as DungeonAttackController sends it; the reply comes before the shell lands.
	LoopbackServer.Request Shoot(float zone)
	{
		// The reply is queued before the event, because the shoot event sends dungeon/attack.
		server.Reply("dungeon/attack", Attack);
		EventCenter.Invoke("DungeonShoot", zone);
		// Returns once no attack request is pending, so the reply has been applied when the shell
		// lands.
		Assert.True(EngineHost.RunUntil(() => !DungeonSceneManager.data.IsRequesting(DungeonData.Classify.attack)));
		return server.Requests.Last();
	}

	[Fact]
	public void AShotHitsTheBossWithItsDamageNumberAndTheServersHp()
	{
		UIDungeonBattle battle = JoinOwnBoss();
		DungeonSceneManager manager = DungeonSceneManager.mInstance;

		// 0.884 is the perfect zone, whose damage of 100 shows as "-100".
		Assert.Equal("dungeon/attack", Shoot(0.884f).Cgi);
		// The bomb event carries the zone and the landing position, as a landing shell would send
		// them.
		EventCenter.Invoke("DungeonShellBomb", Utils.Hash("zone", 0.884f, "pos", Vector3.zero));

		Assert.Equal("-100", manager.damageDisplay.GetComponentInChildren<Text>().text);
		Assert.True(manager.perfectController.GetChild(2).gameObject.activeSelf);
		// The hp comes from the reply's remain_hp and not from subtracting the shot's damage
		// locally.
		Assert.Equal("2900/4500", manager.BossHp.Hp.text);
		Assert.Equal("4/10", battle.shellNum.text);
		Assert.Equal(4, Global.userData.shell);
		Assert.True(EngineHost.RunUntil(() => manager.boss.startingAnimation == "hit1"));
	}

	// The damage of the zone (perfect around 0.884, a miss from 0.966 on, else 50 + zone * 30), encoded digit by digit
	// after the shot type 1 and the multiple, and signed with the boss id.
	[Theory]
	[InlineData(0.884f, 100)]
	[InlineData(0.9f, 97)]
	[InlineData(0.5f, 65)]
	[InlineData(0.97f, 0)]
	public void TheShotsDamageFollowsThePointersZoneAndIsSentEncodedAndSigned(float zone, int hurt)
	{
		JoinOwnBoss();

		var form = Shoot(zone).Form;
		// Each sent character is a digit c, and c - '0' indexes the table to get the plain digit
		// back. A non-digit would fall outside the table.
		string plain = new string(form["data"].Select(c => "7650182493"[c - '0']).ToArray());
		// For zone 0.5 and hurt 65 the plain data must start with "1" + "0065" + "01", that is
		// "1006501".
		Assert.StartsWith("1" + hurt.ToString("0000") + "01", plain);
		Assert.Equal("1001_7", form["dungeon_id"]);
		// The sign is the lowercase hex MD5 of the sent data followed by the boss id and a fixed
		// string. Convert.ToHexString returns uppercase, hence ToLowerInvariant.
		byte[] md5 = System.Security.Cryptography.MD5.HashData(System.Text.Encoding.UTF8.GetBytes(form["data"] + "1001_7SIGN_SALT_PLACEHOLDER"));
		Assert.Equal(Convert.ToHexString(md5).ToLowerInvariant(), form["sign"]);
	}

	[Fact]
	public void AFriendsHitFromTheSocketFliesAShellAndReordersTheRanking()
	{
		UIDungeonBattle battle = JoinOwnBoss();
		DungeonSceneManager manager = DungeonSceneManager.mInstance;

		// A friend's attack on the joined boss, carrying damage 200 and 2800 hp left under the key
		// "ramain_hp".
		EventCenter.Invoke("DungeonWebsocket", JsonMapper.ToObject("{\"type\":\"attack\",\"dungeon_id\":\"1001_7\",\"uid\":\"2002\",\"name\":\"Ann\","
			+ "\"damage\":200,\"ramain_hp\":2800,\"status\":0,\"weak_time\":0}"));
		// Waits until the damage number for the hit has been spawned.
		Assert.True(EngineHost.RunUntil(() => manager.damageDisplay.transform.childCount == 1));

		Assert.Equal("-200", manager.damageDisplay.GetComponentInChildren<Text>().text);
		Assert.Equal("2800/4500", manager.BossHp.Hp.text);
		// Ann's 200 plus 200 is 400, above Me's 300, so Ann moves to the top.
		Assert.Equal(new[] { "Ann", "Me" }, battle.list.GetComponentsInChildren<UIDungeonDamageItem>().Select(i => i.data.name));
	}

	[Fact]
	public void AShotWhoseReplyListsFewerPlayersShowsOnlyThem()
	{
		UIDungeonBattle battle = JoinOwnBoss();

		// The reply's player_list keeps only Me; the rows shown must shrink to match it.
		server.Reply("dungeon/attack", Attack.Replace(",{\"uid\":\"2002\",\"name\":\"Ann\",\"damage\":200}", ""));
		EventCenter.Invoke("DungeonShoot", 0.5f);
		Assert.True(EngineHost.RunUntil(() => !DungeonSceneManager.data.IsRequesting(DungeonData.Classify.attack)));
		EventCenter.Invoke("DungeonShellBomb", Utils.Hash("zone", 0.5f, "pos", Vector3.zero));
		EngineHost.Step();

		UIDungeonDamageItem row = Assert.Single(battle.list.GetComponentsInChildren<UIDungeonDamageItem>());
		// The single row shows Me's 400 from the reply.
		Assert.Equal("400", row.transform.FindChild("Damage").GetComponent<Text>().text);
	}

	[Fact]
	public void ASocketHitOnAnotherBossChangesNothing()
	{
		JoinOwnBoss();
		var hits = new List<object>();
		EventCenter.AddListener("DungeonFriendAttack", hits.Add);

		// The hit names "2002_1" while "1001_7" is joined, so it must be ignored.
		EventCenter.Invoke("DungeonWebsocket", JsonMapper.ToObject("{\"type\":\"attack\",\"dungeon_id\":\"2002_1\",\"uid\":\"2002\",\"damage\":200,\"ramain_hp\":100}"));

		Assert.Empty(hits);
		// Both values are still those of the join reply: 3000 hp and Me's 300.
		Assert.Equal(3000, DungeonData.dataBase.joinRemainHp);
		Assert.Equal(300, DungeonData.dataBase.damageList[0].damage);
	}

	[Fact]
	public void WhenTheBattleClockRunsOutTheOwnBossEscapes()
	{
		GameObject popup = Node("UI_DungeonFailed", null);
		UIDungeonFailed failed = popup.AddComponent<UIDungeonFailed>();
		failed.popup = FadePopup(popup);
		failed.detail = Add<Text>("Detail", popup);
		Prefab("DungeonUI/UI_DungeonFailed", popup);
		UIDungeonBattle battle = JoinOwnBoss();

		Assert.True(EngineHost.RunUntil(() =>
		{
			// Setting timeOver to the current time on every check makes the clock read zero
			// however many frames pass.
			Set(battle, "timeOver", NewDays.LocalTimeStamp);
			return UIDungeonFailed.mInstance != null && UIDungeonFailed.mInstance.popup.visible;
		}));
		// An empty id means the escaped boss has been dropped from the data.
		Assert.Equal(string.Empty, DungeonData.dataBase.id);
		Assert.Equal("00:00:00", battle.timeRemainText.text);
	}

	[Fact]
	public void ABattleClockThatRanOutWhileTheGameWasAwayStillLetsTheBossEscape()
	{
		GameObject popup = Node("UI_DungeonFailed", null);
		UIDungeonFailed failed = popup.AddComponent<UIDungeonFailed>();
		failed.popup = FadePopup(popup);
		failed.detail = Add<Text>("Detail", popup);
		Prefab("DungeonUI/UI_DungeonFailed", popup);
		UIDungeonBattle battle = JoinOwnBoss();

		// An end already 5 seconds in the past must still end the battle, not only an end reached
		// while running.
		Set(battle, "timeOver", NewDays.LocalTimeStamp - 5);
		Assert.True(EngineHost.RunUntil(() => UIDungeonFailed.mInstance != null && UIDungeonFailed.mInstance.popup.visible));
		Assert.Equal("00:00:00", battle.timeRemainText.text);
	}

	[Fact]
	public void RejoiningAfterTheLastBattlesClockWouldHaveRunOutStartsANewClock()
	{
		UIDungeonBattle battle = JoinOwnBoss();
		battle.Exit();
		Assert.True(EngineHost.RunUntil(() => !battle.inBattle && UIDungeonMain.mInstance.visible));
		// Without a new clock on rejoin, this stale end would time out the new battle at once.
		Set(battle, "timeOver", NewDays.LocalTimeStamp - 5); // the left battle's end has passed meanwhile
		// Listen collects every DungeonTimeout raised from here on.
		var timeouts = Listen("DungeonTimeout");

		server.Reply("dungeon/join", Join);
		UIDungeonMain.mInstance.Create();
		Assert.True(EngineHost.RunUntil(() => battle.show, 600));
		// Runs the engine to the limit of 30 so that a timeout from the old end would have time to
		// fire.
		EngineHost.RunUntil(() => false, 30);

		Assert.Empty(timeouts);
		// The id survives, so the rejoined boss did not escape.
		Assert.Equal("1001_7", DungeonData.dataBase.id);
	}

	[Fact]
	public void LeavingTheBattleGoesBackToTheLobbyWithTheBossesHp()
	{
		UIDungeonBattle battle = JoinOwnBoss();
		DungeonSceneManager manager = DungeonSceneManager.mInstance;
		Shoot(0.5f);
		EventCenter.Invoke("DungeonShellBomb", Utils.Hash("zone", 0.5f, "pos", Vector3.zero));

		battle.Exit();
		Assert.True(EngineHost.RunUntil(() => !battle.inBattle && UIDungeonMain.mInstance.visible));

		// Leaving clears the joined id and the damage ranking.
		Assert.Equal(string.Empty, DungeonData.dataBase.joinId);
		Assert.Empty(DungeonData.dataBase.damageList);
		Assert.Equal("fly", manager.boss.startingAnimation);
		// The lobby keeps the 2900 hp from the last attack reply.
		Assert.Equal("2900/4500", manager.BossHp.Hp.text);
		Assert.Equal("Attack", UIDungeonMain.mInstance.summonStatus.text);
	}

	// The player holds the cannon down for a while and lets go: the pointer's zone goes to the server as a shot.
	[Fact]
	public void HoldingAndReleasingTheCannonFiresAShot()
	{
		JoinOwnBoss();
		server.Reply("dungeon/attack", Attack);
		DungeonClickController touch = null;
		// Waits for the touch controller to be shown and the battle clock to be running before
		// pressing.
		Assert.True(EngineHost.RunUntil(() => (touch = Shown<DungeonClickController>()) != null
			&& UIDungeonBattle.mInstance.remainTime > 0));

		// null stands in for the pointer event data, which this controller never reads.
		touch.OnPointerDown(null);
		// Holds the button down until the limit of 10 runs out.
		EngineHost.RunUntil(() => false, 10);
		Assert.Equal("press", touch.controller.cannonAni.startingAnimation);
		touch.OnPointerUp(null);
		Assert.True(EngineHost.RunUntil(() => server.Requests.Last().Cgi == "dungeon/attack"));

		Assert.Equal("1001_7", server.Requests.Last().Form["dungeon_id"]);
		// Releasing sends the zone as a shot and the cannon plays "dapao".
		Assert.True(EngineHost.RunUntil(() => touch.controller.cannonAni.startingAnimation == "dapao"));
	}

	[Fact]
	public void AWeakBossTakesDoubleDamageUntilItsWeakTimeEnds()
	{
		JoinOwnBoss();
		DungeonSceneManager manager = DungeonSceneManager.mInstance;
		// status 1 with weak_time 3 makes the boss weak after this shot.
		server.Reply("dungeon/attack", Attack.Replace("\"status\":0,\"weak_time\":0", "\"status\":1,\"weak_time\":3"));
		EventCenter.Invoke("DungeonShoot", 0.5f);
		Assert.True(EngineHost.RunUntil(() => !DungeonSceneManager.data.IsRequesting(DungeonData.Classify.attack)));
		EventCenter.Invoke("DungeonShellBomb", Utils.Hash("zone", 0.5f, "pos", Vector3.zero));
		Assert.True(EngineHost.RunUntil(() => manager.boss.startingAnimation == "weak"));
		// One more frame so the weak effect is active before it is checked.
		EngineHost.Step();

		Assert.True(manager.bossWeakEffect.activeSelf);
		// While weak, damage 65 at zone 0.5 doubles to 130 with multiple 2, so the plain data
		// starts "1" + "0130" + "02".
		Assert.StartsWith("1013002", new string(Shoot(0.5f).Form["data"].Select(c => "7650182493"[c - '0']).ToArray()));
		// Once weak_time is over the boss goes back to "fly" and the effect turns off.
		Assert.True(EngineHost.RunUntil(() => manager.boss.startingAnimation == "fly", 150));
		Assert.False(manager.bossWeakEffect.activeSelf);
	}

	[Fact]
	public void ThreePerfectShotsInARowStartTheRageThatDoublesTheDamage()
	{
		JoinOwnBoss();
		DungeonSceneManager manager = DungeonSceneManager.mInstance;
		// Each shot is followed by its landing, as perfect shots only count once they land.
		for (int i = 0; i < 3; i++)
		{
			Shoot(0.884f);
			EventCenter.Invoke("DungeonShellBomb", Utils.Hash("zone", 0.884f, "pos", Vector3.zero));
		}
		EngineHost.Step();

		Assert.True(manager.rageContainer.activeSelf);
		// In rage, the perfect 100 doubles to 200 with multiple 2: "1" + "0200" + "02".
		Assert.StartsWith("1020002", new string(Shoot(0.884f).Form["data"].Select(c => "7650182493"[c - '0']).ToArray()));
		// Rage ends on its own within the limit of 400.
		Assert.True(EngineHost.RunUntil(() => !manager.rageContainer.activeSelf, 400));
	}
	#endregion

	#region Rewards and friends
	// A row prefab with a size (a virtual list holds such rows).
	static GameObject Row(string name, params Type[] components)
	{
		// The row is built with the given components and then sized to 400 by 100.
		GameObject row = Node(name, null, components);
		((RectTransform)row.transform).sizeDelta = new Vector2(400, 100);
		return row;
	}

	static UIDungeonDamageItem DamageItem(GameObject parent)
	{
		GameObject row = Node("DamageItem", parent, typeof(LayoutElement));
		UIDungeonDamageItem item = row.AddComponent<UIDungeonDamageItem>();
		// The Text children are named after the fields, which is why the reward test finds the
		// row's name under "nick".
		foreach (string name in new[] { "damage", "nick" }) Set(item, name, Add<Text>(name, row));
		Set(item, "line", Node("Line", row));
		Set(item, "bg", Node("Bg", row));
		return item;
	}

	static void RewardGetPrefab()
	{
		GameObject ui = Node("UI_DungeonRewardGet", null);
		UIDungeonRewardGet get = ui.AddComponent<UIDungeonRewardGet>();
		get.popup = FadePopup(ui);
		get.detail = Node("Detail", ui);
		get.detailRequestFailed = Node("Failed", ui);
		get.toggle = Add<Toggle>("Share", ui);
		get.list = Node("Props", ui);
		// Two prop images and two count texts; the reward tests expect only the first prop shown
		// for a dungeongun reward.
		get.propImg = new[] { Add<Image>("Prop0", get.list), Add<Image>("Prop1", get.list) };
		get.shoptext = new[] { Add<Text>("Count0", ui), Add<Text>("Count1", ui) };
		get.detailList = Node("DetailList", ui);
		get.damageItem = DamageItem(ui).gameObject;
		Prefab("DungeonUI/UI_DungeonRewardGet", ui);
	}

	[Fact]
	public void TheOwnKilledBossesRewardIsShownOnEntryAndClaimed()
	{
		RewardGetPrefab();
		// dungeon_info tells of a killed own boss "1001_6" with a reward of 3 dungeongun, which is
		// shown on entry.
		server.Reply("dungeon/entrance", Entrance.Replace("\"has_reward\":0", "\"has_reward\":0,\"dungeon_info\":{\"dungeon_id\":\"1001_6\","
			+ "\"damage\":900,\"rank\":1,\"status\":1,\"hp\":4500,\"reward\":{\"dungeongun\":3}}"));
		// The detail reply fills the popup's damage ranking, and the reward reply answers the
		// claim made on hide.
		server.Reply("dungeon/detail", "{\"_d\":{\"ret\":0,\"data\":[{\"uid\":\"1001\",\"name\":\"Me\",\"damage\":900}]}}");
		server.Reply("dungeon/reward", "{\"_d\":{\"ret\":0,\"data\":{\"dungeongun\":3}}}");
		EventCenter.AddListener("DailyTaskRecord", o => events.Add(((Hashtable)o)["id"]));

		// Started rather than run to its end; the test steps the engine until the popup's detail
		// is up.
		CoroutineProxy.Start(DungeonSceneManager.EnterDungeon(0));
		UIDungeonRewardGet shown = null;
		Assert.True(EngineHost.RunUntil(() => (shown = Shown<UIDungeonRewardGet>()) != null && shown.detail.activeSelf));
		// The detail request names the killed boss "1001_6".
		Assert.Equal("1001_6", server.Requests.Last().Form["dungeon_id"]);
		Assert.Equal("3", shown.shoptext[0].text);
		Assert.Equal(new[] { true, false }, shown.propImg.Select(i => i.gameObject.activeSelf));
		Assert.Equal("Me", shown.detailList.GetComponentInChildren<UIDungeonDamageItem>().transform.FindChild("nick").GetComponent<Text>().text);

		// Hiding the popup claims the reward and records the daily task with id "dungeon".
		shown.Hide();
		Assert.True(EngineHost.RunUntil(() => events.Count > 0));
		Assert.Equal(new object[] { "dungeon" }, events);
		Assert.Equal("dungeon/reward", server.Requests.Last().Cgi);
		Assert.Equal("1001_6", server.Requests.Last().Form["dungeon_id"]);
		// The claim adds 3 to the 5 shells from the entrance: 8.
		Assert.True(EngineHost.RunUntil(() => Global.userData.shell == 8));
	}

	[Fact]
	public void TheKillingShotPlaysTheBossesDeathAndShowsItsReward()
	{
		RewardGetPrefab();
		JoinOwnBoss();
		DungeonSceneManager manager = DungeonSceneManager.mInstance;
		server.Reply("dungeon/detail", "{\"_d\":{\"ret\":0,\"data\":[]}}");
		// remain_hp 0 plus dungeon_info (status 1, 2 dungeongun) makes this shot the kill.
		server.Reply("dungeon/attack", Attack.Replace("\"remain_hp\":2900", "\"remain_hp\":0")
			.Replace("\"status\":0", "\"status\":0,\"dungeon_info\":{\"damage\":3000,\"rank\":1,\"status\":1,\"reward\":{\"dungeongun\":2}}"));
		EventCenter.Invoke("DungeonShoot", 0.884f);
		Assert.True(EngineHost.RunUntil(() => !DungeonSceneManager.data.IsRequesting(DungeonData.Classify.attack)));
		EventCenter.Invoke("DungeonShellBomb", Utils.Hash("zone", 0.884f, "pos", Vector3.zero));

		Assert.True(EngineHost.RunUntil(() => manager.boss.startingAnimation == "dead"));
		// The dead boss's hp bar is hidden.
		Assert.False(manager.BossHp.gameObject.activeSelf);
		UIDungeonRewardGet shown = null;
		Assert.True(EngineHost.RunUntil(() => (shown = Shown<UIDungeonRewardGet>()) != null && shown.detail.activeSelf));
		// The detail for the reward popup is asked for the joined boss "1001_7".
		Assert.Equal("1001_7", server.Requests.Last().Form["dungeon_id"]);
		Assert.Equal("2", shown.shoptext[0].text);
	}

	[Fact]
	public void TheAssistRewardListShowsWhomThePlayerHelpedAndClaimsARow()
	{
		// The row text fills {0} with the friend's name and {1} with the boss name.
		Texts("UI.Dungeon.RewardList.Reward", "{0} beat the {1}", "UI.Dungeon.BossName", "octopus");
		GameObject row = Row("UI_DungeonRewardItem");
		row.AddComponent<UIDungeonRewardItem>().text = Add<Text>("Text", row);
		Prefab("DungeonUI/UI_DungeonRewardItem", row);
		GameObject ui = Node("UI_DungeonRewardList", null);
		UIDungeonRewardList rewards = ui.AddComponent<UIDungeonRewardList>();
		rewards.popup = FadePopup(ui);
		rewards.loading = Node("Loading", ui);
		rewards.noReward = Node("NoReward", ui);
		rewards.noRewardText = Add<Text>("NoRewardText", ui);
		rewards.list = List(ui);
		Prefab("DungeonUI/UI_DungeonRewardList", ui);
		// has_reward 1 makes the gift badge, the first child of rewardAni, active in the lobby.
		EnterLobby(Entrance.Replace("\"has_reward\":0", "\"has_reward\":1"));
		Assert.True(UIDungeonMain.mInstance.rewardAni.transform.GetChild(0).gameObject.activeSelf);
		// Ann's boss "2002_3", which the player helped beat, is the one reward row.
		server.Reply("dungeon/rewards", "{\"_d\":{\"ret\":0,\"data\":[{\"uid\":\"2002\",\"name\":\"Ann\",\"damage\":300,\"dungeon_id\":\"2002_3\",\"result\":{\"money\":100}}]}}");
		server.Reply("dungeon/reward", "{\"_d\":{\"ret\":0,\"data\":{\"dungeongun\":1}}}");

		UIDungeonMain.mInstance.RewardList();
		UIDungeonRewardItem item = null;
		Assert.True(EngineHost.RunUntil(() => (item = Shown<UIDungeonRewardItem>()) != null));
		Assert.Equal("Ann beat the octopus", item.text.text);
		// Claiming the row sends dungeon/reward for "2002_3" and adds its 1 dungeongun to the 5
		// shells: 6.
		item.Get();
		Assert.True(EngineHost.RunUntil(() => Global.userData.shell == 6));

		Assert.Equal("2002_3", server.Requests.Last().Form["dungeon_id"]);
		// With no reward left, the badge turns off.
		Assert.False(UIDungeonMain.mInstance.rewardAni.transform.GetChild(0).gameObject.activeSelf);
	}

	static void FriendPrefabs()
	{
		GameObject row = Row("UI_DungeonFriendItem");
		UIDungeonFriendItem item = row.AddComponent<UIDungeonFriendItem>();
		item.headimg = Node("Head", row, typeof(Image)).AddComponent<HeadImage>();
		// Four empty sprite slots for the friend rows.
		item.sp = new Sprite[4];
		item.userName = Add<Text>("Name", row);
		item.msg = Add<Text>("Msg", row);
		item.timeText = Add<Text>("Time", row);
		item.success = Add<Image>("Stamp", row);
		item.hp = Add<DungeonHpManager>("Hp", row);
		item.hp.hpObj = Node("Bar", item.hp.gameObject);
		item.hp.Hp = Add<Text>("Text", item.hp.gameObject);
		item.btn = Node("Join", row);
		item.detailBtn = Node("Detail", row);
		item.beFight = Add<Image>("Fought", row);
		Prefab("DungeonUI/UI_DungeonFriendItem", row);
		GameObject ui = Node("UI_DungeonFriendList", null);
		UIDungeonFriendList list = ui.AddComponent<UIDungeonFriendList>();
		list.popup = FadePopup(ui);
		list.tip = Add<Text>("Tip", ui);
		list.inviteItem = Node("InviteItem", ui).transform;
		list.connectItem = Node("ConnectItem", ui).transform;
		list.detail = Node("Detail", ui);
		list.detailList = Node("DetailList", ui);
		list.damageItem = DamageItem(ui).gameObject;
		list.listPart = Node("ListPart", ui);
		list.listIsEmptyPart = Node("Empty", ui);
		list.listIsEmptyText = Add<Text>("EmptyText", ui);
		list.loading = Node("Loading", ui);
		// The list sits in the list part, and its ScrollRect content is the container that rows
		// and the invite item go into.
		list.list = List(list.listPart);
		list.listContainer = list.list.GetComponent<ScrollRect>().content;
		Prefab("DungeonUI/UI_DungeonFriendList", ui);
		// CommonAssets adds shared assets the friend rows use.
		CommonAssets();
	}

	UIDungeonFriendItem[] ShowFriends(string reply)
	{
		FriendPrefabs();
		EnterLobby();
		server.Reply("dungeon/friends", reply);
		UIDungeonMain.mInstance.ShowFriend();
		return ShownFriends();
	}

	static UIDungeonFriendItem[] ShownFriends()
	{
		// Returns once the list or the empty part is showing, then runs 5 more frames so the rows
		// can be created.
		Assert.True(EngineHost.RunUntil(() => UIDungeonFriendList.mInstance != null
			&& (UIDungeonFriendList.mInstance.listPart.activeSelf || UIDungeonFriendList.mInstance.listIsEmptyPart.activeSelf)));
		EngineHost.RunUntil(() => false, 5);
		// FindObjectsOfType makes no promise of order, so callers sort names or pick rows by name.
		return UnityEngine.Object.FindObjectsOfType<UIDungeonFriendItem>();
	}

	/// <summary>
	/// Ann's boss is alive with 1500 of 4500 left and already fought (has_fight 1); Bob's has
	/// status -1 and no remain_hp.
	/// </summary>
	const string Friends = "{\"_d\":{\"ret\":0,\"data\":[{\"uid\":\"2002\",\"name\":\"Ann\",\"dungeon_id\":\"2002_3\",\"hp\":4500,\"remain_hp\":1500,"
		+ "\"percent\":33,\"status\":0,\"remain_time\":600,\"has_fight\":1},{\"uid\":\"3003\",\"name\":\"Bob\",\"dungeon_id\":\"3003_1\",\"hp\":4500,\"status\":-1}]}}";

	[Fact]
	public void TheFriendsBossesListShowsEachBossWithItsHpOrItsEnd()
	{
		UIDungeonFriendItem[] rows = ShowFriends(Friends);

		Assert.Equal(new[] { "Ann", "Bob" }, rows.Select(r => r.userName.text).OrderBy(n => n));
		UIDungeonFriendItem ann = rows.Single(r => r.userName.text == "Ann"), bob = rows.Single(r => r.userName.text == "Bob");
		Assert.Equal("1500/4500", ann.hp.Hp.text);
		// A live boss shows the join button and the fought mark, and hides the detail button.
		Assert.True(ann.btn.activeSelf && ann.beFight.gameObject.activeSelf && !ann.detailBtn.activeSelf);
		// An ended boss shows only the detail button and no hp bar.
		Assert.True(bob.detailBtn.activeSelf && !bob.btn.activeSelf && !bob.hp.gameObject.activeSelf);
	}

	// A message that a friend's boss died opens the dungeon with the friends' list on top.
	[Fact]
	public void EnteringFromAFriendsBossMessageOpensTheFriendsList()
	{
		FriendPrefabs();
		server.Reply("dungeon/entrance", Entrance);
		// Both replies are queued before entering, because the friends' list is requested during
		// the entry.
		server.Reply("dungeon/friends", Friends);

		CoroutineProxy.Start(DungeonSceneManager.EnterDungeon(400));

		Assert.Equal(new[] { "Ann", "Bob" }, ShownFriends().Select(r => r.userName.text).OrderBy(n => n));
	}

	[Fact]
	public void WithNoFriendsInTheGameTheListOffersToInviteThem()
	{
		// ret 1 with an empty list gives the empty state.
		ShowFriends("{\"_d\":{\"ret\":1,\"data\":[]}}");

		UIDungeonFriendList list = UIDungeonFriendList.mInstance;
		Assert.True(list.inviteItem.gameObject.activeSelf);
		// The invite item is moved into the list's container.
		Assert.Equal(list.listContainer, list.inviteItem.parent);
		Assert.True(list.listIsEmptyPart.activeSelf);
		Assert.False(list.listPart.activeSelf);
	}

	[Fact]
	public void JoiningAFriendsBossFromTheListStartsThatBattle()
	{
		BattlePrefabs();
		UIDungeonFriendItem ann = ShowFriends(Friends).Single(r => r.userName.text == "Ann");
		// The join reply names Ann's boss "2002_3".
		server.Reply("dungeon/join", Join.Replace("1001_7", "2002_3"));

		ann.JoinOthers();
		Assert.True(EngineHost.RunUntil(() => UIDungeonBattle.mInstance != null && UIDungeonBattle.mInstance.show));

		Assert.Equal("2002_3", server.Requests.Last().Form["dungeon_id"]);
		Assert.Equal("2002_3", DungeonData.dataBase.joinId);
		// The friends' popup closes once the battle is up.
		Assert.True(EngineHost.RunUntil(() => !UIDungeonFriendList.mInstance.popup.gameObject.activeSelf));
		EngineHost.Step();
		// In a friend's battle the invite button stays off.
		Assert.False(UIDungeonBattle.mInstance.inviteBtn.activeSelf);
	}

	[Fact]
	public void TheListsWeChatAndQQInvitesGoToTencent()
	{
		Global.platform = Platform.Tencent;
		ShowFriends("{\"_d\":{\"ret\":1,\"data\":[]}}");
		// TencentInvites collects each invite sent to the platform.
		List<string> invites = TencentInvites();

		UIDungeonFriendList.mInstance.InviteWeiXin();
		UIDungeonFriendList.mInstance.InviteQQ();

		// Each of the two buttons sends exactly one invite.
		Assert.Equal(2, invites.Count);
	}

	// DungeonUI/UI_DungeonInvite, the friends to call for help, and its row.
	static void InvitePrefabs()
	{
		GameObject row = Row("UI_DungeonInviteItem");
		UIDungeonInviteItem item = row.AddComponent<UIDungeonInviteItem>();
		item.toggle = Add<Toggle>("Toggle", row);
		// The name node also carries VIPName, which the row uses with its text.
		item.userName = Node("Name", row, typeof(Text), typeof(VIPName)).GetComponent<Text>();
		item.col = new Color[2];
		Prefab("DungeonUI/UI_DungeonInviteItem", row);
		GameObject ui = Node("UI_DungeonInvite", null);
		UIDungeonInvite invite = ui.AddComponent<UIDungeonInvite>();
		invite.popup = FadePopup(ui);
		invite.list = Node("List", ui);
		invite.connectFbItem = Node("Connect", ui);
		invite.loading = Node("Loading", ui);
		invite.NoFriend = Node("NoFriend", ui);
		// NoFriend starts hidden, so only the invite popup can show it.
		invite.NoFriend.SetActive(false);
		invite.toggle = Add<Toggle>("All", ui);
		Prefab("DungeonUI/UI_DungeonInvite", ui);
		CommonAssets();
	}

	[Fact]
	public void WithNobodyToCallTheTencentInviteGoesToQQOrWeChat()
	{
		Global.platform = Platform.Tencent;
		InvitePrefabs();
		UIDungeonBattle battle = JoinOwnBoss();
		server.Reply("dungeon/inviteList", "{\"_d\":{\"ret\":0,\"data\":[]}}");
		battle.InviteFriend();
		// Waits until the invite list has been requested and the loading indicator is gone.
		Assert.True(EngineHost.RunUntil(() => UIDungeonInvite.mInstance != null && server.Requests.Last().Cgi == "dungeon/inviteList" && !Global.loadingActive));
		Assert.True(UIDungeonInvite.mInstance.NoFriend.activeSelf);
		List<string> invites = TencentInvites();

		UIDungeonInvite.mInstance.InviteTencent();

		// With nobody to call, one platform invite goes out.
		Assert.Single(invites);
	}

	[Fact]
	public void CallingFriendsForHelpInvitesTheTickedOnes()
	{
		Texts("UI.Dungeon.InviteFriend.Success", "Invited", "UI.Dungeon.InviteFriend.Island", "No island yet");
		InvitePrefabs();
		UIDungeonBattle battle = JoinOwnBoss();
		// Ann has an island (planet 1) and Bob has none (planet 0), so only Ann's toggle starts
		// on.
		server.Reply("dungeon/inviteList", "{\"_d\":{\"ret\":0,\"data\":[{\"uid\":\"2002\",\"name\":\"Ann\",\"planet\":1,\"version\":1},"
			+ "{\"uid\":\"3003\",\"name\":\"Bob\",\"planet\":0,\"version\":1}]}}");
		server.Reply("dungeon/invite", "{\"_d\":{\"ret\":0}}");

		battle.InviteFriend();
		Assert.True(EngineHost.RunUntil(() => UIDungeonInvite.mInstance != null && UIDungeonInvite.mInstance.list.transform.childCount == 2));
		Assert.Equal("1001_7", server.Requests.Last().Form["dungeon_id"]);
		UIDungeonInviteItem[] items = UIDungeonInvite.mInstance.list.GetComponentsInChildren<UIDungeonInviteItem>();
		Assert.Equal(new[] { true, false }, items.Select(i => i.toggle.isOn));
		// Clicking Bob's row shows the no-island tip instead of ticking it.
		items[1].Click();
		Assert.True(EngineHost.RunUntil(() => ShownTips().Contains("No island yet")));

		UIDungeonInvite.mInstance.Invite();
		Assert.True(EngineHost.RunUntil(() => ShownTips().Contains("Invited")));
		LoopbackServer.Request request = server.Requests.Last();
		Assert.Equal("dungeon/invite", request.Cgi);
		// Only the ticked uid is sent, and "all" is sent as "all".
		Assert.Equal("2002", request.Form["list"]);
		Assert.Equal("all", request.Form["all"]);
	}

	[Fact]
	public void TheRulesKeepEachRowsTextWhenTheFreeSummonCountdownRefreshes()
	{
		// Each rules text uses numbered placeholders the rules popup fills; the countdown rows
		// read a time such as "00:01:..".
		Texts("UI.Dungeon.Rules.tip0", "Summon costs {1}", "UI.Dungeon.Rules.tip1", "Free summon in {4}",
			"UI.Dungeon.Rules.rewardtip0", "A boss stays {3} h, next free one in {4}", "UI.Dungeon.Rules.rewardtip1", "Rewards: {1}{2}");
		GameObject detail = Node("UI_DungeonDetailItem", null);
		Add<Text>("Index", detail);
		Add<Text>("Text", detail);
		Prefab("DungeonUI/UI_DungeonDetailItem", detail);
		GameObject title = Node("UI_DungeonDetailTittleItem", null);
		Add<Text>("Text", title);
		Prefab("DungeonUI/UI_DungeonDetailTittleItem", title);
		GameObject ui = Node("UI_DungeonRules", null);
		UIDungeonRules rules = ui.AddComponent<UIDungeonRules>();
		rules.popup = FadePopup(ui);
		rules.list = Node("List", ui);
		Prefab("DungeonUI/UI_DungeonRules", ui);
		EnterLobby();

		UIDungeonMain.mInstance.ShowRules();
		// Reads the texts of every row under the rules list at the moment it is called.
		Func<string[]> rows = () => Shown<UIDungeonRules>().list.GetComponentsInChildren<Text>().Select(t => t.text).ToArray();
		Assert.True(EngineHost.RunUntil(() => Shown<UIDungeonRules>() != null && rows().Contains("Summon costs 2")));
		Assert.Contains(rows(), r => r.StartsWith("A boss stays 2 h, next free one in 00:01:"));
		// Runs the engine until the limit of 75 so the countdown refreshes before the rows are
		// read again.
		EngineHost.RunUntil(() => false, 75);

		// The non-countdown row keeps its text after the refresh, and both countdown rows still
		// start as expected.
		Assert.Contains("Summon costs 2", rows());
		Assert.Contains(rows(), r => r.StartsWith("Free summon in 00:01:"));
		Assert.Contains(rows(), r => r.StartsWith("A boss stays 2 h, next free one in 00:01:"));
	}

	[Fact]
	public void TheLockedDungeonSaysAtWhichLevelItOpens()
	{
		Texts("UI.Dungeon.Unlock.detail", "Opens at level {0}");
		GameObject ui = Node("UI_DungeonUnlock", null);
		UIDungeonUnlock unlock = ui.AddComponent<UIDungeonUnlock>();
		unlock.popup = FadePopup(ui);
		unlock.text = Add<Text>("Text", ui);
		Prefab("DungeonUnlock/UI_DungeonUnlock", ui);
		// The "dungeon" activity opens at level 12, which fills {0} in the unlock text.
		ActivityModule.mInstance.extDatas = new Dictionary<string, ExtData> { { "dungeon", new ExtData(JsonMapper.ToObject("{\"id\":\"dungeon\",\"open\":12}")) } };
		EventCenter.AddListener("ActivitiesUpdate", o => events.Add(((Hashtable)o)["notice"]));

		Assert.True(Run(UIDungeonUnlock.Init()));

		Assert.Equal("Opens at level 12", Shown<UIDungeonUnlock>().text.text);
		// Showing the unlock popup raises one ActivitiesUpdate with notice false.
		Assert.Equal(new object[] { false }, events);
	}
	#endregion
}
