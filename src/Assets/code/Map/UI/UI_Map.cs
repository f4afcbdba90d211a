/*
 * Runs the map screen overlay. The static Initialize loads the prefab once, registers the instance
 * with MapManager, parks the side panels off-screen and loads the friend panel. Every frame,
 * Update slides the panels in or out from global popup, island-search and camera state. For fish
 * collection, CollectFish starts a looping fill bar and posts the count. StopFishLoadingAniamtion
 * lets the bar finish its last pass. FishCollectClickAnimation counts the number down while flying
 * fish icons to the counter. ToMap and ToMain register and close the window through EventCenter
 * events. The static request array is filled by the load coroutines and unloaded in OnDestroy.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using Holoville.HOTween;
using Holoville.HOTween.Core;

/// <summary>
/// Map界面
/// </summary>
public class UI_Map : MonoBehaviour
{

    // 好友用来做邀请函的资源
    static GameAssetRequest[] request;

    FriendForMap mFriendForMap;

    [SerializeField]
    private MapFishCount mMapFishCount;


    Map mMap;
    [SerializeField]
    private GameObject Back_FromMapToIsland;
    private GameObject mapPrefab;
    private GameObject mapSkyPrefab;
    private GameObject map;
    private GameObject mapSky;

    [SerializeField]
    private UIShaker fishUIshaker;

    public GameObject Cloud { get { return mCloud; } }

    public GameObject FishCollect;

    [SerializeField]
    private GameObject FishCollectClickEffect;
    [SerializeField]
    private GameObject FishIncreaseEffect;
    [SerializeField]
    private GameObject FishPrototype;
    [SerializeField]
    private GameObject FishEndPositin;
    [SerializeField]
    private Image FishLoading;
    /// <summary>
    /// true means idle. UIAnimation reports the inverse, so it is true while the fill bar is
    /// running.
    /// </summary>
    private bool stopFishLoading = true;
    public bool StopFishLoading { get { return stopFishLoading; } }

    [SerializeField]
    private GameObject mCloud;

    private static GameObject uiMapPrefab;
    private static GameObject uiMap;

    [SerializeField]
    private FindNewIslandSharkUI sharkUI;
    public FindNewIslandSharkUI SharkUI
    {
        get
        {
            return this.sharkUI;
        }
    }

    bool mInteractable = true;

    /// <summary>
    /// The last state UIMapToggle applied. It starts false, so the first visible frame slides the
    /// panels in.
    /// </summary>
    bool uiVisible;
    RectTransform _right;
    RectTransform _left;
    RectTransform _back_FromMapToIsland;
    RectTransform _totalFishUI;
    /// <summary>
    /// Found once through the "UI/Right" path and cached. The path is searched again if the cached
    /// object reads as null.
    /// </summary>
    RectTransform right
    {
        get
        {
            if (_right == null)
            {
                _right = this.transform.FindChild("UI").FindChild("Right").GetComponent<RectTransform>();
            }
            return _right;
        }
    }
    RectTransform left
    {
        get
        {
            if (_left == null)
            {
                _left = this.transform.FindChild("UI").FindChild("Left").GetComponent<RectTransform>();
            }
            return _left;
        }
    }

    RectTransform back_FromMapToIsland
    {
        get
        {
            if (_back_FromMapToIsland == null)
            {
                _back_FromMapToIsland = this.transform.FindChild("UI").FindChild("Back_FromMapToIsland").GetComponent<RectTransform>();
            }
            return _back_FromMapToIsland;
        }
    }

    RectTransform totalFishUI
    {
        get
        {
            if (_totalFishUI == null)
            {
                _totalFishUI = this.transform.FindChild("UI").FindChild("TotalFishUI").GetComponent<RectTransform>();
            }
            return _totalFishUI;
        }
    }

    /// <summary>
    /// Gives the ship guide the RectTransform of FishPrototype.
    /// </summary>
    public RectTransform MapShipGuide_FishCollect
    {
        get
        {
            return FishPrototype.GetComponent<RectTransform>();
        }
    }

    /// <summary>
    /// The back button stays hidden until ToMap shows it.
    /// </summary>
    private void Awake()
    {
        Back_FromMapToIsland.SetActive(false);
        StartCoroutine(initCollectFishStatus());
    }

    /// <summary>
    /// Same slash cut as the ship elements, written into the Text found along child indices 0/1/2
    /// of the total fish panel.
    /// </summary>
    private void Start(){
        string str = Language.GetText("Map.DailyMoneyForm");
        string str1 = str.Substring(str.IndexOf('/'));
        totalFishUI.transform.GetChild(0).GetChild(1).GetChild(2).GetComponent<Text>().text = str1;
    }


    /// <summary>
    /// The panels show only when no popup is open, no new island is being searched and the camera
    /// is in Map state. UIMapToggle returns early on no change, so tweens start only on
    /// transitions.
    /// </summary>
    private void Update()
    {
        UIMapToggle(!Global.isPopup && !Global.isFindingNewIsland && Global.camera.status == CameraStatus.Map);
    }

    /// <summary>
    /// Unloads both asset loads, removes the WindowChange listener and clears the static prefab and
    /// instance references. Restoring interactable to true reaches Global.interactable only if it
    /// was false.
    /// </summary>
    void OnDestroy()
    {
        for (int i = 0; i < request.Length; i++)
        {
            request[i].Unload();
        }
        if (mFriendForMap != null) Destroy(mFriendForMap.gameObject);

        Destroy(map);
        Destroy(mapSky);
        EventCenter.RemoveListener("WindowChange", BtnBackToIsland);

        uiMapPrefab = null;
        Destroy(uiMap);
        uiMap = null;

        Destroy(this.Back_FromMapToIsland);
        Destroy(this.FishCollect);
        Destroy(this.FishCollectClickEffect);
        Destroy(this.FishIncreaseEffect);
        Destroy(this.FishPrototype);
        Destroy(this.FishEndPositin);
        Destroy(this.sharkUI);
        interactable = true;

    }

    public void SetMap(Map tMap)
    {
        mMap = tMap;
    }

    /// <summary>
    /// Runs only while MapManager has no uiMap. The prefab is instantiated and registered before
    /// initUI places the panels. The coroutine ends only after the friend panel has loaded too.
    /// </summary>
    public static IEnumerator Initialize()
    {
        if (MapManager.Instance.uiMap == null)
        {
            request = new GameAssetRequest[2];
            request[0] = GameAssets.LoadAsync<GameObject>("Map/UI_Map");

            yield return request[0];

            uiMapPrefab = request[0].asset as GameObject;
            uiMap = Instantiate(uiMapPrefab);
            MapManager.Instance.uiMap = uiMap.GetComponent<UI_Map>();
            MapManager.Instance.uiMap.initUI();
            yield return MapManager.Instance.uiMap.InitFriendsUI();
        }
    }

    /// <summary>
    /// Closes the window through ToMain, then destroys this object one second later.
    /// </summary>
    public void Release()
    {
        ToMain();
        Destroy(this.gameObject, 1f);
    }

    /// <summary>
    /// The x values match UIMapToggle's hidden targets (300, -350, -55, 350), so the first show
    /// slides every panel in from off-screen.
    /// </summary>
    private void initUI()
    {
        Vector2 vector2 = right.anchoredPosition;
        vector2.x = 300f;
        right.anchoredPosition = vector2;

        // vector2 still holds right's y, so left takes that y together with x -350.
        vector2.x = -350f;
        left.anchoredPosition = vector2;

        vector2 = back_FromMapToIsland.anchoredPosition;
        vector2.x = -55f;
        back_FromMapToIsland.anchoredPosition = vector2;

        vector2 = totalFishUI.anchoredPosition;
        vector2.x = 350f;
        totalFishUI.anchoredPosition = vector2;
    }

    public void BackToIsland()
    {
        CoroutineProxy.Start(mMap.ToMain());
    }

    /// <summary>
    /// Takes an object argument so it fits the WindowChange listener that OnDestroy removes.
    /// </summary>
    public void BtnBackToIsland(object o = null)
    {
        CoroutineProxy.Start(mMap.ToMain());
    }

    /// <summary>
    /// Only "mainUIEvt" clicks with a targetName are handled. An empty param falls back to
    /// targetName. BuyMoney opens the shop's spin tab, and BuyFish does nothing.
    /// </summary>
    public void clickDelegate(Hashtable ht)
    {
        if (ht.ContainsKey("type") && ht.ContainsKey("targetName") && (string)ht["type"] == "mainUIEvt")
        {
            string str = (string)ht["param"];

            if (str.Length == 0)
            {
                str = (string)ht["targetName"];
            }

            switch (str)
            {
                case "BuyMoney":
                    UIShop.ShowSpinTab();
                    break;
                case "BuyFish":

                    break;
            }
        }
    }

    /// <summary>
    /// 显示／隐藏UI
    /// </summary>
    /// <param name="visible"></param>
    void UIMapToggle(bool visible)
    {
        if (visible == uiVisible) return;
        uiVisible = visible;

        // pos starts from right's position, and left reuses it, so left keeps right's y.
        Vector2 pos = right.anchoredPosition;
        if (visible)
        {
            // Turning each panel off and on again re-runs its enable callbacks each time the
            // overlay shows.
            right.gameObject.SetActive(false);
            right.gameObject.SetActive(true);
            // Left, total fish and the back button show only when the island id is above 1.
            // Otherwise left and total are hidden and the back button is left as it was.
            if (MapManager.Instance.mapModel.IslandId > 1)
            {
                left.gameObject.SetActive(false);
                left.gameObject.SetActive(true);
                totalFishUI.gameObject.SetActive(false);
                totalFishUI.gameObject.SetActive(true);

                back_FromMapToIsland.gameObject.SetActive(false);
                back_FromMapToIsland.gameObject.SetActive(true);
            }
            else
            {
                totalFishUI.gameObject.SetActive(false);
                left.gameObject.SetActive(false);
            }
        }

        // Visible targets are right -40, left 135, total 0 and back 56. Each old tween is killed
        // first, so a toggle during a slide never leaves two tweens driving the same panel.
        pos.x = visible ? -40f : 300f;
        HOTween.Kill(right);
        HOTween.To(right, Config.MainUITweenDuration, new TweenParms().Prop("anchoredPosition", pos));

        pos.x = visible ? 135f : -350f;
        HOTween.Kill(left);
        HOTween.To(left, Config.MainUITweenDuration, new TweenParms().Prop("anchoredPosition", pos));

        pos = totalFishUI.anchoredPosition;
        pos.x = visible ? 0f : 350f;
        HOTween.Kill(totalFishUI);
        HOTween.To(totalFishUI, Config.MainUITweenDuration, new TweenParms().Prop("anchoredPosition", pos));

        pos = back_FromMapToIsland.anchoredPosition;
        pos.x = visible ? 56f : -55f;
        HOTween.Kill(back_FromMapToIsland);
        HOTween.To(back_FromMapToIsland, Config.MainUITweenDuration, new TweenParms().Prop("anchoredPosition", pos));
    }

    /// <summary>
    /// 领取鱼的动画
    /// </summary>
    public void CollectFish()
    {
        // Nothing happens without a controller or below MinCollectCount. The post is sent unless
        // both Collecting and Working are true. An active ship guide is hidden, then destroyed,
        // and map movement is unlocked again.
        if (MapManager.Instance.collectFishController == null)
        {
            return;
        }
        if (MapManager.Instance.collectFishController.fishCollect < MapManager.Instance.collectFishController.MinCollectCount)
            return;
        if (!MapManager.Instance.collectFishController.Collecting || !MapManager.Instance.collectFishController.Working)
        {
            CoroutineProxy.Start(StartFishLoadingAniamtion());
            if (MapShipGuide.isGuiding)
            {
                MapManager.Instance.mapshipguide.CurrentMapShipGuideStatus = MapShipGuideStatus.Hide;
                MapManager.Instance.mapshipguide.CurrentMapShipGuideStatus = MapShipGuideStatus.Destroy;
                MapManager.Instance.mapModel.canMove = true;
            }
            CoroutineProxy.Start(MapManager.Instance.mapModel.PostFishCollect(MapManager.Instance.collectFishController.fishCollect));
        }
    }

    /// <summary>
    /// The fill grows 0.01 per frame, about 100 frames per pass. While running, it wraps back to 0
    /// at full. After a stop request it keeps filling until full, then leaves the loop.
    /// </summary>
    private IEnumerator StartFishLoadingAniamtion()
    {
        stopFishLoading = false;
        // The shaker stays off until FishCollectClickAnimation turns it back on at its end.
        fishUIshaker.enabled = false;
        while (true)
        {
            FishLoading.fillAmount += 0.01f;
            if (stopFishLoading)
            {
                if (FishLoading.fillAmount >= 1.0f)
                {
                    FishLoading.fillAmount = 360.0f;
                    break;
                }
            }
            else
            {
                if (FishLoading.fillAmount >= 1.0f)
                {
                    FishLoading.fillAmount = 0.0f;
                }
            }
            yield return 0;
        }
    }

    public void StopFishLoadingAniamtion()
    {
        stopFishLoading = true;
    }

    public IEnumerator FishCollectClickAnimation()
    {
        RectTransform rectEndPosition = FishEndPositin.GetComponent<RectTransform>();
        CoroutineProxy.Start(FishClickAnimation());

        // fishCollect counts down linearly to 0 over 0.9 s, and the counter text refreshes on
        // every tween step.
        HOTween.To(MapManager.Instance.collectFishController, 0.9f, new TweenParms().Prop("fishCollect", 0).Ease(EaseType.Linear).OnUpdate((TweenDelegate.TweenCallback)(() =>
        {
            MapManager.Instance.collectFishController.FishCountTextViewUpdate();
        }))
        );
        int times = 6;
        int numTemp = MapManager.Instance.collectFishController.fishCollect / times;
        // Six copies of the end-position object start at FishPrototype and each fly to the end
        // point in 1 s, with a sound on arrival. They are spawned 0.15 s apart (the last at 0.75
        // s) and each is destroyed 1.5 s after spawning.
        for (int i = 0; i < times; i++)
        {
            GameObject fish = GameObject.Instantiate(rectEndPosition.gameObject) as GameObject;
            fish.transform.SetParent(FishCollect.transform.parent, false);
            RectTransform rect = fish.GetComponent<RectTransform>();
            rect.position = FishPrototype.GetComponent<RectTransform>().position;
            Vector3 repP = rectEndPosition.position;
            HOTween.To(rect, 1.0f, new TweenParms().Prop("position", repP).OnComplete((TweenDelegate.TweenCallback)(() =>
            {
                AudioPlayer.Play("MapCollectFish.mp3");
            })));
            GameObject.Destroy(fish, 1.5f);
            yield return new WaitForSeconds(0.15f);
        }
        fishUIshaker.enabled = true;
        FishIncreaseAnimation();
    }

    public IEnumerator FishClickAnimation()
    {
        // Stopping first makes a repeated tap restart the burst instead of continuing the running
        // one.
        if (FishCollectClickEffect.GetComponent<ParticleSystem>().isPlaying)
        {
            FishCollectClickEffect.GetComponent<ParticleSystem>().Stop();
        }
        FishCollectClickEffect.GetComponent<ParticleSystem>().Play();
        yield return 0;
    }

    public void FishIncreaseAnimation()
    {
        FishIncreaseEffect.GetComponent<ParticleSystem>().Stop();
        FishIncreaseEffect.GetComponent<ParticleSystem>().Play();
    }

    public IEnumerator FishUICollectAnimation()
    {
        // Same 0.2 s grow-and-shrink pulse as the ship marker, applied to FishPrototype.
        HOTween.To(FishPrototype.transform, 0.2f, new TweenParms().Prop("localScale", Vector3.one * 1.2f).OnComplete((TweenDelegate.TweenCallback)(() => {})));
        yield return new WaitForSeconds(0.2f);
        HOTween.To(FishPrototype.transform, 0.2f, new TweenParms().Prop("localScale", Vector3.one).OnComplete((TweenDelegate.TweenCallback)(() => {})));
        yield return new WaitForSeconds(0.2f);
        yield return 0;
    }

    /// <summary>
    /// Mirrors its value into Global.interactable, but only when the value actually changes.
    /// </summary>
    bool interactable
    {
        get
        {
            return mInteractable;
        }
        set
        {
            if (mInteractable == value) return;
            mInteractable = value;
            Global.interactable = value;
        }
    }
    /// <summary>
    /// Checks once per frame until MapManager has a controller, then writes fishCollect back with
    /// its own value.
    /// </summary>
    private IEnumerator initCollectFishStatus()
    {
        while (MapManager.Instance.collectFishController == null)
        {
            yield return 0;
        }
        MapManager.Instance.collectFishController.fishCollect = MapManager.Instance.collectFishController.fishCollect;
    }

    /// <summary>
    /// Posts WindowChange with a close callback that returns to the island, then shows the back
    /// button. It always returns true.
    /// </summary>
    public bool ToMap()
    {

        BackInfo backinfo = new BackInfo(this.name);
        backinfo.close = MapManager.Instance.uiMap.BackToIsland;
        EventCenter.Invoke("WindowChange", backinfo);
        Back_FromMapToIsland.SetActive(true);
        return true;
    }

    /// <summary>
    /// Hides the back button and asks for the window to be closed with isCleanList set.
    /// </summary>
    public void ToMain()
    {
        Back_FromMapToIsland.SetActive(false);
        BackInfo backinfo = new BackInfo(this.name);
        backinfo.isCleanList = true;
        EventCenter.Invoke("CloseWindow", backinfo);
    }

    public bool UIAnimation()
    {
        return !stopFishLoading;
    }

    public IEnumerator UpdateFishNumPerDay()
    {
        yield return mMapFishCount.UpdateFishNumPerDay();
    }

    /// <summary>
    /// Fills request[1], which OnDestroy unloads later with the map prefab load.
    /// </summary>
    private IEnumerator InitFriendsUI()
    {
        request[1] = GameAssets.LoadAsync<GameObject>("Map/FriendForMap");
        yield return request[1];
        GameObject friendUIPrefab = request[1].asset as GameObject;
        mFriendForMap = GameObject.Instantiate<GameObject>(friendUIPrefab).GetComponent<FriendForMap>();
        yield return 0;
    }

    private IEnumerator Coroutine_ShowFriendsUI(FriendInfo[] friends, Transform target)
    {
        yield return mFriendForMap.initfriendData(friends, target);
    }
    /// <summary>
    /// 显示小岛上与用户最近交互的最多6个好友的信息.
    /// </summary>
    public void ShowFriendsUI()
    {
        if (MapManager.Instance.map.mapScene == null)
        {
            return;
        }

        Transform tIsland = mMap.IsLandRoot.transform.FindChild(MapManager.Instance.mapModel.GetCurrentIslandNumber().ToString());
        if (tIsland == null)
        {
            Debug.LogError("大地图还没有初始化完全1");
            return;
        }
        Transform tMap = tIsland.GetChild(0);
        if (tMap == null)
        {
            Debug.LogError("大地图还没有初始化完全2");
            return;
        }
        CoroutineProxy.Start(mFriendForMap.initfriendData(MapManager.Instance.mapModel.IslandInfos[MapManager.Instance.mapModel.GetCurrentIslandNumber() - 1].Friends, tMap));
    }
}
