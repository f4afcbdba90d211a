/*
 * Runs the settings popup as a single instance loaded from an asset and driven through static
 * entry points. Initialize creates the instance, Show and Hide route to it, and Show only logs an
 * error until Initialize has finished. Awake wires the buttons, picks which ones are visible for
 * the current platform, and passes the visible entries to uiGroup. The sliders and mute toggles
 * read and write the shared Settings values. Child panels are opened after this panel is moved
 * behind its siblings, and they call OnChildShow and OnChildHide to dim this panel or hide its
 * content.
 */
using UnityEngine;
using UnityEngine.UI;

using System;
using System.Collections;
using System.Collections.Generic;

using Object = UnityEngine.Object;

public class SettingsPanel : MonoBehaviour
{
    /// <summary>
    /// Static so that OnDestroy can unload the asset handle that the static Initialize coroutine
    /// loaded.
    /// </summary>
    private static GameAssetRequest request;

    public Popup popup;
    public GameObject container;
    public Button closeButton;
    public HeadImage headImg;
    public Text level;
    public Button disconnetButton;
    public Button connectFBButton;
    public Button weixinButton;
    public Button qqButton;

    public Slider musicSlider;
    public Slider soundSlider;

    public Button musicOffButton;
    public Button soundOffButton;
    public GameObject musicOff;
    public GameObject soundOff;

    public GameObject chatSwitcher;

    public Button thumbUpButton;
    public Button helpButton;
    public Button feedbackButton;
    public Button bonusExchangeButton;
    public Button bigAboutButton;
    public Button aboutButton;
    public Button fansPageButton;

    public RectTransform buttons;
    public GameObject feedbackNotice;

    public Text nick;
    public Text userId;
    
    public FadeImage mask;
    public UIGroupAppear uiGroup;

    /// <summary>
    /// Static so that a value set before the panel exists is still applied when Awake turns the
    /// badge on or off.
    /// </summary>
    private static bool mFeedbackNoticeVisible;
    
    /// <summary>
    /// Set once by Initialize. Every static entry point checks it for null before using the panel.
    /// </summary>
    private static SettingsPanel mInstance = null;

    void Awake()
    {
        popup.independent = true;

        feedbackNotice.SetActive(feedbackNoticeVisible);

        // The mask starts hidden. OnChildShow(true) fades it in over this panel.
        mask.gameObject.SetActive(false);

        // The slider positions come from the stored volumes, and the mute overlays come from the
        // stored off flags, which can be true even when the volume is above zero.
        musicSlider.value = Settings.music;
        soundSlider.value = Settings.sound;

        musicOff.SetActive(Settings.musicOff);
        soundOff.SetActive(Settings.soundOff);

        closeButton.onClick.AddListener(Hide);

        musicOffButton.onClick.AddListener(OnMusicOff);
        soundOffButton.onClick.AddListener(OnSoundOff);

        disconnetButton.onClick.AddListener(OnDisconnet); 
        
        connectFBButton.onClick.AddListener(OnConnectFB);
        
        // The Weixin and QQ buttons share one handler, which sends an invite through the Tencent
        // friend controller.
        weixinButton.onClick.AddListener(OnInviteTencent);
        qqButton.onClick.AddListener(OnInviteTencent);

        thumbUpButton.onClick.AddListener(OnThumbUp);        
        helpButton.onClick.AddListener(OnHelp);
        bonusExchangeButton.onClick.AddListener(OnBonusExchange);
        bigAboutButton.onClick.AddListener(OnAbout);
        aboutButton.onClick.AddListener(OnAbout);
        feedbackButton.onClick.AddListener(OnFeedback);
        fansPageButton.onClick.AddListener(OnFansPage);

        // On Tencent the large About button replaces the small one, the thumbs-up and fans-page
        // buttons are hidden, and the button block moves down 16 units.
        if (Global.platform == Platform.Tencent)
        {
            thumbUpButton.gameObject.SetActive(false);
            bigAboutButton.gameObject.SetActive(true);
            aboutButton.gameObject.SetActive(false);
            fansPageButton.gameObject.SetActive(false);

            RectTransform rt = buttons;
            rt.localPosition += Vector3.down*16f;
        }
        else if(Utils.IsWebGL())
        {
            feedbackButton.gameObject.SetActive(true);
            thumbUpButton.gameObject.SetActive(false);
            bigAboutButton.gameObject.SetActive(false);
            aboutButton.gameObject.SetActive(true);
            fansPageButton.gameObject.SetActive(true);

            RectTransform rt = buttons;
            rt.localPosition += Vector3.down * 16f;
        }
        else
        {
            thumbUpButton.gameObject.SetActive(true);
            bigAboutButton.gameObject.SetActive(false);
            aboutButton.gameObject.SetActive(true);
            fansPageButton.gameObject.SetActive(true);
        }

        // Without gift codes the exchange button is hidden and the button block moves 50 units
        // (anchoredPosition.y - 50) to fill the gap.
        if (!Global.userData.showGiftCode)
        {
            bonusExchangeButton.gameObject.SetActive(false);
            buttons.anchoredPosition -= Vector2.up*50f;
        }

        // The list order becomes the uiGroup.items order. Optional buttons are added only if the
        // platform branches above left them active, so a hidden button is never part of the group.
        List<GameObject> items = new List<GameObject>();
        items.Add(musicSlider.transform.parent.gameObject);
        items.Add(chatSwitcher);
        if(thumbUpButton.gameObject.activeSelf)
        {
            items.Add(thumbUpButton.gameObject);
        }
        items.Add(helpButton.gameObject);
        items.Add(feedbackButton.gameObject);
        if(bonusExchangeButton.gameObject.activeSelf)
        {
            items.Add(bonusExchangeButton.gameObject);
        }
        if (bigAboutButton.gameObject.activeSelf)
        {
            items.Add(bigAboutButton.gameObject);
        }

        uiGroup.items = items.ToArray();
    }

    /// <summary>
    /// Start runs after Awake, once user data is read. The text for "Settings.userId" has {UID}
    /// replaced by the uid, so the template "ID: {UID}" with uid 42 shows "ID: 42".
    /// </summary>
    void Start()
    {
        nick.text = Global.userData.nick;
        nick.GetComponent<VIPName>().SetVIPStatus(Global.userData.vipStatus);
        userId.text = Language.GetText("Settings.userId").Replace("{UID}", Global.userData.uid.ToString());
        level.text = Global.userData.stars.ToString();

        // Guests see only the connect button and signed-in users see only the disconnect button.
        disconnetButton.gameObject.SetActive(!Global.isGuest);
        connectFBButton.gameObject.SetActive(Global.isGuest);
    }

    void OnDestroy()
    {
        request.Unload();
    }

    /// <summary>
    /// Loads and instantiates the prefab only when no instance exists, so a repeated call does
    /// nothing. Callers must let it finish before calling Show.
    /// </summary>
    public static IEnumerator Initialize()
    {
        if (mInstance == null)
        {
            request = GameAssets.LoadAsync<GameObject>("Settings/SettingsPanel");
            yield return request;

    	    GameObject prefab = request.asset as GameObject;

            // Awake on the new object runs during Instantiate, so all wiring is done before
            // mInstance is assigned.
            GameObject go = (GameObject)Instantiate(prefab);

            mInstance = go.GetComponent<SettingsPanel>();
        }
    }

    public static void Show()
    {
        if (mInstance == null)
        {
            Debug.LogError("SettingsPanel is not initialized.");
            return;
        }

        mInstance.ShowInternal();
    }
	
    /// <summary>
    /// Runs HideInternal through CoroutineProxy because a static method has no MonoBehaviour to
    /// start the coroutine. Without an instance it does nothing.
    /// </summary>
    public static void Hide()
    {
        if (mInstance != null)
        {
            CoroutineProxy.Start(mInstance.HideInternal());
        }
    }
	
    void ShowInternal()
    {
        // A second Show while the popup is visible returns early, so WindowChange is not raised
        // twice.
        if (popup.visible)
        {
            return;
        }

        // The window-change event carries this panel's name and uses Hide as its close action.
        BackInfo info = new BackInfo(name);
        info.close = Hide;
        EventCenter.Invoke("WindowChange", info);

        CoroutineProxy.Start(popup.Show(false));	    
        
        headImg.SetHead(Global.userData.head, Global.userData.headUrl);

        EventCenter.Invoke("UpdateNoticeNum", null);
    }


    public IEnumerator HideInternal()
    {
        // Hiding a panel that is not visible does nothing and raises no CloseWindow event.
        if (!popup.visible)
        {
            yield break;
        }

        BackInfo info = new BackInfo(mInstance.name);
        EventCenter.Invoke("CloseWindow", info);

        yield return popup.Hide(false);	    
    }

    /// <summary>
    /// A slider value of 0 counts as off, and any other value clears the off flag. For example, 0.3
    /// stores music = 0.3 with musicOff = false.
    /// </summary>
    public void OnMusicChange()
    {
        Settings.musicOff = musicSlider.value == 0;
        Settings.music = musicSlider.value;
        musicOff.SetActive(Settings.musicOff);
    }

    public void OnSoundChange()
    {
        Settings.soundOff = soundSlider.value == 0;
        Settings.sound = soundSlider.value;
        soundOff.SetActive(Settings.soundOff);
    }

    void OnMusicOff()
    {
        // Flips the mute flag but keeps the stored volume, so muting does not move the slider.
        Settings.musicOff = !Settings.musicOff;
        musicOff.SetActive(Settings.musicOff);

        // When unmuting with a stored volume below 0.1, the volume jumps to 0.8, so music 0.05
        // becomes 0.8 and the slider follows.
        if (!Settings.musicOff && Settings.music < 0.1f)
        {
            Settings.music = 0.8f;
        }

        musicSlider.value = Settings.music;
    }
    
    void OnSoundOff()
    {
        Settings.soundOff = !Settings.soundOff;
        soundOff.SetActive(Settings.soundOff);
        
        if (!Settings.soundOff && Settings.sound < 0.1f)
        {
            Settings.sound = 0.8f;
        }

        soundSlider.value = Settings.sound;
    }

    void OnThumbUp()
    {
        Utils.ToAppStore();
    }
    
    void OnConnectFB()
    {
        EventCenter.Invoke("BindAccount", 1);
    }

    void OnInviteTencent()
    {
        FriendsController.GetInstance().TencentFriend.InviteFriend();
    }

    void OnDisconnet()
    {
        // Login type 1 also signs out of Facebook before the shared Logout event is raised.
        if (Global.loginType == 1)
        {
            FacebookDelegate.Logout();
        }

        EventCenter.Invoke("Logout", null);
    }

    void OnBonusExchange()
    {        
        // Moving this panel to the first sibling draws it behind the child panel that is opened
        // next.
        transform.SetAsFirstSibling();

        StartCoroutine(BonusExchangePanel.Show());
    }

    void OnFeedback()
    {
        // On Funplus feedback goes to that SDK's own screen. Other platforms refresh the notice
        // count and open FeedbackPanel.
        if (Global.platform == Platform.Funplus)
        {
            FunPlusDelegate.ShowFeedback();
        }
        else
        {
            EventCenter.Invoke("UpdateNoticeNum", null);

            transform.SetAsFirstSibling();

            StartCoroutine(FeedbackPanel.Show());
        }
    }

    void OnAbout()
    {
        transform.SetAsFirstSibling();

        StartCoroutine(AboutPanel.Show());
    }

    void OnHelp()
    {
        transform.SetAsFirstSibling();

        StartCoroutine(HelpPanel.Show());
    }
    
    public void OnFansPage()
    {
        Utils.ToFansPage();
    }

    /// <summary>
    /// true fades the mask in over this panel, and false hides the whole container instead.
    /// OnChildHide reverses whichever choice was made.
    /// </summary>
    public static void OnChildShow(bool showMask)
    {
        if (mInstance != null)
        {
            if (showMask)
            {
                mInstance.mask.FadeIn();
            }
            else
            {
                mInstance.container.SetActive(false);
            }
        }
    }

    public static void OnChildHide(bool hideMask)
    {
        if (mInstance != null)
        {
            if (hideMask)
            {
                mInstance.mask.FadeOut();
            }
            else
            {             
                mInstance.container.SetActive(true);
            }
        }
    }

    public static bool feedbackNoticeVisible
    {
        get
        {
            return mFeedbackNoticeVisible;
        }
        set
        {
            // Unchanged values return early, so no extra UpdateNoticeNum is raised. On Funplus the
            // value is never changed here.
            if (mFeedbackNoticeVisible == value)
            {
                return;
            }
            if (Global.platform == Platform.Funplus)
            {
                return;
            }

            mFeedbackNoticeVisible = value;

            // The badge on a live panel updates immediately. Without a panel, Awake applies the
            // stored value later.
            if (mInstance != null)
            {
                mInstance.feedbackNotice.SetActive(feedbackNoticeVisible);
            }

            EventCenter.Invoke("UpdateNoticeNum", null);
        }
    }

    public void HideOnVIP()
    {
        Hide();
    }
}
