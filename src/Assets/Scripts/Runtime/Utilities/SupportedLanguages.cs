/*
 * Lists language identifiers and maps them to server locale codes and from Unity SystemLanguage
 * values. A static constructor runs on first use of the class. It picks List from Global.platform
 * and fills ServerMap and SystemMap. GetAllChars builds a language's character set from an ASCII
 * base plus per-language extras.
 */
using UnityEngine;
using System.Collections.Generic;

public static class SupportedLanguages
{
	/// <summary>
	/// Each identifier is a plain string equal to its constant name, so it works as a dictionary
	/// key and a switch label.
	/// </summary>
	public const string English = "English";
	public const string Chinese = "Chinese";
	public const string ChineseTraditional = "ChineseTraditional";
	public const string Dutch = "Dutch";
	public const string German = "German";
	public const string French = "French";
	public const string Indonesian = "Indonesian";
	public const string Italian = "Italian";
	public const string Japanese = "Japanese";
	public const string Korean = "Korean";
	public const string KoreanEA = "KoreanEA";
	public const string Norwegian = "Norwegian";
	public const string Polish = "Polish";
	public const string Portuguese = "Portuguese";
	public const string Russian = "Russian";
	public const string Spanish = "Spanish";
	public const string Swedish = "Swedish";
	public const string Thai = "Thai";
	public const string Turkish = "Turkish";
	public const string Vietnamese = "Vietnamese";

	/// <summary>
	/// These are the per-platform language arrays. The constructor stores one array's reference in
	/// List, so editing List's elements also edits that array.
	/// </summary>
	public static string[] AladinList = new []
	{
		English
	};

	public static string[] OasisList = new []
	{
		English, ChineseTraditional
	};

	public static string[] FunplusList = new []
	{
		English
	};

	public static string[] TencentList = new []
	{
		Chinese
	};
	
	public static string[] TalviTecList = new[]
	{
		KoreanEA
	};

	// OneStore
	public static string[] OneStoreList = new[]
	{
		KoreanEA
	};

	/// <summary>
	/// Stays null when Global.platform matches none of the six cases in the constructor.
	/// </summary>
	public static string[] List;

	public static string[] All = new []
	{
		English, ChineseTraditional, Chinese
	};

	public static Dictionary<string, string> ServerMap = new Dictionary<string, string>();
	public static Dictionary<SystemLanguage, string> SystemMap = new Dictionary<SystemLanguage, string>();

	/// <summary>
	/// Runs once, before the first member access, and reads Global.platform at that moment; setting
	/// the platform later changes neither List nor the Korean mapping.
	/// </summary>
	static SupportedLanguages()
	{
		switch (Global.platform)
		{
			case Platform.Aladin: 
			{
				List = AladinList;
			}
				break;
			case Platform.Oasis: 
			{
				List = OasisList;
			}
				break;
			case Platform.Funplus: 
			{
				List = FunplusList;
			}
				break;
			case Platform.Tencent: 
			{
				List = TencentList;
			}
				break;
			case Platform.TalviTec: 
			{
				List = TalviTecList;
			}
				break;
			case Platform.OneStore:
			{
				List = OneStoreList;
			}
				break;
		}

		// Indexer assignment replaces an existing key instead of throwing.
		ServerMap[English] = "en-US";
		ServerMap[Chinese] = "zh-CN";
		ServerMap[ChineseTraditional] = "zh-TW";
		ServerMap[Dutch] = "nl-NL";
		ServerMap[German] = "de-DE";
		ServerMap[French] = "fr-FR";
		ServerMap[Indonesian] = "id-ID";
		ServerMap[Italian] = "it-IT";
		ServerMap[Japanese] = "ja-JP";
		ServerMap[Korean] = "ko-KR";
		// Korean and KoreanEA both map to the same ko-KR code.
		ServerMap[KoreanEA] = "ko-KR";
		ServerMap[Norwegian] = "no-NO";
		ServerMap[Polish] = "pl-PL";
		ServerMap[Portuguese] = "pt-PT";
		ServerMap[Russian] = "ru-RU";
		ServerMap[Spanish] = "es-ES";
		ServerMap[Swedish] = "sv-SE";
		ServerMap[Turkish] = "tr-TR";
		ServerMap[Thai] = "th-TH";
		ServerMap[Vietnamese] = "vi-VN";

		SystemMap[SystemLanguage.English] = English;
		SystemMap[SystemLanguage.Chinese] = Chinese;
		// Both the generic Chinese value and ChineseSimplified resolve to the Chinese identifier.
		SystemMap[SystemLanguage.ChineseSimplified] = Chinese;
		SystemMap[SystemLanguage.ChineseTraditional] = ChineseTraditional;
		SystemMap[SystemLanguage.Dutch] = Dutch;
		SystemMap[SystemLanguage.German] = German;
		SystemMap[SystemLanguage.French] = French;
		SystemMap[SystemLanguage.Indonesian] = Indonesian;
		SystemMap[SystemLanguage.Italian] = Italian;
		SystemMap[SystemLanguage.Japanese] = Japanese;
		
		// The Korean system language maps to KoreanEA on TalviTec and OneStore, matching their
		// lists, and to Korean on every other platform.
		if (Global.platform == Platform.TalviTec || Global.platform == Platform.OneStore)
		{
			SystemMap[SystemLanguage.Korean] = KoreanEA;
		}
		else
		{
			SystemMap[SystemLanguage.Korean] = Korean;
		}
		
		SystemMap[SystemLanguage.Norwegian] = Norwegian;
		SystemMap[SystemLanguage.Polish] = Polish;
		SystemMap[SystemLanguage.Portuguese] = Portuguese;
		SystemMap[SystemLanguage.Russian] = Russian;
		SystemMap[SystemLanguage.Spanish] = Spanish;
		SystemMap[SystemLanguage.Swedish] = Swedish;
		SystemMap[SystemLanguage.Turkish] = Turkish;
		SystemMap[SystemLanguage.Thai] = Thai;
		SystemMap[SystemLanguage.Vietnamese] = Vietnamese;
	}
	
	public static string GetAllChars(string language)
	{
		// The base is seven control characters, tab and newline among them, followed by every
		// printable ASCII character from space to tilde.
		string chars = "\u0007\b\t\n\u000B\f\r !\"#$%&'()*+,-./0123456789:;<=>?@ABCDEFGHIJKLMNOPQRSTUVWXYZ[\\]^_`abcdefghijklmnopqrstuvwxyz{|}~";

		// English and Indonesian add only ©. German adds © plus umlauts and ß. Vietnamese adds a
		// large set of accented Latin letters and symbols.
		switch (language)
		{
			case English:
			{
				chars += "©";
			}
				break;
			case German:
			{
				chars += "©ÄÖÜäöüß";
			}
				break;
			case Thai:
			{
				chars += "";
			}
				break;
			case Vietnamese:
			{
				chars += "¡¢£¤¥¦§¨©ª«¬\u00AD®°±²³´¶¸¹º»¿ÀÁÂÃÄÅÆÇÈÉÊËÌÍÎÏÐÑÒÓÔÕÖ×ØÙÚÛÜÝÞßàáâãäåæçèéêëìíîïðñòóôõö÷øùúûüýþÿĆćČčĐđĞğİıŁłŒœŞşŠšŸŽžƒˆˇˈˉ˘˙˚˛˜˝∆Ωμπ–—‘’‚“”„†‡•…‰‹›⁄₣™∂∏∑−√∞∫╟╠╡╢╣╤╥╦╧╨╩╪╫◊○●◘◙\uF001\uF002₫\u00AD\u00A0·ĂăĨĩŨũƠơƯưẠạẢảẤấẦầẨẩẪẫẬậẮắẰằẲẳẴẵẶặẸẹẺẻẼẽẾếỀềỂểỄễỆệỈỉỊịỌọỎỏỐốỒồỔổỖỗỘộỚớỜờỞởỠỡỢợỤụỦủỨứỪừỬửỮữỰựỲỳỴỵỶỷỸỹ";
			}
				break;
			case Indonesian:
			{
				chars += "©";
			}
				break;
			default:
			{
				chars += "";
			}
				break;
		}
		
		return chars;
	}
}
