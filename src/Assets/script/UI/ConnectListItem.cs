/*
 * Routes clicks on up to three buttons to the single onConnect callback. The connect button is
 * shown only when IsOasisPlatform is true, and the optional weixin and QQ buttons only when
 * Global.isWeiXin or Global.isQQ is set.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class ConnectListItem : MonoBehaviour {
    public UnityEngine.Events.UnityAction onConnect;
    public Button connectButton;
	public Button weixinButton;
	public Button qqButton;
	
	private void Awake() {
		// connectButton must be assigned, while the other two buttons may be left empty.
		connectButton.gameObject.SetActive(FriendsController.GetInstance().IsOasisPlatform);

        if (weixinButton != null) {
            weixinButton.gameObject.SetActive(Global.isWeiXin);
        }

        if (qqButton != null) {
            qqButton.gameObject.SetActive(Global.isQQ);
        }
    }

    private void OnEnable() {
        // Listeners are added on enable and removed on disable, so an item that is enabled again
        // still has one listener per button.
        connectButton.onClick.AddListener(OnInvite);
        if (weixinButton != null) {
            weixinButton.onClick.AddListener(OnInvite);
        }

        if (qqButton != null) {
            qqButton.onClick.AddListener(OnInvite);
        }
    }

    private void OnDisable() {
        connectButton.onClick.RemoveListener(OnInvite);
        if (weixinButton != null) {
            weixinButton.onClick.RemoveListener(OnInvite);
        }

        if (qqButton != null) {
            qqButton.onClick.RemoveListener(OnInvite);
        }
    }

    private void OnInvite() {
        if (this.onConnect != null) {
            onConnect();
        }
    }
}
