/*
 * Draws one shop row and handles its buttons. Awake finds the text components through the prefab's
 * child layout. InitData fills the row from a ShopListItem, choosing the discount layout when dis
 * is above 1 and the plain layout otherwise, and sets the flag, price, owned count and button
 * position. The buy button picks a purchase path from the item type, and the prop button shows the
 * description tooltip.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 摊位界面物品详情条目
/// </summary>
public class UIShopListItem : MonoBehaviour
{
    //物品icon
    public Image icon;

    //没有优惠的时候的文本
    public RectTransform original;
    private Text txtOriginal;

    //物品名称和描述
    [SerializeField]
    private Transform detail;

    //优惠的情况下的文本
    public GameObject send;
    private Text txtSendOld;
    private Text txtSendNew;

    //优惠的情况下，界面右上角的标记
    public GameObject flag;
    private Text txtFlag;

    //物品价格
    public Text price;

    //购买用的钻石Icon
    public GameObject diamondIcon;

    //物品数量
    [SerializeField]
    private Text propNum;

    //购买按钮
    [SerializeField]
    private RectTransform btnBuy;

    //物品pid
    private string pid;

    //这个列表项对应的数据
    private ShopListItem item;

    void Awake()
    {
        txtOriginal = original.GetComponent<Text>();
        // Depends on child order under send: the first child is the new amount and the second is
        // the old one.
        txtSendNew = send.transform.GetChild(0).GetComponent<Text>();
        txtSendOld = send.transform.GetChild(1).GetComponent<Text>();
        txtFlag = flag.GetComponentInChildren<Text>();
    }

    //购买按钮，走购买流程
    public void OnBtnCLick()
    {
        // Diamond items go through PayController; other items are bought with diamonds, except
        // Wanted items for guests while GuestOpenWanted is off.
        if (item.buyType == ShopType.Diamond)
        {
            PayController.Pay(item, "store");
        }
        else if (item.buyType == ShopType.Wanted && Global.isGuest && !Global.GuestOpenWanted)
        {
            StartCoroutine(UIWantedConnectFB.Show());
        }
        else
        {
            // The cost is the price text that InitData copied from item.price, parsed as an
            // integer.
            if (System.Convert.ToInt32(price.text) <= Global.userData.diamond)
            {
                TradeController.TradeGoods(item, null, "store");
            }
            else
            {
                // When diamonds are short, the shop jumps to the diamond tab (3) before the tip is
                // shown.
                UIShop.Show(3);
                TopTip.Show(Language.GetText("UI.shop.noDiamond"));
            }
        }
    }

    //TW按钮，显示道具的详细描述
    public void OnBtnPropClick()
    {
        string txt = PropertyUtils.GetDescribe4Shop(item.subItem);
        if (item.subItem.Equals("vip"))
        {
            // The "vip" description takes two format arguments, filled with 30 and 10.
            txt = string.Format(txt, 30, 10);
        }
        // The tooltip is placed 0.1 units above the name and description block.
        UIShopItemDesc.Show(detail.position + new Vector3(0, 0.1f, 0), txt);
    }

    //初始化这个条目
    public void InitData(ShopListItem item, Sprite sp, string shopType, int shopIndex)
    {
        pid = item.pid;
        icon.sprite = sp;
        icon.SetNativeSize();
        //设置优惠的样式和没优惠的样式对应的显示于隐藏
        original.gameObject.SetActive(item.dis <= 1);
        send.SetActive(item.dis > 1);
        flag.SetActive(item.dis > 1 || item.sale != saleType.none);
        GetComponentInChildren<ShopPropEffect>().shopIndex = shopIndex;
        GetComponentInChildren<ShopPropEffect>().type = shopType;
        GetComponentInChildren<ShopPropEffect>().subtypeItem = item.subItem;
        if (item.dis > 1)
        {
            txtSendOld.text = PaymentData.GetItemDesc(item);
            // Example: buyNum 100 with dis 1.2 shows 120 as the new amount, and the flag below
            // reads "+20%".
            txtSendNew.text = PaymentData.GetItemDesc(item, Mathf.RoundToInt(item.buyNum * item.dis));
            txtSendNew.fontSize = item.buyType == ShopType.Money ? 28 : 30;

            txtFlag.text = string.Format("+{0}%", Mathf.RoundToInt((item.dis - 1) * 100));
        }
        else
        {
            txtOriginal.text = PaymentData.GetItemDesc(item);
            // Rows that also show the detail block are raised 15 units; the four currency-like
            // types stay at 0.
            original.anchoredPosition = new Vector2(-45.7f, item.buyType != ShopType.Diamond && item.buyType != ShopType.Package && item.buyType != ShopType.Money && item.buyType != ShopType.Energy ? 15 : 0);
            if (item.sale != saleType.none)
            {
                txtFlag.text = Language.GetText(string.Format("UI.shop.flag{0}", (int)item.sale));
            }
        }

        //设置详情的位置和内容
        detail.gameObject.SetActive(item.buyType != ShopType.Diamond && item.buyType != ShopType.Package && item.buyType != ShopType.Money &&
           item.buyType != ShopType.Energy);

        // Kept for the button handlers, which read pid, buyType, price and subItem from it.
        this.item = item;

        //购买的时候需要的钻石
        price.text = item.price;
        //如果可以购买钻石，隐藏购买用的钻石图标
        diamondIcon.SetActive(item.buyType != ShopType.Diamond);

        //子类型的物品总量，从Global.userData中得到对应字段
        int left;
        switch (item.subItem)
        {
            case "vip": left = Global.userData.vip; break;
            case "heart": left = Global.userData.heart; break;
            case "fish": left = Global.userData.fishCount; break;
            case "tongjiling": left = Global.userData.wantedCount; break;
            case "speaker": left = Global.userData.speaker; break;
            case "summon": left = Global.userData.summon; break;
            case "dungeongun": left = Global.userData.shell; break;
            // Unknown sub-items get -1, which hides the owned count below.
            default: left = -1; break;
        }

        //道具并且不是限时条目的情况（此时left >= 0）显示物品总量
        bool showLeft = (item.buyType == ShopType.Prop || item.buyType == ShopType.Wanted) && left >= 0;
        propNum.gameObject.SetActive(showLeft);
        propNum.text = left >= 0 ? string.Format(Language.GetText("UI.shop.propLeft"), left) : string.Empty;

        //设置购买按钮的为止
        btnBuy.anchoredPosition = new Vector2(-101, showLeft ? -9f : 1.6f);
    }
}
