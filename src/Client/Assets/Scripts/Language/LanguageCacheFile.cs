/*
 * Keeps a per-language key/value text file under
 * persistentDataPath/Localization/<language>/Language.txt in step with a file name the server
 * announces. Init starts Request, which derives that file name from
 * Global.userData.languageConfig, fills urlDict and fileNameDict for the current language and
 * records the running version. Outside the editor, Request compares the file name stored in the
 * current texts with the announced one and, when they differ, starts SynlanguageNew.
 * SynlanguageNew downloads the text, appends the file-name and version keys and writes the cache.
 * ReadLanguageFile parses the cache back, deleting it when its version key does not match and
 * falling back to the Resources copy.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.IO;

public class LanguageCacheFile : MonoBehaviour
{
    /// <summary>
    /// DebugLog prints nothing while this stays false.
    /// </summary>
    private static readonly bool isDebug = false;

    /// <summary>
    /// Both keys are appended to every downloaded file: fileNameKey is read back by
    /// GetCachedFileName to skip a repeat download, and versionKey is checked in ReadLanguageFile.
    /// </summary>
    private static readonly string fileNameKey = "Language.fileMD5";
    private static readonly string versionKey = "Language.version";

    private string currentfileName;
    /// <summary>
    /// Set by Request from Utils.GetVersion() and written into the versionKey line, so a version
    /// change invalidates the cache.
    /// </summary>
    private string versionCachekey = string.Empty;
    private string signedFileName;

    /// <summary>
    /// Language to download URL, and language to expected file name. Request rebuilds both and
    /// fills only the current language's entry.
    /// </summary>
    private Dictionary<string, string> urlDict = new Dictionary<string, string>();
    private Dictionary<string, string> fileNameDict = new Dictionary<string, string>();

    /// <summary>
    /// Does nothing for a language that Request has not put in fileNameDict. The download is
    /// skipped when the cached file name already equals the expected one.
    /// </summary>
    public IEnumerator SynlanguageNew(string language, int index = 0)
    {
        if (fileNameDict.ContainsKey(language))
        {
            string textFileName = fileNameDict[language];

            string fileInfo = string.Empty;
            string currentFileName = GetCachedFileName(language);
            if(!string.IsNullOrEmpty(currentFileName) && currentFileName == textFileName){
                yield break;
            }

            WWW www = new WWW(urlDict[language]);
            yield return www;
            // On a download error the error is logged and nothing is written, so the old cache
            // stays in place.
            if (!string.IsNullOrEmpty(www.error))
            {
                Debug.LogError(www.error);
                yield break;
            }
            else
            {
                fileInfo = www.text;
            }


            try
            {
                fileInfo += string.Format("{0} = {1}\n", fileNameKey, textFileName.Replace(System.Environment.NewLine, @"\n"));
                fileInfo += string.Format("{0} = {1}\n", versionKey, versionCachekey.Replace(System.Environment.NewLine, @"\n")+"."+Config.DebugVersion);

                string path;
                //在Unity编辑器状态下,连接了手机,会导致下载的Language文件被保存在手机上,却不会遍历文件夹,导致语言不会刷新.
                if(Utils.IsUnityEditor()){
                    string pathEnviron = string.Empty;
                    // In the editor the text is also written into
                    // Assets/Resources/Localization/<language>/Language.txt, the same asset that
                    // ReadLanguageFile loads through Resources.Load as its fallback.
                    pathEnviron = System.Environment.CurrentDirectory.Replace("\\", "/") + "/Assets/Resources/Localization/"+language;
                    if(!Directory.Exists(pathEnviron)){
                        Directory.CreateDirectory(pathEnviron);
                    }
                    path = Path.Combine(pathEnviron, "Language.txt");
                    FileEx.WriteAllText(path, fileInfo, Encoding.UTF8);
                }

                // The persistent copy is written in every case. This is the file ReadLanguageFile
                // and GetCachedFileName look for.
                path = Path.Combine(Application.persistentDataPath, "Localization");
                path = Path.Combine(path, language);
                path = Path.Combine(path, "Language.txt");
                FileEx.WriteAllText(path, fileInfo, Encoding.UTF8);
                DebugLog("语言文件 （" + language + "):同步完成");
            }
            catch (Exception e)
            {
                #region Language upload error.
                // A failure while writing is only logged; the coroutine ends without retrying.
                Debug.LogError(e.StackTrace);
                #endregion
            }
        }		
	}

    /// <summary>
    /// For the current language the name comes from the texts Language already holds. For any other
    /// language it parses the cache through ReadLanguageFile, which can delete a stale file. A
    /// missing or empty key yields an empty string.
    /// </summary>
    public string GetCachedFileName(string languageType){
        string fileName = string.Empty;
        if(languageType == Language.CurrentLanguage){
            fileName = Language.GetText(fileNameKey);
        }else{
            Dictionary<string,string> kv2 = ReadLanguageFile(languageType);
            bool isSucess = kv2.TryGetValue(fileNameKey,out fileName);
            if(!isSucess || string.IsNullOrEmpty(fileName)){
                Debug.LogWarning("The key \""+fileNameKey+"\"doesn't exist or is empty.");
                fileName = string.Empty;
            }
        }

        return fileName;
    }

    /// <summary>
    /// 重载language文件
    /// </summary>
    public Dictionary<string, string> ReadLanguageFile(string languageType)
    {
        Dictionary<string, string> kv = new Dictionary<string, string>();

        string universalLanguagePath = Path.Combine(Application.persistentDataPath, "Localization");
        // Same path that SynlanguageNew writes to.
        universalLanguagePath = Path.Combine(universalLanguagePath, languageType + "/Language.txt");

        bool isDiscard = true;
        if (File.Exists(universalLanguagePath))
        {
            string txt = File.ReadAllText(universalLanguagePath);
            // Special texts are substituted before parsing, and SpecialLanguage.GetTexts() is
            // merged in after, on both the cache path and the Resources path.
            txt = SpecialLanguage.ReplaceTexts(txt);

            TextParser.Parse(txt, ref kv, false);
            Utils.MergeDictionary(kv, SpecialLanguage.GetTexts());

            string gameVersion = string.Empty;
            if (!kv.ContainsKey(versionKey))
            {
                gameVersion = string.Empty;
            }
            else
            {
                gameVersion = kv[versionKey];
            }
            string version = Utils.GetVersion()+"."+Config.DebugVersion;
            if (gameVersion != version)
            {
                // Deleting the stale file makes GetCachedFileName return "" for it afterwards, so
                // Request sees a mismatch and downloads again.
                isDiscard = true;
                kv.Clear();
                File.Delete(universalLanguagePath);
            }
            else
            {
                isDiscard = false;
            }

        }

        // Also still true when no cached file exists, so the built-in Resources text is used.
        if (isDiscard)
        {
            TextAsset txtAsset = Resources.Load<TextAsset>("Localization/" + languageType + "/Language");

            if(txtAsset != null){
                string txt = SpecialLanguage.ReplaceTexts(txtAsset.text);
                TextParser.Parse(txt, ref kv, false);
                Utils.MergeDictionary(kv, SpecialLanguage.GetTexts());
            }else{
                Debug.LogError("读取资源失败.");
            }

            Resources.UnloadAsset(txtAsset);
            txtAsset = null;
        }

        return kv;
    }

    public void CheckPathIsExists(string language)
    {
        string translatedFileDir = Path.Combine(Application.persistentDataPath, "Localization");
        translatedFileDir = Path.Combine(translatedFileDir, language);

        if (!Directory.Exists(translatedFileDir))
        {
            Directory.CreateDirectory(translatedFileDir);
            DebugLog(string.Format("[LanguageCacheFile] LanguageCacheFile files[{0}] create", translatedFileDir));
        }

    }

    public void DebugLog(string message)
    {
        if (isDebug)
        {
            Debug.Log("[[LanguageCacheFile log]]------" + message);
        }
    }

	/// <summary>
	/// Only starts the coroutine; callers are not told when the language check or download
	/// finishes.
	/// </summary>
	public void Init(){
		StartCoroutine(Request());
	}

	public IEnumerator Request(){
		float startTime = Time.time;
		urlDict = new Dictionary<string, string>();
		fileNameDict = new Dictionary<string, string>();
		#region 对比配置文件
        // With no config, both dictionaries stay empty, so SynlanguageNew does nothing.
        if(string.IsNullOrEmpty(Global.userData.languageConfig)) yield break;
        // Every part after the first '_' is rejoined with '_'. For example, "x_abc_def.txt" gives
        // "abc_def.txt"; a value with no '_' gives an empty name.
        string[] StrList = Global.userData.languageConfig.Split('_');
        signedFileName = string.Empty;
        for (int i = 1; i < StrList.Length; i++)
        {
            if (i != (StrList.Length - 1))
            {
                signedFileName = signedFileName + StrList[i] + "_";
            }
            else
            {
                signedFileName = signedFileName + StrList[i];
            }
        }
        // Only the current language gets a URL, so only it can be downloaded.
        urlDict[Language.CurrentLanguage] = Global.AssetBundleBaseUrl + Config.AssetBundlePath + "/" + Utils.GetPlatformFolder() + "/" + signedFileName;
        fileNameDict[Language.CurrentLanguage] = signedFileName;
        versionCachekey = Utils.GetVersion();

        string configPath = Path.Combine(Application.persistentDataPath, "Localization");
        if (!Directory.Exists(configPath))
        {
            Directory.CreateDirectory(configPath);
            Debug.Log(string.Format("[LanguageCacheFile] LanguageCacheFile files[{0}] create", configPath));
        }

		//在Unity中,语言文件存在是通过检查persistentDataPath来判断的.
		//在Unity中,由于Bug,有时会导致persistentDataPath中的Language未删除,未删除文件会导致语言不会刷新.
		//检查persistentDataPath/Language/Localization文件是否存在,不存存在则创建.
		if(Utils.IsUnityEditor()){
			// Creates the cache folder for each language in urlDict (here only the current one)
			// before any write.
			foreach(var kv in urlDict){
				CheckPathIsExists(kv.Key);
			}
		}
		else{
			CheckPathIsExists(Language.CurrentLanguage);
		}

		if(Utils.IsUnityEditor()){
			//Unity中不下载,使用Localization下的版本.
		}
		else{
			// Reads the name through Language.GetText because this is the current language.
			string cachedFileName = GetCachedFileName(Language.CurrentLanguage);
			
			// An empty cached name (missing or discarded cache) also differs and triggers the
			// download.
			if(cachedFileName!=signedFileName){
				StartCoroutine(SynlanguageNew(Language.CurrentLanguage, 1));
			}
		}
        #endregion
        // Request does not wait for SynlanguageNew, so the logged time excludes any download.
        Debug.Log("Load LanguageFile success. . Time: "+(Time.time-startTime).ToString("F4"));
	}

}
