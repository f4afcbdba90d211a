/*
 * Publishes this object's Camera as Global.uiCamera when it awakes.
 */
using UnityEngine;

public class GUICamera : MonoBehaviour 
{
	private Camera mCamera;

	private void Awake()
	{
		mCamera = GetComponent<Camera>();
		Global.uiCamera = mCamera;
	}
}
