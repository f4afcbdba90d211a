/*
 * Evaluates quadratic, cubic and quartic Bézier curves in Bernstein form with u = 1 - t; the
 * weights add up to 1 for any t, e.g. the quadratic at t = 0.5 gives 0.25 p0 + 0.5 p1 + 0.25 p2.
 */
using UnityEngine;

/// <summary>
/// 贝塞尔曲线上参数 t 处的点，t 可以超出 [0, 1]
/// </summary>
public static class Bezier
{
	public static Vector3 GetPoint(Vector3 p0, Vector3 p1, Vector3 p2, float t)
	{
		float u = 1 - t;
		return u * u * p0 + 2 * u * t * p1 + t * t * p2;
	}

	public static Vector3 GetPoint(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
	{
		float u = 1 - t;
		return u * u * u * p0 + 3 * u * u * t * p1 + 3 * u * t * t * p2 + t * t * t * p3;
	}

	public static Vector3 GetPoint(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, Vector3 p4, float t)
	{
		float u = 1 - t;
		return u * u * u * u * p0 + 4 * u * u * u * t * p1 + 6 * u * u * t * t * p2 + 4 * u * t * t * t * p3 + t * t * t * t * p4;
	}
}
