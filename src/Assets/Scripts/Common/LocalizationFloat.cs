/*
 * Sets a UI element's width or height at Start to a per-language value, either as a
 * LayoutElement's preferred size, adding that component if absent, or straight into the
 * RectTransform's sizeDelta. The sizeDelta authored in the scene is the fallback when the language
 * is unlisted or its value is NaN.
 */
using UnityEngine;
using UnityEngine.UI;

public class LocalizationFloat : MonoBehaviour {

	public enum Type {
		SizeDeltaX = 101,
		SizeDeltaY = 102
	}

	/// <summary>
	/// Parallel arrays: values[i] applies when languages[i] is current, so values needs an entry
	/// for every language.
	/// </summary>
	public string[] languages;
	public float[] values;
	public Type type = Type.SizeDeltaX;
	public bool layoutElement;

	float mDefaultValue = float.NaN;

	void Start() {
		this.mDefaultValue = this.GetDefaultValueInternal();
		if (this.layoutElement) {
			LayoutElement element = this.GetComponent<LayoutElement>();
			if (element == null) {
				element = this.gameObject.AddComponent<LayoutElement>();
			}
			switch (this.type) {
			case Type.SizeDeltaX:
				element.preferredWidth = this.GetValue();			
				break;
			case Type.SizeDeltaY:
				element.preferredHeight = this.GetValue();	
				break;
			}
		} else {
			RectTransform rectTransform = this.transform as RectTransform;
			if (rectTransform != null) {
				switch (this.type) {
				case Type.SizeDeltaX:
					rectTransform.sizeDelta = new Vector2(this.GetValue(), rectTransform.sizeDelta.y);			
					break;
				case Type.SizeDeltaY:
					rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, this.GetValue());			
					break;
				}
			}
		}
	}

	public float GetValue() {
		int index = System.Array.IndexOf(this.languages, Language.CurrentLanguage);
		// e.g. languages {English, French} with values {120, NaN}: English gets 120, French gets
		// the fallback.
		return (index >= 0 && float.IsNaN(this.values[index]) == false) ? this.values[index] : this.defaltValue;
	}

	public float defaltValue {
		get {
			// Before Start caches it, or outside play mode, the fallback is read live from
			// sizeDelta.
			if (float.IsNaN(this.mDefaultValue) || Application.isPlaying == false) {
				return this.GetDefaultValueInternal();
			}
			return this.mDefaultValue;
		}
	}


	float GetDefaultValueInternal() {
		RectTransform rectTransform = this.transform as RectTransform;
		float value = 0.0f;
		if (rectTransform != null) {
			switch (this.type) {
			case Type.SizeDeltaX:
				value = rectTransform.sizeDelta.x;
				break;
			case Type.SizeDeltaY:
				value = rectTransform.sizeDelta.y;
				break;
			}
		}
		return value;
	}
}
