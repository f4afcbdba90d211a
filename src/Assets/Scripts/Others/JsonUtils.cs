/*
 * Reads typed values out of LitJson data and falls back to a default when a node is null, is not
 * an object or lacks the key. Each GetX checks for an object that contains the key, then hands the
 * child to the matching ToX. Each ToX reads the value directly when the stored type matches, and
 * otherwise parses the node's string form. When parsing fails, the numeric converters log an error
 * and return 0. Null input gives zero, false, null or an empty array.
 */
using LitJson;
using UnityEngine;

public class JsonUtils
{
	#region Util

	/// <summary>
	/// Non-int nodes are parsed from their text, so a JSON string "42" gives 42; unparsable text
	/// logs and returns 0, because TryParse leaves i at 0 when it fails.
	/// </summary>
	public static int ToInt(JsonData json)
	{
		if (json == null) {
			return 0;
		} else if (json.IsInt) {
			return (int)json;
		} else {
			var str = json.ToString();
			int i = 0;
			if (string.IsNullOrEmpty (str)) {
				Debug.LogError("Parse long fail. Json is empty.");
			}
			else if (!int.TryParse(str, out i)) {
				Debug.LogError("Parse int fail.:" + str);
			}
			return i;
		}
	}

	/// <summary>
	/// defaultValue covers only a missing key or non-object json; a present but unparsable value
	/// still returns 0.
	/// </summary>
	public static int GetInt(JsonData json, string key, int defaultValue = 0)
	{
		if (json == null) {
			return defaultValue;
		}

		if (json.GetJsonType() == JsonType.Object && json.Keys.Contains(key)) {
			return ToInt (json [key]);
		}
		else {
			return defaultValue;
		}
	}

	/// <summary>
	/// An int-typed node is not IsLong, so it takes the string path, where "5" parses to 5.
	/// </summary>
	public static long ToLong(JsonData json)
	{
		if (json == null) {
			return 0;
		}
		else if (json.IsLong) {
			return (long)json;
		} else {
			var l = 0L;
			var str = json.ToString();
			if (string.IsNullOrEmpty(str)) {
				Debug.LogError("Parse long fail. Json is empty.");
			}
			else if (!long.TryParse(str, out l)) {
				// Falls back to double parsing and truncates toward zero: "2.9" gives 2 and
				// "1.5E3" gives 1500.
				var d = 0.0;
				if (double.TryParse(str, out d)) {
					l = (long)d;
				}
				else {
					Debug.LogError("Parse long fail.: " + json.ToString ());
				}
			}
			return l;
		}
	}

	public static long GetLong(JsonData json, string key, long defaultValue = 0)
	{
		if (json == null) {
			return defaultValue;
		}
		if (json.GetJsonType() == JsonType.Object && json.Keys.Contains(key)) {
			return ToLong (json [key]);
		} else {
			return defaultValue;
		}
	}

	public static string ToString(JsonData json)
	{
		if (json == null) {
			return null;
		} else {
			return json.ToString ();
		}
	}

	public static string GetString(JsonData json, string key, string defaultValue = "")
	{
		if (json == null) {
			return defaultValue;
		}
		if (json.GetJsonType() == JsonType.Object && json.Keys.Contains(key)) {
			return ToString (json [key]);
		} else {
			return defaultValue;
		}
	}

	/// <summary>
	/// Non-boolean nodes compare their lowercased text with "true", so the string "True" is true
	/// and the number 1 is false.
	/// </summary>
	public static bool ToBool(JsonData json)
	{
		if (json == null) {
			return false;
		} else if (json.IsBoolean) {
				return (bool)json;
		} else {
			return ToString (json).ToLower () == "true";
		}
	}

	public static bool GetBool(JsonData json, string key, bool defaultvalue = false)
	{
		if (json == null) {
			return defaultvalue;
		}
		if (json.GetJsonType() == JsonType.Object && json.Keys.Contains(key)) {
			return ToBool (json [key]);
		} else {
			return defaultvalue;
		}
	}

	/// <summary>
	/// Int nodes are widened directly; long and string nodes go through their text, so "2.5" gives
	/// 2.5 and unparsable text logs and yields 0.
	/// </summary>
	public static double ToDouble (JsonData json)
	{
		if (json == null) {
			return 0;
		} else if (json.IsDouble) {
			return (double)json;
		} else if (json.IsInt) {
			return System.Convert.ToDouble ((int)json);
		} else {
			double d = 0;
			string str = json.ToString ();

			if (string.IsNullOrEmpty (str)) {
				Debug.LogError("Parse long fail. Json is empty.");
			}

			if (!double.TryParse (str, out d)) {
				Debug.LogError ("Double parse fail.: " + str);
			}

			return d;
		}
	}

	public static double GetDouble(JsonData json, string key, double defaultValue = 0)
	{
		if (json == null) {
			return defaultValue;
		}

		if (json.GetJsonType() == JsonType.Object && json.Keys.Contains(key)) {
			return ToDouble (json [key]);
		} else {
			return defaultValue;
		}
	}

	/// <summary>
	/// Narrows the double result, so digits beyond float precision are lost.
	/// </summary>
	public static float ToFloat (JsonData json)
	{
		return (float)ToDouble (json);
	}

	public static float GetFloat(JsonData json, string key, float defaultValue = 0)
	{
		if (json == null) {
			return defaultValue;
		}

		if (json.GetJsonType() == JsonType.Object && json.Keys.Contains(key)) {
			return ToFloat (json [key]);
		} else {
			return defaultValue;
		}
	}

	/// <summary>
	/// Fills a new array with the node's elements in order; a non-array node logs a warning and
	/// yields an empty array, so callers can iterate the result without a null check.
	/// </summary>
	public static JsonData[] ToArray(JsonData json)
	{
		if (json == null) {
			return new JsonData[0];
		}

		if (!json.IsArray) {
			Debug.LogWarning("This json is not a array.");
			return new JsonData[0];
		}

		var array = new JsonData[json.Count];
		for (int i = 0; i < json.Count; i++) {
			array[i] = json[i];
		}

		return array;
	}

	public static JsonData[] GetArray(JsonData json, string key)
	{
		if (json == null) {
			return new JsonData[0];
		}
		
		if (json.GetJsonType() == JsonType.Object && json.Keys.Contains(key)) {
			return ToArray (json [key]);
		} else {
			return new JsonData[0];
		}
	}

    /// <summary>
    /// Unlike the other getters, this returns null rather than a default when the key is absent.
    /// </summary>
    public static JsonData GetJson(JsonData json, string key)
    {
        if (json == null)
        {
            return null;
        }

        if (json.GetJsonType() == JsonType.Object && json.Keys.Contains(key))
        {
            return json[key];
        }
        else
        {
            return null;
        }
    }

	#endregion Util
}
