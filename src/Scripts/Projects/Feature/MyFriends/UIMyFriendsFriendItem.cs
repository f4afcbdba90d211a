/*
 * One row in the friends list. Init sets it up in free-spins mode, with claim, send and received
 * marks, or in chat-list mode, with the last private message and an unread notice. Button handlers
 * ignore taps while UIMyFriendMoreOption is active. Spin actions go through MyFriendsMgr with the
 * loading overlay raised, and DataChangeCallBack redraws the buttons on success.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class UIMyFriendsFriendItem : MonoBehaviour {

	[SerializeField] Text nick;
	[SerializeField] Text msg;
	[SerializeField] Canvas handleGroup;
	[SerializeField] GameObject notice;
	[SerializeField] GameObject chat;
	[SerializeField] GameObject socket;
	[SerializeField] GameObject get;
	[SerializeField] GameObject send;
	[SerializeField] GameObject hook;
    [SerializeField] GameObject lv;

	[SerializeField] Button bg;
	[SerializeField] HeadImage head;
	[SerializeField] FriendSrcIcon src;

	int uid;
	UIMyFriends.showType type;
	UIMyFriends uiMyFriends;

	void Awake () {
		EventCenter.AddListener("MyFriendNewMsg",OnNewMsg);
	}

	void OnDestroy () {
		EventCenter.RemoveListener("MyFriendNewMsg",OnNewMsg);
	}

	/// <summary>
	/// Only chat-list rows react. A newChat event is left to the list to rebuild, and other events
	/// update only the row whose uid matches.
	/// </summary>
	void OnNewMsg (object obj) {
		if (type != UIMyFriends.showType.chatList) {
			return;
		}

		Hashtable data = (Hashtable)obj;
		if (data.ContainsKey("newChat") && (bool)data["newChat"]) {
			return;
		}

		if (data.ContainsKey("uid")) {
			if ((int)data["uid"] != uid) {
				return;
			}
			notice.SetActive(true);
            ChatMsg chatMsg = MyChatMgr.instance.GetLastPersonalMsg(uid);
            if (chatMsg == null) {
				return;
			}
			
			msg.text = chatMsg.msg;
			// Moves this row's parent to the top of its siblings, so the conversation with the new
			// message is listed first.
			transform.parent.SetAsFirstSibling();
		}
	}

	public void Init (MyFriendData friend, UIMyFriends.showType type, UIMyFriends myFriends) {
		if (friend == null) {
			return;
		}
		uiMyFriends = myFriends;
		this.uid = friend.uid;
		this.type = type;
		nick.text = friend.nick;
		nick.GetComponent<VIPName>().SetVIPStatus(friend.isVIP);

		if (friend.friendType == FriendType.FBandTencent) {
			src.SetIcon();
		}
		src.gameObject.SetActive(friend.friendType == FriendType.FBandTencent);
		head.SetHead(0,friend.headUrl);
        lv.SetActive(friend.hasStarInfo);
        if (lv.activeSelf)
        {
            lv.GetComponentInChildren<Text>().text = friend.star.ToString();
        }
		// Each mode places the nick and toggles handleGroup's canvas. OnHeadClick later reads
		// handleGroup.enabled to tell the modes apart.
		switch (type) {
		case UIMyFriends.showType.freeSpins:
			nick.GetComponent<RectTransform>().anchoredPosition = new Vector2(95, 0);
			msg.gameObject.SetActive(false);
			handleGroup.enabled = true;
			UpdateSpinsComponents();
			notice.SetActive(false);
			bg.interactable = false;
			break;
		case UIMyFriends.showType.chatList:
			nick.GetComponent<RectTransform>().anchoredPosition = new Vector2(110, 15);
			msg.gameObject.SetActive(true);
			ChatMsg lastMsg = MyChatMgr.instance.GetLastPersonalMsg(uid);
			msg.text = lastMsg != null ? lastMsg.msg : "";
			handleGroup.enabled = false;
			chat.SetActive(false);
			notice.SetActive(MyChatMgr.instance.PersonalChatHasNewMsg(uid));
			bg.interactable = true;
			break;
		}
	}

	public void UpdateSpinsComponents () {
		// The chat button shows only for a positive uid.
		HideAllInGroup();
		chat.SetActive(uid > 0);

		MyFriendData data = MyFriendsMgr.instance.GetFriendByUID(uid);
		if (data == null) {
			Debug.LogError("UIMyFriendsFriendItem.UpdateSpinsComponents()\ndon't have friend " + uid);
			return;
		}

		// One state is drawn. Claimable shows get. Sendable shows get and send together. Otherwise
		// it shows an empty socket if nothing was received, or the hook if something was.
		if (data.canClaim) {
			get.SetActive(true);
		} else if (data.canSend) {
			get.SetActive(true);
			send.SetActive(true);
		} else {
			if (!data.received) {
				socket.SetActive(true);
				return;
			}
			hook.SetActive(true);
		}
	}

	void HideAllInGroup () {
		socket.SetActive(false);
		get.SetActive(false);
		send.SetActive(false);
		hook.SetActive(false);
	}

	public void OnBtnChatClick () {
		if (UIMyFriendMoreOption.active) {
			return;
		}

		MyChatMgr.instance.SetChatingUID(uid);
		uiMyFriends.ShowPrivateChat();
		MyChatMgr.instance.ClearPersonalChatNewTag(uid);
	}

	public void OnBtnBGClick () {
		if (UIMyFriendMoreOption.active) {
			return;
		}
		AudioPlayer.Play("UIClick.mp3");
		OnBtnChatClick();
	}

	public void OnBtnClaimClick () {
		if (UIMyFriendMoreOption.active) {
			return;
		}

		// The shared button sends when send is visible, as set by UpdateSpinsComponents. Otherwise
		// it claims, after checking the claim limit and full energy.
		if (send.activeSelf) {
			Global.loadingActive = true;
			MyFriendsMgr.instance.Send1Spin(uid, DataChangeCallBack);
			return;
		}

		if (MyFriendsMgr.instance.spinsClaimed >= MyFriendsMgr.instance.spinsClaimLimit) {
			TopTip.Show(string.Format(Language.GetText("UI.FreeSpins.GetLimit"), MyFriendsMgr.instance.spinsClaimLimit));
			return;
		}

		if (Global.wheelData.energyFull) {
			TopTip.Show(Language.GetText("UI.FreeSpins.Max"));
			return;
		}

		Global.loadingActive = true;
		MyFriendsMgr.instance.Claim1Spin(uid, DataChangeCallBack);
	}

	void DataChangeCallBack (bool succ) {
		if (succ) {
			UpdateSpinsComponents();
		}
		// The overlay is cleared on failure too, but the buttons are redrawn only on success.
		Global.loadingActive = false;
	}

	public void OnHeadClick () {
		// Only free-spins rows of positive uids whose friend is not FBandTencent open the options
		// popup.
		if (uid <= 0 || !handleGroup.enabled || UIMyFriendMoreOption.active) {
			return;
		}
		
		MyFriendData friend = MyFriendsMgr.instance.GetFriendByUID(uid);
		if (friend == null || friend.friendType == FriendType.FBandTencent) {
			return;
		}

		UIMyFriendMoreOption.Show(notice.transform.position, uid);
	}
}
