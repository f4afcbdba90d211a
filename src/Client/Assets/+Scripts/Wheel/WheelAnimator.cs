/*
 * Drives the wheel's Animator from the camera status, using Show and Hide triggers plus the
 * Visible bool while moving between island and play views.
 */
using UnityEngine;

public class WheelAnimator : MonoBehaviour {
	Animator animator;

	void Awake() {
		animator = GetComponent<Animator>();
	}

	/// <summary>
	/// Subscribes only when a camera and an animator exist, then applies the current status at once
	/// so the animator matches it without waiting for the next change.
	/// </summary>
	void OnEnable() {
		if (Global.camera == null) { // for test
			return;
		}
		if (animator == null) {
			Debug.Log("Animator is null");
			return;
		}

		EventCenter.AddListener("CameraStatus", OnCameraChange);
		OnCameraChange(Global.camera.status);
	}

	void OnDisable() {
		EventCenter.RemoveListener("CameraStatus", OnCameraChange);
	}

	/// <summary>
	/// ToIsland after Play shows with Visible false, and ToPlay after Island or NewIsland hides
	/// with Visible true; these set nothing after other statuses. Play and unlisted statuses show,
	/// and Island hides.
	/// </summary>
	void OnCameraChange(object args) {
		CameraStatus status = (CameraStatus)(int)args;

		switch (status) {
			case CameraStatus.ToIsland:
				if (Global.camera.previousStatus == CameraStatus.Play) {
					animator.SetTrigger("Show");
					animator.SetBool("Visible", false);
				}
				break;
			
			case CameraStatus.ToPlay:
				if (Global.camera.previousStatus == CameraStatus.Island || Global.camera.previousStatus == CameraStatus.NewIsland) {
					animator.SetTrigger("Hide");
					animator.SetBool("Visible", true);
				}
				break;

			case CameraStatus.Play:
				animator.SetTrigger("Show");
				break;
			
			case CameraStatus.Island:
				animator.SetTrigger("Hide");
				break;

			default:
				animator.SetTrigger("Show");
				break;
		}

	}
}
