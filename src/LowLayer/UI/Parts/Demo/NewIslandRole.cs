/*
 * Each time it is enabled, hides the skeleton, waits 0.2 s and one frame, shows it, plays "out"
 * once and then loops "loop".
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using Spine.Unity;

[RequireComponent (typeof(SkeletonGraphic))]
public class NewIslandRole : MonoBehaviour {
    private SkeletonGraphic skeleton;

    private void Awake()
    {
        skeleton = GetComponent<SkeletonGraphic>();
    }

    private void OnEnable()
    {
        UIUtils.SetAlpha(skeleton, 0);
        StartCoroutine(Play());
    }

    IEnumerator Play()
    {
        yield return new WaitForSeconds(0.2f);
        yield return new WaitForEndOfFrame();

        UIUtils.SetAlpha(skeleton, 1);
        skeleton.ChangeAnimation("out", false, 0.9f);
        yield return skeleton.WaitForCompletion();
        skeleton.ChangeAnimation("loop", true, 0.7f);
    }
}
