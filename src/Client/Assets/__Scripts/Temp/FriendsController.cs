/*
 * Coordinates the friend-invite feature per platform through a lazily built singleton. It holds
 * the current FriendsData, listens for logout, day-change and load-finished events, and tracks the
 * invite count against a cap. Route picks which friends panel to open; on the Oasis platform it
 * may wait for a Facebook friend fetch and resume when FriendsDataloadFinish fires. TencentFriend
 * wraps the Tencent share and message calls, picking a random localized text for each and checking
 * the controller's quiet-share switches, which are filled from server JSON.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;
using Facebook.Unity;
using LitJson;

public class FriendsController {
    private static FriendsController mInstance;
    /// <summary>
    /// Reward amount shown by InviteRewardText; InviteFriendsMaxNum caps how many invites count
    /// toward the reward.
    /// </summary>
    public int InviteRewardNum = 30;
    public int InviteFriendsMaxNum = 4;
    FriendsData friendsData;
    int inviteFriendsNum;
    public TencentFriend TencentFriend;
    public bool IsInviteTencentFormGetReward = false;

    /// <summary>
    /// Set when Route had to wait for a running fetch; OnFriendsDataUpdateFinish reruns Route once
    /// and then clears it.
    /// </summary>
    bool IsOpeningFriend;

    public bool IsShowInviteAll {
        get {
          return  false;
        }
    }

    /// <summary>
    /// Private so instances come only from GetInstance; each new instance registers its own event
    /// listeners and, on Tencent, creates a TencentFriend helper.
    /// </summary>
    private FriendsController() {
        EventCenter.AddListener("Logout", OnLogout);
        EventCenter.AddListener("NewDays", OnNewDays);
        EventCenter.AddListener("FriendsDataloadFinish", OnFriendsDataUpdateFinish);
        if (Global.platform == Platform.Tencent) {
            TencentFriend = new TencentFriend();
        }
        
    }

    /// <summary>
    /// Unregisters this instance's listeners and drops the singleton, so the next GetInstance
    /// builds a fresh controller with no friend data and both trigger flags cleared.
    /// </summary>
    void OnLogout(object o) {
        EventCenter.RemoveListener("BindAccount", OnLogout);
        EventCenter.RemoveListener("Logout", OnLogout);
        EventCenter.RemoveListener("NewDays", OnNewDays);
        EventCenter.RemoveListener("FriendsDataloadFinish", OnFriendsDataUpdateFinish);
        mInstance = null;
        friendsData = null;
        isNoTiliTrigger = false;
        _hasOpenedOnTrigger = false;
    }

    /// <summary>
    /// On a new day a logged-in user gets a fresh FriendsData with the reward mark removed and a
    /// new fetch or cache load, then listeners are told to refresh.
    /// </summary>
    void OnNewDays(object obj) {
        if (!Global.isGuest) {
            friendsData = new FriendsData();
            friendsData.isRewarded = false;
            friendsData.GetFriendsData(null);
            EventCenter.Invoke("FriendsDataUpdate");
        }
    }

    public static FriendsController GetInstance() {
        if (mInstance == null) {
            mInstance = new FriendsController();
        }
        return mInstance;
    }

    /// <summary>
    /// Guests keep whatever FriendsData they had, which may be null; members below that read
    /// friendsData expect RequestData, ResetFriendsData or OnNewDays to have run first.
    /// </summary>
    public void RequestData() {
        if (!Global.isGuest) {
            friendsData = new FriendsData();
            friendsData.GetFriendsData(null);
        }
    }

    /// <summary>
    /// Unlike RequestData this runs for guests too; FriendsData then answers a guest with an empty
    /// list through the callback.
    /// </summary>
    public void ResetFriendsData(UnityAction<ArrayList> callback) {
        friendsData = new FriendsData();
        friendsData.isRewarded = false;
        friendsData.GetFriendsData(callback);
    }

    public void GetFriendsData(UnityAction<ArrayList> callback) {
        friendsData.GetFriendsData(callback);
    }

    public void UpdateFriendsData(ArrayList ids) {
        friendsData.UpdateData(ids);
    }

    public void SetFriendsDataIsRewarded(bool isReward) {
        friendsData.isRewarded = isReward;
    }

    public void OnFriendsDataUpdateFinish(object obj) {
        if (IsOpeningFriend) {
            Route();
            IsOpeningFriend = false;
        }
    }

    /// <summary>
    /// With the default cap of 4, a count of 4 still lets the panel hide but no longer allows a
    /// reward; CanGetReward needs 3 or fewer.
    /// </summary>
    public bool CanHidePanel {
        get {
            return inviteFriendsNum <= InviteFriendsMaxNum;
        }
    }

    public bool CanGetReward {
        get
        {
            return inviteFriendsNum < InviteFriendsMaxNum;
        }
    }

    public int InviteFriendsNum {
        get {
            return inviteFriendsNum;
        }
        // Every assignment, even of an unchanged value, raises InviteFriendsUpdate.
        set {
            inviteFriendsNum = value;
            EventCenter.Invoke("InviteFriendsUpdate");
        }
    }

    /// <summary>
    /// The count clamped to the cap: 2 invites give 2, and 6 invites give 4 with the default cap.
    /// </summary>
    public int GetRewardNum {
        get {
            int count = 0;
            if (inviteFriendsNum < InviteFriendsMaxNum)
                count = inviteFriendsNum;
            else
                count = InviteFriendsMaxNum;
            return count;
        }
    }

    public FriendsData FriendsData {
        get {
            return friendsData;
        }
    }

    /// <summary>
    /// True once at least one friend is invited and none remain uninvited.
    /// </summary>
    public bool FinishInvite {
        get {
            return friendsData.invitedCount > 0 && friendsData.notInvitedCount == 0;
        }
    }

    /// <summary>
    /// Marks HasOpenedOnTrigger when IsNoTiliTrigger is set, then dispatches by platform; other
    /// platforms open nothing.
    /// </summary>
    public void Route() {
        if (GetInstance().IsNoTiliTrigger)
            GetInstance().HasOpenedOnTrigger = true;
        switch (Global.platform)
        {
            case Platform.Oasis:
                FaceBookRoute();
                break;
            case Platform.Tencent:
                TencentRoute();
                break;
            default:
                break;
        }
    }

    void TencentRoute()
    {
        if (!Global.isGuest)
        {
            UIFriendsTencent.Show();
            
        }
        else
        {
            UIFriendsTencent.Show();
        }
    }

    /// <summary>
    /// Guests go to the connect screen. For a logged-in user, a running fetch makes the first call
    /// lock input and wait. Otherwise the checks run in order: reward already taken, then all
    /// invited, then the empty-list panel or the invite list. While a fetch is still running and
    /// IsOpeningFriend is already set, nothing opens.
    /// </summary>
    void FaceBookRoute()
    {
        if (!Global.isGuest)
        {
            if (friendsData.requesting && !IsOpeningFriend)
            {
                // Global.locked is cleared by FriendsData when the fetch ends, whether it
                // succeeded or failed.
                Global.locked = true;
                IsOpeningFriend = true;
                return;
            }

            if (friendsData.isRewarded)
            {
                UIfriendsInviteAll.Show();
            }
            else if (friendsData.invitedCount > 0 && friendsData.notInvitedCount == 0)
            {
                UIfriendsGetReward.Show();
            }
            else if (!friendsData.requesting)
            {
                if (friendsData.notInvitedList == null || friendsData.notInvitedList.Count == 0)
                    UINoFriendsToInvite.Show();
                else
                    UIFriendsInviteList.Show();
            }
        }
        else
        {
            UIConnectFB.Show();
        }
    }
    /// <summary>
    /// Both flags are reset on logout; Route sets the second when the first is on.
    /// </summary>
    bool isNoTiliTrigger = false;
    bool _hasOpenedOnTrigger = false;
    public bool IsNoTiliTrigger {
        get { return isNoTiliTrigger; }
        set { isNoTiliTrigger = value; }
    }
    public bool HasOpenedOnTrigger {
        get { return _hasOpenedOnTrigger; }
        set { _hasOpenedOnTrigger = value; }
    }
    
    /// <summary>
    /// On Tencent this is true whenever the count differs from the cap, including counts above it.
    /// Elsewhere it needs loaded data, the reward not taken, no fetch running and at least one
    /// uninvited friend.
    /// </summary>
    public bool canInviteFriendsNotice
    {
        get 
        {
            bool canInviteFriendsNotice = false;
            if (Global.platform == Platform.Tencent)
            {
                canInviteFriendsNotice = (inviteFriendsNum != InviteFriendsMaxNum);
            }
            else
            {
                canInviteFriendsNotice = (friendsData != null && !friendsData.isRewarded && !friendsData.requesting && friendsData.notInvitedList != null && friendsData.notInvitedList.Count != 0);
            }
            return canInviteFriendsNotice;
        }
    }

    /// <summary>
    /// Same test as canInviteFriendsNotice, except that Tencent always allows inviting.
    /// </summary>
    public bool canInviteFriends
    {
        get
        {
            bool canInviteFriends = false;
            if (Global.platform == Platform.Tencent)
            {
                canInviteFriends = true;
            }
            else
            {
                canInviteFriends = (friendsData != null && !friendsData.isRewarded && !friendsData.requesting && friendsData.notInvitedList != null && friendsData.notInvitedList.Count != 0);
            }
            return canInviteFriends;
        }
    }

    public bool IsOasisPlatform
    {
        get {
            return Global.platform == Platform.Oasis;
        }
    }

    #region 顺便分享
    private Dictionary<string, int> quietShareControllerList = new Dictionary<string, int>();

    /// <summary>
    /// Clearing first matters because Dictionary.Add throws on a key already present; a key missing
    /// from the JSON is stored as 0, which reads as switched off.
    /// </summary>
    public void SetQuietShareControllerData(JsonData json)
    {
        quietShareControllerList.Clear();
        quietShareControllerList.Add("AttackDestroy", JsonUtils.GetInt(json, "AttackDestroy", 0));
        quietShareControllerList.Add("AttackShield", JsonUtils.GetInt(json, "AttackShield", 0));
        quietShareControllerList.Add("AttackDamage", JsonUtils.GetInt(json, "AttackDamage", 0));
        quietShareControllerList.Add("WantedSend", JsonUtils.GetInt(json, "WantedSend", 0));
        quietShareControllerList.Add("WantedJoin", JsonUtils.GetInt(json, "WantedJoin", 0));
        quietShareControllerList.Add("StealGetCK", JsonUtils.GetInt(json, "StealGetCK", 0));
        quietShareControllerList.Add("StealNoGetCK", JsonUtils.GetInt(json, "StealNoGetCK", 0));
        quietShareControllerList.Add("BossDefeat", JsonUtils.GetInt(json, "BossDefeat", 0));
        quietShareControllerList.Add("BossInvite", JsonUtils.GetInt(json, "BossInvite", 0));
        quietShareControllerList.Add("PuzzleGive", JsonUtils.GetInt(json, "PuzzleGive", 0));
    }
    /// <summary>
    /// Only a stored value of exactly 1 enables a type; unknown types and values such as 2 give
    /// false.
    /// </summary>
    public bool IsOpenQuietShareMessage(string type)
    {
        if (quietShareControllerList.ContainsKey(type))
        {
            return quietShareControllerList[type] == 1 ? true : false;
        }

        return false;
    }
    #endregion
}

/// <summary>
/// Each message's text is chosen by counting a localized array and appending a random index in [0,
/// Length) to the title and description keys, so tittleN and descN must exist for every N the array
/// covers.
/// </summary>
public class TencentFriend
{

    public void InviteFriend(System.Action<bool> onShareResult = null)
    {
        string[] descArr = Language.GetArray("Tencent.Invite.desc");
        int draw = Random.Range(0, descArr.Length);
        string tittle = Language.GetText("Tencent.Invite.tittle"+ draw);
        string desc = Language.GetText("Tencent.Invite.desc" + draw);
        TencentDelegate.Instance.InviteFriend(tittle, desc, onShareResult);
    }

    public void ShareFriend(TencentShareType type, System.Action<bool> onShareResult = null)
    {
        TencentDelegate.Instance.SharePhoto(type, onShareResult);
    }

    public void SendHeartToFriend(string openid, System.Action<bool> onShareResult = null)
    {
        string[] descArr = Language.GetArray("Tencent.sendHeart.desc");
        int draw = Random.Range(0, descArr.Length);
        string tittle = Language.GetText("Tencent.sendHeart.tittle"+ draw);
        string desc = Language.GetText("Tencent.sendHeart.desc" + draw);
        TencentDelegate.Instance.SendHeartToFriend(openid, tittle, desc, "common", onShareResult);
    }

    public void SendHeartToFriendList(List<string> openidList, System.Action<bool> onShareResult = null)
    {
        string[] descArr = Language.GetArray("Tencent.sendHeart.desc");
        int draw = Random.Range(0, descArr.Length);
        string tittle = Language.GetText("Tencent.sendHeart.tittle" + draw);
        string desc = Language.GetText("Tencent.sendHeart.desc" + draw);
        // The delegate gets no callback here; onShareResult is given true right after the send is
        // handed off.
        TencentDelegate.Instance.SendHeartToFriend(openidList, tittle, desc, "common", null);
        if (onShareResult != null)
        {
            onShareResult(true);
        }
    }

    public void RecallFriend(List<string> openidList, System.Action<bool> onShareResult = null)
    {
        string[] descArr = Language.GetArray("Tencent.recall.desc");
        int draw = Random.Range(0, descArr.Length);
        string tittle = Language.GetText("Tencent.recall.tittle" + draw);
        string desc = Language.GetText("Tencent.recall.desc" + draw);
        TencentDelegate.Instance.SendHeartToFriend(openidList, tittle, desc, "common", onShareResult);
    }

    /// <summary>
    /// Does nothing, and never calls onShareResult, unless the server switched this type on; the
    /// title is always entry 0 while the description is random.
    /// </summary>
    public void SendQuietMessage(string type, List<string> openidList, string feedType, System.Action<bool> onShareResult = null)
    {
        if (!FriendsController.GetInstance().IsOpenQuietShareMessage(type))
        {
            return;
        }
        string[] descArr = Language.GetArray("Tencent." + type + ".desc");
        int draw = Random.Range(0, descArr.Length);
        string tittle = Language.GetText("Tencent." + type + ".tittle0");
        string desc = Language.GetText("Tencent." + type + ".desc" + draw);
        TencentDelegate.Instance.SendHeartToFriend(openidList, tittle, desc, feedType, onShareResult);
    }

    /// <summary>
    /// Single-recipient form of the overload above, with the same switch check and text choice.
    /// </summary>
    public void SendQuietMessage(string type, string openid, string feedType, System.Action<bool> onShareResult = null)
    {
        if (!FriendsController.GetInstance().IsOpenQuietShareMessage(type))
        {
            return;
        }
        string[] descArr = Language.GetArray("Tencent." + type + ".desc");
        int draw = Random.Range(0, descArr.Length);
        string tittle = Language.GetText("Tencent." + type + ".tittle0");
        string desc = Language.GetText("Tencent." + type + ".desc" + draw);
        TencentDelegate.Instance.SendHeartToFriend(openid, tittle, desc, feedType, onShareResult);
    }
}
