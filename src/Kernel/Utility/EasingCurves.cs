using UnityEngine;

/// <summary>
/// 缓动曲线：value 从 0 到 1 时结果从 start 到 end
/// </summary>
public static class EasingCurves
{
	public static float linear(float start, float end, float value)
	{
		return Mathf.Lerp(start, end, value);
	}

	public static float easeOutQuad(float start, float end, float value)
	{
		end -= start;
		return -end * value * (value - 2) + start;
	}
}
