/*
 * Wraps WGPlatform for QQ and WeChat: login, shares, invites and messages to friends. Instance is
 * created on first access and kept. Login picks WeiXin only for LoginType.WeChat (4) and QQ for
 * any other value. A reply with an empty openId calls fail with the cancelled flag. A good reply
 * is copied into a TencentUserData, stored in Global.tencentUserData and used to update the user's
 * channel before success runs. The other calls take the platform from Global.isWeiXin, not from
 * the login call. The list form of SendHeartToFriend counts replies down: with three ids where the
 * second fails, the callback runs once, after the third reply, with false.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MSDK;

/// <summary>
/// 腾讯MSDK：QQ/微信登录、分享、邀请和给游戏好友发消息
/// </summary>
public class TencentDelegate {
    private static TencentDelegate mInstance;

    public static TencentDelegate Instance {
        get {
            if (mInstance == null) {
                mInstance = new TencentDelegate();
            }
            return mInstance;
        }
    }

    // 当前登录的平台
    private static EPlatform platform {
        get { return Global.isWeiXin ? EPlatform.WeiXin : EPlatform.QQ; }
    }

    /// <summary>
    /// 登录QQ(3)或微信(4)，失败时fail的参数为是否被取消
    /// </summary>
    public void Login(int loginType, Action<TencentUserData> success, Action<bool> fail) {
        WGPlatform.Login(loginType == (int)LoginType.WeChat ? EPlatform.WeiXin : EPlatform.QQ, (LoginRet ret) => {
            if (string.IsNullOrEmpty(ret.openId)) {
                Debug.Log("[TencentDelegate] Login failed. cancelled: " + ret.cancelled);
                fail(ret.cancelled);
                return;
            }
            TencentUserData user = new TencentUserData();
            user.loginType = loginType;
            user.openid = ret.openId;
            user.accessToken = ret.accessToken;
            user.payToken = ret.payToken;
            user.pf = ret.pf;
            user.pfKey = ret.pfKey;
            Global.tencentUserData = user;
            Global.userData.UpdateChannelFromTencent();
            success(user);
        });
    }

    /// <summary>
    /// 用MSDK的登录信息生成game/login/的表单
    /// </summary>
    public static WWWForm CreateMsdkLoginForm(TencentUserData user) {
        // Field names are the ones game/login/ reads; pay_token is empty unless Login copied one
        // from the reply.
        WWWForm form = new WWWForm();
        form.AddField("loginType", user.loginType);
        form.AddField("siteuid", user.openid);
        form.AddField("access_token", user.accessToken);
        form.AddField("pay_token", user.payToken);
        form.AddField("pf", user.pf);
        form.AddField("pfkey", user.pfKey);
        return form;
    }

    public void InviteFriend(string title, string desc, Action<bool> callback) {
        WGPlatform.Share(platform, title, desc, Global.QQTargetUrl, callback);
    }

    public void SharePhoto(TencentShareType type, Action<bool> callback) {
        string picture = Language.GetText(string.Format("Tencent.share.{0}.picture", type));
        // The picture name comes from the language text "Tencent.share.<type>.picture" and sits
        // under the CDN's img/ folder, behind the user's feedTag.
        WGPlatform.SharePhoto(platform, Global.CdnUrl + "img/" + Global.userData.feedTag + picture, callback);
    }

    public void SendHeartToFriend(string openid, string title, string desc, string feedType, Action<bool> callback) {
        WGPlatform.SendToFriend(platform, openid, title, desc, feedType, callback);
    }

    /// <summary>
    /// 逐个发送，全部成功时回调true
    /// </summary>
    public void SendHeartToFriend(List<string> openids, string title, string desc, string feedType, Action<bool> callback) {
        int left = openids.Count;
        bool sent = left > 0;
        // An empty list calls back false at once, since no send will ever count down.
        if (left == 0 && callback != null) {
            callback(false);
        }
        foreach (string openid in openids) {
            SendHeartToFriend(openid, title, desc, feedType, (bool ok) => {
                sent &= ok;
                if (--left == 0 && callback != null) {
                    callback(sent);
                }
            });
        }
    }

    /// <summary>
    /// 用MSDK的内置浏览器打开（带登录态）
    /// </summary>
    public void OpenUrl(string url) {
        WGPlatform.OpenUrl(url);
    }
}
