/*
 * Awake publishes the instance and resets the static login flags. Init must supply the room id
 * before YIMLogin, which logs in with the player's uid and joins that room only after a successful
 * login. The SDK's receive callback only queues messages, and Update drains the queue on the main
 * thread into either the world list or the sender's private record. Private records are ordered
 * newest first, and sent messages are stored even when sending fails. Neither list is capped when
 * a message is added; trimming to MaxMsgCount happens only in CleanSomeMsgRecord and
 * CleanGlobalMsgOnOpen.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;

// 聊天管理：登录 YIM 聊天、进世界频道；记下世界消息和与好友的私聊、新消息标记，有新消息时发 MyFriendNewMsg
public class MyChatMgr : MonoBehaviour {
    public static MyChatMgr instance { get; private set; }
    public static bool isChatLoginSucc { get; private set; }
    public static bool isChatJoinRoomSucc { get; private set; }

    const int MaxMsgCount = 100;

    string _roomID;
    List<GlobalChatMsg> _globalMsgs = new List<GlobalChatMsg>(MaxMsgCount);
    /// <summary>
    /// Written from the SDK callback and read in Update, always under a lock on the queue itself.
    /// </summary>
    Queue<YIM.TextMessage> _recvMsgs = new Queue<YIM.TextMessage>();

    public List<PersonalChatRecord> personalChatList { get; private set; }
    public int personalChatCount { get { return personalChatList.Count; } }
    public int globalChatCount { get { return _globalMsgs.Count; } }

    //——————设置——————
    public bool canShowChatTip = true;
    public int speakerTipCount {
        get { return UserPrefs.GetInt("SpeakerTipCount", 0); }
        set { UserPrefs.SetInt("SpeakerTipCount", value); }
    }
    /// <summary>
    /// The persisted count allows the tip for values 0 to 2 and stops it from 3 on.
    /// </summary>
    public bool canShowSpeakerTip { get { return speakerTipCount < 3; } }

    //——————正在聊天的好友，0为世界频道——————
    public int chatingUID { get; private set; }
    /// <summary>
    /// Any uid of 0 or below counts as the world channel.
    /// </summary>
    public bool isOnGlobalChating { get { return chatingUID <= 0; } }
    public void SetChatingUID(int uid) {
        chatingUID = uid;
    }

    public bool hasNewChat {
        get {
            foreach (var record in personalChatList) {
                if (record.hasNew) {
                    return true;
                }
            }
            return false;
        }
    }

    void Awake() {
        instance = this;
        isChatLoginSucc = false;
        isChatJoinRoomSucc = false;
        personalChatList = new List<PersonalChatRecord>();
    }

    public void Init(JsonData chatCfg) {
        _roomID = JsonUtils.GetString(chatCfg, "room", string.Empty);
    }

    public void YIMLogin() {
        // Only a success stops a retry; after a failed login, a new call logs in again.
        if (isChatLoginSucc) {
            return;
        }
        YIM.YIMClient.Login(Global.userData.uid.ToString(), OnLogin, OnRecvMessage);
    }

    void OnLogin(YIM.ErrorCode code) {
        isChatLoginSucc = code == YIM.ErrorCode.Success;
        if (!isChatLoginSucc) {
            Debug.LogWarning("YIM login fail: " + code);
            return;
        }
        // The join result is only stored; a failed join is not retried here.
        YIM.YIMClient.JoinChatRoom(_roomID, (joinCode) => { isChatJoinRoomSucc = joinCode == YIM.ErrorCode.Success; });
    }

    //——————私聊——————
    PersonalChatRecord GetRecord(int uid) {
        return personalChatList.Find((record) => record.uid == uid);
    }

    public List<ChatMsg> GetPersonalChatList(int uid) {
        var record = GetRecord(uid);
        // The fallback list is new on each call, so adding to it does not create a record.
        return record == null ? new List<ChatMsg>() : record.msgs;
    }

    public ChatMsg GetLastPersonalMsg(int uid) {
        var record = GetRecord(uid);
        if (record == null || record.msgs.Count <= 0) {
            return null;
        }
        // The last element is the newest, because AddPersonalMsg appends.
        return record.msgs[record.msgs.Count - 1];
    }

    public bool PersonalChatHasNewMsg(int uid) {
        var record = GetRecord(uid);
        return record != null && record.hasNew;
    }

    public void ClearPersonalChatNewTag(int uid) {
        var record = GetRecord(uid);
        if (record != null) {
            record.hasNew = false;
        }
    }

    public void RemoveChatRecord(int uid) {
        personalChatList.RemoveAll((record) => record.uid == uid);
    }

    //好友列表刷新后：去掉已不是好友的聊天记录，每个聊天只留最近的消息
    public void CleanSomeMsgRecord() {
        personalChatList.RemoveAll((record) => !MyFriendsMgr.instance.HasFriend(record.uid));
        foreach (var record in personalChatList) {
            if (record.msgs.Count > MaxMsgCount) {
                // Keeps the newest MaxMsgCount messages: a chat with 130 messages loses its first
                // 30.
                record.msgs.RemoveRange(0, record.msgs.Count - MaxMsgCount);
            }
        }
    }

    //最近有消息的聊天排在最前
    void AddPersonalMsg(MyFriendData friend, ChatMsg msg, bool isNew) {
        var record = GetRecord(friend.uid);
        bool newChat = record == null;
        if (newChat) {
            record = new PersonalChatRecord(friend);
        }
        else {
            personalChatList.Remove(record);
        }
        // Removing and then inserting moves the record to the front: [A, B, C] with a new message
        // for C becomes [C, A, B].
        personalChatList.Insert(0, record);
        record.msgs.Add(msg);
        // The player's own messages pass false, which never clears a mark that is already set.
        record.hasNew = record.hasNew || isNew;
        EventCenter.Invoke("MyFriendNewMsg", Utils.Hash("uid", friend.uid, "newChat", newChat));
    }

    //——————世界频道——————
    public GlobalChatMsg GetGlobalMsgByIndex(int index) {
        if (index < 0 || index >= _globalMsgs.Count) {
            return null;
        }
        return _globalMsgs[index];
    }

    public GlobalChatMsg GetlastGlobalMsg() {
        // An empty list gives index -1 and so null.
        return GetGlobalMsgByIndex(_globalMsgs.Count - 1);
    }

    public void CleanGlobalMsgOnOpen() {
        if (_globalMsgs.Count > MaxMsgCount) {
            _globalMsgs.RemoveRange(0, _globalMsgs.Count - MaxMsgCount);
        }
    }

    void AddGlobalMsg(GlobalChatMsg msg) {
        _globalMsgs.Add(msg);
        EventCenter.Invoke("MyFriendNewMsg", Utils.Hash("global", true));
    }

    //——————发送：发出的消息都记下，发送失败的带着失败状态，并发 ChatRequestFail——————
    public bool SendMessagePersonal(string text) {
        MyFriendData friend = MyFriendsMgr.instance.GetFriendByUID(chatingUID);
        if (chatingUID <= 0 || friend == null) {
            return false;
        }
        string content = PackMsg(text);
        ulong requestID;
        var code = YIM.YIMClient.SendTextMessage(chatingUID.ToString(), YIM.ChatType.PrivateChat, content, out requestID);
        // Stored before OnSend, together with the SDK code, so a failed message still shows in the
        // chat.
        AddPersonalMsg(friend, new ChatMsg(Global.userData.uid, requestID, content, code), false);
        return OnSend(requestID, code);
    }

    public bool SendMessageGlobal(string text) {
        string content = PackMsg(text);
        ulong requestID;
        var code = YIM.YIMClient.SendTextMessage(_roomID, YIM.ChatType.Group, content, out requestID);
        AddGlobalMsg(new GlobalChatMsg(Global.userData.uid, requestID, content, code));
        return OnSend(requestID, code);
    }

    bool OnSend(ulong requestID, YIM.ErrorCode code) {
        if (code == YIM.ErrorCode.Success) {
            return true;
        }
        EventCenter.Invoke("ChatRequestFail", requestID);
        return false;
    }

    //消息内容带上发送者的信息，格式与 FeedbackPanel 的模拟消息相同
    string PackMsg(string text) {
        JsonData json = new JsonData();
        json["nick"] = Global.userData.nick;
        // A positive head number is sent as a built-in path; otherwise the custom head URL is
        // sent.
        json["headUrl"] = Global.userData.head > 0 ? string.Format("head/{0}", Global.userData.head) : Global.userData.headUrl;
        json["vip"] = Global.userData.vipStatus == VIPStatus.vip;
        json["star"] = Global.userData.stars;
        json["msg"] = text;
        return json.ToJson();
    }

    //——————接收：SDK 在它的线程里回调，消息先入队，在主线程的 Update 里记下——————
    public void OnRecvMessage(YIM.TextMessage msg) {
        lock (_recvMsgs) {
            _recvMsgs.Enqueue(msg);
        }
    }

    void Update() {
        while (true) {
            YIM.TextMessage msg;
            lock (_recvMsgs) {
                if (_recvMsgs.Count <= 0) {
                    // Returns once the queue is empty, so every queued message is handled in this
                    // frame.
                    return;
                }
                msg = _recvMsgs.Dequeue();
            }
            int senderID;
            // An id that is not a number leaves senderID at 0.
            int.TryParse(msg.SenderID, out senderID);
            if (msg.ChatType == YIM.ChatType.Group) {
                AddGlobalMsg(new GlobalChatMsg(senderID, 0, msg.Content, YIM.ErrorCode.Success));
                continue;
            }
            MyFriendData friend = MyFriendsMgr.instance.GetFriendByUID(senderID);
            // Private messages from a uid that is not a friend are dropped.
            if (friend != null) {
                // Not marked new when it comes from the friend currently being chatted with.
                AddPersonalMsg(friend, new ChatMsg(senderID, 0, msg.Content, YIM.ErrorCode.Success), senderID != chatingUID);
            }
        }
    }
}
