/*
 * Applies a Hashtable of values to the sibling Image. The attr entry supplies a Sprite and attr +
 * "_display" turns the Image on or off. Unless scale is set, the RectTransform is resized to the
 * sprite's rect size.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UIImageManager : MonoBehaviour {
    public string attr;
    public bool scale;
    void updateData(Hashtable data)
    {

        if (data.ContainsKey(attr + "_display"))
        {
            gameObject.GetComponent<Image>().enabled = (Boolean)data[attr + "_display"];
        }
        if (data.ContainsKey(attr))
        {
            Sprite sprite = (Sprite)data[attr];
            gameObject.GetComponent<Image>().sprite = sprite;
            if(sprite != null && !scale)
            {
                gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height);
            }    
        }
    }
}
