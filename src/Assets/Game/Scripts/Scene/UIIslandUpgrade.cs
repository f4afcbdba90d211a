/*
 * Runs the island build panel. A single instance, created by Initialize from a loaded prefab,
 * shows a 5x5 grid of building images and prices (five buildings, five levels each) and sends buy
 * or repair requests to the server. Static flags such as mVisible and refreshData can be set from
 * anywhere, and the instance's Update and LateUpdate turn them into the panel's show/hide
 * animation and a grid rebuild. A clicked cell's "building_level" name passes through
 * CheckUpdateItem. upgradeItem then applies the change locally, deducts the price, and undoes it
 * in the HTTP callback if the server rejects it. Once no request is pending,
 * UpdateMoneyAfterRequest copies in the newest server snapshot recorded by MarkTime, and
 * CalculateBuildNum counts affordable actions and picks the cheapest one as the guide's click
 * target.
 */
using Holoville.HOTween;
using LitJson;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UIIslandUpgrade : MonoBehaviour
{
    /// <summary>
    /// Height limit, in sprite pixels, that InitImg compares each building sprite against.
    /// </summary>
    private const int maxItemImgHeight = 105;

    /// <summary>
    /// Number of buildings whose next build or repair costs no more than current money. It starts
    /// at -1 so the first CalculateBuildNum result (never negative) always differs and fires
    /// UpdateNoticeNum.
    /// </summary>
    public static int canBuildNum = -1;
    /// <summary>
    /// Singleton set by Initialize and cleared by OnLogout; static members check it for null before
    /// touching scene objects.
    /// </summary>
    private static UIIslandUpgrade mIntance;
    private static GameAssetRequest request;
    /// <summary>
    /// Asks LateUpdate to rebuild the grid; it is consumed only while the popup object is active,
    /// so it can wait across frames.
    /// </summary>
    private static bool refreshData;
    /// <summary>
    /// mVisible is the requested visibility and currentVisible the state Update last applied; a
    /// difference between them starts DialogToggle.
    /// </summary>
    private static bool mVisible;
    private static bool currentVisible;
    private static bool headVisible;

    /// <summary>
    /// Building index (0-4) and target level of the cheapest affordable action, or -1 when none;
    /// SetClickTarget turns them into the "index+1/level" cell path.
    /// </summary>
    private static int cheapestIndex = -1;
    private static int cheapestLevel = 0;

    public Animator buildAnimator;
    public Button closeButton;

    private Popup popup;
    private RectTransform head;
    private Animator headAnimator;
    /// <summary>
    /// One flag per building, true while its buy or repair request is pending; CheckUpdateItem
    /// refuses a second request for the same building and UpdateMoneyAfterRequest waits until all
    /// are false.
    /// </summary>
    private bool[] isRequestings = new bool[5];
    /// <summary>
    /// Set true by a passing CheckUpdateItem so the hide that follows deactivates the popup at
    /// once; DialogToggle resets it after each toggle.
    /// </summary>
    private bool HidePanelImmediately;
    /// <summary>
    /// money, jsonIsland and lastTime hold the newest successful server response kept by MarkTime;
    /// lastTime 0 means nothing is stored.
    /// </summary>
    private long money;
    private JsonData jsonIsland;
    private double lastTime;
    /// <summary>
    /// Starts at -100 so the first failure already passes the 10-second gap in isShowNoInternet
    /// (Time.time + 100 &gt; 10).
    /// </summary>
    private float lastNoInternetTime = -100;

    public static bool visible { get { return mVisible; } }
    /// <summary>
    /// True while any building has a pending request; false when no panel instance exists.
    /// </summary>
    public static bool isRequesting
    {
        get
        {
            if (mIntance == null)
                return false;
            else
            {
                foreach (bool item in mIntance.isRequestings)
                {
                    if (item == true)
                        return true;
                }
                return false;
            }
        }
    }

    void Awake()
    {
        Vector2 screen = new Vector2(Screen.width, Screen.height);
        RectTransform content = transform.FindChild("Container/Content").GetComponent<RectTransform>();
        Vector2 pos = content.anchoredPosition;
        // Content is shifted down 48 units when the screen is at most 1204 pixels tall, otherwise
        // left at 0.
        if (screen.y <= 1204)
        {
            pos.y = -48;
        }
        else
        {
            pos.y = 0;
        }
        content.anchoredPosition = pos;

        // Every listener added here is removed in OnDestroy; keep the two lists paired when adding
        // events.
        EventCenter.AddListener("NewIsland", OnNewIsland);
        EventCenter.AddListener("RequestRepair", OnRequestRepair);

        EventCenter.AddListener("SelfBeAttacked", RefreshBuildData);
        EventCenter.AddListener("OnlineLoss", RefreshBuildData);
           EventCenter.AddListener("MoneyChanged", CalculateBuildNum);

        EventCenter.AddListener("BuildCloseActive", OnBuildCloseActive);

        popup = content.GetComponent<Popup>();
        // Appends OnClose to the popup's auto-hide callback so an automatic hide goes through Hide
        // and keeps mVisible in step with the popup.
        popup.autoHide = (UnityAction)Delegate.Combine(popup.autoHide, new UnityAction(OnClose));

        head = this.transform.FindChild("Container/Button") as RectTransform;
        headAnimator = head.GetComponent<Animator>();
        // The build button animates only while something is affordable; CalculateBuildNum updates
        // this later.
        buildAnimator.enabled = canBuildNum > 0;

        NewbieGuide.SetMaskTarget("BuildButton", head, Vector2.one * 1.5f);
        NewbieGuide.SetClickTarget("BuildButton", head, 1.2f, default(Vector3));

        RectTransform tankMask = content.Find("Images/3/1") as RectTransform;
        // Mask size is 1.4 times (height/width, 1) of the tank cell, e.g. a 100x50 cell gives
        // (0.7, 1.4).
        NewbieGuide.SetMaskTarget("BuyBuilding", tankMask, 1.4f * new Vector2(tankMask.sizeDelta.y / tankMask.sizeDelta.x, 1), Vector3.down * 8);

        SetClickTarget();
    }

    void OnDestroy()
    {
        EventCenter.RemoveListener("NewIsland", OnNewIsland);
        EventCenter.RemoveListener("RequestRepair", OnRequestRepair);

        EventCenter.RemoveListener("SelfBeAttacked", RefreshBuildData);
        EventCenter.RemoveListener("OnlineLoss", RefreshBuildData);
        EventCenter.RemoveListener("MoneyChanged", CalculateBuildNum);
        EventCenter.RemoveListener("BuildCloseActive", OnBuildCloseActive);
    }

    void Start()
    {
        StartCoroutine(InitImg());
    }

    void Update()
    {
        // The head button should show only when the build button is allowed, the camera is in
        // island mode and no popup is open.
        bool visible = Global.buildButtonVisible && Global.camera != null && Global.camera.status == CameraStatus.Island && !Popup.popupVisible;
        if (headVisible != visible)
        {
            // The head object is activated before either trigger so its animator can also play the
            // hide animation.
            head.gameObject.SetActive(true);
            headVisible = visible;
            headAnimator.SetTrigger(headVisible ? "show" : "hide"); 
        }
        // Show and Hide only flip mVisible; the change is applied here once per frame, so several
        // toggles within one frame start at most one DialogToggle.
        if (mVisible != currentVisible)
        {
            currentVisible = mVisible;
            if (currentVisible == true) ShowInternal();
            else HideInternal();
        }
    }

    void LateUpdate()
    {
        // While the popup is inactive the flag stays set, so the grid is rebuilt the next time the
        // popup is active.
        if (refreshData && popup.gameObject.activeSelf)
        {
            refreshData = false;
            updateIslandViewData();
        }
    }

    void RefreshBuildData(object o)
    {
        refreshData = true;
    }

   private void OnBuildCloseActive(object args)
    {
        bool close = (bool)args;
        closeButton.gameObject.SetActive(close);
    }
    
    /// <summary>
    /// args is a building index 0-4, and the target level is its current level, e.g. index 2 at
    /// level 3 gives "3_3". CheckUpdateItem accepts that only as a repair (status 1); with status 0
    /// the same-level target is rejected.
    /// </summary>
    private void OnRequestRepair(object args)
    {
        int index = (int)args;
        int targetLevel = islandData.buildings[index];
        upgradeItem((index + 1) + "_" + targetLevel, 0.1f);
    }

    /// <summary>
    /// Static, so it runs on money changes even before the panel exists; it checks all five
    /// buildings against Global.userData.money.
    /// </summary>
    public static void CalculateBuildNum(object o = null)
    {
        int localCount = 0;
        int level = 0;
        int state = 0;
        float hp = 0;
        long price = 0;

        //令最小花费为long.MaxValue，即无可升级建筑的情况
        long cheapestMoney = long.MaxValue;
        cheapestIndex = -1;
        cheapestLevel = 0;

        for (int i = 0; i < 5; i++)
        {
            level = Global.islandData.buildings[i];
            state = Global.islandData.GetBuildingStatus(i);
            hp = Global.islandData.buildingHps[i];
            // A fully built building (level 5, status 0) offers no further action.
            if (level == 5 && state == 0)
                continue;

            // Sold, unbuilt or zero-hp buildings are priced as a fresh build from level 0, so
            // price becomes prices[i, 0] and the target level 1.
            if (state == 2 || level == 0 || hp == 0)
            {
                state = 0;
                level = 0;
            }
                


            //如果是修缮状态的花钱买下一级的单价，如果是建造或新建，花钱买当级的单价
            price = state == 0 ? Global.islandData.prices[i, level] : Mathf.CeilToInt((float)(Global.islandData.prices[i, level - 1] * (1 - hp)));

            // Example repair: prices[i, level-1] = 1000 and hp = 0.25 give CeilToInt(750) = 750,
            // which counts if money is at least 750.
            if (price <= Global.userData.money)
            {
                localCount++;

                // Using <= lets a later building win a tie on price.
                if (price <= cheapestMoney)
                {
                    cheapestMoney = price;
                    cheapestIndex = i;
                    // A build targets the next level; a repair keeps the current level.
                    cheapestLevel = state == 0 ? level + 1 : level;
                }
            }
        }
        // UpdateNoticeNum fires only when the count changes; the click target is refreshed on
        // every call.
        if (localCount != canBuildNum)
        {
            canBuildNum = localCount;
            if (mIntance != null)
                mIntance.buildAnimator.enabled = canBuildNum > 0;

            EventCenter.Invoke("UpdateNoticeNum", null);
        }
        SetClickTarget();
    }

    public static void SetClickTarget()
    {
        if (mIntance != null)
        {
            // During the Build guide step the target is always cell "3/1". Otherwise it is set
            // only when an affordable action exists and the guide is past Build or island 1 is
            // shown; in every other case it is cleared with null.
            if (Global.userData.guide == GuideStep.Build || (cheapestIndex >= 0 && (Global.userData.guide > GuideStep.Build || Global.islandData.islandId == 1)))
            {
                string s = (Global.userData.guide == GuideStep.Build ? "3/1" : (cheapestIndex + 1) + "/" + cheapestLevel);
                Transform buildings = mIntance.transform.FindChild("Container/Content/Images");
                RectTransform tankMask = buildings.Find(s) as RectTransform;
                NewbieGuide.SetClickTarget("BuyBuilding", tankMask, 1.2f, Vector3.down * 8);
            }
            else
            {
                NewbieGuide.SetClickTarget("BuyBuilding", null, 1f, default(Vector3));
            }
        }
    }

    /// <summary>
    /// Only the global flag is written; Update notices the change on its next frame and plays the
    /// head animation.
    /// </summary>
    public static void SetHeadVisible(bool value)
    {
        if (Global.buildButtonVisible == value)
            return;

        Global.buildButtonVisible = value;
    }

    /// <summary>
    /// OnLogout runs first and clears mIntance, so each call loads the prefab asynchronously and
    /// creates a new panel.
    /// </summary>
    public static IEnumerator Initialize()
    {
        OnLogout();
        if (mIntance == null)
        {
            request = GameAssets.LoadAsync<GameObject>("Build/UI_Build");
            yield return request;
            GameObject go = GameObject.Instantiate<GameObject>(request.asset as GameObject);
            go.name = "UI_Build";
            go.transform.SetSiblingIndex(0);
            mIntance = go.GetComponent<UIIslandUpgrade>();
        }
    }

    private static void OnLogout()
    {
        _buildSketch = null;
        mIntance = null;
        refreshData = false;
        mVisible = false;
        currentVisible = false;
        headVisible = false;
        cheapestIndex = -1;
        cheapestLevel = 0; 
    }

    public static void Show(object o = null)
    {
        // Show does nothing while already visible, when the current island is completed and a
        // higher island id is unlocked, or while the guide disables the build button. Otherwise it
        // queues a grid rebuild for when the panel is active.
        if (mVisible == true || (islandData.isCompleted && islandData.islandId < Global.userData.maxIslandId) || !NewbieGuide.buildButtonEnabled)
            return;
        refreshData = true;
        mVisible = true;
    }

    public static void Hide()
    {
        if (mVisible == false) return;
        // A pending rebuild is dropped because LateUpdate would only run it while the popup is
        // still active.
        refreshData = false;
        mVisible = false;
    }

    public void OnClose()
    {
        Hide();
    }

    public void OnBuildButton()
    {
        // The button works only when the camera is in island mode.
        if (Global.camera.status == CameraStatus.Island)
        {
            Show();
        }
    }

    void ShowInternal()
    {
        StartCoroutine(DialogToggle(true));
    }

    void HideInternal()
    {
        StartCoroutine(DialogToggle(false));
    }

    /// <summary>
    /// Coroutine behind every show/hide. It waits for the singleton, raises BuildActive before the
    /// popup animation and BuildActiveComplete after it ends.
    /// </summary>
    IEnumerator DialogToggle(bool value)
    {
        while (mIntance == null)
            yield return 0;
        // 由于窗口状态改变很快（如在建造阶段也能开关），可能导致上次的关闭阶段还没播放完时就又播放开启阶段
        HOTween.Kill(head);
        NewbieGuide.InvokeEvent(GuideEvent.BuildActive, value);
        if (value)
        {
            CoroutineProxy.Start(Global.camera.TwistAndPitchBack());

            // With canvas height h, y = max((h - 960) / 2 + 860, 860); h = 1920 gives 1340, and
            // any h up to 960 gives 860.
            popup.showAnchoredPosition.y = Mathf.Max(((Global.canvas.transform as RectTransform).sizeDelta.y - 1920 / 2) / 2 + 860, 380 + 480);
            BackInfo info = new BackInfo(mIntance.gameObject.name);
            // The back-navigation entry closes through Hide, so closing that way also resets
            // mVisible.
            info.close = Hide;
            EventCenter.Invoke("WindowChange", info);
            yield return popup.Show();
        }
        else
        {
            BackInfo info = new BackInfo(mIntance.gameObject.name);
            EventCenter.Invoke("CloseWindow", info);
            // After a passing CheckUpdateItem the popup is switched off at once, before popup.Hide
            // is awaited.
            if (HidePanelImmediately)
            {
                popup.gameObject.SetActive(false);
            }
            yield return popup.Hide();
        }
        HidePanelImmediately = false;
        NewbieGuide.InvokeEvent(GuideEvent.BuildActiveComplete, value);
    }

    /// <summary>
    /// Pauses the icon animator while the pointer is over the button; PointerExit resumes it. The
    /// icon animator is looked up here rather than taken from the buildAnimator field.
    /// </summary>
    public void PointerEnter()
    {
        if (canBuildNum > 0 && Global.camera.status == CameraStatus.Island)
        {
            Animator buildAnimator = transform.FindChild("Container/Button/Container/Icon").GetComponent<Animator>();
            if (buildAnimator != null)
                buildAnimator.enabled = false;
        }
    }

    public void PointerExit()
    {
        if (canBuildNum > 0 && Global.camera.status == CameraStatus.Island)
        {
            Animator buildAnimator = transform.FindChild("Container/Button/Container/Icon").GetComponent<Animator>();
            if (buildAnimator != null)
                buildAnimator.enabled = true;
        }
    }

    public void clickDelegate(Hashtable ht)
    {
        // Only "upgradeEvt" clicks that carry a targetName count. The name joins the clicked
        // object's parent name (building number) and its own name (level), e.g. "3" and "2" give
        // "3_2".
        if (ht.ContainsKey("type") && ht.ContainsKey("targetName") && (string)ht["type"] == "upgradeEvt")
        {
            upgradeItem(((GameObject)ht["target"]).transform.parent.name + "_" + ((GameObject)ht["target"]).transform.name, 0.2f);
        }
    }

    /// <summary>
    /// Local data changes before the server answers. The HTTP callback undoes the change on failure
    /// and clears this building's pending flag, and delay is passed through to the "Build" event.
    /// </summary>
    public void upgradeItem(string name, float delay)
    {
        int index = 0, targetLevel = 0, status = 0, price = 0;
        if (CheckUpdateItem(name, ref index, ref targetLevel, ref status, ref price) == false) return;

        WWWForm form = new WWWForm();
        form.AddField("id", index + 1);
        form.AddField("index", targetLevel);
        // The building is marked pending before submitting, so repeated clicks are refused until
        // the callback runs.
        isRequestings[index] = true;

        AudioPlayer.Play("ShopBuild.mp3");
        AudioPlayer.Play(new AudioParms(string.Format("UpgradeBuildDone{0}.mp3", targetLevel)).Delay(1.6f));

        Hide();
        // Status 1 is a repair: hp is set to full now, and the old value is kept in mHp for the
        // failure branch.
        if (status == 1)
        {
            float mHp = islandData.buildingHps[index];
            islandData.buildingHps[index] = 1;
            EventCenter.Invoke("Build", Utils.Hash("index", index, "isShowStar", false, "delay", delay));

            bool isComplete = islandData.isCompleted;

            // Global.locked stays set while a request that started on a completed island is
            // pending, and the callback clears it.
            if (isComplete)
                Global.locked = true;
            HTTP.Submit("userplanet/repair/", form, json =>
            {
                // A missing "ret" reads as int.MinValue and takes the failure branch.
                int ret = JsonUtils.GetInt(json, "ret", int.MinValue);
                if (ret == 0)
                {
                    Global.userData.MoneyHaveCost += price;
                    MarkTime(json);
                }
                else
                {
                    // The price is subtracted at the end of upgradeItem, so a failed reply adds it
                    // back.
                    Global.userData.money += price;
                    // For these codes local money is replaced by the server's "money", keeping the
                    // current value if the key is absent.
                    if (ret == -5 || ret == -103)
                    {
                        TopTip.Show(Language.GetText("UI.upgrade.moneynotenough"));
                        Global.userData.money = JsonUtils.GetLong(json, "money", Global.userData.money);
                    }
                    else if (isShowNoInternet)
                    {
                        lastNoInternetTime = Time.time;
                        TopTip.Show(Language.GetText("UI.upgrade.buildFailed"));
                    }
                    islandData.buildingHps[index] = mHp;
                    // Rebuilds the building's scene object from the restored hp.
                    StartCoroutine(Global.selfIsland.CreatBuilding(index, true));
                    refreshData = true;
                }
                if (isComplete)
                    Global.locked = false;
                // The pending flag is cleared before UpdateMoneyAfterRequest, which only syncs
                // once every building is idle.
                isRequestings[index] = false;
                UpdateMoneyAfterRequest();
            });
        }
        else
        {
            // A build raises the level and adds a star at once; the failure branch restores level
            // targetLevel - 1 and removes the star.
            islandData.buildings[index] = targetLevel;
            float mHp = islandData.buildingHps[index];
            islandData.buildingHps[index] = 1;
            Global.userData.__stars++;
            EventCenter.Invoke("Build", Utils.Hash("index", index, "isShowStar", true, "targetLevel", targetLevel, "delay", delay));

            bool isComplete = islandData.isCompleted;
            if (isComplete)
                Global.locked = true;

            HTTP.Submit("userplanet/buy/", form, json =>
            {
                int ret = JsonUtils.GetInt(json, "ret", int.MinValue);
                if (ret == 0)
                {
                    MarkTime(json);
                    Global.userData.MoneyHaveCost += price;
                    EventCenter.Invoke("DailyTaskRecord", Utils.Hash("id", "building", "record", 1));

                    // The level-5 effect plays only if the island is still not completed when the
                    // reply arrives.
                    if (targetLevel == 5 && !Global.islandData.isCompleted)
                    {
                        EventCenter.Invoke("BuildEffect", index);
                    }

                    // A non-empty "friendRankInfo" in the reply is forwarded with the
                    // ExceedFriends event.
                    LitJson.JsonData friendRankInfo = JsonUtils.GetJson(json, "friendRankInfo");
                    if (friendRankInfo != null && friendRankInfo.Count > 0)
                    {
                        EventCenter.Invoke("ExceedFriends", friendRankInfo);
                    }


                }
                else
                {
                    Global.userData.money += price;
                    Global.userData.__stars--;
                    // Code -6 means not enough money for a buy; local money is replaced by the
                    // server's "money" when present.
                    if (ret == -6)
                    {
                        TopTip.Show(Language.GetText("UI.upgrade.moneynotenough"));
                        Global.userData.money = JsonUtils.GetLong(json, "money", Global.userData.money);
                    }
                    else if (isShowNoInternet)
                    {
                        lastNoInternetTime = Time.time;
                        TopTip.Show(Language.GetText("UI.upgrade.buildFailed"));
                    }
                    // targetLevel - 1 is the previous level, because CheckUpdateItem lets a build
                    // go only one level up.
                    islandData.buildings[index] = targetLevel - 1;
                    islandData.buildingHps[index] = mHp;
                    StartCoroutine(Global.selfIsland.CreatBuilding(index, true));
                    refreshData = true;
                }
                if (isComplete)
                    Global.locked = false;
                isRequestings[index] = false;
                UpdateMoneyAfterRequest();
            });
        }
        // Deducted after the request is sent, so the failure branches can add the same price back.
        Global.userData.money -= price;
        AudioPlayer.Play("UpgradeBuy.mp3");
    }

    /// <summary>
    /// Parses "building_level", checks range, pending state, level rules and money, and returns the
    /// price through ref. Example "3_2" gives index 2, targetLevel 2.
    /// </summary>
    bool CheckUpdateItem(string name, ref int index, ref int targetLevel, ref int status, ref int price)
    {
        string[] names = name.Split('_');
        if (names.Length < 2) return false;
        // Convert.ToInt16 throws a FormatException if either part is not numeric.
        index = Convert.ToInt16(names[0]) - 1;
        targetLevel = Convert.ToInt16(names[1]);
        if (index < 0 || index >= 5 || targetLevel <= 0 || targetLevel > 5) return false;

        // 正在请求中
        if (isRequestings[index]) return false;

        status = Global.islandData.GetBuildingStatus(index);
        int level = Global.islandData.buildings[index];

        // 如果卖掉的话，先把status变成0，按建造处理
        if (status == 2) status = 0;

        // 不能降级
        if (targetLevel < level || (status == 0 && targetLevel == level)) return false;
        // 不能跳级
        if (targetLevel > level + 1 || (status == 1 && targetLevel == level + 1)) return false;

        AudioPlayer.Play("UIClick.mp3");
        // The price is that of the target level. For a repair it is scaled by missing hp, e.g.
        // 2000 at hp 0.4 gives 1200.
        price = Global.islandData.prices[index, targetLevel - 1];
        if (status == 1)
        {
            price = Mathf.CeilToInt((float)(price * (1 - Global.islandData.buildingHps[index])));
        }
        // When money is short: with guide 0 the money shop opens with the needed amount, after the
        // Build step UIToPlay opens, and in between nothing opens. The panel is not hidden at once
        // in any of these cases.
        if (price > Global.userData.money)
        {
            HidePanelImmediately = false;
            if (Global.userData.guide == 0)
            {
                ShortCutManager.quickPayMoeny = price;
                ShortCutManager.Show(ShopType.Money);
            }
            else if (Global.userData.guide > GuideStep.Build)
            {
                UIToPlay.Show();
            }
            return false;
        }
        HidePanelImmediately = true;
        return true;
    }

    // 发送建造或维修请求后，等待所有请求返回再用服务器最新的数据刷新
    void UpdateMoneyAfterRequest()
    {
        if (isRequesting) return;

        // The stored snapshot is applied only if MarkTime recorded one; the star count is written
        // only when it differs from the local count.
        if (lastTime > 0)
        {
            Global.userData.money = money;
            islandData.ParseBuildings(jsonIsland);
            int star = (int)jsonIsland["star"];
            if (Global.userData.__stars != star)
            {
                Global.userData.stars = star;
            }
        }
        // Cleared so the next batch of requests starts without a stored snapshot.
        lastTime = 0;

        islandData.TryFindNewIsland();
        refreshData = true;
    }

    /// <summary>
    /// Runs only when guide is 0. It keeps the reply with the largest "_t", so replies arriving out
    /// of order (105 then 100) keep the 105 data. If the newer reply lacks "planet", the earlier
    /// planet data stays.
    /// </summary>
    private void MarkTime(JsonData ret)
    {
        if (Global.userData.guide == 0)
        {
            double t = JsonUtils.GetDouble(ret, "_t", 0);
            if (t > lastTime)
            {
                lastTime = t;
                money = JsonUtils.GetLong(ret, "money", 0);
                if (ret.Keys.Contains("planet"))
                {
                    jsonIsland = ret["planet"];
                }
            }
        }
    }

    void OnNewIsland(object o = null)
    {
        CoroutineProxy.Start(InitImg(o));
    }

    /// <summary>
    /// Loads sprite "i_j_0" from the current island's bundle into cell "i/j/i" for all 25 cells,
    /// one cell per frame, then queues a grid rebuild.
    /// </summary>
    IEnumerator InitImg(object o = null)
    {
        AssetBundle bundle = AssetBundleManager.GetLoaded(AssetBundleManager.islandAssets[Global.islandData.islandId].uiIslandAssetBundle);
        int i = 1, j = 1;
        float minWidth = 86;
        float maxItemWidth = minWidth;
        Transform imgContainer = mIntance.transform.FindChild("Container/Content/Images");
        for (i = 1; i <= 5; i++)
        {
            for (j = 1; j <= 5; j++)
            {
                Sprite sp = bundle.LoadAsset<Sprite>(i + "_" + j + "_" + 0);
                // The width limit grows by 7 per building row: 86, 93, 100, 107, 114.
                maxItemWidth = minWidth + (i - 1) * 7;
                Transform imgTrans = imgContainer.FindChild(i + "/" + j + "/i");
                imgTrans.GetComponent<Image>().sprite = sp;
                
                // Either branch sizes the image to the sprite's own pixel size.
                if (sp.rect.width > maxItemWidth || sp.rect.height > maxItemImgHeight)
                {
                    float minScale = 1.0f;
                    imgTrans.GetComponent<RectTransform>().sizeDelta = new Vector2(sp.rect.width * minScale, sp.rect.height * minScale);
                }
                else
                {
                    imgTrans.GetComponent<RectTransform>().sizeDelta = new Vector2(sp.rect.width, sp.rect.height);
                }
                yield return 0;
            }
        }
        refreshData = true;
    }

    void OnTweenHeadComplete()
    {
        // Leaves the head object active only if the button should be visible.
        head.gameObject.SetActive(headVisible);
    }

    /// <summary>
    /// Works out each cell's state (finished, repair, next build or locked), sends it by
    /// BroadcastMessage("updateData"), and enables a cell's button only when it can be acted on.
    /// </summary>
    void updateIslandViewData()
    {
        int i = 0, j = 0;
        Hashtable ht = new Hashtable();
        float hpValue;
        int levelNow;
        string priceTextOk = Language.GetText("UI.upgrade.price");
        string priceTextNotOk = Language.GetText("UI.upgrade.priceDisable");
        string priceTextMoneyNotEnough = Language.GetText("UI.upgrade.priceMoneyNotEnough");

        long money = Global.userData.money;
        long checkOutFee;

        bool active = popup.gameObject.activeSelf;
        // BroadcastMessage reaches only active objects, so the popup is switched on for the update
        // and restored to its previous state at the end.
        popup.gameObject.SetActive(true);
        Transform images = mIntance.transform.FindChild("Container/Content/Images");
        Transform prices = mIntance.transform.FindChild("Container/Content/Prices");
        Transform image = null;
        Transform price = null;

        int maxCount = 0;
        long min = 0;
        long max = 0;
		for (; i < 5; i++)
		{
            levelNow = islandData.buildings[i];
            hpValue = islandData.buildingHps[i];
            j = 1;
			for (; j <= 5; j++)
			{
                image = images.FindChild((i + 1) + "/" + j);
                price = prices.FindChild((i + 1) + "/" + j);

                bool active2 = false;

                // A level is finished if the building is above it, or at it with full hp.
                if (levelNow > j || (levelNow == j && hpValue == 1))
                {
                    ht["price_display"] = false;                                        //价格是否显示
                    ht["finished_display"] = true;                                      //"已完成"文字是否显示
                    ht["fix_display"] = false;                                          //"维修"文字是否显示
                    ht["active"] = true;                                                //是否允许建造维修
                    ht["current_display"] = false;                                      //是否当前建造按钮

                    active2 = false;
                    if (j == 5)
                        maxCount++;
                }
                else if (levelNow == j && hpValue > 0 && hpValue < 1)
                {
                    // Damaged current level: repair cost is the level price times missing hp, e.g.
                    // 2000 at hp 0.4 gives 1200.
                    checkOutFee = Mathf.CeilToInt((float)(islandData.prices[i, j - 1] * (1 - hpValue)));
                    ht["price"] = string.Format(checkOutFee <= money ? priceTextOk : priceTextMoneyNotEnough, Utils.FormatNum(checkOutFee));
                    ht["price_display"] = true;
                    ht["finished_display"] = false;
                    ht["fix_display"] = true;
                    ht["buy"] = checkOutFee <= money;
                    ht["active"] = true;
                    ht["current_display"] = true;

                    if (min == 00 || min > checkOutFee)
                        min = checkOutFee;

                    if (checkOutFee > max)
                        max = checkOutFee;
                    active2 = true;
                }
                else 
                {
                    // The next level can be bought only while the building is at full hp or at
                    // zero hp.
                    if ((j == levelNow + 1) && (hpValue == 0 || hpValue == 1))
                    {
                        checkOutFee = islandData.prices[i, j - 1];
                        ht["price"] = string.Format(checkOutFee <= money ? priceTextOk : priceTextMoneyNotEnough, Utils.FormatNum(checkOutFee));
                        ht["price_display"] = true;
                        ht["finished_display"] = false;
                        ht["fix_display"] = false;
                        ht["buy"] = checkOutFee <= money;
                        ht["active"] = true;
                        ht["current_display"] = true;

                        if (min == 00 || min > checkOutFee)
                            min = checkOutFee;

                        if (checkOutFee > max)
                            max = checkOutFee;
                        active2 = true;
                    }
                    else
                    {
                        // Any other level shows its price in the disabled format and cannot be
                        // clicked.
                        ht["price"] = string.Format(priceTextNotOk, Utils.FormatNum(islandData.prices[i, j - 1]));
                        ht["price_display"] = true;
                        ht["finished_display"] = false;
                        ht["fix_display"] = false;
                        ht["buy"] = false;
                        ht["active"] = false;
                        ht["current_display"] = false;
                        active2 = false;
                    }
                }

                ht["hpValue"] = hpValue;
                ht["levelNow"] = levelNow;
                // Only repair and next-build cells get an enabled button.
                Transform trans = base.transform.FindChild("Container/Content/Images/" + (i + 1) + "/" + j);
                if (trans != null)
                {
                    Button bg = trans.GetComponent<Button>();
                    if (bg != null)
                        bg.enabled = active2;
                }

				image.gameObject.BroadcastMessage("updateData", ht);
                price.gameObject.BroadcastMessage("updateData", ht);
            }
        }
        popup.gameObject.SetActive(active);
    }

    bool isShowNoInternet
    {
        get
        {
            // Throttles failure tips to one per 10 seconds of game time.
            return Time.time - lastNoInternetTime > 10;
        }
    }


    /// <summary>
    /// Shorthand for Global.islandData, used by both static and instance members.
    /// </summary>
    static IslandData islandData { get { return Global.islandData; } }
    static Material _buildSketch;
    /// <summary>
    /// Read from the panel's ObjectCache on first use, after which that component is destroyed and
    /// the cached field is the only source. mIntance must exist for this first read, and OnLogout
    /// clears the cache.
    /// </summary>
    public static Material buildSketch
    {
        get
        {
            if (_buildSketch == null)
            {
                _buildSketch = mIntance.GetComponent<ObjectCache>().Get("BuildingSketch") as Material;
                Destroy(mIntance.GetComponent<ObjectCache>());
            }
            return _buildSketch;
        }
    }
}
