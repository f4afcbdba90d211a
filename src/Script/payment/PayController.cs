/*
 * Routes every purchase through the one active PayBase channel. Init chooses the channel for the
 * device and platform and subscribes it to the delivery, cancel and failure events. Pay checks the
 * item type and places an order, and OnOrderCallBack then starts the store purchase. The channel
 * reports back through OnPayFail or OnPaySuccess, which grants diamonds or updates properties,
 * then finishes any pending trade and pet reward. tradePID and loadingActive are shared state that
 * the failure, cancel and success paths reset.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using LitJson;

public static class PayController
{
    #region fields related to IAP

    /// <summary>
    /// PayGoogle is the default. Init replaces it on iPhone, and the Tencent check runs last, so it
    /// takes priority.
    /// </summary>
    static PayBase payChannel = new PayGoogle();

    #endregion

    /// <summary>
    /// Trade id passed to Pay. OnPaySuccess uses it once to request the trade, and fail or cancel
    /// clears it.
    /// </summary>
    static string tradePID = null;

    static bool mLoadingActive = false;

    /// <summary>
    /// Forwards to Global.loadingActive only when the value actually changes.
    /// </summary>
    public static bool loadingActive
    {
        get { return mLoadingActive; }
        set
        {
            if (mLoadingActive != value)
            {
                mLoadingActive = value;
                Global.loadingActive = value;
            }
        }
    }

    public static void Init()
    {
        // no need to init when running unity editor
        if (Utils.IsUnityEditor())
        {
            return;
        }

        // The listeners are registered after the channel is chosen, so PaymentDelivery reaches the
        // replacement channel and not the default one.
        switch (Application.platform)
        {
            case RuntimePlatform.IPhonePlayer:
                payChannel = new PayIOS();
                break;
        }

        switch (Global.platform)
        {
            case Platform.Tencent:
                payChannel = new PayTencent();
                break;
        }

        EventCenter.AddListener("PaymentDelivery", payChannel.OnDelivery);
        EventCenter.AddListener("TransactionCanceled", OnPayCancel);
        EventCenter.AddListener("TransactionFailed", OnPayCancel);
    }

    private static void OnPayCancel(object obj)
    {
        payChannel.Clean();
        tradePID = null;
    }

    public static void Pay(ShopListItem item, string reportType, string autoTrade = null)
    {
        // Items other than Diamond and FirstPay return without changing tradePID or the loading
        // state.
        if (item.buyType != ShopType.Diamond && item.buyType != ShopType.FirstPay)
            return;
        tradePID = autoTrade;
        if (Utils.IsUnityEditor())
        {
            EditorTest(item, reportType);
        }
        else
        {
            // The loading state stays on until OnPayFail or OnPaySuccess clears it.
            loadingActive = true;
            payChannel.Order(item, reportType, OnOrderCallBack);
        }
    }

    private static void OnOrderCallBack(bool succ)
    {
        if (!succ)
        {
            OnPayFail();
            return;
        }
        // Reached only after a successful order, which is when the channel has its order data.
        payChannel.Pay();
    }

    public static void OnPayFail()
    {
        TopTip.Show(Language.GetText("UI.shop.payFail"));

        loadingActive = false;
        tradePID = null;
    }
    
    public static IEnumerator OnPaySuccess(JsonData json = null)
    {
        loadingActive = false;

        HTTPOperation operation = null;
        // The trade request starts before the purchase is finished, so it runs in parallel.
        // Clearing tradePID means it is used only once.
        if (!string.IsNullOrEmpty(tradePID))
        {
            operation = TradeController.RequestTrade(tradePID);
            tradePID = null;
        }

        EventCenter.Invoke("DailyTaskRecord", Utils.Hash("id", "had_pay", "record", 1));
        UIPayVerify.Hide();
        UIFirstPay.OnSuccess();
        // Checked before FinishPay, which calls Clean. When no item is set, FinishRestore applies
        // the delivery json instead.
        if (payChannel.isPaing)
        {
            yield return FinishPay(json);
        }
        else
        {
            yield return FinishRestore(json);
        }

        if (operation != null)
        {
            yield return FinishTrade(operation);
        }

        if (json != null && json.Keys.Contains("pet"))
        {
            Pet.GainPet(JsonUtils.GetInt(json, "pet", 0));
        }
    }

    private static IEnumerator FinishPay(JsonData json)
    {
        ShopListItem item = payChannel.item;

        TopTip.Show(Language.GetText("UI.shop.paySucc"));

        // Only Diamond items grant buyNum × dis, rounded. For example, 100 × 1.25 gives 125
        // diamonds. Other items apply the server json.
        if (item != null && item.buyType == ShopType.Diamond)
        {
            AdjustDelegate.SetRevenue(item.adjustAmount);

            int diamond = Mathf.RoundToInt(item.buyNum * payChannel.dis);
            yield return UserProperty.AddDiamond(diamond).Type(UserPropertyType.Pay).Settings(false, true).WaitForCompletion();
        }
        else if (json != null)
        {
            yield return UserProperty.Update(json).Type(UserPropertyType.Pay).Settings(false, true).WaitForCompletion();
        }

        payChannel.Clean();
    }

    private static IEnumerator FinishRestore(JsonData json)
    {
        if (json == null)
            yield break;

        // Waits frame by frame until the game is playing and login tasks have finished before
        // applying properties.
        while (Global.gameStatus != GameStatus.Playing || LoginTaskQueue.running)
            yield return 0;

        TopTip.Show(Language.GetText("UI.shop.paySucc"));
        yield return UserProperty.Update(json).WaitForCompletion();
    }

    private static IEnumerator FinishTrade(HTTPOperation operation)
    {
        if (operation == null)
            yield break;

        // Loading is shown while the trade response is awaited, then hidden before the effect
        // plays.
        loadingActive = true;
        yield return operation;
        loadingActive = false;

        JsonData json = operation.GetJsonData();
        yield return TradeController.PlayEffect(json);
    }

    /// <summary>
    /// Skips the order and the store. Setting the item makes OnPaySuccess take the FinishPay path
    /// with null json, so only Diamond items grant anything.
    /// </summary>
    private static void EditorTest(ShopListItem item, string reportType)
    {
        payChannel.SetItem(item, reportType);
        CoroutineProxy.Start(OnPaySuccess());
    }
}
