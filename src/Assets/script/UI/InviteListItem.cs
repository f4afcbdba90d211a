/*
 * Forwards clicks on inviteButton to onInvite, listening only while the object is enabled. A null
 * callback ignores clicks.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class InviteListItem : MonoBehaviour {
	public UnityEngine.Events.UnityAction onInvite;
	public Button inviteButton;

	private void OnEnable() {
		inviteButton.onClick.AddListener(OnInvite);
	}

	private void OnDisable() {
		inviteButton.onClick.RemoveListener(OnInvite);
	}
	
	private void OnInvite() {
		if (this.onInvite != null) {
			onInvite();
		}
	}

}
