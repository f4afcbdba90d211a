/*
 * Daily login bonus popup. A static entry point loads the prefab once, keeps the instance and a
 * shared DailyBonusModel, and opens the panel either on demand or automatically once data is ready
 * and the game is idle. Opening fetches bonus data if it is missing, adds one pooled day item per
 * entry with short delays, and plays a spine animation. Each day's claimed or claimable state
 * comes from the model's reward count and rewarded flag. A NewDays event refetches the data, and a
 * tooltip shows a reward description until the next mouse press.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Spine;

public class UIDailyBonus : MonoBehaviour
{
    static GameAssetRequest request;
    private static UIDailyBonus mInstance = null;
    public GameObject itemPrefab;
    public GameObject _connectFB;
    public GameObject _doubleTips;
    public GameObject effect;
    public GameObject loading;
    public Transform list;
    public Popup popup;
    public Button fbButton;
    public Button weixinButton;
    public Button qqButton;
    public Spine.Unity.SkeletonGraphic spine;
    public GameObject desc;
    public Sprite tilipingIcon;

    private ObjectPool itemPool;
    private List<UIDailyBonusItem> items = new List<UIDailyBonusItem>();
    /// <summary>
    /// Returned by the model getter; Awake assigns a new model, replacing any created earlier
    /// through the getter.
    /// </summary>
    private static DailyBonusModel mModel;

    /// <summary>
    /// Loads and instantiates the prefab only while no instance exists; later calls finish without
    /// waiting. Instantiating runs Awake.
    /// </summary>
    public static IEnumerator Initialize()
    {
        if (mInstance == null)
        {
            request = GameAssets.LoadAsync<GameObject>("DailyBonus/UI_DailyBonus");
            yield return request;

            mInstance = GameObject.Instantiate(request.asset as GameObject).GetComponent<UIDailyBonus>();
            mInstance.name = "UI_DailyBonus";
        }
    }

    public static DailyBonusModel model
    {
        get
        {
            if (mModel == null)
                mModel = new DailyBonusModel();

            return mModel;
        }
    }

    void Awake()
    {
        fbButton.gameObject.SetActive(true);
        weixinButton.gameObject.SetActive(false);
        qqButton.gameObject.SetActive(false);
        loading.SetActive(false);

        spine.enabled = false;
        mModel = new DailyBonusModel();
        itemPool = new ObjectPool(itemPrefab, 10, true);
        EventCenter.AddListener(EventType.NewDays, OnNewDay);
    }

    void OnDestroy()
    {
        request.Unload();
        itemPool.Destroy();
        EventCenter.RemoveListener(EventType.NewDays, OnNewDay);
    }

    void Start()
    {
        _connectFB.SetActive(Global.isGuest);
        _doubleTips.SetActive(!Global.isGuest && Global.platform != Platform.Tencent);
        GameObject.Instantiate(Global.assets.loadingPrefab).transform.SetParent(loading.transform, false);
    }

    void Update()
    {
        // Any mouse press while the description tooltip is shown hides it.
        if (desc.activeSelf)
        {
            if (Input.GetMouseButtonDown(0))
            {
                desc.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Moves the camera to Play first, then spawns the effect and destroys it after 3 seconds.
    /// </summary>
    public IEnumerator PlayEffect()
    {
        yield return Global.camera.Play(CameraStatus.Play);

        UnityEngine.Object.Destroy(UnityEngine.Object.Instantiate(effect), 3);
    }

    private UIDailyBonusItem RequestItem(int index)
    {
        var go = itemPool.Retrive();
        var item = go.GetComponent<UIDailyBonusItem>();
        // A day is hooked if it comes before rewardCount, or equals it once today's reward is
        // taken. It shows the claim button only when it equals rewardCount and today's reward is
        // untaken. For example, with rewardCount 2 and rewarded false, days 0–1 are hooked, day 2
        // is claimable and the rest are plain.
        item.Parse(model.datas[index], index, model.rewardCount > index || (model.rewardCount == index && model.rewarded),
                   (model.rewarded == false && model.rewardCount == index));

        return item;
    }

    private void ReleaseItem(GameObject go)
    {
        if (go != null)
        {
            itemPool.Recycle(go);
        }
    }

    private void OnNewDay(object args)
    {
        CoroutineProxy.Start(model.ReqeustData());
    }

    public static IEnumerator Show(bool auto = false)
    {
        // The auto path waits for data and returns silently if none could be fetched. It then
        // waits until Global.busy clears and the camera is in play or island. The manual path
        // holds Global.locked only while the prefab loads.
        if (auto)
        {
            yield return Initialize();

            if (model.datas == null)
            {
                if (model.requesting == false)
                    CoroutineProxy.Start(model.ReqeustData());

                // do-while yields at least one frame before polling, so a request started just
                // above is seen as running.
                do
                    yield return 0;
                while (model.requesting);
            }

            if (model.datas == null)
                yield break;

            while (Global.busy || !Global.camera.isPlayOrIsland)
                yield return 0;
        }
        else
        {
            Global.locked = true;
            yield return Initialize();
            Global.locked = false;
        }

        CoroutineProxy.Start(mInstance._Show());
    }

    private IEnumerator _Show()
    {
        // Does nothing if the popup is already visible, so repeated calls do not rebuild the list.
        if (popup.visible)
            yield break;

        // Returns every pooled item and forgets the old item list before rebuilding.
        itemPool.Recycle();
        items.Clear();
        spine.enabled = false;

        CoroutineProxy.Start(popup.Show(false));

        var info = new BackInfo(base.name);
        info.close = Hide;

        EventCenter.Invoke(EventType.WindowChange, info);

        if (model.datas == null)
        {
            loading.SetActive(true);

            if (model.requesting == false)
                CoroutineProxy.Start(model.ReqeustData());

            do
                yield return 0;
            while (model.requesting);

            loading.SetActive(false);
        }

        if (model.datas != null)
        {
            // Items are added on their own coroutine while this one waits and then plays the spine
            // "out" animation followed by "loop".
            CoroutineProxy.Start(SetItemDelay());
            yield return new WaitForSeconds(0.5f);
            yield return new WaitForEndOfFrame();
            spine.enabled = true;
            spine.ChangeAnimation("out", false);
            yield return spine.WaitForCompletion();
            spine.ChangeAnimation("loop", true);
        }
        else
        {
            NetUtils.BadNetwork();
        }
    }

    private IEnumerator SetItemDelay(float time = 0.3f)
    {
        yield return new WaitForSeconds(time);

        for (int i = 0; i < model.datas.Length; i++)
        {
            var item = RequestItem(i);
            item.transform.SetParent(list, false);
            items.Add(item);

            yield return new WaitForSeconds(0.1f);
        }
    }

    public void Hide()
    {
        StartCoroutine(popup.Hide());

        BackInfo info = new BackInfo(base.name);
        EventCenter.Invoke(EventType.CloseWindow, info);
    }

    public void ConnectFB()
    {
        EventCenter.Invoke(EventType.BindAccount, 1);
    }

    public void InviteTencent()
    {
        FriendsController.GetInstance().TencentFriend.InviteFriend();
    }

    public static Sprite Tiliping()
    {
        return mInstance.tilipingIcon;
    }

    public void ShowDesc(Hashtable hash, Transform trans)
    {
        RectTransform rect = desc.GetComponent<RectTransform>();
        desc.transform.position = trans.position;
        // The first placement only tests which side the target is on. Targets past a quarter of
        // the panel width get a 135-wide tooltip; the others get a 260-wide one, each with its own
        // pivot. The tooltip is then re-placed on the target and lifted 60 units.
        if (rect.anchoredPosition.x > (transform as RectTransform).rect.width / 4)
        {
            rect.sizeDelta = new Vector2(135, rect.sizeDelta.y);
            rect.pivot = new Vector2(0.347752690f, 0f);
        }
        else
        {
            rect.sizeDelta = new Vector2(260, rect.sizeDelta.y);
            rect.pivot = new Vector2(0.181183815f, 0f);
        }
        desc.transform.position = trans.position;
        rect.anchoredPosition += Vector2.up * 60;
        desc.SetActive(true);
        desc.GetComponentInChildren<Text>().text = (string)hash["desc"];
    }
}
