/*
 * One friend-request row showing nick, head, star count and VIP styling. It has an accept button
 * while the request is unmanaged and an accepted mark once accepted.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIMyFriendsRelationItem : MonoBehaviour {

	[SerializeField] Text nick;
	[SerializeField] GameObject btn;
	[SerializeField] GameObject accept;
    [SerializeField] HeadImage head;
    [SerializeField] Text lv;

    RelationData data;

	public void Init (RelationData data) {
		this.data = data;
		nick.text = data.nick;

		nick.GetComponent<VIPName>().SetVIPStatus(data.isVIP);
		
		btn.SetActive(data.status == RelationData.inviteStatus.notManage);
		accept.SetActive(data.status == RelationData.inviteStatus.accept);
        head.SetHead(0,data.headUrl);
        lv.text = data.star.ToString();
		
	}

	public void OnBtnclick () {
		// On success, Init reruns with the same data object, so the buttons are redrawn from its
		// current status.
		Global.loadingActive = true;
		MyFriendsMgr.instance.Accept(data.uid, AcceptCallBack);
	}

	void AcceptCallBack (bool succ) {
		Global.loadingActive = false;
		if (succ) {
			Init (data);
		}
	}

	public void OnBGClick() {
		// Only accepted relations open a private chat with that uid.
		if (data.status == RelationData.inviteStatus.accept) {
			MyChatMgr.instance.SetChatingUID(data.uid);
			GetComponentInParent<UIMyFriends>().ShowPrivateChat();
		}
	}
}
