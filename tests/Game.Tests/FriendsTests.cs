/*
 * Runs the friends features through the game's own components on a test engine host. Most tests
 * build only the objects a screen reads, queue canned JSON replies per CGI path on a loopback
 * server, and call the entry point a menu or button would. They then step the engine until a
 * condition holds and check the requests sent, the events raised through Listen and the state left
 * behind. The constructor starts a game against the server as player 1001 and takes the friends
 * and chat managers from its controller. Dispose resets the statics that outlive a test, and the
 * xUnit collection keeps these tests from running in parallel with others in it.
 */
using System;
using System.Collections;
using LitJson;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static GameTestHost;

// The friends jobs: the Friends hub (free spins, requests, chats, tabs), Facebook/Tencent invites, recalling lapsed
// friends, the leaderboard and visits, the message center, wanted tokens and the profile; and the rules they rest on.
[Collection("Engine")]
public class FriendsTests : IDisposable
{
	/// <summary>
	/// Self is the signed-in player's uid, set in the constructor. Ann is the friend most tests act
	/// on; her uid also appears as the string "2002" in request forms and in the canned JSON.
	/// </summary>
	const int Self = 1001, Ann = 2002;
	/// <summary>
	/// Ann's entry in a userfriend/list reply. The claim and send tests find her canClaim and
	/// canSend true before acting, so this listing leaves her a spin to claim and one to send.
	/// Unlike the src 1 listing with a siteuid that the Facebook send test uses, it carries no
	/// Facebook id.
	/// </summary>
	const string AnnListed = "{\"uid\":2002,\"name\":\"Ann\",\"src\":2,\"status\":2}";

	/// <summary>
	/// Answers the game's CGI requests with the replies queued by Reply and records each request it
	/// receives in Requests, which the asserts search by Cgi and Form.
	/// </summary>
	readonly LoopbackServer server = new LoopbackServer();
	/// <summary>
	/// Both managers are taken from the GameController the constructor starts, not created by the
	/// tests.
	/// </summary>
	readonly MyFriendsMgr friends;
	readonly MyChatMgr chat;

	public FriendsTests()
	{
		// a fresh game process: no invite singleton left by an earlier test
		Set(typeof(FriendsController), "mInstance", null);
		// The game starts first, because the managers read below are components of the controller
		// it returns. The uid is set right after, so requests and chat messages carry Self.
		GameController controller = GameTestHost.Start(server);
		Global.userData.uid = Self;
		friends = controller.GetComponent<MyFriendsMgr>();
		chat = controller.GetComponent<MyChatMgr>();
		CommonAssets();
		TopTips();
	}

	public void Dispose()
	{
		// The profile test parses steal statistics into Global.tj, so a fresh StatisticsData is
		// put back. The message model, the invite model and the invite singleton are nulled for
		// the same reason.
		Global.tj = new StatisticsData();
		UIMessage.model = null;
		Set(typeof(InviteModel), "mModel", null);
		Set(typeof(FriendsController), "mInstance", null);
		GameTestHost.Clear();
		server.Dispose();
	}

	/// <summary>
	/// Makes a named child with worldPositionStays false, so it takes its place relative to the
	/// parent. Passing active false keeps components added to it from waking until the caller
	/// activates it.
	/// </summary>
	static GameObject Child(GameObject parent, string name, bool active = true)
	{
		GameObject go = new GameObject(name);
		go.SetActive(active);
		go.transform.SetParent(parent.transform, false);
		return go;
	}

	// The wheel's energy counter, which sets the player's energy on "AddEnergy".
	static void BuildWheelEnergy()
	{
		GameObject wheel = new GameObject("Wheel");
		Child(wheel, "Energy").AddComponent<MeshRenderer>();
		// WheelEnergy is added to an inactive object and activated only after its three Text
		// fields are set. Unity runs Awake and OnEnable on activation, so they find the texts in
		// place.
		GameObject go = Child(wheel, "WheelEnergy", false);
		GameObject extraText = Child(Child(go, "Container"), "ExtraText");
		WheelEnergy energy = go.AddComponent<WheelEnergy>();
		Set(energy, "energy", Child(go, "EnergyText").AddComponent<Text>());
		Set(energy, "extra", Child(go, "Extra").AddComponent<Text>());
		Set(energy, "nextTime", Child(extraText, "nextTime").AddComponent<Text>());
		Child(extraText, "ExtraSpins");
		go.SetActive(true);
	}

	/// <summary>
	/// Queues a friend list reply with listed as the list entries and claimed as cur, loads it, and
	/// steps the engine until the manager reports it back. With the default, spinsClaimed starts at
	/// 3. The claim tests expect it to become 4 on success and stay 3 on refusal.
	/// </summary>
	void LoadFriends(string listed, int claimed = 3)
	{
		server.Reply("userfriend/list/", "{\"_d\":{\"ret\":0,\"max\":50,\"cur\":" + claimed + ",\"list\":[" + listed + "]}}");
		friends.LoadSpinsData();
		Assert.True(EngineHost.RunUntil(() => friends.isSpinsBack));
	}

	/// <summary>
	/// FindLast returns the most recent request to cgi, or null if none was sent. Some waits use
	/// that null as their condition.
	/// </summary>
	LoopbackServer.Request LastRequest(string cgi)
	{
		return server.Requests.FindLast(r => r.Cgi == cgi);
	}

	#region Free spins
	[Fact]
	public void ClaimingAFriendsFreeSpinSendsItsRequestAndRaisesEnergyToTheReply()
	{
		// With energy 30 of 50, a reply tili of 35 leaves energy at 35, not 65: the reply's value
		// replaces the energy instead of adding to it.
		Global.wheelData.maxEnergy = 50;
		Global.wheelData.energy = 30;
		BuildWheelEnergy();
		LoadFriends(AnnListed);
		server.Reply("userfriend/get/", "{\"_d\":{\"ret\":0,\"tili\":35}}");
		bool? claimed = null;

		// The callback gets the outcome. The nullable stays null until it runs, so the wait below
		// ends on either answer.
		friends.Claim1Spin(Ann, ok => claimed = ok);
		Assert.True(EngineHost.RunUntil(() => claimed != null));

		Assert.Equal("2002", LastRequest("userfriend/get/").Form["puid"]);
		Assert.True(claimed);
		Assert.Equal(35, Global.wheelData.energy);
		// A successful claim clears Ann's canClaim and raises spinsClaimed from 3 to 4.
		Assert.False(friends.GetFriendByUID(Ann).canClaim);
		Assert.Equal(4, friends.spinsClaimed);
	}

	[Fact]
	public void ARefusedClaimLeavesTheSpinAndTheEnergy()
	{
		Global.wheelData.maxEnergy = 50;
		Global.wheelData.energy = 30;
		LoadFriends(AnnListed);
		// A ret of -3 is a refused claim. No AddEnergy event is raised, Ann keeps her spin to
		// claim, and the count stays at 3.
		server.Reply("userfriend/get/", "{\"_d\":{\"ret\":-3}}");
		var energy = Listen("AddEnergy");
		bool? claimed = null;

		friends.Claim1Spin(Ann, ok => claimed = ok);
		Assert.True(EngineHost.RunUntil(() => claimed != null));

		Assert.False(claimed);
		Assert.Empty(energy);
		Assert.True(friends.GetFriendByUID(Ann).canClaim);
		Assert.Equal(3, friends.spinsClaimed);
	}

	[Fact]
	public void HandlingAllSendsEveryFriendASpinThenClaimsEveryGiftInOneRequestEach()
	{
		Global.wheelData.maxEnergy = 50;
		Global.wheelData.energy = 30;
		BuildWheelEnergy();
		// Ann, with status 2, has a spin to send and one to claim. Cid, with status 1, has had
		// his, so only Ann's uid should reach userfriend/send.
		LoadFriends(AnnListed + ",{\"uid\":3003,\"name\":\"Cid\",\"src\":2,\"status\":1}");
		server.Reply("userfriend/send/", "{\"_d\":{\"ret\":0}}");
		// One get reply covers the claim: succ names Ann and tili 35 becomes the energy. Handling
		// all also leaves her with neither flag set.
		server.Reply("userfriend/get/", "{\"_d\":{\"ret\":0,\"succ\":\"2002\",\"tili\":35}}");
		var tasks = Listen("DailyTaskRecord");
		bool? changed = null;

		friends.HandleAll(c => changed = c);
		Assert.True(EngineHost.RunUntil(() => changed != null));

		Assert.True(changed);
		Assert.Equal("2002", LastRequest("userfriend/send/").Form["puid"]); // Cid has had his spin
		Assert.Equal("2002", LastRequest("userfriend/get/").Form["puid"]);
		Assert.Equal(35, Global.wheelData.energy);
		Assert.Equal(4, friends.spinsClaimed);
		Assert.False(friends.GetFriendByUID(Ann).canSend);
		Assert.False(friends.GetFriendByUID(Ann).canClaim);
		// Handling all records a single daily task, friend_gift, not one per friend.
		Assert.Equal("friend_gift", ((Hashtable)Assert.Single(tasks))["id"]);
	}

	[Fact]
	public void ASpinForAFacebookFriendThatFacebookRefusesIsNotSent()
	{
		// src 1 with a siteuid makes Ann a Facebook friend. No one is signed in to Facebook on the
		// host, so the platform send fails before any server request and her canSend stays true.
		LoadFriends("{\"uid\":2002,\"name\":\"Ann\",\"src\":1,\"siteuid\":\"fb-2002\",\"status\":2}");
		bool? sent = null;

		friends.Send1Spin(Ann, ok => sent = ok);
		Assert.True(EngineHost.RunUntil(() => sent != null));

		Assert.False(sent);
		Assert.DoesNotContain(server.Requests, r => r.Cgi == "userfriend/send/");
		Assert.True(friends.GetFriendByUID(Ann).canSend);
	}
	#endregion

	#region Chat
	[Fact]
	public void SendingAChatMessageRecordsItAndRaisesMyFriendNewMsg()
	{
		LoadFriends(AnnListed);
		var newMsgs = Listen("MyFriendNewMsg");
		var fails = Listen("ChatRequestFail");
		// SetChatingUID picks the personal chat that SendMessagePersonal writes to.
		chat.SetChatingUID(Ann);

		bool sent = chat.SendMessagePersonal("Hello Ann");

		Assert.False(sent); // nobody is logged in to chat: the send fails, and the message shows as failed
		ChatMsg msg = chat.GetLastPersonalMsg(Ann);
		Assert.Equal("Hello Ann", msg.msg);
		Assert.Equal(Self, msg.senderID);
		Assert.NotEqual(YIM.ErrorCode.Success, msg.status);
		// The chat moves to the head of personalChatList. A message of the player's own does not
		// set hasNewChat.
		Assert.Equal(Ann, chat.personalChatList[0].uid);
		Assert.False(chat.hasNewChat);
		Hashtable ht = (Hashtable)Assert.Single(newMsgs);
		Assert.Equal(Ann, ht["uid"]);
		Assert.Equal(true, ht["newChat"]);
		// ChatRequestFail carries the failed message's requestID, which ties the failure event to
		// the stored message.
		Assert.Equal(msg.requestID, Assert.Single(fails));
	}

	[Fact]
	public void AWorldMessageCarriesTheSendersNameAndRaisesMyFriendNewMsg()
	{
		// The sender's name on a world message is read from userData.nick when it is sent.
		Global.userData.nick = "Bob";
		var newMsgs = Listen("MyFriendNewMsg");

		chat.SendMessageGlobal("Hi all");

		GlobalChatMsg msg = chat.GetlastGlobalMsg();
		// One send makes globalChatCount 1, and the event's global flag marks it as a world
		// message, not a personal one.
		Assert.Equal(1, chat.globalChatCount);
		Assert.Equal("Hi all", msg.msg);
		Assert.Equal("Bob", msg.nick);
		Assert.Equal(Self, msg.senderID);
		Assert.Equal(true, ((Hashtable)Assert.Single(newMsgs))["global"]);
	}

	[Fact]
	public void AWorldMessagesSenderNameTooWideIsCutAtItsLastSpaceAlsoAfterEmoji()
	{
		// Part, from GameTestHost, builds a UIMyFriendsChat row with a LayoutElement under no
		// parent. It is activated before Init.
		UIMyFriendsChat row = Part<UIMyFriendsChat>(null, "Row", typeof(LayoutElement));
		row.gameObject.SetActive(true);

		// The nick is six U+1F600 emoji, each two UTF-16 chars, then a space and Ann. It is too
		// wide for the row, so it is cut at the space after the twelfth char. The whole emoji stay
		// and " Ann" goes.
		row.Init(new GlobalChatMsg(3003, 1, "{\"msg\":\"Hi\",\"nick\":\"\U0001F600\U0001F600\U0001F600\U0001F600\U0001F600\U0001F600 Ann\"}", YIM.ErrorCode.Success));

		Assert.Equal("\U0001F600\U0001F600\U0001F600\U0001F600\U0001F600\U0001F600", row.transform.FindChild("nick").GetComponent<Text>().text);
	}

	[Fact]
	public void AFriendsMessageIsNewUntilReadAndAStrangersIsNotKept()
	{
		LoadFriends(AnnListed);
		var newMsgs = Listen("MyFriendNewMsg");

		// Ann is a friend, but 3003 is not in the friend list loaded above.
		chat.OnRecvMessage(new YIM.TextMessage { ChatType = YIM.ChatType.PrivateChat, SenderID = "2002", Content = "{\"msg\":\"Hi Bob\"}" });
		chat.OnRecvMessage(new YIM.TextMessage { ChatType = YIM.ChatType.PrivateChat, SenderID = "3003", Content = "{\"msg\":\"Hi\"}" });
		EngineHost.Step();

		Assert.Equal("Hi Bob", chat.GetLastPersonalMsg(Ann).msg);
		// Only Ann's chat is kept: one personal chat, and one MyFriendNewMsg, for her.
		Assert.Equal(1, chat.personalChatCount);
		Assert.Equal(Ann, ((Hashtable)Assert.Single(newMsgs))["uid"]);
		Assert.True(chat.hasNewChat);
		// Reading Ann's chat clears its new flag. With no other chat new, the overall hasNewChat
		// clears as well.
		chat.ClearPersonalChatNewTag(Ann);
		Assert.False(chat.PersonalChatHasNewMsg(Ann));
		Assert.False(chat.hasNewChat);
	}

	[Fact]
	public void AFriendsPlainMessageThatReadsAsAListIsKeptAsSent()
	{
		LoadFriends(AnnListed);

		// The content parses as JSON, but it is an array, not an object with msg. It is kept and
		// shown as the text that was sent.
		chat.OnRecvMessage(new YIM.TextMessage { ChatType = YIM.ChatType.PrivateChat, SenderID = "2002", Content = "[1, 2, 3]" });
		EngineHost.Step();

		Assert.Equal("[1, 2, 3]", chat.GetLastPersonalMsg(Ann).msg);
	}

	[Fact]
	public void AFriendRemovedByTheServerTakesTheChatAlong()
	{
		LoadFriends(AnnListed);
		chat.OnRecvMessage(new YIM.TextMessage { ChatType = YIM.ChatType.PrivateChat, SenderID = "2002", Content = "{\"msg\":\"Bye\"}" });
		EngineHost.Step();

		// The server's del action for uid 2002 removes Ann from the friends and her chat from the
		// personal chats, so no last message remains.
		EventCenter.Invoke("FriendListChanged", JsonMapper.ToObject("{\"action\":\"del\",\"uid\":2002}"));

		Assert.False(friends.HasFriend(Ann));
		Assert.Equal(0, chat.personalChatCount);
		Assert.Null(chat.GetLastPersonalMsg(Ann));
	}
	#endregion

	#region Friend requests
	// The hub's add-friends view, as the MyFriends prefab holds it.
	static UIMyRelations BuildRelations()
	{
		// Built inactive and activated at the end, like the other builders, so UIMyRelations wakes
		// with its fields set. The delete test reads the Canvas to see that the view is hidden.
		GameObject go = new GameObject("UIMyRelations");
		go.SetActive(false);
		go.AddComponent<Canvas>();
		UIMyRelations relations = go.AddComponent<UIMyRelations>();
		Set(relations, "inviteInput", Child(go, "Input").AddComponent<InputField>());
		// List, from GameTestHost, makes the VirtualList the view fills. The requests test finds
		// it by type.
		Set(relations, "vlist", List(go, "List"));
		Set(relations, "loading", Child(go, "Loading"));
		Set(relations, "ignoreAll", Child(go, "IgnoreAll"));
		// The item prefab is kept inactive, as a prefab asset would be.
		Set(relations, "prefabRelationItem", Child(go, "RelationItem", false));
		go.SetActive(true);
		return relations;
	}

	// A row of the requests list, as its item prefab holds it.
	static UIMyFriendsRelationItem RelationRow()
	{
		// Created with a RectTransform, as UI rows are, and kept inactive while the HeadImage, the
		// VIPName and the fields are added.
		GameObject go = new GameObject("RelationItem", typeof(RectTransform));
		go.SetActive(false);
		UIMyFriendsRelationItem row = go.AddComponent<UIMyFriendsRelationItem>();
		GameObject nick = Child(go, "Nick");
		Set(row, "nick", nick.AddComponent<Text>());
		nick.AddComponent<VIPName>();
		Set(row, "btn", Child(go, "Accept"));
		Set(row, "accept", Child(go, "Accepted", false));
		GameObject head = Child(go, "Head");
		head.AddComponent<Image>();
		Set(row, "head", head.AddComponent<HeadImage>());
		Set(row, "lv", Child(go, "Lv").AddComponent<Text>());
		go.SetActive(true);
		return row;
	}

	[Fact]
	public void TheRequestsViewListsTheRequestsAndAcceptingOneMakesAFriendAndReloadsTheSpins()
	{
		// Eve, with status 1, is a pending request and Fay has status 2; both are listed. The
		// friend list reply queued for after the accept already includes Eve.
		server.Reply("relation/get/", "{\"_d\":{\"ret\":0,\"data\":[{\"uid\":5,\"name\":\"Eve\",\"status\":1},{\"uid\":6,\"name\":\"Fay\",\"status\":2}]}}");
		server.Reply("relation/agree/", "{\"_d\":{\"ret\":0}}");
		server.Reply("userfriend/list/", "{\"_d\":{\"ret\":0,\"max\":50,\"cur\":0,\"list\":[{\"uid\":5,\"name\":\"Eve\",\"src\":2}]}}");
		UIMyRelations relations = BuildRelations();

		relations.Show();
		VirtualList list = relations.GetComponentInChildren<VirtualList>();
		Assert.True(EngineHost.RunUntil(() => list.itemCount == 2));
		Assert.True(relations.transform.FindChild("IgnoreAll").gameObject.activeSelf);
		UIMyFriendsRelationItem row = RelationRow();
		// The test does not assume the order of the relations: the row is built for whichever
		// index holds uid 5.
		row.Init(friends.GetRelationByIndex(friends.GetRelationByIndex(0).uid == 5 ? 0 : 1));
		Assert.Equal("Eve", row.GetComponentInChildren<Text>().text);

		// Accepting sends relation/agree with Eve's uid as fuid, shows the loading cover and
		// reloads the friend list. The wait ends when loading is off and the spins are back.
		row.OnBtnclick();
		Assert.True(EngineHost.RunUntil(() => !Global.loadingActive && friends.isSpinsBack));

		Assert.Equal("5", LastRequest("relation/agree/").Form["fuid"]);
		// The row swaps its Accept button for the Accepted mark. With no status-1 request left,
		// relationNotManaged is false.
		Assert.False(row.transform.FindChild("Accept").gameObject.activeSelf);
		Assert.True(row.transform.FindChild("Accepted").gameObject.activeSelf);
		Assert.True(friends.HasFriend(5));
		Assert.False(friends.relationNotManaged);
	}

	[Fact]
	public void AddingAFriendByUidRefusesEmptyOrOwnUidAndSendsRelationAddOtherwise()
	{
		UIMyRelations relations = BuildRelations();
		InputField input = relations.GetComponentInChildren<InputField>();
		server.Reply("relation/add/", "{\"_d\":{\"ret\":0}}");

		// An empty box and the player's own uid are both refused without a request. The engine
		// step gives anything queued a chance to go out before the empty check.
		input.text = string.Empty;
		relations.OnBtnAddClick();
		input.text = Self.ToString();
		relations.OnBtnAddClick();
		EngineHost.Step();
		Assert.Empty(server.Requests);

		input.text = "2002";
		relations.OnBtnAddClick();
		// loadingActive is already true right after the click and stays so until the reply is
		// handled.
		Assert.True(Global.loadingActive);
		Assert.True(EngineHost.RunUntil(() => !Global.loadingActive));

		LoopbackServer.Request request = Assert.Single(server.Requests);
		Assert.Equal("relation/add/", request.Cgi);
		Assert.Equal("2002", request.Form["fuid"]);
		// A typed-in uid is sent with src "search", as the head-menu add in the hub is, and the
		// box is cleared after the reply.
		Assert.Equal("search", request.Form["src"]);
		Assert.Equal(string.Empty, input.text);
	}

	[Fact]
	public void PendingRequestsAreCountedAndIgnoredTogether()
	{
		// Status 1 marks the pending requests: uids 5 and 7 count 2, while 6, with status 2, does
		// not.
		server.Reply("relation/get/", "{\"_d\":{\"ret\":0,\"data\":[{\"uid\":5,\"status\":1},{\"uid\":6,\"status\":2},{\"uid\":7,\"status\":1}]}}");
		server.Reply("relation/reject/", "{\"_d\":{\"ret\":0}}");
		friends.LoadRelationData();
		Assert.True(EngineHost.RunUntil(() => friends.isRelationBack));
		Assert.Equal(2, friends.relationNotManagedNum);
		bool? ignored = null;

		friends.IgnoreAll(ok => ignored = ok);
		Assert.True(EngineHost.RunUntil(() => ignored != null));

		Assert.True(ignored);
		// IgnoreAll rejects every pending uid in one request, comma-joined in list order as "5,7".
		// Afterwards only 6 is left and nothing is pending.
		Assert.Equal("5,7", LastRequest("relation/reject/").Form["fuid"]);
		Assert.Equal(1, friends.relationsCount);
		Assert.False(friends.relationNotManaged);
	}
	#endregion

	#region Invites
	// What the last day's Facebook fetch left in the invite cache: one page of invitable friends.
	static void CachedInvitableFriends(string page)
	{
		// The keys are per player: "User.Invite1001." followed by date, totalPages and page.N. The
		// date is Utils.GetDate(), so it matches the current day.
		string prefix = "User.Invite" + Self + ".";
		PlayerPrefs.SetString(prefix + "date", Utils.GetDate());
		PlayerPrefs.SetInt(prefix + "totalPages", 1);
		PlayerPrefs.SetString(prefix + "page.0", page);
	}

	[Fact]
	public void AfterARelogInviteWaitsForTheFacebookListThenSaysThereIsNobodyToInvite()
	{
		// The no-friends popup prefab is registered before anything can ask for it.
		Prefab("NoFriends/UI_friends_NoFriendsToInvite", root => { FadePopup(root); root.AddComponent<UINoFriendsToInvite>(); });
		// what the logout loads: the login screen (controller, buttons, loading bar), then scene 1 with its GameController
		LoginPrefab();
		EngineHost.RegisterScene(1, () => new GameObject("GameController").AddComponent<GameController>());
		// A data request is made before the logout, then the logout loads the login screen and
		// scene 1. The wait ends when exactly one GameController exists and scene 1 is active.
		FriendsController.GetInstance().RequestData();
		EventCenter.Invoke("Logout");
		Assert.True(EngineHost.RunUntil(() => UnityEngine.Object.FindObjectsOfType<GameController>().Length == 1 && SceneManager.GetActiveScene().buildIndex == 1));
		// Base URL and uid are set again after the reload, so the next requests go to the loopback
		// server as Self.
		Global.CgiBaseUrl = server.BaseUrl;
		Global.userData.uid = Self;

		FriendsController.GetInstance().RequestData(); // the relogin's (GameController.cs:205); nobody is signed in to Facebook: the fetch fails
		FriendsController.GetInstance().Route();
		// Route sets the global lock while it waits for the Facebook list. The lock is off once
		// the no-friends popup is visible.
		Assert.True(Global.locked);

		Assert.True(EngineHost.RunUntil(() => Shown<UINoFriendsToInvite>() != null && Shown<UINoFriendsToInvite>().GetComponent<Popup>().visible));
		Assert.False(Global.locked);
	}

	[Fact]
	public void AFacebookInviteThatFacebookRefusesReportsNothingAndKeepsTheListToInvite()
	{
		// Two invitable friends are cached and none is marked invited.
		CachedInvitableFriends("{\"data\":[{\"id\":\"fb1\",\"name\":\"Ann\"},{\"id\":\"fb2\",\"name\":\"Cid\"}]}");
		Prefab("InviteFriend/UI_Friends_InviteList", root =>
		{
			FadePopup(root);
			UIFriendsInviteList ui = root.AddComponent<UIFriendsInviteList>();
			ui._mask = Child(root, "Mask");
			ui._friendInviteItem = Child(root, "Item", false);
			ui._friendInvite = Child(root, "Invite");
			Child(Child(ui._friendInvite, "ProgressBar"), "Mask").AddComponent<RectTransform>();
			ui.virtualList = List(root, "List");
		});
		FriendsController.GetInstance().RequestData();

		FriendsController.GetInstance().Route();
		Assert.True(EngineHost.RunUntil(() => Shown<UIFriendsInviteList>() != null && Shown<UIFriendsInviteList>().virtualList.itemCount == 2));
		Shown<UIFriendsInviteList>().Invite();
		// The condition never holds, so this only runs the engine for the given bound, and its
		// result is ignored. It gives a refused invite's callback time to land.
		EngineHost.RunUntil(() => false, 10);

		// A refused invite sends no request and moves no one to invited: 2 stay not invited and 0
		// are invited.
		Assert.Empty(server.Requests);
		Assert.Equal(2, FriendsController.GetInstance().FriendsData.notInvitedCount);
		Assert.Equal(0, FriendsController.GetInstance().FriendsData.invitedCount);
	}

	[Fact]
	public void ATencentInviteThatWeChatRefusesSaysSoAndClaimsNoReward()
	{
		// Tencent with a WeChat login makes the invite panel show only the WeChat button, as the
		// two checks below expect.
		Global.platform = Platform.Tencent;
		Global.loginType = (int)LoginType.WeChat;
		// The failure text is registered under its key so the shown tip can be matched by text.
		Texts("Tencent.invite.fail", "The invite was not sent");
		Prefab("InviteFriendTencent/UI_Friends_InviteTencent", root =>
		{
			FadePopup(root);
			root.AddComponent<UIGroupAppear>();
			UIFriendsTencent ui = root.AddComponent<UIFriendsTencent>();
			ui.itemPrefab = Child(root, "Item", false);
			ui.weixinButton = Child(root, "WeiXin").AddComponent<Button>();
			ui.qqButton = Child(root, "QQ").AddComponent<Button>();
			ui.container = Child(root, "Container").transform;
			Child(Child(root, "Content"), "Text");
		});

		FriendsController.GetInstance().Route();
		Assert.True(EngineHost.RunUntil(() => Shown<UIFriendsTencent>() != null));
		UIFriendsTencent shown = Shown<UIFriendsTencent>();
		Assert.True(shown.weixinButton.gameObject.activeSelf);
		Assert.False(shown.qqButton.gameObject.activeSelf);
		shown.weixinButton.onClick.Invoke();

		// A refused WeChat share shows the failure tip and sends no reward request.
		Assert.True(EngineHost.RunUntil(() => ShownTips().Contains("The invite was not sent")));
		Assert.Empty(server.Requests);
	}

	[Fact]
	public void WhenEveryFriendIsInvitedTheRewardIsClaimedOnceForTheDay()
	{
		CachedInvitableFriends("{\"data\":[{\"id\":\"fb1\",\"name\":\"Ann\"},{\"id\":\"fb2\",\"name\":\"Cid\"}]}");
		// Both cached ids are in the invited list, so every friend is invited, and Route shows the
		// reward popup.
		PlayerPrefs.SetString("User.Invite" + Self + ".invited", "fb1,fb2");
		// Three tip texts, keyed tips0 to tips2, are registered for the reward popup.
		for (int i = 0; i < 3; i++) Texts("UI.friends.reward.tips" + i, "tip " + i);
		Prefab("InviteFriend/UI_friends_GetReward", root =>
		{
			FadePopup(root);
			root.AddComponent<UIGroupAppear>();
			root.AddComponent<UIfriendsGetReward>().itemPrefab = Child(root, "Item", false);
			Child(Child(root, "Content"), "Text");
			Child(root, "OK");
		});
		// The reply's money of 900 is what the player's money reads afterwards.
		server.Reply("userinvite/sendReward", "{\"_d\":{\"ret\":0,\"money\":900}}");
		var tasks = Listen("DailyTaskRecord");
		FriendsController.GetInstance().RequestData();

		FriendsController.GetInstance().Route();
		Assert.True(EngineHost.RunUntil(() => Shown<UIfriendsGetReward>() != null && Shown<UIfriendsGetReward>().GetComponent<Popup>().visible));
		Shown<UIfriendsGetReward>().OnGetReward();
		// The wait needs both the daily task event and the popup hidden, since the test fixes no
		// order between them.
		Assert.True(EngineHost.RunUntil(() => tasks.Count > 0 && !Shown<UIfriendsGetReward>().GetComponent<Popup>().visible));

		Assert.NotNull(LastRequest("userinvite/sendReward"));
		// isRewarded marks the reward as taken for the day, and the daily task is recorded with id
		// invite.
		Assert.True(FriendsController.GetInstance().FriendsData.isRewarded);
		Assert.Equal("invite", ((Hashtable)tasks[0])["id"]);
		Assert.Equal(900, Global.userData.money);
	}

	[Fact]
	public void TheInviteMilestonesShowTheRewardedStepsAndFlagAFriendWhoseRewardWaits()
	{
		Set(typeof(InviteModel), "mModel", null); // a fresh game's
		Prefab("ActivityInvite/UI_ActivityInvite", root =>
		{
			FadePopup(root);
			InviteActivities ui = root.AddComponent<InviteActivities>();
			ui.itemPrefab = Child(root, "Item", false);
			ui.virtualList = List(root, "List");
			Fill(ui);
		});
		// Three milestones: two with friend info of different status, uid 7 with 2 and uid 8 with
		// 1, and one with empty info. The panel reads 1/10 and raises ActivitiesUpdate with a
		// notice and done false.
		server.Reply("action/detail/", "{\"_d\":{\"ret\":0,\"data\":[{\"reward\":{\"tili\":5},\"info\":{\"uid\":\"7\",\"status\":2}},"
			+ "{\"reward\":{\"tili\":5},\"info\":{\"uid\":\"8\",\"status\":1}},{\"reward\":{\"money\":500},\"info\":{}}]}}");
		var notices = Listen("ActivitiesUpdate");

		// show(0) is a coroutine. It requests action/detail with id invite and fills the list with
		// one row per milestone.
		CoroutineProxy.Start(InviteActivities.show(0));
		Assert.True(EngineHost.RunUntil(() => Shown<InviteActivities>() != null && Shown<InviteActivities>().virtualList.itemCount == 3));

		Assert.Equal("invite", LastRequest("action/detail/").Form["id"]);
		Assert.Equal("1/10", Shown<InviteActivities>().transform.FindChild("schedule").GetComponent<Text>().text);
		Hashtable notice = (Hashtable)Assert.Single(notices);
		Assert.Equal(true, notice["notice"]);
		Assert.Equal(false, notice["done"]);
	}

	[Fact]
	public void TheFacebookConnectRewardIsClaimedFromTheServerAndThePopupGoes()
	{
		Prefab("ConnectFB/ConnectFBReward", root => { FadePopup(root); root.AddComponent<ConnectFBReward>(); });
		server.Reply("guideNew/conn/", "{\"_d\":{\"ret\":0,\"money\":2500}}");
		GameObject shown = null;
		IEnumerator Open() { yield return ConnectFBReward.Initialize(false); shown = ConnectFBReward.Show(); }
		CoroutineProxy.Start(Open());
		Assert.True(EngineHost.RunUntil(() => shown != null && shown.GetComponent<Popup>().visible));

		// Claiming posts guideNew/conn/, sets money to the reply's 2500 and closes the popup. The
		// wait sees that as no ConnectFBReward shown and loading off.
		shown.GetComponent<ConnectFBReward>().OnGetReward();

		Assert.True(EngineHost.RunUntil(() => Shown<ConnectFBReward>() == null && !Global.loadingActive));
		Assert.NotNull(LastRequest("guideNew/conn/"));
		Assert.Equal(2500, Global.userData.money);
	}
	#endregion

	#region Recall lapsed friends
	/// <summary>
	/// Two lapsed friends, Cid 3003 and Dee 4004. succCallCount is 2, step1 is 1, and step2 and
	/// step3 are 0. rewards holds the three boxes' contents in order: tili 10, fish 2, money 100.
	/// </summary>
	const string RecallList = "{\"_d\":{\"ret\":0,\"isCall\":0,\"friend\":[{\"uid\":\"3003\",\"name\":\"Cid\",\"siteuid\":\"fb3\"},"
		+ "{\"uid\":\"4004\",\"name\":\"Dee\",\"siteuid\":\"fb4\"}],\"reward\":{\"callR\":{\"tili\":5}},\"callReward\":{\"succCallCount\":2,"
		+ "\"round\":0,\"step1\":1,\"step2\":0,\"step3\":0,\"rewards\":[{\"tili\":10},{\"fish\":2},{\"money\":100}]}}}";

	// Opens the recall panel (its prefab as the build holds it), as ActBtnBase "callBack" does, on a fresh game's statics.
	UIRecallFriends OpenRecall(string recalledToday = "3003")
	{
		// The panel keeps its state in statics. They are nulled, with RecallFriendsData.data, so
		// each open starts as a fresh game would.
		foreach (string field in new[] { "_root", "friendsData", "currentFriends", "friendsSelectedList" })
			Set(typeof(UIRecallFriends), field, null);
		Set(typeof(UIRecallFriends), "isFriendsRecalled", false);
		RecallFriendsData.data = null;
		Prefab("Recall/UI_RecallFriends", root =>
		{
			UIRecallFriends ui = root.AddComponent<UIRecallFriends>();
			Set(ui, "popup", FadePopup(root));
			ui.mask = Child(root, "Mask").AddComponent<FadeImage>();
			ui.nofriends_text = Child(root, "NoFriends");
			ui.nofriends_text.AddComponent<Text>();
			ui.loading = Child(root, "Loading");
			ui._friendRecall = Child(root, "Recall");
			ui._friendRecallItem = Child(root, "Item", false);
			ui.virtualList = List(root, "List");
			Set(ui, "progressMask", Child(root, "Progress").AddComponent<RectTransform>());
			Set(ui, "progressText", Child(root, "ProgressText").AddComponent<Text>());
			Set(ui, "btnRecall", Child(root, "RecallButton").AddComponent<Image>());
			// Three gift boxes, each with Effect and Gou children started inactive. The tests
			// expect Effect lit on a claimable box and Gou on a claimed one.
			ui.giftBoxs = new RecallGiftBox[3];
			for (int i = 0; i < 3; i++)
			{
				RecallGiftBox box = ui.giftBoxs[i] = Child(Child(root, "Gift" + i), "Box").AddComponent<RecallGiftBox>();
				Set(box, "effect", Child(box.gameObject, "Effect", false));
				Set(box, "text", Child(box.gameObject, "Text").AddComponent<Text>());
				Set(box, "gou", Child(box.gameObject, "Gou", false));
			}
		});
		// The date value is Self followed by today's date, under a key that also starts with Self.
		// recalledToday lists the uids, comma-separated, already recalled.
		PlayerPrefs.SetString(Self + "RecallFriendsDate", Self + Utils.GetDate()); // Cid was recalled earlier today
		PlayerPrefs.SetString(Self + "RecallFriendsUIDs", recalledToday);
		server.Reply("callBackAction/getcallBackList", RecallList);
		CoroutineProxy.Start(UIRecallFriends.Show());
		// The open ends when the panel is shown and its loading child is inactive.
		Assert.True(EngineHost.RunUntil(() => Shown<UIRecallFriends>() != null && !Shown<UIRecallFriends>().loading.activeSelf));
		return Shown<UIRecallFriends>();
	}

	[Fact]
	public void TheRecallPanelListsTheLapsedFriendsNotRecalledTodayAndLightsAClaimableGift()
	{
		var notices = Listen("ActivitiesUpdate");

		UIRecallFriends recall = OpenRecall();

		// Cid was recalled today, so only Dee is listed. Box 0 is CanGet with its Effect lit.
		Assert.Equal(1, recall.virtualList.itemCount);
		Assert.Equal("Dee", ((Hashtable)UIRecallFriends.currentFriends[0])["name"]);
		Assert.Equal(RecallGiftBoxStatus.CanGet, recall.giftBoxs[0].Status);
		Assert.True(recall.giftBoxs[0].transform.FindChild("Effect").gameObject.activeSelf);
		// Notices may come for several ids; the newest with id callBack must carry notice true.
		Hashtable notice = (Hashtable)notices.FindLast(n => "callBack".Equals(((Hashtable)n)["id"]));
		Assert.Equal(true, notice["notice"]);
	}

	[Fact]
	public void AFriendIsHiddenOnlyByHisOwnIdRecalledTodayAndARefusedRecallSavesNothing()
	{
		Global.platform = Platform.Tencent;
		// "40041" holds "4004" as a substring, yet Dee stays listed: the recalled list is matched
		// by whole ids, not by substring.
		UIRecallFriends recall = OpenRecall("3003,40041");

		Assert.Equal(1, recall.virtualList.itemCount);
		Assert.Equal("Dee", ((Hashtable)UIRecallFriends.currentFriends[0])["name"]);

		server.Reply("callBackAction/callBack", "{\"_d\":{\"ret\":0,\"data\":{\"tili\":50}}}");
		recall.Recall_Btn(); // QQ/WeChat answer the message with false
		// A bounded run only, as the condition is always false, to let the refused share's answer
		// arrive.
		EngineHost.RunUntil(() => false, 10);
		Assert.Single(UIRecallFriends.currentFriends);
		// A refused recall changes neither the listed friends nor the saved uids.
		Assert.Equal("3003,40041", PlayerPrefs.GetString(Self + "RecallFriendsUIDs"));
	}

	[Fact]
	public void ARecallThatFacebookRefusesSendsNothingAndKeepsTheFriendListed()
	{
		UIRecallFriends recall = OpenRecall();

		recall.Recall_Btn();
		// No condition ends this run early; it lets the Facebook refusal land before the checks.
		EngineHost.RunUntil(() => false, 10);

		Assert.DoesNotContain(server.Requests, r => r.Cgi == "callBackAction/callBack");
		Assert.Single(UIRecallFriends.currentFriends);
	}

	[Fact]
	public void ATencentRecallThatQQRefusesSendsNothingAndKeepsTheFriendListed()
	{
		Global.platform = Platform.Tencent;
		UIRecallFriends recall = OpenRecall();
		server.Reply("callBackAction/callBack", "{\"_d\":{\"ret\":0,\"data\":{\"tili\":50}}}");
		var tasks = Listen("DailyTaskRecord");

		recall.Recall_Btn(); // QQ/WeChat answer the message with false: nobody is signed in
		// Ten bounded steps, ignored result, so the QQ refusal has been handled before the checks.
		EngineHost.RunUntil(() => false, 10);

		Assert.DoesNotContain(server.Requests, r => r.Cgi == "callBackAction/callBack");
		Assert.Single(UIRecallFriends.currentFriends);
		// Dee's uid is not saved as recalled, and no daily task is recorded.
		Assert.DoesNotContain("4004", PlayerPrefs.GetString(Self + "RecallFriendsUIDs"));
		Assert.Empty(tasks);
	}

	[Fact]
	public void AGiftNotYetEarnedShowsWhatItsBoxHolds()
	{
		UIRecallFriends recall = OpenRecall();
		Prefab("Recall/RecallActivityReward", root =>
		{
			RecallActivityReward preview = root.AddComponent<RecallActivityReward>();
			Set(preview, "icons", new[] { Child(root, "Icon0").AddComponent<Image>(), Child(root, "Icon1").AddComponent<Image>() });
			Set(preview, "texts", new[] { Child(root, "Count0").AddComponent<Text>(), Child(root, "Count1").AddComponent<Text>() });
			Set(preview, "contain", Child(root, "Contain", false));
		});

		recall.GiftBoxClick(2); // the second box: two fish

		Assert.True(EngineHost.RunUntil(() => Shown<RecallActivityReward>() != null && Shown<RecallActivityReward>().transform.FindChild("Contain").gameObject.activeSelf));
		// GiftBoxClick(2) shows rewards[1], the 2 fish, in Count0: a box number is one higher than
		// its reward index.
		Assert.Equal("2", Shown<RecallActivityReward>().transform.FindChild("Count0").GetComponent<Text>().text);
	}

	[Fact]
	public void ClaimingARecallGiftSendsItsStepAndMarksTheBoxGot()
	{
		UIRecallFriends recall = OpenRecall();
		server.Reply("callBackAction/callReward", "{\"_d\":{\"ret\":0,\"success\":true,\"result\":{\"tili\":40},\"step\":{\"step1\":2,\"step2\":0,\"step3\":0}}}");

		// GiftBoxClick(1) is the first box and goes out as num 0. With step1 1 the box is
		// claimable, so it posts callBackAction/callReward under the global lock.
		recall.GiftBoxClick(1);
		Assert.True(Global.locked);
		Assert.True(EngineHost.RunUntil(() => !Global.locked));

		Assert.Equal("0", LastRequest("callBackAction/callReward").Form["num"]);
		Assert.Equal(RecallGiftBoxStatus.Got, recall.giftBoxs[0].Status);
		Assert.True(recall.giftBoxs[0].transform.FindChild("Gou").gameObject.activeSelf);
		// The reply's step1 of 2 becomes the first reward's canReward and turns the box to Got,
		// with Gou shown.
		Assert.Equal(2, RecallFriendsData.data.recallRewards[0].canReward);
	}
	#endregion

	#region Messages
	/// <summary>
	/// A gift of type 102 with id 77 and money 500, a spin from Ann of type 101 with id 8 and tili
	/// 5, and an attack from Cid of type 1 with tj 1 and no id.
	/// </summary>
	const string Messages = "{\"_d\":{\"ret\":0,\"data\":[{\"type\":102,\"id\":\"77\",\"time\":100,\"money\":500},"
		+ "{\"type\":101,\"id\":\"8\",\"uid\":\"2002\",\"name\":\"Ann\",\"time\":90,\"count\":1,\"tili\":5},"
		+ "{\"type\":1,\"uid\":\"3003\",\"name\":\"Cid\",\"time\":80,\"star\":7,\"tj\":1}]}}";

	// Opens the message center (its prefab as the build holds it), as UIMenu "News" does.
	UIMessage OpenMessages()
	{
		UIMessage.model = null; // a fresh game's
		Prefab("Message/UI_Message", root =>
		{
			UIMessage ui = root.AddComponent<UIMessage>();
			ui.popup = FadePopup(root);
			ui.loading = Child(root, "Loading");
			ui.list = Child(root, "List");
			ui.empty = Child(root, "Empty");
			ui.itemPrefab = Child(root, "Item", false);
			ui.wantedCount = Child(root, "WantedCount");
			ui.wantedCountText = Child(root, "WantedCountText").AddComponent<Text>();
			ui.addWantedEffect = Child(root, "AddWanted").AddComponent<RectTransform>();
			ui.virtualList = List(ui.list, "Scroll");
			ui.assets = root.AddComponent<ObjectCache>();
			ui.assets.objects = new UnityEngine.Object[0];
		});
		server.Reply("msgcenter/get/", Messages);
		UIMessage.Show();
		// The open ends when the list view is active after the msgcenter/get/ reply.
		Assert.True(EngineHost.RunUntil(() => Shown<UIMessage>() != null && Shown<UIMessage>().list.activeSelf));
		return Shown<UIMessage>();
	}

	// A row of the message list, as its item prefab holds it.
	static UIMessageItem MessageRow()
	{
		GameObject go = new GameObject("MessageItem", typeof(RectTransform));
		go.SetActive(false);
		UIMessageItem row = go.AddComponent<UIMessageItem>();
		// These six GameObject fields are set by name, each a plain active child.
		foreach (string name in new[] { "NormalBg", "SpecialBg", "Rbg", "RbgBtn", "wantedButton", "askButton" })
			Set(row, name, Child(go, name));
		row.Icon = Child(go, "Icon").AddComponent<Image>();
		GameObject head = Child(go, "Head");
		head.AddComponent<Image>();
		row.Head = head.AddComponent<HeadImage>();
		row.Name = Child(go, "Name").AddComponent<Text>();
		row.Msg = Child(go, "Msg").AddComponent<Text>();
		row.Time = Child(go, "Time").AddComponent<Text>();
		row.Level = Child(Child(go, "Star"), "Level").AddComponent<Text>();
		row.RbgBtnText = Child(go, "RbgBtnText").AddComponent<Text>();
		row.pets = new Image[0];
		go.SetActive(true);
		return row;
	}

	[Fact]
	public void TheMessageCenterListsTheMessagesAndCountsTheRewardsToClaim()
	{
		var notices = Listen("UpdateNoticeNum");

		UIMessage messages = OpenMessages();

		Assert.Equal("msgcenter/get/", Assert.Single(server.Requests).Cgi);
		Assert.Equal(3, messages.virtualList.itemCount);
		Assert.False(messages.empty.activeSelf);
		// SystemRewardCount counts the two messages with rewards to claim, the gift and Ann's
		// spin. The attack message is not counted.
		Assert.Equal(2, UIMessage.model.SystemRewardCount);
		Assert.NotEmpty(notices);
	}

	[Fact]
	public void ClaimingAGiftMessageSendsItsIdAddsTheRewardAndClosesTheCenter()
	{
		UIMessage messages = OpenMessages();
		UIMessageItem row = MessageRow();
		// datas[0] is gift 77, which shows RbgBtn, its claim button.
		row.SetData(UIMessage.model.datas[0]);
		Assert.True(row.RbgBtn.activeSelf);
		server.Reply("msgcenter/reward", "{\"_d\":{\"ret\":0,\"data\":{\"money\":1500}}}");
		var notices = Listen("UpdateNoticeNum");

		// Claiming posts the message's id and sets money from the reply's data. It lowers the
		// reward count from 2 to 1, raises UpdateNoticeNum and closes the message center.
		row.OnGetClick();
		Assert.True(EngineHost.RunUntil(() => notices.Count > 0 && !messages.popup.visible));

		Assert.Equal("77", LastRequest("msgcenter/reward").Form["id"]);
		Assert.Equal(1, UIMessage.model.SystemRewardCount);
		Assert.Equal(1500, Global.userData.money);
	}

	[Fact]
	public void UsingAWantedTokenFromAnAttackMessageSendsItAndMarksTheMessageDone()
	{
		UIMessage messages = OpenMessages();
		Prefab("Wanted/UI_Wanted_Use", root =>
		{
			UIWantedUse use = root.AddComponent<UIWantedUse>();
			use.popup = FadePopup(root);
			use.content = Child(root, "Content").AddComponent<Text>();
		});
		// Two wanted tokens before the use; the reply's tongjiling of 1 is the count after it.
		Global.userData.SetWantedCount(2, false);
		server.Reply("tongji/use/", "{\"_d\":{\"ret\":0,\"tongjiling\":1}}");
		server.Reply("userfriend/list/", "{\"_d\":{\"ret\":0,\"max\":50,\"cur\":0,\"list\":[]}}");
		UIMessageItem row = MessageRow();
		// datas[2] is Cid's attack message, the one that shows a wanted button.
		row.SetData(UIMessage.model.datas[2]);
		Assert.True(row.wantedButton.activeSelf);

		row.OnWantedClick();
		Assert.True(EngineHost.RunUntil(() => Shown<UIWantedUse>() != null && Shown<UIWantedUse>().popup.visible));
		Shown<UIWantedUse>().OnUseClick();
		// The wait ends when tongji/use/ has gone out and the loading cover is off.
		Assert.True(EngineHost.RunUntil(() => !Global.loadingActive && LastRequest("tongji/use/") != null));

		// Two report/unity/ requests go out along the way. The use names Cid as puid, and the row
		// drops its wanted button for its normal background.
		Assert.Equal(2, server.Requests.FindAll(r => r.Cgi == "report/unity/").Count);
		Assert.Equal("3003", LastRequest("tongji/use/").Form["puid"]);
		Assert.Equal(1, Global.userData.wantedCount);
		Assert.False(row.wantedButton.activeSelf);
		Assert.True(row.NormalBg.activeSelf);
	}
	#endregion

	#region Friends hub
	// A row of the friend lists, as its item prefab holds it.
	static UIMyFriendsFriendItem FriendRow(GameObject parent)
	{
		UIMyFriendsFriendItem row = Part<UIMyFriendsFriendItem>(parent, "FriendItem");
		row.transform.FindChild("nick").gameObject.AddComponent<VIPName>();
		return row;
	}

	// The Friends hub as its prefab holds it: the tabs, the title, the free-spin list, the chat views and feet.
	static void HubPrefab()
	{
		// Registers the hub prefab, with the delete popup prefab registered inside it and kept in
		// prefabDelete. The tests read each part's Canvas to see whether it is shown.
		Prefab("MyFriends/UI_MyFriends", root =>
		{
			UIMyFriends hub = root.AddComponent<UIMyFriends>();
			Set(hub, "popUp", FadePopup(root));
			Set(hub, "bg", Child(root, "Bg").AddComponent<RectTransform>());
			Set(hub, "loading", Child(root, "Loading"));
			Set(hub, "prefabDelete", Prefab("MyFriends/UI_MyFriendDelete", del => { del.AddComponent<UIMyFriendDelete>(); FadePopup(Child(del, "Popup")); }));
			UIMyFriendsTab tab = Part<UIMyFriendsTab>(root, "Tab", typeof(Canvas), typeof(TabGroup));
			// Three tab buttons: Tab2 is the world chat tab, the one the chat tests press.
			tab.GetComponent<TabGroup>().buttons = new Button[3];
			for (int i = 0; i < 3; i++) tab.GetComponent<TabGroup>().buttons[i] = Child(tab.gameObject, "Tab" + i).AddComponent<Button>();
			Set(tab, "uiMyFriends", hub);
			Set(hub, "tab", tab);
			Set(hub, "title", Part<UIMyFriendsTitle>(root, "Title", typeof(Canvas)));
			// The friend row and the MoreFriend invite row stay inactive, as prefabs for the spin
			// list.
			GameObject row = FriendRow(root).gameObject;
			row.SetActive(false);
			GameObject more = Child(root, "MoreFriend", false);
			more.AddComponent<InviteListItem>().inviteButton = Child(more, "Invite").AddComponent<Button>();
			GameObject spins = Child(root, "Spins", false);
			spins.AddComponent<Canvas>();
			UIMyFriendsSpins list = spins.AddComponent<UIMyFriendsSpins>();
			Set(list, "uiMyFriends", hub);
			Set(list, "prefabFriend", row);
			Set(list, "prefabMoreFriend", more);
			Fill(list);
			// searchFriend is one of the children Fill gave the list, and gets its InputField
			// here.
			list.transform.FindChild("searchFriend").gameObject.AddComponent<InputField>();
			spins.SetActive(true);
			Set(hub, "spins", list);
			Set(hub, "chatContent", Part<UIMyChat>(root, "Chat", typeof(Canvas)));
			Set(hub, "privateChatList", Part<UIMyFriendsPrivateList>(root, "PrivateList", typeof(Canvas)));
			Set(hub, "foot4Chat", Part<UIMyFriendsFootChat>(root, "FootChat", typeof(Canvas)));
			Set(hub, "despose", Part<UIMyFriendsFootDespose>(root, "FootSpins", typeof(Canvas)));
			// The requests view is built as BuildRelations builds it and reparented into the hub
			// as newFriends.
			GameObject relations = BuildRelations().gameObject;
			relations.transform.SetParent(root.transform, false);
			Set(hub, "newFriends", relations.GetComponent<UIMyRelations>());
			GameObject option = Child(root, "MoreOption");
			option.AddComponent<UIMyFriendMoreOption>();
			Child(option, "Text").AddComponent<Text>();
		});
	}

	// Opens the hub on its free-spin list (Ann and Cid, Eve's request pending unless said otherwise), as UIMenu "FreeSpins" does.
	VirtualList OpenHub(string requests = "{\"uid\":5,\"name\":\"Eve\",\"status\":1}")
	{
		// Ann and Cid are the friends. requests defaults to Eve pending, and an empty string gives
		// an empty request list.
		server.Reply("userfriend/list/", "{\"_d\":{\"ret\":0,\"max\":50,\"cur\":0,\"list\":[" + AnnListed + ",{\"uid\":3003,\"name\":\"Cid\",\"src\":2}]}}");
		server.Reply("relation/get/", "{\"_d\":{\"ret\":0,\"data\":[" + requests + "]}}");
		HubPrefab();
		// Show is a coroutine opening the free-spins tab. The wait needs both loads back and the
		// list filled.
		CoroutineProxy.Start(UIMyFriends.Show(UIMyFriends.showType.freeSpins));
		Assert.True(EngineHost.RunUntil(() => Shown<UIMyFriendsSpins>() != null && friends.isSpinsBack && friends.isRelationBack
			&& Shown<UIMyFriendsSpins>().transform.FindChild("vlist").GetComponent<VirtualList>().itemCount > 0));
		return Shown<UIMyFriendsSpins>().transform.FindChild("vlist").GetComponent<VirtualList>();
	}

	[Fact]
	public void OpeningTheHubLoadsFriendsAndRequestsAndListsTheFriendsWithThreeInviteRows()
	{
		var windows = Listen("WindowChange");

		VirtualList list = OpenHub();

		Assert.True(UIMyFriends.active);
		Assert.Equal(UIMyFriends.showType.freeSpins, UIMyFriends.showingPanel);
		// Two friends plus three invite rows make 5 items.
		Assert.Equal(2 + 3, list.itemCount);
		Assert.True(Shown<UIMyFriendsSpins>().transform.FindChild("addNotice").gameObject.activeSelf); // Eve's request waits
		// Opening the hub raises WindowChange exactly once.
		Assert.Single(windows);
	}

	[Fact]
	public void WithNoRequestPendingTheHubShowsItsFooterAndAFriendsChatItsTitle()
	{
		OpenHub("");
		Assert.False(Shown<UIMyFriendsSpins>().transform.FindChild("addNotice").gameObject.activeSelf);
		Assert.True(Shown<UIMyFriendsFootDespose>().GetComponent<Canvas>().enabled); // search, send all, claim all

		// The private chat takes its friend from SetChatingUID, and the title shows that friend's
		// nick.
		chat.SetChatingUID(Ann);
		Shown<UIMyFriends>().ShowPrivateChat();

		Assert.Equal(UIMyFriends.showType.privateChat, UIMyFriends.showingPanel);
		Assert.True(Shown<UIMyFriendsTitle>().GetComponent<Canvas>().enabled);
		Assert.Equal("Ann", Shown<UIMyFriendsTitle>().transform.FindChild("nick").GetComponent<Text>().text);
	}

	[Fact]
	public void TheSearchListsTheFriendsMatchingWhatIsTyped()
	{
		VirtualList list = OpenHub();
		UIMyFriendsSpins spins = Shown<UIMyFriendsSpins>();
		InputField search = spins.transform.FindChild("searchFriend").GetComponent<InputField>();
		search.onValueChanged.AddListener(spins.OnSearchTextChange); // as the prefab wires it
		spins.ShowSearch();

		// Only the last text counts. "ci" matches Cid but not Ann, and since "Cid" starts with a
		// capital, the match ignores case.
		search.text = "an";
		search.text = "ci";

		Assert.True(EngineHost.RunUntil(() => list.GetComponentsInChildren<UIMyFriendsFriendItem>().Length == 1));
		Assert.Equal("Cid", list.GetComponentInChildren<UIMyFriendsFriendItem>().transform.FindChild("nick").GetComponent<Text>().text);
	}

	[Fact]
	public void AFriendsMessageLightsTheChatTabAndTheFirstWorldChatShowsTheSpeakerTip()
	{
		OpenHub();
		Prefab("MyFriends/UI_SpeakerTip", root =>
		{
			UISpeakerTip tip = root.AddComponent<UISpeakerTip>();
			Set(tip, "popUp", FadePopup(root));
			Set(tip, "btn", Child(root, "Button").AddComponent<Text>());
			Set(tip, "toggle", Child(root, "Toggle").AddComponent<Toggle>());
		});
		Transform tab = Shown<UIMyFriendsTab>().transform;
		Assert.False(tab.FindChild("chatNotice").gameObject.activeSelf);

		chat.OnRecvMessage(new YIM.TextMessage { ChatType = YIM.ChatType.PrivateChat, SenderID = "2002", Content = "{\"msg\":\"Hi\"}" });
		EngineHost.Step();
		Assert.True(tab.FindChild("chatNotice").gameObject.activeSelf);

		// The first visit to the world chat tab shows the speaker tip and counts it, so
		// speakerTipCount goes to 1.
		tab.FindChild("Tab2").GetComponent<Button>().onClick.Invoke();
		Assert.True(EngineHost.RunUntil(() => Shown<UISpeakerTip>() != null && Shown<UISpeakerTip>().GetComponent<Popup>().visible));
		Assert.Equal(UIMyFriends.showType.globalChat, UIMyFriends.showingPanel);
		Assert.True(Shown<UIMyChat>().GetComponent<Canvas>().enabled);
		Assert.Equal(1, chat.speakerTipCount);
	}

	/// <summary>
	/// Each case pairs a relation/add ret with the text key of the tip it should show, and each
	/// checks the same request and the loading cover.
	/// </summary>
	[Theory]
	[InlineData(0, "UI.MyFriends.addSucc")]
	[InlineData(-6, "UI.MyFriends.addCD")]
	[InlineData(-7, "UI.MyFriends.addDailyLimit")]
	[InlineData(-9, "UI.MyFriends.addLimit")]
	public void AddingAWorldChatterFromTheHeadMenuSendsTheRequestAndSaysHowItWent(int ret, string key)
	{
		Texts(key, "told " + key);
		OpenHub();
		chat.speakerTipCount = 3; // the speaker tip was seen
		Shown<UIMyFriendsTab>().transform.FindChild("Tab2").GetComponent<Button>().onClick.Invoke();
		Assert.Equal(UIMyFriends.showType.globalChat, UIMyFriends.showingPanel);
		server.Reply("relation/add/", "{\"_d\":{\"ret\":" + ret + "}}");

		// The head menu for uid 4004, opened at the origin. Its button sends relation/add with src
		// search whatever the answer, and loading ends.
		UIMyFriendMoreOption.Show(Vector3.zero, 4004);
		Shown<UIMyFriendMoreOption>().OnBtnClick();
		Assert.True(EngineHost.RunUntil(() => ShownTips().Contains("told " + key)));

		Assert.Equal("4004", LastRequest("relation/add/").Form["fuid"]);
		Assert.Equal("search", LastRequest("relation/add/").Form["src"]);
		Assert.False(Global.loadingActive);
	}

	[Fact]
	public void DeletingAFriendSendsRelationDelAndRefreshesTheFreeSpinList()
	{
		VirtualList list = OpenHub();
		server.Reply("relation/del/", "{\"_d\":{\"ret\":0}}");

		// Show(Ann) opens the confirm popup registered with the hub; confirming sends relation/del
		// for her.
		UIMyFriendDelete.Show(Ann);
		Shown<UIMyFriendDelete>().OnBtnDeleteClick();
		// With Ann gone, the list is Cid plus the three invite rows, 1 + 3.
		Assert.True(EngineHost.RunUntil(() => !Global.loadingActive && list.itemCount == 1 + 3));

		Assert.Equal("2002", LastRequest("relation/del/").Form["fuid"]);
		Assert.False(friends.HasFriend(Ann));
		// The requests view's Canvas stays disabled through the delete.
		Assert.False(Shown<UIMyRelations>().GetComponent<Canvas>().enabled);
	}

	[Fact]
	public void AChatListRowShowsTheNewestMessageOfItsFriendAsItArrives()
	{
		LoadFriends(AnnListed);
		chat.OnRecvMessage(new YIM.TextMessage { ChatType = YIM.ChatType.PrivateChat, SenderID = "2002", Content = "{\"msg\":\"Hi\"}" });
		EngineHost.Step();
		chat.ClearPersonalChatNewTag(Ann);
		GameObject list = new GameObject("List");
		UIMyFriendsFriendItem row = FriendRow(list);
		// Initialised as a chatList row: msg shows Ann's newest message and notice marks an unread
		// one. The first message was marked read above.
		row.Init(friends.GetFriendByUID(Ann), UIMyFriends.showType.chatList, null);
		Assert.Equal("Hi", row.transform.FindChild("msg").GetComponent<Text>().text);
		Assert.False(row.transform.FindChild("notice").gameObject.activeSelf);

		// A newer message updates the same row in place, without another Init, and lights its
		// notice.
		chat.OnRecvMessage(new YIM.TextMessage { ChatType = YIM.ChatType.PrivateChat, SenderID = "2002", Content = "{\"msg\":\"Are you there?\"}" });
		EngineHost.Step();

		Assert.Equal("Are you there?", row.transform.FindChild("msg").GetComponent<Text>().text);
		Assert.True(row.transform.FindChild("notice").gameObject.activeSelf);
	}
	#endregion

	#region Leaderboard and visits
	/// <summary>
	/// Two ranked players, Gus with uid 7 and Hal with uid 8, so a filled tab list holds 2 items.
	/// </summary>
	const string Ranks = "{\"_d\":{\"ret\":0,\"self\":12,\"list\":[{\"uid\":7,\"name\":\"Gus\",\"star\":30,\"rank\":1},{\"uid\":8,\"name\":\"Hal\",\"star\":20,\"rank\":2}]}}";

	// The leaderboard's prefabs: the panel (three tabs, each a list) and its row.
	static void LeaderboardPrefabs()
	{
		Prefab("Leaderboard/LeaderboardItem", root => Fill(root.AddComponent<LeaderboardListItem>()));
		Prefab("Leaderboard/LeaderboardPanel", root =>
		{
			LeaderboardPanel panel = root.AddComponent<LeaderboardPanel>();
			panel.popup = FadePopup(root);
			panel.inviteItem = Part<InviteListItem>(root, "Invite");
			panel.connectItem = Part<ConnectListItem>(root, "Connect");
			panel.tabGroup = Child(root, "Tabs").AddComponent<TabGroup>();
			panel.tabGroup.buttons = new Button[3];
			for (int i = 0; i < 3; i++)
			{
				panel.tabGroup.buttons[i] = Child(panel.tabGroup.gameObject, "Tab" + i).AddComponent<Button>();
				// Each tab has its own VirtualList and ScrollRect, at the same index as its
				// button.
				panel.lists[i] = List(root, "List" + i);
				panel.scrollRects[i] = panel.lists[i].GetComponent<ScrollRect>();
			}
			panel.closeButton = Child(root, "Close").AddComponent<Button>();
			panel.panelCloseButton = Child(root, "PanelClose").AddComponent<Button>();
			panel.titleText = Child(root, "Title");
			panel.loading = Child(root, "Loading");
		});
	}

	// Opens the leaderboard on its global tab, as UIMenu "Leaderboards" does.
	LeaderboardPanel OpenLeaderboard()
	{
		// Playing state, maxIslandId 9 and a main camera are in place before the panel
		// initialises.
		Global.gameStatus = GameStatus.Playing;
		Global.userData.maxIslandId = 9;
		MainCamera();
		LeaderboardPrefabs();
		FriendsController.GetInstance().RequestData();
		server.Reply("rank/getNew/", Ranks);
		CoroutineProxy.Start(LeaderboardPanel.Initialize());
		Assert.True(EngineHost.RunUntil(() => Shown<LeaderboardPanel>() != null));
		LeaderboardPanel panel = Shown<LeaderboardPanel>();
		// Show(0) opens the global tab, which asks rank/getNew/ with type global.
		LeaderboardPanel.Show(0);
		Assert.True(EngineHost.RunUntil(() => panel.lists[0].itemCount == 2));
		return panel;
	}

	[Fact]
	public void TheLeaderboardAsksForEachTabsRanksAndListsThem()
	{
		LeaderboardPanel panel = OpenLeaderboard();
		Assert.Equal("global", LastRequest("rank/getNew/").Form["type"]);

		// Pressing tab 1 asks for type local. The total of 2 requests shows tab 0 was not asked
		// again.
		panel.tabGroup.buttons[1].onClick.Invoke();
		Assert.True(EngineHost.RunUntil(() => panel.lists[1].itemCount == 2));
		Assert.Equal("local", LastRequest("rank/getNew/").Form["type"]);
		Assert.Equal(2, server.Requests.Count);
	}

	[Fact]
	public void ATabChosenWhileAnotherTabsRanksLoadIsAskedForOnceThatLoadEnds()
	{
		Global.gameStatus = GameStatus.Playing;
		MainCamera();
		LeaderboardPrefabs();
		// The reply is held back 300 ms, so tab 1 is pressed while tab 0's request is still out.
		// Its local request still goes once that load ends.
		server.Reply("rank/getNew/", Ranks, delayMs: 300);
		CoroutineProxy.Start(LeaderboardPanel.Initialize());
		Assert.True(EngineHost.RunUntil(() => Shown<LeaderboardPanel>() != null));
		LeaderboardPanel panel = Shown<LeaderboardPanel>();
		LeaderboardPanel.Show(0);
		Assert.True(EngineHost.RunUntil(() => LastRequest("rank/getNew/") != null));

		panel.tabGroup.buttons[1].onClick.Invoke();
		Assert.True(EngineHost.RunUntil(() => panel.lists[1].itemCount == 2));
		Assert.Equal("local", LastRequest("rank/getNew/").Form["type"]);
	}

	[Fact]
	public void VisitingARankedPlayersIslandFliesTheCameraThereAndAsksForTheIsland()
	{
		OpenLeaderboard();
		VisitIsland();
		// Planet(1) puts the visited player on island 1.
		server.Reply("userplanet/get/", Planet(1));
		// Gus's leaderboard row with its check button, as the list shows it
		LeaderboardListItem row = Part<LeaderboardListItem>(new GameObject("List"), "Row");
		LeaderboardData gus = new LeaderboardData();
		gus.Parse(JsonMapper.ToObject("{\"uid\":7,\"name\":\"Gus\",\"star\":30,\"rank\":4}"));
		row.nick.gameObject.AddComponent<VIPName>();
		row.data = gus;
		Child(row.gameObject, "Nick").AddComponent<Text>();
		GameObject check = Child(row.gameObject, "Check", false);
		check.AddComponent<Button>();
		// The check button points at Gus's row, data at rank 4, so pressing it visits uid 7.
		check.AddComponent<LeaderboardCheckBtn>().instance = row;
		check.SetActive(true);

		check.GetComponent<Button>().onClick.Invoke();

		Assert.True(EngineHost.RunUntil(() => Global.camera.status == CameraStatus.ToFriendIsland));
		Global.camera.PauseAnimation(CameraStatus.FriendIsland); // the host ends the clip, as the animator's event does
		// Two requests by then: the rank list and userplanet/get/ with Gus's uid.
		Assert.True(EngineHost.RunUntil(() => Global.camera.status == CameraStatus.FriendIsland && server.Requests.Count == 2));
		Assert.Equal("7", LastRequest("userplanet/get/").Form["puid"]);
	}

	// The main scene's island for visits, and its loading bar; the visited islands' bundles as the build ships them.
	static Island VisitIsland()
	{
		// Islands 1 and 2 get asset entries and bundles, since the visits load both.
		Global.userData.maxIslandId = 9;
		for (int id = 1; id <= 2; id++) AssetBundleManager.islandAssets[id] = new IslandAsset { islandId = id, islandAssetBundle = "island_" + id, uiIslandAssetBundle = "uiisland_" + id };
		Bundle("island_1");
		Bundle("island_2");
		Prefab("Common/IslandLoading", root => root.AddComponent<IslandLoading>().text = Child(root, "Text").AddComponent<Text>());
		// Built inactive so Island and FriendIsland are both present before either wakes.
		GameObject go = new GameObject("FriendIsland");
		go.SetActive(false);
		Island island = go.AddComponent<Island>();
		go.AddComponent<FriendIsland>();
		go.SetActive(true);
		return island;
	}

	/// <summary>
	/// cur_planet is the island the visit loads, as the second visit's islandId of 2 shows.
	/// </summary>
	static string Planet(int islandId) { return "{\"_d\":{\"ret\":0,\"name\":\"Gus\",\"planet\":{\"cur_planet\":" + islandId + ",\"star\":30,\"building\":[{\"lv\":3,\"hp\":1}]}}}"; }

	[Fact]
	public void AVisitShowsThePlayersIslandAndAVisitAfterGoingBackShowsTheNext()
	{
		Global.gameStatus = GameStatus.Playing;
		MainCamera();
		Island island = VisitIsland();
		EngineHost.Step();
		server.Reply("userplanet/get/", Planet(1));

		EventCenter.Invoke("ToFriendIsland", 7);
		Assert.True(EngineHost.RunUntil(() => Global.camera.status == CameraStatus.ToFriendIsland));
		Global.camera.PauseAnimation(CameraStatus.FriendIsland);
		Assert.True(EngineHost.RunUntil(() => island.visible && island.data != null && island.data.uid == 7, 300));

		// Going back hides the island and clears its data. The next visit loads fresh data, uid 8
		// on island 2.
		EventCenter.Invoke("HideFriendIsland");
		Global.camera.PauseAnimation(CameraStatus.Play);
		Assert.True(EngineHost.RunUntil(() => !island.visible && island.data == null, 300));

		server.Reply("userplanet/get/", Planet(2));
		EventCenter.Invoke("ToFriendIsland", 8);
		Assert.True(EngineHost.RunUntil(() => Global.camera.status == CameraStatus.ToFriendIsland));
		Global.camera.PauseAnimation(CameraStatus.FriendIsland);
		Assert.True(EngineHost.RunUntil(() => island.visible && island.data != null && island.data.uid == 8, 300));
		Assert.Equal(2, island.data.islandId);
	}

	[Fact]
	public void OvertakingAFriendLetsThePlayerClaimTheRewardOnceAndTheButtonGoes()
	{
		// Gus has 10 stars and the player 12, so he is overtaken and the button's effect is lit.
		// The reward's tili of 5 shows as the energy text.
		Global.userData.beyondFriend = new BeyondFriendData(JsonMapper.ToObject("{\"name\":\"Gus\",\"star\":10,\"reward\":{\"tili\":5,\"money\":300}}"));
		Global.userData.stars = 12;
		Prefab("BeyondFriend/BeyondFriendButton", root => Fill(root.AddComponent<BeyondFriendButton>()));
		Prefab("BeyondFriend/BeyondFriendReward", root =>
		{
			BeyondFriendReward reward = root.AddComponent<BeyondFriendReward>();
			reward.popup = FadePopup(root);
			Fill(reward);
		});
		server.Reply("userfriend/beyond/", "{\"_d\":{\"ret\":0,\"money\":5300}}");
		CoroutineProxy.Start(BeyondFriendButton.Initialize());
		Assert.True(EngineHost.RunUntil(() => Shown<BeyondFriendButton>() != null));
		Assert.True(Shown<BeyondFriendButton>().effect.activeSelf);

		Shown<BeyondFriendButton>().OnClick();
		Assert.True(EngineHost.RunUntil(() => Shown<BeyondFriendReward>() != null && Shown<BeyondFriendReward>().popup.visible));
		Assert.Equal("5", Shown<BeyondFriendReward>().energy.text);
		Shown<BeyondFriendReward>().OnClick();

		// Claiming posts userfriend/beyond/, sets money to the reply's 5300 and removes the
		// button.
		Assert.True(EngineHost.RunUntil(() => Shown<BeyondFriendButton>() == null && !Global.loadingActive));
		Assert.NotNull(LastRequest("userfriend/beyond/"));
		Assert.Equal(5300, Global.userData.money);
	}
	#endregion

	#region Profile
	[Fact]
	public void TheProfileShowsTheStealStatisticsAndTheRanksFromTheServer()
	{
		// steal_succ 4 and steal_fail 1 are the figures the profile shows. steal_total is parsed
		// but not checked.
		Global.tj.Parse(JsonMapper.ToObject("{\"steal_total\":5,\"steal_succ\":4,\"steal_fail\":1}"));
		Texts("Map.DailyMoneyForm", "{0}/day");
		Texts("UI.info.world", "World ");
		// The shields are filled only when null, so sprites already there are kept.
		UIMain.shields = UIMain.shields ?? new Sprite[2];
		Prefab("Profile/UI_Profile", root =>
		{
			FadePopup(root);
			UIProfile ui = root.AddComponent<UIProfile>();
			GameObject nick = Child(root, "Nick");
			nick.AddComponent<Text>();
			Set(ui, "vipName", nick.AddComponent<VIPName>());
			// One pet image per entry in Pet.datas.
			ui.pets = new Image[Pet.datas.Count];
			for (int i = 0; i < ui.pets.Length; i++) ui.pets[i] = Child(root, "Pet" + i).AddComponent<Image>();
			Fill(ui);
			foreach (string stat in new[] { "stealSucTimes", "stealFailTimes", "worldRank" })
			{
				GameObject go = Child(root, stat);
				go.AddComponent<Text>();
				// UITextManager's attr names the value each text shows, the same as the child's
				// name.
				go.AddComponent<UITextManager>().attr = stat;
			}
		});
		server.Reply("profile/get", "{\"_d\":{\"ret\":0,\"rank\":{\"world\":12,\"local\":3,\"friend\":1},\"pet\":[]}}");
		bool ready = false;
		IEnumerator Open() { yield return UIProfile.Initialize(); UIProfile.show(); ready = true; }

		CoroutineProxy.Start(Open());
		Assert.True(EngineHost.RunUntil(() => ready));
		// One more engine step after show, before the texts are read.
		EngineHost.Step();

		Transform profile = Shown<UIProfile>().transform;
		Assert.Equal("profile/get", Assert.Single(server.Requests).Cgi);
		Assert.Equal("4", profile.FindChild("stealSucTimes").GetComponent<Text>().text);
		Assert.Equal("1", profile.FindChild("stealFailTimes").GetComponent<Text>().text);
		// worldRank starts with the UI.info.world text and contains the reply's world rank of 12.
		Assert.StartsWith("World ", profile.FindChild("worldRank").GetComponent<Text>().text);
		Assert.Contains("12", profile.FindChild("worldRank").GetComponent<Text>().text);
	}
	#endregion

	#region Horn
	static void HornPrefab()
	{
		Prefab("TopTip/Horn", root =>
		{
			root.AddComponent<CanvasGroup>();
			root.AddComponent<Horn>();
			GameObject bar = Child(root, "Bar");
			bar.AddComponent<RectTransform>().sizeDelta = new Vector2(100, 30);
			Child(bar, "Text").AddComponent<Text>();
		});
	}

	[Fact]
	public void HornMessagesScrollAcrossTheTopOneAfterTheOtherThenTheBarGoes()
	{
		HornPrefab();
		// The first message must be on the bar before the second is sent. The second follows it,
		// and the bar goes once both have run.
		Horn.Show("Sea battle tonight");
		Assert.True(EngineHost.RunUntil(() => Horn.visible && Shown<Horn>().GetComponentInChildren<Text>().text == "Sea battle tonight"));

		Horn.Show("Double coins");
		Assert.True(EngineHost.RunUntil(() => Shown<Horn>().GetComponentInChildren<Text>().text == "Double coins"));

		Assert.True(EngineHost.RunUntil(() => !Horn.visible && Shown<Horn>() == null));
	}

	[Fact]
	public void NoHornIsShownWhileTheGuideRuns()
	{
		HornPrefab();
		// With guide set to 1, Horn.Show shows nothing: no bar appears during the bounded run.
		Global.userData.guide = 1;

		Horn.Show("Sea battle tonight");
		EngineHost.RunUntil(() => false, 10);

		Assert.False(Horn.visible);
		Assert.Null(Shown<Horn>());
	}
	#endregion
}
