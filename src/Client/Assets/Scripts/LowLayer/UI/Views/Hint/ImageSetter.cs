/*
 * Registers every ImageSetter in a static map keyed by its transform. Static callers then set a
 * sprite on whichever registered object lies under a given parent. SetHead chooses between a
 * built-in head sprite and downloading a platform avatar. SetURL downloads that avatar, optionally
 * rounds it and wraps it in a sprite.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
[AddComponentMenu("Brarolia/ImageSetter")]
public class ImageSetter : MonoBehaviour {
	/// <summary>
	/// Inspector default for rounding. actualRound is reset from it whenever a URL image is about
	/// to be loaded.
	/// </summary>
	public bool round;
	[HideInInspector]
	public bool actualRound;//用于获取微信/火星头像确定要不要将图片为圆形的最终标志,在Awake中被初始化.

	/// <summary>
	/// Entries are added in Awake and removed in OnDestroy.
	/// </summary>
	private static Dictionary<Transform, ImageSetter> setters = new Dictionary<Transform, ImageSetter>();
	private Image image;

	void Awake(){
		actualRound = round;

		// A second setter on the same transform is not registered and never fetches its Image.
		if(setters.ContainsKey(transform)){
            Debug.LogError("The transform already has anther ImageSetter.");
			return;
		}
		setters.Add(transform,this);

		image = GetComponent<Image>();
	}

	void OnDestroy(){
		if(setters.ContainsKey(transform)){
			setters.Remove(transform);
		}
	}

	public Sprite sprite{
		set{
			image.sprite = value;
		}
	}

	public IEnumerator SetURL(string url){
        WWW www = new WWW(url);
        yield return www;

        if(string.IsNullOrEmpty(www.error)){
            // The rounding choice is read when the download finishes, so it follows actualRound as
            // set before SetURL started.
            Texture2D texture = actualRound ? UIUtils.RoundTexture(www.texture) : www.texture;

            Rect rect = new Rect(0,0,texture.width,texture.height);
            // The pivot Vector2.zero places the sprite origin at its bottom-left corner.
            Sprite sprite = Sprite.Create(texture,rect,Vector2.zero);
            this.sprite = sprite;
        }
        else{
            Debug.LogWarning("Load Image Error. Url:"+url+" Error:"+www.error);
        }
	}


	public static void SetSprite(Transform target,Sprite sprite){
		ImageSetter setter = GetSetter(target);
		if(setter != null){
			setter.actualRound = setter.round;
			setter.sprite = sprite;
		}
	}

	public static void SetHead(Transform parent,int head,string platformHeadURL){
		ImageSetter setter = GetSetter(parent);
		if(setter != null){
			// A positive head ID uses a built-in sprite, never rounded. Zero or less downloads
			// platformHeadURL.
			if(head > 0){
				setter.actualRound = false;
				setter.sprite = Global.GetHead(head);
			}
			else{
				setter.actualRound = setter.round;
				CoroutineProxy.Start(setter.SetURL(platformHeadURL));
			}
		}
	}

	/// <summary>
	/// Returns the first registered transform that is the parent or lies under it, in dictionary
	/// enumeration order. Returns null if there is none.
	/// </summary>
	private static ImageSetter GetSetter(Transform parent){
		foreach(var kv in setters){
			if(kv.Key.IsChildOf(parent)){
				return kv.Value;
			}
		}
		return null;
	}
	
}
