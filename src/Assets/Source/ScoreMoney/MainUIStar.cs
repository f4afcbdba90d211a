/*
 * Shows the player's star count, updating on each StarChanged event; the text is not set until the
 * first event arrives.
 */
using UnityEngine;
using UnityEngine.UI;

public class MainUIStar : MonoBehaviour {

	private Text text;

	private void Start() {
		text = GetComponent<Text>();
		EventCenter.AddListener("StarChanged", OnStarChanged);
	}

	private void OnStarChanged(object args) {
		text.text = Global.userData.stars.ToString();
	}

	private void OnDestroy() {
		EventCenter.RemoveListener("StarChanged", OnStarChanged);
	}
}
