/*
 * Renders the chat conversation inside the friends window as a virtual list. Its rows are pooled
 * chat bubbles, with one pool for the local user's messages and one for everyone else's. Show
 * clears the list and raises a loading indicator. Update then waits for chat login and fills the
 * list from MyChatMgr. It uses the private conversation with chatingUID or, once the room join
 * succeeds, the global chat. Each new message event appends one row. The view then either animates
 * to the bottom or, when the user has scrolled far up, counts the unseen messages on a button.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;

public class UIMyChat : MonoBehaviour
{
    [SerializeField]
    private GameObject newMsgBtn;
    [SerializeField]
    private GameObject loading;
    [SerializeField]
    private GameObject prefabChatMine;
    [SerializeField]
    private GameObject prefabChatOthers;
    [SerializeField]
    private VirtualList vlist;
    [SerializeField]
    private VerticalLayoutGroup verLGReset;

    /// <summary>
    /// Viewport height of the list, read in Start and used by ResetBottom to measure how far the
    /// view is from the bottom.
    /// </summary>
    private float height;
    private Canvas canvas;

    private int newMsgCount;
    private Text newMsgBtnText;

    private ObjectPool chatMinePool;
    private ObjectPool chatOthersPool;

    /// <summary>
    /// Private conversation used by RequestPersonal; it is replaced whenever the conversation is
    /// loaded.
    /// </summary>
    private List<ChatMsg> _personalList = new List<ChatMsg>();

    private ScrollRect scrollRect;

    private RectTransform vlgRect;

    private void Awake()
    {
        canvas = GetComponent<Canvas>();
        canvas.enabled = false;
        // The virtual list calls back into these to build and recycle only the rows it needs.
        vlist.requestItem = RequestListItem;
        vlist.releaseItem = ReleaseListItem;
        vlist.ClearList();
        newMsgBtnText = newMsgBtn.GetComponentInChildren<Text>();

        // Each pool starts with ten bubbles. A row must go back to the pool of its kind, which
        // ReleaseListItem decides by sender ID.
        chatMinePool = new ObjectPool(prefabChatMine, 10, false);
        chatOthersPool = new ObjectPool(prefabChatOthers, 10, false);

        scrollRect = vlist.GetComponent<ScrollRect>();
        vlgRect = verLGReset.GetComponent<RectTransform>();
    }

    private void OnEnable()
    {
        EventCenter.AddListener("MyFriendNewMsg", OnNewMsg);
    }

    private void OnDisable()
    {
        EventCenter.RemoveListener("MyFriendNewMsg", OnNewMsg);
    }

    private void Start()
    {
        height = vlist.GetComponent<RectTransform>().rect.height;
    }

    private Transform RequestListItem(int index)
    {
        // One list serves both chats, so the data source is picked on each request by the
        // global-chat flag.
        if (MyChatMgr.instance.isOnGlobalChating)
            return RequestGlobal(index);

        return RequestPersonal(index);
    }

    private Transform RequestGlobal(int index)
    {
        GlobalChatMsg info = MyChatMgr.instance.GetGlobalMsgByIndex(index);
        if (null == info)
            return null;
        Transform trans = RetriveFromPool(info.senderID);
        trans.GetComponent<UIMyFriendsChat>().Init(info);
        return trans;
    }

    private Transform RequestPersonal(int index)
    {
        // Out-of-range indexes return null, as RequestGlobal does for a missing message.
        if (index < 0 || index >= _personalList.Count) return null;
        ChatMsg msg = _personalList[index];
        Transform trans = RetriveFromPool(msg.senderID);
        trans.GetComponent<UIMyFriendsChat>().Init(msg);
        return trans;
    }

    private Transform RetriveFromPool(int senderID)
    {
        // Messages sent by the logged-in user use the mine bubble, all others the others bubble.
        if (senderID == Global.userData.uid)
            return chatMinePool.Retrive().transform;
        return chatOthersPool.Retrive().transform;
    }

    private void ReleaseListItem(Transform trans, int index)
    {
        // Relies on the senderID set by Init, so the row returns to the pool it came from.
        if (trans.GetComponent<UIMyFriendsChat>().senderID == Global.userData.uid)
            chatMinePool.Recycle(trans.gameObject);
        else
            chatOthersPool.Recycle(trans.gameObject);
    }

    public void Show()
    {
        canvas.enabled = true;
        vlist.ClearList();
        newMsgBtn.SetActive(false);
        // Turning loading on is what arms Update to populate the list.
        loading.SetActive(true);
    }

    public void Hide()
    {
        canvas.enabled = false;
        vlist.ClearList();
        // Stops any scroll coroutine still running from this session.
        StopAllCoroutines();
    }

    private void Update()
    {
        if (!canvas.enabled)
            return;

        CheckHideNewMsgBtn();

        // The loading object doubles as a flag: once it is turned off below, this return stops the
        // list from being rebuilt every frame.
        if (!MyChatMgr.isChatLoginSucc || !loading.activeSelf)
            return;

        // A positive chatingUID means a private chat is open, and it takes priority over the
        // global room.
        if (MyChatMgr.instance.chatingUID > 0)
        {
            loading.SetActive(false);
            _personalList = MyChatMgr.instance.GetPersonalChatList(MyChatMgr.instance.chatingUID);
            vlist.Rebuild(_personalList.Count);
            vlist.ForceRebuildLayout();
            vlist.invisibleRelease = true;
            // Normalized position 0 is the bottom, so the newest message is in view.
            scrollRect.verticalNormalizedPosition = 0;
            return;
        }

        if (!MyChatMgr.isChatJoinRoomSucc)
            return;
        loading.SetActive(false);
        MyChatMgr.instance.CleanGlobalMsgOnOpen();
        vlist.Rebuild(MyChatMgr.instance.globalChatCount);
        vlist.ForceRebuildLayout();
        vlist.invisibleRelease = true;
        scrollRect.verticalNormalizedPosition = 0;
    }

    private void CheckHideNewMsgBtn()
    {
        if (!newMsgBtn.activeInHierarchy)
            return;
        // Scrolling to the bottom by hand clears the unseen count.
        if (scrollRect.verticalNormalizedPosition <= 0)
        {
            newMsgCount = 0;
            newMsgBtn.SetActive(false);
        }
    }

    public void OnBtnNewMsgClick()
    {
        scrollRect.verticalNormalizedPosition = 0;
        newMsgCount = 0;
        newMsgBtn.SetActive(false);
        // Sets the bottom again at the end of the frame, after layout has run.
        StartCoroutine(ResetVerPos());
    }

    private IEnumerator ResetVerPos()
    {
        yield return new WaitForEndOfFrame();
        scrollRect.verticalNormalizedPosition = 0;
    }

    private void OnNewMsg(object obj)
    {
        if (!canvas.enabled)
            return;

        Hashtable ht = (Hashtable)obj;

        // A global event adds a row only while the global chat is on screen.
        bool added = MyChatMgr.instance.isOnGlobalChating && ht.ContainsKey("global") && (bool)ht["global"];
        if (added)
            vlist.AddItems(1);

        if (MyChatMgr.instance.chatingUID > 0 && ht.ContainsKey("uid") && (int)ht["uid"] == MyChatMgr.instance.chatingUID)
        {
            // An empty list is fetched from the manager before the row is added; a non-empty one
            // is kept as it is.
            if (_personalList.Count == 0)
                _personalList = MyChatMgr.instance.GetPersonalChatList(MyChatMgr.instance.chatingUID);
            vlist.AddItems(1);
            added = true;
        }

        if (!added)
            return;

        // Only one scroll coroutine runs at a time, and a newer message restarts it.
        StopAllCoroutines();
        StartCoroutine(ResetBottom());
    }

    private IEnumerator ResetBottom()
    {
        // Hidden content below the view: content 2000 high, scrolled 1000, viewport 500 leaves
        // 500, which is over 400. In that case the button counts the message and the view stays
        // put.
        if (vlgRect.rect.height - vlgRect.anchoredPosition.y - height > 400)
        {
            newMsgBtn.SetActive(true);
            newMsgCount++;
            newMsgBtnText.text = newMsgCount.ToString();
            yield break;
        }

        // Waits for layout to include the new row before reading the start position.
        yield return new WaitForEndOfFrame();

        const float duration = 0.2f;
        float time = duration;
        float ver = scrollRect.verticalNormalizedPosition;
        while (time > 0)
        {
            // time/duration falls from 1 to 0, so the position moves linearly from where it was to
            // the bottom over 0.2 s.
            scrollRect.verticalNormalizedPosition = Mathf.Lerp(0, ver, time / duration);
            time -= Time.deltaTime;
            yield return null;
        }
        // Snaps exactly to the bottom in case the last step stopped short.
        scrollRect.verticalNormalizedPosition = 0;
    }
}
