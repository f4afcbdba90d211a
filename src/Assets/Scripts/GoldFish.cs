/*
 * Goldfish pet with a fixed id and image pose. It overrides the shared detail-view motion with its
 * own swim-in tween. Its skill reparents it to the camera and slides it into view. DripCoins is a
 * separate finishing step that plays the skill sound, motion and coin effect, then destroys the
 * fish.
 */
using Holoville.HOTween;
using System;
using System.Collections;
using UnityEngine;

public class GoldFish : PetModel
{
	protected override void Awake()
	{
		base.Awake();
		this.id = 1;
		this.imgPos = new Vector3(-1.63f, 0.13f, 1.59f);
		this.imgAngles = Vector3.up * 10.52249f;
		this.imgScale = 0.9265647f;
		this.detailScale = 1.143561f;
	}

	public override IEnumerator PlayUIDetailShowMotion()
	{
		this.PlayUIDetailShowMotion(new Vector3(1.8f, 0.73f, -2f), this.imgPos, 0.427177f, this.detailScale, 1f);
		yield return new WaitForSeconds(1f);
		yield break;
	}

	/// <summary>
	/// Yaw tweens from 310 to imgAngles plus a full turn. With imgAngles.y at 10.52 the fish turns
	/// from 310 to 370.52, about 60 degrees, rather than swinging back 300 degrees the other way.
	/// </summary>
	protected override void PlayUIDetailShowMotion(Vector3 startPos, Vector3 tarPos, float startScale, float tarScale, float duration)
	{
		this.PlaySwimMotion();
		this.animator.speed = 2.5f;
		base.transform.localScale = Vector3.one * startScale;
		base.transform.localPosition = startPos;
		base.transform.localEulerAngles = Vector3.up * 310f;
		HOTween.To(base.transform, duration, new TweenParms().Prop("localScale", Vector3.one * tarScale).Prop("localPosition", tarPos).Prop("localEulerAngles", this.imgAngles + Vector3.up * 360f).Ease(EaseType.Linear).OnComplete(delegate()
		{
			this.PlayIdleMotion();
			// StartCoroutine cannot run on an inactive object, so the click motion is skipped if
			// the view was hidden during the tween.
			if (!base.gameObject.activeInHierarchy)
			{
				return;
			}
			base.StartCoroutine(this.ShowClickMotion());
		}));
	}

	public override IEnumerator UseSkill(Hashtable ht = null)
	{
		// worldPositionStays is true, but ShowTime overwrites world position, rotation and scale
		// right after. From then on the fish moves with the camera.
		base.transform.SetParent(Global.camera.transform, true);
		yield return this.ShowTime();
		yield break;
	}

	public override IEnumerator ShowTime()
	{
		base.transform.position = new Vector3(-3.738f, -1.97569f, -12.1516f);
		base.transform.eulerAngles = new Vector3(351.675f, 76.14328f, 358.2f);
		base.transform.localScale = Vector3.one * 0.555f;
		float duration = 0.5f;
		HOTween.To(base.transform, duration, new TweenParms().Prop("position", new Vector3(-1.10623f, -1.5793f, -12.1513f)));
		yield return new WaitForSeconds(duration);
		yield break;
	}

	public IEnumerator DripCoins()
	{
		AudioPlayer.Play("PetGoldFishSkill.mp3");
		this.PlaySkillMotion();
		GameObject effect = UnityEngine.Object.Instantiate<GameObject>(Pet.GetEffect(1));
		effect.transform.SetParent(base.transform, false);
		yield return new WaitForSeconds(1.667f);
		// After the 1.667 s wait, destruction is delayed another 0.5 s. The effect is parented to
		// the fish, so it is removed with it.
		UnityEngine.Object.Destroy(base.gameObject, 0.5f);
		yield break;
	}
}
