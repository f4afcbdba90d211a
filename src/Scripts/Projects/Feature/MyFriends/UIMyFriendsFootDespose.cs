/*
 * Footer of the free-spins panel, with buttons for search and for claiming all spins at once.
 */
using UnityEngine;

public class UIMyFriendsFootDespose : MonoBehaviour {

	[SerializeField] UIMyFriends uiMyFriends;

	Canvas canvas;

	void Awake () {
		canvas = GetComponent<Canvas>();
		canvas.enabled = false;
	}

	public void Show (){
		canvas.enabled = true;
	}

	public void Hide () {
		canvas.enabled = false;
	}

	public void OnBtnSearchClick () {
		uiMyFriends.SpinShowSearch();
	}

	public void OnDisposeAllSpinsClick () {
		// The loading overlay stays up until HandleAll calls back. The panel refreshes only when
		// the callback reports a change.
		Global.loadingActive = true;
		MyFriendsMgr.instance.HandleAll(DisposAllSpins);
	}

	void DisposAllSpins (bool hasChanged) {
		Global.loadingActive = false;
		if (hasChanged) {
			uiMyFriends.SpinOnHandleAll();
		}
	}
}
