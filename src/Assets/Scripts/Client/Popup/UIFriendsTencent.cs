/*
 * Shows an invite popup with weixin and qq buttons, listing description rows built from localized
 * text and FriendsController counts. The single instance is loaded on first use by Initialize and
 * opened by Show, using the same lock, register and hide steps as the other invite popups. Each
 * enable rebuilds the description rows. A successful invite either claims a server reward through
 * GetReward or raises the local invite count. An "InviteFriendsUpdate" event redraws the rows in
 * their three-row form when no reward can be claimed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using LitJson;
using System;

public class UIFriendsTencent : MonoBehaviour
{
    /// <summary>
    /// Kept so OnDestroy can unload the prefab asset that Initialize loaded.
    /// </summary>
    private static GameAssetRequest requestMain = null;
    //Tencent日常任务预制件
    public GameObject itemPrefab;
    //邀请按钮
    public Button weixinButton;
    public Button qqButton;
    //容器
    public Transform container;

    /// <summary>
    /// The one shared instance, set by Initialize.
    /// </summary>
    private static UIFriendsTencent mInstance;
    public GameObject[] diamondObjs;
    private Popup popup;
    string[] desc;
    //指定提示信息展示的位置
    float[] postions = new float[] { -140f, -166f, };
    //点开日常任务需添加动态效果
    UIGroupAppear group;
    /// <summary>
    /// Set by ShowInternal and run after the hide animation; because it is static, the latest Show
    /// call sets it.
    /// </summary>
    private static UnityAction _onClose;

    public static bool active
    {
        get
        {
            return mInstance != null && mInstance.gameObject.activeInHierarchy;
        }
    }

    /// <summary>
    /// Shows each invite button only when its Global platform flag is set, and subscribes to
    /// "InviteFriendsUpdate", which OnDestroy removes.
    /// </summary>
    private void Awake()
    {
        popup = gameObject.GetComponent<Popup>();
        group = GetComponent<UIGroupAppear>();
        weixinButton.gameObject.SetActive(Global.isWeiXin);
        qqButton.gameObject.SetActive(Global.isQQ);

        EventCenter.AddListener("InviteFriendsUpdate", OnInviteFriendsUpdate);


    }
    //清楚界面上的文本信息
    IEnumerator OnClearDescList()
    {
        // Waits one frame, then destroys every child of container, starting from the last index.
        yield return null;
        int count = container.childCount;
        int i = count - 1;
        while (i >= 0)
        {
            Destroy(container.transform.GetChild(i).gameObject);
            i--;
        }
    }
    //展示界面上的文本信息
    IEnumerator ShowDescList(bool isCallBack = false)
    {
        // Clears the old rows and places the header text at the Y position for the chosen layout.
        // With isCallBack it makes three rows from desc[0..2], and the middle row shows
        // InviteRewardNum × InviteFriendsMaxNum (5 × 4 gives 20) and GetRewardNum. Otherwise it
        // makes two rows: desc[0] with InviteRewardNum, or "keepDesc" right after a reward, then
        // desc[2].
        yield return OnClearDescList();
        desc = Language.GetArray("Tencent.InviteFriend.desc");
        Hashtable ht = new Hashtable();
        GameObject obj = null;
        group.items = new GameObject[4];
        GameObject textObj = transform.FindChild("Content/Text").gameObject;
        textObj.transform.localPosition = new Vector3(textObj.transform.localPosition.x, postions[isCallBack ? 0 : 1], 0);
        group.items[0] = textObj;
        // The header stays hidden while the rows are built and is shown again just before the
        // appear effect is enabled.
        textObj.SetActive(false);
        if (isCallBack)
        {

            for (int i = 0; i < 3; ++i)
            {
                obj = Instantiate(itemPrefab);
                obj.name = i.ToString();
                if (i == 1)
                {
                    ht["text"] = string.Format(desc[i], (FriendsController.GetInstance().InviteRewardNum * FriendsController.GetInstance().InviteFriendsMaxNum), FriendsController.GetInstance().GetRewardNum);
                }
                else
                {
                    ht["text"] = desc[i];
                }
                obj.BroadcastMessage("updateData", ht);
                obj.transform.SetParent(container, false);
                group.items[i + 1] = obj;
            }
        }
        else
        {

            for (int i = 0; i < 2; ++i)
            {
                obj = Instantiate(itemPrefab);
                obj.name = i.ToString();
                if (i == 1)
                {

                    ht["text"] = desc[i + 1];
                }
                else if (i == 0 && FriendsController.GetInstance().IsInviteTencentFormGetReward)
                {
                    ht["text"] = string.Format(Language.GetText("Tencent.InviteFriend.keepDesc"), FriendsController.GetInstance().InviteRewardNum);
                }
                else
                {
                    ht["text"] = string.Format(desc[i], FriendsController.GetInstance().InviteRewardNum);
                }
                obj.BroadcastMessage("updateData", ht);
                obj.transform.SetParent(container, false);
                group.items[i + 1] = obj;
            }
        }
        textObj.SetActive(true);
        group.enabled = true;
        // The after-reward flag is used up here, so the "keepDesc" text shows only on the first
        // rebuild after a reward.
        FriendsController.GetInstance().IsInviteTencentFormGetReward = false;
    }
    /// <summary>
    /// Listeners are added on enable and removed on disable, so repeated opens do not stack them;
    /// each enable also starts a row rebuild.
    /// </summary>
    void OnEnable()
    {

        weixinButton.onClick.AddListener(OnWeixinClick);
        qqButton.onClick.AddListener(OnQQClick);
        CoroutineProxy.Start(ShowDescList());
    }
    void OnDisable()
    {
        weixinButton.onClick.RemoveListener(OnWeixinClick);
        qqButton.onClick.RemoveListener(OnQQClick);
        group.enabled = false;
    }
    private void OnWeixinClick()
    {
        FriendsController.GetInstance().TencentFriend.InviteFriend(InviteFriendCallBack);
    }
    private void OnQQClick()
    {
        FriendsController.GetInstance().TencentFriend.InviteFriend(InviteFriendCallBack);
    }
    /// <summary>
    /// On success it requests the reward from the server when one can be claimed, or else only
    /// raises the local invite count; on failure it shows a tip.
    /// </summary>
    private void InviteFriendCallBack(bool isSucc)
    {
        if (isSucc)
        {
            if (FriendsController.GetInstance().CanGetReward)
            {
                GetReward();

            }
            else
            {
                FriendsController.GetInstance().InviteFriendsNum += 1;
            }
        }
        else
        {
            TopTip.Show(Language.GetText("Tencent.invite.fail"));
        }
    }
    /// <summary>
    /// Posts the local timestamp as "type", with a "sign" hashed from it, to
    /// "userinvite/sendReward". With ret 0 it stores the new limit and max, may hide this panel or
    /// show the invite-all popup, and applies the reward. With ret 1 it routes onward, and any
    /// other value is handled as a bad network.
    /// </summary>
    public void GetReward()
    {
        WWWForm form = new WWWForm();
        long time = NewDays.LocalTimeStamp;
        form.AddField("sign", Utils.StringToMD5(time + "YOUR_SIGN_SALT"));
        form.AddField("type", time.ToString());
        HTTP.Submit("userinvite/sendReward", form, json =>
        {
            // A missing "ret" reads as int.MinValue, which falls into the bad-network branch.
            var ret = JsonUtils.GetInt(json, "ret", int.MinValue);
            //调用普通邀请的Reward，如果可得，给予奖励，如果不可得需更迭界面。
            if (ret == 0)
            {
                FriendsController.GetInstance().InviteFriendsNum = JsonUtils.GetInt(json, "limit", 0);
                FriendsController.GetInstance().InviteFriendsMaxNum = JsonUtils.GetInt(json, "max", 0);
                if (FriendsController.GetInstance().CanHidePanel)
                {
                    OnBtnBackHide();
                }
                if (FriendsController.GetInstance().IsShowInviteAll)
                {

                    UIfriendsInviteAll.Show();

                }
                // Set before the reward is applied so the next ShowDescList shows the "keepDesc"
                // text.
                FriendsController.GetInstance().IsInviteTencentFormGetReward = true;

                Hashtable ht = Utils.Hash("id", "invite", "record", 1);
                CoroutineProxy.Start(RewardGain(json));


                EventCenter.Invoke("DailyTaskRecord", ht);

            }
            else if (ret == 1)
            {
                FriendsController.GetInstance().Route();
            }
            else
            {
                NetUtils.BadNetwork();
            }
        });
    }
    /// <summary>
    /// Waits until the user properties in the reply are applied and grants a pet when "pet" is
    /// above zero. It then routes onward if another reward can be claimed.
    /// </summary>
    private IEnumerator RewardGain(LitJson.JsonData json)
    {
        yield return UserProperty.Update(json).WaitForCompletion();
        int petId = JsonUtils.GetInt(json, "pet", 0);
        if (petId > 0)
        {
            Pet.GainPet(petId);

        }
        if (FriendsController.GetInstance().CanGetReward)
        {
            FriendsController.GetInstance().Route();
        }
    }
    /// <summary>
    /// Loads the prefab asynchronously, instantiates it and keeps its component as the shared
    /// instance; does nothing when one already exists.
    /// </summary>
    public static IEnumerator Initialize()
    {
        if (mInstance == null)
        {
            requestMain = GameAssets.LoadAsync<GameObject>("InviteFriendTencent/UI_Friends_InviteTencent");
            yield return requestMain;
            GameObject go = Instantiate(requestMain.asset as GameObject);
            go.name = "UI_Friends_InviteTencent";
            mInstance = go.GetComponent<UIFriendsTencent>();
        }
    }
    /// <summary>
    /// Redraws the rows in the three-row layout only when no reward can be claimed.
    /// </summary>
    private void OnInviteFriendsUpdate(object obj)
    {
        if (!FriendsController.GetInstance().CanGetReward)
        {
            CoroutineProxy.Start(ShowDescList(true));
        }
    }

    private void OnDestroy()
    {
        EventCenter.RemoveListener("InviteFriendsUpdate", OnInviteFriendsUpdate);
        requestMain.Unload();
    }

    #region popup
    public static void Show(UnityAction onClose = null, bool inviteImmediate = false)
    {
        CoroutineProxy.Start(ShowCoroutine(onClose, inviteImmediate));
    }

    /// <summary>
    /// Only the first call loads, with Global.locked set for the load; every call then opens the
    /// same instance.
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
    /// Stores the close callback, marks the trigger as opened when one is active, starts the show
    /// animation, registers with the window system for the back action and stores today's date
    /// under "InviteData".
    /// </summary>
    private void ShowInternal(UnityAction onClose = null, bool inviteImmediate = false)
    {
        _onClose = onClose;
        if (FriendsController.GetInstance().IsNoTiliTrigger)
        {
            FriendsController.GetInstance().HasOpenedOnTrigger = true;
        }
        CoroutineProxy.Start(popup.Show(false));
        BackInfo info = new BackInfo(name);
        info.close = OnBtnBackHide;
        EventCenter.Invoke("WindowChange", info);
        EventCenter.Invoke("UpdateNoticeNum", null);
        UserPrefs.SetInt("InviteData", Convert.ToInt32(Utils.GetDate()));
    }

    public void OnBtnBackHide()
    {
        if (mInstance != null)
        {
            CoroutineProxy.Start(HideInternal());
        }
    }

    /// <summary>
    /// Returns at once when the popup is missing or not visible; otherwise it announces the close,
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
    #endregion
}
