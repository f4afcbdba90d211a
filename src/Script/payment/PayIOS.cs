/*
 * iOS channel for the flow in PayBase. Its order submit does not wait for the server, Pay starts
 * the native purchase by pid, and delivery sends the "Receipt" field. After the server confirms,
 * the native transaction named by "key" is finished before the shared success handling runs.
 */
using System;

using UnityEngine;

using LitJson;

public class PayIOS : PayBase
{
    public PayIOS()
    {
        orderURL = "iosPay/order/";
        deliveryURL = "iosPay/delivery/";
    }

    /// <summary>
    /// The order form is posted without a response handler, and the callback reports success at
    /// once, so Pay always follows. jsonOrder is never set on this path.
    /// </summary>
    protected override void Submit(Action<bool> callBack)
    {
        WWWForm form = GetOrderForm();
        HTTP.Submit(orderURL, form);

        if (callBack != null)
            callBack(true);
    }

    public override void Pay()
    {
        IOSNative.Buy(item.pid);
    }

    public override WWWForm GetDeliveryForm()
    {
        WWWForm form = new WWWForm();
        form.AddField("receipt", JsonUtils.GetString(jsonDelivery, "Receipt"));

        return form;
    }

    protected override void DesposeDeliverySucc()
    {
        IOSNative.FinishTransaction(JsonUtils.GetString(jsonDelivery, "key"));

        base.DesposeDeliverySucc();
    }

    protected override bool IsRechargeSucc(JsonData json)
    {
        string receipt = JsonUtils.GetString(json, "Receipt");
        // An empty receipt is reported with the raw payload to report/info and makes OnDelivery
        // fail the purchase.
        if (receipt.Length == 0)
        {
            WWWForm form = new WWWForm();

            form.AddField("type", "deliveryFail");
            form.AddField("subType", "ios");
            form.AddField("rawData", json.ToJson());

            HTTP.Submit("report/info", form);

            return false;
        }

        return true;
    }


}
