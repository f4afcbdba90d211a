/*
 * Singleton panel holding the activity buttons. Initialize must run first to instantiate the
 * panel, cache the icon sprites and load the button prefab. InitData then loads activity data,
 * builds one ActButton per ActData and one ExtButton per ExtData, and broadcasts updateData. After
 * that, LateUpdate slides the panel in or out based on global game state, with the first show
 * playing an intro animation. The ActivitiesUpdate and MyFriendNewMsg events trigger button
 * refreshes by rebroadcasting updateData one frame later.
 */
using System;
using System.Collections;
using Holoville.HOTween;
using UnityEngine;
using UnityEngine.UI;


public class ActivityCenter : MonoBehaviour
{
    /// <summary>
    /// Set by Initialize, and read by ActiveSpread and the data setup.
    /// </summary>
    public static ActivityCenter mInstance;
    public Transform container;
    [SerializeField]
    Transform actList;  //活动列表容器
    [SerializeField]
    Transform extList;  //常驻列表容器
    /// <summary>
    /// Button prefab loaded by Initialize and cloned by InitActList and InitExtList.
    /// </summary>
    GameObject actBtnPre;
    public RuntimeAnimatorController controller;
    [SerializeField]
    ActiveSpread spread;
    [SerializeField]
    GameObject particle;
    [SerializeField]
    Canvas canvas;

    bool mVisible;
    public bool visible { get { return mVisible; } }
    bool isInitialized;
    /// <summary>
    /// The chat ExtButton, recorded by InitExtList.
    /// </summary>
    Transform btnChat;
    /// <summary>
    /// True only when the panel is shown and the chat button has been scaled in.
    /// </summary>
    public bool btnChatVisible { get { return visible && btnChat != null && btnChat.localScale.x > 0; } }

    void Awake ()
    {
        // Starts hidden; LateUpdate shows it once initialization and game state allow.
        Hide();

        EventCenter.AddListener("ActivitiesUpdate", OnNumUpdate);
        EventCenter.AddListener("MyFriendNewMsg", OnChatNewMsg);
        EventCenter.AddListener("Logout", OnLogOut);
    }

    void OnDestroy ()
    {
        EventCenter.RemoveListener("ActivitiesUpdate", OnNumUpdate);
        EventCenter.RemoveListener("MyFriendNewMsg", OnChatNewMsg);
        EventCenter.RemoveListener("Logout", OnLogOut);
    }

    void Start ()
    {
        transform.SetAsLastSibling();
    }

    void OnLogOut (object obj)
    {
        FirstPayModel.canShow = false;
    }

    void OnNumUpdate (object obj)
    {
        StartCoroutine(Wait4UpdateUI(obj));
    }

    void OnChatNewMsg (object obj)
    {
        if (UIMyFriends.active)
            return;

        // Only messages carrying a uid raise the chat red point, and not while the friends panel
        // is open.
        var msg = (Hashtable)obj;
        if (!msg.ContainsKey("uid"))
            return;
        var data = ActivityModule.mInstance.extDatas["chat"];
        data.notice = true;
        OnNumUpdate(null);
    }

    IEnumerator Wait4UpdateUI (object obj)
    {
        // Waits a frame so that state changed in the same frame as the event is in place before
        // every child with an updateData method refreshes.
        yield return null;
        BroadcastMessage("updateData");
    }

    public bool isPlayingInit;
    bool playInitAni = true;
    void LateUpdate()
    {
        // Nothing is toggled before InitData finishes, outside play, or while the guide step is
        // non-zero.
        if (!isInitialized || Global.gameStatus != GameStatus.Playing || Global.userData.guide != 0)
            return;

        // Any blocking condition hides the panel. LateUpdate calls Show or Hide only when
        // visibility changes, so the tweens are not restarted every frame.
        if (!Global.activityVisible || !Global.mainUIVisible || !Global.camera.isPlayOrIsland || UIIslandUpgrade.visible || Global.camera.focusing || Global.isPopup)
        {
            if (mVisible)
                Hide();
        }
        else
        {
            if (!mVisible)
                Show();
        }
    }

    public void Show ()
    {
        // Showing is refused until ActivityModule reports that its data has arrived.
        if (!ActivityModule.isDataBack)
            return;
        canvas.enabled = true;
        HOTween.Kill(container);
        // Only the first show runs InitAni, which clears playInitAni before its first yield; later
        // shows slide back in from the hidden offset.
        if (playInitAni)
        {
            container.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
            StartCoroutine(InitAni());
            mVisible = true;
        }
        else
        {
            HOTween.To(container, Config.MainUITweenDuration,
                new TweenParms().Prop("anchoredPosition", new Vector2(0, 0)));
            mVisible = true;
        }
    }

    public void Hide ()
    {
        HOTween.Kill(container);
        // Hidden means slid 130 units to the right; the canvas is disabled and the spread list
        // collapsed only once that tween completes.
        HOTween.To(container, Config.MainUITweenDuration, new TweenParms().
            Prop("anchoredPosition", new Vector2(130, 0)).
            OnComplete(() =>
            {
                canvas.enabled = false;
                spread.HideListAndShowChat();
            }));
        mVisible = false;
    }

    public static IEnumerator Initialize ()
    {
        var request = GameAssets.LoadAsync<GameObject>("ActCenter/ActivityCenter");
        yield return request;
        var prefab = request.asset as GameObject;
        var go = (GameObject)Instantiate(prefab);
        mInstance = go.GetComponent<ActivityCenter>();
        request = GameAssets.LoadAsync<GameObject>("ActCenter/ActivityAssets");
        yield return request;
        prefab = request.asset as GameObject;
        go = (GameObject)Instantiate(prefab);
        go.transform.SetParent(Global.assets.container);
        // Icon sprites go to Global.assets.activeIcon, which ActBtnBase.ChangeIconAndContent reads
        // by activity id.
        Global.assets.activeIcon = go.GetComponent<ObjectCache>();
        request = GameAssets.LoadAsync<GameObject>("ActCenter/ActButton");
        yield return request;
        mInstance.actBtnPre = request.asset as GameObject;
    }

    public static IEnumerator InitData ()
    {
        // Order matters: data loads first, then both lists, and the broadcast runs only after
        // every button exists. Setting isInitialized last unblocks LateUpdate.
        yield return ActivityModule.LoadDatas();
        yield return mInstance.InitActList();
        yield return mInstance.InitExtList();
        mInstance.BroadcastMessage("updateData");
        mInstance.isInitialized = true;
    }

    IEnumerator InitActList()
    {
        if (ActivityModule.mInstance.actDatas == null)
            yield break;
        foreach (var data in ActivityModule.mInstance.actDatas.Values)
        {
            // One button is created per frame, and each starts at scale zero until the spread list
            // or ExtListActiveAni scales it in.
            var btnGo = ((GameObject)Instantiate(actBtnPre)).gameObject;
            var btn = btnGo.AddComponent<ActButton>();
            btn.transform.SetParent(actList, false);
            btn.Init(data);
            btn.transform.localScale = Vector3.zero;
            yield return null;
        }
    }

    IEnumerator InitExtList()
    {
        if (ActivityModule.mInstance.extDatas == null)
            yield break;
        foreach (var data in ActivityModule.mInstance.extDatas.Values)
        {
            var btnGo = ((GameObject)Instantiate(actBtnPre)).gameObject;
            var btn = btnGo.AddComponent<ExtButton>();
            btn.transform.SetParent(extList, false);
            btn.Init(data);
            btn.transform.localScale = Vector3.zero;
            if (data.id.Equals("chat"))
                btnChat = btn.transform;
            yield return null;
        }
    }

    IEnumerator InitAni ()
    {
        isPlayingInit = true;
        // block btns
        spread.SetExtListActive(false);

        playInitAni = false;
        var trans = container.FindChild ("Icon");
        trans.GetComponent<UIShaker>().enabled = false;
        trans.localScale = Vector3.zero;
        // Waits while login tasks run or while the camera is outside play and island views.
        while (LoginTaskQueue.running || Global.camera.status != CameraStatus.Play && Global.camera.status != CameraStatus.Island)
            yield return null;
        particle.SetActive(true);
        yield return new WaitForSeconds(0.2f);
        // The container's third child is enabled only here, after the particle delay.
        container.GetChild(2).gameObject.SetActive(true);
        var tweener = HOTween.To(trans, 0.2f, new TweenParms().
            Prop("localScale", Vector3.one).
            Ease(EaseType.EaseOutBack));
        yield return tweener.WaitForCompletion();
        trans.GetComponent<UIShaker>().enabled = true;
        // unblock btns
        spread.SetExtListActive(true);

        // Ensures full scale after the EaseOutBack tween, and clearing isPlayingInit re-enables
        // spread clicks.
        trans.localScale = Vector3.one;
        isPlayingInit = false;
    }
}
