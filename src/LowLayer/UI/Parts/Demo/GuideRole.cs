/*
 * Fades in a Spine guide character whenever it is enabled. The first time, it shows at full alpha
 * after one frame, plays animation "1" once and then loops "2". Later enables wait 0.2 s, tween
 * alpha to 1 over 0.5 s and loop "2".
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using Holoville.HOTween;
using Spine.Unity;

[RequireComponent (typeof(SkeletonGraphic))]
public class GuideRole : MonoBehaviour 
{
	private bool firstShow = true;
	private SkeletonGraphic skeleton;
	private void Awake()
	{
		skeleton = GetComponent<SkeletonGraphic>();
	}

	private float mAlpha;
	/// <summary>
	/// HOTween animates this property by name, and the setter pushes each value to the skeleton.
	/// </summary>
	public float alpha{ 
		get { return mAlpha; }
		set {
			mAlpha = value;
			UIUtils.SetAlpha(skeleton, mAlpha);
		}
	}

	private void OnEnable()
	{
        // Stops a fade left from an earlier enable so it does not override the reset to 0.
        HOTween.Kill(this);
		alpha = 0f;
		StartCoroutine(Play());
	}

	IEnumerator Play()
	{
		if(firstShow)
		{
			yield return new WaitForEndOfFrame();
			alpha = 1;
			skeleton.ChangeAnimation("1", false, 1);
			yield return skeleton.WaitForCompletion();
			firstShow=false;
		}
		else
		{
			yield return new WaitForSeconds(0.2f);
			HOTween.To (this, 0.5f, new TweenParms().Prop ("alpha", 1));
		}
		
		yield return new WaitForEndOfFrame();
		skeleton.ChangeAnimation("2", true, 0.85f);
	}
}
