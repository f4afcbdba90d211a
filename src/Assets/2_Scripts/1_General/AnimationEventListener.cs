/*
 * Logs the call, then sends AnimationEvent to this object and every ancestor.
 */
using UnityEngine;

public class AnimationEventListener : MonoBehaviour {

	public void Listener()
	{
		Debug.Log("Listener called");
		SendMessageUpwards("AnimationEvent");
	}
}
