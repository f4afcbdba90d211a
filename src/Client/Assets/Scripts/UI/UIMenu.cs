/*
 * Runs the slide-out main menu, the menu button that follows it, and the badge counts on its
 * entries. Static isShow is the requested state; Update compares it with currentVisible and runs
 * Toggle on each change. Toggle animates the popup, turns the camera, and resizes the button. Menu
 * entries report their target through clickDelegate, which closes the menu. Once closing starts,
 * Toggle runs ClickEventHandler, which waits for the popup to hide and then opens the chosen
 * panel. Badge counts come from several other systems and are refreshed through EventCenter events
 * registered in Awake.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;
using Lean;

public class UIMenu : MonoBehaviour
{
    #region member variables
    /// <summary>
    /// Static so other classes can read and drive the menu. moving is true while Toggle's animation
    /// runs, and ToggleMenu ignores requests during that time.
    /// </summary>
    static GameObject root;
    static bool currentVisible, moving;
    static public bool isShow = false;
    /// <summary>
    /// buttonVisible is requested through the "UIMenuButtonToggle" event; buttonCurrentVisible is
    /// the state Update last animated to.
    /// </summary>
    bool buttonCurrentVisible, buttonVisible;
        
    Popup popup;
    GameObject clickArea;
    /// <summary>
    /// Set by clickDelegate and read by Toggle when the menu closes; Toggle clears it when it
    /// finishes.
    /// </summary>
    string clickTargetName;
    RectTransform _menuContainer;
    static RectTransform _btnMenu;
    RectTransform menuContainer
    {
        get
        {
            if(_menuContainer == null)
                _menuContainer = transform.FindChild("Container").GetComponent<RectTransform>();			
            return _menuContainer;
        }
    }
    /// <summary>
    /// Found lazily as the "Foot" child of root, so Initialize must have created root first.
    /// </summary>
    public static RectTransform btnMenu{
        get{
            if (_btnMenu == null) 
                _btnMenu = root.transform.FindChild ("Foot") as RectTransform;
            return _btnMenu;
        }
    }
    //特殊按钮的引用
    public UIGroupAppear uiAppear;
    public GameObject inviteItem;
	public GameObject spinsItem;
	public GameObject dailyBounusItem;
    public GameObject badGuysItem;
    public GameObject leaderboardItem;
    public GameObject mapItem;
    public GameObject mapNotice, mapCollect, buildNotice, petNotice;
    public GameObject inviteNotice, spinsNotice, messageNotice, dailyBonusNotice, settingsNotice;
    public GameObject menuNotice;
    public GameObject changeName;
    public Text mapNoticeText, buildNoticeText, inviteNoticeText, spinsNoticeText, dailyBonusNoticeText, settingsNoticeText, messageNoticeText;
    public Text nick, money, diamond, tili, level;
    public HeadImage head;
    public GameObject optionPet;
    public VerticalLayoutGroup layoutGroup;

    /// <summary>
    /// Each call looks up the UIMenu component on the static root.
    /// </summary>
    public static GameObject ChangeNameBtn{
        get{ return root.GetComponent<UIMenu>().changeName; }
    }
    public static GameObject MapItem{
        get{ return root.GetComponent<UIMenu>().mapItem; }
    }
    #endregion

	#region member methods
    /// <summary>
    ///点击人物头像进入信息面版
    /// </summary>
    [SerializeField] UIMenuName myName;
    
    /// <summary>
    /// OnLogout has just cleared root, so the null check passes and each call instantiates a fresh
    /// menu prefab.
    /// </summary>
    public static void Initialize()
    {
        OnLogout();
        if (root == null)
        {
            root = Instantiate(Global.assets.uiMenuPrefab) as GameObject;
            root.name = "UI_Menu";
        }
    }

    /// <summary>
    /// Resets the static flags so the new instance starts hidden and not animating.
    /// </summary>
    static void OnLogout()
    {
        root = null;
        currentVisible = isShow = moving = false;
    }

    void Awake()
    {
        popup = menuContainer.GetComponent<Popup>();
        // Routes the popup's own auto-hide through HideMenu so closing still goes through isShow
        // and Update.
        popup.autoHide = HideMenu;
        popup.showAudioName = 
            popup.hideAudioName = "Meau.mp3";
        popup.hideDuration = Config.MainUITweenDuration;
        popup.showDuration = Config.MainUITweenDuration - 0.15f;
        popup.showEasyType =  EaseType.Linear;
        popup.hideEasyType =  EaseType.EaseOutQuad;
        // The change-name button appears only for guests with no "HasChangeName" preference
        // stored.
        changeName.SetActive(Global.isGuest && !PlayerPrefs.HasKey("HasChangeName"));

        clickArea = transform.FindChild("Container/ClickArea").gameObject;
        clickArea.SetActive(false);

        // Collects the "Text" object under the first child of each child of uiAppear, in child
        // order.
        uiAppear.items = new GameObject[uiAppear.transform.childCount];
        for(int i = 0; i < uiAppear.items.Length; i ++)
        {
            uiAppear.items[i] = uiAppear.transform.GetChild(i).GetChild(0).FindChild("Text").gameObject;
        }

        // Removed in OnDestroy.
        EventCenter.AddListener("UpdateNoticeNum", UpdateNoticeNum);
        EventCenter.AddListener("UpdateMapCollect", UpdateMapCollect);
        EventCenter.AddListener("UIMenuButtonToggle", ToggleMenuBtn);
    }

    IEnumerator Start()
    {
        // The button starts off screen at x -115 and disabled; Update slides it to 0 once it
        // should be visible.
        btnMenu.anchoredPosition = new Vector2(-115, 0);
        btnMenu.GetComponentInChildren<Button>().interactable = false;
        if (Config.FriendEnabled)
        {
            inviteItem.SetActive(true);
            spinsItem.SetActive(true);
            dailyBounusItem.SetActive (false);
        }
        else
        {
            inviteItem.SetActive(false);
            spinsItem.SetActive(false);
			dailyBounusItem.SetActive (true);
            badGuysItem.SetActive(true);
        }
        mapCollect.SetActive(false);
        // Polls every frame until the game reaches Playing, because the gift-code flag below is
        // read from user data.
        while (Global.gameStatus != GameStatus.Playing) 
            yield return 0;

        if (!Global.userData.showGiftCode)
        {
            leaderboardItem.SetActive(false);
        }
    }

    void OnEnable()
    {
        LeanTouch.OnFingerSwipe += OnFingerSwipe;
    }

    void OnDisable()
    {
        LeanTouch.OnFingerSwipe -= OnFingerSwipe;
    }

    void OnDestroy()
    {
        EventCenter.RemoveListener("UpdateNoticeNum", UpdateNoticeNum);
        EventCenter.RemoveListener("UpdateMapCollect", UpdateMapCollect);
        EventCenter.RemoveListener("UIMenuButtonToggle", ToggleMenuBtn);
    }

    /// <summary>
    /// Each badge is shown or hidden, and its state is ORed into visible so menuNotice on the menu
    /// button shows if any entry has something pending.
    /// </summary>
    void UpdateNoticeNum(object o = null)
    {
        bool visible = false;

        //+建造
        int buildNum = UIIslandUpgrade.canBuildNum > 0 ? UIIslandUpgrade.canBuildNum : 0;
        buildNotice.SetActive(buildNum > 0);
        buildNoticeText.text = buildNum.ToString();
        visible |= buildNum > 0;

        //+地图
        if(MapManager.Instance.mapModel != null)
        {
            int num = 0;
            // Ship upgrades are counted only when the island id is above 1; otherwise the map
            // badge shows 0 and stays hidden.
            if (MapManager.Instance.mapModel.IslandId > 1)
            {
                num = MapManager.Instance.mapModel.CanLevelUpShips();
            }
            mapNotice.SetActive(num > 0);
            mapNoticeText.text = num.ToString();
            visible |= num > 0;
        }
        if (MapManager.Instance.collectFishController != null)
        { EventCenter.Invoke("UpdateMapCollect", MapManager.Instance.collectFishController.CanCollect()); }

        if (Config.FriendEnabled)
        {
            bool isInitInvite = true;
            // The invite badge always shows when no "InviteData" is stored or the stored value is
            // below today's date from Utils.GetDate, taken as an integer.
            if(!UserPrefs.HasKey("InviteData") || UserPrefs.GetInt("InviteData") < Convert.ToInt32(Utils.GetDate()))
            {
                isInitInvite = false;
            }
            bool isShowInvite = !isInitInvite 
                                || (FriendsController.GetInstance ().IsNoTiliTrigger 
                                    && !FriendsController.GetInstance ().HasOpenedOnTrigger 
                                    && (Global.isGuest ||
                                    FriendsController.GetInstance ().canInviteFriendsNotice));

            //+邀请
            inviteNotice.SetActive(isShowInvite);
            inviteNoticeText.text = "1";
            visible |= isShowInvite;

            //+赠送转盘
            int spinNum = MyFriendsMgr.instance.spinCanClaimNum;
            spinsNotice.SetActive(spinNum > 0 && !Global.wheelData.energyFull);
            // Counts above 99 read "99+" in a smaller font; smaller counts restore size 20.
            if (spinNum > 99)
            {
                spinsNoticeText.text = "99+";
                spinsNoticeText.fontSize = 16;
            }
            else
            {
                spinsNoticeText.fontSize = 20;
                spinsNoticeText.text = spinNum.ToString();
            }
            // Reads activeSelf so claimable spins hidden by full energy do not light the menu
            // badge.
            visible |= spinsNotice.activeSelf;
        }
        else
        {
            bool showDailyBonusNotice = UIDailyBonus.model.canReward;
            dailyBonusNotice.SetActive(showDailyBonusNotice);
            dailyBonusNoticeText.text = "1";
            visible |= showDailyBonusNotice;
        }
        
        //+消息
        visible |= UIMessage.model.SystemRewardCount > 0;
        if (UIMessage.model.SystemRewardCount > 0)
        {
            messageNotice.SetActive(true);
            messageNoticeText.text = UIMessage.model.SystemRewardCount.ToString();
        }
        else
        {
            messageNotice.SetActive(false);
        }
        
        //+反馈
        switch (Global.platform)
        {
            case Platform.Aladin:
            case Platform.Oasis:
			case Platform.TalviTec:
            case Platform.OneStore:
                bool isShowFeedback = SettingsPanel.feedbackNoticeVisible;
                settingsNotice.SetActive(isShowFeedback);
                settingsNoticeText.text = "1";
                visible |= isShowFeedback;
                break;
            case Platform.Funplus:
                settingsNotice.SetActive(false);
                break;
            case Platform.Tencent:
                settingsNotice.SetActive(false);
                break;
        }

        menuNotice.SetActive(visible);
    }

    /// <summary>
    /// Can only turn menuNotice on; turning the collect badge off keeps an already active
    /// menuNotice.
    /// </summary>
    void UpdateMapCollect(object o)
    {
        bool visible = (bool) o;
        mapCollect.SetActive(visible);
        menuNotice.SetActive(visible || menuNotice.activeSelf);
    }

    void OnFingerSwipe(LeanFinger finger)
    {
        // Swipes are ignored while a guide is running. A left swipe closes an open menu; a right
        // swipe opens it only when nothing is busy and the camera is in Play.
        if(Global.userData.guide > 0 || PetGuide.isGuiding)
            return;
        SwipeDirection direction = finger.Direction;
        if (isShow && direction == SwipeDirection.Left)
        {
            ToggleMenu();
        }
        else if (!isShow && !Global.busy
                 && Global.camera.status == CameraStatus.Play
				&& (direction == SwipeDirection.Right))
        {
            ToggleMenu();
        }
    }

    void ToggleMenuBtn(object args)
    {
        // Only records the request; Update applies it and animates the button.
        buttonVisible = (bool) args;
    }

    //menu按钮开关方法
    public void ToggleMenu()
    {
        // Requests are dropped while the wheel spins or a toggle animation runs. Closing posts a
        // "CloseWindow" with isCleanList set.
        if (Wheel.playing || moving)
            return;
        isShow = !isShow;
        if(!isShow)
        {
            BackInfo backInfo = new BackInfo(name);
            backInfo.isCleanList = true;
            EventCenter.Invoke("CloseWindow", backInfo);
        }
    }

    //回调参数，用于防止被关闭时跳页
    public void clickDelegate(Hashtable ht)
    {
        // Only "menuEvt" entries act. Setting isShow false makes Update close the menu. A
        // non-empty "param" overrides "targetName", so "Edit" with param "ChangeName" opens the
        // rename panel.
        if(ht != null && ht.ContainsKey("type") && ht.ContainsKey("targetName") && (string)ht["type"] == "menuEvt")
        {
            isShow = false;

            string param = string.Empty;
            if (ht.ContainsKey("param"))
            {
                param = (string) ht["param"];
            }
            clickTargetName = param.Length > 0 ? param : (string)ht["targetName"];
        }
    }
    //主菜单个小键盘逻辑事件
    IEnumerator ClickEventHandler(String target)
    {
        // Global.locked is held for the whole sequence. The first switch preloads panels while the
        // menu hides; "Invite" needs none.
        Global.locked = true;
        yield return 0;
        switch(target)
        {
            case "Edit":
                yield return UIProfile.Initialize();
                break;
            case "ChangeName":
                yield return UIChangeName.Init();
                break;
            case "Map":
                yield return MapManager.Instance.InitMapUI();
                break;
            case "FreeSpins":
                yield return UIMyFriends.Initialize();
                break;
            case "Invite":
                break;
            case "Leaderboards":
                yield return LeaderboardPanel.Initialize();
                break;
            case "BadGuys":
                yield return UIBadman.Initialize();
                break;
            case "News": 
                yield return UIMessage.Initialize();
                break;
            case "DailyBonus":
                yield return UIDailyBonus.Initialize();
                break;
            case "Settings":
                yield return SettingsPanel.Initialize();
                break;
        }
        // Waits until the hide animation has deactivated the popup before switching scenes or
        // opening panels.
        while (popup.gameObject.activeSelf)
            yield return 0;
        switch(target)
        {
            // Targets that change the camera view clear the window stack first.
            case "Play":
            case "Island":
            case "Build":
                BackInfo info = new BackInfo(name);
                info.isCleanList = true;
                EventCenter.Invoke("CloseWindow", info);
                break;
        }
        switch(target)
        {
            case "Edit":
                UIProfile.show();
                break;
            case "Play":
            // Transitions only when the camera is settled in the other view.
            if(Global.camera.status == CameraStatus.Island)
                    StartCoroutine(Global.camera.Play(CameraStatus.Play, 0));
                break;
            case "Island":
            if(Global.camera.status == CameraStatus.Play)
                    StartCoroutine(Global.camera.Play(CameraStatus.Island, 0));
                break;
            case "Map": 
                if(MapManager.Instance.uiMap == null)
                    yield return MapManager.Instance.InitMapUI();
                MapManager.Instance.ToMap();
                break;
            case "Build":
                // Build waits for the camera to reach Island, either by starting the move or by
                // waiting out one in progress. The upgrade panel opens only if the camera ends in
                // Island.
                if(Global.camera.status == CameraStatus.Play || Global.camera.status == CameraStatus.ToPlay)
                    yield return Global.camera.Play(CameraStatus.Island, 0);
                else if (Global.camera.status == CameraStatus.ToIsland)
                {
                    while (Global.camera.status != CameraStatus.Island)
                        yield return 0;
                }
                if (Global.camera.status == CameraStatus.Island)
                {
                    UIIslandUpgrade.Show(null);
                }
                break;
            case "Shop":
                UIShop.Show(-1);
                break;
            case "Invite":
                FriendsController.GetInstance().Route ();
                break;
            case "FreeSpins":
                StartCoroutine(UIMyFriends.Show(UIMyFriends.showType.freeSpins));
                break;
            case "Leaderboards":
                LeaderboardPanel.Show(Global.isGuest ? 1 : 2);
                break;
            case "BadGuys":
                UIBadman.Show();
                break;
            case "News": 
                UIMessage.Show();
                break;
            case "DailyBonus":
                StartCoroutine(UIDailyBonus.Show());
                break;
            case "Settings": 
                SettingsPanel.Show();
                break;
            case "Pet":
                StartCoroutine(UIPet.ShowPets());
                break;
        }
        Global.locked = false;
    }
    
    void Update()
    {
        // Acts once per change of isShow. On opening it refreshes the labels and badges and
        // registers OnBtnBackHide as the back handler through "WindowChange".
        if(isShow != currentVisible)
        {
            currentVisible = isShow;
            StartCoroutine(Toggle());
            if(isShow)
            {
                UpdateData();
                UpdateNoticeNum();
                BackInfo backInfo = new BackInfo(name);
                backInfo.close = OnBtnBackHide;
                EventCenter.Invoke("WindowChange", backInfo);
            }
        }
        
        if(moving)
        {
            // While animating, the button tracks the container's right edge less 28, scaled by its
            // x scale, clamped at 0. For example, x -300, width 400 and scale 1 give 72.
            btnMenu.anchoredPosition = (menuContainer.anchoredPosition + Vector2.right * 
                                        (menuContainer.sizeDelta.x - 28f)) * menuContainer.localScale.x;
            if(btnMenu.anchoredPosition.x < 0)
                btnMenu.anchoredPosition = Vector2.zero;
        }

		// The button shows when requested, the camera is in Play or Island, no guide runs and no
		// popup is open. An open menu always keeps it visible.
		bool btnVisible = (buttonVisible
			&& Global.camera != null && Global.camera.isPlayOrIsland
			&& Global.userData.guide == 0
			&& !Popup.popupVisible) || isShow;
        if(btnVisible != buttonCurrentVisible)
        {
            buttonCurrentVisible = btnVisible;
            Vector2 tg = btnMenu.anchoredPosition;
            tg.x = buttonCurrentVisible ? 0 : -115;
            // Killing the running tween first stops opposite slides from competing when visibility
            // flips quickly.
            HOTween.Kill(btnMenu);
            HOTween.To(btnMenu, Config.MainUITweenDuration
                , new TweenParms().Prop("anchoredPosition", tg)
                .OnComplete(()=> {
                    // Badges are refreshed only after the button has finished sliding in.
                    if(buttonCurrentVisible)
                    { EventCenter.Invoke("UpdateNoticeNum", null); }
                })
            );
            btnMenu.GetComponentInChildren<Button>().interactable = buttonCurrentVisible;
        }
    }

	void UpdateData()
	{
        nick.text = Global.userData.nick;
        level.text = Global.userData.stars.ToString();
        money.text = Utils.FormatNum(Global.userData.money).ToString();
        diamond.text = Utils.FormatNum(Global.userData.diamond).ToString();
		tili.text = Global.wheelData.energy.ToString();
        head.SetHead(Global.userData.head, Global.userData.headUrl);
        myName.UpdateStatus();
	}

    IEnumerator Toggle()
    {
        // The camera turn runs alongside the popup. Interaction stays off until the whole sequence
        // ends.
        StartCoroutine(MoveWheelOrIslandToRight(isShow));
        moving = true;
        clickArea.SetActive(isShow);
        EventCenter.Invoke("UIMainToggle", !isShow);
		UIIslandUpgrade.SetHeadVisible(!isShow);
        Global.interactable = false;
        
        //UI展示开始时初始化Menu button的形态
        HOTween.To(btnMenu.GetChild(0).GetChild(0).GetComponent<RectTransform>(), isShow ? popup.showDuration : popup.hideDuration, 
            new TweenParms().Prop("sizeDelta", new Vector2(isShow?84:118, 90)));

        if (!isShow && !string.IsNullOrEmpty(clickTargetName))
        {
            // Starts alongside the hide animation; ClickEventHandler itself waits for the popup to
            // finish hiding.
            StartCoroutine(ClickEventHandler(clickTargetName));
        }

        yield return isShow ? popup.Show(false) : popup.Hide(false);
        // After opening, the container stretches to 1.08 in x and springs back to 1.
        if(isShow)
        {
            var tweener = HOTween.To(menuContainer, 0.15f, new TweenParms().Prop(
                "localScale", new Vector3(1.08f, 1, 1)).Ease(EaseType.EaseOutSine));
            yield return tweener.WaitForCompletion();

            tweener = HOTween.To(menuContainer, 0.25f, new TweenParms().Prop(
                "localScale", Vector3.one).Ease(EaseType.EaseOutBack));
            yield return tweener.WaitForCompletion();
        }
        Global.interactable = true;
        clickTargetName = string.Empty;
        moving = false;
    }
    
    public void EditProfile()
    {
        UIProfile.show();
    }

    void OnBtnBackHide()
    {
        HideMenu();
        BackInfo backInfo = new BackInfo(name);
        backInfo.isCleanList = true;
        EventCenter.Invoke("CloseWindow", backInfo);
    }
    
    void ShowMenu()
    {
        StartCoroutine(WaitPopup2Show());
    }

    /// <summary>
    /// Opens only after Global.isPopup clears, so the menu never opens over a popup.
    /// </summary>
    IEnumerator WaitPopup2Show()
    {
        while (Global.isPopup)
            yield return 0;
        isShow = true;
    }

    void HideMenu()
    {
        isShow = false;
    }
    
    /// <summary>
    /// Turns the camera 15 degrees about y to make room for the menu. Opening first waits out any
    /// camera transition and disables the animator in Play. Closing turns it back and re-enables
    /// the animator on completion if still in Play.
    /// </summary>
    IEnumerator MoveWheelOrIslandToRight(bool isShow)
    {
        if(isShow)
        {
            while (Global.camera.status == CameraStatus.ToIsland || Global.camera.status == CameraStatus.ToPlay)
                yield return 0;
            if (Global.camera.status == CameraStatus.Play)
                yield return Global.camera.EnableAnimator(false);
            HOTween.To(Global.camera.transform, 0.3f, "localEulerAngles"
                , Global.camera.transform.localEulerAngles - new Vector3(0, 15, 0));
        }
        else
        {
            HOTween.To(Global.camera.transform, 0.3f, new TweenParms().
                       Prop("localEulerAngles", Global.camera.transform.localEulerAngles + new Vector3(0, 15, 0))
                       .OnComplete(() => {if(Global.camera.status == CameraStatus.Play) StartCoroutine(Global.camera.EnableAnimator(true)); }));
        }
    }
    
    /// <summary>
    /// Receives the SendMessageUpwards call from UIMenuName.OnVIPClick; it toggles rather than
    /// forcing the menu closed.
    /// </summary>
    public void HideOnVIP()
    {
        ToggleMenu();
    }

	#endregion
}
