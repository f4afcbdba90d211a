/*
 * Submit points the order and delivery endpoints at the Tencent paths, lets the base class place
 * the order, then opens the native Midas payment, and clears the order state if either step fails.
 * Delivery sends the MSDK login form plus the order id, and a nonzero resultCode is reported to
 * the server before it is treated as a failure.
 */
using System;

using UnityEngine;

using LitJson;

// 腾讯平台（米大师）的下单与发货：与 PayGoogle 一样先向服务器下单，下单成功即经安卓原生拉起米大师（Pay 无事可做），
// 支付结果由原生回调 PaymentDelivery 交回 PayBase.OnDelivery，再凭订单和登录票据向服务器请求发货
public partial class PayTencent
{
    protected override void Submit(Action<bool> callBack)
    {
        orderURL = "tencentPay/order/";
        deliveryURL = "tencentPay/delivery/";

        base.Submit(succ =>
        {
            // Short-circuit: Midas is launched only after the order has succeeded.
            succ = succ && LaunchMidas();
            if (!succ)
                Clean();
            if (callBack != null)
                callBack(succ);
        });
    }

    // 没有QQ/微信登录就没有支付票据，无法支付
    private bool LaunchMidas()
    {
        TencentUserData user = Global.tencentUserData;
        if (user == null || string.IsNullOrEmpty(user.openid))
            return false;

        try
        {
            AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
            // WeChat logins pay with accessToken and other logins with payToken.
            jo.Call("payMidas", JsonUtils.GetString(jsonOrder, "orderId"), item.pid, user.openid,
                Global.isWeiXin ? user.accessToken : user.payToken, user.pf, user.pfKey);
            return true;
        }
        catch (Exception e)
        {
            // A failed native call, for example outside Android, makes Submit clean up and report
            // false.
            Debug.LogError(e.Message + "\n" + e.StackTrace);
            return false;
        }
    }

    public override WWWForm GetDeliveryForm()
    {
        WWWForm form = TencentDelegate.CreateMsdkLoginForm(Global.tencentUserData);
        form.AddField("orderId", JsonUtils.GetString(jsonOrder, "orderId"));

        return form;
    }

    // 米大师回调的 resultCode 为 0 才是支付成功
    protected override bool IsRechargeSucc(JsonData json)
    {
        // A missing resultCode reads as int.MinValue and so counts as a failure.
        if (JsonUtils.GetInt(json, "resultCode", int.MinValue) != 0)
        {
            WWWForm form = new WWWForm();

            form.AddField("type", "deliveryFail");
            form.AddField("subType", "tencent");
            form.AddField("rawData", json.ToJson());

            HTTP.Submit("report/info", form);

            return false;
        }

        return true;
    }
}
