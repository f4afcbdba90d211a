/*
 * Shows the player's counters in the shop's top-left corner. Awake caches each group's Text and
 * subscribes to "MoneyChanged" and "DiamondChanged"; OnDestroy removes both listeners. UIShop
 * calls ChangeTab to choose which groups are visible.
 */
using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// 摊位按钮的左上角的进度显示
/// </summary>
public class UIShopTitles : MonoBehaviour
{
    //不同页面下使用的GO和对应的Text
    public GameObject money;
    private Text txtMoney;

    public GameObject spin;
    private Text txtSpin;

    public GameObject food;
    private Text txtFood;

    public GameObject wanted;
    private Text txtWanted;

    public GameObject diamond;
    private Text txtDiamond;

    public GameObject fish;
    private Text txtFish;

    void Awake()
    {
        txtMoney = money.GetComponentInChildren<Text>();
        txtSpin = spin.GetComponentInChildren<Text>();
        txtFood = food.GetComponentInChildren<Text>();
        txtWanted = wanted.GetComponentInChildren<Text>();
        txtDiamond = diamond.GetComponentInChildren<Text>();
        txtFish = fish.GetComponentInChildren<Text>();

        EventCenter.AddListener("MoneyChanged", OnMoneyChanged);
        EventCenter.AddListener("DiamondChanged", OnDiamondChanged);
    }
    void OnDestroy()
    {
        EventCenter.RemoveListener("MoneyChanged", OnMoneyChanged);
        EventCenter.RemoveListener("DiamondChanged", OnDiamondChanged);
    }

    void OnMoneyChanged(object obj)
    {
        // Updates only the text, so a hidden money group stays hidden but shows the right value
        // once shown.
        txtMoney.text = Utils.FormatNum(Global.userData.money);
    }
    void OnDiamondChanged(object obj)
    {
        txtDiamond.text = Utils.FormatNum(Global.userData.diamond);
    }

    //切换tab的时候由UIShop调用，更换上方的显示
    public void ChangeTab(int index)
    {
        // Tabs 0 and 1 show energy, money and diamonds; tab 2 shows heart, wanted and fish counts;
        // tab 3 hides every group, diamonds included.
        switch (index)
        {
            case 0: ShowDefault(); break;
            case 1: ShowDefault(); break;
            case 2: ShowResources(); break;
            case 3: HideAllAndAotuShowDiamond(); break;
            default: break;
        }
    }
    private void ShowSpin()
    {
        HideAllAndAotuShowDiamond();
        spin.SetActive(true);
        // Spin shows the wheel's energy, not a field of userData.
        txtSpin.text = Global.wheelData.energy.ToString();
    }
    private void ShowMoney()
    {
        HideAllAndAotuShowDiamond();
        money.SetActive(true);
        txtMoney.text = Utils.FormatNum(Global.userData.money);
    }
    private void ShowDefault()
    {
        HideAllAndAotuShowDiamond();
        spin.SetActive(true);
        txtSpin.text = Global.wheelData.energy.ToString();
        money.SetActive(true);
        txtMoney.text = Utils.FormatNum(Global.userData.money);
        diamond.SetActive(true);
        txtDiamond.text = Utils.FormatNum(Global.userData.diamond);
    }
    private void ShowResources()
    {
        HideAllAndAotuShowDiamond();
        food.SetActive(true);
        wanted.SetActive(true);
        fish.SetActive(true);
        txtFood.text = Global.userData.heart.ToString();
        txtWanted.text = Global.userData.wantedCount.ToString();
        txtFish.text = Global.userData.fishCount.ToString();
    }

    //隐藏，由内部调用
    private void HideAllAndAotuShowDiamond()
    {
        spin.SetActive(false);
        money.SetActive(false);
        food.SetActive(false);
        wanted.SetActive(false);
        fish.SetActive(false);
        diamond.SetActive(false);
    }
}
