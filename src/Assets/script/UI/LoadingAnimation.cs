/*
 * On each enable, hides the Spine graphic until the frame ends, then plays "chuchang" once and
 * loops "loop" after it. The playing flag is true until the intro animation finishes.
 */
using UnityEngine;
using System.Collections;
using Spine.Unity;
using UnityEngine.UI;

[RequireComponent(typeof(SkeletonGraphic))]
public class LoadingAnimation : MonoBehaviour {

    private SkeletonGraphic skeleton;

    private bool mPlaying;

	private void Awake () {
        skeleton = GetComponent<SkeletonGraphic>();
	}	

    private void OnEnable() {
        UIUtils.SetAlpha(skeleton, 0);
        StartCoroutine(Play());
    }

    private IEnumerator Play() {
        mPlaying = true;
        yield return new WaitForEndOfFrame();
        UIUtils.SetAlpha(skeleton, 1);
        skeleton.ChangeAnimation("chuchang");
        yield return skeleton.WaitForCompletion();
        skeleton.ChangeAnimation("loop", true);
        mPlaying = false;
    }

    public bool playing { get { return mPlaying; } }
}
