/*
 * Drives the attack, steal, target-list, wanted-list and gold-mine flows end to end through the
 * engine, with a LoopbackServer answering each request path. The constructor starts the host,
 * gives the player uid 1001, island 1 and 5000 money, and records every AttackStatus, StealStatus
 * and daily-task id the game publishes. Each test queues its server replies and registers the
 * prefabs the game will load. It then fires the same events or clicks the player would, and steps
 * frames with Run until a condition holds. Finally it checks the recorded requests, statuses and
 * UI text. Dispose resets the shared static state, and the Engine collection keeps xUnit from
 * running these tests in parallel with others in that collection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static GameTestHost;

// The attack, steal, target list, wanted list and gold mine sign jobs as the game runs them: the wheel's event, the
// island building click, the list item and skill buttons, the server's reply.
[Collection("Engine")]
public class AttackTests : IDisposable
{
	/// <summary>
	/// The wheel's default target, uid 2002, has five building slots with levels 2, 1, 0, 0, 0, and
	/// the select panel offers no button for a level-0 slot. AimWithTargets inserts Targets just
	/// before the final brace, so the revenge and friend lists become extra keys of this same
	/// object.
	/// </summary>
	const string FireTarget = "{\"uid\":2002,\"name\":\"Pirate\",\"cur_pic\":3,\"fbpic\":\"\",\"planet\":{\"cur_planet\":1,\"star\":7,\"shield\":0,"
		+ "\"building\":[{\"lv\":2,\"hp\":1},{\"lv\":1,\"hp\":1},{\"lv\":0,\"hp\":1},{\"lv\":0,\"hp\":1},{\"lv\":0,\"hp\":1}]}}";
	// The fire target's revenge list (a wanted outlaw, then a foe who attacked twice) and friends (the foe is one).
	const string Targets = ",\"revenge\":{\"tongji_reward\":{\"money\":700},\"tongji\":[{\"uid\":3003,\"name\":\"Outlaw\",\"srcname\":\"Bob\",\"srcuid\":4004}],"
		+ "\"list\":[{\"uid\":5005,\"name\":\"Foe\",\"attackCount\":2}]},\"friend\":[{\"uid\":6006,\"name\":\"Pal\"},{\"uid\":5005,\"name\":\"Foe\"}]";
	/// <summary>
	/// The reply to userplanet/get/ for a chosen target: an island whose first two buildings are
	/// level 1, so button 0 becomes clickable once it loads.
	/// </summary>
	const string Planet = "{\"_d\":{\"ret\":0,\"planet\":{\"cur_planet\":1,\"star\":3,\"building\":[{\"lv\":1,\"hp\":1},{\"lv\":1,\"hp\":1},{\"lv\":0,\"hp\":1},{\"lv\":0,\"hp\":1},{\"lv\":0,\"hp\":1}]}}}";
	/// <summary>
	/// The standard attack reply: money 6000 is the new balance against the 5000 start, and reward
	/// 1000 shows as "$1,000" in the result text. Tests Replace the shield value or splice a pet
	/// entry in before "reward".
	/// </summary>
	const string Hit = "{\"_d\":{\"ret\":0,\"shield\":0,\"hp\":0.5,\"money\":6000,\"reward\":1000,\"siteuid\":\"0\"},\"_t\":1500000000}";
	/// <summary>
	/// One stealInfo entry; tests copy it with Replace to change the name, set king to true (its
	/// only "false") or set the money to 800 (its only "300").
	/// </summary>
	const string StealInfo = "{\"king\":false,\"money\":300,\"name\":\"Ann\",\"cur_flag\":1,\"cur_pic\":2,\"fbpic\":\"\"}";

	/// <summary>
	/// xUnit builds a new instance for each test, so each test gets its own server and empty record
	/// lists; the server is disposed last in Dispose.
	/// </summary>
	readonly LoopbackServer server = new LoopbackServer();
	readonly List<AttackStatus> attackStatus = new List<AttackStatus>();
	readonly List<StealStatus> stealStatus = new List<StealStatus>();
	/// <summary>
	/// Holds only the "id" of each DailyTaskRecord hashtable, so a successful attack records
	/// "attack" and a steal records "steal".
	/// </summary>
	readonly List<object> dailyTasks = new List<object>();

	/// <summary>
	/// Runs before every test body; the listeners must be added before any event is fired, or the
	/// first statuses would go unrecorded.
	/// </summary>
	public AttackTests()
	{
		GameTestHost.Start(server);
		Global.userData.uid = 1001;
		Global.userData.maxIslandId = 1;
		// The baseline for every money check: a hit replying 6000 moves it from 5000 to 6000, and
		// a failed request leaves it at 5000.
		Global.userData.money = 5000;
		// Island 1 maps to the bundle "island_1", which both scene builders load with LoadBundle.
		AssetBundleManager.islandAssets[1] = new IslandAsset { islandId = 1, islandAssetBundle = "island_1" };
		EventCenter.AddListener("AttackStatus", s => attackStatus.Add((AttackStatus)s));
		EventCenter.AddListener("StealStatus", s => stealStatus.Add((StealStatus)s));
		EventCenter.AddListener("DailyTaskRecord", t => dailyTasks.Add(((Hashtable)t)["id"]));
		MainCamera();
		TopTips();
	}

	/// <summary>
	/// Clears the static fields the tests set (mine data, feed and CDN urls, pet data and carry
	/// list), so the next test starts from their defaults.
	/// </summary>
	public void Dispose()
	{
		GameTestHost.Clear();
		MapGoldData.requestSuccess = false;
		UIMapGold.mapGoldData = null;
		Global.FeedUrl = Global.CdnUrl = null;
		Pet.datas.Clear();
		Pet.carryList.Clear();
		server.Dispose();
	}

	#region Host
	/// <summary>
	/// Steps the engine up to frames times and returns true once done() holds, or false if the
	/// frames run out. Callers wrap it in Assert.True, except for plain waits. On each frame, a
	/// camera still moving toward Attack, Steal, StealSelected or Play gets PauseAnimation with
	/// that end status, so no test waits on a camera flight.
	/// </summary>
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

	/// <summary>
	/// Child i is named "Button" + i and carries Image, Button and T, so index i of the result is
	/// that child's T.
	/// </summary>
	static T[] Buttons<T>(Transform parent, int count) where T : Component
	{
		var buttons = new T[count];
		for (int i = 0; i < count; i++) buttons[i] = Node("Button" + i, parent, typeof(Image), typeof(Button), typeof(T)).GetComponent<T>();
		return buttons;
	}

	// The attack island with its controller, the cannon and shells of Resources/Prefabs/Island, and Attack/AttackSelect.
	static void AttackScene()
	{
		// The outer node is the prefab, and its child of the same name holds the Animation, the
		// bone chain and both effects. The eel test looks this up as
		// "Attack/AttackCannon(Clone)/AttackCannon" under the camera.
		GameObject cannon = Node("AttackCannon", null);
		GameObject model = Node("AttackCannon", cannon.transform, typeof(Animation));
		Node("Bone006", Node("Bone01", Node("Dummy01", model.transform).transform).transform);
		Node("sharkEffect", model.transform);
		Node("electricEffect", model.transform);
		Prefab("Prefabs/Island/AttackCannon", cannon);
		// Both shell kinds get the same components; only the path they are registered under
		// differs.
		foreach (string shell in new[] { "Prefabs/Island/AttackShell", "Prefabs/Island/AttackElecShell" })
			Prefab(shell, Node("Shell", null, typeof(Rigidbody), typeof(BoxCollider), typeof(Autorotation), typeof(Shell)));

		GameObject selectGo = Node("AttackSelect", null);
		AttackSelect select = selectGo.AddComponent<AttackSelect>();
		// Five buttons, one per building slot of the target island, matching the five entries of
		// FireTarget's building array.
		select.buttons = Buttons<IslandButton>(selectGo.transform, 5);
		select.noBuildingTip = Node("Tip", selectGo.transform).transform;
		Prefab("Attack/AttackSelect", selectGo);
		GameObject loading = Node("AttackIslandLoading", null);
		loading.AddComponent<IslandLoading>().text = Node("Text", loading.transform, typeof(Text)).GetComponent<Text>();
		Prefab("Attack/AttackIslandLoading", loading);
		// The HP bar prefab; HpManager's mask is given a child node of its own.
		GameObject hp = Node("HP", null, typeof(CanvasGroup), typeof(HpManager));
		Set(hp.GetComponent<HpManager>(), "mask", Node("Mask", hp.transform).transform);
		Prefab("Hp/HP", hp);
		LoadBundle("island_1");
		LoadBundle("assets/attack");
		LoadBundle("assets/hp");

		GameObject island = new GameObject("AttackIsland");
		island.transform.position = new Vector3(20f, 0f, -20f); // out in the sea before the camera, as the main scene places it
		// The island and its AttackController share one GameObject, which the game reaches through
		// Global.attackIsland.
		island.AddComponent<Island>();
		island.AddComponent<AttackController>();
	}

	// Wheel result "fire" on the loaded attack, then waits for the building buttons.
	static AttackSelect Aim(string fireTarget = FireTarget)
	{
		// The scene must exist before AttackInitialize, since that event is what makes the game
		// use these prefabs and this island.
		AttackScene();
		EventCenter.Invoke("AttackInitialize");
		// A plain wait for half a second of game time; the result is ignored, so the test carries
		// on even if the frames run out first.
		Run(() => Time.time > 0.5f);
		// The event payload is the object {"fireTarget": ...} wrapping the given target JSON.
		EventCenter.Invoke("Attack", JsonMapper.ToObject("{\"fireTarget\":" + fireTarget + "}"));
		AttackSelect select = null;
		// Button 1 is the level-1 building of FireTarget; once it is clickable, the island has
		// loaded and the select panel is ready.
		Assert.True(Run(() => (select = Shown<AttackSelect>()) != null && select.buttons[1].button.interactable));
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
		// Only three slots: the loop below makes four users, and the fourth becomes selectedUser
		// instead of a list entry.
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
		// Fills StealIslandLoading's own loadings array, which must already have three slots, one
		// per island.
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
		// Each prefab registered here is also kept on StealAssets, through which the steal flow
		// reaches it.
		assets.cashKingPanel = Prefab("Steal/CashKingPanel", panel);
		assets.userPanel = Prefab("Steal/StealUserPanel", users);
		assets.islandLoading = Prefab("Steal/StealIslandLoading", loadings);
		assets.stealMoney = Prefab("Steal/StealMoney", money);
		Prefab("Steal/Steal", steal);

		GameObject selectGo = Node("StealSelect", null);
		selectGo.AddComponent<StealSelect>().buttons = Buttons<IslandButton>(selectGo.transform, 3);
		Prefab("Steal/StealSelect", selectGo);
		LoadBundle("island_1");
		LoadBundle("assets/steal");

		// The node starts inactive, so StealController's Awake and OnEnable run only on
		// activation, after all three islands are in its array.
		GameObject go = new GameObject("StealIslands");
		go.SetActive(false);
		StealController controller = go.AddComponent<StealController>();
		for (int i = 0; i < 3; i++)
		{
			controller.islands[i] = new GameObject("StealIsland" + i).AddComponent<Island>();
			controller.islands[i].transform.SetParent(go.transform, false);
			// The islands sit at x 20, 30 and 40, in front of the camera like the attack island.
			controller.islands[i].transform.localPosition = new Vector3(20f + 10f * i, 0f, -20f);
		}
		go.SetActive(true);
	}

	// Wheel result "steal" on the loaded steal islands, then waits for the three island buttons.
	static StealSelect Pick()
	{
		// The scene is built before StealInitialize for the same reason as in Aim.
		StealScene();
		EventCenter.Invoke("StealInitialize");
		Run(() => Time.time > 0.5f);
		var targets = new IslandData[3];
		for (int i = 0; i < 3; i++)
		{
			targets[i] = new IslandData();
			// The three targets are FireTarget with uid 2002 replaced by 3000, 3001 and 3002, the
			// only place that number occurs.
			targets[i].Parse(JsonMapper.ToObject(FireTarget.Replace("2002", (3000 + i).ToString())));
		}
		EventCenter.Invoke("Steal", targets);
		StealSelect select = null;
		// Button 2 is the last island; once it is clickable, all three have loaded.
		Assert.True(Run(() => (select = Shown<StealSelect>()) != null && select.buttons[2].button.interactable));
		return select;
	}
	/// <summary>
	/// A name Text that also carries VIPName, as the header and list items use.
	/// </summary>
	static Text Nick(Transform parent)
	{
		return Node("Nick", parent, typeof(Text), typeof(VIPName)).GetComponent<Text>();
	}

	static Button Button(string name, Transform parent)
	{
		return Node(name, parent, typeof(Image), typeof(Button)).GetComponent<Button>();
	}

	// The active list items, in list order.
	static T[] Items<T>(VirtualList list, int count) where T : Component
	{
		T[] items = null;
		Assert.True(Run(() => (items = list.GetComponentsInChildren<T>()).Length == count));
		Array.Sort(items, (a, b) => a.transform.GetSiblingIndex().CompareTo(b.transform.GetSiblingIndex()));
		return items;
	}

	// Attack/AttackTargetPanel: the target's header, the revenge/friend/random tabs, their list and its item prefab.
	static void TargetPanelPrefab()
	{
		CommonAssets();
		GameObject go = Node("AttackTargetPanel", null, typeof(CanvasGroup));
		AttackTargetPanel panel = go.AddComponent<AttackTargetPanel>();
		GameObject popup = Node("Popup", go.transform);
		FadePopup(popup);
		panel.popup = popup.GetComponent<Popup>();
		GameObject tabs = Node("Tabs", go.transform, typeof(TabGroup));
		panel.tabGroup = tabs.GetComponent<TabGroup>();
		// Tab order matters: index 0 is revenge, 1 is friend and 2 is random, and tests click the
		// tabs by these indices.
		panel.tabGroup.buttons = new[] { Button("Revenge", tabs.transform), Button("Friend", tabs.transform), Button("Random", tabs.transform) };
		AttackLoadAnim anim = tabs.AddComponent<AttackLoadAnim>();
		anim.head = Node("Head", tabs.transform, typeof(CanvasGroup)).GetComponent<CanvasGroup>();
		anim.nick = Node("Nick", tabs.transform);
		anim.loading = Node("Loading", tabs.transform);
		panel.virtualList = List(go.transform);
		panel.scrollRect = panel.virtualList.GetComponent<ScrollRect>();
		panel.inviteItem = Node("Invite", go.transform).AddComponent<InviteListItem>();
		panel.inviteItem.inviteButton = Button("Button", panel.inviteItem.transform);
		panel.connectItem = Node("Connect", go.transform).AddComponent<ConnectListItem>();
		panel.connectItem.connectButton = Button("Button", panel.connectItem.transform);
		panel.closeButton = Button("Close", go.transform);
		panel.tips = Node("Tips", go.transform);
		panel.targetLevel = Label(go.transform);
		panel.targetNick = Nick(go.transform);

		// Each list row is 400 by 100, so the virtual list can size its rows.
		GameObject itemGo = Node("Item", null);
		((RectTransform)itemGo.transform).sizeDelta = new Vector2(400f, 100f);
		AttackTargetListItem item = itemGo.AddComponent<AttackTargetListItem>();
		// Four action buttons per row; the tests check 0 (off for the current cannon target), 1
		// (shown for a foe) and 3 (shown for a wanted entry).
		item.buttons = new Button[4];
		for (int i = 0; i < 4; i++) item.buttons[i] = Button("Button" + i, itemGo.transform);
		item.buttonSprites = new Sprite[4];
		item.spImages = new Sprite[2];
		item.btnIcon = Node("Icon", itemGo.transform, typeof(Image));
		item.news = Label(itemGo.transform);
		item.nick = Nick(itemGo.transform);
		item.level = Label(itemGo.transform);
		item.count = Label(itemGo.transform);
		item.empty = Node("Empty", itemGo.transform, typeof(Image)).GetComponent<Image>();
		item.head = Node("Head", itemGo.transform, typeof(Image), typeof(HeadImage)).GetComponent<HeadImage>();
		// The registered row prefab is also the panel's itemPrefab, which the virtual list clones.
		panel.itemPrefab = Prefab("Attack/AttackTargetListItem", itemGo);
		Prefab("Attack/AttackTargetPanel", go);
	}

	// Wheel result "fire" whose target comes with the revenge and friend lists; the target panel once it shows.
	static AttackTargetPanel AimWithTargets()
	{
		TargetPanelPrefab();
		// Insert at Length - 1 places Targets before FireTarget's closing brace, adding revenge
		// and friend keys to the same object.
		Aim(FireTarget.Insert(FireTarget.Length - 1, Targets));
		// The panel exists and has the wheel target as its current user.
		Assert.True(Run(() => AttackTargetPanel.mInstance != null && AttackTargetPanel.mInstance.currentTargetUser != null));
		return AttackTargetPanel.mInstance;
	}

	// A popup of the Wanted bundle whose component has a Popup and a content Text.
	static void WantedPopup<T>(string path, Action<T, Popup, Text> set) where T : MonoBehaviour
	{
		// The node is named after T; FadePopup gives it the Popup that the callback wires in along
		// with a new content Text.
		GameObject go = Node(typeof(T).Name, null);
		FadePopup(go);
		set(go.AddComponent<T>(), go.GetComponent<Popup>(), Label(go.transform));
		Prefab(path, go);
		LoadBundle("assets/wanted");
	}

	// Attack/AttackTargetUser: the victim's badge with its shield icon.
	static void TargetUserPrefab()
	{
		GameObject go = Node("AttackTargetUser", null);
		AttackTargetUser user = go.AddComponent<AttackTargetUser>();
		user.container = Node("Container", go.transform).transform;
		user.shield = Node("Shield", user.container).transform;
		user.nick = Label(user.container);
		Prefab("Attack/AttackTargetUser", go);
	}

	// BadGuys/UI_Badman with its week and total lists, and its item BadGuys/UI_BadmanItem.
	static void BadmanPrefabs()
	{
		CommonAssets();
		GameObject go = Node("UI_Badman", null);
		FadePopup(go);
		UIBadman badman = go.AddComponent<UIBadman>();
		badman.popup = go.GetComponent<Popup>();
		GameObject tabs = Node("Tabs", go.transform, typeof(TabGroup));
		badman.tabGroup = tabs.GetComponent<TabGroup>();
		// Two tabs, week then total, matching lists[0] and lists[1] below.
		badman.tabGroup.buttons = new[] { Button("Week", tabs.transform), Button("Total", tabs.transform) };
		badman.loading = Node("Loading", go.transform);
		badman.wantedCount = Label(go.transform);
		badman.icon = Node("Icon", go.transform);
		badman.closeBtn = Button("Close", go.transform);
		badman.empty = Node("Empty", go.transform);
		for (int i = 0; i < 2; i++)
		{
			badman.lists[i] = List(go.transform);
			badman.scrollRects[i] = badman.lists[i].GetComponent<ScrollRect>();
		}
		Prefab("BadGuys/UI_Badman", go);

		GameObject itemGo = Node("UI_BadmanItem", null);
		((RectTransform)itemGo.transform).sizeDelta = new Vector2(400f, 100f);
		BadmanListItem item = itemGo.AddComponent<BadmanListItem>();
		item.nick = Nick(itemGo.transform);
		item.attack = Label(itemGo.transform);
		item.text = Label(itemGo.transform);
		item.btn = Node("Button", itemGo.transform, typeof(Image), typeof(Animator), typeof(Button));
		item.btnIcon = Node("Icon", itemGo.transform, typeof(Image));
		item.head = Node("Head", itemGo.transform, typeof(Image), typeof(HeadImage)).GetComponent<HeadImage>();
		// The level label is assigned by name through Set.
		Set(item, "lv", Label(itemGo.transform));
		Prefab("BadGuys/UI_BadmanItem", itemGo);
		LoadBundle("assets/badguys");
	}
	#endregion

	#region Target list
	[Fact]
	public void TheTargetPanelListsTheWheelTargetThenTheWantedAndTheRevengeAndKeepsAFoeWhoIsAFriendAsRevenge()
	{
		AttackTargetPanel panel = AimWithTargets();
		// 700 comes from the revenge list's tongji_reward money, and hasWanted from its non-empty
		// tongji list.
		Assert.Equal(700, Global.userData.wantedMoney);
		Assert.True(AttackTargetPanel.hasWanted);

		panel.tabGroup.buttons[0].onClick.Invoke();
		// The revenge tab lists the wheel target first, then each tongji entry, then the revenge
		// list: Pirate, Outlaw, Foe.
		AttackTargetListItem[] items = Items<AttackTargetListItem>(panel.virtualList, 3);
		Assert.Equal(new[] { "Pirate", "Outlaw", "Foe" }, Array.ConvertAll(items, i => i.nick.text));
		Assert.Equal(new[] { "Looks like an easy target.", "Wanted by Bob", "Attacked your island!" }, Array.ConvertAll(items, i => i.news.text));
		Assert.False(items[0].buttons[0].interactable); // already the cannon's target
		// Only the wanted row shows button 3, and only the foe row shows button 1.
		Assert.True(items[1].buttons[3].gameObject.activeSelf);
		Assert.True(items[2].buttons[1].gameObject.activeSelf);

		panel.tabGroup.buttons[1].onClick.Invoke();
		items = Items<AttackTargetListItem>(panel.virtualList, 2);
		Assert.Equal(new[] { "Pal", "Foe" }, Array.ConvertAll(items, i => i.nick.text));
		// Pal, only in the friend list, gets type 2; Foe, uid 5005, is in both the revenge and
		// friend lists and keeps type 1.
		Assert.Equal(new[] { 2, 1 }, Array.ConvertAll(items, i => i.data.type));
	}

	[Fact]
	public void ChoosingAFoeLoadsItsIslandAndTheShotNamesItsTabAndType()
	{
		// Replies are queued before Aim so they are ready when the click sends the request.
		server.Reply("userplanet/get/", Planet);
		server.Reply("userweapon/attack/", Hit);
		AttackTargetPanel panel = AimWithTargets();
		AttackSelect select = Shown<AttackSelect>();

		panel.tabGroup.buttons[0].onClick.Invoke();
		// The third revenge row is Foe; button 1 chooses it as the new target.
		Items<AttackTargetListItem>(panel.virtualList, 3)[2].buttons[1].onClick.Invoke();
		// Waits for Foe's island (the Planet reply) to load, with its first level-1 building
		// clickable.
		Assert.True(Run(() => Global.attackIsland.data != null && Global.attackIsland.data.uid == 5005 && select.buttons[0].button.interactable));
		Assert.Equal("5005", Assert.Single(server.Requests, r => r.Cgi == "userplanet/get/").Form["puid"]);
		Assert.Equal("Foe", panel.targetNick.text);

		select.buttons[0].button.onClick.Invoke();
		// __money takes the replied 6000 as soon as the reply arrives, while money follows once
		// the shell lands.
		Assert.True(Run(() => Global.userData.__money == 6000));
		LoopbackServer.Request request = Assert.Single(server.Requests, r => r.Cgi == "userweapon/attack/");
		Assert.Equal("5005", request.Form["puid"]);
		// The building sent is the button index plus one: button 0 goes out as id 1. The revenge
		// tab goes out as tab 1 and the foe's type as type 1, where the plain wheel target sends 0
		// and 0.
		Assert.Equal("1", request.Form["id"]);
		Assert.Equal("1", request.Form["tab"]);
		Assert.Equal("1", request.Form["type"]);
	}

	// ret 0: claimed; 1: no longer wanted; -1: the server fails (a bad network: the entry stays)
	[Theory]
	[InlineData(0)]
	[InlineData(1)]
	[InlineData(-1)]
	public void AWantedTargetIsClaimedFirstAndDroppedFromTheListWhenNoLongerWanted(int ret)
	{
		// A 500 status makes the request fail at the network level rather than return a ret code.
		if (ret < 0) server.Reply("tongji/get/", "Internal error", 500);
		else server.Reply("tongji/get/", "{\"_d\":{\"ret\":" + ret + "}}");
		server.Reply("userplanet/get/", Planet);
		// The error popup that reports a target who is no longer wanted.
		WantedPopup<UIWantedError>("Wanted/UI_Wanted_Error", (e, popup, text) => { e.popup = popup; e.content = text; });
		AttackTargetPanel panel = AimWithTargets();

		panel.tabGroup.buttons[0].onClick.Invoke();
		// The second revenge row is Outlaw, the wanted entry; button 3 claims it.
		Items<AttackTargetListItem>(panel.virtualList, 3)[1].buttons[3].onClick.Invoke();
		// The loading overlay is already up on the click itself, before any reply.
		Assert.True(Global.loadingActive);
		Assert.True(Run(() => !Global.loadingActive));
		LoopbackServer.Request request = Assert.Single(server.Requests, r => r.Cgi == "tongji/get/");
		// The claim names the player who posted the order (Bob, 4004) and the wanted player
		// (Outlaw, 3003).
		Assert.Equal("4004", request.Form["srcuid"]);
		Assert.Equal("3003", request.Form["dstuid"]);

		if (ret == 0)
		{
			// When the claim succeeds, Outlaw's island loads as a wanted target: type 3 from the
			// revenge tab, sent as tab 1.
			Assert.True(Run(() => Global.attackIsland.data != null && Global.attackIsland.data.uid == 3003));
			Assert.Equal(3, Global.attackIsland.data.attackTargetType);
			Assert.Equal(1, Global.attackIsland.data.attackTargetTab);
		}
		else if (ret < 0)
		{
			Assert.True(AttackTargetPanel.hasWanted);
			Assert.Equal(3, panel.virtualList.GetComponentsInChildren<AttackTargetListItem>().Length);
			// With no answer, nothing changes: the entry, the wanted flag and the current island
			// all stay.
			Assert.DoesNotContain(server.Requests, r => r.Cgi == "userplanet/get/");
		}
		else
		{
			Assert.True(Run(() => UIWantedError.mInstance != null && UIWantedError.mInstance.content.text != string.Empty));
			Assert.Equal("Outlaw is no longer wanted.", UIWantedError.mInstance.content.text);
			Assert.False(AttackTargetPanel.hasWanted);
			// The rejected entry is removed from the list and the other two rows stay in order.
			Assert.Equal(new[] { "Pirate", "Foe" }, Array.ConvertAll(Items<AttackTargetListItem>(panel.virtualList, 2), i => i.nick.text));
			Assert.DoesNotContain(server.Requests, r => r.Cgi == "userplanet/get/");
		}
	}
	#endregion

	#region Result
	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void TheResultTellsTheDamageAndRewardAndConfirmingOrSharingTakesTheCannonBack(bool share)
	{
		server.Reply("userweapon/attack/", Hit);
		Global.FeedUrl = Global.CdnUrl = server.BaseUrl; // as the login reply sets them
		var shares = new List<object>();
		// Records each FBShare event, with the "fail" result seen when sharing is on.
		EventCenter.AddListener("FBShare", r => shares.Add(r));
		ConfirmPanelPrefab();
		AttackSelect select = Aim();

		select.buttons[1].button.onClick.Invoke();
		ConfirmPanel confirm = null;
		// The result panel shows once the shell has landed.
		Assert.True(Run(() => (confirm = Shown<ConfirmPanel>()) != null && attackStatus.Contains(AttackStatus.Shooted)));
		// The reply's reward of 1000 is formatted with a dollar sign and a thousands separator.
		Assert.Equal("Building damaged! You got $1,000.", confirm.content.text);

		confirm.shareToggle.isOn = share;
		confirm.confirmButton.onClick.Invoke();
		// Waits until the last status recorded is Inactive, after the cannon turns back.
		Assert.True(Run(() => attackStatus[attackStatus.Count - 1] == AttackStatus.Inactive));
		Assert.Equal(new[] { AttackStatus.Shooted, AttackStatus.Backing, AttackStatus.Inactive }, attackStatus.GetRange(attackStatus.Count - 3, 3));
		// The camera is back in Play, and the target panel is gone.
		Assert.Equal(CameraStatus.Play, Global.camera.status);
		Assert.Null(AttackTargetPanel.mInstance);
		Assert.Equal(share ? new object[] { "fail" } : new object[0], shares); // nobody is signed in to Facebook
	}
	#endregion

	#region Wanted list
	[Fact]
	public void TheWantedListPutsWhoWantsMeFirstAndPostsAWantedOrderOnABadGuy()
	{
		// The list reply: one wanted order held, Hunter as the player who posted one against me,
		// and Crook in the week list with 120 attacks.
		server.Reply("tongji/list/", "{\"_d\":{\"ret\":0,\"data\":{\"tongjiling\":1,\"beitongji\":{\"uid\":\"7007\",\"name\":\"Hunter\"},"
			+ "\"list\":{\"week\":[{\"uid\":\"8008\",\"name\":\"Crook\",\"attackCount\":120,\"status\":1}],\"total\":[]}}}}");
		server.Reply("report/unity/", "{\"_d\":{\"ret\":0}}");
		server.Reply("tongji/use/", "{\"_d\":{\"ret\":0,\"tongjiling\":0}}");
		// The order count shown before the list reply arrives; the reply confirms it as 1.
		Global.userData.SetWantedCount(1, false);
		Global.gameStatus = GameStatus.Playing;
		BadmanPrefabs();
		WantedPopup<UIWantedUse>("Wanted/UI_Wanted_Use", (u, popup, text) => { u.popup = popup; u.content = text; });
		IEnumerator Open() { yield return UIBadman.Initialize(); UIBadman.Show(); } // as the menu opens it
		CoroutineProxy.Start(Open());

		UIBadman badman = null;
		Assert.True(Run(() => (badman = Shown<UIBadman>()) != null && server.Requests.Count > 0));
		// The week list shows Hunter first and then each week entry.
		BadmanListItem[] items = Items<BadmanListItem>(badman.lists[0], 2);
		Assert.Equal("tongji/list/", server.Requests[0].Cgi);
		Assert.Equal("1", badman.wantedCount.text);
		Assert.Equal(new[] { "Hunter", "Crook" }, Array.ConvertAll(items, i => i.nick.text));
		Assert.Equal(new[] { "Wants you!", "Wanted" }, Array.ConvertAll(items, i => i.text.text));
		// 120 attacks show as "99+".
		Assert.Equal("99+", items[1].attack.text);

		items[1].OnWantedClick();
		Assert.True(Run(() => UIWantedUse.mInstance != null && UIWantedUse.mInstance.content.text != string.Empty));
		Assert.Equal("Use a wanted order on Crook?", UIWantedUse.mInstance.content.text);
		UIWantedUse.mInstance.OnUseClick();
		// The use reply's tongjiling of 0 becomes the new order count.
		Assert.True(Run(() => Global.userData.wantedCount == 0));
		Assert.Equal("8008", Assert.Single(server.Requests, r => r.Cgi == "tongji/use/").Form["puid"]);
		// Using an order sends two reports, one with type tongji and one with type tongjiling.
		List<string> reports = server.Requests.FindAll(r => r.Cgi == "report/unity/").ConvertAll(r => r.Form["type"]);
		reports.Sort(StringComparer.Ordinal); // sent in the same frame: the server may see either first
		Assert.Equal(new[] { "tongji", "tongjiling" }, reports);
		Assert.Equal("Posted", items[1].text.text);
		// A posted row keeps its button but disables it, so the order cannot be used twice.
		Assert.False(items[1].btn.GetComponent<Button>().enabled);
	}
	#endregion

	#region Shields and pets
	// shield 1: the island's shield (its icon on the victim's badge); 2: the turtle swims up and takes the shell
	[Theory]
	[InlineData(1)]
	[InlineData(2)]
	public void AShieldOrTheTurtleBouncesTheShellAndTheResultSaysTheShieldHeld(int shieldType)
	{
		// Sets the reply's shield to 1 or 2 in place of 0.
		server.Reply("userweapon/attack/", Hit.Replace("\"shield\":0", "\"shield\":" + shieldType));
		ConfirmPanelPrefab();
		TargetUserPrefab();
		// Tagged Island so the shell's trigger treats it as a hit; its Break child's Animator gets
		// the collision flag.
		GameObject shieldGo = Node("ShieldForAttack", null, typeof(BoxCollider), typeof(Shield));
		shieldGo.tag = "Island";
		Node("Break", shieldGo.transform, typeof(Animator));
		Prefab("Prefabs/Island/ShieldForAttack", shieldGo);
		GameObject turtleGo = Node("Turtle", null);
		// The turtle's collider sits on its Model child, also tagged Island, and the turtle is
		// registered as pet prefab 3.
		Node("Model", turtleGo.transform, typeof(Animator), typeof(SphereCollider)).tag = "Island";
		turtleGo.AddComponent<Turtle>();
		Prefab("Prefabs/Pet/3", turtleGo);
		AttackSelect select = Aim();

		select.buttons[1].button.onClick.Invoke();
		Shell shell = null;
		Collider blocker = null;
		// Waits for an active shell whose collider is on. For shield type 1 the blocker is the
		// shield's BoxCollider under the attack island; for type 2 it is the turtle's
		// SphereCollider, once the turtle is shown.
		Assert.True(Run(() => (shell = Array.Find(UnityEngine.Object.FindObjectsOfType<Shell>(), s => s.gameObject.activeInHierarchy && s.colliderEnabled)) != null
			&& (blocker = shieldType == 1 ? Global.attackIsland.GetComponentInChildren<BoxCollider>() : Shown<Turtle>()?.GetComponentInChildren<SphereCollider>()) != null));
		// The replied money is not shown until the shell meets something.
		Assert.Equal(5000, Global.userData.money);
		shell.SendMessage("OnTriggerEnter", blocker); // the engine's part: the shell's trigger meets the shield or the turtle
		ConfirmPanel confirm = null;
		Assert.True(Run(() => (confirm = Shown<ConfirmPanel>()) != null && attackStatus.Contains(AttackStatus.Shooted)));

		Assert.Equal("The shield held. You got $1,000.", confirm.content.text);
		Assert.Equal(6000, Global.userData.money);
		AttackTargetUser badge = Shown<AttackTargetUser>();
		Assert.Equal("Pirate", badge.nick.text);
		// The shield icon on the victim's badge shows for the island shield only, not for the
		// turtle.
		Assert.Equal(shieldType == 1, badge.shield.gameObject.activeSelf);
		if (shieldType == 1) Assert.True(blocker.GetComponentInChildren<Animator>().GetBool("collision"));
	}

	[Fact]
	public void TheElectricEelRidesTheShellAndTheShotSpendsItsEnergy()
	{
		// One pet, id 2, of type fire, with 5 of 10 energy.
		server.Reply("petNew/list/", "{\"_d\":{\"ret\":0,\"heart\":3,\"pet\":[{\"id\":2,\"isType\":1,\"type\":\"fire\",\"lv\":1,\"mp\":5,\"maxMP\":10,\"sp\":3,\"st\":1}]}}");
		// Splices a pet entry with mp 2 into the attack reply, ahead of the reward.
		server.Reply("userweapon/attack/", Hit.Replace("\"reward\"", "\"pet\":{\"mp\":2,\"time\":600},\"reward\""));
		Pet.LoadDatas();
		Assert.True(Run(() => Pet.datas.ContainsKey(2)));
		SkillSelectorPrefabs();
		AttackSelect select = Aim();
		UISkillSelector selector = null;
		// The skill selector shows once the attack is ready and a pet is loaded.
		Assert.True(Run(() => (selector = Shown<UISkillSelector>()) != null && UISkillSelector.active));

		// Option 2 is the pet with id 2.
		selector.OnOptionClick(2);
		Assert.True(UISkillSelector.isUsingElectricEel);
		// Three seconds of game time for the cannon to take the eel skill before firing.
		float loaded = Time.time + 3f;
		Run(() => Time.time > loaded);
		Transform cannon = Global.camera.transform.Find("Attack/AttackCannon(Clone)/AttackCannon");
		Assert.True(cannon.Find("electricEffect").gameObject.activeSelf);
		Assert.False(cannon.Find("sharkEffect").gameObject.activeSelf);
		select.buttons[1].button.onClick.Invoke();
		Assert.True(Run(() => attackStatus.Contains(AttackStatus.Shooted)));

		// A shot with a pet skill sends that pet's id as pid; without a skill, no pid is sent.
		Assert.Equal("2", Assert.Single(server.Requests, r => r.Cgi == "userweapon/attack/").Form["pid"]);
		// The pet's energy drops from 5 to the replied 2.
		Assert.Equal(2, Pet.datas[2].mp);
		Assert.Equal(6000, Global.userData.money);
	}
	[Fact]
	public void TheGoldFishAddsItsExtraToTheStolenMoney()
	{
		// One pet, id 1, of type steal, with 5 of 10 energy.
		server.Reply("petNew/list/", "{\"_d\":{\"ret\":0,\"heart\":3,\"pet\":[{\"id\":1,\"isType\":1,\"type\":\"steal\",\"lv\":1,\"mp\":5,\"maxMP\":10,\"sp\":3,\"st\":1,\"time\":600}]}}");
		// Bob, the second entry, has 300 money, and the via entry adds an extra 300 from pet 1;
		// the new balance is 5600.
		server.Reply("userweapon/steal/", "{\"_d\":{\"ret\":0,\"data\":{\"stealInfo\":[" + StealInfo + "," + StealInfo.Replace("Ann", "Bob") + "," + StealInfo.Replace("Ann", "Cid")
			+ "],\"siteuid\":\"0\",\"king\":false,\"isChanged\":0,\"money\":5600,\"pet\":{\"mp\":2,\"time\":600},\"via\":[{\"t\":\"pet\",\"petId\":1,\"extra\":300}]}}}");
		GameObject fishGo = Node("GoldFish", null);
		Node("Model", fishGo.transform, typeof(Animator));
		fishGo.AddComponent<GoldFish>();
		Prefab("Prefabs/Pet/1", fishGo);
		CommonAssets();
		ConfirmPanelPrefab();
		Pet.LoadDatas();
		Assert.True(Run(() => Pet.datas.ContainsKey(1)));
		SkillSelectorPrefabs();
		StealSelect select = Pick();
		UISkillSelector selector = null;
		Assert.True(Run(() => (selector = Shown<UISkillSelector>()) != null && UISkillSelector.active));

		selector.OnOptionClick(1);
		// Waits until the fish sits under the camera and its effect has stopped playing before
		// stealing.
		Assert.True(Run(() => Global.camera.GetComponentInChildren<GoldFish>() != null && !UISkillSelector.isPlayingEffect));
		select.buttons[1].button.onClick.Invoke();
		ConfirmPanel confirm = null;
		Assert.True(Run(() => (confirm = Shown<ConfirmPanel>()) != null && stealStatus.Contains(StealStatus.Stole)));

		Assert.Equal("1", Assert.Single(server.Requests, r => r.Cgi == "userweapon/steal/").Form["pid"]);
		// Island 1 is Bob's: his 300 plus the pet's extra 300.
		Assert.Equal("You stole $300 + $300 from Bob.", confirm.content.text);
		Assert.Equal(5600, Global.userData.money);
		Assert.Equal(2, Pet.datas[1].mp);
	}

	[Fact]
	public void TheOctopusStealsFromTheCashKingIslandAndSpendsItsEnergy()
	{
		// One pet, id 4, of type cashKing.
		server.Reply("petNew/list/", "{\"_d\":{\"ret\":0,\"heart\":3,\"pet\":[{\"id\":4,\"isType\":1,\"type\":\"cashKing\",\"lv\":1,\"mp\":5,\"maxMP\":10,\"sp\":3,\"st\":1,\"time\":600}]}}");
		// Cid, the third entry, becomes king with 800 money; the new balance is 5800.
		server.Reply("userweapon/steal/", "{\"_d\":{\"ret\":0,\"data\":{\"stealInfo\":[" + StealInfo + "," + StealInfo.Replace("Ann", "Bob") + "," + StealInfo.Replace("Ann", "Cid").Replace("false", "true").Replace("300", "800")
			+ "],\"siteuid\":\"0\",\"king\":false,\"isChanged\":0,\"money\":5800,\"pet\":{\"mp\":2,\"time\":600}}}}");
		PetWheelTests.PetModelPrefab<Octopus>(4);
		Prefab("Steal/CashKingEffect", Node("CashKingEffect", null, typeof(Spine.Unity.SkeletonGraphic)));
		CommonAssets();
		ConfirmPanelPrefab();
		Pet.LoadDatas();
		Assert.True(Run(() => Pet.datas.ContainsKey(4)));
		SkillSelectorPrefabs();
		Pick();
		// Waits for the pet's option to exist and for the selector to be active.
		Assert.True(Run(() => UISkillSelector.GetOptionByID(4) != null && UISkillSelector.active));

		// Clicking the octopus option is enough: no island button is pressed before the steal
		// request goes out.
		UISkillSelector.GetOptionByID(4).GetComponent<Button>().onClick.Invoke();
		ConfirmPanel confirm = null;
		Assert.True(Run(() => (confirm = Shown<ConfirmPanel>()) != null && Global.userData.money == 5800));

		LoopbackServer.Request request = Assert.Single(server.Requests, r => r.Cgi == "userweapon/steal/");
		Assert.Equal("4", request.Form["pid"]);
		Assert.Equal("You robbed the cash king Cid of $800!", confirm.content.text);
		// The steal lands on Cid, the king, whose island is index 2.
		Assert.Equal("Cid", Shown<StealUserPanel>().selectedUser.nick.text);
		Assert.Equal("$800", Global.stealController.islands[2].GetComponentInChildren<StealMoney>().money.text); // the king's island, not the one first sent
		Assert.Equal(2, Pet.datas[4].mp);
	}
	#endregion

	#region Gold mine sign
	[Fact]
	public void TheMineSignGoesOutToSeaWhileALevelUpIsAffordableAndTheMinersWorkUntilTheMineIsFull()
	{
		// The mine reply: level 1 of 5, next level-up cost 3000, and a product cap of 10000.
		server.Reply("mineShell/list/", "{\"_d\":{\"ret\":0,\"nowGrade\":1,\"maxGrade\":5,\"sumProduct\":8640,\"maxProduct\":10000,\"nextUpMoney\":3000,\"getMoney\":100,\"open\":1}}");
		Global.islandData.islandId = 1;
		// The mine sign prefab: a sign by the island (Wood) and one out at sea (WoodOnSea), a
		// digging particle system and one miner.
		GameObject go = Node("Shanbei", null);
		PearlController pearl = go.AddComponent<PearlController>();
		pearl.wood = Node("Wood", go.transform, typeof(Animator));
		Node("Gold", pearl.wood.transform);
		pearl.woodOnsea = Node("WoodOnSea", go.transform, typeof(Animator));
		Node("Sign", pearl.woodOnsea.transform, typeof(BoxCollider));
		pearl.particle = Node("Digging", go.transform, typeof(ParticleSystem)).GetComponent<ParticleSystem>();
		pearl.miners = new[] { Node("Miner", go.transform, typeof(SpriteRenderer)).AddComponent<Miners>() };
		Prefab("MapGold/Shanbei", go);
		LoadBundle("assets/mapgold");

		UIMapGold.InitData(); // as the game does once it starts
		// With 5000 money against a level-up cost of 3000, the sea sign shows and the miners work.
		Assert.True(Run(() => PearlController.pearl != null && PearlController.pearl.woodOnsea.activeSelf));
		Assert.Equal("mineShell/list/", Assert.Single(server.Requests).Cgi);
		Assert.True(PearlController.pearl.wood.activeSelf);
		Assert.True(PearlController.pearl.miners[0].isWork);

		// At 1000, below the 3000 cost, one frame takes the sea sign away.
		Global.userData.money = 1000;
		EngineHost.Step();
		Assert.False(PearlController.pearl.woodOnsea.activeSelf);
		// With curMoney at the 10000 cap, the sea sign is back although money is still below the
		// cost, and the miners stop.
		UIMapGold.mapGoldData.curMoney = 10000;
		EngineHost.Step();
		Assert.True(PearlController.pearl.woodOnsea.activeSelf);
		Assert.False(PearlController.pearl.miners[0].isWork);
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
		// __money changes first; money still shows 5000 until the shell lands.
		Assert.True(Run(() => Global.userData.__money == 6000));
		Assert.Equal(5000, Global.userData.money);
		Assert.True(Run(() => attackStatus.Contains(AttackStatus.Shooted)));
		Assert.Equal(6000, Global.userData.money); // shown once the shell hits

		LoopbackServer.Request request = Assert.Single(server.Requests, r => r.Cgi == "userweapon/attack/");
		Assert.Equal("2002", request.Form["puid"]);
		// Button 1 goes out as id 2, and the plain wheel target sends tab 0 and type 0.
		Assert.Equal("2", request.Form["id"]);
		Assert.Equal("0", request.Form["tab"]);
		Assert.Equal("0", request.Form["type"]);
		Assert.False(request.Form.ContainsKey("pid"));
		Assert.Equal(new object[] { "attack" }, dailyTasks);
		// The full status sequence of one successful shot, from Prepare to Shooted.
		Assert.Equal(new[] { AttackStatus.Prepare, AttackStatus.Ready, AttackStatus.Shooting, AttackStatus.Flying, AttackStatus.Shooted }, attackStatus);
	}

	[Fact]
	public void AttackWhoseRequestFailsTurnsTheCannonBackAndOffersTheBuildingsAgain()
	{
		// The attack request fails with a 500 status.
		server.Reply("userweapon/attack/", "Internal error", 500);
		AttackSelect select = Aim();

		select.buttons[0].button.onClick.Invoke();
		// Waits until a fourth status follows Shooting, which here is Ready again.
		Assert.True(Run(() => attackStatus.Count > 3));
		Assert.True(Run(() => select.buttons[0].button.interactable));

		Assert.Single(server.Requests, r => r.Cgi == "userweapon/attack/");
		// The shot stops after Shooting and goes straight back to Ready; no Flying or Shooted is
		// recorded.
		Assert.Equal(new[] { AttackStatus.Prepare, AttackStatus.Ready, AttackStatus.Shooting, AttackStatus.Ready }, attackStatus);
		// No money and no daily task are recorded for a shot that failed.
		Assert.Equal(5000, Global.userData.__money);
		Assert.Empty(dailyTasks);
	}
	#endregion

	#region Steal
	[Fact]
	public void StealFromAnIslandSendsItsIndexAndAppliesTheRepliedMoney()
	{
		// Bob, the second entry, is king here; the new balance is 5300.
		server.Reply("userweapon/steal/", "{\"_d\":{\"ret\":0,\"data\":{\"stealInfo\":[" + StealInfo + "," + StealInfo.Replace("Ann", "Bob").Replace("false", "true") + ","
			+ StealInfo.Replace("Ann", "Cid") + "],\"siteuid\":\"0\",\"king\":false,\"isChanged\":0,\"money\":5300}},\"_t\":1500000000}");
		StealSelect select = Pick();

		select.buttons[1].button.onClick.Invoke();
		Assert.True(Run(() => stealStatus.Contains(StealStatus.Stole)));

		LoopbackServer.Request request = Assert.Single(server.Requests, r => r.Cgi == "userweapon/steal/");
		// A steal sends the island index itself (button 1 goes out as id 1), where an attack sends
		// the index plus one.
		Assert.Equal("1", request.Form["id"]);
		Assert.False(request.Form.ContainsKey("pid"));
		Assert.Equal(5300, Global.userData.__money);
		Assert.Equal(5300, Global.userData.money);
		Assert.Equal(new object[] { "steal" }, dailyTasks);
		Assert.Equal(new[] { StealStatus.Prepare, StealStatus.Ready, StealStatus.Stealing, StealStatus.Stole }, stealStatus);
		// The stolen-from player shows as the selected user.
		Assert.Equal("Bob", Shown<StealUserPanel>().selectedUser.nick.text);
	}

	[Fact]
	public void StealWhoseRequestFailsOffersTheIslandsAgain()
	{
		// The steal request fails with a 500 status.
		server.Reply("userweapon/steal/", "Internal error", 500);
		StealSelect select = Pick();

		select.buttons[0].button.onClick.Invoke();
		Assert.True(Run(() => stealStatus.Count > 3));
		Assert.True(Run(() => select.buttons[0].button.interactable));

		Assert.Single(server.Requests, r => r.Cgi == "userweapon/steal/");
		// The steal stops after Stealing and goes back to Ready; Stole is never recorded.
		Assert.Equal(new[] { StealStatus.Prepare, StealStatus.Ready, StealStatus.Stealing, StealStatus.Ready }, stealStatus);
		Assert.Equal(5000, Global.userData.__money);
		Assert.Empty(dailyTasks);
	}
	#endregion
}
