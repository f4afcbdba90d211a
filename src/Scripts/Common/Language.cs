/*
 * Loads a key-to-text table for the current language and applies it, together with per-language
 * font settings, to the Text component on the same object. The static Initialize builds the shared
 * dictionary once. It prefers a copy under persistentDataPath when that copy's stored version
 * matches the build, and otherwise uses the bundled Resources asset; it then reads the Config.Font
 * entries into four parallel arrays. Each component's Awake calls Initialize first, then uses
 * those arrays, indexed by its FontType, to set font, colour, outline, style and line spacing, and
 * finally assigns the looked-up string. Setting CurrentLanguage clears the table and marks it
 * uninitialised, so the next Initialize reloads it.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using System;
using LitJson;

[RequireComponent(typeof(Text)), AddComponentMenu("Aladin/Language")]
public class Language : MonoBehaviour {
	/// <summary>
	/// Values are indexes into the arrays built from Config.Font0, Config.Font1 and so on, so
	/// DefaultFont reads the first entry.
	/// </summary>
	public enum FontType {
		DefaultFont 	= 0,
		LightFont		= 1,
		NumberFont		= 2,
        InputFont		= 3,
		DoNotChange 	= 10,
	}

	public enum TextEffectType {
		None 		= 0,
		Brown 		= 101,
		Green 		= 102,
		Orange 		= 103,
		Blue 		= 104,
		DarkBrown 	= 105,
		Red 		= 106,
		DarkBlue 	= 107,
		PetBlue 	= 108,
		White 		= 109,

		TitleWhite	= 201,
		/// <summary>
		/// These aliases share the numeric values of Green and Orange, so they get the same outline
		/// and the same mapped colour.
		/// </summary>
		bonusClaim	= Green, btnNormal3 = Orange,
		Custom 		= 10000,
	}
	public enum TextColorType{
		Default		= 0,
		Brown 		= 101,
		Green 		= 102,
		Orange 		= 103,
		Black 		= 104,
		DarkBrown 	= 105,
		Red 		= 106,
		DarkBlue 	= 107,
		PetBlue 	= 108,
		Custom 		= 10000,
	}
	/// <summary>
	/// Expected values of the style field in each font entry; Awake compares against them, and any
	/// other string logs an error.
	/// </summary>
	private static class FontSytleType {
		public const string DoNotChange 	= "DoNotChange";
		public const string AlwaysNormal 	= "AlwaysNormal";
		public const string AlwaysBlod 		= "AlwaysBold";
	}

	/// <summary>
	/// fonts, styleTypes, outlineRates and lineSpacingRates are parallel arrays with one slot per
	/// configured font. A null font slot means the default font name was configured, and the Text
	/// keeps its own font.
	/// </summary>
	public static Font[] fonts;
	static string[] styleTypes;
	static float[] outlineRates;
	static float[] lineSpacingRates;

	public string key;
	public FontType font;
	public TextEffectType effect;
	public bool wrap;
	[Tooltip("仅在没有设置字体时有效.")]
	public bool effectEnabled;
	public Color color = Color.black;
	public TextColorType textColor;
	
	private Text text;
	public static string defaultFontName = "Arial";
	/// <summary>
	/// This cache survives language switches, so a font name that was already loaded is reused
	/// rather than loaded again.
	/// </summary>
	private static Dictionary<string, Font> loadedFont = new Dictionary<string, Font> ();

	static string mCurrentLanauage;
	private static Dictionary<string, string> dictionary = new Dictionary<string, string> ();
	/// <summary>
	/// Filled by InitColorMap; it translates an effect into a plain text colour for components
	/// whose font slot is null.
	/// </summary>
	private static Dictionary<TextEffectType,TextColorType> textColorMap = new Dictionary<TextEffectType,TextColorType>();
	static bool isInitialized = false;
	/// <summary>
	/// The value under this key is compared with the build version to decide whether the persisted
	/// text file is still valid.
	/// </summary>
	static string versionKey = "Language.version";

	void Awake() {
		// Initialize must run before the static arrays are read below; after the first call it
		// returns at once.
		Initialize ();
		
		text = gameObject.GetComponent<Text> ();
		float outlineRate = 1;
		int fontIndex = (int)font;
		// An index outside the configured list, such as DoNotChange when fewer than eleven fonts
		// exist, skips all font settings and leaves outlineRate at 1.
		if (fontIndex < fonts.Length && fontIndex >= 0) {
			text.lineSpacing *= lineSpacingRates[fontIndex];

			if (fonts[fontIndex] != null) {
				text.font = fonts[fontIndex];
			} else if (!effectEnabled && effect != TextEffectType.None) {
				if(effect == TextEffectType.Custom){
					// Alpha is forced to 1 so that a custom colour left transparent in the
					// inspector still shows.
					color.a = 1;
					text.color = color;
				}
				else{
					TextColorType textColor;
					if(textColorMap.TryGetValue(effect,out textColor)){
						text.color = GetTextColor(textColor);
					}
					else{
						Debug.LogError("Unknow effect type:" + effect);
					}
				}
				// Clearing the effect stops SetEffect below from also adding an outline for it.
				effect = TextEffectType.None;
			}
				
			switch (styleTypes[fontIndex]) {
			case FontSytleType.AlwaysNormal:
				text.fontStyle = FontStyle.Normal;
				break;
			case FontSytleType.AlwaysBlod:
				text.fontStyle = FontStyle.Bold;
				break;
			case FontSytleType.DoNotChange:
				// Do nothing.
				break;
			default:
				Debug.LogError (styleTypes[fontIndex] + "拼写有误, 请检查语言包.");
				break;
			}

			outlineRate = outlineRates[fontIndex];
		}

		// Custom uses the inspector color; every other value goes through the fixed palette in
		// SetEffect, where None adds nothing.
		if(effect == TextEffectType.Custom){
			SetEffect (gameObject, color, text.fontSize, outlineRate);	
		}
		else{
			SetEffect (gameObject, effect, text.fontSize, outlineRate);
		}

		if (key != null) {
			key = key.Trim();
		}

		if (wrap) {
			text.horizontalOverflow = HorizontalWrapMode.Wrap;
			text.verticalOverflow = VerticalWrapMode.Overflow;
		} else if (!string.IsNullOrEmpty(key)) {
			text.horizontalOverflow = HorizontalWrapMode.Overflow;
			text.verticalOverflow = VerticalWrapMode.Overflow;
		}

		if (!string.IsNullOrEmpty(key)) {
			string t = GetText(key);
			// A value wrapped in a size tag also sets fontSize from the two characters after the
			// prefix, e.g. "<size=24>Hi</size>" gives 24. The tagged string itself is still
			// assigned.
			if (t.StartsWith("<size=") && t.EndsWith("</size>")) {
				int size = Convert.ToInt32(t.Substring(6,2));

				text.fontSize = size;
			}
			text.text = t;
		}
	}

	/// <summary>
	/// Runs once per language; later calls return early until the CurrentLanguage setter resets
	/// isInitialized.
	/// </summary>
	public static void Initialize() {
		if (isInitialized) { return; }
		isInitialized = true;

		Debug.Log ("[Localization]：当前语言为:" + Language.CurrentLanguage);
		string dataPath = System.IO.Path.Combine (UnityEngine.Application.persistentDataPath, "Localization");
		Debug.Log (UnityEngine.Application.persistentDataPath);
		dataPath = System.IO.Path.Combine (dataPath, Language.CurrentLanguage) as string;
		dataPath = System.IO.Path.Combine (dataPath,  "Language.txt");

		// Stays true when no persisted file exists, so the bundled asset is the fallback.
		bool needCopyOut = true;
		if (System.IO.File.Exists (dataPath)) {
			string channelLanguageString = System.IO.File.ReadAllText(dataPath);
			// SpecialLanguage substitutions are applied to the raw text before parsing, and its
			// texts are merged in afterwards, in the same order used for the bundled asset below.
			channelLanguageString = SpecialLanguage.ReplaceTexts(channelLanguageString);
			TextParser.Parse(channelLanguageString, ref dictionary, false);
			Utils.MergeDictionary(dictionary, SpecialLanguage.GetTexts());

			string languageVersion = string.Empty;
			if (!dictionary.ContainsKey(versionKey)) {
				languageVersion = string.Empty;
			} else {
				languageVersion = dictionary[versionKey];
			}
			string curVersion = Utils.GetVersion() + "."+Config.DebugVersion;
			// A file from a different build, or one with no version entry, is deleted and its
			// entries are discarded so the bundled asset replaces them.
			if (languageVersion != curVersion) {
				needCopyOut = true;
				System.IO.File.Delete(dataPath);
				dictionary.Clear();
			} else {
				needCopyOut = false;
			}
		}
		
		if (needCopyOut) {
			TextAsset language = Resources.Load<TextAsset> ("Localization/" + Language.CurrentLanguage + "/Language");
			if (language != null) {
				string textString = SpecialLanguage.ReplaceTexts(language.text);
				TextParser.Parse(textString, ref dictionary, false);
				Utils.MergeDictionary(dictionary, SpecialLanguage.GetTexts());
			} else {
				Debug.LogError ("读取资源失败.");
			}
            Resources.UnloadAsset(language);
			language = null;
		}

		// Each Config.FontN value is a JSON object with name, style, outline and lineSpacing;
		// GetArray stops at the first missing index.
		string[] fonts = Language.GetArray ("Config.Font");
		int fontsCount = fonts.Length;
		Language.fonts = new Font[fontsCount];
		Language.styleTypes = new string[fontsCount];
		Language.outlineRates = new float[fontsCount];
		Language.lineSpacingRates = new float[fontsCount];
		
		for (int i = 0; i < fontsCount; ++i) {
			JsonData fontContent = JsonMapper.ToObject(fonts[i]);
			string fontName = JsonUtils.GetString(fontContent, "name", string.Empty);

			// A cached name is reused without requesting characters again.
			if(loadedFont.ContainsKey(fontName)){
				Language.fonts[i] = loadedFont[fontName];
			}
			else if (fontName == defaultFontName) {
				Language.fonts[i] = null;
			}
			else {
				// The load result is cached even when it is null, so a missing font is not retried
				// and later lookups take the first branch without logging.
				if((Language.fonts[i] = Language.loadedFont[fontName] = Resources.Load<Font> ("Fonts/" + fontName)) == null) {
					Debug.LogError (string.Format ("Font[{0}] doesn't exist.", fontName));
				}
				// Requesting the language's full character set ahead of time puts its glyphs into
				// the font texture before any text is drawn.
				string charList = SupportedLanguages.GetAllChars(CurrentLanguage);
				if(Language.fonts[i] != null && !string.IsNullOrEmpty(charList)){
					Language.fonts[i].RequestCharactersInTexture(charList);
					Debug.Log (fontName + " RequestCharactersInTexture" + Language.fonts[i].material.mainTexture.width +","+ Language.fonts[i].material.mainTexture.height);
				}
			}
			Language.styleTypes[i] = JsonUtils.GetString(fontContent, "style", string.Empty);
			Language.outlineRates[i] = JsonUtils.GetFloat (fontContent, "outline");
			Language.lineSpacingRates[i] = JsonUtils.GetFloat (fontContent, "lineSpacing");
		}
		InitColorMap();
	}

	/// <summary>
	/// A missing key and a key with an empty value both log a warning and return an empty string,
	/// never null.
	/// </summary>
	public static string GetText(string key) {
		string value;
		if (!dictionary.TryGetValue(key, out value) || string.IsNullOrEmpty(value)) {
			Debug.LogWarning("The key \"" + key + "\"doesn't exist or is empty.");
            value = string.Empty;
		}
		// On this platform, the [WX/QQ] token is replaced by one of two names, chosen by whether
		// Global.loginType is 4.
		if (Global.platform == Platform.Tencent) {
			value = value.Replace("[WX/QQ]",Global.loginType == 4?"微信":"QQ");
		}
		return value;
	}

	/// <summary>
	/// Returns true for a present key even when its value is empty; in that case text is the empty
	/// string.
	/// </summary>
	public static bool TryGetText(string key,out string text){
		if(ContainsKey(key)){
			text = GetText(key);
			return true;
		}
		text = null;
		return false;
	}

	/// <summary>
	/// Collects key0, key1 and so on in order and stops at the first gap, so with key0, key1 and
	/// key3 present only two items are returned.
	/// </summary>
	public static string[] GetArray(string key) {
		List<string> list = new List<string> ();
		int index = 0;
		string fullKey = key + index;
		while (ContainsKey(fullKey)) {
			list.Add(GetText(fullKey));
			index++;
			fullKey = key + index;
		}
		return list.ToArray ();
	}

	public static bool ContainsKey(string key){
		return dictionary.ContainsKey (key);
	}

	/// <summary>
	/// Resolution order: the saved User.Language preference; then the device language mapped
	/// through SupportedLanguages.SystemMap, if the result is in SupportedLanguages.List; then a
	/// listed Chinese variant for a Chinese device; then English if listed; then the first listed
	/// language. The result is cached in mCurrentLanauage but is not saved unless the setter is
	/// used.
	/// </summary>
	public static string CurrentLanguage {
		get {
			if (string.IsNullOrEmpty(mCurrentLanauage)) {
				mCurrentLanauage = PlayerPrefs.GetString("User.Language", string.Empty);
				if (string.IsNullOrEmpty(mCurrentLanauage)) {
					SystemLanguage systemLanguage = Application.systemLanguage;
					if(systemLanguage == SystemLanguage.Unknown){
						systemLanguage = NativeInterface.GetSystemLanguage();
					}
					if (!SupportedLanguages.SystemMap.TryGetValue(systemLanguage, out mCurrentLanauage) || Array.IndexOf(SupportedLanguages.List, mCurrentLanauage) < 0) {
						SystemLanguage[] chinese = {SystemLanguage.Chinese,SystemLanguage.ChineseSimplified,SystemLanguage.ChineseTraditional};

						if(Array.IndexOf(chinese,systemLanguage) >= 0) {
							// Variants are tried in the array's order, so a device reporting
							// Traditional Chinese can end up on whichever Chinese variant maps to
							// a listed language first.
							foreach(SystemLanguage currentLanguage in chinese) {
								if (SupportedLanguages.SystemMap.TryGetValue(currentLanguage, out mCurrentLanauage) &&  Array.IndexOf(SupportedLanguages.List, mCurrentLanauage) >= 0) {
									return mCurrentLanauage;
								}
							}
						}
						if(Array.IndexOf(SupportedLanguages.List,"English") >= 0) {
							mCurrentLanauage = "English";
						}
						else {
							mCurrentLanauage = SupportedLanguages.List[0];
						}
					}
				}
			}
            return mCurrentLanauage;
		}
		set {
			// This only resets state: the dictionary is emptied and the next Initialize reloads
			// it, while components that already ran Awake keep their text. The font cache and
			// colour map are left as they are.
			mCurrentLanauage = value;
			isInitialized = false;
			dictionary = new Dictionary<string, string> ();
			PlayerPrefs.SetString("User.Language",mCurrentLanauage);
			PlayerPrefs.Save();
		}
	}

	/// <summary>
	/// Each call adds new components, so calling it twice on one object stacks outlines. None,
	/// Custom and values without a case add nothing. TitleWhite ignores fontSize and rate and uses
	/// fixed offsets plus an extra shadow.
	/// </summary>
	public static void SetEffect(GameObject target, TextEffectType effect ,int fontSize, float rate) {
		switch(effect) {
		case TextEffectType.Brown:
		{
			Outline outLine = target.AddComponent<Outline>();
			outLine.effectColor =  new Color32(185,81,0,255);
			outLine.effectDistance = GetEffectDistance(fontSize, rate);
		}
			break;
		case TextEffectType.Green:
		{
			Outline outLine = target.AddComponent<Outline>();
			outLine.effectColor =  new Color32(70,124,19,255);
			outLine.effectDistance = GetEffectDistance(fontSize, rate);
		}
			break;
		case TextEffectType.Orange:
		{
			Outline outLine = target.AddComponent<Outline>();
			outLine.effectColor =  new Color32(215,106,18,255);
			outLine.effectDistance = GetEffectDistance(fontSize, rate);
		}break;

		case TextEffectType.Blue:
		{
			Outline outLine = target.AddComponent<Outline>();
			outLine.effectColor =  new Color32(26,89,155,255);
			outLine.effectDistance = GetEffectDistance(fontSize, rate);
		}
			break;
		case TextEffectType.DarkBrown:
		{
			Outline outLine = target.AddComponent<Outline>();
			outLine.effectColor =  new Color32(138,91,35,255);
			outLine.effectDistance = GetEffectDistance(fontSize, rate);
		}
			break;
		case TextEffectType.Red:
		{
			Outline outLine = target.AddComponent<Outline>();
			outLine.effectColor =  new Color32(243,81,2,255);
			outLine.effectDistance = GetEffectDistance(fontSize, rate);
		}
			break;
		case TextEffectType.DarkBlue:
		{
			Outline outLine = target.AddComponent<Outline>();
			outLine.effectColor =  new Color32(5,41,81,255);
			outLine.effectDistance = GetEffectDistance(fontSize, rate);
		}
			break;
		case TextEffectType.PetBlue:
		{
			Outline outLine = target.AddComponent<Outline>();
			outLine.effectColor =  new Color32(8,149,180,255);
			outLine.effectDistance = GetEffectDistance(fontSize, rate);
		}
			break;
		case TextEffectType.White:
		{
			Outline outLine = target.AddComponent<Outline>();
			outLine.effectColor =  new Color32(255,255,255,255);
			outLine.effectDistance = GetEffectDistance(fontSize, rate);
		}break;

		case TextEffectType.TitleWhite:
		{
			Outline outLine = target.AddComponent<Outline>();
			outLine.effectColor =  new Color32(255,255,255,255);
			outLine.effectDistance = Vector2.up*2;

			Shadow shadow = target.AddComponent<Shadow>();
			shadow.effectColor = new Color32(123,152,155,98);
			shadow.effectDistance = Vector2.up*-3;
		}break;
		}
	}

	/// <summary>
	/// Default and Custom have no case, so they fall through to the error log and return white.
	/// </summary>
	public Color GetTextColor(TextColorType type){
		switch(type){
		case TextColorType.Brown:
			return new Color32(185,81,0,255);
		case TextColorType.Green:
			return new Color32(70,124,19,255);
		case TextColorType.Orange:
			return new Color32(215,106,18,255);
		case TextColorType.Black:
			return Color.black;
		case TextColorType.DarkBrown:
			return new Color32(138,91,35,255);
		case TextColorType.Red:
			return new Color32(243,81,2,255);
		case TextColorType.DarkBlue:
			return new Color32(90,159,168,255);
		case TextColorType.PetBlue:
			return new Color32(8,149,180,255);
		}
		Debug.LogError("Unkown Text color:" + type);
		return Color.white;
	}

	/// <summary>
	/// Adds an outline in any colour, sized the same way as the palette outlines.
	/// </summary>
	public static void SetEffect(GameObject target, Color color,int fontSize,float rate){
		Vector2 distance = GetEffectDistance(fontSize, rate);

		Outline outLine = target.AddComponent<Outline>();
		outLine.effectColor = color;
		outLine.effectDistance = distance;
	}

	/// <summary>
	/// The offset grows by one unit per 20 points of font size, is held between 1.5 and 4, and is
	/// then scaled by rate. With rate 1: size 30 gives (1.5, 1.5), size 60 gives (3, 3), and size
	/// 100 is clamped to (4, 4).
	/// </summary>
	public static Vector2 GetEffectDistance(int fontSize, float rate) {
		return Vector2.one * Mathf.Clamp(fontSize/20.0f, 1.5f, 4f) * rate;
	}

	/// <summary>
	/// Runs at the end of every Initialize; assigning by index keeps repeated runs from throwing on
	/// keys that already exist.
	/// </summary>
	static void InitColorMap(){
		textColorMap[TextEffectType.None] = TextColorType.Default;
		textColorMap[TextEffectType.Brown] = TextColorType.Brown;
		textColorMap[TextEffectType.Green] = TextColorType.Green;
		textColorMap[TextEffectType.Orange] = TextColorType.Orange;
		textColorMap[TextEffectType.Blue] = TextColorType.Black;
		textColorMap[TextEffectType.DarkBrown] = TextColorType.DarkBrown;
		textColorMap[TextEffectType.Red] = TextColorType.Red;
		textColorMap[TextEffectType.DarkBlue] = TextColorType.DarkBlue;
		textColorMap[TextEffectType.PetBlue] = TextColorType.PetBlue;
	}

}
