/*
 * Rotates in local space each frame; (0, 90, 0) turns a quarter circle per second.
 */
using UnityEngine;

/// <summary>
/// 按角速度（度/秒）自转
/// </summary>
public class Autorotation : MonoBehaviour
{
	public Vector3 eulerAnglesVelocity { get; set; }

	void Update()
	{
		if (eulerAnglesVelocity != Vector3.zero)
			transform.Rotate(eulerAnglesVelocity * Time.deltaTime, Space.Self);
	}
}
