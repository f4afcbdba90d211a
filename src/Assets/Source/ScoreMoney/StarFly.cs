/*
 * Moves a star over 0.8 s toward StarGain.worldPosition, re-read every frame so the end point
 * follows it. Lerp clamps the final step that overshoots the duration. After landing, the star
 * lowers activeCount, resumes the user's stars and destroys itself.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// 从建筑飞到星星计数的星星
/// </summary>
public class StarFly : MonoBehaviour {

	/// <summary>
	/// 正在飞的星星数，StarGain在飞行时更新终点位置。
	/// </summary>
	public static int activeCount { get; set; }

	const float duration = 0.8f;

	public IEnumerator Fly(Vector3 startPosition) {
		activeCount++;
		transform.position = startPosition;
		float time = 0;
		while(time < duration) {
			yield return null;
			time += Time.deltaTime;
			transform.position = Vector3.Lerp(startPosition, StarGain.worldPosition, time / duration);
		}
		activeCount--;
		Global.userData.ResumeStars();
		Destroy(gameObject);
	}
}
