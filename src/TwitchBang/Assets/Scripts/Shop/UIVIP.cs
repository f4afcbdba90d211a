/*
 * Show loads the prefab once, and Awake stores the new instance. Global.locked stays set during
 * the load, and Show then waits out whatever part of the delay the load did not use before
 * starting ShowPanel. ShowPanel opens the popup, registers it for back handling and waits for
 * payment data before picking the VIP item that the buy button trades. HidePanel calls the stored
 * close callback at most once per Show.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using UnityEngine.Events;

// VIP界面：显示VIP剩余天数和商店里的VIP道具（item 列表中 subItem 为 vip），用钻石购买
public class UIVIP : MonoBehaviour
{
    private static GameAssetRequest request;
    private static UIVIP vip;
    private static UnityAction _onClose;
    [SerializeField]
    private Popup popUp;
    [SerializeField]
    private Text timeLeft;
    [SerializeField]
    private Text price;
    [SerializeField]
    private GameObject loading;

    private ShopListItem item;

    void Awake()
    {
        vip = this;
    }

    public static IEnumerator Show(UnityAction onClose = null, float delay = 0)
    {
        float time = Time.time;
        if (vip == null)
        {
            Global.locked = true;
            request = GameAssets.LoadAsync<GameObject>("VIP/UI_VIP");
            yield return request;
            Instantiate<GameObject>(request.asset as GameObject);
            Global.locked = false;
        }
        // Replaces any earlier callback without calling it.
        _onClose = onClose;
        // The delay counts from the call: a delay of 2 with a 0.5 s load waits 1.5 s, and a 3 s
        // load waits 0.
        yield return new WaitForSeconds(Mathf.Max(delay - (Time.time - time), 0));
        CoroutineProxy.Start(vip.ShowPanel());
    }

    IEnumerator ShowPanel()
    {
        transform.SetAsLastSibling();
        CoroutineProxy.Start(popUp.Show(false));
        BackInfo back = new BackInfo(name);
        back.close = HidePanel;
        EventCenter.Invoke("WindowChange", back);

        timeLeft.gameObject.SetActive(Global.userData.vip > 0);
        timeLeft.text = string.Format(PropertyUtils.GetDescribe4Pay("vip"), Global.userData.vip);

        // Null until the data arrives, so the buy button does nothing in the meantime.
        item = null;
        loading.SetActive(true);
        while (!PaymentData.IsDataBack())
            yield return 0;
        loading.SetActive(false);

        item = PaymentData.GetVIP();
        price.text = item == null ? string.Empty : item.price;
    }

    public static void Hide()
    {
        if (vip == null)
            return;
        vip.HidePanel();
    }

    public void HidePanel()
    {
        // Hiding a panel that is already hidden neither closes the window again nor calls the
        // callback.
        if (!popUp.gameObject.activeInHierarchy)
            return;
        StartCoroutine(popUp.Hide(false));
        BackInfo back = new BackInfo(name);
        EventCenter.Invoke("CloseWindow", back);

        UnityAction onClose = _onClose;
        _onClose = null;
        if (onClose != null)
            onClose();
    }

    public void OnBtnBuyClick()
    {
        if (item == null)
            return;
        TradeController.TradeGoods(item, HidePanel, ReportType.VIP, item.buyType);
    }

    void OnDestroy()
    {
        vip = null;
        request.Unload();
    }
}
