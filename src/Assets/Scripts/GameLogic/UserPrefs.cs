/*
 * Wraps PlayerPrefs with keys scoped to a user: key "sound" for uid "42" is stored as "sound_42".
 * The uid is read on every call, so values follow whichever user Global.userData holds at that
 * moment.
 */
using UnityEngine;

/// <summary>
/// 按用户区分的 PlayerPrefs：键后加上当前用户的 uid
/// </summary>
public static class UserPrefs
{
	public static int GetInt(string key, int defaultValue = 0)
	{
		return PlayerPrefs.GetInt(GetKey(key), defaultValue);
	}

	public static void SetInt(string key, int value)
	{
		PlayerPrefs.SetInt(GetKey(key), value);
	}

	public static bool HasKey(string key)
	{
		return PlayerPrefs.HasKey(GetKey(key));
	}

	public static void DeleteKey(string key)
	{
		PlayerPrefs.DeleteKey(GetKey(key));
	}

	public static void Save()
	{
		PlayerPrefs.Save();
	}

	static string GetKey(string key)
	{
		return key + "_" + Global.userData.uid;
	}
}
