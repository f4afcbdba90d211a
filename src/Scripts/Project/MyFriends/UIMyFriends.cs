/*
 * Main friends window holding several sub-panels inside one popup: free spins, the private chat
 * list, a chat view shared by private and global chat, and friend requests. Setting the type
 * property is the only switch between them. It hides every panel, then shows and resizes the
 * pieces that type needs. Show loads the prefab on first use, waits any remaining delay and calls
 * ShowPanel. ShowPanel opens the popup, registers with the window events, requests friend data and
 * picks a starting panel, optionally one with something pending. Static helpers let other UI
 * refresh a list or show add-friend results.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class UIMyFriends : MonoBehaviour
{
    public enum showType { none, freeSpins, chatList, privateChat, globalChat, addFriends }

    [SerializeField]
    private Popup popUp;

    [SerializeField]
    private RectTransform bg;

    [SerializeField]
    private UIMyFriendsTab tab;
    [SerializeField]
    private UIMyFriendsTitle title;
    [SerializeField]
    private UIMyFriendsSpins spins;
    [SerializeField]
    private UIMyChat chatContent;
    [SerializeField]
    private UIMyFriendsPrivateList privateChatList;
    [SerializeField]
    private UIMyFriendsFootChat foot4Chat;
    [SerializeField]
    private UIMyFriendsFootDespose despose;
    [SerializeField]
    private UIMyRelations newFriends;

    [SerializeField]
    private GameObject loading;

    /// <summary>
    /// Whether the speaker tip was already shown during this opening of the window; cleared on open
    /// and close.
    /// </summary>
    private bool showedGlobal;

    private static GameAssetRequest request;

    [SerializeField]
    private GameObject prefabDelete;

    private static UIMyFriends _instance;

    public static bool active
    {
        get
        {
            if (null == _instance)
                return false;
            return _instance.popUp.gameObject.activeInHierarchy;
        }
    }

    public static showType showingPanel
    {
        get
        {
            if (null == _instance)
                return showType.none;
            return _instance.type;
        }
    }

    private showType _type;
    public showType type
    {
        get
        {
            return _type;
        }
        set
        {
            // Assigning the current value does nothing, which is why ShowPanel first resets to
            // none to force a rebuild.
            if (_type == value)
                return;
            _type = value;
            HideAllCanvas();
            loading.SetActive(false);
            switch (_type)
            {
                case showType.freeSpins:
                    // The bottom offset of bg is 120 for every panel except the chat list, which
                    // gets 10.
                    bg.offsetMin = new Vector2(bg.offsetMin.x , 120f);
                    tab.Show(_type);
                    spins.Show();
                    despose.Show();
                    break;
                case showType.chatList:
                    bg.offsetMin = new Vector2(bg.offsetMin.x, 10f);
                    tab.Show(_type);
                    privateChatList.Show();
                    break;
                case showType.privateChat:
                    bg.offsetMin = new Vector2(bg.offsetMin.x, 120f);
                    chatContent.Show();
                    foot4Chat.Show();
                    // The title comes from the friend record for the current chatingUID.
                    MyFriendData data = MyFriendsMgr.instance.GetFriendByUID(MyChatMgr.instance.chatingUID);
                    title.Show(data.nick, data.isVIP);
                    break;
                case showType.globalChat:
                    bg.offsetMin = new Vector2(bg.offsetMin.x, 120f);
                    tab.Show(_type);
                    chatContent.Show();
                    foot4Chat.Show();
                    // The speaker tip appears at most once per opening, and only when the chat
                    // manager allows it.
                    if (!showedGlobal && MyChatMgr.instance.canShowSpeakerTip)
                    {
                        showedGlobal = true;
                        CoroutineProxy.Start(UISpeakerTip.ShowTip());
                    }
                    break;
                case showType.addFriends:
                    bg.offsetMin = new Vector2(bg.offsetMin.x, 120f);
                    title.Show(null, false);
                    newFriends.Show();
                    break;
                case showType.none:
                default:
                    break;
            }
        }
    }

    private void HideAllCanvas()
    {
        tab.Hide();
        title.Hide();
        spins.Hide();
        chatContent.Hide();
        privateChatList.Hide();
        foot4Chat.Hide();
        despose.Hide();
        newFriends.Hide();
    }

    /// <summary>
    /// Loads and instantiates the window and its delete dialog only while no instance exists.
    /// </summary>
    public static IEnumerator Initialize()
    {
        if (null == _instance)
        {
            request = GameAssets.LoadAsync<GameObject>("MyFriends/UI_MyFriends");
            yield return request;
            _instance = (Instantiate(request.asset as GameObject) as GameObject).GetComponent<UIMyFriends>();
            // The delete dialog's Awake registers it for UIMyFriendDelete.Show.
            Instantiate(_instance.prefabDelete);
        }
    }

    private void Start()
    {
        Instantiate(Global.assets.loadingPrefab).transform.SetParent(loading.transform, false);
    }

    public static IEnumerator Show(showType type, bool adapt = false, float delay = 0)
    {
        // Loading time counts toward the delay: with delay 1 and a 0.3 s load it waits 0.7 s more,
        // and a load longer than the delay waits zero.
        float time = Time.time;
        if (null == _instance)
        {
            yield return Initialize();
        }

        yield return new WaitForSeconds(Mathf.Max(0, delay - (Time.time - time)));
        if (Wheel.playing)
            yield break;
        _instance.ShowPanel(type, adapt);
    }

    private void ShowPanel(showType type, bool adapt)
    {
        loading.SetActive(false);
        UIMyFriendMoreOption.Close();
        showedGlobal = false;
        // Resetting to none makes the later assignment rebuild the panels even if the same type
        // was shown last time.
        this.type = showType.none;

        CoroutineProxy.Start(popUp.Show(false));

        BackInfo info = new BackInfo(this.name);
        info.close = OnBtnCloseClick;
        EventCenter.Invoke("WindowChange", info);

        MyFriendsMgr.instance.LoadSpinsData(null);

        if (!MyFriendsMgr.instance.isRelationBack)
        {
           MyFriendsMgr.instance.LoadRelationData();
        }

        // Without adapt the requested type is used. With adapt, full energy with claimable spins
        // or any unmanaged relations lead to free spins, new chats lead to the chat list, and only
        // otherwise is the requested type used.
        if (!adapt)
        {
            this.type = type;
            return;
        }

        if (Global.wheelData.energyFull && MyFriendsMgr.instance.spinCanClaim)
        {
            this.type = showType.freeSpins;
            return;
        }

        if (MyFriendsMgr.instance.relationNotManagedNum > 0)
        {
            this.type = showType.freeSpins;
            return;
        }

        if (MyChatMgr.instance.hasNewChat)
        {
            this.type = showType.chatList;
            return;
        }

        this.type = type;
    }

    public void ShowPrivateChat()
    {
        if (!MyFriendsMgr.instance.HasFriend(MyChatMgr.instance.chatingUID))
            return;
        // Remembers the panel that OnBtnBackClick returns to.
        lastTypeMark = type;
        type = showType.privateChat;
    }

    public void SpinShowSearch()
    {
        spins.ShowSearch();
    }

    public void SpinOnHandleAll()
    {
        tab.UpdateNotice();
        spins.RefreshPanel();
    }

    public void SpinShowAddFriends()
    {
        lastTypeMark = type;
        type = showType.addFriends;
    }

    public void OnBtnCloseClick()
    {
        StartCoroutine(popUp.Hide(false));
        // Clears the chat target and notifies the rest of the UI so notice counts and the chat
        // activity red point update.
        MyChatMgr.instance.SetChatingUID(0);
        BackInfo info = new BackInfo(this.name);
        EventCenter.Invoke("CloseWindow", info);
        EventCenter.Invoke("UpdateNoticeNum", null);
        EventCenter.Invoke("ActivitiesUpdate", Utils.Hash("id", "chat", "notice", MyFriendsMgr.instance.needShowRedPoint));
        showedGlobal = false;
    }

    showType lastTypeMark;
    public void OnBtnBackClick()
    {
        // Back returns to the remembered panel, or to the chat list when that would be the current
        // panel again.
        type = lastTypeMark == type ? showType.chatList : lastTypeMark;
        MyChatMgr.instance.SetChatingUID(0);
    }

    public void OnBtnConnectFBClick()
    {
        EventCenter.Invoke("BindAccount", 1);
    }

    public static void RefreshList(showType type)
    {
        // Reloads only while the window is open on the same panel: freeSpins reloads spins, and
        // any other type reloads friend requests.
        if (null == _instance || !active || _instance.type != type)
            return;
        if (type == showType.freeSpins) _instance.spins.Show(); else _instance.newFriends.Show();
    }

    private void OnDestroy()
    {
        request.Unload();
    }

    public static void ShowAddFriendToptip(int ret)
    {
        // Maps an add-friend result code to a text key: 0 success, 1 already owned, -5 already
        // sent, -6 cooldown, -7 daily limit, -8 and -9 limit, and any other code a failure.
        switch (ret)
        {
            case 0:
                TopTip.Show(Language.GetText("UI.MyFriends.addSucc"));
                break;
            case 1:
                TopTip.Show(Language.GetText("UI.MyFriends.addOwned"));
                break;
            case -5:
                TopTip.Show(Language.GetText("UI.MyFriends.addSended"));
                break;
            case -6:
                TopTip.Show(Language.GetText("UI.MyFriends.addCD"));
                break;
            case -7:
                TopTip.Show(Language.GetText("UI.MyFriends.addDailyLimit"));
                break;
            case -8:
            case -9:
                TopTip.Show(Language.GetText("UI.MyFriends.addLimit"));
                break;
            default:
                TopTip.Show(Language.GetText("UI.MyFriends.addFail"));
                break;
        }
    }
}
