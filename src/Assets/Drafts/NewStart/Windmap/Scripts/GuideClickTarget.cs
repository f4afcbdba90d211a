/*
 * Holds a transform to point at, a local-space offset added before conversion to world space, and
 * a scale for the pointer content.
 */
using UnityEngine;

public class GuideClickTarget 
{
	public Transform transform;

	public Vector3 localOffset;

	public float scale = 1f;

	public GuideClickTarget(Transform transform, float scale = 1, Vector3 localOffset = default(Vector3))
	{
		this.transform = transform;
		this.scale = scale;
		this.localOffset = localOffset;
	}
}
