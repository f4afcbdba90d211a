/*
 * Moves a canvas to a plane distance of 3.8 while the camera is in the ToAttack or ToSteal state,
 * and back to its first recorded distance when the camera returns to Play.
 */
using UnityEngine;

public class AdjustPlaneDistance : MonoBehaviour
{
	private Canvas canvas;
	/// <summary>
	/// The value -1 means no distance has been recorded yet; the first call saves the canvas's own
	/// distance.
	/// </summary>
	private float nearPlane = -1;
	private float farPlane = 3.8f;

	private void Awake()
	{
        canvas = GetComponent<Canvas>();
    }

	private void OnEnable()
	{
		EventCenter.AddListener("CameraStatus", OnCameraChanged);
	}

	private void OnDisable()
	{
		EventCenter.RemoveListener("CameraStatus", OnCameraChanged);
	}

	private void OnCameraChanged(object args)
	{
		if(Global.camera.status == CameraStatus.ToAttack ||
		   Global.camera.status == CameraStatus.ToSteal)
		{
			SetWorldCanvasDistance(true);
		}
		else if(Global.camera.status == CameraStatus.Play && canvas.planeDistance == farPlane)                     
		{
			SetWorldCanvasDistance(false);
		}
	}

	public void SetWorldCanvasDistance(bool far)
	{
		if(nearPlane < 0) nearPlane = canvas.planeDistance; 
		canvas.planeDistance = far ? farPlane : nearPlane;
	}
}
