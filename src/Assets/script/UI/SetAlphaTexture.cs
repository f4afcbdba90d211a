/*
 * On Start, when the Image's sprite has an alpha-split texture, switches the rendering material to
 * the UI/Default shader and clears _AlphaTex.
 */
using UnityEngine;
using UnityEngine.UI;

public class SetAlphaTexture : MonoBehaviour {

    void Start () {
        Image image = GetComponent<Image>();
        if (image.sprite != null && image.sprite.associatedAlphaSplitTexture != null && image.materialForRendering != null) {
            image.materialForRendering.shader = Shader.Find("UI/Default"); ;
            image.materialForRendering.SetTexture("_AlphaTex", null);
        }
    }
}
