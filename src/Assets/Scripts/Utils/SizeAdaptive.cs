/*
 * Scales the chosen axes by how much wider the screen is than 640:960. A 1536x2048 screen gives
 * 1536·960/(2048·640) = 1.125. A 1080x1920 screen gives 0.84375, so its scale is left unchanged.
 */
using UnityEngine;

/// <summary>
/// 按屏幕宽高比相对设计分辨率 640x960 的比例缩放
/// </summary>
public static class SizeAdaptive
{
	const float designWidth = 640f;
	const float designHeight = 960f;

	/// <summary>
	/// 屏幕比设计分辨率宽时，把选中的轴按比例放大
	/// </summary>
	public static Vector3 Vec3Change(Vector3 scale, bool x, bool y, bool z, bool shrink)
	{
		Vector2 resolution = ScreenAdaptive.GetResolution();
		float rate = resolution.x * designHeight / (resolution.y * designWidth);
		if (rate <= 1)
			return scale;
		if (x) scale.x *= rate;
		if (y) scale.y *= rate;
		if (z) scale.z *= rate;
		return scale;
	}
}
