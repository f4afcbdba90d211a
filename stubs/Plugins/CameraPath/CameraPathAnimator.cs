// Stands in for Camera Path Animator's CameraPathAnimator: moves no camera; a path played lasts one second.
using UnityEngine;

public class CameraPathAnimator : MonoBehaviour
{
	float mEndTime = float.MinValue;

	public bool isPlaying { get { return Time.time < mEndTime; } }

	public void Play() { mEndTime = Time.time + 1f; }
	public void Stop() { mEndTime = float.MinValue; }
}
