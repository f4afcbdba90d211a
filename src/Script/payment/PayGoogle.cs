/*
 * Google Play channel for the flow in PayBase. Pay sends the server order id and the item pid to
 * the native Android purchase. Delivery is accepted only when the store payload has both
 * originalJson and signature, and these two are sent to the server. After the server confirms, the
 * native transaction is finished before the shared success handling starts.
 */
using System.Collections;

using UnityEngine;

using LitJson;

public class PayGoogle : PayBase
{
    public PayGoogle()
    {
        orderURL = "androidPay/order/";
        deliveryURL = "androidPay/delivery/";
    }

    public override void Pay()
    {
        // jsonOrder was filled by PayBase.Submit before OnOrderCallBack called this method.
        string payId = JsonUtils.GetString(jsonOrder, "orderId");

        Hashtable dic = new Hashtable();
        dic.Add("orderId", payId);
        dic.Add("sku", item.pid);

        AndroidNative.PayGoogle(dic);
    }

    public override WWWForm GetDeliveryForm()
    {
        WWWForm form = new WWWForm();
        form.AddField("receipt", JsonUtils.GetString(jsonDelivery, "originalJson"));
        form.AddField("signature", JsonUtils.GetString(jsonDelivery, "signature"));

        return form;
    }

    protected override void DesposeDeliverySucc()
    {
        string id = null;

        // With no current item, for example after Clean, the sku in the delivery payload names the
        // transaction to finish.
        if(item == null)
        {
            id = JsonUtils.GetString(jsonDelivery, "sku");
        }
        else
        {
            id = item.pid;
        }

        AndroidNative.FinishTransaction(id);

        base.DesposeDeliverySucc();
    }

    protected override bool IsRechargeSucc(JsonData json)
    {
        string receipt = JsonUtils.GetString(json, "originalJson");
        string signature = JsonUtils.GetString(json, "signature");

        // An empty receipt or signature is reported with the raw payload to report/info, and
        // OnDelivery then treats the purchase as failed.
        if (receipt.Length == 0 || signature.Length == 0)
        {
            WWWForm form = new WWWForm();

            form.AddField("type", "deliveryFail");
            form.AddField("subType", "android");
            form.AddField("rawData", json.ToJson());

            HTTP.Submit("report/info", form);

            return false;
        }

        return true;
    }
}
