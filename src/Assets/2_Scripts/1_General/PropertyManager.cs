/*
 * Applies UI settings to its own GameObject from a Hashtable whose entry under attr is itself a
 * Hashtable keyed by display, imgEnabled, Image, anchoredPostion, position, sizeDelta and
 * localScale.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class PropertyManager : MonoBehaviour {

	public string attr;

    /// <summary>
    /// A null table or one without attr is ignored. The Image and RectTransform are fetched at
    /// first need and reused for later keys. Both anchoredPostion and position set
    /// anchoredPosition, with position applied last and its z dropped. A false display deactivates
    /// the object, but the remaining keys are still applied.
    /// </summary>
    private void UpdateItemProperty(Hashtable ht)
    {
        if (ht != null && ht.ContainsKey(attr))
        {
			Image image = null;
			RectTransform rectTransform = null;
			Hashtable child = (Hashtable)ht[attr];
			if (child.ContainsKey("display"))
			{
				gameObject.SetActive((bool)child["display"]);
			}
			if (child.ContainsKey("imgEnabled"))
			{
				if (image==null) image=gameObject.GetComponent<Image>();
				image.enabled = (bool)child["imgEnabled"];
			}
			if (child.ContainsKey("Image"))
			{
				if (image==null) image=gameObject.GetComponent<Image>();
				image.sprite = (Sprite)child["Image"];
			}
            if (child.ContainsKey("anchoredPostion"))
            {
				if (rectTransform==null) rectTransform=transform.GetComponent<RectTransform>();
				rectTransform.anchoredPosition = (Vector2)child["anchoredPostion"];
			}
			if (child.ContainsKey("position"))
			{
				if (rectTransform==null) rectTransform=transform.GetComponent<RectTransform>();
				rectTransform.anchoredPosition = (Vector3)child["position"];
			}
			if (child.ContainsKey("sizeDelta"))
			{
				if (rectTransform==null) rectTransform=transform.GetComponent<RectTransform>();
				rectTransform.sizeDelta = (Vector2)child["sizeDelta"];
			}
			if (child.ContainsKey("localScale"))
			{
				if (rectTransform==null) rectTransform=transform.GetComponent<RectTransform>();
				rectTransform.localScale = (Vector3)child["localScale"];
			}
		}
	}

}
