/*
 * Quantity confirmation popup for buying several portions of a shop item. Show loads the prefab
 * once, and the new instance's Awake stores itself in the static field. ShowPanel resets to one
 * portion and fills the amount, cost and diamond balance. The plus and minus buttons step by one,
 * repeating while held through Update. Buy sends the item pid and portion count to
 * TradeController, and the effect camera stays off until the panel is disabled.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using LitJson;


/// <summary>
/// 物品交易验证界面（例如购买钻石会出现的数量加减的界面）
/// </summary>
public class UITradeVerify : MonoBehaviour
{
    /// <summary>
    /// Prefab request kept so OnDestroy can unload it.
    /// </summary>
    private static GameAssetRequest request;
    private static UITradeVerify verify;

    [SerializeField]
    private PropSpineController spine;

    [SerializeField]
    private Button btnPlus;

    [SerializeField]
    private Button btnMinus;

    [SerializeField]
    private Text count;

    [SerializeField]
    private Text btnCount;

    [SerializeField]
    private Text diamondLeft;

    private Popup popUp;

    //界面需要的信息
    private ShopListItem item;
    private int num;
    private int diamond;
    private int portion;

    //加减按钮及其背景的显示与隐藏
    private bool varActive
    {
        set
        {
            btnPlus.gameObject.SetActive(value);
            btnMinus.gameObject.SetActive(value);
            btnMinus.transform.parent.GetComponent<Image>().enabled = value;
        }
    }

    private void Awake()
    {
        verify = this;
        popUp = GetComponent<Popup>();
    }

    //显示该界面
    public static void Show(ShopListItem item)
    {
        CoroutineProxy.Start(LoadAndShow(item));
    }
    static IEnumerator LoadAndShow(ShopListItem item)
    {
        if (verify == null)
        {
            request = GameAssets.LoadAsync<GameObject>("Shop/UITradeVerify");
            yield return request;
            GameObject go = Instantiate(request.asset as GameObject) as GameObject;
        }
        // Instantiate runs the new object's Awake, which sets verify, so it is usable here on the
        // first call too.
        verify.ShowPanel(item);
    }


    //隐藏该界面
    public static void Hide()
    {
        if (verify != null)
        {
            verify.HidePanel();
        }
    }
    public void HidePanel()
    {
        CoroutineProxy.Start(popUp.Hide());

        //退出多余的界面
        BackInfo info = new BackInfo(name);
        EventCenter.Invoke("CloseWindow", info);
    }

    private void ShowPanel(ShopListItem item)
    {
        this.item = item;
        //把显示逻辑放进来
        num = item.buyNum;
        // Cost of one portion, parsed from the item's price string.
        diamond = System.Convert.ToInt32(item.price);
        portion = 1;
        UpdateNumsAndBtnStatus();
        diamondLeft.text = Utils.FormatNum(Global.userData.diamond);

        CoroutineProxy.Start(popUp.Show());

        // Turned back on in OnDisable.
        Global.uiEffectCamera.enabled = false;
        
        
        //设置spine
        SetSpine();

        //不管是不是限购，现在都在最上方
        transform.SetAsLastSibling();

        //有的物品可以无限购买，比如金币，体力,限时条目显示成折扣所以不用显示限购
        if (item.buyType == ShopType.Package || item.buyType == ShopType.Money ||
           item.buyType == ShopType.Energy)
        {
            varActive = false;
        }
        else
        {
            varActive = true;

            BackInfo info = new BackInfo(name);
            info.close = Hide;
            EventCenter.Invoke("WindowChange", info);
        }
    }

    private void SetSpine()
    {

        string spineName = null;
        switch (item.buyType)
        {
            case ShopType.Money:
                spineName = "money";
                break;
            case ShopType.Energy:
                spineName = "tili";
                break;
            case ShopType.Package:
                Debug.LogWarning("没有礼包的动画，暂时用体力顶一下");
                spineName = "tili";
                break;
            case ShopType.Wanted:
                spineName = "tongjiling";
                break;
            case ShopType.Prop:
                switch (item.subItem)
                {
                    case "petFeedTili": spineName = "heart"; break;
                    // Other prop sub-items use their own name as the animation name.
                    default: spineName = item.subItem; break;
                }
                break;

            default:
                Debug.LogError("我就是想看看到底换了啥奇怪的东西，首充么？" + item.buyType.ToString());
                spineName = "tili";
                break;
        }
        spine.Play(spineName);
    }

    /// <summary>
    /// Hold state set by the pointer-down and pointer-up handlers; gap is the time left until the
    /// next repeat step.
    /// </summary>
    private bool plus = false;
    private bool minus = false;
    private float gap = 0;

    void Update()
    {
        if (!plus && !minus) return;

        gap -= Time.deltaTime;
        if (gap > 0) return;
        // Example: pressing plus steps once and sets gap to 0.5, so holding repeats after 0.5
        // seconds and then every 0.3 seconds.
        gap = 0.30f;

        if (plus && btnPlus.interactable)
        {
            OnBtnPlusClick();
        }
        else if (minus && btnMinus.interactable)
        {
            OnBtnMinusClick();
        }
    }

    public void OnPlus()
    {
        plus = true;
        gap = 0.5f;
        if (btnPlus.interactable)
        {
            OnBtnPlusClick();
        }
    }

    public void OnPlusCancel()
    {
        plus = false;
    }

    public void OnMinus()
    {
        minus = true;
        gap = 0.5f;
        if (btnMinus.interactable)
        {
            OnBtnMinusClick();
        }
    }
    public void OnMinusCancel()
    {
        minus = false;
    }

    private void OnBtnPlusClick()
    {
        ++portion;
        UpdateNumsAndBtnStatus();
    }
    private void OnBtnMinusClick()
    {
        --portion;
        UpdateNumsAndBtnStatus();
    }

    //加减按钮是否激活，怎么激活
    private void UpdateNumsAndBtnStatus()
    {
        count.text = Utils.FormatNum(num * portion);
        if (item.subItem.Equals("vip"))
        {
            count.text = string.Format(Language.GetText("UI.Shop.vipVerify"), count.text);
        }
        btnCount.text = Utils.FormatNum(diamond * portion);
        // Plus is allowed only if one more portion is affordable: at 30 diamonds each with 3
        // portions and 100 owned, 120 exceeds 100 and plus is disabled.
        btnPlus.interactable = diamond * (portion + 1) <= Global.userData.diamond;
        // At least one portion is always bought.
        btnMinus.interactable = portion > 1;
    }

    //购买按钮
    public void OnBtnBuyClick()
	{
		TradeController.VerifyTradeGoods(item.pid, portion);
    }

    void OnDisable()
    {
        Global.uiEffectCamera.enabled = true;
    }

    void OnDestroy()
    {
        request.Unload();
    }
}
