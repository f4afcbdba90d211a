/*
 * Panel shown in place of the diamond tab on Tencent; it asks the player to invite friends. Awake
 * picks button and icon sprites and the outline colour by whether loginType is 3. Show fills the
 * three texts from FriendsController. OnBtnClick starts an invite; a successful invite either
 * requests the reward from the server or only increases the local invite count.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using LitJson;

/// <summary>
/// 摊位在腾讯下的分享好友界面
/// </summary>
public class UIShopTemporary : MonoBehaviour
{
    [SerializeField]
    private Sprite blue;

    [SerializeField]
    private Sprite green;

    [SerializeField]
    private Sprite qq;

    [SerializeField]
    private Sprite wc;

    [SerializeField]
    private Image btnInvite;

    [SerializeField]
    private Image icon;

    public Text[] descTexts;

    private void Awake()
    {
        // loginType 3 selects the blue button and qq icon; any other value selects green and wc.
        btnInvite.sprite = Global.loginType == 3 ? blue : green;
        icon.sprite = Global.loginType == 3 ? qq : wc;
        icon.SetNativeSize();

        Outline outLine = btnInvite.GetComponentInChildren<Outline>();
        if (outLine != null)
        {
            outLine.effectColor = Global.loginType == 3 ? new Color32(26, 89, 155, 255) : new Color32(70, 124, 19, 255);
        }
    }

    //显示
    public void Show()
    {
        gameObject.SetActive(true);
        descTexts[0].text = string.Format(Language.GetText("Tencent.InviteFriend.desc0"), FriendsController.GetInstance().InviteRewardNum);
        // Example: a reward of 10 per invite and a maximum of 5 friends give 50 as the first
        // value, followed by GetRewardNum.
        descTexts[1].text = string.Format(Language.GetText("Tencent.InviteFriend.desc1"), FriendsController.GetInstance().InviteRewardNum * FriendsController.GetInstance().InviteFriendsMaxNum, FriendsController.GetInstance().GetRewardNum);
        descTexts[2].text = Language.GetText("Tencent.InviteFriend.desc2");
    }

    //隐藏
    public void Hide()
    {
        gameObject.SetActive(false);
    }

    //点击的时候分享朋友
    public void OnBtnClick()
    {
        FriendsController.GetInstance().TencentFriend.InviteFriend(InviteFriendCallBack);
    }

    //请求好友的回调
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
                // When no reward is available yet, only the local invite count grows and no
                // request is sent.
                FriendsController.GetInstance().InviteFriendsNum += 1;
            }
        }
        else
        {
            TopTip.Show(Language.GetText("Tencent.invite.fail"));
        }
    }

    //请求后台接口获得奖励
    public void GetReward()
    {
        WWWForm data = new WWWForm();
        long time = NewDays.LocalTimeStamp;
        // The signature is an MD5 of the local timestamp followed by a fixed suffix; the same
        // timestamp is sent as "type".
        data.AddField("sign", Utils.StringToMD5(time + "SALT_PLACEHOLDER"));
        data.AddField("type", time.ToString());

        HTTP.Submit("userinvite/sendReward", data, delegate (JsonData json)
        {
            // A missing "ret" defaults to int.MinValue, so it falls through to BadNetwork.
            int ret = JsonUtils.GetInt(json, "ret", int.MinValue);

            if (ret == 0)
            {
                // Server values replace the local invite counters before the panel decisions below
                // read them.
                FriendsController.GetInstance().InviteFriendsNum = JsonUtils.GetInt(json, "limit", 0);
                FriendsController.GetInstance().InviteFriendsMaxNum = JsonUtils.GetInt(json, "max", 0);
                if (FriendsController.GetInstance().CanHidePanel)
                {
                    UIShop.Hide();
                }
                if (FriendsController.GetInstance().IsShowInviteAll)
                {
                    UIfriendsInviteAll.Show();
                }
                CoroutineProxy.Start(RewardGain(json));
                EventCenter.Invoke("DailyTaskRecord", Utils.Hash("id", "invite", "record", 1));
                return;
            }

            if (ret == 1)
            {
                // A ret of 1 hands control to FriendsController.Route without granting anything.
                FriendsController.GetInstance().Route();
                return;
            }

            NetUtils.BadNetwork();
        });
    }
    IEnumerator RewardGain(JsonData json)
    {
        // Waits for the user properties from the reply to apply before a pet is granted; a missing
        // or zero "pet" grants none.
        yield return UserProperty.Update(json).WaitForCompletion();
        int petId = JsonUtils.GetInt(json, "pet", 0);
        if (petId > 0)
        {
            Pet.GainPet(petId);
        }
    }
}
