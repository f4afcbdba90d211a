/*
 * Routes a shop purchase by price and item kind, and sends the exchange request that spends
 * diamonds. TradeGoods sends players who lack diamonds to top-up, or on Tencent to the shop or the
 * friends page. It buys Package items at once through VerifyTradeGoods and asks for confirmation
 * otherwise. The exchange reply goes to PlayEffect, which updates the balance and closes the
 * purchase windows.
 */
using LitJson;
using System.Collections;
using UnityEngine;

/// <summary>
/// 商店的道具交易逻辑
/// </summary>
public class TradeController {
    private static HTTPCallback amr;
	/// <summary>
	/// price is parsed with Convert.ToInt32, which throws on non-numeric text; a price equal to the
	/// balance counts as affordable.
	/// </summary>
	public static void TradeGoods(ShopListItem item,System.Action close , string reportType, ShopType type=0)
	{
		// 判断金额
		if (System.Convert.ToInt32(item.price)>Global.userData.diamond)
		{
            if (Global.platform == Platform.Tencent)
            {
                Tencent(close, type);
                return;
            }
			UIPayVerify.Show(item, reportType);
			return;
		}
		// 直接购买
		if (item.buyType == ShopType.Package)
		{
			VerifyTradeGoods(item.pid);
			return;
		}
		UITradeVerify.Show(item);
	}

    /// <summary>
    /// 腾讯平台支付购买钻石
    /// </summary>
    private static void Tencent(System.Action close, ShopType type)
    {
        // close runs before navigation so the calling window is dismissed first; a null close is
        // skipped.
        if (close != null) close();
        if (type == ShopType.Energy)//行动力直接显示求好友页面
        {
            FriendsController.GetInstance().Route();
        }
        else
        {
            UIMessage.HidePanel();
            UIBadman.Hide();
            UIShop.Show(3);
        }
    }

	/// <summary>
	/// 验证交易
	/// </summary>
	/// <param name="pid">交易的商品id</param>
	public static void VerifyTradeGoods(string pid, int num = 1)
	{
		// Set before the request and cleared in the reply callback.
		Global.loadingActive = true;
		WWWForm form = new WWWForm();
		form.AddField("pid",pid);
		form.AddField("num",num);
		HTTP.Submit("paycenter/exchange/",form,delegate(JsonData json) {
			Global.loadingActive = false;
            CoroutineProxy.Start(PlayEffect(json));
		});
	}

    public static IEnumerator PlayEffect(JsonData json)
    {
        // A missing ret reads as int.MinValue, so it counts as a failure like any non-zero code.
        if (JsonUtils.GetInt(json, "ret", int.MinValue) != 0)
        {
            NetUtils.BadNetwork();
            yield break;
        }
        EventCenter.Invoke("TRADE_GOODS_SUCC", null);
        // Keeps the current balance when the reply has no diamond field.
        Global.userData.diamond = JsonUtils.GetInt(json, "diamond", Global.userData.diamond);
        UIShop.Hide();
        
        /*本类负责关闭所有需要关闭的窗口，凡不是被本类关闭的窗口，应该保持其原始状态*/
        UIQuickPayment.CloseWithClean();    //本类跳转到其它界面，关闭UIQuickPayment
        
        QuickBuy3Props.Hide();
        UIVIP.Hide();
        UITradeVerify.Hide();
        UIWantedBuy.BuySucc();  //本类仅在通缉令界面调用，应该关闭该界面；

        // Completes once the property update animation has finished.
        yield return UserProperty.Update(json).Settings(false, true, 0.3f).WaitForCompletion();
    }

    /// <summary>
    /// 请求交易一个商品
    /// </summary>
    public static HTTPOperation RequestTrade(string pid)
    {
        // Uses the same exchange call as VerifyTradeGoods with num fixed at 1, but leaves the
        // reply to the caller.
        WWWForm form = new WWWForm();
        form.AddField("pid", pid);
        form.AddField("num", 1);
        return HTTP.Submit("paycenter/exchange/", form);
    }
}
