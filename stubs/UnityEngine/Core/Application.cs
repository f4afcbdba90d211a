// Stands in for Application, Time, Random, Debug and PlayerPrefs: an Android player on this machine, in-memory prefs, fixed frame time.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	/// <summary>
	/// Imitates the engine's core statics in-process. Application reports fixed values and keeps
	/// its data folders under EngineHost.DataRoot. Debug writes to the console and raises the log
	/// events. PlayerPrefs lives in a dictionary that is read lazily from a JSON file and written
	/// to it on Save, with each value carrying an i:, f: or s: type prefix.
	/// </summary>
	public enum RuntimePlatform { OSXEditor = 0, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, WebGLPlayer = 17 }
	public enum SystemLanguage
	{
		Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish, French, German,
		Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian,
		SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown, Hungarian = 18
	}
	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
	public enum LogType { Error, Assert, Warning, Log, Exception }

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public static event LogCallback logMessageReceived, logMessageReceivedThreaded;
		internal static void Reset() { logMessageReceived = logMessageReceivedThreaded = null; targetFrameRate = -1; }
		internal static void Logged(string message, LogType type) { logMessageReceived?.Invoke(message, Environment.StackTrace, type); logMessageReceivedThreaded?.Invoke(message, Environment.StackTrace, type); }

		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static bool isEditor { get { return false; } }
		public static bool isPlaying { get { return true; } }
		public static bool isMobilePlatform { get { return true; } }
		public static string version { get { return "1.3.1"; } }
		public static string bundleIdentifier { get { return "com.Company.ProductName"; } }
		public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
		public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }
		public static int targetFrameRate = -1;
		public static string persistentDataPath { get { return Folder("files"); } }
		public static string streamingAssetsPath { get { return Folder("StreamingAssets"); } }
		public static string dataPath { get { return Folder("data"); } }
		static string Folder(string name) { string p = Path.Combine(EngineHost.DataRoot, name); Directory.CreateDirectory(p); return p; }

		/// <summary>
		/// Only logs the URL, whereas Unity opens it.
		/// </summary>
		public static void OpenURL(string url) { Debug.Log("Application.OpenURL " + url); }
		/// <summary>
		/// Sends OnApplicationQuit but keeps running and saves no PlayerPrefs, unlike Unity, which
		/// exits the player and writes prefs on quit.
		/// </summary>
		public static void Quit()
		{
			Debug.Log("Application.Quit");
			foreach (MonoBehaviour mb in EngineHost.sBehaviours.ToArray()) EngineHost.Message(mb, "OnApplicationQuit");
		}
	}

	public static class Time
	{
		internal static float sLevelLoadTime;
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static int frameCount { get; internal set; }
		public static float timeScale = 1f;
		public static float timeSinceLevelLoad { get { return time - sLevelLoadTime; } }
	}

	public static class Random
	{
		static System.Random sRandom = new System.Random();
		public static void InitState(int seed) { sRandom = new System.Random(seed); }
		public static float value { get { return (float)sRandom.NextDouble(); } }
		public static int Range(int min, int max) { return max <= min ? min : sRandom.Next(min, max); }
		public static float Range(float min, float max) { return min + (max - min) * value; }
		public static Vector2 insideUnitCircle { get { float a = Range(0f, 2f * Mathf.PI), r = Mathf.Sqrt(value); return new Vector2(Mathf.Cos(a) * r, Mathf.Sin(a) * r); } }
		public static Vector3 onUnitSphere { get { float z = Range(-1f, 1f), a = Range(0f, 2f * Mathf.PI), r = Mathf.Sqrt(1f - z * z); return new Vector3(r * Mathf.Cos(a), r * Mathf.Sin(a), z); } }
	}

	public static class Debug
	{
		public static void Log(object message) { Write(message, LogType.Log); }
		/// <summary>
		/// The context is ignored here; Unity uses it to highlight the object in the editor.
		/// </summary>
		public static void Log(object message, Object context) { Write(message, LogType.Log); }
		public static void LogWarning(object message) { Write(message, LogType.Warning); }
		public static void LogWarning(object message, Object context) { Write(message, LogType.Warning); }
		public static void LogError(object message) { Write(message, LogType.Error); }
		public static void LogError(object message, Object context) { Write(message, LogType.Error); }
		public static void LogException(Exception exception) { Write(exception, LogType.Exception); }
		static void Write(object message, LogType type)
		{
			string text = message == null ? "Null" : message.ToString();
			(type == LogType.Log ? Console.Out : Console.Error).WriteLine(type == LogType.Log ? text : type + ": " + text);
			Application.Logged(text, type);
		}
	}

	public static class PlayerPrefs
	{
		static Dictionary<string, object> sPrefs;
		static string File { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }
		static Dictionary<string, object> Prefs
		{
			get
			{
				if (sPrefs != null) return sPrefs;
				sPrefs = new Dictionary<string, object>();
				if (System.IO.File.Exists(File))
					foreach (var kv in JsonSerializer.Deserialize<Dictionary<string, string>>(System.IO.File.ReadAllText(File)))
						sPrefs[kv.Key] = kv.Value[0] == 'i' ? int.Parse(kv.Value.Substring(2)) : kv.Value[0] == 'f' ? float.Parse(kv.Value.Substring(2), CultureInfo.InvariantCulture) : (object)kv.Value.Substring(2);
				return sPrefs;
			}
		}
		internal static void Reset() { sPrefs = new Dictionary<string, object>(); }
		public static bool HasKey(string key) { return Prefs.ContainsKey(key); }
		public static void DeleteKey(string key) { Prefs.Remove(key); }
		public static void DeleteAll() { Prefs.Clear(); }
		public static void Save()
		{
			var d = new Dictionary<string, string>();
			foreach (var kv in Prefs) d[kv.Key] = (kv.Value is int ? "i:" : kv.Value is float ? "f:" : "s:") + Convert.ToString(kv.Value, CultureInfo.InvariantCulture);
			System.IO.File.WriteAllText(File, JsonSerializer.Serialize(d));
		}
		public static void SetInt(string key, int value) { Prefs[key] = value; }
		public static void SetFloat(string key, float value) { Prefs[key] = value; }
		public static void SetString(string key, string value) { Prefs[key] = value; }
		public static int GetInt(string key, int defaultValue = 0) { return Prefs.TryGetValue(key, out object v) && v is int i ? i : defaultValue; }
		public static float GetFloat(string key, float defaultValue = 0f) { return Prefs.TryGetValue(key, out object v) && v is float f ? f : defaultValue; }
		public static string GetString(string key, string defaultValue = "") { return Prefs.TryGetValue(key, out object v) && v is string s ? s : defaultValue; }
	}
}
