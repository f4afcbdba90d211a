/*
 * Picks a HorizontalLayoutGroup's child alignment once, from its child Text. After Start, each
 * frame it waits until the text is non-empty and both rects have a non-zero sizeDelta.y. It then
 * uses UpperLeft if the text's value is at least its own, otherwise MiddleLeft. It never re-checks
 * after deciding, even if the text changes.
 */
using Holoville.HOTween;
using UnityEngine;
using UnityEngine.UI;

public class HorizontalLayoutContent : MonoBehaviour {

    HorizontalLayoutGroup group;
    Text text;
    /// <summary>
    /// Starts true so Update does nothing before Start has found the components.
    /// </summary>
    bool isSeted = true;
	// Use this for initialization
	void Start () {

        group = this.GetComponent<HorizontalLayoutGroup>();
        this.text = this.GetComponentInChildren<Text>();
        this.isSeted = false;
    }

	void Update () {
        if (isSeted)
        {
            return;
        }
        if (!isSeted && this.text!= null && !string.IsNullOrEmpty(this.text.text))
        {
            // Despite the names, these read the y component of sizeDelta, which is the height.
            float textWidth = this.text.transform.GetComponent<RectTransform>().sizeDelta.y;
            float ownWidth = transform.GetComponent<RectTransform>().sizeDelta.y;
            if ((group != null) && textWidth != 0 && ownWidth != 0)
            {
                isSeted = true;
                if (textWidth >= ownWidth)
                {
                    if (group.childAlignment != TextAnchor.UpperLeft)
                        group.childAlignment = TextAnchor.UpperLeft;
                }
                else
                {
                    if (group.childAlignment != TextAnchor.MiddleLeft)
                        group.childAlignment = TextAnchor.MiddleLeft;
                }
            }
        }
	}
}
