/*
 * Each frame while the game is playing, decides whether the wheel button is held by raycasting the
 * mouse from the game camera, and counts a press only if it also began on the button. It sets the
 * animator's press and enabled flags. With energy left and the wheel idle, a press asks a parent
 * object to spin. With zero energy, a press reports the shortage to the root Wheel. The shared
 * `time` field spaces an idle hint particle about 5 s apart, and Play resets it.
 */
using UnityEngine;

public class WheelButton : MonoBehaviour
{
	public GameObject holdParticle;

	public GameObject playParticle;

	public Animator btnAnimator;

	private RaycastHit objHit;

	private float time;

	private bool DownPositionInBtn;

	private void Awake()
	{
		playParticle.gameObject.SetActive(false);
		holdParticle.gameObject.SetActive(false);
		NewbieGuide.SetClickTarget("Wheel", base.transform, 1.5f);
		time = Time.time;
		// Global setting: from here on, every physics query ignores trigger colliders, not just
		// this button's raycast.
		Physics.queriesHitTriggers = false;
	}

	private void Update()
	{
		if (Global.gameStatus != GameStatus.Playing)
		{
			return;
		}
		bool btnEnabled = false;
		bool pressed = false;
		if (Global.wheelButtonEnabled && NewbieGuide.wheelButtonEnabled)
		{
			if (Input.GetMouseButton(0))
			{
				Ray ray = Global.camera.cameraComponent.ScreenPointToRay(Input.mousePosition);
				bool hit = Physics.Raycast(ray, out objHit, 10f);
				// The in-button flag is latched only on the frame the mouse goes down, so dragging
				// onto the button after pressing elsewhere never counts as a press.
				if (Input.GetMouseButtonDown(0))
				{
					if (hit && objHit.collider.transform == btnAnimator.transform)
					{
						DownPositionInBtn = true;
					}
					else
					{
						DownPositionInBtn = false;
					}
				}
				if (hit && objHit.collider.transform == btnAnimator.transform && DownPositionInBtn)
				{
					pressed = true;
				}
			}
			btnEnabled = Global.wheelData.energy > 0 && !Wheel.playing;
			if (Global.wheelData.energy == 0 && !Wheel.playing && pressed)
			{
				if (Global.userData.guide == 0)
				{
					// The energy shop opens only at guide step 0; the root Wheel is told about the
					// shortage at every step.
					ShortCutManager.Show(ShopType.Energy);
				}
				base.transform.root.GetComponent<Wheel>().EnergyNotEnough();
			}
		}
		btnAnimator.SetBool("OnClick", pressed);
		btnAnimator.SetBool("BtnEnable", btnEnabled);
		if (btnEnabled && pressed)
		{
			Play();
		}
		// Idle hint: deactivating then reactivating restarts the particle. With `time` reset here
		// or in Play at t=10, it shows again near t=15 and hides near t=16.2.
		if (btnEnabled && !pressed && Time.time - time > 5f && Global.camera.status == CameraStatus.Play)
		{
			holdParticle.gameObject.SetActive(false);
			if (Global.camera.status == CameraStatus.Play && DeviceQuality.level != DeviceQuality.Level.Low)
			{
				holdParticle.gameObject.SetActive(true);
			}
			time = Time.time;
		}
		if (Time.time - time > 1.2f)
		{
			holdParticle.gameObject.SetActive(false);
		}
	}

	private void TopToDownAudio()
	{
		AudioPlayer.Play("ButtonDown.mp3");
	}

	private void TopToMidAudio()
	{
		AudioPlayer.Play("WheelButtonPressFail.mp3");
	}

	private void DownToTopAudio()
	{
		AudioPlayer.Play("ButtonUp.mp3");
	}

	private void Play()
	{
		SendMessageUpwards("PlayWheel");
		playParticle.gameObject.SetActive(false);
		if (DeviceQuality.level != DeviceQuality.Level.Low)
		{
			playParticle.gameObject.SetActive(true);
		}
		time = Time.time;
	}
}
