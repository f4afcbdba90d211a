/*
 * Shows a top-up prompt when a shop item costs more diamonds than the player holds. The panel is a
 * singleton loaded on first use: Show loads the prefab once, picks the diamond pack that covers
 * the shortfall and fills in the labels. The buy button passes that pack and the original item id
 * to PayController.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using UnityEngine.Events;

public class UIPayVerify : MonoBehaviour 
{
    private static GameAssetRequest request;
    private static UIPayVerify verify;
    [SerializeField]
    private Popup popUp;
    [SerializeField]
    private Text count;
    [SerializeField]
    private Text price;

    private ShopListItem diamond;
    private string reportType;
    private string itemPID;

    void Awake()
    {
        // Instantiate runs Awake immediately, so verify is already set when LoadAndShow continues.
        verify = this;
    }

    public static void Show(ShopListItem item, string reportType = "store")
    {
        CoroutineProxy.Start(LoadAndShow(item, reportType));
    }

    private static IEnumerator LoadAndShow(ShopListItem item, string reportType)
    {
        if (verify == null)
        {
            request = GameAssets.LoadAsync<GameObject>("Shop/UIPayVerify");
            yield return request;
            Instantiate<GameObject>(request.asset as GameObject);
        }
        // Shortfall example: a price of 120 with 50 diamonds asks for a pack covering 70.
        verify.diamond = PaymentData.GetItemByDiamond4Quick(System.Convert.ToInt32(item.price) - Global.userData.diamond);
        verify.itemPID = item.pid;
        verify.reportType = reportType;
        verify.ShowPanel();
    }

    void ShowPanel()
    {
        CoroutineProxy.Start(popUp.Show(false));
        count.text = Utils.FormatNum(diamond.buyNum);
        price.text = diamond.price;
        // Registering through WindowChange lets back handling close this panel via HidePanel.
        BackInfo back = new BackInfo(name);
        back.close = HidePanel;
        EventCenter.Invoke("WindowChange", back);
    }

    public static void Hide()
    {
        if (verify == null)
            return;
        verify.HidePanel();
    }

    public void HidePanel()
    {
        // Does nothing when the popup is already hidden.
        if (!popUp.gameObject.activeInHierarchy)
            return;
        StartCoroutine(popUp.Hide(false));
        BackInfo back = new BackInfo(name);
        EventCenter.Invoke("CloseWindow", back);
    }

    public void OnBtnBuyCLick()
    {
        // Pays for the top-up pack; itemPID and reportType carry the original item and the report
        // source.
        PayController.Pay(diamond, reportType, itemPID);
    }
}
