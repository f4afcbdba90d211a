/*
 * Shows a small pop-up tip bar announcing the newest friend or world chat message, and opens the
 * friends window when it is tapped. OnNewMsg only stores the event's Hashtable in _msgInfo. Update
 * polls that field each frame and drives a three-state machine. From None it fills curText and
 * scales the bar in. While OnShow, it either scrolls a newer message in through newText after the
 * minimum show time, or hides the bar once the disappear time passes with nothing new. Popups,
 * island searching, camera moves and logout cut the tip short, and HidePanel always drops any
 * pending message.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Holoville.HOTween;

public class UIChatTip : MonoBehaviour
{
    [SerializeField]
    private RectTransform curRect;
    [SerializeField]
    private Text curText;

    [SerializeField]
    private Text newText;

    [SerializeField]
    private Transform trans;

	/// <summary>
	/// None means hidden and idle, and OnShow means a message is visible and the timers run. Scroll
	/// means a tween is moving between messages; Update has no case for it, so nothing new starts
	/// until the tween's OnComplete returns the state to OnShow.
	/// </summary>
	private TipsStatus _curStatus;


	private bool _isGlobalMsg;


	/// <summary>
	/// Time.time when the visible message was set; both OnShowDuration and DisappearDuration are
	/// measured from it.
	/// </summary>
	private float _onShowTime;


	/// <summary>
	/// Pending message event; null means nothing is queued. Only the latest event is kept, so
	/// several messages arriving inside one display window collapse into one.
	/// </summary>
	private Hashtable _msgInfo;
	/// <summary>
	/// Sender uid of the last personal message shown, used by OnBtnClick to open that private chat.
	/// </summary>
	private int _msgUid;


	private RectTransform _tipRectTrans;


	private Transform _selfTrans;


	private readonly string SuffixOnCut = "...";


	/// <summary>
	/// A message shown at t=10 keeps its place until at least t=11 even if another is queued at
	/// t=10.4.
	/// </summary>
	private readonly float OnShowDuration = 1f;


	/// <summary>
	/// With nothing queued, a message shown at t=10 is hidden after t=12.
	/// </summary>
	private readonly float DisappearDuration = 2f;


	private readonly string MsgTypeKeyGlobal = "global";


	private readonly string MsgTypeKeyUser = "uid";


	/// <summary>
	/// The spawned object's own Awake does all the setup, so the instance is not kept here.
	/// </summary>
	public static IEnumerator Initialize()
	{
		GameAssetRequest request = GameAssets.LoadAsync<GameObject>("ActCenter/UI_ChatTip");
		yield return request;
        GameObject _tipObj = Instantiate(request.asset as GameObject);
	}

    private void Awake()
    {
        _selfTrans = transform;

        EventCenter.AddListener("Logout", OnLogout);
        EventCenter.AddListener("MyFriendNewMsg", OnNewMsg);
        EventCenter.AddListener("CameraStatus", OnCameraChange);

        // The parent canvas width is what SetupMsgForShow measures text against.
        _tipRectTrans = GetComponentInParent<Canvas>().GetComponent<RectTransform>();
        // Starts collapsed so ShowPanel can grow it from zero scale.
        trans.localScale = Vector3.zero;
        trans.gameObject.SetActive(false);
    }

    private void OnDestroy()
    {
        EventCenter.RemoveListener("Logout", OnLogout);
        EventCenter.RemoveListener("MyFriendNewMsg", OnNewMsg);
        EventCenter.RemoveListener("CameraStatus", OnCameraChange);
    }

    private void Update()
    {
        // A popup or island search forces the tip away in any visible state, including mid-scroll.
        if (TipsStatus.None != _curStatus && (Global.isPopup || Global.isFindingNewIsland))
        {
            HidePanel();
            return;
        }

        switch (_curStatus)
        {
            case TipsStatus.None:
                // A queued message is kept, not dropped, until the activity center and its chat
                // button are visible.
                if (null == ActivityCenter.mInstance || !ActivityCenter.mInstance.visible || !ActivityCenter.mInstance.btnChatVisible) break;
                if (null != _msgInfo)
                {
                    ShowMsg();
                    ShowPanel();
                }
                break;
            case TipsStatus.OnShow:
                // A new message replaces the current one only after the current one has been shown
                // for OnShowDuration; until then it stays queued and only the hide timer is
                // checked.
                if (null != _msgInfo && Time.time - _onShowTime >= OnShowDuration)
                {
                    ShowMsg();
                    Scroll();
                }
                else if (Time.time - _onShowTime > DisappearDuration)
                    HidePanel();
                break;
        }
    }

    private void OnLogout(object obj)
    {
        EventCenter.RemoveListener("Logout", OnLogout);
        EventCenter.RemoveListener("MyFriendNewMsg", OnNewMsg);
        EventCenter.RemoveListener("CameraStatus", OnCameraChange);
        MyChatMgr.instance.canShowChatTip = true;

    }

    private bool IsIgnoreNewMsg()
    {
        // Messages are ignored during the pet guide, when chat tips are disabled, during island
        // search, or while the friends window is already open.
        return PetGuide.isGuiding || !MyChatMgr.instance.canShowChatTip || Global.isFindingNewIsland || UIMyFriends.active;
    }

    private void OnNewMsg(object obj)
    {
        if (IsIgnoreNewMsg())
            return;
        if (null == obj)
            return;

        Hashtable htInfo = (Hashtable)obj;
        // Events carrying neither a global nor a uid key are not for this tip.
        if (!htInfo.ContainsKey(MsgTypeKeyGlobal) && !htInfo.ContainsKey(MsgTypeKeyUser))
            return;
        _msgInfo = htInfo;
    }

    private void OnCameraChange(object obj)
    {
        // Nothing happens while the chat button is hidden; otherwise only the island and play
        // camera states keep the tip, and any other status hides it.
        if (!ActivityCenter.mInstance.btnChatVisible)
            return;

        switch (Global.camera.status)
        {
            case CameraStatus.ToIsland:
            case CameraStatus.Island:
            case CameraStatus.ToPlay:
            case CameraStatus.Play:
                break;
            default:
                HidePanel();
                break;
        }
    }

    private void ShowMsg()
    {
        string str = string.Empty;
        // A message counts as global only if the key exists and holds true; otherwise the uid
        // entry is cast to int and remembered in _msgUid.
        _isGlobalMsg = _msgInfo.ContainsKey(MsgTypeKeyGlobal) && (bool)_msgInfo[MsgTypeKeyGlobal];
        bool isVIP = false;
        if (_isGlobalMsg)
            str = ProcessGlobalMsg(ref isVIP);
        else
            str = ProcessPersonalMsg(_msgUid = (int)_msgInfo[MsgTypeKeyUser], ref isVIP);
        this.curRect.anchoredPosition = Vector2.zero;
        // While a message is already showing, the text goes into newText so Scroll can slide it
        // in; from None it goes straight into curText.
        SetupMsgForShow(_curStatus == TipsStatus.OnShow ? newText : curText, str, isVIP);
        _msgInfo = null;
        _onShowTime = Time.time;
    }

    private string ProcessGlobalMsg(ref bool isVip)
    {
        GlobalChatMsg msg = MyChatMgr.instance.GetlastGlobalMsg();
        if (null == msg)
            return string.Empty;
        isVip = msg.isVIP;
        return string.Format("[{0}]{1}: {2}", Language.GetText("UI.MyFriends.world"), msg.nick, msg.msg);
    }

    private string ProcessPersonalMsg(int uid, ref bool isVip)
    {
        ChatMsg msg = MyChatMgr.instance.GetLastPersonalMsg(uid);
        MyFriendData data = MyFriendsMgr.instance.GetFriendByUID(uid);
        // Both the last message and the sender's friend record are needed, and the VIP flag comes
        // from the friend record.
        if (null == msg || null == data)
            return string.Empty;
        isVip = data.isVIP;
        return string.Format("[{0}]{1}: {2}", Language.GetText("UI.MyFriends.freeSpins"), data.nick, msg.msg);
    }

    /// <summary>
    /// 设置文本内容msg，如果显示不下，则考虑截取部分文本，并加上后缀
    /// </summary>
    private void SetupMsgForShow(Text txt, string str, bool isVIP)
    {
        txt.text = str;
        // 超过tipsbar宽度就截取
        float tipBarWidth = _tipRectTrans.sizeDelta.x - 225;
        if (txt.preferredWidth <= tipBarWidth)
            return;

        // The cut point scales the text-element count by the ratio of available to needed width:
        // 40 elements needing 500 units in a 400-unit bar keep 32, then the suffix is added.
        // StringInfo keeps surrogate pairs and combining marks whole.
        StringInfo info = new StringInfo(str);
        int sLen = (int)(info.LengthInTextElements * (tipBarWidth / txt.preferredWidth));
        txt.text = info.SubstringByTextElements(0, sLen) + SuffixOnCut;
      
    }

    private void Scroll()
    {
        // Setting Scroll first keeps Update from starting another message or hiding until the
        // tween finishes.
        _curStatus = TipsStatus.Scroll;

        // Slides curRect up 33 units over 0.2 s. On completion it copies the new text into
        // curText, snaps the rect back and returns the state to OnShow.
        HOTween.To(this.curRect, 0.2f,
            new TweenParms().Prop("anchoredPosition", new Vector2(0, 33f)).OnComplete(() =>
            {
                _curStatus = TipsStatus.OnShow;
                curText.text = newText.text;
                this.curRect.anchoredPosition = Vector2.zero;
            }));
    }

    private void ShowPanel()
    {
        trans.gameObject.SetActive(true);
        _curStatus = TipsStatus.OnShow;
        // Killing running tweens first stops a pending hide tween from deactivating the bar after
        // it is shown again.
        HOTween.Kill(trans);
        HOTween.To(trans, 0.3f, new TweenParms().Ease(EaseType.EaseOutBack).
            Prop("localScale", Vector3.one).OnComplete(() =>
                {
                    trans.localScale = Vector3.one;
                }));
        // Moving the parent to last sibling draws the tip over the other UI under the same parent.
        _selfTrans.parent.SetAsLastSibling();
    }

    private void HidePanel()
    {
        HOTween.Kill(trans);
        HOTween.To(trans, 0.2f, new TweenParms().Prop("localScale", Vector3.zero).Ease(EaseType.Linear).
            OnComplete(() =>
                {
                    trans.gameObject.SetActive(false);
                }));
        // State is reset at once, not on tween completion, so a new tip can start while the bar is
        // still shrinking.
        _curStatus = TipsStatus.None;
        _msgInfo = null;
        _isGlobalMsg = false;
    }

    public void OnBtnClick()
    {
        // Taps count only while a message is steadily shown, not during a scroll or after hiding.
        if (_curStatus != TipsStatus.OnShow)
            return;
        UIMyFriends.showType showType = _isGlobalMsg ? UIMyFriends.showType.globalChat : UIMyFriends.showType.privateChat;
        // For a personal message the chat target is set before the window opens, because the
        // private chat panel reads it.
        if (!_isGlobalMsg) MyChatMgr.instance.SetChatingUID(_msgUid);
        HidePanel();
        CoroutineProxy.Start(UIMyFriends.Show(showType));
    }

    private enum TipsStatus { None, OnShow, Scroll }
}
