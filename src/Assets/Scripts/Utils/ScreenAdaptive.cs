using UnityEngine;

public static class ScreenAdaptive
{
	/// <summary>
	/// 当前屏幕分辨率（宽, 高）
	/// </summary>
	public static Vector2 GetResolution()
	{
		return new Vector2(Screen.width, Screen.height);
	}
}
