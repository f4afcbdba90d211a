/*
 * Defines the shared payment flow that each store channel extends. Order sets the item and
 * discount and posts an order form to orderURL, after which PayController calls Pay. The store
 * result arrives in OnDelivery, which checks it with IsRechargeSucc and then posts GetDeliveryForm
 * to deliveryURL. Success goes to DesposeDeliverySucc and then to PayController.OnPaySuccess,
 * while every failure calls Clean and PayController.OnPayFail. Subclasses supply the URLs, Pay,
 * the delivery form and the receipt check.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using LitJson;

public enum ShopRequestType
{
    Normal,
    Quick,
    FirstPay,
}

public abstract class PayBase
{
    public ShopListItem item;

    /// <summary>
    /// Multiplier applied to item.buyNum when diamonds are granted. SetItem sets it, and Clean
    /// resets it to 1.
    /// </summary>
    private float discount;

    public string reportType = "store";

    protected string orderURL;
    protected string deliveryURL;

    protected JsonData jsonOrder;
    protected JsonData jsonDelivery;

    protected JsonData jsonProperty;

    public float dis
    {
        get
        {
            return discount;
        }
    }

    /// <summary>
    /// True between SetItem and Clean. PayController reads it to choose between finishing a
    /// purchase and the FinishRestore path.
    /// </summary>
    public bool isPaing
    {
        get
        {
            return item != null;
        }
    }

    public void OnDelivery(object obj)
    {
        // The delivery payload is kept in jsonDelivery because GetDeliveryForm and
        // DesposeDeliverySucc read it later.
        jsonDelivery = (JsonData)obj;
        if (jsonDelivery == null || !IsRechargeSucc(jsonDelivery))
        {
            Clean();

            PayController.OnPayFail();
        }
        else
        {
            CoroutineProxy.Start(RequestDelivery());
        }
    }

    protected IEnumerator RequestDelivery()
    {
        // The post-decrement test passes for 5, 4, 3, 2 and 1, which gives exactly five delivery
        // attempts.
        int retryTimes = 5;
        while (retryTimes-- > 0)
        {
            HTTPOperation operation = HTTP.Submit(deliveryURL, GetDeliveryForm());
            yield return operation;

            jsonProperty = operation.GetJsonData();
            if (jsonProperty == null || !jsonProperty.Keys.Contains("ret"))
            {
                // 如果返回的json确实有异常（比如ret字段不存在），还是会重试五次
                yield return new WaitForSeconds(1f);
                continue;
            }
            

            // A ret of 0 or 1 counts as delivered. Any other value, including the Int32.MinValue
            // default, fails at once without a retry.
            switch (JsonUtils.GetInt(jsonProperty, "ret", Int32.MinValue))
            {
                case 0:
                case 1:
                    DesposeDeliverySucc();
                    break;
                default:
                    Clean();

                    PayController.OnPayFail();
                    break;
            }
            yield break;
        }
        // Reached only after all five attempts had no usable ret.
        Clean();
        PayController.OnPayFail();
    }

    protected abstract bool IsRechargeSucc(JsonData json);
    public abstract void Pay();
    public abstract WWWForm GetDeliveryForm();


    /// <summary>
    /// jsonProperty holds the last delivery response, which is passed on to update the player's
    /// properties.
    /// </summary>
    protected virtual void DesposeDeliverySucc()
    {
        CoroutineProxy.Start(PayController.OnPaySuccess(jsonProperty));
    }

    public void SetItem(ShopListItem item, string reportType)
    {
        this.item = item;
        this.reportType = reportType;

        switch (reportType)
        {
            case "quick":
            case "quick.buyProp":
                // Quick sources use quickDis only when it is above 1. For example, quickDis 1.5
                // gives 1.5, while quickDis 1 falls back to item.dis.
                discount = item.quickDis > 1f ? item.quickDis : item.dis;
                break;
            case "store":
                discount = item.dis;
                break;
            default:
                discount = 1f;
                break;
        }
    }

    public void Order(ShopListItem item, string reportType, Action<bool> callBack)
    {
        SetItem(item, reportType);

        // A null item reports failure to the callback without contacting the server.
        if (item == null)
        {
            if (callBack != null)
                callBack(false);
            return;
        }
        Submit(callBack);
    }

    protected virtual void Submit(Action<bool> callBack)
    {
        WWWForm form = GetOrderForm();
        // The response is stored in jsonOrder before the callback runs, because the callback may
        // call Pay, which reads it. On failure Clean runs after the callback.
        HTTP.Submit(orderURL, form, new HTTPCallback(json =>
        {
            jsonOrder = json;
            bool succ = JsonUtils.GetInt(json, "ret", Int32.MinValue) == 0;
            if (callBack != null)
                callBack(succ);

            if (!succ)
                Clean();
        }));
    }

    protected WWWForm GetOrderForm()
    {
        WWWForm form = new WWWForm();

        if (!string.IsNullOrEmpty(item.pid))
            form.AddField("pid", item.pid);

        // The source is sent without its dotted suffix, so "quick.buyProp" is sent as "quick".
        if (!string.IsNullOrEmpty(reportType))
            form.AddField("src", ReportType.GetReportText(reportType));

        return form;
    }

    /// <summary>
    /// Restores the field initial values, so isPaing becomes false.
    /// </summary>
    public void Clean()
    {
        item = null;
        discount = 1f;
        reportType = "store";
        jsonOrder = jsonDelivery = null;
    }
}
