/*
 * Full-screen mask faded through a CanvasGroup: Show activates it and fades alpha to 1, while Hide
 * fades to 0 and deactivates it when done. Any running tween is killed first, so a call made
 * mid-fade starts from the current alpha instead of competing with the earlier tween. Awake makes
 * it start transparent.
 */
using Holoville.HOTween;
using Holoville.HOTween.Core;
using UnityEngine;

public class WheelMask : MonoBehaviour
{
	public static float duration = 0.5f;

	public CanvasGroup canvasGroup;

	private void Awake()
	{
		this.canvasGroup.alpha = 0f;
	}

	public void Show(bool animation)
	{
		HOTween.Kill(this.canvasGroup);
		base.gameObject.SetActive(true);
		if (animation)
		{
			HOTween.To(this.canvasGroup, WheelMask.duration, new TweenParms().Prop("alpha", 1));
		}
		else
		{
			this.canvasGroup.alpha = 1f;
		}
	}

	public void Hide(bool animation)
	{
		HOTween.Kill(this.canvasGroup);
		if (animation)
		{
			HOTween.To(this.canvasGroup, WheelMask.duration, new TweenParms().Prop("alpha", 0).OnComplete(new TweenDelegate.TweenCallback(this.OnHideComplete)));
		}
		else
		{
			this.canvasGroup.alpha = 0f;
			this.OnHideComplete();
		}
	}

	private void OnHideComplete()
	{
		base.gameObject.SetActive(false);
	}
}
