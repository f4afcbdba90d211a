/*
 * Shows the popup for an online-time reward, fills its text and animation from the static
 * OnlineData reward, and closes it directly or after a share. Show registers the window with
 * EventCenter so a back action can call Hide, and Hide applies OnlineData.rewardPHP to the
 * player's properties.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 在线时长活动得到奖励展示界面
/// </summary>
public class UIOnlineReward : MonoBehaviour {

    [SerializeField]
    private Text desc;
    // 领取奖励时SPINE动画
    [SerializeField]
    private PropSpineController spine;

    private UIOnline uiOnline;

    /// <summary>
    /// 是否处于激活状态
    /// </summary>
    public bool active {
        get {
            return popUp.gameObject.activeInHierarchy;
        }
    }

    private Popup popUp;

    void Awake() {
        popUp = GetComponent<Popup>();
    }

	/// <summary>
	/// Sets the UIOnline.
	/// </summary>
	/// <param name="online">Online.</param>
	public void SetUIOnline(UIOnline online)
	{
		uiOnline = online;
	}

    /// <summary>
    /// 显示UI
    /// </summary>
    public void Show(bool isShowMask)
	{
		BackInfo backInfo = new BackInfo (this.name);
		// Hide is passed as the close action so a generic back or close handler can dismiss this
		// popup.
		backInfo.close = this.Hide;
		EventCenter.Invoke ("WindowChange", backInfo);

        StartCoroutine(popUp.Show());
        // 更新奖励信息
        UpdateView();
		AudioPlayer.Play("cong.mp3");
    }
    /// <summary>
    /// 更新奖励界面（根据OnlineData现有数据）
    /// </summary>
    private void UpdateView()
    {
        spine.Play(OnlineData.reward.type);

        string type = string.Format("UI.shop.name.{0}", OnlineData.reward.type);
        // Amounts of 10000 or more are shown in thousands with integer division, e.g. 25000
        // becomes 25K and 12500 becomes 12K.
        type = string.Format(Language.GetText(type), OnlineData.reward.num >= 10000 ? string.Format("{0}K", OnlineData.reward.num / 1000) : OnlineData.reward.num.ToString());
        desc.text = string.Format(Language.GetText("UI.Online.bonusDesc"), type);
    }

    /// <summary>
    /// 隐藏UI
    /// </summary>
    public void Hide()
	{
		BackInfo backInfo = new BackInfo (this.name);
		EventCenter.Invoke ("CloseWindow", backInfo);
		StartCoroutine(popUp.Hide ());
        // The property update may show its GUI only when no online rewards remain, that is when
        // leftCount is zero or less.
        bool isAllowShowGui = OnlineData.leftCount <= 0;
        UserProperty.Update(OnlineData.rewardPHP).Settings(isAllowShowGui, isAllowShowGui);
    }

	private void TencentCallBack(bool isSucc)
	{
		if (isSucc) {
			TopTip.Show (Language.GetText ("Tencent.share.Succ"));
		}
		Hide ();
	}

	/// <summary>
	/// 日常奖励分享
	/// </summary>
	public void Share()
	{
		if (Global.platform == Platform.Tencent) {
			FriendsController.GetInstance ().TencentFriend.ShareFriend (TencentShareType.Lottery, TencentCallBack);
		} else {
			FacebookDelegate.Share ("olTime", Hide);
		}

    }

}//class_end
