/*
 * Applies one playback speed to every clip state of every child Animation at Start, then removes
 * itself. Clips added after Start keep their own speed.
 */
using UnityEngine;

[AddComponentMenu("Aladin/AnimationSpeed")]
public class AnimationSpeed : MonoBehaviour
{
    public float speed = 1.0f;

	void Start () {
        if (speed != 1f)
        {
            Animation[] animations = GetComponentsInChildren<Animation>();
            foreach (Animation animation in animations)
            {
                foreach (AnimationState ani in animation)
                {
                    ani.speed = speed;
                }
            }
        }
        Destroy(this);
	}
}
