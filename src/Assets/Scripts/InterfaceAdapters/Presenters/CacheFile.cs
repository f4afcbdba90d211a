/*
 * Keeps one JSON config document in mData, filled from a copy under persistentDataPath/Config,
 * from a bundled Resources text asset, or from a download at url. Init has to run first, because
 * every loader reads the file name, the signed name and the URL it sets; Data, data and
 * GetConfigMaxisLandid then read mData. A stored copy counts as current only when its fileNameKey
 * entry equals signedFileName, and written data is stamped with that name and the version string.
 * In the editor, Request downloads every time and writes into the project's Resources and
 * Exportables folders instead of persistentDataPath.
 */
using System;
using System.IO;
using System.Text;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CacheFile : MonoBehaviour
{
    private string fileName;
    private string signedFileName;
    private string url;
    /// <summary>
    /// Keys added to saved JSON: fileNameKey holds the signed name the copy was saved under, and
    /// updateTimeKey, written only in the editor, holds the save time.
    /// </summary>
    private static readonly string fileNameKey = "CacheFile_fileName";
    private static readonly string updateTimeKey = "CacheFile_updateTime";

    /// <summary>
    /// Stays null until GetLocalConfigInfo or Request parses text; a failed parse leaves the
    /// earlier value in place.
    /// </summary>
    private LitJson.JsonData mData;

    public LitJson.JsonData Data
    {
        get { return this.mData; }
    }

    /// <summary>
    /// DontDestroyOnLoad keeps this component, and any load coroutine running on it, alive across
    /// scene loads.
    /// </summary>
    void Awake()
    {
        DontDestroyOnLoad(this);
    }

    /// <summary>
    /// Every loader reads these three fields, so call this first. A null or empty url falls back to
    /// the CDN path, e.g. signedFileName "cfg_ab12.json" gives Global.CdnUrl +
    /// "config/cfg_ab12.json".
    /// </summary>
    public void Init(string fileName, string signedFileName, string url = "")
    {
        this.fileName = fileName;
        this.signedFileName = signedFileName;

        if (string.IsNullOrEmpty(url))
        {
            url = Global.CdnUrl + "config/" + signedFileName;
        }

        this.url = url;
    }

    /// <summary>
    /// Returns at once because the work runs as a coroutine on this component; its result goes only
    /// to disk and never into mData.
    /// </summary>
    public void LoadFile()
    {
        StartCoroutine(LoadCacheFile());
    }

    /// <summary>
    /// Acts only when mData is already loaded and its fileNameKey differs from signedFileName; then
    /// it downloads the file and writes it out, leaving mData untouched.
    /// </summary>
    IEnumerator LoadCacheFile()
    {
        if (this.mData != null)
        {
            string cachedFileName = JsonUtils.GetString(this.mData, fileNameKey, string.Empty);

            if (cachedFileName != this.signedFileName) {
                // The file is new
                LitJson.JsonData tempData = null;

                if (tempData == null || Utils.IsUnityEditor())
                {
                	int retryTimes = 2;
                    // At most two attempts; a request error or parse failure is logged and the
                    // next attempt runs.
                    for (; retryTimes > 0; retryTimes--)
                    {
                        WWW www = new WWW(this.url);
                        float startTime = Time.time;
                        while (!www.isDone)
                        {
                            // Time.time is measured from the start of each attempt; once the
                            // timeout passes, yield break ends the whole coroutine, so nothing is
                            // retried or saved.
                            if (Time.time - startTime >= Config.LoadBundleConfigTimeout)
                            {
                                Debug.LogError("Load AssetBundle config timeout.");
                                yield break;
                            }
                            // Waits one frame before isDone is polled again.
                            yield return 0;
                        }

                        if (!string.IsNullOrEmpty(www.error))
                        {
                            Debug.LogError(www.error);
                        }
                        else
                        {
                            try
                            {
                                tempData =  LitJson.JsonMapper.ToObject(www.text);
                            }
                            catch (Exception e)
                            {
                                Debug.LogError(e.StackTrace);
                            }
                        }
                    }
                }


                if (tempData != null)
                {
                    string path;

                    // Editor runs write into the project's Resources/Config folder, where later
                    // Resources.Load calls for this name look; devices write only under
                    // persistentDataPath.
                    if (Utils.IsUnityEditor())
                    {
                        tempData["version"] = Utils.GetVersion() + "." + Config.DebugVersion;
                        tempData[fileNameKey] = this.signedFileName;
                        tempData[updateTimeKey] = Utils.ConvertUTCDateTimeInt(DateTime.UtcNow);

                        // Save in Assets
                        path = Environment.CurrentDirectory.Replace("\\", "/") + "/Assets/Resources/Config/" + fileName;
                        FileEx.WriteAllText(path, LitJson.JsonMapper.ToJson(tempData), Encoding.UTF8);

                        // Save in Exportables
                        path = Environment.CurrentDirectory.Replace("\\", "/") + string.Format("/Assets/Exportables/Config/{0}/{1}", Global.platform.ToString(), fileName);
                        FileEx.WriteAllText(path, LitJson.JsonMapper.ToJson(tempData), Encoding.UTF8);

                        Debug.Log(string.Format("[CacheFile] Config file has saved to {0}", path));
                    }
                    else
                    {
                        tempData["version"] = Utils.GetVersion() + "." + Config.DebugVersion;
                        tempData[fileNameKey] = this.signedFileName;

                        path = Path.Combine(Application.persistentDataPath, "Config");
                        path = Path.Combine(path, fileName);
                        FileEx.WriteAllText(path, LitJson.JsonMapper.ToJson(tempData), Encoding.UTF8);

                        Debug.Log(string.Format("[CacheFile] Config file has saved to {0}", path));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Loads mData synchronously with no network access. A persistent copy is kept only when its
    /// stored version equals the current one; otherwise it is deleted and the Resources asset is
    /// read. A copy that fails to parse leaves isUseLocalData true, so Resources is read as well.
    /// </summary>
    public void GetLocalConfigInfo()
    {
        string path = Path.Combine(Application.persistentDataPath, "Config");
        path = Path.Combine(path, fileName);
        string fileText = string.Empty;
        bool isUseLocalData = true;
        if (File.Exists(path))
        {
            fileText = File.ReadAllText(path);
            try
            {
                this.mData = LitJson.JsonMapper.ToObject(fileText);
                string oldVersion = JsonUtils.GetString(this.mData, "version", string.Empty);
                string newVersion = Utils.GetVersion() + "." + Config.DebugVersion;
                if (newVersion != oldVersion)
                {
                    isUseLocalData = true;
                    File.Delete(path);
                }
                else
                {
                    isUseLocalData = false;
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e.StackTrace);
            }
            Debug.Log(string.Format("[CacheFile] Read file[{0}] form PersistentDataPath.", fileName));
        }

        // If the Resources asset is missing or empty, fileText still holds the persistent text
        // read above, and that text is parsed again below.
        if (isUseLocalData) {
            // Resources paths omit the extension, so fileName "cfg.json" loads "Config/cfg".
            var configAsset = Resources.Load<TextAsset>("Config/" + Path.GetFileNameWithoutExtension(fileName));
            if (configAsset != null && !string.IsNullOrEmpty(configAsset.text))
            {
                fileText = configAsset.text;
            }
            Debug.Log(string.Format("[CacheFile] Read file[{0}] form Resources.", fileName));
        }

        // Try parse the file text
        if (!string.IsNullOrEmpty(fileText))
        {
            // Empty text skips parsing, and a parse error is only logged; in both cases mData
            // keeps its earlier value.
            try
            {
                this.mData = LitJson.JsonMapper.ToObject(fileText);
            }
            catch (Exception e)
            {
                Debug.LogError(e.StackTrace);
            }
        }
    }

    /// <summary>
    /// Returns how many entries sit under "island", e.g. an array of 12 islands gives 12. Without
    /// loaded data, or when GetJson finds no "island" entry, it returns
    /// Global.userData.maxIslandId.
    /// </summary>
    public int GetConfigMaxisLandid() {
        if(mData == null) {
            return Global.userData.maxIslandId;
        }

        var island = JsonUtils.GetJson(mData, "island");
        if (island == null) {
            return Global.userData.maxIslandId; 
        }

        int maxIslandid = island.Count;
        return maxIslandid;
    }

    /// <summary>
    /// Coroutine that fills mData. It reads the persistent copy, or the Resources asset when there
    /// is no copy, and drops that data unless its fileNameKey equals signedFileName. It then asks
    /// the server when nothing is left, and always in the editor. Data holds its final value only
    /// after the coroutine finishes.
    /// </summary>
    public IEnumerator Request()
    {
        // Read from cache
        string configPath = Path.Combine(Application.persistentDataPath, "Config");
        // Creating the folder up front means the Config directory exists before the copy is saved
        // into it; a failure is only logged.
        if (!Directory.Exists(configPath))
        {
            try
            {
                Directory.CreateDirectory(configPath);
            }
            catch (Exception e)
            {
                Debug.LogError(e.StackTrace);
            }
        }

        configPath = Path.Combine(configPath, this.fileName);

        string fileText = string.Empty;

        // Unlike GetLocalConfigInfo, this path does not check the stored copy against the app
        // version, only against the signed name below.
        if (File.Exists(configPath))
        {
            fileText = File.ReadAllText(configPath);
            Debug.Log(string.Format("[CacheFile] Read file[{0}] form PersistentDataPath.", this.fileName));

        }
        else
        {
            var configAsset = Resources.Load<TextAsset>("Config/" + Path.GetFileNameWithoutExtension(this.fileName));
            if (configAsset != null && !string.IsNullOrEmpty(configAsset.text))
            {
                fileText = configAsset.text;
            }
            Debug.Log(string.Format("[CacheFile] Read file[{0}] form Resources.", this.fileName));
        }
        // Try parse the file text
        if (!string.IsNullOrEmpty(fileText))
        {
            try
            {
                this.mData = LitJson.JsonMapper.ToObject(fileText);
            }
            catch (Exception e)
            {
                Debug.LogError(e.StackTrace);
            }

            if (this.mData != null)
            {
                string cachedFileName = JsonUtils.GetString(this.mData, fileNameKey, string.Empty);

                // Example: a copy saved under "cfg_v1" while Init received "cfg_v2" is discarded,
                // which forces a download.
                if (cachedFileName != this.signedFileName)
                {
                    // The file is out of date
                    Debug.Log(string.Format("[CacheFile] File[{0}] is out of date.", cachedFileName));
                    this.mData = null;
                }
            }
        }

        // Load from server
        if (this.mData == null || Utils.IsUnityEditor())
        {
            // A request error or unparsable text moves on to the next attempt, and the first
            // parsed response ends the loop. A timeout ends the coroutine with nothing saved,
            // leaving mData null, or in the editor leaving the local copy.
            int retryTimes = 2;
            for (; retryTimes > 0; retryTimes--)
            {
                WWW www = new WWW(this.url);
                float startTime = Time.time;
                while (!www.isDone)
                {
                    if (Time.time - startTime >= Config.LoadBundleConfigTimeout)
                    {
                        Debug.LogError("Load AssetBundle config timeout.");
                        yield break;
                    }
                    yield return 0;
                }

                if (!string.IsNullOrEmpty(www.error))
                {
                    Debug.LogError(www.error);
                }
                else
                {
                    fileText = www.text;

                    try
                    {
                        this.mData = LitJson.JsonMapper.ToObject(www.text);
                    }
                    catch (Exception e)
                    {
                        Debug.LogError(e.StackTrace);
                        continue;
                    }

                    break;
                }
            }
        }

        if (this.mData != null)
        {
            // Read before the stamps below overwrite it. A local copy that passed the check above
            // matches signedFileName, so on devices only data whose key differs, such as a
            // download without the key, is written back.
            string cachedFileName = JsonUtils.GetString(this.mData, fileNameKey, string.Empty);

            string path;

            // In the editor both project copies are always rewritten with an update time; the
            // Exportables copy goes into a folder named after Global.platform.
            if (Utils.IsUnityEditor())
            {
                mData["version"] = Utils.GetVersion() + "." + Config.DebugVersion;
                mData[fileNameKey] = this.signedFileName;
                mData[updateTimeKey] = Utils.ConvertUTCDateTimeInt(DateTime.UtcNow);

                // Save in Assets
                path = Environment.CurrentDirectory.Replace("\\", "/") + "/Assets/Resources/Config/" + fileName;
                FileEx.WriteAllText(path, LitJson.JsonMapper.ToJson(mData), Encoding.UTF8);

                // Save in Exportables
                path = Environment.CurrentDirectory.Replace("\\", "/") + string.Format("/Assets/Exportables/Config/{0}/{1}", Global.platform.ToString(), fileName);
                FileEx.WriteAllText(path, LitJson.JsonMapper.ToJson(mData), Encoding.UTF8);

                Debug.Log(string.Format("[CacheFile] Config file has saved to {0}", path));
            }
            else if (cachedFileName != this.signedFileName)
            {
                mData["version"] = Utils.GetVersion() + "." + Config.DebugVersion;
                mData[fileNameKey] = this.signedFileName;

                path = Path.Combine(Application.persistentDataPath, "Config");
                path = Path.Combine(path, fileName);
                FileEx.WriteAllText(path, LitJson.JsonMapper.ToJson(mData), Encoding.UTF8);

                Debug.Log(string.Format("[CacheFile] Config file has saved to {0}", path));
            }
        }
    }

    /// <summary>
    /// Returns the same field as Data.
    /// </summary>
    public LitJson.JsonData data
    {
        get { return this.mData; }
    }
}
