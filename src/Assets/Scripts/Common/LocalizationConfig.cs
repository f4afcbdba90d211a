/*
 * Loads the current language's Config text resource into a static dictionary on first use and
 * answers string, int and key-presence lookups from it. The done flag is set before loading, so a
 * failed load is not retried and GetString then logs an error and returns empty for every key.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class LocalizationConfig {

	static bool isInitialized = false;

	static Dictionary<string, string> dictionary = new Dictionary<string, string>();

	public static string GetString(string key) {
		Initialize();
		string value;
		if (!LocalizationConfig.dictionary.TryGetValue(key, out value) || string.IsNullOrEmpty(value)) {
			Debug.LogError("The key \"" + key + "\"doesn't exist or is empty.");
			return string.Empty;
		}
		return value;
	}

	public static int GetInt(string key) {
		return Convert.ToInt32(LocalizationConfig.GetString(key));
	}

	public static bool ContainsKey(string key ) {
		Initialize();
		return LocalizationConfig.dictionary.ContainsKey(key);
	}

	public static void Initialize() {
		if (isInitialized) { return; }
		isInitialized = true;

		TextAsset config = Resources.Load<TextAsset>("Localization/" + Language.CurrentLanguage + "/Config");
		if (config != null) {
			TextParser.Parse(config.text, ref dictionary, false);
		} else {
			Debug.LogError("Load config asset failed.");
		}
        Resources.UnloadAsset(config);
		config = null;
	}

}
