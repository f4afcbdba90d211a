/*
 * Moves this object under the singleton canvas on Awake, keeping its local layout.
 */
using UnityEngine;

public class GlobalCanvasLayout : MonoBehaviour {

	private void Awake() {
		transform.SetParent(CanvasSingleton.GetCanvas().transform, false);
	}
	
}
