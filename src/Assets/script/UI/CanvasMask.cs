/*
 * Shows or hides the object to follow Global.maskActive at Awake, and at each InternalMaskActive
 * event, whose argument must be a bool.
 */
using UnityEngine;

public class CanvasMask : MonoBehaviour {
	private void Awake() {
		EventCenter.AddListener("InternalMaskActive", OnMaskActive);
		gameObject.SetActive(Global.maskActive);
	}
	private void OnDestroy() {
		EventCenter.RemoveListener("InternalMaskActive", OnMaskActive);
	}
	private void OnMaskActive(object args) {
		bool enabled = (bool)args;
		if (!this) return;
		gameObject.SetActive(enabled);
	}
}
