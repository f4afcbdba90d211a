using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using LitJson;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The friends jobs: claiming a friend's free spin, chatting, adding a friend by UID; and the rules they rest on.
[Collection("Engine")]
public class FriendsTests : IDisposable
{
	const int Self = 1001, Ann = 2002;
	const string AnnListed = "{\"uid\":2002,\"name\":\"Ann\",\"src\":2,\"status\":2}";

	readonly LoopbackServer server = new LoopbackServer();
	readonly MyFriendsMgr friends;
	readonly MyChatMgr chat;

	// What GameController.Awake does: the game's HTTP hooks (base URL pointed at the test's server), then the two managers.
	public FriendsTests()
	{
		EngineHost.Reset();
		EventCenter.RemoveAll();
		Global.Reset();
		GameObject hooks = new GameObject("GameController");
		hooks.SetActive(false);
		GameController controller = hooks.AddComponent<GameController>();
		HTTP.beforeReqeust = (HTTP.BeforeRequest)Delegate.CreateDelegate(typeof(HTTP.BeforeRequest), controller, "GameHTTPBeforeRequest");
		HTTP.beforeCallback = (HTTP.BeforeCallback)Delegate.CreateDelegate(typeof(HTTP.BeforeCallback), controller, "GameHTTPBeforeCallback");
		Global.CgiBaseUrl = server.BaseUrl;
		Global.userData.uid = Self;
		GameObject managers = new GameObject("GameController");
		friends = managers.AddComponent<MyFriendsMgr>();
		chat = managers.AddComponent<MyChatMgr>();
		InitTopTip();
	}

	public void Dispose()
	{
		HTTP.beforeReqeust = null;
		HTTP.beforeCallback = null;
		EventCenter.RemoveAll();
		EngineHost.Reset();
		server.Dispose();
	}

	static void Set(object target, string field, object value)
	{
		target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
	}

	static GameObject Child(GameObject parent, string name, bool active = true)
	{
		GameObject go = new GameObject(name);
		go.SetActive(active);
		go.transform.SetParent(parent.transform, false);
		return go;
	}

	// What StartScene does: the top-tip pool on the global canvas, from the build's TopTip prefab (its bundle file and the prefab).
	static void InitTopTip()
	{
		EngineHost.RegisterAsset("Prefabs/Common/GlobalCanvas", new GameObject("GlobalCanvas", typeof(RectTransform)));
		string bundle = Path.Combine(Application.streamingAssetsPath, "AssetBundles", "Android", "assets", "toptip");
		Directory.CreateDirectory(Path.GetDirectoryName(bundle));
		File.WriteAllBytes(bundle, new byte[] { 1 });
		GameObject root = new GameObject("TopTip", typeof(RectTransform));
		root.SetActive(false);
		TopTip tip = root.AddComponent<TopTip>();
		tip.panel = Child(root, "Panel").AddComponent<RectTransform>();
		tip.mask = Child(tip.panel.gameObject, "Mask");
		tip.mask.AddComponent<RectTransform>();
		Child(tip.mask, "Text").AddComponent<Text>();
		EngineHost.RegisterAsset("TopTip/TopTip", root);
		// a fresh start: no asset requests or queued toasts left in the game's statics by an earlier test
		((IDictionary)typeof(GameAssets).GetField("requests", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
		((Queue)typeof(TopTip).GetField("queue", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
		bool ready = false;
		IEnumerator Init() { yield return TopTip.Initialize(); ready = true; }
		CoroutineProxy.Start(Init());
		Assert.True(EngineHost.RunUntil(() => ready));
	}

	// The wheel's energy counter, which sets the player's energy on "AddEnergy".
	static void BuildWheelEnergy()
	{
		GameObject wheel = new GameObject("Wheel");
		Child(wheel, "Energy").AddComponent<MeshRenderer>();
		GameObject go = Child(wheel, "WheelEnergy", false);
		GameObject extraText = Child(Child(go, "Container"), "ExtraText");
		WheelEnergy energy = go.AddComponent<WheelEnergy>();
		Set(energy, "energy", Child(go, "EnergyText").AddComponent<Text>());
		Set(energy, "extra", Child(go, "Extra").AddComponent<Text>());
		Set(energy, "nextTime", Child(extraText, "nextTime").AddComponent<Text>());
		Child(extraText, "ExtraSpins");
		go.SetActive(true);
	}

	List<object> Listen(string name)
	{
		var got = new List<object>();
		EventCenter.AddListener(name, arg => got.Add(arg));
		return got;
	}

	void LoadFriends(string listed, int claimed = 3)
	{
		server.Reply("userfriend/list/", "{\"_d\":{\"ret\":0,\"max\":50,\"cur\":" + claimed + ",\"list\":[" + listed + "]}}");
		friends.LoadSpinsData();
		Assert.True(EngineHost.RunUntil(() => friends.isSpinsBack));
	}

	LoopbackServer.Request LastRequest(string cgi)
	{
		return server.Requests.FindLast(r => r.Cgi == cgi);
	}

	#region Free spins
	[Fact]
	public void ClaimingAFriendsFreeSpinSendsItsRequestAndRaisesEnergyToTheReply()
	{
		Global.wheelData.maxEnergy = 50;
		Global.wheelData.energy = 30;
		BuildWheelEnergy();
		LoadFriends(AnnListed);
		server.Reply("userfriend/get/", "{\"_d\":{\"ret\":0,\"tili\":35}}");
		bool? claimed = null;

		friends.Claim1Spin(Ann, ok => claimed = ok);
		Assert.True(EngineHost.RunUntil(() => claimed != null));

		Assert.Equal("2002", LastRequest("userfriend/get/").Form["puid"]);
		Assert.True(claimed);
		Assert.Equal(35, Global.wheelData.energy);
		Assert.False(friends.GetFriendByUID(Ann).canClaim);
		Assert.Equal(4, friends.spinsClaimed);
	}

	[Fact]
	public void ARefusedClaimLeavesTheSpinAndTheEnergy()
	{
		Global.wheelData.maxEnergy = 50;
		Global.wheelData.energy = 30;
		LoadFriends(AnnListed);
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
	#endregion

	#region Chat
	[Fact]
	public void SendingAChatMessageRecordsItAndRaisesMyFriendNewMsg()
	{
		LoadFriends(AnnListed);
		var newMsgs = Listen("MyFriendNewMsg");
		var fails = Listen("ChatRequestFail");
		chat.SetChatingUID(Ann);

		bool sent = chat.SendMessagePersonal("Hello Ann");

		Assert.False(sent); // nobody is logged in to chat: the send fails, and the message shows as failed
		ChatMsg msg = chat.GetLastPersonalMsg(Ann);
		Assert.Equal("Hello Ann", msg.msg);
		Assert.Equal(Self, msg.senderID);
		Assert.NotEqual(YIM.ErrorCode.Success, msg.status);
		Assert.Equal(Ann, chat.personalChatList[0].uid);
		Assert.False(chat.hasNewChat);
		Hashtable ht = (Hashtable)Assert.Single(newMsgs);
		Assert.Equal(Ann, ht["uid"]);
		Assert.Equal(true, ht["newChat"]);
		Assert.Equal(msg.requestID, Assert.Single(fails));
	}

	[Fact]
	public void AWorldMessageCarriesTheSendersNameAndRaisesMyFriendNewMsg()
	{
		Global.userData.nick = "Bob";
		var newMsgs = Listen("MyFriendNewMsg");

		chat.SendMessageGlobal("Hi all");

		GlobalChatMsg msg = chat.GetlastGlobalMsg();
		Assert.Equal(1, chat.globalChatCount);
		Assert.Equal("Hi all", msg.msg);
		Assert.Equal("Bob", msg.nick);
		Assert.Equal(Self, msg.senderID);
		Assert.Equal(true, ((Hashtable)Assert.Single(newMsgs))["global"]);
	}

	[Fact]
	public void AFriendsMessageIsNewUntilReadAndAStrangersIsNotKept()
	{
		LoadFriends(AnnListed);
		var newMsgs = Listen("MyFriendNewMsg");

		chat.OnRecvMessage(new YIM.TextMessage { ChatType = YIM.ChatType.PrivateChat, SenderID = "2002", Content = "{\"msg\":\"Hi Bob\"}" });
		chat.OnRecvMessage(new YIM.TextMessage { ChatType = YIM.ChatType.PrivateChat, SenderID = "3003", Content = "{\"msg\":\"Hi\"}" });
		EngineHost.Step();

		Assert.Equal("Hi Bob", chat.GetLastPersonalMsg(Ann).msg);
		Assert.Equal(1, chat.personalChatCount);
		Assert.Equal(Ann, ((Hashtable)Assert.Single(newMsgs))["uid"]);
		Assert.True(chat.hasNewChat);
		chat.ClearPersonalChatNewTag(Ann);
		Assert.False(chat.PersonalChatHasNewMsg(Ann));
		Assert.False(chat.hasNewChat);
	}

	[Fact]
	public void AFriendRemovedByTheServerTakesTheChatAlong()
	{
		LoadFriends(AnnListed);
		chat.OnRecvMessage(new YIM.TextMessage { ChatType = YIM.ChatType.PrivateChat, SenderID = "2002", Content = "{\"msg\":\"Bye\"}" });
		EngineHost.Step();

		EventCenter.Invoke("FriendListChanged", JsonMapper.ToObject("{\"action\":\"del\",\"uid\":2002}"));

		Assert.False(friends.HasFriend(Ann));
		Assert.Equal(0, chat.personalChatCount);
		Assert.Null(chat.GetLastPersonalMsg(Ann));
	}
	#endregion

	#region Friend requests
	[Fact]
	public void AddingAFriendByUidRefusesEmptyOrOwnUidAndSendsRelationAddOtherwise()
	{
		GameObject go = new GameObject("UIMyRelations");
		go.SetActive(false);
		go.AddComponent<Canvas>();
		UIMyRelations relations = go.AddComponent<UIMyRelations>();
		InputField input = Child(go, "Input").AddComponent<InputField>();
		Set(relations, "inviteInput", input);
		Set(relations, "vlist", Child(go, "List", false).AddComponent<VirtualList>());
		Set(relations, "prefabRelationItem", Child(go, "RelationItem", false));
		go.SetActive(true);
		server.Reply("relation/add/", "{\"_d\":{\"ret\":0}}");

		input.text = string.Empty;
		relations.OnBtnAddClick();
		input.text = Self.ToString();
		relations.OnBtnAddClick();
		EngineHost.Step();
		Assert.Empty(server.Requests);

		input.text = "2002";
		relations.OnBtnAddClick();
		Assert.True(Global.loadingActive);
		Assert.True(EngineHost.RunUntil(() => !Global.loadingActive));

		LoopbackServer.Request request = Assert.Single(server.Requests);
		Assert.Equal("relation/add/", request.Cgi);
		Assert.Equal("2002", request.Form["fuid"]);
		Assert.Equal("search", request.Form["src"]);
		Assert.Equal(string.Empty, input.text);
	}

	[Fact]
	public void PendingRequestsAreCountedAndIgnoredTogether()
	{
		server.Reply("relation/get/", "{\"_d\":{\"ret\":0,\"data\":[{\"uid\":5,\"status\":1},{\"uid\":6,\"status\":2},{\"uid\":7,\"status\":1}]}}");
		server.Reply("relation/reject/", "{\"_d\":{\"ret\":0}}");
		friends.LoadRelationData();
		Assert.True(EngineHost.RunUntil(() => friends.isRelationBack));
		Assert.Equal(2, friends.relationNotManagedNum);
		bool? ignored = null;

		friends.IgnoreAll(ok => ignored = ok);
		Assert.True(EngineHost.RunUntil(() => ignored != null));

		Assert.True(ignored);
		Assert.Equal("5,7", LastRequest("relation/reject/").Form["fuid"]);
		Assert.Equal(1, friends.relationsCount);
		Assert.False(friends.relationNotManaged);
	}
	#endregion
}
