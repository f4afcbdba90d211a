using UnityEngine;

/// <summary>
/// Restores the object's starting layer each frame if anything changes it.
/// </summary>
public class KeepLayer : MonoBehaviour {

	private int layer;

	private void Awake(){
		layer = this.gameObject.layer;
	}

	private void LateUpdate(){
		if(gameObject.layer != layer){
			gameObject.layer = layer;
		}
	}
}
