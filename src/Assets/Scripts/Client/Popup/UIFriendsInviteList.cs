/*
 * Shows a pooled, virtual list of friends who have not been invited yet, lets the player tick
 * them, and sends invites through Facebook in batches. A single instance is loaded on first use by
 * Initialize and then reused. Show runs ShowCoroutine, which sets Global.locked during that load,
 * then ShowInternal opens the popup and starts ShowFriendsList. The static friendsSelectedList
 * holds one bool per index of FriendsController's notInvitedList, and ResetSelectStatus runs
 * before every Rebuild so that RequestItem finds a flag for each row. Invite builds comma-joined
 * id batches and FacebookInvite sends them one after another, updating the list and reporting each
 * accepted batch.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using Holoville.HOTween;

public class UIFriendsInviteList : MonoBehaviour
{
    /// <summary>
    /// Most recipient ids packed into one Facebook request; with 120 friends selected, Invite
    /// queues batches of 50, 50 and 20.
    /// </summary>
    private const int facebookDialogCount = 50;
    /// <summary>
    /// Kept so OnDestroy can unload the prefab asset that Initialize loaded.
    /// </summary>
    private static GameAssetRequest requestMain = null;
    /// <summary>
    /// The one shared instance, set by Initialize and checked by the show and hide paths.
    /// </summary>
    private static UIFriendsInviteList mInstance;
    /// <summary>
    /// Set by ShowInternal and run by HideInternal after the hide animation ends.
    /// </summary>
    private static UnityAction _onClose;
    /// <summary>
    /// Selection flags aligned by index with notInvitedList; being static they outlive an instance,
    /// and they are set to null only by OnLogout.
    /// </summary>
    private static ArrayList friendsSelectedList;
    public Text tittleText;
    public GameObject _friendInvite;
    public RectTransform _headRect;
    public GameObject _mask;
    public GameObject _friendInviteItem;
    public CanvasGroup _canvasGroup;
    public RectTransform _container;
    public VirtualList virtualList;

    /// <summary>
    /// Pool of row objects built from _friendInviteItem; RequestItem takes rows from it and
    /// ReleaseItem returns them.
    /// </summary>
    private ObjectPool _pollItem;
    private Popup popup;
    /// <summary>
    /// Select-all state; clickDelegate keeps it in step with friendsSelectedList and
    /// ResetSelectStatus sets it back to true.
    /// </summary>
    private bool selectAllOn = true;
    private RectTransform _wrapperRectT;
    private RectTransform wrapperRectT
    {
        get
        {
            if (_wrapperRectT == null)
            {
                _wrapperRectT = transform.FindChild("Container/Wrapper").GetComponent<RectTransform>();
            }
            return _wrapperRectT;
        }
    }


    /// <summary>
    /// Friends accepted by Facebook across all batches of one Invite round; reset before the first
    /// batch and after the final result is handled.
    /// </summary>
    private int totalInviteNum = 0;

    /// <summary>
    /// True only while the instance exists and its object is active in the hierarchy.
    /// </summary>
    public static bool active
    {
        get
        {
            return mInstance != null && mInstance.gameObject.activeInHierarchy;
        }
    }

    /// <summary>
    /// Setting the static list to null makes the next Awake create a fresh one.
    /// </summary>
    private void OnLogout(object o)
    {
        EventCenter.RemoveListener("BindAccount", OnLogout);
        friendsSelectedList = null;
    }

    /// <summary>
    /// Subscribes to global events, creates the selection list and row pool if missing, and sets
    /// the virtual list's request and release callbacks, which every later Rebuild uses to get
    /// rows.
    /// </summary>
    private void Awake()
    {
        EventCenter.AddListener("Logout", OnLogout);
        EventCenter.AddListener("NewDays", OnNewDays);
        EventCenter.AddListener("FriendsDataUpdate", GetFBFriendsUpdate);
        _mask.SetActive(false);
        if (friendsSelectedList == null)
        {
            friendsSelectedList = new ArrayList();
        }

        if (_pollItem == null)
        {
            _pollItem = new ObjectPool(_friendInviteItem, 20, false);
        }
        popup = gameObject.GetComponent<Popup>();
        virtualList.releaseItem = ReleaseItem;
        virtualList.requestItem = RequestItem;
    }

    private void OnCloseFriendUIClick(object obj)
    {
        Close();
    }

    ///////////
    //Function//
    ///////////

    void Start()
    {
        // Guests have no friend data to fetch, so the loading mask stays hidden; for everyone else
        // it stays up until GetFBFriendsCallback hides it.
        if (Global.isGuest)
        {
            _mask.SetActive(false);
        }
        else
        {
            _mask.SetActive(true);
            FriendsController.GetInstance().GetFriendsData(GetFBFriendsCallback);
        }

        // The loading indicator is parented under the mask, so it shows only while the mask is
        // active.
        GameObject loading = Instantiate(Global.assets.loadingPrefab);
        loading.transform.SetParent(_mask.transform, false);
    }

    /// <summary>
    /// Supplies one row to the virtual list. For an index inside notInvitedList it takes a pooled
    /// object and fills in the friend's name, a fixed "+20" energy label and the checkbox state. It
    /// names the object after its index so clickDelegate can map a click back to a position. For an
    /// index out of range it returns null.
    /// </summary>
    private Transform RequestItem(int index)
    {
        if (FriendsController.GetInstance().FriendsData.notInvitedList.Count > index)
        {
            Hashtable ht = new Hashtable();
            GameObject go = _pollItem.Retrive();
            ht["energy"] = "+20";
			// When the "name" field fails the cast, the error and the friend's JSON are logged and
			// the row is still shown without a name.
			try {
            	ht["name"] = Utils.ConvertText((string)((JsonData)FriendsController.GetInstance().FriendsData.notInvitedList[index])["name"]);
			} catch (InvalidOperationException e) {
				Debug.LogError (e.StackTrace);
				Debug.LogError("Json:" +index+ JsonMapper.ToJson((JsonData)FriendsController.GetInstance().FriendsData.notInvitedList[index]));
			}
            // Needs at least index+1 flags; every Rebuild call in this class is preceded by
            // ResetSelectStatus, which grows the list to that length.
            ht["selected_display"] = (bool)friendsSelectedList[index];
            go.name = index.ToString();
            go.BroadcastMessage("updateData", ht);
            return go.transform;
        }
        return null;
    }

    /// <summary>
    /// Returns a row that has scrolled out of view to the pool; the index is not used.
    /// </summary>
    private void ReleaseItem(Transform item, int index)
    {
        _pollItem.Recycle(item.gameObject);
    }

    #region popup
    /// <summary>
    /// Only the first call loads the prefab, with Global.locked set for the duration of the load;
    /// every call then opens the same instance.
    /// </summary>
    public static IEnumerator ShowCoroutine(UnityAction onClose = null, bool inviteImmediate = false)
    {
        if (mInstance == null)
        {
            Global.locked = true;
            yield return Initialize();
            Global.locked = false;
        }
        mInstance.ShowInternal(onClose, inviteImmediate);
    }

    /// <summary>
    /// Stores the close callback and marks the trigger as opened when the controller reports one.
    /// It starts the list build and the show animation side by side, stores today's date under
    /// "InviteData", and registers with the window system so the back action hides this popup.
    /// </summary>
    private void ShowInternal(UnityAction onClose = null, bool inviteImmediate = false)
    {
        _onClose = onClose;
        if (FriendsController.GetInstance().IsNoTiliTrigger)
        {
            FriendsController.GetInstance().HasOpenedOnTrigger = true;
        }
        CoroutineProxy.Start(ShowFriendsList());
        CoroutineProxy.Start(popup.Show(false));

        UserPrefs.SetInt("InviteData", Convert.ToInt32(Utils.GetDate()));
        BackInfo info = new BackInfo(name);
        info.close = OnBtnBackHide;
        EventCenter.Invoke("WindowChange", info);
        EventCenter.Invoke("UpdateNoticeNum", null);
    }

    /// <summary>
    /// Starts ShowCoroutine on the coroutine proxy without waiting for it.
    /// </summary>
    public static void Show(UnityAction onClose = null, bool inviteImmediate = false)
    {
        CoroutineProxy.Start(ShowCoroutine(onClose, inviteImmediate));
    }

    public void Close()
    {
        CoroutineProxy.Start(HideInternal());
    }

    /// <summary>
    /// Loads the prefab asynchronously, instantiates it and keeps its component as the shared
    /// instance; does nothing when one already exists.
    /// </summary>
    public static IEnumerator Initialize()
    {
        if (mInstance == null)
        {
            requestMain = GameAssets.LoadAsync<GameObject>("InviteFriend/UI_Friends_InviteList");
            yield return requestMain;

            GameObject go = Instantiate(requestMain.asset as GameObject);
            go.name = "UI_Friends_InviteList";
            mInstance = go.GetComponent<UIFriendsInviteList>();
        }
    }

    /// <summary>
    /// Removes the subscriptions made in Awake and unloads the prefab asset that Initialize loaded.
    /// </summary>
    private void OnDestroy()
    {
        EventCenter.RemoveListener("Logout", OnLogout);
        EventCenter.RemoveListener("NewDays", OnNewDays);
        EventCenter.RemoveListener("FriendsDataUpdate", GetFBFriendsUpdate);
        requestMain.Unload();
    }

    private void OnBtnBackHide()
    {
        if (mInstance != null)
        {
            CoroutineProxy.Start(HideInternal());
        }
    }

    /// <summary>
    /// Returns at once when the popup is missing or not visible. Otherwise it announces the close,
    /// waits for the hide animation and then runs the stored callback.
    /// </summary>
    public IEnumerator HideInternal()
    {
        if (popup == null || !popup.visible)
        {
            yield break;
        }
        BackInfo info = new BackInfo(name);
        EventCenter.Invoke("CloseWindow", info);

        yield return popup.Hide(false);

        if (_onClose != null)
        {
            _onClose();
        }
    }

    /// <summary>
    /// Marks every friend in notInvitedList as selected, adding flags where the list is too short.
    /// Extra trailing flags from a longer earlier list are kept. Example: with 5 flags and 3
    /// friends, flags 0 to 2 become true and flags 3 and 4 are left unchanged.
    /// </summary>
    private void ResetSelectStatus()
    {
        if (FriendsController.GetInstance().FriendsData.notInvitedList == null ||
             friendsSelectedList == null)
        {
            return;
        }
        for (int i = 0, length = FriendsController.GetInstance().FriendsData.notInvitedList.Count; i < length; i++)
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

    /// <summary>
    /// Clears the rows and resets the selection, then waits. It rebuilds only if the list is still
    /// empty, since a data callback during the wait may already have rebuilt it. It then checks the
    /// select-all control and animates the progress bar.
    /// </summary>
    private IEnumerator ShowFriendsList()
    {
        virtualList.ClearList();
        ResetSelectStatus();

        // 延迟，这样才能够显示滚动条
        yield return new WaitForSeconds(0.6f);

        if (virtualList.itemCount == 0)
        {
            virtualList.Rebuild(FriendsController.GetInstance().FriendsData.notInvitedList.Count);
        }
        _friendInvite.BroadcastMessage("updateData", Utils.Hash("selected_display", true));

        CoroutineProxy.Start(InviteProgressAni(_friendInvite));
    }
    // 更新好友界面
    private void UpdateFriendsList(ArrayList ids)
    {
        // With friend data present, the invited ids go to FriendsData.UpdateData, then the
        // selection is reset and the list rebuilt from the new notInvitedList count.
        if (FriendsController.GetInstance().FriendsData == null)
        {
            return;
        }
        FriendsController.GetInstance().FriendsData.UpdateData(ids);
        ResetSelectStatus();
        virtualList.Rebuild(FriendsController.GetInstance().FriendsData.notInvitedList.Count);
    }

    /// <summary>
    /// Asks the controller to reload friend data; GetFBFriendsCallback redraws when the data
    /// arrives.
    /// </summary>
    private void GetFBFriendsUpdate(object obj)
    {
        FriendsController.GetInstance().ResetFriendsData(GetFBFriendsCallback);
    }

    // facebook 获取数据
    private void GetFBFriendsCallback(ArrayList data)
    {
        // The callback can arrive after the popup is gone, so it returns before touching the list
        // when there is no instance or mask.
        if (mInstance == null)
        {
            return;
        }

        if (gameObject == null || _mask == null)
        {
            return;
        }
        ResetSelectStatus();
        virtualList.Rebuild(FriendsController.GetInstance().FriendsData.notInvitedList.Count);
        _mask.SetActive(false);
    }

    /// <summary>
    /// Writes "invited/total" text into the header and animates the bar's mask width. It returns
    /// early when the total is zero or less, so the percent division never runs with a zero
    /// divisor.
    /// </summary>
    private IEnumerator InviteProgressAni(GameObject container, float delay = 0)
    {
        int invitedCount = FriendsController.GetInstance().FriendsData.invitedCount;
        int totalCount = FriendsController.GetInstance().FriendsData.totalCount;
        if (totalCount <= 0)
        {
            yield break;
        }
        if (delay > 0)
        {
            yield return new WaitForSeconds(delay);
        }

        RectTransform progress = container.transform.FindChild("ProgressBar/Mask").GetComponent<RectTransform>();
        // Full-bar width; EasingCurves.linear maps percent between 30 and this value to get the
        // target width, and when nobody has been invited the bar is hidden instead.
        float max = 485f;
        float percent = (float)invitedCount / totalCount;
        Vector2 size = progress.sizeDelta;

        Hashtable ht = new Hashtable();
        ht["invited"] = invitedCount;
        ht["percent"] = string.Format(Language.GetText("UI.friends.progressText"), (invitedCount + "/" + totalCount));
        ht["allreward"] = 10;
        container.BroadcastMessage("updateData", ht);

        if (percent > 0)
        {
            progress.gameObject.SetActive(true);
            size.x = EasingCurves.linear(30, max, percent);
            HOTween.To(progress, 0.5f, new TweenParms().Prop("sizeDelta", size));
        }
        else
        {
            progress.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Handles clicks from the UI. The hashtable carries "type", "targetName", an optional
    /// non-empty "param" that replaces targetName, and "target", the clicked object. Only
    /// "friendsUI_invite" clicks act.
    /// </summary>
    public void clickDelegate(Hashtable ht)
    {
        if (ht.ContainsKey("type") && ht.ContainsKey("targetName"))
        {
            string type = (string)ht["type"];
            string targetName = (string)ht["targetName"];
            if (ht.ContainsKey("param") && ((string)ht["param"]).Length > 0)
            {
                targetName = (string)ht["param"];
            }
            GameObject go = (GameObject)ht["target"];
            Hashtable hashtable = new Hashtable();
            if (type == "friendsUI_invite")
            {
                switch (targetName)
                {
                    case "SelectAll":
                        // Flips select-all, broadcasts the new state to every row and the header
                        // under this object, and copies it into every flag.
                        selectAllOn = !selectAllOn;
                        hashtable["selected_display"] = selectAllOn;
                        BroadcastMessage("updateData", hashtable);
                        for (int i = 0, length = friendsSelectedList.Count; i < length; i++)
                        {
                            friendsSelectedList[i] = selectAllOn;
                        }
                        break;
                    case "friendsItem":
                        // The new state is the opposite of what the row's check image shows; the
                        // row's name, set to its index in RequestItem, finds its flag.
                        bool select = !go.transform.FindChild("CheckBox/Checked").GetComponent<Image>().enabled;
                        hashtable["selected_display"] = select;
                        friendsSelectedList[Convert.ToInt32(go.name)] = select;
                        // Unchecking any row clears select-all; checking one turns it on only if
                        // every flag is now true. Example: with flags [true, false, true],
                        // checking index 1 makes all three true, so select-all turns on.
                        if (select == false)
                        {
                            selectAllOn = false;
                        }
                        else
                        {
                            bool allSelect = true;
                            for (int i = 0, length = friendsSelectedList.Count; i < length; i++)
                            {
                                if ((bool)friendsSelectedList[i] == false)
                                {
                                    allSelect = false;
                                    break;
                                }
                            }
                            selectAllOn = allSelect;
                        }

                        go.BroadcastMessage("updateData", hashtable);
                        // Keeps the header's select-all checkbox in step with selectAllOn.
                        _friendInvite.transform.FindChild("Content/Wrapper/SelectAll").BroadcastMessage("updateData", Utils.Hash("selected_display", selectAllOn));
                        break;
                    default:
                        break;
                }
            }
        }
    }
    #endregion

    #region Public

    /// <summary>
    /// Collects the ids of selected friends into comma-joined batches of up to facebookDialogCount.
    /// It reads only up to the shorter of the flag list and notInvitedList. It queues the batches
    /// and starts sending; when nothing is selected, no request is made.
    /// </summary>
    public void Invite()
    {
        string toId = string.Empty;
        Queue<string> queue = new Queue<string>();
        string str = string.Empty;
        int num = 0;
        for (int i = 0, length = Mathf.Min(friendsSelectedList.Count, FriendsController.GetInstance().FriendsData.notInvitedList.Count); i < length; i++)
        {
            if ((bool)friendsSelectedList[i])
            {
                ++num;

                str = (string)((JsonData)FriendsController.GetInstance().FriendsData.notInvitedList[i])["id"];
                if (toId.Length == 0)
                {
                    toId += str;
                }
                else
                {
                    toId += "," + str;
                }
                // A full batch is queued and a new one begun; whatever is left after the loop is
                // queued as the last batch.
                if (num >= facebookDialogCount)
                {
                    queue.Enqueue(toId);
                    toId = string.Empty;
                    num = 0;
                }
            }
        }
        if (toId.Length > 0)
        {
            queue.Enqueue(toId);
        }
        if (queue.Count > 0)
        {
            // Reset here so the count covers only this round.
            totalInviteNum = 0;
            FacebookInvite(queue);
        }
    }
    #endregion

    #region private
    /// <summary>
    /// Sends the next queued batch as a Facebook app request. When the callback gets a parsable
    /// result and at least one returned recipient, it passes the whole sent batch to
    /// UpdateFriendsList and reports the returned ids with the request id. It then sends the next
    /// batch, if any.
    /// </summary>
    private void FacebookInvite(Queue<string> toIds)
    {
        string[] to = toIds.Dequeue().Split(',');
        FacebookDelegate.AppRequest(FBRequestType.Invite, to, 
            (string result, IEnumerable<string> resultTo, string requestID)=>
        {
            // json stays null when the result is empty or cannot be parsed, which ends the chain
            // here so no later batches are sent.
            JsonData json = null;
            int inviteCount = 0;

            if (!string.IsNullOrEmpty(result))
            {
                try
                {
                    json = JsonMapper.ToObject(result);
                }
                catch (Exception e)
                {
                    Debug.LogError(e.StackTrace);
                    Debug.LogError("Facebook invite result error:" + result);
                }                
            }
            if (json != null && resultTo != null)
            {
                string itotal = string.Empty;
                ArrayList ids = new ArrayList();
                foreach (string i in resultTo)
                {
                    if (itotal.Length == 0)
                    {
                        itotal = i;
                    }
                    else
                    {
                        itotal = itotal + "," + i;
                    }
                    ++inviteCount;
                }

                // 上报邀请
                if (inviteCount > 0)
                {
                    // UpdateFriendsList gets every id sent in this batch, while ReportInvite gets
                    // only the ids Facebook returned.
                    for (int i = 0, length = to.Length; i < length; i++)
                    {
                        ids.Add(to[i]);
                    }
                    UpdateFriendsList(ids);
                    ReportInvite(itotal, requestID);
                }
                totalInviteNum += inviteCount;
                // The next batch goes out only from this callback; the return skips the final
                // handling below until the last batch is done.
                if (toIds.Count > 0)
                {
                    FacebookInvite(toIds);
                    return;
                }
            }
            // When the chain ends with at least one invite, the popup hides if FinishInvite is
            // set, the controller routes onward and the count is reset.
            if (totalInviteNum > 0)
            {
                if (FriendsController.GetInstance().FinishInvite)
                {
                    OnBtnBackHide();
                }
                FriendsController.GetInstance().Route();
                totalInviteNum = 0;
            }
        });
    }

    /// <summary>
    /// Posts the recipients, plus the request id when there is one, to "userinvite/send", with the
    /// global loading indicator on until the reply. A non-null reply sets rewardTag when its
    /// "rewardTag" field equals 1.
    /// </summary>
    private void ReportInvite(string target, string requestId)
    {
        Debug.Log("[UIFriends] ReportInvite");
        WWWForm form = new WWWForm();
        form.AddField("target", target);
        if (!string.IsNullOrEmpty(requestId))
        {
            form.AddField("request", requestId);
        }
        Global.loadingActive = true;
        HTTP.Submit("userinvite/send", form, (json) =>
        {
            if (json == null)
            {
                Debug.Log("[UIFriends] userinvite Get json Data is Null");
                Global.loadingActive = false;
                return;
            }
            FriendsController.GetInstance().FriendsData.rewardTag = JsonUtils.GetInt(json, "rewardTag", 0) == 1;
            Global.loadingActive = false;
        });
    }

    private void EditorInvite(Queue<string> toIds)
    {
        string[] toIdsArray = toIds.Dequeue().Split(',');
        string toId = string.Empty;
        ArrayList ids = new ArrayList();
        for (int i = 0, length = toIdsArray.Length; i < length; i++)
        {
            if (i == 0)
            {
                toId = toIdsArray[i];
            }
            else
            {
                toId = toId + "," + toIdsArray[i];
            }
        }

        for (int i = 0, length = toIdsArray.Length; i < length; i++)
        {
            ids.Add(toIdsArray[i]);
        }

        UpdateFriendsList(ids);
        ReportInvite(toId, null);
        if (FriendsController.GetInstance().FinishInvite)
        {
            OnBtnBackHide();
        }
        FriendsController.GetInstance().Route();
    }

    /// <summary>
    /// When a new day starts, friend data is reloaded for players who are not guests, and the list
    /// is redrawn when it arrives.
    /// </summary>
    private void OnNewDays(object obj)
    {
        if (!Global.isGuest)
        {
            FriendsController.GetInstance().ResetFriendsData(GetFBFriendsCallback);
        }
    }

    #endregion
}
