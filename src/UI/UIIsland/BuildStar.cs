/*
 * Animates a star image that drops from a start point and then hands off to a StarFly event, while
 * counting running effects. The last BuildStar to wake becomes the static instance that
 * effectCount reads and writes.
 */
using UnityEngine;
using System.Collections;
using Holoville.HOTween;

public class BuildStar : MonoBehaviour
{
	private static BuildStar buildStar;
	public static int effectCount
	{
		get{
			// A negative count is clamped to zero, and the clamped value is stored back.
			if (buildStar.effectNum < 0)
				buildStar.effectNum = 0;
			return buildStar.effectNum;
		}
		set{
			buildStar.effectNum = value;
		}
	}
	private int effectNum;
	private Transform img;
	private Transform endPos;
	private float up = 1;
	private float fly = 0.3f;

	void Awake()
	{
		buildStar = this;
		img = transform.GetChild(0);
		img.gameObject.SetActive(false);
	}
	
	public IEnumerator PlayStarEffect(Vector3 startPos, Hashtable ht, float delay = 0)
	{
		effectNum++;
		fly = Global.camera.status == CameraStatus.Island ? 0.5f : 1f;
		yield return new WaitForSeconds(delay);
		
		img.position = startPos;
		img.localScale = Vector3.one;
		img.gameObject.SetActive(true);
		yield return 0;

		AudioPlayer.Play("StarAppear.mp3");
		HOTween.To(img, up, new TweenParms()
		           .Prop("localPosition", img.localPosition + Vector3.down*200)
		           .Ease(EaseType.EaseOutBounce));

		HOTween.To(transform, up, new TweenParms().Prop("position", transform.position + Vector3.right).Ease(EaseType.EaseOutQuart));
		yield return new WaitForSeconds(up);
		
		img.transform.LookAt(Global.camera.transform);
		Rect targetRect = UIUtils.WorldSpaceToUISpace(img.transform as RectTransform, UIMain.uimain.starflyContainer);
		// Listeners receive the star's rect inside the UI star-fly container.
		EventCenter.Invoke("StarFly", targetRect);
		img.gameObject.SetActive(false);

		// ht must hold int values under targetLevel and index. The count drops only while the
		// stored building level is below the target.
		if((int)ht["targetLevel"] > Global.islandData.buildings[(int)ht["index"]]) 
		{
			effectNum --;
			yield break;
		}
	}
}
