/*
 * Reparents the object on Awake, first under one of three layers of the shared game canvas and
 * then under that layer's adaptive, match-height or match-width child. It also moves the object on
 * or off the UI layer. If Global.canvas is missing it only returns, logging an error for root
 * objects or outside the editor unless the game status is Unloaded.
 */
using UnityEngine;

public class CanvasLayout : MonoBehaviour {

	public enum Layer {
		Content,
		Popup,
		UnderUI
	}

	public enum MatchMode {
		Adaptive,
		MatchHeight,
		MatchWidth
	}

	public Layer layer;
	public MatchMode matchMode;
	[HideInInspector]
	public bool worldPositionStays;
	[HideInInspector]
	public bool dontMatchWidthForWebGL = true;

	private void Awake() {
		if (Global.canvas == null) {
			if (!Utils.IsUnityEditor() || transform.parent == null) {
				if (Global.gameStatus != GameStatus.Unloaded) {
					Debug.LogError(string.Format("Global.canvas is null. Game status: {0} GameObject: {1}", Global.gameStatus, gameObject.name));
				}
			}
			return;
		}

		CanvasLayer parent;

		switch (layer) {
			case Layer.Content:
				parent = Global.canvas.content;
				break;
			case Layer.Popup:
				parent = Global.canvas.popup;
				break;
			case Layer.UnderUI:
				parent = Global.canvas.underUI;
				break;
			default:
				parent = Global.canvas.content;
				break;
		}

		int uiLayer = LayerMask.NameToLayer("UI");
		// Content and Popup objects are put on the UI layer. UnderUI objects leave it for layer 0,
		// and an UnderUI object already on another layer keeps it.
		if (this.layer != Layer.UnderUI) {
			if (gameObject.layer != uiLayer) {
				gameObject.layer = uiLayer;
			}
		}
		else if (gameObject.layer == uiLayer) {
			gameObject.layer = 0;
		}

		// On WebGL, MatchWidth is rewritten to MatchHeight while the flag is set, which is its
		// default. The field itself is changed.
		if (Utils.IsWebGL() && matchMode == MatchMode.MatchWidth && dontMatchWidthForWebGL) {
			matchMode = MatchMode.MatchHeight;
		}

		RectTransform canvasLayer;

		switch (matchMode) {
			case MatchMode.Adaptive:
				canvasLayer = parent.adaptive;
				break;
			case MatchMode.MatchHeight:
				canvasLayer = parent.matchHeight;
				break;
			case MatchMode.MatchWidth:
				canvasLayer = parent.matchWidth;
				break;
			default:
				canvasLayer = parent.adaptive;
				break;
		}

		transform.SetParent(canvasLayer, worldPositionStays);
	}
}
