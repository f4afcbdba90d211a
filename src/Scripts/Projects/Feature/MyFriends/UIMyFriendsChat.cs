/*
 * Renders one chat bubble. Init fills in the sender's nick, head, star level and VIP styling,
 * taking them from the local user, a friend record or a global message. ChangeSize then fits the
 * text box and background to the message and sets the row's layout height. Sizes measured on first
 * use are kept in static fields and shared by every bubble. The failure icon appears when the
 * message status is not success, or later when a ChatRequestFail event carries this bubble's
 * request ID.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Globalization;

public class UIMyFriendsChat : MonoBehaviour {

	[SerializeField] Text text;
	[SerializeField] Text nick;
	[SerializeField] RectTransform rect;
	[SerializeField] HeadImage head;
	[SerializeField] GameObject failIcon;
	[SerializeField] GameObject vipIcon;
    [SerializeField] GameObject lv;
    [SerializeField] Image headBG;
    [SerializeField] Image lvBG;
    [SerializeField] Sprite headNotVIPBG;
    [SerializeField] Sprite headVIPBG;
    [SerializeField] Sprite lvNotVIPBG;
    [SerializeField] Sprite lvVIPBG;

	/// <summary>
	/// Zero means not yet measured. ChangeSize fills it on first use with the padding between the
	/// background and the text box.
	/// </summary>
	static Vector2 backgroundDeltaSize = Vector2.zero;
	static Vector2 textMin;
	static Vector2 textMax;
	/// <summary>
	/// Zero means unset. Awake stores the first instance's nick box width, and later nicks are
	/// trimmed to fit it.
	/// </summary>
	static float nickWidth = 0;
	static Color nickColor = Color.black;

	int uid;
	ulong requestID;

	public int senderID { get { return uid; } }

	void Awake () {
		EventCenter.AddListener( "ChatRequestFail", OnRequestFail);
		if (nickWidth == 0) {
			nickWidth = nick.rectTransform.sizeDelta.x;
		}
	}

	void OnRequestFail(object obj) {
		// The payload is unboxed as ulong, and only the bubble whose request ID matches shows the
		// icon.
		if (requestID != (ulong)obj) {
			return;
		}
		failIcon.SetActive(true);
	}

	public void Init(ChatMsg msg) {
		uid = msg.senderID;
		requestID = msg.requestID;

		if (uid == Global.userData.uid) {
			SetNick(Global.userData.nick, Global.userData.vipStatus == VIPStatus.vip);
			head.SetHead(Global.userData.head,Global.userData.headUrl);
            lv.SetActive(true);
            lv.GetComponentInChildren<Text>().text = Global.userData.stars.ToString();
		} else {
			MyFriendData friendData = MyFriendsMgr.instance.GetFriendByUID(msg.senderID);
			SetNick(friendData.nick, friendData.isVIP);
			head.SetHead(0, friendData.headUrl);
            lv.SetActive(friendData.hasStarInfo);
            if (lv.activeSelf)
            {
                lv.GetComponentInChildren<Text>().text = friendData.star.ToString();
            }
		}

		ChangeSize(msg.msg);

		failIcon.SetActive(!(msg.status == YIM.ErrorCode.Success));
	}

	public void Init(GlobalChatMsg msg) {
		uid = msg.senderID;
		requestID = msg.requestID;

		SetNick(msg.nick, msg.isVIP);
		head.SetHead(0, msg.headUrl);
		ChangeSize(msg.msg);

		failIcon.SetActive(!(msg.status == YIM.ErrorCode.Success));
        lv.SetActive(msg.hasStarInfo);
        if (lv.activeSelf)
        {
            lv.GetComponentInChildren<Text>().text = msg.star.ToString();
        }
	}

	void SetNick (string name, bool isVIP) {
		// Captures the default nick color once, so a reused bubble can drop the VIP color. Black
		// doubles as the unset marker.
		if (nickColor == Color.black) {
			nickColor = nick.color;
		}

		nick.text = name;
		RectTransform nickRect = nick.rectTransform;
		// Cuts the nick at its last space, word by word, until it fits nickWidth or no space
		// remains past the first character. For example, "Big Red Dog" loses " Dog", then " Red".
		// The cut counts text elements, so a surrogate pair or combining mark is not split.
		if (nick.preferredWidth > nickWidth) {
			do {
				int index = nick.text.LastIndexOf(" ", StringComparison.Ordinal);
				if (index <= 0) {
					break;
				}
				StringInfo stringInfo = new StringInfo (nick.text);
				nick.text = stringInfo.SubstringByTextElements (0, new StringInfo (nick.text.Substring (0, index)).LengthInTextElements);
			} while (nick.preferredWidth > nickWidth);
		}
		nickRect.sizeDelta = new Vector2(nick.preferredWidth, nickRect.sizeDelta.y);
		// Only nicks anchored left of their parent are moved, and they go further out when VIP.
		if (nickRect.anchoredPosition.x < 0) {
			nickRect.anchoredPosition = new Vector2(isVIP ? -160 : -125, nickRect.anchoredPosition.y);
		}
		vipIcon.SetActive(isVIP);
        headBG.sprite = isVIP ? headVIPBG : headNotVIPBG;
        lvBG.sprite = isVIP ? lvVIPBG : lvNotVIPBG;
        nick.color = isVIP ? VIPName.vipColor : nickColor;
	}

	void ChangeSize (string msg) {
		// Width is fitted first, with a 10-unit margin and a 264 cap, and height is measured after
		// that width is applied, because wrapping depends on it. For example, a preferred width of
		// 300 becomes 310 and is clamped to 264.
		if (backgroundDeltaSize == Vector2.zero) {
			backgroundDeltaSize = rect.sizeDelta - text.rectTransform.sizeDelta;
			textMin = Vector2.zero;
			textMax = new Vector2(264, int.MaxValue);
		}

		text.text = msg;
		float xSize = Mathf.Clamp(text.preferredWidth + 10, textMin.x, textMax.x);
		Vector2 size = new Vector2(xSize, textMin.y);
		text.rectTransform.sizeDelta = size;
		size.y = Mathf.Clamp(text.preferredHeight + 10, textMin.y, textMax.y);
		text.rectTransform.sizeDelta = size;
		rect.sizeDelta = size + backgroundDeltaSize;

		// Row height is the background height plus 60, and never less than 130.
		GetComponent<LayoutElement>().preferredHeight = Mathf.Max(130, rect.sizeDelta.y + 60);
	}

	public void OnHeadClick() {
		// Head taps open the options popup only in global chat, and only for senders who are not
		// already friends.
		if (UIMyFriends.showingPanel != UIMyFriends.showType.globalChat) {
			return;
		}

		if (MyFriendsMgr.instance.HasFriend(uid)) {
			return;
		}

		UIMyFriendMoreOption.Show(head.transform.position, uid);
		AudioPlayer.Play("UIClick.mp3");
	}

	void OnDestroy () {
		EventCenter.RemoveListener("ChatRequestFail", OnRequestFail);
	}
}
