/*
 * Shows images on the Image or RawImage of the same GameObject, taken from hashtable data holding
 * a Sprite, a head/ reference or an http(s) URL. URLs go through setSyncImg, which checks an
 * in-memory cache of up to 100 textures, then a PNG on disk named by the numeric id captured from
 * the URL if it is under five days old, and otherwise shows a placeholder head while LoadWithWWW
 * downloads. Downloaded png or jpeg images become sprites in ImageLoadFinished and are added to
 * the memory cache. The shared round material from Init is switched on or off depending on the
 * round flag and the kind of image shown.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using LitJson;
using BestHTTP;
using System.Text.RegularExpressions;

public class ImgUtils : MonoBehaviour
{
    //可能因为效率问题，只使用url里的几种常用图片，作为缓存优化
    static int maxSize = 100;
    /// <summary>
    /// urls and textures are parallel lists: the texture at an index belongs to the URL at the same
    /// index.
    /// </summary>
    static List<string> urls = new List<string>(); //图片的url
    static List<Texture2D> textures = new List<Texture2D>();
    /// <summary>
    /// Appended to Env.dataPath to form the folder that holds cached files named &lt;id&gt;.png.
    /// </summary>
    static string cacheDir = "img_cache/";
    public string url;

    public bool isFitImageSize;
    /// <summary>
    /// Defaults to true, so SaveImgToLocal writes nothing to disk unless this is set to false; the
    /// memory cache is filled either way.
    /// </summary>
    public bool doNotCache = true;
	public bool round;	//是否裁剪
	public string attr; //属性仅设置img组件的gameObj可用
    /// <summary>
    /// Age in days after which a disk-cached image is downloaded again: a file written 6 days ago
    /// is stale, one written 4 days ago is reused.
    /// </summary>
    double timeToChangeImg = 5d;
	/// <summary>
	/// Shared material loaded once by Init; IsUsingRoundMaterial recognises a material by its name
	/// containing Head.
	/// </summary>
	static Material mat;
	
    static bool isInited = false;

    private Image _img;

    /// <summary>
    /// Fetches the Image component once and keeps it; it stays null on objects that carry only a
    /// RawImage.
    /// </summary>
    private Image img
    {
        get
        {
            if (this.gameObject != null && _img == null)
            {
                _img = this.gameObject.GetComponent<Image>();
            }
            return _img;
        }
    }

    /// <summary>
    /// The isInited flag makes later calls do nothing, so BestHTTP caching is enabled and the
    /// material loaded only once.
    /// </summary>
    public static void Init()
    {
        if (!isInited)
        {
            isInited = true;
            HTTPManager.IsCachingDisabled = false;
			mat = Resources.Load ("Material/Head") as Material;
        }
    }
		
	void Start()
	{
		// url and attr must be non-null here, since both are trimmed without a check.
		url = url.Trim ();
		attr = attr.Trim ();
	}
    void setSyncImg(string url)
    {
        if (string.IsNullOrEmpty(url))
        {
            return;
        }

        // Memory cache hit: the texture is shown at once and no disk or network work follows.
        Texture2D texture = GetTexture(url);
        if (texture != null)
        {
            ImageLoadFinished(texture);  
            return;
        }

        // The disk cache is used only for URLs with a captured numeric id, never for the current
        // user's own head URL, and only if the file exists.
        string fbid = GetFBIdFromUrl(url);
        if (!string.IsNullOrEmpty(fbid) && Global.userData.headUrl != url && File.Exists(GetCacheFilePath() + fbid + ".png"))
        {
            DateTime fileDT = FileEx.GetLastWriteTime(GetCacheFilePath() + fbid + ".png");
            // Compare is positive when now is later than the write time plus 5 days; a stale file
            // falls through to a fresh download.
            bool isNeedUpdate = DateTime.Compare(DateTime.Now, fileDT.AddDays(timeToChangeImg)) > 0;
            if (!isNeedUpdate)
            {
                CoroutineProxy.Start(loadFromFile(fbid));
                return;
            }
        }
		
		//保证设置的圆边方格的时候不会出现比较丑的矩形边框
		if(round)
		{
			img.material = null;
		}
		
		// A placeholder sprite stays visible while the download runs; LoadWithWWW replaces it on
		// success.
		img.sprite = Global.GetHead(27);
            
        CoroutineProxy.Start(LoadWithWWW(url));
    }

	/// <summary>
	/// Reads two keys built from attr: attr + "_display" sets the component's enabled flag, and
	/// attr itself carries the image. The Image component is preferred; RawImage is looked up only
	/// when no Image exists.
	/// </summary>
	public void updateData(Hashtable data){

            Image icon = gameObject.GetComponent<Image>();
        RawImage rawIcon = null;
            if (icon == null)
            {
                rawIcon = gameObject.GetComponent<RawImage>();
            }

            if(data.ContainsKey (attr + "_display")) {
                if (icon != null)
                {
                    icon.enabled = (bool)data [attr + "_display"];
                }else{
                    rawIcon.enabled = (bool)data [attr + "_display"];
                }

            }
			if(data.ContainsKey (attr))
			{
				// Exact type comparison, so only Sprite and string values are handled and any
				// other type under attr is ignored.
				if(data[attr].GetType() == typeof(Sprite))
				{
                    Sprite _sp = (Sprite)data[attr];
					if(icon != null)
					{
						//处理头像边框
                        bool isNormalUv = IsNormalUV(_sp);
                        if (IsUsingRoundMaterial() && !isNormalUv)
						{
							img.material = null;
                        }else if (IsUsingRoundMaterial() && !isNormalUv)
						{
							img.material = mat;
						}
                        icon.sprite = _sp;
					}else{
                        rawIcon.texture = _sp.texture;
					}
                    // Resizes the RectTransform to the sprite's rect, e.g. a 128x64 sprite gives
                    // sizeDelta (128, 64).
                    if(_sp != null && isFitImageSize)
					{
                        gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(_sp.rect.width, _sp.rect.height);
					}
				}else if(data[attr].GetType() == typeof(string))
				{
                    string _val = (string)data[attr];
                    string _valLower = _val.ToLower();
                    // Absolute URLs are stored in url and sent through the cache and download
                    // path; this prefix check is case sensitive, unlike the head/ check below.
                    if (_val.StartsWith("http://")
                        || _val.StartsWith("https://"))
                    {
                        url = _val;
                        setSyncImg(_val);
                        return;
                    }

                    Sprite _sprite = null;
                    bool isWithoutMaterial = false;
                    // A value like head/3 parses the text after the five-character prefix as an
                    // int for Global.GetHead, and a non-numeric suffix makes int.Parse throw; any
                    // other string gets the placeholder and is flagged to show without the round
                    // material.
                    if (_valLower.StartsWith("head/"))
                    {
                        _sprite = Global.GetHead(int.Parse(_val.Substring(5)));
                    }
                    else
                    {
                        isWithoutMaterial = true;
                        _sprite = Global.GetHead(27);
                    }

                    if (_sprite != null)
                    {
                        // Traced through the flags, round mode ends without the round material:
                        // non-head/ values always have isWithoutMaterial set and reach the null
                        // assignment, and head/ values drop a material whose name contains Head.
                        if (round && icon != null)
                        {
                            if (!_valLower.StartsWith("head/"))
                            {
                                if (!IsUsingRoundMaterial() && !isWithoutMaterial)
                                {
                                    icon.material = mat;
                                }
                                else
                                {
                                    icon.material = null;
                                }
                            }
                            else if (icon.material.ToString().Contains("Head"))
                            {
                                icon.material = null;
                            }
                        }

                        if (icon != null)
                        {
                            icon.sprite = _sprite;
                        }
                        else
                        {
                            rawIcon.texture = _sprite.texture;
                        }
                    }
				}
			}
	}
    bool IsUsingRoundMaterial()
    {
        return (img.material.ToString().Contains("Head"));
    }
	/// <summary>
	/// Unlike updateData, passes any value under attr to setSyncImg as a string with no type check;
	/// an empty attr does nothing.
	/// </summary>
	public void updateImage(Hashtable ht)
    {
        if (attr.Length > 0 && ht.ContainsKey(attr))
        {
            setSyncImg(ht[attr].ToString());
        }
    }

    static bool isFBHead(string url)
    {
        return url.Contains("facebook.com");
    }

    /// <summary>
    /// The Content-Type header is split on '/', e.g. image/jpeg gives [image, jpeg]; only png and
    /// jpeg are used, and other types or a request error leave the placeholder. The user's own head
    /// URL goes only to the memory cache, other URLs through SaveImgToLocal.
    /// </summary>
    IEnumerator LoadWithWWW(string url)
    {
        WWW www = new WWW(url);
        yield return www;
        if (string.IsNullOrEmpty(www.error))
        {
            string contentType = www.responseHeaders["CONTENT-TYPE"];
            string[] contents = contentType.Split('/');
            if (contents[0] == "image")
            {
                if (contents[1].ToLower() == "png" || contents[1].ToLower() == "jpeg")
                {
                    ImageLoadFinished(www.texture);
                    if (url != Global.userData.headUrl)
                    {
                        SaveImgToLocal(www.texture, url);
                    }
                    else {
                        AddTexture(url, www.texture);
                    }
                }
            }
        }
    }

    void ImageLoadFinished(Texture2D image)
    {
        // this == null is Unity's destroyed-object check, so a load finishing after the component
        // is destroyed does nothing.
        if (this == null || image == null || img == null)
        {
            return;
        }

        RectTransform rectT = gameObject.GetComponent<RectTransform>();
        if (rectT == null)
        {
            Debug.LogError(string.Format("NullReference. rectT:{0}", rectT == null));
            return;
        }

        // The sprite covers the whole texture, e.g. 256x256 gives rect (0, 0, 256, 256), pivoted
        // at the RectTransform's pivot.
        Rect rect = new Rect(0, 0, image.width, image.height);
        
		//保证设置的圆边方格的时候不会出现比较丑的矩形边框
		if(round && !IsUsingRoundMaterial())
		{
			img.material = mat;
		}

        img.sprite = Sprite.Create(image, rect, rectT.pivot);
    }

    /// <summary>
    /// 因为有的图片在图集中，图片的大小变了，uv值会变。为了不影响其他的图片，有这个判断
    /// </summary>
    public bool IsNormalUV(Sprite sp)
    {
        // Returns false if any UV coordinate lies strictly between 0 and 1, as for a sprite packed
        // into part of an atlas; a null sprite or UVs of only 0 and 1 count as normal.
        bool normalUV = true;
        Vector2[] uvs = (sp == null ? null : sp.uv);
        if (uvs != null)
        {
            for (int i = 0, imax = uvs.Length; i < imax; ++i)
            {
                if ((uvs[i].x > 0f && uvs[i].x < 1f) || (uvs[i].y > 0f && uvs[i].y < 1f))
                {
                    normalUV = false;
                }
            }
        }
        return normalUV;
    }
    void SetWithDefaultImg(Sprite sp)
    {
		// Removes any round material before showing the given sprite.
		img.material = null;
        img.sprite = sp;
    }
    /// <summary>
    /// 尝试给图片增强边框，可添加处理默认图片，有可能默认图片不圆角
    /// </summary>
    /// <param name="imgType">图片类型</param>
    public void RoundImage(UserImageType imgType)
    {
        // Facebook images gain the round material when round is set, System images lose it, and
        // other values change nothing.
        switch (imgType)
        {
            case UserImageType.Facebook:
                //处理头像边框
                if(round && !IsUsingRoundMaterial()){
                    img.material = mat;
                }
                break;
            case UserImageType.System:
                //处理头像边框
                if(round && IsUsingRoundMaterial()){
                    img.material = null;
                }
                break;
        }
    }

    IEnumerator loadFromFile(string fbid)
    {
        // Reads the disk-cached PNG through WWW using a File: prefix on the cache path, then hands
        // the texture to ImageLoadFinished, which ignores a null texture.
        string filePath = "File:" + GetCacheFilePath() + fbid + ".png";
        WWW www = new WWW(filePath);
        yield return www;
        ImageLoadFinished(www.texture);
    }

    void SaveImgToLocal(Texture2D texture, string url)
    {
        if (this == null)
        {
            return;
        }

        // PNG bytes are written only when caching is enabled, outside the editor, and when the URL
        // yields an id; the memory cache is updated regardless.
        if (!doNotCache && !Utils.IsUnityEditor())
        {
            string fbid = GetFBIdFromUrl(url);
            if (!string.IsNullOrEmpty(fbid))
            {
                string filePath = GetCacheFilePath() + fbid + ".png";
                FileEx.WriteAllBytes(filePath, texture.EncodeToPNG());
            }
        }

        AddTexture(url, texture);
    }

    static string GetCacheFilePath()
    {
        return Env.dataPath + cacheDir;
    }

    static string GetFBIdFromUrl(string url)
    {
        string fbid = string.Empty;
        // Captures the digits between facebook.com/ and the next slash, e.g. a URL containing
        // facebook.com/12345/picture yields 12345; no match returns an empty string.
        Regex reg = new Regex(@"facebook.com/(?<fbid>\d+)/");
        Match match = reg.Match(url);
        if (match.Success)
        {
            fbid = match.Groups["fbid"].Value;
        }
        return fbid;
    }

    static void AddTexture(string url, Texture2D texture)
    {
        // Empty URLs, null textures and already cached URLs are skipped, so no URL is stored
        // twice.
        if (string.IsNullOrEmpty(url) || texture == null || urls.Contains(url))
        {
            return;
        }

        // At 100 entries the oldest pair at index 0 is evicted; lookups never reorder the lists,
        // so eviction is first-in first-out.
        if (urls.Count >= maxSize)
        {
            urls.RemoveAt(0);
            textures.RemoveAt(0);
        }
        urls.Add(url);
        textures.Add(texture);
    }

    static Texture2D GetTexture(string url)
    {
        // Linear search over urls; null means a miss, which makes setSyncImg fall back to disk or
        // download.
        int index = urls.IndexOf(url);
        if (index >= 0)
        {
            return textures[index];
        }

        return null;
    }
}
