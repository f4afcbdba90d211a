/*
 * Runs the shop window through static entry points. Initialize loads the list-row prefab and the
 * window prefab, then creates one window. Show picks a tab, opens the popup and registers the
 * window with the back stack through "WindowChange". On each tab change the virtual list is
 * cleared, the code waits until PaymentData reports "official" data, and the list is rebuilt with
 * the item count of that tab's type. The virtual list then calls OnRequestItem for rows, which
 * fills pooled rows, and OnReleaseItem, which returns them. Hide closes the popup and sends
 * "CloseWindow".
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using LitJson;

/// <summary>
/// UI摊位
/// </summary>
public class UIShop : MonoBehaviour
{
    //界面的Popup组件，用作动画
    private Popup popup;

    //静态UIShop类引用
    private static UIShop uiShop;

    //加载UIShop预设的的GameAssetRequest
    private static GameAssetRequest requestUI_Shop;

    //加载UIShopListItem预设的GameAssetRequest
    private static GameAssetRequest requestUI_ShopListItem;

    //标题组件，管理左上角的详细信息
    public UIShopTitles titles;

    //填充列表的父组件RectTransform
    public Transform listContent;

    //切换页面的TabGroup组件
    public TabGroup tabGroup;

    //加载中的动画INode
    public GameObject loading;

    //物品详情父组件
    public Transform itemDesc;

    //腾讯下使用的弹框
    [SerializeField]
    private UIShopTemporary tTemp;
    private VirtualList list;
    /// <summary>
    /// Stays -1 until SetItemCount first rebuilds the list; while it is -1, OnRequestItem returns
    /// null for every row.
    /// </summary>
    private int listViewIndex = -1;

    //UI标签选中index
    private int tabIndex;

    //列表项的对象池
    private ObjectPool listPool;

    //界面是否激活
    public static bool active
    {
        // Checks the first child rather than the root, so the window can exist in the scene yet
        // count as closed.
        get { return (uiShop != null) && uiShop.transform.GetChild(0).gameObject.activeInHierarchy; }
    }

    //界面初始化
    void Awake()
    {
        popup = GetComponent<Popup>();

        tabIndex = 0;
        list = GetComponentInChildren<VirtualList>();
        list.requestItem = OnRequestItem;
        list.releaseItem = OnReleaseItem;
        // Reads the row prefab through the static request, so Initialize has to finish loading
        // that prefab before the window is instantiated and this Awake runs.
        listPool = new ObjectPool(requestUI_ShopListItem.asset as GameObject);
        tabGroup.onChanged = OnTabChange;

        loading.SetActive(false);
    }

    //加载动画
    void Start()
    {
        GameObject l = Instantiate(Global.assets.loadingPrefab) as GameObject;
        l.transform.SetParent(loading.transform, false);
    }

    private Transform OnRequestItem(int index)
    {
        string type = null;
        // Uses the tab the list was last built for, not tabIndex, so rows match the count passed
        // to Rebuild even if the tab has changed since.
        switch (listViewIndex)
        {
            case 0: type = "money"; break;
            case 1: type = "tili"; break;
            case 2: type = "item"; break;
            case 3: type = "diamond"; break;
            default: return null;
        }
        List<ShopListItem> list = PaymentData.GetItemList(type);
        // An index past the data, for example 5 when the list holds 5 items, is logged and yields
        // no row.
        if (list.Count <= index)
        {
            Debug.LogError(string.Format("No item list. list Count: {0}    Index:{1}", list.Count, index));
            return null;
        }
        UIShopListItem slItem = listPool.Retrive().GetComponent<UIShopListItem>();
        slItem.InitData(list[index], Global.assets.shopAssets.GetSprite(list[index].image), type, index);
        return slItem.transform;
    }

    private void OnReleaseItem(Transform item, int index)
    {
        listPool.Recycle(item.gameObject);
    }

    //页面发生变化的时候做的事情
    void OnTabChange(int index)
    {
        // Negative indices are ignored, so a selection reset to -1 leaves tabIndex and the list
        // unchanged.
        if (index < 0) return;
        tabIndex = index;
        CoroutineProxy.Start(HideAndShowPande());
    }

    /// <summary>
    /// 更换导航的时候执行的协程方法
    /// </summary>
    IEnumerator HideAndShowPande()
    {
        // Empties the old rows first so a previous tab's items never show while the new data
        // loads.
        list.ClearList();
        // 腾讯版不读取服务器的购买项，直接显示一项通用项目，所以不显示加载旋转符
        if (tabGroup.selectedIndex == 3 && Global.platform == Platform.Tencent)
        {
            loading.SetActive(false);
            tTemp.Show();
            yield break;
        }
        tTemp.Hide();
        loading.SetActive(true);
        // Polls once per frame with no time limit, so the spinner stays up until the payment data
        // arrives.
        while (!PaymentData.IsDataBack("official"))
        {
            yield return 0;
        }
        loading.SetActive(false);
        SetItemCount();
    }

    //设置左边条目的数量（需要从服务器下载的信息得出）
    void SetItemCount()
    {
        string type = null;
        switch (tabIndex)
        {
            case 0: type = "money"; break;
            case 1: type = "tili"; break;
            case 2: type = "item"; break;
            case 3: type = "diamond"; break;
            default: return;
        }
        list.Rebuild(PaymentData.GetItemList(type).Count);
        listViewIndex = tabIndex;
        // A normalized vertical position of 1 scrolls the rebuilt list back to the top.
        list.GetComponent<ScrollRect>().verticalNormalizedPosition = 1;
    }

    //载入界面
    public static IEnumerator Initialize()
    {
        if (uiShop == null)
        {
            requestUI_ShopListItem = GameAssets.LoadAsync<GameObject>("Shop/UI_ShopListItem");
            yield return requestUI_ShopListItem;

            requestUI_Shop = GameAssets.LoadAsync<GameObject>("Shop/UI_Shop");
            yield return requestUI_Shop;

            GameObject go = Instantiate(requestUI_Shop.asset as GameObject) as GameObject;
            uiShop = go.GetComponent<UIShop>();
        }
    }

    //显示界面
    public static void Show(int pType = -1)// 0:money,1:tili,2:道具,3:钻石
    {
        //如果手轮正在转就不能打开
        if (Wheel.playing
            || PetGuide.isGuiding)
        {
            return;
        }

        if (pType == -1)
        {
            // Default threshold used when no payment data has arrived or the "tili" list is empty.
            int price = 120;
            if (PaymentData.IsDataBack("official"))
            {
                List<ShopListItem> l = PaymentData.GetItemList("tili");
                if (l.Count > 0) price = (l[0].buyNum);
            }

            // Example: the first "tili" item has buyNum 50 and the user holds 40 diamonds, so 40 <
            // 50 opens tab 3; with 60 diamonds it opens tab 1.
            pType = Global.userData.diamond >= price ? 1 : 3;
        }
        // Out-of-range requests are pulled into the four tabs, for example 7 becomes 3 and -2
        // becomes 0.
        pType = Mathf.Clamp(pType, 0, 3);

        CoroutineProxy.Start(ShowInternal(pType));
    }
    static IEnumerator ShowInternal(int pType)
    {
        // Global.locked stays set only while the window may still be loading, then is cleared
        // before the window is shown.
        Global.locked = true;
        if (uiShop == null)
        {
            yield return Initialize();
        }
        Global.locked = false;

        //UI加载出来后显示界面
        uiShop.tabGroup.selectedIndex = -1;
        // Assigning -1 first makes the next assignment a real change even when pType already
        // matches the current selection.
        uiShop.tabGroup.selectedIndex = pType;
        ReportOpen();
        CoroutineProxy.Start(uiShop.popup.Show());
        uiShop.OnTabChange(pType);
        // The title bar always starts on layout 0, whichever tab was opened.
        uiShop.titles.ChangeTab(0);

        //显示界面后，因为界面与相机同组，相机可以看了，所以把itemDesc放在界面下，同时调整一下UI层级，挡住可能显示的FocusPetTarget等等UI
        uiShop.itemDesc.SetParent(uiShop.transform);
        uiShop.transform.SetAsLastSibling();

        BackInfo info = new BackInfo(uiShop.name);
        info.close = Hide;
        EventCenter.Invoke("WindowChange", info);
    }

    //服务器接口，报告用户逛了一下
    static void ReportOpen()
    {
        WWWForm data = new WWWForm();
        data.AddField("type", "openPay");
        data.AddField("_Tab", uiShop.tabIndex + 1);
        // The server reply is ignored; the report is sent without waiting.
        HTTP.Submit("report/unity", data, delegate (JsonData ret) { });
    }

    public static void ShowSpinTab()
    {
        Show(-1);
    }

    //关闭
    public void OnClose()
    {
        Hide();
    }
    public static void Hide()
    {
        if (uiShop == null) { return; }
        CoroutineProxy.Start(uiShop.popup.Hide());

        //隐藏界面时，把itemDesc挪回来
        uiShop.itemDesc.SetParent(uiShop.titles.transform);

        //退出界面
        BackInfo info = new BackInfo(uiShop.name);
        EventCenter.Invoke("CloseWindow", info);
    }

    //销毁的时候释放加载的预设
    void OnDestroy()
    {
        // Releases both prefab requests that Initialize loaded.
        requestUI_Shop.Unload();
        requestUI_ShopListItem.Unload();
    }
}
