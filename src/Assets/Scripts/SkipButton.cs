/*
 * Guide skip button, polled each frame during play, that slides in from the right while skipping
 * is allowed and slides out otherwise. Start caches the shown position and an offscreen one.
 * visible tracks the target state, so each change starts a single tween. The component removes
 * itself once skipping is disabled, or when the guide is at step 0 with the button hidden.
 */
using Holoville.HOTween;
using Holoville.HOTween.Core;
using System;
using UnityEngine;

public class SkipButton : MonoBehaviour
{
	public RectTransform button;

	private bool visible;

	private Vector2 showPositon;

	private Vector2 hidePosition;

	/// <summary>
	/// Guide steps where the button stays hidden while the wheel is spinning.
	/// </summary>
	private int[] forbiddenSteps = new int[]
	{
		3,
		8,
		9
	};

	private void Start()
	{
		this.button.gameObject.SetActive(false);
		this.showPositon = this.button.anchoredPosition;
		// The hidden position is shifted right by the button's width.
		this.hidePosition = new Vector2(this.showPositon.x + this.button.sizeDelta.x, this.showPositon.y);
		this.button.anchoredPosition = this.hidePosition;
	}

	private void Update()
	{
		if (Global.gameStatus == GameStatus.Playing)
		{
			if (!NewbieGuide.skipGuideEnabled || (Global.userData.guide == 0 && !this.button.gameObject.activeSelf))
			{
				UnityEngine.Object.Destroy(this);
			}
			else if (Global.camera.status == CameraStatus.Play && Global.userData.guide > GuideStep.Build && Global.userData.guide < GuideStep.FreeEnergy && !Global.isPopup && (Array.IndexOf<int>(this.forbiddenSteps, Global.userData.guide) < 0 || !Wheel.playing))
			{
				if (!this.visible)
				{
					this.visible = true;
					this.button.gameObject.SetActive(true);
					HOTween.Kill(this.button);
					HOTween.To(this.button, Config.MainUITweenDuration, new TweenParms().Prop("anchoredPosition", this.showPositon));
				}
			}
			else if (this.visible)
			{
				this.visible = false;
				// The button stays active while it slides out and is deactivated in
				// OnHideComplete.
				this.button.gameObject.SetActive(true);
				HOTween.Kill(this.button);
				HOTween.To(this.button, Config.MainUITweenDuration, new TweenParms().Prop("anchoredPosition", this.hidePosition).OnComplete(new TweenDelegate.TweenCallback(this.OnHideComplete)));
			}
		}
	}

	private void OnHideComplete()
	{
		this.button.gameObject.SetActive(false);
	}

	public void OnSkip()
	{
		// Taps during the slide-out are ignored.
		if (this.visible)
		{
			base.StartCoroutine(SkipConfirm.Show());
		}
	}
}
