/*
 * Drives a popup that lists friends who can be recalled, lets the player select them, sends recall
 * invites through the Tencent or Facebook platform, and shows three recall reward chests. One
 * instance is loaded on demand by Initialize or Show and kept in the static _root. The friend
 * list, selection flags and load flag are static, so they outlive the panel and are cleared only
 * on logout. Awake starts the friend request; GetFBFriendsCallback drops uids already recalled
 * today (read from PlayerPrefs), sets the button, text and red dot, and UpdateStatus rebuilds the
 * virtual list. Recall_Btn splits the selected friends into batches, the platform method sends
 * each batch in turn, and RecallBack removes recalled friends, saves their uids for the day and
 * refreshes the view.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;
using UnityEngine;
using UnityEngine.UI;

public class UIRecallFriends : MonoBehaviour
{
    // 召回好友 接口改变前，Facebook召回好友的人数 50
    private const int facebookDialogCount = 50;

    /// <summary>
    /// Static methods such as Show and SetMaskActive work on this instance; OnLogout sets it back
    /// to null.
    /// </summary>
    private static UIRecallFriends _root = null;

    /// <summary>
    /// Looks up the "Container/Wrapper" child on first use and caches it in _wrapperRectT.
    /// </summary>
    private RectTransform wrapperRectT
    {
        get
        {
            if (_wrapperRectT == null)
            {
                _wrapperRectT = transform.FindChild("Container/Wrapper").GetComponent <RectTransform>();
            }
            return _wrapperRectT;
        }
    }

    /// <summary>
    /// Kept from Initialize so that OnDestroy can unload the loaded prefab asset.
    /// </summary>
    private static GameAssetRequest request = null;

    /// <summary>
    /// False until friend data exists; after that, true only while notRecallCount is above zero.
    /// </summary>
    public static bool canRecall
    {
        get { return friendsData != null && friendsData.notRecallCount > 0; }
    }

    /// <summary>
    /// currentFriends is set only in GetFBFriendsCallback and cleared on logout, so this tells
    /// whether a friend list has arrived since login.
    /// </summary>
    public static bool isRequested
    {
        get { return currentFriends != null; }
    }

    /// <summary>
    /// Fade overlay that SetMaskActive turns on and off to block buttons under the panel.
    /// </summary>
    public FadeImage mask = null;

    /// <summary>
    /// 召回好友是否处于可点击状态 
    /// </summary>
    public static ArrayList friendsSelectedList;

    /// <summary>
    /// 当前好友数据
    /// </summary>
    public static ArrayList currentFriends;
    /// <summary>
    ///  召回回来的数据
    /// </summary>
    public GameObject _friendRecall;

    //没有好友的文字
    public GameObject nofriends_text;

    /// <summary>
    /// 召回前Loading状态
    /// </summary>
    public GameObject loading;

    /// <summary>
    /// Template for one friend row; Awake fills the row pool from it.
    /// </summary>
    public GameObject _friendRecallItem;

    /// <summary>
    /// Asks RequestItem for a row at each visible index and hands rows back through ReleaseItem.
    /// </summary>
    public VirtualList virtualList;

    /// <summary>
    /// Its width shows the recall progress set by recallProgressAni.
    /// </summary>
    [SerializeField]
    private RectTransform progressMask;

    [SerializeField]
    private Text progressText;

    private GameObject _currentShowObject;

    /// <summary>
    /// RequestItem takes rows from this pool and ReleaseItem returns them, so rows are reused while
    /// scrolling.
    /// </summary>
    private ObjectPool _pollItem;

    private RectTransform _wrapperRectT;

    /// <summary>
    /// Shared by every instance; rebuilt and re-requested on a new day and cleared on logout.
    /// </summary>
    public static RecallFriendsData friendsData = null;
    /// <summary>
    /// Set by the first Awake that requests friend data, so later Awake calls skip the request;
    /// OnLogout resets it.
    /// </summary>
    private static bool isFriendsRecalled = false;

    /// <summary>
    /// Three chest views; index i matches recallRewards[i].
    /// </summary>
    public RecallGiftBox[] giftBoxs;

    /// <summary>
    /// SetBtnColorAndEffectActive swaps this image between the green and gray sprites.
    /// </summary>
    [SerializeField]
    private Image btnRecall;

    [SerializeField]
    private Sprite green;

    [SerializeField]
    private Sprite gray;

    [SerializeField]
    private Popup popup;

    /// <summary>
    /// Sum of friends sent across the batches of one recall; after the last batch, a positive total
    /// triggers one more refresh and is reset to 0.
    /// </summary>
    private int totalRecallNum = 0;

    private static Dictionary<string, int> ajf;

    /// <summary>
    /// True when every row is selected; it is also sent to ReCall as 1 or 0.
    /// </summary>
    private bool selectAllOn = true;

    //------------------------------------------------
    //#################################################
    //------------------------------------------------

    private void Awake()
    {
        // Energy of 5 or less when the panel loads marks the low-energy trigger; Show then sets
        // HasOpened.
        RecallFriendsData.isNoTiliTrigger = Global.wheelData.energy <= 5;
        // Both listeners are removed again in OnDestroy.
        EventCenter.AddListener("Logout", OnLogout);
        EventCenter.AddListener("NewDays", OnNewDays);

        nofriends_text.SetActive(false);
        SetBtnColorAndEffectActive(true);
        // _Hide acts only while the object is active, so this closes the popup only if it starts
        // active.
        _Hide();
        loading.SetActive(false);

        // The flags are static and may still hold values from an earlier instance, so a new list
        // is made only when none exists.
        if (friendsSelectedList == null)
        {
            friendsSelectedList = new ArrayList();
        }

        // 初始化列表
        if (_pollItem == null)
        {
            // Preloads 20 rows from the row template.
            _pollItem = new ObjectPool(_friendRecallItem, 20, false);
        }

        virtualList.releaseItem = ReleaseItem;
        virtualList.requestItem = RequestItem;

        // Guests get no request, so currentFriends stays null and UpdateStatus leaves the list
        // empty.
        if (!Global.isGuest)
        {
            // 请求好友数据
            if (friendsData == null)
            {
                friendsData = new RecallFriendsData();
            }

            // Only the first Awake after login sends the request; the loading spinner stays on
            // until GetFBFriendsCallback hides it.
            if (!isFriendsRecalled)
            {
                Debug.Log("[UIRecallFriends] loading friends data");
                isFriendsRecalled = true;

                loading.SetActive(true);
                friendsData.GetFriendsData(GetFBFriendsCallback);
            }
        }
    }

    private void Start()
    {
        // Spinner placed under the loading object; false keeps the prefab's local layout.
        GameObject load = Instantiate(Global.assets.loadingPrefab) as GameObject;
        load.transform.SetParent(loading.transform, false);
    }

    private void OnDestroy()
    {
        EventCenter.RemoveListener("Logout", OnLogout);
        EventCenter.RemoveListener("NewDays", OnNewDays);
        // Also releases the reward popup and the prefab asset loaded in Initialize.
        RecallActivityReward.Destroy();
        request.Unload();
    }

    private void OnEnable()
    {
        // Each time the panel is enabled, the list is rebuilt from the current data.
        UpdateStatus();
    }

    /// <summary>
    /// The recalled uids in PlayerPrefs are stored per date, so a new day gets fresh data and a new
    /// filtered list.
    /// </summary>
    private void OnNewDays(object obj)
    {
        if (!Global.isGuest)
        {
            friendsData = null;
            friendsData = new RecallFriendsData();
            friendsData.GetFriendsData(GetFBFriendsCallback);
        }
    }

    /// <summary>
    /// Makes one row: takes a pooled object, sends it the reward text, friend name and selection
    /// flag through updateData, and names it with its index so clickDelegate can map a click back
    /// to friendsSelectedList. Returns null when the index is past the end of the list.
    /// </summary>
    private Transform RequestItem(int index)
    {
        Transform tran = null;
        if (currentFriends.Count > index)
        {
            Hashtable ht = new Hashtable();
            GameObject go = _pollItem.Retrive();
            // Every row shows the same reward; for example a callReward of 5 shows "+5".
            ht["energy"] = "+" + RecallFriendsData.data.callReward;
            // If reading the name fails, the stack trace and the row's JSON are logged and the row
            // is shown without a name.
            try
            {
                ht["name"] = (string) ((Hashtable) currentFriends[index])["name"];
            }
            catch (InvalidOperationException e)
            {
                Debug.LogError(e.StackTrace);
                Debug.LogError("Json:" + index + LitJson.JsonMapper.ToJson((LitJson.JsonData) currentFriends[index]));
            }

            // Needs friendsSelectedList to be at least as long as currentFriends, which
            // ResetSelectStatus ensures before each rebuild.
            ht["selected_display"] = (bool) friendsSelectedList[index];
            go.name = index.ToString();
            go.BroadcastMessage("updateData", ht);
            tran = go.transform;
        }
        return tran;
    }

    private void ReleaseItem(Transform item, int index)
    {
        _pollItem.Recycle(item.gameObject);
    }

    //------------------------------------------------
    //#################################################
    //------------------------------------------------

    /// <summary>
    /// 首次初始化，只被调用一次
    /// </summary>
    public static IEnumerator Initialize()
    {
        // Loads and creates the panel only once; later calls return at once.
        if (_root == null)
        {
            request = GameAssets.LoadAsync<GameObject>("Recall/UI_RecallFriends");
            yield return request;
            _root = Instantiate(request.asset as GameObject).GetComponent<UIRecallFriends>();
            _root.name = "UI_RecallFriends";
        }
    }

    public static IEnumerator Show()
    {
        if (_root == null)
        {
            // Global input stays locked while the prefab loads.
            Global.locked = true;
            yield return Initialize();
            Global.locked = false;
        }
        _root._Show();
        // After the low-energy trigger, opening the panel counts as seen, so OnLackEnergy no
        // longer sets the red dot.
        if (RecallFriendsData.isNoTiliTrigger)
        {
            RecallFriendsData.HasOpened = true;
        }
        EventCenter.Invoke("UpdateNoticeNum", null);
    }

    /// <summary>
    /// When the panel has not been opened and reward data exists, turns the red dot on if any of
    /// the first three rewards can be claimed or no recall has been made yet, then sets HasOpened
    /// so this happens only once until logout clears it.
    /// </summary>
    public static void OnLackEnergy()
    {
        if (RecallFriendsData.HasOpened || RecallFriendsData.data == null ||
            RecallFriendsData.data.recallRewards == null)
        {
            return;
        }
        if (RecallFriendsData.data.recallRewards[0].canReward == 1 ||
            RecallFriendsData.data.recallRewards[1].canReward == 1 ||
            RecallFriendsData.data.recallRewards[2].canReward == 1 ||
            !RecallFriendsData.data.isCall)
        {
            SetRedPoint(true);
            RecallFriendsData.HasOpened = true;
        }
    }

    /// <summary>
    /// 显示召回界面
    /// </summary>
    private void _Show()
    {
        // Opens only when not already visible and sends WindowChange, so the back action calls
        // OnBtnBackHide.
        if (!popup.visible)
        {
            CoroutineProxy.Start(popup.Show());
            BackInfo info = new BackInfo(name);
            info.close = OnBtnBackHide;
            EventCenter.Invoke("WindowChange", info);
        }
    }

    /// <summary>
    ///  遮罩，用于底层按钮的屏蔽
    /// </summary>
    /// <param name="active"></param>
    public static void SetMaskActive(bool active)
    {
        // Does nothing before the panel has been loaded.
        if (_root == null)
        {
            return;
        }
        if (active)
        {
            _root.mask.FadeIn();
        }
        else
        {
            _root.mask.FadeOut();
        }
    }

    /// <summary>
    /// 召回列表过滤
    /// </summary>
    /// <param name="ids"></param>
    private void UpdateFriendsList(ArrayList ids)
    {
        // Hands the recalled uids to friendsData, then marks every row as selected again.
        friendsData.UpdateData(ids);
        ResetSelectStatus();
    }

    /// <summary>
    /// 重置列表选择状态
    /// </summary>
    private void ResetSelectStatus()
    {
        if (currentFriends == null || friendsSelectedList == null)
        {
            return;
        }

        // Grows friendsSelectedList to cover currentFriends and sets each covered flag to true;
        // extra flags past the friend count are left as they are. For example, 3 flags and 5
        // friends sets the 3 flags and adds 2 more.
        for (int i = 0, max = currentFriends.Count; i < max; i++)
        {
            if (friendsSelectedList.Count < i + 1)
            {
                friendsSelectedList.Add(true);
            }
            else
            {
                friendsSelectedList[i] = true;
            }
        }

        selectAllOn = true;
    }

    private void GetFBFriendsCallback(RecallData data)
    {
        // Uses Unity's null check, so the callback stops if the panel was destroyed before the
        // data arrived.
        if (gameObject == null || loading == null)
        {
            return;
        }
        // Holds the same ArrayList object as data.friendsList, so the removals below change that
        // list too.
        currentFriends = data.friendsList;

        // Comma-separated uids recalled today, or empty when nothing was saved for today.
        string oldSave = Read();

        for (int i = 0; i < currentFriends.Count; i++)
        {
            string uid = (string) ((Hashtable) currentFriends[i])["uid"];
            // Removes friends already recalled today; i-- checks again the index that the next
            // entry moved into.
            if (Array.IndexOf(GetStringArray(oldSave), uid) >= 0)
            {
                currentFriends.RemoveAt(i);
                i--;
            }
        }

        // Three cases: no recall yet and no friends shows "no friends"; no recall yet with friends
        // shows the green button; isCall set shows the "has recalled" text and the gray button.
        if (!data.isCall)
        {
            if (currentFriends.Count == 0)
            {
                nofriends_text.SetActive(true);
                nofriends_text.GetComponent<Text>().text = Language.GetText("UI.friends.recall.nofriends"); //"No friends!";
            }
            else
            {
                nofriends_text.SetActive(false);
                SetBtnColorAndEffectActive(true);
            }
        }
        else
        {
            nofriends_text.SetActive(true);
            nofriends_text.GetComponent<Text>().text = Language.GetText("UI.friends.recall.hasRecalled");
            SetBtnColorAndEffectActive(false);
        }

        // Sets each chest from its reward's canReward value.
        SetGiftEffectStatus(RecallFriendsData.data.recallRewards);

        ResetSelectStatus();
        // The red dot goes off only when none of the three rewards can be claimed and a recall has
        // been made; otherwise it stays on.
        if (RecallFriendsData.data != null)
        {
            if (RecallFriendsData.data.recallRewards != null &&
                RecallFriendsData.data.recallRewards[0].canReward != 1 &&
                RecallFriendsData.data.recallRewards[1].canReward != 1 &&
                RecallFriendsData.data.recallRewards[2].canReward != 1 && RecallFriendsData.data.isCall)
            {
                SetRedPoint(false);
            }
            else
            {
                SetRedPoint(true);
            }
        }

        // The red dot also goes off when nothing can be claimed, no recall has been made, and the
        // friend list is empty.
        if (RecallFriendsData.data != null && RecallFriendsData.data.recallRewards != null &&
            RecallFriendsData.data.recallRewards[0].canReward != 1 &&
            RecallFriendsData.data.recallRewards[1].canReward != 1 &&
            RecallFriendsData.data.recallRewards[2].canReward != 1 && !RecallFriendsData.data.isCall &&
            RecallFriendsData.data.friendsList.Count == 0)
        {
            SetRedPoint(false);
        }

        // The spinner is hidden before the list is rebuilt from the filtered friends.
        loading.SetActive(false);
        UpdateStatus();
    }

    /// <summary>
    /// 召回好友点击事件
    /// </summary>
    public void Recall_Btn()
    {
        // Game uids and platform uids are built as two parallel comma-separated strings, so batch
        // n in each queue describes the same friends.
        string uids = string.Empty; //校验uid
        Queue<string> queueUids = new Queue<string>();
        string uid = string.Empty;

        string fuids = string.Empty; //means: 第三方的uid
        Queue<string> queueFuids = new Queue<string>();
        string fuid = string.Empty;

        int tmpCount = 0;

        if (currentFriends == null)
        {
            Debug.Log("好友数据还没返回");
            return;
        }
        
        // Checks only indexes present in both lists. Each selected friend adds its uid and
        // siteuid, and every 50th selection pushes both strings to their queues and starts new
        // ones.
        for (int i = 0, max = Mathf.Min(friendsSelectedList.Count, currentFriends.Count); i < max; i++)
        {
            if ((bool) friendsSelectedList[i])
            {
                tmpCount++;
                uid = (string) ((Hashtable) currentFriends[i])["uid"];
                if (uids.Length > 0)
                {
                    uids = uids + "," + uid;
                }
                else
                {
                    uids += uid;
                }
                fuid = (string)((Hashtable)currentFriends[i])["siteuid"];
                if (fuids.Length > 0)
                {
                    fuids = fuids + "," + fuid;
                }
                else
                {
                    fuids += fuid;
                }
                // 召回人数超出召回对话框单次给予的人数限制，则打开建立新的对话框
                if (tmpCount >= facebookDialogCount)
                {
                    queueUids.Enqueue(uids);
                    uids = string.Empty;

                    queueFuids.Enqueue(fuids);
                    fuids = string.Empty;

                    tmpCount = 0;
                }
            }
        }
        // Queues the last partial batch; for example 70 selected gives batches of 50 and 20.
        if (uids.Length > 0)
        {
            queueUids.Enqueue(uids);
            queueFuids.Enqueue(fuids);
        }
        // Tencent goes to TencentRecall and every other platform goes to FacebookRecall; nothing
        // is sent when no friend is selected.
        if (queueUids.Count > 0 && Global.platform == Platform.Tencent)
        {
            TencentRecall(queueUids, queueFuids);
        }
        else if (queueUids.Count > 0)
        {
            FacebookRecall(queueUids, queueFuids); //新需求，不在进入到确认框直接调用Facebook召回
        }
    }

    private IEnumerator recallProgressAni(GameObject container, float delay = 0f)
    {
        // Progress is shown against a fixed total of 10 recalls.
        int recallCount = friendsData.recalledCount;
        int totalCount = 10;

        if (delay > 0)
        {
            yield return new WaitForSeconds(delay);
        }

        RectTransform progress = progressMask;
        const float max = 525;

        // For example 4 recalled gives 0.4; a value of zero hides the bar.
        float percent = (float) recallCount/totalCount;

        Vector2 size = progress.sizeDelta;
        progressText.text = string.Format(Language.GetText("UI.friends.progressText"),
            recallCount + "/" + totalCount);

        if (percent > 0)
        {
            progress.gameObject.SetActive(true);
            // Tweens the bar width over 0.5 s to a value taken between 30 and 525 by percent.
            size.x = EasingCurves.linear(30, max, percent);
            HOTween.To(progress, 0.5f, new TweenParms().Prop("sizeDelta", size));
        }
        else
        {
            progress.gameObject.SetActive(false);
        }
    }

    private void SetBtnColorAndEffectActive(bool active)
    {
        if (active)
        {
            // Green marks the button as usable; gray is set when a recall has already been made or
            // no friends are left.
            btnRecall.sprite = green;
        }
        else
        {
            btnRecall.sprite = gray;
        }
    }

    /// <summary>
    /// 关闭，对外接口
    /// </summary>
    public void Close()
    {
        _Hide();
    }

    /// <summary>
    /// 登出的时候，清空了数据，释放内存
    /// </summary>
    /// <param name="o"></param>
    private static void OnLogout(object o)
    {
        EventCenter.RemoveListener("BindAccount", OnLogout);

        if (null != _root)
        {
            // Closes the panel, then drops the instance and every static value so the next login
            // loads fresh data.
            _root._Hide();
        }
        _root = null;

        friendsSelectedList = null;
        currentFriends = null;
        friendsData = null;
        isFriendsRecalled = false;
        RecallFriendsData.isNoTiliTrigger = false;
        RecallFriendsData.HasOpened = false;
    }

    private void OnBtnBackHide()
    {
        _Hide();
    }

    /// <summary>
    /// 隐藏召回界面
    /// </summary>
    public void _Hide()
    {
        // Only an active panel sends CloseWindow and plays the hide animation.
        if (gameObject.activeSelf)
        {
            BackInfo info = new BackInfo(name);
            EventCenter.Invoke("CloseWindow", info);
            StartCoroutine(popup.Hide());
        }
    }

    private void UpdateStatus()
    {
        // Runs only while the panel is active and data has arrived. It clears the rows, selects
        // everyone again, rebuilds for the current count and starts the progress bar after 0.3 s.
        if (gameObject.activeSelf)
        {
            if (currentFriends != null)
            {
                virtualList.ClearList();
                ResetSelectStatus();
                virtualList.Rebuild(currentFriends.Count);
                StartCoroutine(recallProgressAni(_friendRecall, 0.3f));
            }
        }
    }

    public void Tips()
    {
        // Hides the chests while the detail view is open and gives the detail view
        // GiftEffect_OpenOrClose as its callback.
        GiftEffect_OpenOrClose(false);

        CoroutineProxy.Start(UIRecallDetail.Show(GiftEffect_OpenOrClose));
    }

    /// <summary>
    /// Row and checkbox click handler. It needs "type", "targetName" and "target", and a non-empty
    /// "param" replaces targetName.
    /// </summary>
    public void clickDelegate(Hashtable ht)
    {
        if (ht.ContainsKey("type"))
        {
            if (ht.ContainsKey("targetName"))
            {
                string type = (string) ht["type"];
                string targetName = (string) ht["targetName"];

                if (ht.ContainsKey("param") && ((string) ht["param"]).Length > 0)
                {
                    targetName = (string) ht["param"];
                }

                GameObject go = (GameObject) ht["target"];
                Hashtable sendHT = new Hashtable();

                if (type == "friendsUI_recall")
                {
                    switch (targetName)
                    {
                        case "SelectAll":
                            // Flips select-all, sends the new state to every child row, and sets
                            // every flag to match.
                            selectAllOn = !selectAllOn;
                            sendHT["selected_display"] = selectAllOn;
                            BroadcastMessage("updateData", sendHT);
                            for (int i = 0, max = friendsSelectedList.Count; i < max; i++)
                            {
                                friendsSelectedList[i] = selectAllOn;
                            }
                            break;
                        case "friendsItem":
                            // The new state is the opposite of what the row's Checked image shows;
                            // the row's name is the index that RequestItem gave it.
                            bool needSelect =
                                !go.transform.FindChild("CheckBox/Checked").GetComponent<Image>().enabled;
                            sendHT["selected_display"] = needSelect;
                            friendsSelectedList[Convert.ToInt32(go.name)] = needSelect;
                            if (needSelect == false)
                            {
                                selectAllOn = false;
                            }
                            else
                            {
                                // Select-all turns on again only when every flag is true.
                                bool tmpOn = true;
                                for (int i = 0, max = friendsSelectedList.Count; i < max; i++)
                                {
                                    if ((bool) friendsSelectedList[i] == false)
                                    {
                                        tmpOn = false;
                                        break;
                                    }
                                }
                                selectAllOn = tmpOn;
                            }
                            go.BroadcastMessage("updateData", sendHT);
                            // Keeps the select-all checkbox in step with selectAllOn.
                            _friendRecall.transform.FindChild("Bg/Content/Wrapper/SelectAll").BroadcastMessage(
                                "updateData", Utils.Hash("selected_display", selectAllOn));
                            break;
                    }
                }
            }
        }
    }

    public void GiftBoxClick(int num)
    {
        // num counts from 1 to 3 and maps to recallRewards[num - 1].
        if (num <= 0 || num > 3)
        {
            Debug.LogWarning(string.Format("[UIRecallFriends] GiftBoxClick: num is not legitimate! call devuser please! num = {0}", num));
            return;
        }

        if (RecallFriendsData.data == null || RecallFriendsData.data.recallRewards == null)
        {
            return;
        }

        // 奖励可获得时领取奖励，否则显示奖励界面
        if (RecallFriendsData.data.recallRewards[num - 1].canReward == 1)
        {
            // Locks input until Requested runs; ReCallReward reports the new chest status through
            // SetGiftEffectStatus.
            Requesting();
            CoroutineProxy.Start(friendsData.ReCallReward(num - 1, SetGiftEffectStatus, Requested));
        }
        else
        {
            // A chest that cannot be claimed shows a reward preview next to the chest's parent.
            CoroutineProxy.Start(RecallActivityReward.Show(giftBoxs[num - 1].transform.parent, RecallFriendsData.data.recallRewards[num -1]));
        }
    }

    public void GiftBoxLoose()
    {
        RecallActivityReward.Hide();
    }

    /// <param name="index">要改变的宝箱</param>
    /// <param name="status">要修改的状态 0：不可领取，1：可领取，2：已领取</param>
    private void SetGiftEffectStatus(int index, int status = 0)
    {
        // Only indexes 0 to 2 match a chest.
        if (index < 0 || index >= 3)
        {
            Debug.LogWarning("[UIRecallFriends] SetGiftEffectStatus: param index is illegal !");
            return;
        }

        // Setting a chest to claimed (2) while its first child is active in the hierarchy also
        // closes the panel.
        if (giftBoxs[index].transform.GetChild(0).gameObject.activeInHierarchy && status == 2)
        {
            _Hide();
        }
        // Status values other than 0, 1 or 2 fall back to CannotGet.
        switch (status)
        {
            case 0:
                giftBoxs[index].Status = RecallGiftBoxStatus.CannotGet;
                break;
            case 1:
                giftBoxs[index].Status = RecallGiftBoxStatus.CanGet;
                break;
            case 2:
                giftBoxs[index].Status = RecallGiftBoxStatus.Got;
                break;
            default:
                giftBoxs[index].Status = RecallGiftBoxStatus.CannotGet;
                break;
        }
    }

    private void SetGiftEffectStatus(RecallReward[] rewards)
    {
        if (rewards == null)
        {
            Debug.LogWarning("[UIRecallFriends] SetGiftEffectStatus: param rewards is null !");
            return;
        }
        if (rewards.Length <= 0)
        {
            Debug.LogWarning("[UIRecallFriends] SetGiftEffectStatus: param rewards's lenth less or equal zero !");
            return;
        }
        // Each reward sets its chest by index; rewards past the third only log a warning in the
        // indexed overload.
        for (int i = 0; i < rewards.Length; i++)
        {
            SetGiftEffectStatus(i, rewards[i].canReward);
        }
    }

    private void GiftEffect_OpenOrClose(bool open = true)
    {
        // Shows or hides every chest object.
        for (int i = 0; i < giftBoxs.Length; i++)
        {
            giftBoxs[i].gameObject.SetActive(open);
        }
    }

    private void Requesting()
    {
        // Requesting and Requested bracket a reward claim, keeping Global.locked set while it
        // runs.
        Global.locked = true;
    }

    private void Requested()
    {
        Global.locked = false;
    }

    private void TencentRecall(Queue<string> to_uid, Queue<string> to_fuid)
    {
        // Sends one batch: takes a uid string and its matching siteuid string from the queues, and
        // gives the siteuids to the Tencent friend service.
        string[] strArray_uid = to_uid.Dequeue().Split(',');
        string[] strArray_fuid = to_fuid.Dequeue().Split(',');

        FriendsController.GetInstance().TencentFriend.RecallFriend(new List<string>(strArray_fuid), (bool isSucc) =>
        {
            int count = 0;
            string uids = string.Empty;
            ArrayList invitedList = new ArrayList();

            // Rebuilds the batch's uid string; count ends equal to the batch size.
            for (int i = 0; i < strArray_uid.Length; i++)
            {
                if (uids.Length == 0)
                {
                    uids = strArray_uid[i];
                }
                else
                {
                    uids = uids + "," + strArray_uid[i];
                }
                count++;
            }

            // 本地存储
            if (isSucc && count > 0)
            {
                for (int i = 0, length = strArray_uid.Length; i < length; i++)
                {
                    invitedList.Add(strArray_uid[i]);
                }

                CoroutineProxy.Start(friendsData.ReCall(uids, selectAllOn ? 1 : 0, RecallBack));
                UpdateFriendsList(invitedList);
                UpdateStatus();
            }

            // The batch is counted even when the call failed.
            totalRecallNum += count;

            // The next batch is sent whatever this one returned; after the last batch, a positive
            // total refreshes once and resets.
            if (to_uid.Count > 0)
            {
                TencentRecall(to_uid, to_fuid);
            }
            else
            {
                if (totalRecallNum > 0)
                {
                    UpdateStatus();
                    totalRecallNum = 0;
                }
            }
        });
    }

    /// <summary>
    /// Facebook召回好友
    /// </summary>
    /// <param name="to_uid"></param>
    /// <param name="to_fuid"></param>
    private void FacebookRecall(Queue<string> to_uid, Queue<string> to_fuid)
    {
        // Facebook version of the batch send; it moves on to the next batch only when the result
        // parses as JSON and resultTo is not null.
        string[] strArray_uid = to_uid.Dequeue().Split(',');
        string[] strArray_fuid = to_fuid.Dequeue().Split(',');

        FacebookDelegate.AppRequest(FBRequestType.Recall, strArray_fuid, (result, resultTo, requestID) =>
        {
            LitJson.JsonData json = null;
            int count = 0;

            // A parse failure is logged and json stays null, so it is handled the same as an empty
            // result.
            if (!string.IsNullOrEmpty(result))
            {
                try
                {
                    json = LitJson.JsonMapper.ToObject(result);
                }
                catch (Exception e)
                {
                    Debug.LogError(e.StackTrace);
                    Debug.LogError("Facebook recall result error:" + result);
                }
            }

            if (json != null && resultTo != null)
            {
                string uids = string.Empty;
                ArrayList invitedList = new ArrayList();

                for (int i = 0; i < strArray_uid.Length; i++)
                {
                    if (uids.Length == 0)
                    {
                        uids = strArray_uid[i];
                    }
                    else
                    {
                        uids = uids + "," + strArray_uid[i];
                    }
                    count++;
                }

                // 本地存储
                if (count > 0)
                {
                    for (int i = 0, length = strArray_uid.Length; i < length; i++)
                    {
                        invitedList.Add(strArray_uid[i]);
                    }

                    CoroutineProxy.Start(friendsData.ReCall(uids, selectAllOn ? 1 : 0, RecallBack));
                    UpdateFriendsList(invitedList);
                    UpdateStatus();
                }

                totalRecallNum += count;

                // Returning here keeps the total from being reset before the next batch has run.
                if (to_uid.Count > 0)
                {
                    FacebookRecall(to_uid, to_fuid);
                    return;
                }
            }

            // Reached after the last batch or on a failed result, so any batches still queued
            // after a failure are not sent.
            if (totalRecallNum > 0)
            {
                UpdateStatus();
                totalRecallNum = 0;
            }
        });
    }

    /// <summary>
    /// Server callback after ReCall with the recalled uids. It removes them from currentFriends and
    /// friendsSelectedList together so the two lists keep matching indexes, then updates the empty
    /// text and button, refreshes, and saves the uids for today. Finally it shows the panel when
    /// isSelectedOn is false and hides it otherwise.
    /// </summary>
    private void RecallBack(bool isSelectedOn, string str_uids)
    {
        for (int i = 0; i < currentFriends.Count; i++)
        {
            string uid = (string) ((Hashtable) currentFriends[i])["uid"];
            if (Array.IndexOf(GetStringArray(str_uids), uid) >= 0)
            {
                currentFriends.RemoveAt(i);
                friendsSelectedList.RemoveAt(i);
                i--;
            }
        }

        if (currentFriends.Count != 0)
        {
            nofriends_text.SetActive(false);
            SetBtnColorAndEffectActive(true);
        }
        else
        {
            nofriends_text.SetActive(true);
            nofriends_text.GetComponent<Text>().text = Language.GetText("UI.friends.recall.hasRecalled");
            SetBtnColorAndEffectActive(false);
        }

        string[] uids = GetStringArray(str_uids);
        ArrayList arr = new ArrayList();
        for (int i = 0, max = uids.Length; i < max; i++)
        {
            arr.Add(uids[i]);
        }

        UpdateFriendsList(arr); // 更新可召回好友列表
        UpdateStatus(); //重新加载任务面板
        Save(str_uids);

        if (!isSelectedOn)
        {
            _Show();
        }
        else
        {
            _Hide();
        }
    }

    private void EditorRecall(Queue<string> to_uid, Queue<string> to_fuid)
    {
        // Takes the first batch and sends it straight to the server through ReCall, without any
        // platform dialog.
        string[] strArray_uid = to_uid.Dequeue().Split(',');
        string uids = String.Empty;
        for (int i = 0; i < strArray_uid.Length; i++)
        {
            if (i == 0)
            {
                uids = strArray_uid[i];
            }
            else
            {
                uids = uids + "," + strArray_uid[i];
            }
        }

        CoroutineProxy.Start(friendsData.ReCall(uids, selectAllOn ? 1 : 0, RecallBack));
    }

    /// <summary>
    /// Saves recalled uids under keys prefixed with the user's uid. If the stored date is today,
    /// uids not yet saved are added; for example saved "a,b" plus "b,c" gives "a,b,c". Otherwise
    /// the list is replaced and today's date is stored.
    /// </summary>
    private void Save(string str_uids)
    {
        if (str_uids.Length == 0)
        {
            Debug.LogWarning("[UIRecallFriends] +Save: str_uids is null");
            return;
        }
        string today = Utils.GetDate();

        // The stored date holds the user's uid followed by the date, so another account's or
        // another day's value does not match.
        string preDate = PlayerPrefs.GetString(Global.userData.uid + "RecallFriendsDate");
        if (preDate.Contains(Global.userData.uid + today))
        {
            string preSaveUIDs = PlayerPrefs.GetString(Global.userData.uid + "RecallFriendsUIDs");

            string[] strArray_unids = GetStringArray(str_uids);
            for (int i = 0; i < strArray_unids.Length; i++)
            {
                if (Array.IndexOf(GetStringArray(preSaveUIDs), strArray_unids[i]) < 0)
                {
                    preSaveUIDs = preSaveUIDs + ",";
                    preSaveUIDs += strArray_unids[i];
                }
            }

            string allSaveUIDs = preSaveUIDs;
            PlayerPrefs.SetString(Global.userData.uid + "RecallFriendsUIDs", allSaveUIDs);
        }
        else
        {
            PlayerPrefs.SetString(Global.userData.uid + "RecallFriendsDate", Global.userData.uid + today);
            PlayerPrefs.SetString(Global.userData.uid + "RecallFriendsUIDs", str_uids);
        }
    }

    private void Save(string[] uids)
    {
        // GetString joins in reverse order, which does not matter for the lookups done with
        // IndexOf.
        Save(GetString(uids));
    }

    private string Read()
    {
        string today = Utils.GetDate();

        string preDate = PlayerPrefs.GetString(Global.userData.uid + "RecallFriendsDate");

        // Returns the saved uids only when they were stored today for this user; otherwise returns
        // empty.
        if (preDate.Contains(Global.userData.uid + today))
        {
            string preSaveUIDs = PlayerPrefs.GetString(Global.userData.uid + "RecallFriendsUIDs");
            return preSaveUIDs;
        }
        else
        {
            return string.Empty;
        }
    }

    private string[] GetStringArray(string str_uids)
    {
        string[] strArray_unids = str_uids.Split(',');
        return strArray_unids;
    }

    private string GetString(string[] str_uids)
    {
        var allSaveUIDs = string.Empty;
        // Joins from the last entry to the first; {"a","b","c"} gives "c,b,a".
        for (int i = str_uids.Length - 1; i >= 0; i--)
        {
            allSaveUIDs += str_uids[i];
            if (i != 0)
            {
                allSaveUIDs += ",";
            }
        }
        return allSaveUIDs;
    }

    public static void SetRedPoint(bool redNotice, bool done = false)
    {
        // Sends the activity red-dot state for id "callBack" to listeners of ActivitiesUpdate.
        EventCenter.Invoke("ActivitiesUpdate", Utils.Hash("id", "callBack", "notice", redNotice, "done", done));
    }
}
