/*
 * Registers itself as Global.canvas. Its blocksRaycasts toggles the CanvasGroup and shows the
 * modal object whenever input is off.
 */
using UnityEngine;

public class GameCanvas : MonoBehaviour {
	public CanvasLayer content;
	public CanvasLayer popup;
	public CanvasLayer underUI;
	public Canvas world;

	public GameObject modal;

	private CanvasGroup canvasGroup;

	private void Awake() {
	    Global.canvas = this;
		canvasGroup = GetComponent<CanvasGroup>();
		// Input starts on only when Global.locked is false and Global.interactable is true.
		blocksRaycasts = !Global.locked && Global.interactable;
		modal.SetActive(!blocksRaycasts);
	}

	public bool blocksRaycasts {
		get {
			return canvasGroup.blocksRaycasts;
		}
		set {
			if (blocksRaycasts != value) {
				canvasGroup.blocksRaycasts = value;
				modal.SetActive(!value);
			}
		}
	}
}
