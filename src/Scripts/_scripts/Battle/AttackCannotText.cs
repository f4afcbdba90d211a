/*
 * Shows or hides this object, and on show pops it from half size to full with an overshooting
 * half-second tween.
 */
using UnityEngine;
using Holoville.HOTween;

public class AttackCannotText : MonoBehaviour {

	public void SetActive(bool isShow)
	{
		gameObject.SetActive(isShow);

		if(isShow)
		{
			transform.localScale = Vector3.one * 0.5f;
			HOTween.To(transform, 0.5f, new TweenParms().Prop("localScale", Vector3.one).Ease(EaseType.EaseOutBack));
		}
	}
}
