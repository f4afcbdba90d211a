/*
 * Static helpers for a Unity game: platform names and streaming-asset locations, bulk shader and
 * layer changes over object hierarchies, and merging hashtables and dictionaries. They also cover
 * text and number formatting for nicknames, money, prices and durations, version strings, MD5
 * digests, and opening store or fan pages. Most helpers are independent and need no call order.
 * Several read shared state from Language.CurrentLanguage, Global and Config. FormatNum goes
 * through Format, which uses the cached German culture when the language is German, and GetVersion
 * compares versions with GetVersionCode.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using System;

public class Utils
{
	/// <summary>
	/// Culture used by Format only when the current language is German, e.g. 1234567 grouped as
	/// "1.234.567".
	/// </summary>
	private static CultureInfo info = new CultureInfo("de-de");
	/// <summary>
	/// Suffixes for ShortenMoney; index i stands for 1000^(i+1).
	/// </summary>
	static string[] moneyUnits = {"K", "M", "B", "T"};

	public static string GetPlatformFolder()
	{
		return GetPlatform(Application.platform);
	}

	/// <summary>
	/// Platforms not listed, including the editors, fall back to "Android", so they share the
	/// Android folder.
	/// </summary>
	public static string GetPlatform(RuntimePlatform platform)
	{
		switch (platform) {
		case RuntimePlatform.Android:
			return "Android";
		case RuntimePlatform.IPhonePlayer:
			return "iOS";
		case RuntimePlatform.WebGLPlayer:
			return "WebGL";
		default:
			return "Android";
		}
	}

	public static string GetStreamingAssetsURL()
	{
		RuntimePlatform platform = Application.platform;
		switch (platform) {
		case RuntimePlatform.Android:
			return Application.streamingAssetsPath;
		case RuntimePlatform.IPhonePlayer:
			return "file://" + Application.streamingAssetsPath;
		case RuntimePlatform.WindowsEditor:
		case RuntimePlatform.OSXEditor:
			return "file://" + Application.streamingAssetsPath;
		default:
			return Application.streamingAssetsPath;
		}
	}

	public static string GetStreamingAssetsPath()
	{
		RuntimePlatform platform = Application.platform;
		switch (platform) {
		case RuntimePlatform.Android:
			return Application.streamingAssetsPath.Replace("jar:file:///", string.Empty);
		case RuntimePlatform.IPhonePlayer:
			return Application.streamingAssetsPath;
		case RuntimePlatform.WindowsEditor:
		case RuntimePlatform.OSXEditor:
			return Application.streamingAssetsPath;
		default:
			return Application.streamingAssetsPath;
		}
	}

    public static Material GetSharedMaterial(Renderer renderer)
    {
        return renderer.sharedMaterial;
    }

    public static Material[] GetSharedMaterials(Renderer renderer)
    {
        return renderer.sharedMaterials;
    }

	/// <summary>
	/// 将某个go及子节点的shader的某个名字shader全部批量替换
	/// </summary>
	public static void SetMeshShader(GameObject go, Shader shader, string targetShaderName) {
		if (go == null) {
			return;
		}

		MeshRenderer[] renderers = go.GetComponentsInChildren<MeshRenderer>();
		foreach (MeshRenderer renderer in renderers) {
			if (renderer != null) {
				Material[] materials = GetSharedMaterials(renderer);
				foreach (Material material in materials) {
					if (material.shader.name == targetShaderName && material.shader != shader){
						material.shader = shader;        
					}
				}
			}
		}
		
		SkinnedMeshRenderer[] skinRenderers = go.GetComponentsInChildren<SkinnedMeshRenderer>();
		foreach (SkinnedMeshRenderer renderer in skinRenderers) {
			if (renderer != null) {
				Material[] materials = GetSharedMaterials(renderer);
				foreach (Material material in materials) {
					if (material.shader.name == targetShaderName){
						material.shader = shader;        
					}
				}
			}
		}
	}

	/// <summary>
	/// Only the root and objects carrying a MeshRenderer or SkinnedMeshRenderer are moved; children
	/// with neither keep their layer.
	/// </summary>
	public static void SetMeshLayer(GameObject go, string layerName)
	{
		if(go == null){
			return;
		}

		int layer 				= LayerMask.NameToLayer(layerName);
		go.layer 				= layer;

		MeshRenderer[] mrs 		= go.GetComponentsInChildren<MeshRenderer>();
		SkinnedMeshRenderer[] smrs 	= go.GetComponentsInChildren<SkinnedMeshRenderer>();

		if(mrs!=null){
			foreach(MeshRenderer mr in mrs){
				mr.gameObject.layer = layer;
			}
		}
		if(smrs!=null){
			foreach(SkinnedMeshRenderer smr in smrs){
				smr.gameObject.layer = layer;
			}
		}
	}

	public static string ConvertText(string text)
	{
		if (Language.CurrentLanguage == "ChineseTraditional") {
		}
		return text;
	}

	/// <summary>
	/// Multi-word nicks keep the first word plus the initial of the second, e.g. "John Ronald
	/// Smith" becomes "John R". In Chinese UI languages, spaces become the full-width ideographic
	/// space U+3000.
	/// </summary>
	public static string ShortenNick(string nick)
	{
		bool hasChinese = false;
		if(Language.CurrentLanguage == "Chinese" || Language.CurrentLanguage == "ChineseTraditional"){
			hasChinese = true;
		}

		if (new Regex(@"^(\w+\s+)+\w+$").IsMatch(nick)) {
			// The leftmost match starts at the whitespace before the second word, so match.Index
			// marks where the first word ends.
			Match match = new Regex(@"(\s+\w+)+$").Match(nick);
			if (match.Index != -1) {
				string tmp = nick.Substring(match.Index).Trim();
				tmp = tmp.Substring(0, 1);
				nick = nick.Substring(0, match.Index) + " " + tmp.Substring(0, 1).ToUpper();
			}
		} else if (Global.platform == Platform.Tencent) {
			// On this platform single-word nicks are cut to 8 text elements plus "..". StringInfo
			// counts text elements, so surrogate pairs and combining marks are not split.
			int NICK_MAX_COUNT = 8;
			StringInfo si = new StringInfo(nick);
			if (si.LengthInTextElements > NICK_MAX_COUNT) {
				nick = si.SubstringByTextElements(0, NICK_MAX_COUNT) + "..";
			}
		}
		if(hasChinese){
			nick = nick.Replace(" ", '\u3000'.ToString());
		}
		return nick;
	}
    /// <summary>
    /// With coverMain true, mergeTable values overwrite existing keys; with false, only missing
    /// keys are added. A null mainTable or mergeTable leaves the table unchanged.
    /// </summary>
    public static void MergeHashtable(Hashtable mainTable, Hashtable mergeTable, bool coverMain)
    {
        if (mainTable == null)
        {
            return;
        }

        if (mergeTable != null)
        {
            foreach (DictionaryEntry v in mergeTable)
            {
                if (coverMain)
                {
                    mainTable[v.Key] = v.Value;
                }
                else
                {
                    if (!mainTable.Contains(v.Key))
                    {
                        mainTable[v.Key] = v.Value;
                    }
                }
            }
        }
    }

    public static void MergeDictionary<T1, T2>(Dictionary<T1, T2> mainDictionary, Dictionary<T1, T2> mergeDictionary, bool coverMain = true)
    {
        if (mainDictionary == null)
        {
            return;
        }

        if (mergeDictionary != null)
        {
            foreach (KeyValuePair<T1, T2> v in mergeDictionary)
            {
                if (coverMain)
                {
                    mainDictionary[v.Key] = v.Value;
                }
                else
                {
                    if (!mainDictionary.ContainsKey(v.Key))
                    {
                        mainDictionary[v.Key] = v.Value;
                    }
                }
            }
        }
    }

    /// <summary>
    /// toppath/name/../parentname/target.name
    /// </summary>
    public static string GetTransformPath(Transform transform, bool editorOnly = true)
    {
        // Walks parents up to the root, prepending each name, e.g. "Root/Panel/Button". Outside
        // the editor with editorOnly true, only the object's own name is returned.
        if (!editorOnly || IsUnityEditor())
        {
            List<string> pathList = new List<string>();
            while (transform != null)
            {
                pathList.Insert(0, transform.name);
                transform = transform.parent;
            }

            return string.Join("/", pathList.ToArray());
        }
        else
        {
            return transform.name;
        }
    }

	/// <summary>
	/// Builds a table from alternating key/value arguments. An odd count logs an error and returns
	/// an empty table. Hashtable.Add throws on a repeated key.
	/// </summary>
	public static Hashtable Hash (params object[] args)
	{
		if (args.Length % 2 != 0) {
			Debug.LogError("Hash requires an even number of arguments!");
			return new Hashtable ();
		}

		Hashtable result = new Hashtable (args.Length / 2);
		for (int i = 0; i < args.Length - 1; i += 2) {
			result.Add (args [i], args [i + 1]);
		}

		return result;
	}

	/// <summary>
	/// An instance method, so it needs a Utils object; returns first's items followed by second's.
	/// </summary>
	public string[] MergerArray (string[] first, string[] second)
	{
		string[] marged = new string[first.Length + second.Length];
		first.CopyTo (marged, 0);
		second.CopyTo (marged, first.Length);
		return marged;
	}

	/// <summary>
	/// Hours do not wrap at 24: 3725 gives "01:02:05", and 90000 gives "25:00:00".
	/// </summary>
	public static string SecondToHMS (int value)
	{
		int h = value / 3600;
		int m = value / 60 % 60;
		int s = value % 60;

		return string.Format ("{0:00}", h) + ":" + string.Format ("{0:00}", m) + ":" + string.Format ("{0:00}", s);
	}

	public static string FormatNum(long num)
	{
		// "#,##0" groups thousands with no decimals; "N" groups and keeps the culture's default
		// decimals, two for German: 1234.5 gives "1.234,50".
		return Format("{0:#,##0}",num);
	}

    public static string FormatNum(double num)
    {
        return Format("{0:N}", num);
    }

	public static string Format(string format, params object[] args)
	{
		if (Language.CurrentLanguage == "German") {
			return string.Format(info, format, args);
		} else {
			return string.Format(format, args);
		}
	}

	public static string ShortenMoney(long num)
	{
		int i = -1;
		// Divides by 1000 while num exceeds 1000, stopping at "T". 1500000 → 1500 (i=0) → 1 (i=1),
		// giving "1M". Exactly 1000 stays "1000", and integer division truncates, so 1999 gives
		// "1K".
		for(; num > 1000 && i < moneyUnits.Length - 1; i ++, num /= 1000) {}
		return num.ToString() + (i >= 0 ? moneyUnits[i] : string.Empty);
	}

	private static readonly DateTime Jan1St1970 = new DateTime (1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
	//当 地时间 y年m月d日h时n分s秒 换算成 UTC+0 标准时间毫秒数           
	public static long ConvertUTCDateTimeMillisecond (DateTime utcTime)
	{  
		// DateTime subtraction ignores Kind, so utcTime must already hold UTC for this to be
		// milliseconds since the Unix epoch.
		return (long)(utcTime - Jan1St1970).TotalMilliseconds; // 相差毫秒数
	}

	//当前地时间 y年m月d日h时n分s秒 换算成 UTC+0 标准时间
	public static int ConvertUTCDateTimeInt (DateTime utcTime)
	{        
		// Same difference in whole seconds, with the fraction truncated by the cast.
		return (int)(utcTime - Jan1St1970).TotalSeconds; // 相差秒数
	}

	public static string AddVersionFlag (string version)
	{
		return "v" + version;
	}

	//Debug版本的小版本号比Release版本的大
    public static string GetVersion()
    {
        string version;
        if (Application.platform == RuntimePlatform.OSXEditor)
        {
            version = UnityEngine.Application.version;
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            version = IOSNative.GetVersion();
        }
        else
        {
            // Takes the higher of the configured debug version and the build version, e.g.
            // "1.2.10" (10210) beats "1.2.9" (10209).
            version = GetVersionCode(Config.AndroidDebugVersion) > GetVersionCode(UnityEngine.Application.version) ? Config.AndroidDebugVersion : UnityEngine.Application.version;
        }
        return version;
    }

    public static string GetFullVersion()
    {
        return GetVersion() + "." + Config.DebugVersion;
    }

    public static int GetVersionCode(string version)
    {
        // Each of the first three parts counts base 100, so "1.2.3" gives 10203. Fewer than three
        // parts gives 0, and a non-numeric part throws FormatException.
        string[] strArr = version.Split('.');
        int code = 0;
        if (strArr.Length >= 3)
        {
            code += Convert.ToInt32(strArr[0]) * 10000;
            code += Convert.ToInt32(strArr[1]) * 100;
            code += Convert.ToInt32(strArr[2]) * 1;
        }
        return code;
    }

    public static String StringToMD5(string value)
    {
        // The bytes come from Encoding.Default, so the digest matches another system's only if it
        // encodes the text the same way. The output is 32 lowercase hex characters.
        byte[] result = Encoding.Default.GetBytes(value);
        MD5 md5 = new MD5CryptoServiceProvider();
        result = md5.ComputeHash(result);
        String str = "";

        for (int i = 0; i < result.Length; ++i)
            str += result[i].ToString("x2");

        return str.ToLower();
    }

	/// <summary>
	/// Shows or hides the main UI by raising two EventCenter events and toggling the island head
	/// display.
	/// </summary>
	public static void SetMainUIActive (bool active)
	{
        EventCenter.Invoke("UIMenuButtonToggle", active);
        EventCenter.Invoke("UIMainToggle", active);
		UIIslandUpgrade.SetHeadVisible (active);
	}

	public static bool IsUnityEditor()
	{
		return Application.platform == RuntimePlatform.WindowsEditor
			|| Application.platform == RuntimePlatform.OSXEditor;
	}

    public static bool IsAndroid()
    {
        return Application.platform == RuntimePlatform.Android;
    }

    public static bool IsIPhone()
    {
        return Application.platform == RuntimePlatform.IPhonePlayer;
    }

    public static bool IsWebGL()
    {
		return false;
    }

    /// <summary>
    /// Android links by bundle identifier and iOS by Config.iOSAppId; the editors only log, and
    /// other platforms do nothing.
    /// </summary>
    public static void ToAppStore()
    {
        switch (Application.platform)
        {
            case RuntimePlatform.Android:
				Application.OpenURL("https://play.google.com/store/apps/details?id=" + Application.bundleIdentifier);
                break;

            case RuntimePlatform.IPhonePlayer:
				Application.OpenURL("itms-apps://itunes.apple.com/app/id" + Config.iOSAppId);
                break;

            case RuntimePlatform.WindowsEditor:
            case RuntimePlatform.OSXEditor:
                Debug.Log("Cannot view app in Editor.");
                break;
        }
    }

	public static void ToAppStore(string appId)
	{
		switch (Application.platform)
		{
		case RuntimePlatform.Android:
			Application.OpenURL("https://play.google.com/store/apps/details?id=" + appId);
			break;
			
		case RuntimePlatform.IPhonePlayer:
			Application.OpenURL("itms-apps://itunes.apple.com/app/id" + appId);
			break;
			
		case RuntimePlatform.WindowsEditor:
		case RuntimePlatform.OSXEditor:
			Debug.Log("Cannot view app in Editor.");
			break;
		}
	}

    public static void ToFansPage()
    {
        // IsWebGL returns false here, so the localized fan page URL is always opened.
        if (!IsWebGL() || Application.platform == RuntimePlatform.WindowsEditor)
        {
			Application.OpenURL(Language.GetText ("Config.fanPageURL"));
        }
    }

	/// <summary>
	/// Multiplies a displayed price by ten. With no separator, a "0" is appended after the last
	/// digit ("$5" → "$50"). Otherwise each separator swaps with the digit after it.
	/// </summary>
	static public string PriceTimesTen (string price)
	{
		int sIndex = -1;
		for (int i = price.Length - 1; i >= 0; --i) {
			var cur = price[i];
			if (cur >= '0' && cur <= '9') {
				sIndex = i;
				break;
			}
		}
		if (sIndex < 0) {
			Debug.LogError("Inval price: " + price);
			return price;
		}

		List<string> chars = new List<string>();
		int count = price.Length;
		bool hasPoint = true;
		for (int i = 0; i < count; ++i) {
			var chr = price[i];
			if (chr == ',' || chr == '.') {
				// A separator that is the last character is copied as is. Clearing hasPoint stops
				// the trailing "0" once a swap has shifted the point.
				if (i + 1 < count) {
					hasPoint = false;
					chars.Add(price[i+1].ToString());
					chars.Add(price[i].ToString());
					++i;
					continue;
				}
			}
			chars.Add(chr.ToString());
			if (i == sIndex && hasPoint) {
				chars.Add("0");
			}
		}

		// clear head 0
		count = chars.Count;
		// Removes only the first digit when it is 0, e.g. "$0.99" becomes "$09.9" after the swap,
		// then "$9.9".
		for (int i = 0; i < count - 1; ++i) {
			var chr = chars[i][0];
			if (chr >= '0' && chr <= '9') {
				if (chr == '0') {
					chars.RemoveAt(i);
				}
				break;
			}
		}

		return string.Join(string.Empty, chars.ToArray());
	}

	public static string GetDate ()
	{
		// Server time is converted by NewDays.ConvertIntDateTime and written as an eight-digit
		// year-month-day string.
		return NewDays.ConvertIntDateTime (Global.userData.serverTime).ToString ("yyyyMMdd");
	}

    public static string GetSharePicUrl(string type)
    {
        // Joins the CDN root, "img/", the user's feed tag and the localized picture name stored
        // under "Feed.<type>.picture".
        return string.Format("{0}img/{1}{2}", Global.CdnUrl, Global.userData.feedTag, Language.GetText(string.Format("Feed.{0}.picture", type)));
    }
}
