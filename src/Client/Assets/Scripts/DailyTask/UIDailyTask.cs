/*
 * Daily task popup. Show starts the task fetch and the prefab load together, pads the wait up to
 * the requested delay, and then runs ShowPanel on the instance that registered itself in Awake.
 * ShowPanel opens the popup, waits while the module is loading, sorts the tasks and rebuilds a
 * virtual list. That list asks for rows by index, and the rows come from an object pool. Closing
 * the panel tells the activity entry whether any task can still be claimed.
 */
using System.Collections;
using LitJson;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UIDailyTask : MonoBehaviour
{
    [SerializeField]
    private Popup popup;
    [SerializeField]
    private GameObject loading;
    [SerializeField]
    private GameObject itemPrefab;
    [SerializeField]
    private VirtualList list;
    private ObjectPool itemPool;

    [SerializeField]
    private Sprite[] itemSprites;

    static UIDailyTask task;
    static GameAssetRequest request;

    public static IEnumerator Show(float delay = 0)
    {
        var time = Time.time;
        yield return Initialize();
        // Subtracts the time spent initializing, so the panel appears about delay seconds after
        // the call; for example, delay 1 with 0.4 s of loading waits 0.6 s more.
        yield return new WaitForSeconds(delay - (Time.time - time));
        // task is set by Awake of the prefab instance that Initialize created.
        CoroutineProxy.Start(task.ShowPanel());
    }

    static IEnumerator Initialize()
    {
        DailyTaskModule.LoadDatas();
        request = GameAssets.LoadAsync<GameObject>("DailyTask/UI_DailyTask");
        yield return request;

        Instantiate(request.asset as GameObject);
    }

    /// <summary>
    /// Index is chosen by UIDailyTaskItem; returns null while no panel instance exists.
    /// </summary>
    public static Sprite GetItemSprite(int index)
    {
        if (task != null)
        {
            return task.itemSprites[index];
        }
        return null;
    }

    void Awake()
    {
        task = this;
        list.requestItem = RequestItem;
        list.releaseItem = ReleaseItem;
        itemPool = new ObjectPool(itemPrefab, 5);
    }

    void Start()
    {
        Instantiate(Global.assets.loadingPrefab).transform.SetParent(loading.transform, false);
    }

    IEnumerator ShowPanel()
    {
        var info = new BackInfo(base.name);
        info.close = OnBtnCloseClick;
        EventCenter.Invoke(EventType.WindowChange, info);
        list.GetComponent<ScrollRect>().verticalNormalizedPosition = 1;
        list.ClearList();
        CoroutineProxy.Start(popup.Show(false));
        loading.SetActive(true);
        // Fetches only if no request is running and nothing is cached; otherwise the cached list
        // is shown.
        if (!DailyTaskModule.isLoading && DailyTaskModule.datas.Count <= 0)
        {
            DailyTaskModule.LoadDatas();
        }
        while (DailyTaskModule.isLoading)
        {
            yield return null;
        }
        loading.SetActive(false);
        // An empty list after loading counts as a network failure, but only while the popup is
        // still shown.
        if (DailyTaskModule.datas.Count <= 0 && popup.gameObject.activeInHierarchy)
        {
            NetUtils.BadNetwork();
        }
        DailyTaskModule.Sort();
        list.Rebuild(DailyTaskModule.datas.Count);
    }

    private Transform RequestItem(int index)
    {
        Transform item = itemPool.Retrive().transform;
        item.GetComponent<UIDailyTaskItem>().Init(DailyTaskModule.datas[index]);
        return item;
    }

    private void ReleaseItem(Transform item, int index)
    {
        itemPool.Recycle(item.gameObject);
    }

    public void OnBtnCloseClick()
    {
        var info = new BackInfo(base.name);
        info.isCleanList = true;

        EventCenter.Invoke(EventType.CloseWindow, info);
        StartCoroutine(popup.Hide(false));
        // The notice flag is true as soon as one claimable task is found, and false if none is.
        foreach (var data in DailyTaskModule.datas)
        {
            if (data.canClaim)
            {
                EventCenter.Invoke(EventType.ActivitiesUpdate, Utils.Hash("id", "dailyTask", "notice", true));
                return;
            }
        }

        EventCenter.Invoke(EventType.ActivitiesUpdate, Utils.Hash("id", "dailyTask", "notice", false));
    }

    void OnDestroy()
    {
        itemPool.Destroy();
        request.Unload();
    }
}
