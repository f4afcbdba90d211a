/// <summary>
/// 日志开关：enabled 为 true 时才转给 UnityEngine.Debug
/// </summary>
public static class Debug
{
	/// <summary>
	/// Game code in the global namespace that calls Debug reaches this class, since that namespace
	/// is searched before using UnityEngine. Setting this false drops every message.
	/// </summary>
	public static bool enabled = true;

	public static void Log(object message, UnityEngine.Object context = null)
	{
		if (enabled)
			UnityEngine.Debug.Log(message, context);
	}

	public static void LogWarning(object message, UnityEngine.Object context = null)
	{
		if (enabled)
			UnityEngine.Debug.LogWarning(message, context);
	}

	public static void LogError(object message, UnityEngine.Object context = null)
	{
		if (enabled)
			UnityEngine.Debug.LogError(message, context);
	}
}
