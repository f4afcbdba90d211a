/*
 * Fetches avatar textures by URL for views such as HeadImage. A lookup tries three tiers in order:
 * an in-memory list of up to maxSize textures, PNG files on disk named by the URL's MD5, and
 * finally a WWW download. Callbacks are grouped per URL, fire once and are then dropped. A disk
 * index of MD5 and last-use timestamp pairs is read in Awake. Entries older than timeToChangeImg
 * days count as missing. Use times gathered between writes are merged into the index every 60
 * seconds from Update, and the index file is rewritten on each new disk save.
 */
using UnityEngine;
using System;
using System.Security.Cryptography;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Events;

public class HeadImageDownload : MonoBehaviour
{
    public delegate void OnIconLoaded(Texture2D texture);
    static HeadImageDownload mInstance;

    /// <summary>
    /// Caps both the in-memory texture list and the disk index at 100 entries.
    /// </summary>
    int maxSize = 100;

    List<HeadImageDownload.IconIndexNode> iconIndexList = new List<HeadImageDownload.IconIndexNode>();

    /// <summary>
    /// One multicast delegate per URL, so several views waiting on the same URL share one download.
    /// </summary>
    Dictionary<string, OnIconLoaded> onLoadFinishDic = new Dictionary<string, HeadImageDownload.OnIconLoaded>();
    List<string> onLoadingUrls = new List<string>();

    /// <summary>
    /// Pending last-use timestamps keyed by MD5, copied into iconIndexList by RecordUsed.
    /// </summary>
    Dictionary<string, HeadImageDownload.IconIndexNode> iconUsedtimeCached = new Dictionary<string, HeadImageDownload.IconIndexNode>();

    /// <summary>
    /// In days: a disk entry last used more than 1 day ago is downloaded again.
    /// </summary>
    double timeToChangeImg = 1;
    string cacheDir = "img_cache/";
    string cacheTextName = "used_time_text/CacheTextureList";
    float timeToRefresh = float.MaxValue;

    /// <summary>
    /// Created on demand as a persistent GameObject. Awake runs inside AddComponent, so the index
    /// is parsed before the first request.
    /// </summary>
    public static HeadImageDownload instance
    {
        get
        {
            if (mInstance == null)
            {
                GameObject go = new GameObject();
                DontDestroyOnLoad(go);
                go.name = "HeadImgDownload";
                mInstance = go.AddComponent<HeadImageDownload>();
            }
            return mInstance;
        }
    }
    public  HeadImageDownload() { }

    private void Awake() 
    {
        this.ParseUsedCountText();
        timeToRefresh = Time.time + 60;
    }

    void Update() 
    {
        // For example, Awake at time 5 sets 65; the first frame after 65 calls RecordUsed, which
        // moves the next refresh to 125.
        if (timeToRefresh < Time.time) {
            RecordUsed();
        }
    }

    public void GetImageFromUrl(string url, bool dontCache = false, UnityAction onDownload = null, OnIconLoaded onLoaded = null) 
    {
        if (string.IsNullOrEmpty(url))
        {
            return;
        }

        // The callback is registered before any lookup so every path can fire it. A memory hit
        // runs it before this method returns; a disk hit or download runs it later.
        RegisterLoadedCallback(url, onLoaded);
        Texture2D image = this.GetTextureFromRam(url);
        if (image != null)
        {
            if (this.onLoadFinishDic != null)
            {
                ExecuteCallback(url, image);
            }
        }
        else 
        {
            string md5 = GetUrlMD5(url);
            if (HaveTextureInFile(md5,url))
            {
                CoroutineProxy.Start(LoadFromFile(url, md5));
            }
            else 
            {
                if (null != onDownload) {
                    onDownload.Invoke();
                }
                // Same hash as GetUrlMD5, so this use time matches the index entry written if the
                // download is saved.
                iconUsedtimeRegister(Utils.StringToMD5(url),1);
                if (!this.onLoadingUrls.Contains(url))
                {
                    CoroutineProxy.Start(LoadWithWWW(url, !dontCache));
                }
                
            }
        }
    }

    private void RegisterLoadedCallback(string url, OnIconLoaded cb) {
        if (cb == null) 
        {
            return;
        }
        if (this.onLoadFinishDic.ContainsKey(url)) {
            this.onLoadFinishDic[url] += cb;
        } else {
            this.onLoadFinishDic.Add(url, cb);
        }
    }

    /// <summary>
    /// Static, and a no-op when no instance exists, so destroying a view never creates the
    /// downloader. Removing the last handler leaves null, and the key is then deleted.
    /// </summary>
    public static void UnRegisterLoadedCallback(string url, OnIconLoaded cb)
    {
        if (mInstance == null)
        {
            return;
        }
        if (!string.IsNullOrEmpty(url) && instance.onLoadFinishDic.ContainsKey(url))
        {
            instance.onLoadFinishDic[url] -= cb;
            if (instance.onLoadFinishDic[url]==null)
            {
                instance.onLoadFinishDic.Remove(url);
            }
        }
    }

    private void ExecuteCallback(string url, Texture2D texture)
    {
        if (string.IsNullOrEmpty(url) || texture==null)
        {
            return;
        }
        if (this.onLoadFinishDic.ContainsKey(url))
        {
            // All handlers for the URL run, then the entry is removed, so each registration fires
            // at most once.
            this.onLoadFinishDic[url](texture);
            this.onLoadFinishDic.Remove(url);
        }
    }

    private IEnumerator LoadWithWWW(string url, bool needCached) 
    {
        onLoadingUrls.Add(url);
        WWW www = new WWW(url);

        yield return www;
        // The URL is cleared from the in-flight list when WWW finishes, whether or not it
        // succeeded.
        onLoadingUrls.Remove(url);
        this.ParseWWW_To_Texture(www, url, needCached);
    }

    void ParseWWW_To_Texture(WWW www, string url, bool needCached) 
    {
        // On a download error this returns without running callbacks or caching anything.
        if (www.error != null && !string.IsNullOrEmpty(www.error)) 
        {
            return;
        }

        string contentType = www.responseHeaders["CONTENT-TYPE"];
        string type = this.GetType(contentType);
        if (!String.IsNullOrEmpty(type))
        {
            Texture2D texture;
            if (type == "gif")
            {
                texture = UnityGifTexture.GetTexture(www.bytes, FilterMode.Bilinear, TextureWrapMode.Clamp, false);
            }
            else
            {
                texture = www.texture;
            }
            if (this.onLoadFinishDic != null)
            {
                ExecuteCallback(url, texture);
            }
            else
            {
                Debug.LogError("not callback" + www.url);
            }

            // The player's own headUrl is kept only in memory. HaveTextureInFile also refuses it,
            // so it is never read from or written to disk.
            if (url != Global.userData.headUrl)
            {
                this.SaveImgToLocal(texture, url, needCached);
            }
            else {
                this.AddTexture(url,texture);
            }
        }
    }

    private string GetType(string contentType)
    {
        // For example, "image/JPEG" splits into "image" and "JPEG" and returns "jpeg". The first
        // part is compared case-sensitively.
        string[] typeSplit = contentType.Split('/');
        if (typeSplit[0] == "image")
        {
            if (typeSplit[1].ToLower() == "png" || typeSplit[1].ToLower() == "jpeg" || typeSplit[1].ToLower() == "gif")
            {
                return typeSplit[1].ToLower();
            }
        }

        return string.Empty;
    }

    private bool HaveTextureInFile(string MD5,string url)
    {
        // A file hit needs a non-empty MD5, a URL other than the player's headUrl, and an existing
        // PNG. Freshness then comes from the index node's usedTime; with timeToChangeImg 1, an
        // entry last used at 10:00 expires at 10:00 the next day.
        bool isCached = !String.IsNullOrEmpty(MD5) && Global.userData.headUrl != url && File.Exists(GetCachedPngPath(MD5));
        bool isoutTime = true;
        if (isCached)
         {
            IconIndexNode node = GetItemFromList(MD5);
            DateTime usedTime = NewDays.ConvertIntDateTime(node.usedTime);
            isoutTime = DateTime.Compare(DateTime.Now,usedTime.AddDays(this.timeToChangeImg)) > 0;
        }
        return isCached && (!isoutTime);
    }

    private void SaveImgToLocal(Texture2D texture,string url,bool needCached) {

        // Disk caching happens only when the caller did not pass dontCache and the game is not
        // running in the editor. The memory list is updated either way.
        if (needCached && !Utils.IsUnityEditor())
        {
            string MD5 = GetUrlMD5(url);
            if (!string.IsNullOrEmpty(MD5))
            {
                iconUsedtimeRegister(MD5,1);
                // Besides merging pending use times before the index is written, this also moves
                // the periodic refresh 60 seconds later.
                this.RecordUsed();
                this.CachedTexture(MD5, texture);
            }
        }
        this.AddTexture(url,texture);
    }
    private void iconUsedtimeRegister(string MD5,int usedCount) {
        if (iconUsedtimeCached.ContainsKey(MD5))
        {
            iconUsedtimeCached[MD5].usedTime = NewDays.LocalTimeStamp;
        }
        else
        {
            IconIndexNode node = new IconIndexNode(MD5, NewDays.LocalTimeStamp);
            iconUsedtimeCached.Add(MD5,node);
        }
    }

    void CachedTexture(string MD5, Texture2D texture)
    {
        this.TextureCachedManage(MD5, texture);
        this.WriteText();
    }

    void TextureCachedManage(string MD5, Texture2D texture)
    {
        // When the index is full, the node with the smallest usedTime is evicted and its PNG
        // deleted. On ties the earliest node wins because the comparison is strict.
        if (iconIndexList.Count >= this.maxSize)
        {
            string minMD5 = iconIndexList[0].MD5;
            long minUsed = iconIndexList[0].usedTime;
            IconIndexNode minNode = iconIndexList[0];
            for (int i=1; i<iconIndexList.Count; i++)
            {
                if (minUsed > iconIndexList[i].usedTime)
                {
                    minUsed = iconIndexList[i].usedTime;
                    minMD5 = iconIndexList[i].MD5;
                    minNode = iconIndexList[i];
                }
            }
            iconIndexList.Remove(minNode);
            File.Delete(this.GetCachedPngPath(minMD5));
        }
        IconIndexNode nowNode = new IconIndexNode(MD5,NewDays.LocalTimeStamp);
        iconIndexList.Add(nowNode);

        string cachedPngPath = this.GetCachedPngPath(MD5);
        FileEx.WriteAllBytes(cachedPngPath, texture.EncodeToPNG());
    }

    private IconIndexNode GetItemFromList(string MD5)
    {
        foreach (IconIndexNode node in iconIndexList)
        {
            if (node.MD5==MD5)
            {
                return node;
            }
        }
        return null;
    }

    private void RecordUsed() {
        // The timer advances even when nothing is pending. Pending times with no matching index
        // node stay in the dictionary.
        timeToRefresh += 60;
        if (iconUsedtimeCached.Count == 0) {
            return;
        }
        foreach (IconIndexNode node in iconIndexList)
        {
            if (iconUsedtimeCached.ContainsKey(node.MD5))
            {
                node.usedTime = iconUsedtimeCached[node.MD5].usedTime;
                iconUsedtimeCached.Remove(node.MD5);
            }
        }
    }

    class IconIndexNode
    {
        public string MD5;
        public long usedTime;

        public IconIndexNode(string md5 ,long usedtime)
        {
            this.MD5 = md5;
            this.usedTime = usedtime;
        }
    }

    /// <summary>
    /// Rewrites the whole index file from iconIndexList each time.
    /// </summary>
    private void WriteText() {
        //write new content to text
        FileEx.WriteAllText(GetCacheFilePath() + this.cacheTextName, CreateUsedCountContent(), Encoding.UTF8);
    }

    private void AddTexture(string url, Texture2D texture)
    {
        // Duplicates are ignored. A full list drops index 0, the oldest added, regardless of how
        // recently it was used.
        if (string.IsNullOrEmpty(url) || texture == null || urls.Contains(url))
        {
            return;
        }

        if (this.urls.Count >= this.maxSize)
        {
            this.urls.RemoveAt(0);
            this.textures.RemoveAt(0);
        }
        this.urls.Add(url);
        this.textures.Add(texture);
    }

    private void ParseUsedCountText() {
        if (!File.Exists((GetCacheFilePath()) + this.cacheTextName))
        {
            return;
        }
        string text = File.ReadAllText(GetCacheFilePath() + cacheTextName);
        // Each non-empty line is "md5=timestamp": "ab12=500" gives MD5 "ab12" and usedTime 500.
        // Lines beyond maxSize are dropped by nodeRegister.
        string[] nodes = text.Split('\n');
        foreach (string node in nodes)
        {
            if (node.Length > 0)
            {
                int split = node.IndexOf("=");
                IconIndexNode iconNode = new IconIndexNode(node.Substring(0,split),long.Parse(node.Substring(split+1,node.Length-split-1)));
                this.nodeRegister(iconNode);
            }
        }
    }

    private void nodeRegister(IconIndexNode node)
    {
        if (this.iconIndexList.Count >= this.maxSize)
        {
            return;
        }
        this.iconIndexList.Add(node);
    }

    private string CreateUsedCountContent()
    {
        string content = string.Empty;
        foreach (IconIndexNode node in iconIndexList)
        {
            content += node.MD5 + "=" + node.usedTime.ToString() + "\n";
        }
        return content;
    }

    string GetCacheFilePath() {
        return Env.dataPath + this.cacheDir;
    }

    string GetUrlMD5(string url)
    {
        string urlMD5 = Utils.StringToMD5(url);
        return urlMD5;
    }

    IEnumerator LoadFromFile(string url, string MD5)
    {
        // The cached PNG is read back through WWW using a "File:" prefixed path.
        string filePath = "File:" + GetCachedPngPath(MD5);
        WWW www = new WWW(filePath);
        yield return www;
        if (this.onLoadFinishDic != null)
        {
            this.ExecuteCallback(url, www.texture);
        }
    }

    private Texture2D GetTextureFromRam(string url)
    {
        // urls and textures are parallel lists; the same index addresses a URL and its texture.
        int index = this.urls.IndexOf(url);
        if (index >= 0)
        {
            return this.textures[index];
        }
        return null;
    }

    string GetCachedPngPath(string MD5)
    {
        return GetCacheFilePath()+ MD5 + ".png";
    }

    List<string> urls = new List<string>();
    List<UnityEngine.Texture2D> textures = new List<Texture2D>();
}
