/*
 * Lists the player's friends so a puzzle piece can be sent to one of them, with a name filter.
 * ShowPanel opens the popup. When the cache is marked stale, it also fetches the friend list into
 * friendList and rebuilds the VirtualList. The list pulls rows through RequestItem and
 * ReleaseItem, which use pooled UIPuzzleSendItem objects. Rows read from siftFriends when the
 * filter has matches, otherwise from friendList. Each row's Send posts the boxed piece to that
 * friend and updates the local count. FriendListChanged marks the cache stale; Logout empties it.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using LitJson;

public class UIPuzzleSend : MonoBehaviour
{
    /// <summary>
    /// One friend parsed from server JSON; missing fields default to empty strings or 0, and
    /// siteuid is read only on Tencent.
    /// </summary>
    public class FriendData
    {
        public string uid;
        public string nick;
        public string headUrl;
        public int headId;
        public int vip;
        public string siteuid;

        public FriendData(JsonData json)
        {
            uid = JsonUtils.GetString(json, "uid", string.Empty);
            nick = JsonUtils.GetString(json, "name", string.Empty);
            headId = JsonUtils.GetInt(json, "cur_pic", 0);
            headUrl = JsonUtils.GetString(json, "fbpic", string.Empty);
            vip = JsonUtils.GetInt(json, "vip", 0);
            if (Global.platform == Platform.Tencent)
            {
                siteuid = JsonUtils.GetString(json, "siteuid", string.Empty);
            }
        }
    }

    public static UIPuzzleSend mInstance;
    public Popup popUp;
    public VirtualList list;
    ObjectPool objPool;

    public GameObject connectFb;
    public GameObject sendList;
    public GameObject nofriend;
    public Button fbButton;
    public Button weixinButton;
    public Button qqButton;

    public Text title;

    #region TXWB
    [SerializeField]private InputField searchInput;
    #endregion

    static GameObject item;
    /// <summary>
    /// Holds the row prefab request at index 0 and the list prefab request at index 1; OnDestroy
    /// unloads both and clears the list.
    /// </summary>
    static List<GameAssetRequest> request = new List<GameAssetRequest>();
    /// <summary>
    /// Starts true and becomes false after a successful fetch, so later opens reuse friendList
    /// until FriendListChanged sets it again.
    /// </summary>
    bool needUpdateList = true;
    List<FriendData> friendList = new List<FriendData>();

    /// <summary>
    /// Filtered matches sorted by SortNick; when empty, rows come from friendList.
    /// </summary>
    List<FriendData> siftFriends = new List<FriendData>();

    /// <summary>
    /// The row prefab is loaded first because Awake, which runs during Instantiate, builds the
    /// object pool from item.
    /// </summary>
    public static IEnumerator Initialize()
    {
        request.Add(GameAssets.LoadAsync<GameObject>("Puzzle/UI_PuzzleSendItem"));
        yield return request[0];
        item = (request[0].asset as GameObject);
        request.Add(GameAssets.LoadAsync<GameObject>("Puzzle/UI_PuzzleSendList"));
        yield return request[1];
        mInstance = (Instantiate(request[1].asset as GameObject) as GameObject).GetComponent<UIPuzzleSend>();
    }

    public static void Show()
    {
        CoroutineProxy.Start(_Show());
    }

    static IEnumerator _Show()
    {
        if (mInstance == null)
            yield return Initialize();
        yield return mInstance.ShowPanel();
    }

    void Awake()
    {
        EventCenter.AddListener("Logout", OnLogout);
        EventCenter.AddListener("FriendListChanged", OnFriendListChange);
        // Pool of 20 row objects cloned from the row prefab.
        objPool = new ObjectPool(item, 20, false);
        list.requestItem = RequestItem;
        list.releaseItem = ReleaseItem;

        fbButton.gameObject.SetActive(true);
        weixinButton.gameObject.SetActive(false);
        qqButton.gameObject.SetActive(false);
    }

    Transform RequestItem(int index)
    {
        UIPuzzleSendItem item = objPool.Retrive().GetComponent<UIPuzzleSendItem>();
        List<FriendData> data;
        
        // A non-empty filter result takes priority; an empty one falls back to the full list.
        if(this.siftFriends.Count > 0)
        {
            data = this.siftFriends;
        }
        else
        {
            data = this.friendList;
        }

        // Row fields are filled only when index lies inside the chosen list.
        if (index + 1 <= data.Count)
        {
            item.id = data[index].uid;
            item.fbname = data[index].nick;
            item.headId = data[index].headId;
            item.headUrl = data[index].headUrl;
            item.vip = data[index].vip;
        }
        if (Global.platform == Platform.Tencent)
        {
            item.siteuid = data[index].siteuid;
            
        }
        return item.transform;
    }

    void ReleaseItem(Transform item, int index)
    {
        objPool.Recycle(item.gameObject);
    }

    IEnumerator ShowPanel()
    {
        BackInfo info = new BackInfo(mInstance.name);
        info.close = Hide;
        EventCenter.Invoke("WindowChange", info);
        // An empty cached list hides the scroll view until ShowList runs with the fetch result.
        if(this.friendList.Count == 0)
            list.gameObject.SetActive(false);

        // The popup opens alongside the friend request instead of after it.
        CoroutineProxy.Start(ShowCoroutine());
        if (needUpdateList)
        {
            Global.loadingActive = true;
            WWWForm form = new WWWForm();
            // The requested fields match the keys FriendData reads; siteuid is added only on
            // Tencent.
            string parms = "vip,name,fbpic,cur_pic";
            if (Global.platform == Platform.Tencent)
            {
                parms += ",siteuid";
            }
            form.AddField("field", parms);
            HTTPOperation operation = HTTP.Submit("userfriend/common/", form);
            yield return operation;
            Global.loadingActive = false;

            JsonData json = operation.GetJsonData();
            if (JsonUtils.GetInt(json, "ret", int.MinValue) == 0)
            {
                needUpdateList = false;
                JsonData[] friendData = JsonUtils.GetArray(json, "friend");
                // An empty array switches to the no-friend view; guests also see the connect
                // prompt.
                if (friendData.Length == 0)
                {
                    ShowList(false);
                }
                else
                {
                    ShowList(true);
                    friendList.Clear();
                    foreach (JsonData one in friendData)
                    {
                        friendList.Add(new FriendData(one));
                    }
                    list.Rebuild(friendList.Count);
                }
            }
            else
            {
                NetUtils.BadNetwork();
                yield break;
            }
        }
    }

    IEnumerator ShowCoroutine()
    {
        searchInput.text = string.Empty;
        yield return popUp.Show(true);
    }

    void ShowList(bool haveFriend)
    {
        // The connect prompt and its title appear only for a guest with no friends.
        connectFb.SetActive(Global.isGuest && !haveFriend);
        sendList.SetActive(haveFriend);
        nofriend.SetActive(!haveFriend);
        list.gameObject.SetActive(haveFriend);

        title.text = (Global.isGuest && !haveFriend) ? Language.GetText("UI.Puzzle.ConnectFb.title") : Language.GetText("UI.Puzzle.FriendList");
    }

    public void Hide()
    {
        BackInfo info = new BackInfo(mInstance.name);
        EventCenter.Invoke("CloseWindow", info);
        CoroutineProxy.Start(_Hide());
    }

    IEnumerator _Hide()
    {
        yield return popUp.Hide(true);
    }

    public void ConnectFB()
    {
        EventCenter.Invoke("BindAccount", (int)Platform.Facebook);
    }

    public void InviteTencent()
    {
        FriendsController.GetInstance().TencentFriend.InviteFriend();
    }

    void OnLogout(object obj)
    {
        friendList.Clear();
    }

    #region when Inputfiled DeValueChange
    public void OnBtnSearchCleanClick()
    {
        if (this.searchInput.isFocused)
            this.searchInput.DeactivateInputField();

        // Nothing to reset when the field is already empty.
        if (string.IsNullOrEmpty(this.searchInput.text))
            return;

        this.siftFriends.Clear();
        // With the filter cleared, the list is rebuilt with the full friend count and scrolled to
        // the top.
        list.Rebuild(friendList.Count);
        list.GetComponent<ScrollRect>().verticalNormalizedPosition = 1.0f;
        this.searchInput.text = string.Empty;
    }

    public void OnSearchTextChange(string str)
    {
        if (string.IsNullOrEmpty(this.searchInput.text))
        {
            this.siftFriends.Clear();
            list.Rebuild(friendList.Count);
            list.GetComponent<ScrollRect>().verticalNormalizedPosition = 1.0f;
            return;
        }

        List<FriendData> newSiftFriends = new List<FriendData>();
        string tempStr = this.searchInput.text.ToLower();
        foreach (FriendData fd in this.friendList)
        {
            // Case-insensitive substring match on the nickname: "an" matches both "Anna" and
            // "Dan".
            if (fd.nick.ToLower().Contains(tempStr))
                newSiftFriends.Add(fd);
        }
        // While a filter is active and the match count is unchanged, the list is not rebuilt.
        if (this.siftFriends.Count > 0 && this.siftFriends.Count == newSiftFriends.Count)
            return;

        newSiftFriends.Sort(new SortNick(tempStr).Sort);

        this.siftFriends = newSiftFriends;
        list.Rebuild(this.siftFriends.Count);
        list.GetComponent<ScrollRect>().verticalNormalizedPosition = 1.0f;
    }
    #endregion


    /// <summary>
    /// Only marks the cache stale; the next ShowPanel fetches again.
    /// </summary>
    void OnFriendListChange(object obj = null)
    {
        needUpdateList = true;
    }

    void OnDestroy()
    {
        EventCenter.RemoveListener("Logout", OnLogout);
        EventCenter.RemoveListener("FriendListChanged", OnFriendListChange);
        // Clearing mInstance and request lets a later Show run Initialize again, which puts the
        // row prefab back at index 0 and the list prefab at index 1.
        objPool.Destroy();
        objPool = null;
        mInstance = null;
        foreach (GameAssetRequest gar in request)
        {
            gar.Unload();
        }
        request.Clear();
    }
}

/// <summary>
/// One friend row; Send posts one of the currently boxed puzzle piece to this friend's uid.
/// </summary>
public class UIPuzzleSendItem : MonoBehaviour
{
    [SerializeField]
    Text fbName;
    [SerializeField]
    HeadImage headImg;
    [SerializeField]
    VIPName vipName;

    string mName = string.Empty;
    public int headId;
    public string id = string.Empty;
    public string siteuid = string.Empty;
    /// <summary>
    /// A value of 1 shows VIP status; any other value hides it.
    /// </summary>
    public int vip
    {
        set { vipName.SetVIPStatus(value == 1); }
    }
    public string fbname
    {
        set
        {
            mName = value;
            fbName.text = mName;
        }
        get { return mName; }
    }
    /// <summary>
    /// headId must be set before headUrl, since this setter passes both to SetHead; RequestItem
    /// assigns them in that order.
    /// </summary>
    public string headUrl
    {
        set { headImg.SetHead(headId, value); }
    }

    public void Send()
    {
        StartCoroutine(SendPuzzle());
    }
    
    IEnumerator SendPuzzle()
    {
        WWWForm form = new WWWForm();
        form.AddField("puid", id);
        form.AddField("id", UIPuzzle.mInstance.boxPuzzleCode);
        form.AddField("num", 1);
        Global.loadingActive = true;
        HTTPOperation operation = HTTP.Submit("pic/send/", form);
        yield return operation;
        Global.loadingActive = false;
        JsonData json = operation.GetJsonData();
        int ret = JsonUtils.GetInt(json, "ret", int.MinValue);
        if (ret != 0)
        {
            // -9 shows the sent-full tip and -8 the same-id tip; any other failure shows the
            // network error.
            if (ret == -8 || ret == -9)
            {
                TopTip.Show(ret == -9 ? Language.GetText("UI.Puzzle.send.sentFull") : Language.GetText("UI.Puzzle.send.candSentSameId"));
            }
            else
            {
                NetUtils.BadNetwork();
            }
            yield break;
        }
        UIPuzzleSend.mInstance.Hide();
        int code = 0;
        json = JsonUtils.GetJson(json, "data");
        foreach (string key in json.Keys)
        {
            // Keeps the last key in data as the piece number; 0 means data had no keys, and the
            // coroutine stops after closing the window.
            code = int.Parse(key);
        }
        if (code == 0)
            yield break;
        // The new local count is the current total minus the returned value: a total of 5 and a
        // returned 1 give 4.
        UIPuzzle.mPuzzleData.PuzzleChange(code, UIPuzzle.mPuzzleData.totalPuzzleList[code - 1] - (int)json[code.ToString()]);
        TopTip.Show(Language.GetText("UI.Puzzle.SentToptip"));
        if (Global.platform == Platform.Tencent && siteuid != string.Empty)
        {
            // On Tencent with a known siteuid, a message is also sent to the friend.
            FriendsController.GetInstance().TencentFriend.SendQuietMessage("PuzzleGive", siteuid, "PuzzleSent", null);
        }
    }
}
