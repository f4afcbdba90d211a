/*
 * Keeps the player's friend list and pending friend requests in step with the server, and runs the
 * sending and claiming of free spins between friends. LoadSpinsData and LoadRelationData rebuild a
 * uid-keyed friend dictionary and a request list from HTTP replies. In-flight flags make
 * overlapping loads return early, and the "FriendListChanged" event triggers reloads or local
 * removals. Computed properties scan both collections to drive counts and the red-point badge.
 * Single-friend actions post to the relation or userfriend endpoints and change local state only
 * after a reply with ret equal to 0. The nested AllSpinsHandler chains platform sends, a server
 * send and a bulk claim, and TencentQuite messages platform friends once the friend data has
 * loaded.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;


public class MyFriendsMgr : MonoBehaviour {
    /// <summary>
    /// Set in Awake. The nested helper classes below reach the manager only through this property.
    /// </summary>
    public static MyFriendsMgr instance { get; private set; }
    void Awake() {
        instance = this;
        // Paired with the RemoveListener in OnDestroy, so a destroyed manager no longer receives
        // the event.
        EventCenter.AddListener("FriendListChanged",OnFriendListChange);
    }
    void OnDestroy() {
        EventCenter.RemoveListener("FriendListChanged",OnFriendListChange);
    }

    MyChatMgr _chatMgr;
    void Start() {
        // Read in Start rather than Awake, so MyChatMgr.instance is read after Awake has run.
        // Reply handlers that use _chatMgr assume Start has already happened.
        _chatMgr = MyChatMgr.instance;
    }

    //获取数据相关
    Dictionary<int,MyFriendData> _friendsDict=new Dictionary<int, MyFriendData>();
    /// <summary>
    /// Holds pending requests in server order. The friend dictionary above is keyed by uid, with
    /// key 0 used for the entry ParseFriendsData builds from the "free" flag.
    /// </summary>
    List<RelationData> _relationsList=new List<RelationData>();

    /// <summary>
    /// The isRequesting flags are set when a load starts and cleared when its reply arrives. The
    /// isBack flags turn true after the first successful load, and nothing here resets them.
    /// </summary>
    public bool isRequestingSpins { get; private set; }
    public bool isSpinsBack { get; private set; }
    /// <summary>
    /// Comes from "max" in the friend-list reply, defaulting to 50 when absent.
    /// </summary>
    public int spinsClaimLimit { get; private set; }
    /// <summary>
    /// Both reads and writes go through spinsClaimed, so changing either name changes both.
    /// </summary>
    public int spinsHaveClaimed { get { return spinsClaimed; } private set { spinsClaimed = value; } }
    public int spinsClaimed { get; private set; }
    public bool isRequestingRelation { get; private set; }
    public bool isRelationBack { get; private set; }
    /// <summary>
    /// Only a private setter exists, and nothing in this class assigns it.
    /// </summary>
    public bool spinStatusChange { get; private set; }//免费spins状态（可领取、可赠送、可领完）是否发生变化

    //——————是否显示红点——————
    public bool needShowRedPoint {
        get
        {
            // True when a spin is claimable and the wheel energy is not full, or there is unread
            // chat, or a request still has status none. Example: energy full, no chat, one
            // unanswered request gives true because of the request alone.
            return (!Global.wheelData.energyFull && spinCanClaim) || MyChatMgr.instance.hasNewChat || relationNotManaged;
        }
    }

    /// <summary>
    /// Scans every friend, including the key-0 entry, and stops at the first claimable one.
    /// spinCanClaimNum below uses the same test but counts all matches.
    /// </summary>
    public bool spinCanClaim {
        get {
            var iter=_friendsDict.GetEnumerator();
            while(iter.MoveNext()){
                if(iter.Current.Value.canClaim){
                    return true;
                }
            }
            return false;
        }
    }

    public int spinCanClaimNum 
    {
        get
        {
            int num = 0;
            var iter = _friendsDict.GetEnumerator();
            while (iter.MoveNext())
            {
                if (iter.Current.Value.canClaim)
                {
                    num++;
                }
            }
            return num;
        }
    }

    public bool spinCanSend {
        get {
            var iter = _friendsDict.GetEnumerator();
            while (iter.MoveNext()) {
                if (iter.Current.Value.canSend) {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// A request counts as unmanaged while its status is none. Accepted requests stay in the list
    /// with status accept until the next LoadRelationData.
    /// </summary>
    public bool relationNotManaged {
        get {
            var iter=_relationsList.GetEnumerator();
            while(iter.MoveNext()){
                if(iter.Current.status==RelationData.inviteStatus.none){
                    return true;
                }
            }
            return false;
        }
    }

    public int relationNotManagedNum
    {
        get
        {
            int num = 0;
            var iter = _relationsList.GetEnumerator();
            while (iter.MoveNext())
            {
                if (iter.Current.status == RelationData.inviteStatus.none)
                {
                    num++;
                }
            }
            return num;
        }
    }

    public int friendsCount { get { return _friendsDict.Count; } }
    public int relationsCount { get { return _relationsList.Count; } }

    //——————拒绝申请相关——————
    public bool hasRelationCanIgnore { get {
            // Same test as relationNotManaged. It is true exactly when IgnoreAll would find at
            // least one uid to reject.
            var iter = _relationsList.GetEnumerator();
            while (iter.MoveNext()) {
                if (iter.Current.status == RelationData.inviteStatus.none) {
                    return true;
                }
            }
            return false;
        } }

    public bool HasFriend(int uid)
    {
        return _friendsDict.ContainsKey(uid);
    }

    public List<MyFriendData> GetAllFriends() {
        // Returns a new list, so callers can iterate it while the dictionary changes. The
        // MyFriendData objects are shared, not copied.
        return new List<MyFriendData>(_friendsDict.Values);
    }

    public MyFriendData GetFriendByUID(int uid) {
        if (HasFriend(uid))
        {
            return _friendsDict[uid];
        }
        return null;
    }

    public MyFriendData GetFriendByIndex(int index)
    {
        if (index < 0 || index >= friendsCount)
        {
            return null;
        }
        // Advances the enumerator index+1 times, so index follows dictionary enumeration order,
        // not uid. Example: for index 0 the loop runs once (0 ≥ 0, then index becomes -1), leaving
        // Current on the first entry.
        var iter = _friendsDict.GetEnumerator();
        while (index-- >= 0)
        {
            iter.MoveNext();
        }
        return iter.Current.Value;
    }

    public List<MyFriendData> GetFriendsByNick(string keyWord) {
        // The match is a case-insensitive substring test, so an empty keyword matches every
        // friend.
        keyWord = keyWord.ToLower();
        List<MyFriendData> list=new List<MyFriendData>();
        var iter=_friendsDict.GetEnumerator();
        while(iter.MoveNext()){
            if(iter.Current.Value.nick.ToLower().Contains(keyWord)){
                list.Add(iter.Current.Value);
            }
        }
        return list;
    }

    public RelationData GetRelationByIndex(int index) {
        if (index < 0 || index >= relationsCount) {
            return null;
        }
        return _relationsList[index];
    }
    //———————————获取数据——————————————
    public void LoadSpinsData(System.Action<bool> callBack=null)
    {
        if(isRequestingSpins){
            return;
        }
        isRequestingSpins = true;

        // Reset before the request is sent, so until a reply arrives, or if the reply fails, the
        // claimed count reads 0.
        spinsClaimed = 0;

        HTTP.Submit("userfriend/list/", null, (json) =>
        {
            isRequestingSpins = false;
            // A missing "ret" yields int.MinValue and is treated as failure. The existing
            // dictionary is then left untouched.
            if (JsonUtils.GetInt(json, "ret", int.MinValue) != 0)
            {
                if(callBack!=null){
                    callBack(false);
                }
                return;
            }
            isSpinsBack = true;
            // A full replace: friends absent from the reply are dropped.
            _friendsDict.Clear();
            spinsClaimLimit = JsonUtils.GetInt(json, "max", 50);
            spinsClaimed = JsonUtils.GetInt(json, "cur",0);

            var data = JsonUtils.GetArray(json, "list");
            //判断是否有boom好友
            ParseFriendsData(data,json.Keys.Contains("free"),JsonUtils.GetInt(json,"free",0)==1);

            // Chat cleanup and the events run after the dictionary is rebuilt, so listeners and
            // needShowRedPoint see the new data.
            _chatMgr.CleanSomeMsgRecord();
            EventCenter.Invoke("UpdateNoticeNum");
            EventCenter.Invoke("ActivitiesUpdate", Utils.Hash("id", "chat", "notice", needShowRedPoint));
            if(callBack!=null){
                callBack(true);
            }
        });
    }

    void ParseFriendsData(JsonData[] datas, bool hasBoom, bool canClaimBoom = false) {
        if(hasBoom){
            // Written before the list loop, so a list item with uid 0, or with no uid (which
            // defaults to 0), replaces it. For duplicate uids, the last item wins.
            _friendsDict[0]=new MyFriendData(canClaimBoom);
        }
        for(int i=0,imax=datas.Length;i<imax;i++){
            _friendsDict[JsonUtils.GetInt(datas[i],"uid",0)]=new MyFriendData(datas[i]);
        }
    }

    public void LoadRelationData() {
        if (isRequestingRelation) {
            return;
        }
        isRequestingRelation = true;
    

        HTTP.Submit("relation/get/", null,
            (json) => {
                isRequestingRelation = false;
                if (JsonUtils.GetInt(json, "ret", int.MinValue) != 0) {
                    return;
                }
                isRelationBack = true;
                // Cleared only after a successful reply, so a failed load keeps the old requests.
                _relationsList.Clear();
                var data = JsonUtils.GetArray(json, "data");
                foreach (var item in data) {
                    _relationsList.Add(new RelationData(item));
                }
                EventCenter.Invoke("ActivitiesUpdate", Utils.Hash("id", "chat", "notice", needShowRedPoint));
                EventCenter.Invoke("MyFriendNumUpdate");
            });
    }

    //——————事件处理——————
    void OnFriendListChange(object obj)
    {
        // obj must be JsonData, otherwise the cast throws. "add" reloads requests, "agree" reloads
        // friends, "del" removes locally without a server call, and any other action is ignored.
        var json = (JsonData)obj;
        string action = JsonUtils.GetString(json, "action", string.Empty);
        switch (action){
            case "add":
                LoadRelationData();
                break;
            case "agree":
                LoadSpinsData();
                break;
            case "del":
                int uid = JsonUtils.GetInt(json, "uid", 0);
                if (HasFriend(uid))
                {
                    // Removes the friend only if it is present, then trims chat records to match.
                    _friendsDict.Remove(uid);
                    _chatMgr.CleanSomeMsgRecord();
                }
                break;
        }
    }


    //——————动作——————
    public void Add(int uid, FriendType type, System.Action<int> callBack)
    {
        WWWForm form = new WWWForm();
        form.AddField("fuid", uid);
        // src is the enum member name in lower case. The callback receives the raw ret code, which
        // is int.MinValue when absent.
        form.AddField("src", type.ToString().ToLower());
        HTTP.Submit("relation/add/",form, (json) => {
            callBack(JsonUtils.GetInt(json, "ret", int.MinValue));
        });
    }

    public void Accept(int uid,System.Action<bool> callBack)
    {
        WWWForm form=new WWWForm();
        form.AddField("fuid",uid);
        HTTP.Submit("relation/agree/",form, (json) => {
            if (JsonUtils.GetInt(json, "ret", int.MinValue) != 0)
            {
                callBack(false);
                return;
            }
            // Matching requests are marked accept in place, not removed. They stop counting as
            // unmanaged but still count in relationsCount.
            foreach (var item in _relationsList)
            {
                if (item.uid == uid)
                {
                    item.status = RelationData.inviteStatus.accept;
                }
            }
            // If a friend-list load is already in flight, this call returns early and the
            // in-flight load's result is used.
            LoadSpinsData();
            callBack(true);
        });
    }

    public void IgnoreAll(System.Action<bool> callBack) {
        // Collects uids of unanswered requests at call time and sends them as one comma-joined
        // field, e.g. "12,34".
        List<string> ids = new List<string>();
        foreach (var item in _relationsList) {
            if (item.status == RelationData.inviteStatus.none) {
                ids.Add(item.uid.ToString());
            }
        }
        if (ids.Count <= 0) {
            callBack(false);
            return;
        }
        WWWForm form = new WWWForm();
        form.AddField("fuid", string.Join(",",ids.ToArray()));

        HTTP.Submit("relation/reject/", form, (json) =>
        {
            if (JsonUtils.GetInt(json, "ret", int.MinValue) != 0)
            {
                callBack(false);
                return;
            }
            // Iterates backwards so RemoveAt does not shift entries that have not yet been
            // visited.
            for (int i = _relationsList.Count - 1; i >= 0; i--)
            {
                if (_relationsList[i].status == RelationData.inviteStatus.none)
                {
                    _relationsList.RemoveAt(i);
                }
            }
            callBack(true);
        });
    }

    public void DeleteFriend(int uid,System.Action<bool> callBack)
    {
        // FBandTencent friends cannot be deleted here, so the callback gets false without any
        // request being sent.
        if(!HasFriend(uid)||_friendsDict[uid].friendType==FriendType.FBandTencent){
            callBack(false);
            return;
        }
        WWWForm form=new WWWForm();
        form.AddField("fuid",uid);
        HTTP.Submit("relation/del/",form, (json) => {
            if (JsonUtils.GetInt(json, "ret", int.MinValue) != 0)
            {
                callBack(false);
                return;
            }
            _friendsDict.Remove(uid);
            _chatMgr.RemoveChatRecord(uid);
            callBack(true);
        });
    }

    public void Claim1Spin(int uid,System.Action<bool> callBack)
    {
        WWWForm form=new WWWForm();
        // On success, the claim counter goes up by one and the friend is marked claimed. Energy
        // comes from "tili", falling back to the current energy.
        form.AddField("puid",uid);
        HTTP.Submit("userfriend/get/",form, (json) => {
            if (JsonUtils.GetInt(json, "ret", int.MinValue) != 0)
            {
                callBack(false);
                return;
            }
            spinsHaveClaimed++;
            GetFriendByUID(uid).Claim();
            EventCenter.Invoke("AddEnergy", Utils.Hash("energy", JsonUtils.GetInt(json, "tili", Global.wheelData.energy)));
            EventCenter.Invoke("MyFriendDataChange", Utils.Hash("uid", uid, "claim", true));
            callBack(true);
        });
    }



    /// <summary>
    /// These two fields hold one pending send, shared by RequestSend1Spin and both platform
    /// callbacks. Any new Send1Spin call replaces both.
    /// </summary>
    int _send1SpinUID;
    System.Action<bool> send1SpinCallBack;

    public void Send1Spin(int uid, System.Action<bool> callBack) {
        if (!HasFriend(uid)) {
            callBack(false);
            return;
        }
        _send1SpinUID = uid;
        send1SpinCallBack = callBack;
        // FBandTencent friends go through the platform first. The server is told only after the
        // platform reports success.
        if (_friendsDict[uid].friendType == FriendType.FBandTencent) {
            Send2Platform();

        }
        else {
            RequestSend1Spin();
        }
    }

    void RequestSend1Spin(){
        WWWForm form=new WWWForm();
        form.AddField("puid",_send1SpinUID);
        HTTP.Submit("userfriend/send/",form, (json) => {
            if (JsonUtils.GetInt(json, "ret", int.MinValue) != 0)
            {
                send1SpinCallBack(false);
                return;
            }
            // Marks the friend as sent, shows a tip, and records one friend gift for the daily
            // task.
            GetFriendByUID(_send1SpinUID).Send();
            TopTip.Show(string.Format(Language.GetText("UI.FreeSpins.SendSucc")));
            EventCenter.Invoke("MyFriendDataChange", Utils.Hash("uid", _send1SpinUID, "send", true));
            EventCenter.Invoke("DailyTaskRecord", Utils.Hash("id", "friend_gift", "record", 1));
            send1SpinCallBack(true);
        });
    }

    void Send2Platform() {
        var platformID = _friendsDict[_send1SpinUID].platformID;
        // An empty platform ID fails at once, without contacting either the platform or the
        // server.
        if (string.IsNullOrEmpty(platformID)) {
            send1SpinCallBack(false);
            return;
        }
        // Tencent is used on the Tencent platform. Every other platform goes through the Facebook
        // app request.
        if (Global.platform == Platform.Tencent) {
            FriendsController.GetInstance().TencentFriend.SendHeartToFriend(platformID,OnSendSpins2Tencent);
        }
        else {
            FacebookDelegate.AppRequest(FBRequestType.SendSpins, new string[] { platformID }, OnSendSpins2FB);
        }
    }

    void OnSendSpins2Tencent(bool isSucc) {
        if (isSucc) {
            RequestSend1Spin();
            return;
        }
        send1SpinCallBack(false);
    }

    void OnSendSpins2FB(string result, IEnumerable<string> to, string requestId) {
        // Any non-empty result string is taken as success.
        if (!string.IsNullOrEmpty(result)) {
            RequestSend1Spin();
            return;
        }
        send1SpinCallBack(false);
    }

    #region 一键处理
    /// <summary>
    /// One instance is reused; HandleAll resets its state on each call. Sending runs first when any
    /// friend can send, then claiming follows unless the claim limit is reached or energy is full.
    /// Each shown path ends by calling the callback once with _hasChanged.
    /// </summary>
    private class AllSpinsHandler {
        bool _hasChanged;
        System.Action<bool> onSpinsChanged;

        /// <summary>
        /// _platform maps platform ID to uid string, and _uidList gathers the uids reported to the
        /// server.
        /// </summary>
        System.Collections.Generic.Dictionary<string, string> _platform = new Dictionary<string, string>();
        private List<string> _uidList = new List<string>();

        public void HandleAll(System.Action<bool> callBack) {
            _hasChanged = false;
            onSpinsChanged = callBack;
            _platform.Clear();
            _uidList.Clear();
            if (instance.spinCanSend) {
                SendAll(() => {
                    // The claim-limit check exists only on this path. ClaimAll itself checks only
                    // energy.
                    if (instance.spinsHaveClaimed >= instance.spinsClaimLimit) {
                        TopTip.Show(string.Format(Language.GetText("UI.FreeSpins.GetLimit"), instance.spinsClaimLimit));
                        callBack(_hasChanged);
                        return;
                    }
                    if (Global.wheelData.energyFull) {
                        TopTip.Show(Language.GetText("UI.FreeSpins.Max"));
                        callBack(_hasChanged);
                        return;
                    }
                    ClaimAll();
                });
                return;
            }
            ClaimAll();
        }

        void SendAll(System.Action callBack) {
            var friendsList = instance.GetAllFriends();
            for (int i = 0,imax= friendsList.Count; i < imax; i++) {
                if (!friendsList[i].canSend) {
                    continue;
                }
                if (friendsList[i].friendType == FriendType.FBandTencent)
                {
                    // Keyed by platform ID, so friends sharing an ID collapse into one entry.
                    _platform[friendsList[i].platformID]=friendsList[i].uid.ToString();
                }
                else
                {
                    _uidList.Add(friendsList[i].uid.ToString());
                }
            }
            if (_platform.Count <= 0 && _uidList.Count <= 0) {
                TopTip.Show(Language.GetText("UI.FreeSpins.CanNotSend"));
                callBack();
                return;
            }
            if (_platform.Count > 0) {
                // Started on the manager, because this handler is not a MonoBehaviour and cannot
                // run coroutines itself.
                instance.StartCoroutine(SendPlatform(new List<string>(_platform.Keys), () => {
                    RequestSendSpins(() => { callBack(); });
                }));
            }
            else
            {
                RequestSendSpins(()=>{callBack();});
            }
        }

        IEnumerator SendPlatform(List<string> platformIDsList, System.Action callBack) {
            bool wait = false;
            while (platformIDsList.Count > 0) {
                // Sends in batches of at most 50. Example: 120 IDs go out as 50, 50 and 20.
                int count = Mathf.Min(50, platformIDsList.Count);
                if (Global.platform == Platform.Tencent) {
                    // Tencent batches are sent without waiting for a result, and all their uids
                    // are added afterwards. Facebook waits for each batch and adds only the
                    // recipients listed in "to".
                    SendTencent(platformIDsList.GetRange(0, count));
                    platformIDsList.RemoveRange(0, count);
                }
                else {
                    wait = true;
                    SendFB(platformIDsList.GetRange(0, count), () => { wait = false; });
                    yield return new WaitWhile(()=>{return wait;});
                    platformIDsList.RemoveRange(0, count);
                }
            }
            if (Global.platform == Platform.Tencent) {

                _uidList.AddRange(_platform.Values);
            }
            callBack();
        }

        void SendTencent(List<string> ids) {
            FriendsController.GetInstance().TencentFriend.SendHeartToFriendList(ids, null);
            _hasChanged = true;
        }

        void SendFB(List<string> ids, System.Action callBack) {
            FacebookDelegate.AppRequest(FBRequestType.SendSpins, ids, (result, to, requestId) =>
            {
                // On failure or when there are no recipients, the batch adds no uids but still
                // resumes the coroutine.
                if (string.IsNullOrEmpty(result) || to == null) {
                    callBack();
                    return;
                }
                List<string> sendedFBIds = new List<string>(to);
                for (int i = 0, imax = sendedFBIds.Count; i < imax; i++) {
                    string uid;
                    // Recipients not found in the map are logged and skipped.
                    if (_platform.TryGetValue(sendedFBIds[i], out uid)) {
                        _uidList.Add(uid);
                    }
                    else
                    {
                        string str = "Unkown platformId:" + sendedFBIds[i];
                        str += "  _platform Keys:" + string.Join(",", new List<string>(_platform.Keys).ToArray());
                        str += "  ids: " + string.Join(",", ids.ToArray());
                        str += "  to: " + to;
                        Debug.LogError(str);
                    }
                }
                callBack();
            });

        }

        void RequestSendSpins(System.Action callBack) {
            // With no uids to report, the server call is skipped and the chain continues.
            if (_uidList.Count <= 0) {
                callBack();
                return;
            }

            WWWForm form = new WWWForm();
            form.AddField("puid",string.Join(",",_uidList.ToArray()));


            HTTP.Submit("userfriend/send/", form, (json) =>
            {
                if (JsonUtils.GetInt(json, "ret", int.MinValue) != 0)
                {
                    TopTip.Show(Language.GetText("UI.FreeSpins.SendFail"));
                    callBack();
                    return;
                }
                // uids are parsed back to ints; friends no longer present are skipped.
                for (int i = 0, imax = _uidList.Count; i < imax; i++) {
                    var friendData = instance.GetFriendByUID(int.Parse(_uidList[i]));
                    if (friendData != null) {
                        friendData.Send();
                        _hasChanged = true;
                    }
                }
                TopTip.Show(Language.GetText("UI.FreeSpins.SendSucc"));
                // Records the gift with int.MaxValue as the record value, unlike the single send,
                // which records 1.
                EventCenter.Invoke("DailyTaskRecord", Utils.Hash("id", "friend_gift", "record", int.MaxValue));
                callBack();
            });
        }

        void ClaimAll() {
            if (Global.wheelData.energyFull) {
                TopTip.Show(Language.GetText("UI.FreeSpins.Max"));
                onSpinsChanged(_hasChanged);
                return;
            }
            var friendsList = instance.GetAllFriends();
            // Cleared first, so uids collected during sending are not submitted as claims.
            _uidList.Clear();
            for (int i = 0, imax = friendsList.Count; i < imax; i++) {
                if (friendsList[i].canClaim) {
                    _uidList.Add(friendsList[i].uid.ToString());
                }
            }
            if (_uidList.Count <= 0) {
                onSpinsChanged(_hasChanged);
                return;
            }
            WWWForm form = new WWWForm();
            form.AddField("puid", string.Join(",", _uidList.ToArray()));

            HTTP.Submit("userfriend/get/", form, (json) =>
            {
                if (JsonUtils.GetInt(json, "ret", int.MinValue) != 0)
                {
                    // On failure, BadNetwork is shown and the chain ends with whatever sending
                    // changed.
                    NetUtils.BadNetwork();
                    onSpinsChanged(_hasChanged);
                    return;
                }
                OnClaimAllRequestSucc(json);
            });
        }

        void OnClaimAllRequestSucc(JsonData json) {
            // "succ" is a comma-separated uid list. An empty or missing value ends the chain
            // without changes.
            string succ = JsonUtils.GetString(json, "succ", string.Empty);
            if (string.IsNullOrEmpty(succ)) {
                onSpinsChanged(_hasChanged);
                return;
            }
            string[] list = succ.Split(',');
            int count = list.Length;
            int claimed = 0;
            for (int i = 0; i < count; i++) {
                // Each uid is parsed and claimed separately. A parse failure or a missing friend
                // is logged and skipped, so claimed can be less than count. Example: with
                // "5,abc,7" and both friends present, count is 3 and claimed is 2, and the tip
                // shows 3.
                try {
                    int userID = int.Parse(list[i]);
                    instance.GetFriendByUID(userID).Claim();
                    claimed++;
                }
                catch (System.Exception ex) {
                    Debug.LogError(ex);
                }
            }
            instance.spinsHaveClaimed += claimed;
            _hasChanged = _hasChanged || claimed > 0;
            TopTip.Show(string.Format(Language.GetText("UI.FreeSpins.ClaimSucc"), count));
            // Unlike Claim1Spin, a missing "tili" gives 0 here rather than the current energy.
            EventCenter.Invoke("AddEnergy", Utils.Hash("energy", JsonUtils.GetInt(json, "tili", 0)));
            onSpinsChanged(_hasChanged);
        }
    }

    /// <summary>
    /// A single handler instance, so HandleAll calls share its fields.
    /// </summary>
    AllSpinsHandler allSpinsHandler = new AllSpinsHandler();
    public void HandleAll(System.Action<bool> statusChanged) {
        allSpinsHandler.HandleAll(statusChanged);
    }
    #endregion


    #region Tencent消息处理
    /// <summary>
    /// Collects the platform IDs of FBandTencent friends and sends them one quiet message with the
    /// scene and type given to the constructor. It does nothing off the Tencent platform.
    /// </summary>
    private class TencentQuite {
        string _msgScene;
        string _msgType;

        Dictionary<string, int> _platform = new Dictionary<string, int>();

        public TencentQuite(string msgScene, string msgType) {
            _msgScene = msgScene;
            _msgType = msgType;
        }

        public void SendAllQuiteMsg() {
            if (Global.platform != Platform.Tencent) {
                return;
            }
            var friendsList = instance.GetAllFriends();
            // friendsCount equals the copied list's length, since both come from the same
            // dictionary.
            for (int i = 0, imax = instance.friendsCount; i < imax; i++) {
                if (friendsList[i].friendType == FriendType.FBandTencent) {
                    // Keyed by platform ID, so duplicates are sent once. The uid values are not
                    // used afterwards.
                    _platform[friendsList[i].platformID] = friendsList[i].uid;
                }
            }

            SendQuiteMsg(new List<string>(_platform.Keys));
        }

        void SendQuiteMsg(List<string> ids) {
            if (ids == null || ids.Count <= 0) {
                return;
            }
            FriendsController.GetInstance().TencentFriend.SendQuietMessage(_msgScene, ids, _msgType, null);
        }
    }

    public void WantedSendQuietMessage() {
        // Sends immediately if friend data has loaded before. Otherwise it loads first and sends
        // only on success; nothing is sent if a load was already in flight, because that early
        // return never calls the callback.
        if (isSpinsBack) {
            new TencentQuite("WantedSend", "wanted").SendAllQuiteMsg();
            return;
        }
        LoadSpinsData((succ) => {
            if (succ) {
                new TencentQuite("WantedSend", "wanted").SendAllQuiteMsg();
            }
        });
    }
    #endregion
}
