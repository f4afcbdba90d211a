/*
 * ChangeAnimation sets the starting animation, loop and speed, then reinitializes the skeleton so
 * they take effect. WaitForCompletion waits one pass at the current speed: a 1.2 s animation at
 * timeScale 2 waits 0.6 s. It ends at once if the animation isn't found or timeScale isn't
 * positive.
 */
using System.Collections;
using UnityEngine;
using Spine.Unity;

/// <summary>
/// SkeletonGraphic 的扩展：切换动画（startingAnimation 随之改变）、等待当前动画播完一遍
/// </summary>
public static class SpineExtensions
{
	public static void ChangeAnimation(this SkeletonGraphic skeleton, string animationName, bool loop = false, float timeScale = 1f)
	{
		skeleton.startingAnimation = animationName;
		skeleton.startingLoop = loop;
		skeleton.timeScale = timeScale;
		skeleton.Initialize(true);
	}

	public static IEnumerator WaitForCompletion(this SkeletonGraphic skeleton)
	{
		Spine.Animation animation = skeleton.SkeletonData.FindAnimation(skeleton.startingAnimation);
		if (animation != null && skeleton.timeScale > 0)
			yield return new WaitForSeconds(animation.Duration / skeleton.timeScale);
	}
}
