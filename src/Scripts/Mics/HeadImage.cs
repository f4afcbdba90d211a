/*
 * Shows an avatar on an Image or a RawImage. A positive HeadId picks a built-in head sprite. An
 * http or https URL is fetched through HeadImageDownload, with OnDownload showing head 27 while it
 * loads and ImageLoadFinished applying the texture. Any other string also falls back to head 27.
 * When round is set, downloaded images use the "Material/Head" material loaded by the static Init.
 * The download callback is keyed by mUrl and removed before switching URLs and on destroy.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class HeadImage : MonoBehaviour
{
    private static bool isInited = false;
    public bool round = true;
    public bool doNotCache = false;
    private static Material mat;
    private string mUrl = null;
    private Image _img = null;
    private Image img { 
        get {
            if (_img == null && gameObject != null) 
            {
                _img = gameObject.GetComponent<Image>();
            }
            return _img;
        }
    }

    /// <summary>
    /// mat stays null until Init has run once, so round downloads only get the material after this
    /// call.
    /// </summary>
    public static void Init() 
    {
        if (!isInited) 
        {
            isInited = true;
            mat = Resources.Load("Material/Head") as Material;
        }
    }

    /// <summary>
    /// 设置头像
    /// 1. 如果是HeadAssets，则直接从Assets读取
    /// 2. 如果是URL，则判断是否是roundimg
    /// </summary>
    public void SetHead(int HeadId, string Url) 
    {
        // A positive id wins over Url. For example, HeadId 12 becomes "head/12" and the passed Url
        // is ignored.
        Url = HeadId > 0 ? "head/" + HeadId : Url;
        Image img = transform.GetComponent<Image>();
        RawImage rimg = null;
        if (this.img == null)
        {
            rimg = transform.GetComponent<RawImage>();
        }
        if (img != null) 
        {
            img.enabled = true;
        }
        else 
        {
            rimg.enabled = true;
        }
        string _url = Url.ToLower();
        if (_url.StartsWith("http://") || _url.StartsWith("https://")) {
            // Removes the callback for the previous URL so a late download cannot overwrite the
            // new head. A new delegate with the same target and method compares equal, so it
            // removes the registered one.
            HeadImageDownload.UnRegisterLoadedCallback(this.mUrl,new HeadImageDownload.OnIconLoaded(ImageLoadFinished));
            this.mUrl = Url;
            HeadImageDownload.instance.GetImageFromUrl(this.mUrl, this.doNotCache, this.OnDownload,this.ImageLoadFinished);
        } else {
            this.mUrl = Url;
            Sprite sprite = null;
            bool indexHead = false;
            if (_url.StartsWith("head/")) {
                // Parses the number after the prefix: "head/12" yields Global.GetHead(12).
                sprite = Global.GetHead(int.Parse(this.mUrl.Substring("head/".Length)));
            } else {
                indexHead = true;
                // Any string that is neither a URL nor "head/..." shows head 27, and indexHead
                // makes the branch below clear the material.
                sprite = Global.GetHead(27);
            }

            if (sprite != null) {
                if (this.round && img != null) {
                    if(!_url.StartsWith("head/")){
                        if (!IsUsingRoundMaterial() && !indexHead)
                         {
                            img.material = mat;
                        }
                        else {
                            img.material = null;
                        }
                    } else {
                        // Built-in heads drop the round material, which is detected by "Head" in
                        // the material's name.
                        if (img.material.ToString().Contains("Head")) {
                            img.material = null;
                        }
                    }
                }
                if (img != null) {
                    img.sprite = sprite;
                } else {
                    rimg.texture = sprite.texture;
                }
            }
        }
    }

    private void OnDownload() 
    {
        if (img == null)
        {
            RawImage rimg = gameObject.GetComponent<RawImage>();
            Sprite sprite = Global.GetHead(27);
            if (rimg != null && sprite != null)
            {
                rimg.texture = sprite.texture;
            }
            return;
        }
        if (this.round) 
        {
            img.material = null;
        }
        img.sprite = Global.GetHead(27);
    }

    private void ImageLoadFinished(Texture2D image)
    {
        // Unity's overloaded == also catches a destroyed component when the download finishes
        // after teardown.
        if (this == null || image==null){
            return;
        }
        if (img == null){
            RawImage rimg = gameObject.GetComponent<RawImage>();
            if (rimg != null) {
                rimg.texture = image;
            }
            return;
        }
        RectTransform rectT = gameObject.GetComponent<RectTransform>();
        if (rectT == null)
         {
            Debug.LogError(string.Format("NullReference. rectT:{0}",rectT==null));
            return;
        } else {
            Rect rect = new Rect(0,0,image.width,image.height);
            if (round && !IsUsingRoundMaterial()) {
                img.material = mat;
            }
            // The sprite covers the whole texture and uses the RectTransform's pivot, so a 64x64
            // image gives Rect(0, 0, 64, 64).
            img.sprite = Sprite.Create(image,rect,rectT.pivot);
        }
    }

    private bool IsUsingRoundMaterial()
    {
       // Round mode is detected only by the material name containing "Head".
       return  (img.material.ToString()).Contains("Head");
    }

    void OnDestroy()
    {
        HeadImageDownload.UnRegisterLoadedCallback(this.mUrl,new HeadImageDownload.OnIconLoaded(ImageLoadFinished));
    }

}
