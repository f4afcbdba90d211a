/*
 * Chat input footer. Enter first tries the uppercased text as a feedback command. Otherwise it
 * sends to the global room, spending one speaker, or to the current private chat, depending on
 * MyChatMgr's mode and connection flags. The speaker count label refreshes on ChatHornChange
 * events and on Show.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIMyFriendsFootChat : MonoBehaviour {

	[SerializeField] UIMyFriends uiMyFriends;

	[SerializeField] InputField chatInput;
	[SerializeField] GameObject speaker;

	Canvas canvas;

	void Awake () {
		canvas = GetComponent<Canvas>();
		canvas.enabled = false;
		EventCenter.AddListener("ChatHornChange",OnSpeakerNumUpdate);
	}

	void OnDestroy () {
		EventCenter.RemoveListener("ChatHornChange",OnSpeakerNumUpdate);
	}

	void OnSpeakerNumUpdate (object obj) {
		speaker.GetComponentInChildren<Text>(true).text = Global.userData.speaker.ToString();
	}

	public void Show () {
		canvas.enabled = true;
		speaker.SetActive(MyChatMgr.instance.isOnGlobalChating);
		OnSpeakerNumUpdate(null);
	}

	public void Hide () {
		canvas.enabled = false;
	}

	public void OnBtnEnterClick () {
		// Text that runs as a command is cleared and not sent as chat.
		if(FeedbackPanel.Commond.ExcuteCommond(chatInput.text.ToUpper()))
		{
			chatInput.text = string.Empty;
			return;
		}
		// If the connection flag for the current mode is not set, the press does nothing.
		if (MyChatMgr.instance.isOnGlobalChating && MyChatMgr.isChatJoinRoomSucc) {
			// With no speakers left, the buy flow opens instead of sending.
			if (Global.userData.speaker <= 0) {
				QuickBuyProp.BuySpeaker ();
				return;
			}
			if (string.IsNullOrEmpty(chatInput.text.Trim())) {
				TopTip.Show(Language.GetText("UI.MyFriends.chatInput"));
				return;
			}
			Talk2World();
		} else if (!MyChatMgr.instance.isOnGlobalChating && MyChatMgr.isChatLoginSucc) {
			if (string.IsNullOrEmpty(chatInput.text.Trim())) {
				TopTip.Show(Language.GetText("UI.MyFriends.chatInput"));
				return;
			}
			Talk2Person ();
		}
	}

	void Talk2World () {
		if (!MyChatMgr.instance.SendMessageGlobal(chatInput.text)) {
			TopTip.Show(Language.GetText("UI.Chat.sendFail"));
			return;
		}

		chatInput.text = string.Empty;
		// The local speaker count drops only after SendMessageGlobal reports success.
		Global.userData.speaker--;
	}

	void Talk2Person () {
		if (!MyChatMgr.instance.SendMessagePersonal(chatInput.text)) {
			TopTip.Show(Language.GetText("UI.Chat.sendFail"));
			return;
		}

		chatInput.text = string.Empty;
	}

	public void OnBtnSpeakerClick () {
		QuickBuyProp.BuySpeaker();
	}
}
