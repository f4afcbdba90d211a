/*
 * Instantiates the GlobalCanvas prefab from Resources on the first GetCanvas call, caches its
 * RectTransform in a static field and keeps it across scene loads, so later calls return that same
 * canvas.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.Assertions;

public class CanvasSingleton : MonoBehaviour {
    private static RectTransform canvas;
    public static RectTransform GetCanvas() {
        if (canvas == null)
        {
            GameObject prefab = Resources.Load<GameObject>("Prefabs/Common/GlobalCanvas");
            canvas = (Instantiate(prefab) as GameObject).GetComponent<RectTransform>();
            DontDestroyOnLoad(canvas.gameObject);
        }
        return canvas;
    }
}
