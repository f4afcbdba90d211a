/*
 * Spawns one shared Canvas from Resources the first time any instance starts and keeps it across
 * scene loads. Once language fonts are loaded, it gives that canvas's first Image the first font's
 * material and a red tint every frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class FontTest : MonoBehaviour
{
    static Image image;

    void Start()
    {
        if (image == null)
        {
            GameObject go = Instantiate(Resources.Load<GameObject>("Canvas")) as GameObject;
            DontDestroyOnLoad(go);
            image = go.GetComponentInChildren<Image>();
        }
    }

    void Update()
    {
        if (Language.fonts != null && Language.fonts.Length > 0)
        {
            image.material = Language.fonts[0].material;
            image.color = Color.red;
        }
    }
}
