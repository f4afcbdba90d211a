/*
 * Runs the quick top-up window, which offers two money or energy packs plus a VIP offer. Show
 * loads the prefab once into the static root and may divert to the first-pay window. Otherwise it
 * opens the popup and stores the type, callback and amount in statics. Update then sees updateData
 * and starts UpdateDisplayInfo, which waits for official payment data, picks the packs and
 * broadcasts a key/value table to the child widgets. Buy hands the chosen pack to TradeController;
 * closing goes through _Hide, called directly or through the HideQuickPayment event.
 */
using LitJson;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// 快捷充值界面
/// </summary>
public class UIQuickPayment : MonoBehaviour
{
    private static GameObject root;
    private static GameAssetRequest request;
    private static Popup popup;
    public Text mDiamondNum;
    public GameObject diamondObj;
    private static bool isShow;
    private static ShopType _type;
    public GameObject loading;
    public UpdatePayIcon updatePayIcon;
    public GameObject[] vipHiddenObjs;

    private ShopListItem item_1;//需要计算实际赠送钻石数值
    private ShopListItem item_2;//需要使用购买数值
    private ShopListItem item_vip;
    /// <summary>
    /// Report label for the open event: build for money, wheel for anything else.
    /// </summary>
    private static string _source;
    /// <summary>
    /// Amount passed to Show; it is used to pick the money pack.
    /// </summary>
    private static long _num;

    /// <summary>
    /// Hide runs this callback once and then clears it; CloseWithClean and OnLogout clear it
    /// without running it.
    /// </summary>
    private static UnityEngine.Events.UnityAction _onClose;
    /// <summary>
    /// True while Initialize is loading, so a second Show during that load is dropped.
    /// </summary>
    private static bool isIniting;

    void OnChangeDiamond(object obj)
    {
        mDiamondNum.text = Global.userData.diamond.ToString();
    }

    /// <summary>
    /// Adds the shared loading prefab under loading, which is shown while UpdateDisplayInfo waits.
    /// </summary>
    void Start()
    {
        GameObject obj = GameObject.Instantiate(Global.assets.loadingPrefab) as GameObject;
        obj.transform.SetParent(loading.transform, false);
    }

    void Update()
    {
        // Runs once per _Show because the flag is cleared here. Buttons stay disabled until
        // UpdateDisplayInfo has chosen both packs.
        if (updateData && popup != null && popup.gameObject.activeSelf)
        {
            btnCanClick = false;
            UpdateCoroutine = StartCoroutine(UpdateDisplayInfo());
            updateData = false;
        }
    }

    void Awake()
    {
        // The diamond balance is shown only on the Tencent platform; DiamondChanged keeps the text
        // current.
        diamondObj.gameObject.SetActive(Global.platform == Platform.Tencent);
        mDiamondNum.text = Global.userData.diamond.ToString();
        EventCenter.AddListener<object>("DiamondChanged", OnChangeDiamond);
    }

    void OnDestroy()
    {
        EventCenter.RemoveListener<object>("HideQuickPayment", _Hide);
        EventCenter.RemoveListener<object>("DiamondChanged", OnChangeDiamond);
        EventCenter.RemoveListener<object>("Logout", OnLogout);
        // Releases the loaded prefab asset together with the instance.
        request.Unload();
    }

    public static bool isActive
    {
        get { return isShow; }
    }

    

    public static void Show(ShopType type, UnityEngine.Events.UnityAction onClose = null, long money = 0)
    {
        CoroutineProxy.Start(InitAndShow(type, onClose, money));
    }

    public static IEnumerator InitAndShow(ShopType type, UnityEngine.Events.UnityAction onClose = null, long money = 0)
    {
        // The first caller loads the prefab; a caller that arrives while loading is in progress
        // returns without showing anything.
        if (root == null && !isIniting)
        {
            isIniting = true;
            yield return Initialize();
        }
        else if (root == null)
            yield break;

        // When the first-pay offer is due, it is shown instead and this window stays closed.
        if (UIFirstPay.model.needShow)
        {
            UIFirstPay.source = "firstPay_build";
            CoroutineProxy.Start(UIFirstPay.Show(Utils.Hash("skipType", type), 0f, onClose));
            FirstPayReport();
            _source = (type == ShopType.Money) ? "build" : "wheel";
            yield break;
        }

        popup.independent = false;
        _source = (type == ShopType.Money) ? "build" : "wheel";
        root.GetComponent<UIQuickPayment>().loading.SetActive(false);
        root.GetComponent<UIQuickPayment>()._Show();
        // Setting these after _Show still works: only UpdateDisplayInfo reads _type and _num, and
        // Update starts it only after this coroutine step finishes.
        _type = type;
        _onClose = onClose;
        _num = money;
    }

    private static void FirstPayReport()
    {
        WWWForm form = new WWWForm();
        form.AddField("type", "firstPay");
        form.AddField("subType", "quick");
        HTTP.Submit("report/unity/", form);
    }

    public static void CloseWithClean()
    {
        // Clearing the callback first means it does not run; the event reaches _Hide through the
        // listener that _Show added.
        _onClose = null;
        EventCenter.Invoke("HideQuickPayment", null);
    }

    /// <summary>
    /// 上报界面 打开
    /// </summary>
    private static void ReportOpen()
    {
        WWWForm form = new WWWForm();
        form.AddField("type", "openQuickPay");
        form.AddField("subType", _source);
        HTTP.Submit("report/unity", form, null);
    }


    public static IEnumerator Initialize()
    {
        if (root == null)
        {
            request = GameAssets.LoadAsync<GameObject>("Shop/UI_QuickPayment");
            yield return request;
            root = Instantiate((request.asset as GameObject));
            root.name = "UI_QuickPayment";
            popup = root.GetComponent<Popup>();
            RectTransform rectT = root.GetComponent<RectTransform>();
            rectT.localScale = Vector3.one;
            rectT.anchoredPosition = Vector2.zero;
        }

        isIniting = false;
        // Adds the logout listener each time Initialize completes, including when root already
        // exists.
        EventCenter.AddListener<object>("Logout", OnLogout);
    }

    static void OnLogout(object o)
    {
        // Dropping the static references makes the next Show load a fresh instance.
        root = null;
        popup = null;
        _onClose = null;
        _num = 0;
    }
    /// <summary>
    /// Static, so the flag starts true and every _Show sets it again; btnCanClick gates Buy.
    /// </summary>
    static bool updateData = true;
    static bool btnCanClick = true;
    Coroutine UpdateCoroutine;
    private IEnumerator UpdateDisplayInfo()
    {
        this.WaitForLoad();
        loading.SetActive(true);
        // Polls once per frame until the official payment data has arrived.
        while (!PaymentData.IsDataBack("official"))
        {
            yield return 0;
        }
        loading.SetActive(false);
        if (_type == ShopType.Money)
        {
            // item_2 is the next tier after item_1, with the index clamped to 0..Count-2. With 5
            // packs and item_1 last (index 4), item_2 is list[4], the same pack; if item_1 is not
            // in the list (-1), item_2 is list[1].
            item_1 = PaymentData.GetItemByMoney4QuickPay(_num);
            List<ShopListItem> list = PaymentData.GetItemList("money");
            int index = list.IndexOf(item_1);
            if (index >= list.Count - 1)
            {
                index = list.Count - 2;
            }
            if (index < 0)
            {
                index = 0;
            }
            item_2 = list[index + 1];
        }
        else
        {
            item_1 = PaymentData.GetItemByTili();
            List<ShopListItem> list = PaymentData.GetItemList("tili");
            int index = list.IndexOf(item_1);
            if (index >= list.Count - 1)
            {
                index = list.Count - 2;
            }
            if (index < 0)
            {
                index = 0;
            }
            // With a nextili target, item_2 is the first pack whose buyNum is at least that value;
            // if none qualifies, item_2 keeps whatever it held before.
            if (Global.userData.nextili == 0)
            {
                item_2 = list[index + 1];
            }
            else
            {
                for (int i = 0; i < list.Count; i++)
                {
                    if (list[i].buyNum >= Global.userData.nextili)
                    {
                        item_2 = list[i];
                        break;
                    }
                }
            }
        }
        Hashtable displayHt = new Hashtable();
        float DiscountRate = 0;
        // Money needs item_1 and energy needs item_2. Otherwise the routine stops with the widgets
        // still hidden and btnCanClick false, so Buy ignores clicks.
        if (_type == ShopType.Money && item_1 != null)
        {
            displayHt["title_money_display"] = true;
            displayHt["title_energy_display"] = false;
            displayHt["icon_1_display"] = true;
            displayHt["icon_1"] = Global.assets.shopAssets.GetSprite(item_1.image);
            displayHt["icon_2_display"] = true;
            displayHt["icon_2"] = Global.assets.shopAssets.GetSprite(item_2.image);
        }
        else if (_type == ShopType.Energy && item_2 != null)
        {
            displayHt["title_money_display"] = false;
            displayHt["title_energy_display"] = true;
            displayHt["icon_1_display"] = true;
            displayHt["icon_1"] = Global.assets.shopAssets.GetSprite(item_1.image);
            displayHt["icon_2_display"] = true;
            displayHt["icon_2"] = Global.assets.shopAssets.GetSprite(item_2.image);
        }
        else
        {
            if (item_1 == null || item_2 == null)
            {
                Debug.LogError("只显示一个！");
            }
            yield break;
        }
        btnCanClick = true;

        // quickDis wins when it is above 1, then dis, otherwise 1 means no bonus. For example,
        // buyNum 500 with quickDis 1.2 shows +20%, an old value of 500 and a rounded new value of
        // 600.
        DiscountRate = item_1.quickDis > 1 ? item_1.quickDis : (item_1.dis > 1 ? item_1.dis : 1);

        if (DiscountRate != 1)
        {
            displayHt["DiscountIcon_1_display"] = true;
            displayHt["DiscountDes_1_display"] = true;
            displayHt["DiscountDes_1"] = string.Format("+{0}%", ((DiscountRate-1) * 100).ToString());
            // Energy amounts go through the localized UI.shop.spin format; money amounts show as
            // plain formatted numbers.
            displayHt["DiscountOld_1"] = string.Format(_type == ShopType.Money ? "{0}" : Language.GetText("UI.shop.spin"), Utils.FormatNum(item_1.buyNum));
            displayHt["DiscountNew_1"] = string.Format(_type == ShopType.Money ? "{0}" : Language.GetText("UI.shop.spin"), Utils.FormatNum(Mathf.RoundToInt(item_1.buyNum * DiscountRate)));
            displayHt["DiscountOld_1_display"] = true;
            displayHt["DiscountNew_1_display"] = true;
            displayHt["DiscountOld_1_line_display"] = true;
            displayHt["num_1_display"] = false;
        }
        else
        {
            displayHt["DiscountIcon_1_display"] = false;
            displayHt["DiscountDes_1_display"] = false;
            if (_type == ShopType.Money)
            {
                displayHt["num_1"] = Utils.FormatNum(item_1.buyNum);
            }
            else
            {
                displayHt["num_1"] = string.Format(Language.GetText("UI.shop.spin"), item_1.buyNum);
            }
            displayHt["num_1_display"] = true;
            displayHt["DiscountOld_1_display"] = false;
            displayHt["DiscountNew_1_display"] = false;
        }

        // The second pack follows the same bonus rule.
        DiscountRate = item_2.quickDis > 1 ? item_2.quickDis : (item_2.dis > 1 ? item_2.dis : 1);

        if (DiscountRate != 1)
        {
            displayHt["DiscountIcon_2_display"] = true;
            displayHt["DiscountDes_2_display"] = true;
            displayHt["DiscountDes_2"] = string.Format("+{0}%", ((DiscountRate - 1) * 100).ToString());
            displayHt["DiscountOld_2"] = string.Format(_type == ShopType.Money ? "{0}" : Language.GetText("UI.shop.spin"), Utils.FormatNum(item_2.buyNum));
            displayHt["DiscountNew_2"] = string.Format(_type == ShopType.Money ? "{0}" : Language.GetText("UI.shop.spin"), Utils.FormatNum(Mathf.RoundToInt(item_2.buyNum * DiscountRate)));
            displayHt["DiscountOld_2_display"] = true;
            displayHt["DiscountNew_2_display"] = true;
            displayHt["DiscountOld_2_line_display"] = true;
            displayHt["num_2_display"] = false;
        }
        else
        {
            displayHt["DiscountIcon_2_display"] = false;
            displayHt["DiscountDes_2_display"] = false;
            if (_type == ShopType.Money)
            {
                displayHt["num_2"] = Utils.FormatNum(item_2.buyNum);
            }
            else
            {
                displayHt["num_2"] = string.Format(Language.GetText("UI.shop.spin"), item_2.buyNum);
            }
            displayHt["num_2_display"] = true;
            displayHt["DiscountOld_2_display"] = false;
            displayHt["DiscountNew_2_display"] = false;
        }

        item_vip = PaymentData.GetVIP("official");
        // The VIP parts are switched on here when a VIP item exists; this routine never switches
        // them off.
        if (item_vip != null)
        {
            foreach (GameObject obj in vipHiddenObjs)
            {
                obj.gameObject.SetActive(true);
            }
        }
        if (Global.userData.vip > 0)
        {
            displayHt["vip_timeleft_display"] = true;
            displayHt["vip_timeleft"] = string.Format(PropertyUtils.GetDescribe4Pay("vip"), Global.userData.vip);
        }
        else
        {
            displayHt["vip_timeleft_display"] = false;
        }
        displayHt["vip_day_display"] = true;
        displayHt["vip_hour_display"] = true;
        displayHt["vip_price_display"] = true;
        // The price is empty when no VIP item exists.
        displayHt["vip_price"] = item_vip != null ? item_vip.price : string.Empty;

        displayHt["balance"] = Utils.FormatNum(Global.userData.diamond);
        displayHt["balance_display"] = true;
        displayHt["diamond_display"] = true;
        displayHt["price_1_display"] = true;
        displayHt["price_1"] = item_1.price;
        displayHt["price_2_display"] = true;
        displayHt["price_2"] = item_2.price;

        // Every child that handles updateData receives the whole table.
        base.BroadcastMessage("updateData", displayHt);
        if (updatePayIcon == null)
        {
            // Looked up in the children when the inspector field is empty.
            updatePayIcon = GetComponentInChildren<UpdatePayIcon>();
        }
        updatePayIcon.UpdateIcon();
    }

    /// <summary>
    /// 等待信息加载
    /// </summary>
    private void WaitForLoad()
    {
        // Hides the pack widgets while the data loads; keys left out of the table keep their
        // previous state.
        Hashtable hashTable = new Hashtable();
        hashTable["title_money_display"] = false;
        hashTable["title_energy_display"] = false;
        hashTable["icon_1_display"] = false;
        hashTable["icon_2_display"] = false;
        hashTable["DiscountIcon_1_display"] = false;
        hashTable["DiscountDes_1_display"] = false;
        hashTable["DiscountOld_1_display"] = false;
        hashTable["DiscountNew_1_display"] = false;
        hashTable["num_1_display"] = false;
        hashTable["vip_price_display"] = false;
        base.BroadcastMessage("updateData", hashTable);
    }


    /// <summary>
    /// Public close: hides the window and runs the stored callback once.
    /// </summary>
    public void Hide()
    {
        _Hide();
        if (_onClose != null)
        {
            _onClose();
        }
        _onClose = null;
    }

    private void _Hide()
    {
        _Hide(null);
    }

    private void _Hide(object o)
    {
        // Stopping the loader keeps it from refilling a window that has been closed.
        if (UpdateCoroutine != null)
        {
            StopCoroutine(UpdateCoroutine);
            UpdateCoroutine = null;
        }
        CoroutineProxy.Start(popup.Hide(false));
        EventCenter.RemoveListener<object>("HideQuickPayment", _Hide);
        BackInfo back = new BackInfo(name);
        EventCenter.Invoke("CloseWindow", back);
    }

    private void _Show()
    {
        // Paired with the RemoveListener in _Hide, so each open adds one listener and each close
        // removes it.
        EventCenter.AddListener<object>("HideQuickPayment", _Hide);
        updateData = true;
        CoroutineProxy.Start(popup.Show(false));
        BackInfo back = new BackInfo(name);
        back.close = Hide;
        EventCenter.Invoke("WindowChange", back);
        ReportOpen();
    }

    public void Buy(int index)
    {
        // Ignores clicks while loading or before both packs are known.
        if (loading.activeSelf || !btnCanClick)
        {
            return;
        }

        switch (index)
        {
            case 1:
                // _Hide is passed as close, so the Tencent path hides the window without running
                // _onClose.
                TradeController.TradeGoods(item_1, _Hide, "quick", _type);
                break;
            case 2:
                TradeController.TradeGoods(item_2, _Hide, "quick", _type);
                break;
            case 3:
                // item_vip is null when GetVIP found nothing.
                TradeController.TradeGoods(item_vip, _Hide, "quick", _type);
                break;
            default:
                Debug.LogError("快捷充值没有充值按钮，请联系开发者");
                TopTip.Show(Language.GetText("UI.shop.payFail"));
                break;
        }
    }

    public void More()
    {
        // Opens the full shop with -1 after closing without running _onClose.
        popup.independent = false;
        _Hide();
        UIShop.Show(-1);
    }

    public void ShowVip()
    {
        // Closes without running _onClose, then opens the VIP window.
        _Hide();
        CoroutineProxy.Start(UIVIP.Show(null, 0.5f));
    }
}
