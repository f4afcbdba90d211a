/*
 * UI helpers: alpha setters, circular cropping of 100-pixel textures through a cached mask, and
 * conversion of a RectTransform's rect into screen space or into another transform's local space.
 * The rect conversions transform two opposite corners and take the min and max on each axis, so
 * the result is axis-aligned and keeps a positive size even when the transform flips the corners.
 * UISpaceToScreen uses the UI camera; the other two use the scene camera from Global.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIUtils {
    /// <summary>
    /// Loaded from Resources on first use and reused by later calls.
    /// </summary>
    static Texture2D mask_100;

    /// <summary>
    /// Color is a struct, so it is copied, edited and assigned back; setting graphic.color.a in
    /// place would not compile.
    /// </summary>
    public static void SetAlpha(Graphic graphic, float alpha) {
        var color = graphic.color;
        color.a = alpha;
        graphic.color = color;
    }

    public static void SetAlpha(Shadow shadow, float alpha) {
        var color = shadow.effectColor;
        color.a = alpha;
        shadow.effectColor = color;
    }

    /// <summary>
    /// Only textures 100 pixels wide are handled; any other width logs a warning and returns null.
    /// </summary>
    public static Texture2D RoundTexture(Texture2D texture) {
        if (texture == null)
            return null;

        Debug.Log("RoundImage :" + texture.name);

        int sourceSize = texture.width;
        Texture2D maskTexture;
        switch (sourceSize) {
        case 100:
                if (mask_100 == null)
                {
                    mask_100 = Resources.Load<Texture2D> ("Textures/Mask_100");
                }
            maskTexture = mask_100;
            break;
        default:
            Debug.LogWarning("No mask with size of " + sourceSize);
            return null;
        }

        // GetPixels32 requires both textures to be readable.
        var mask = maskTexture.GetPixels32();
        var pixels = texture.GetPixels32();
        var maskColor = new Color32(0, 0, 0, 0);

        for (int x = 0; x < sourceSize; x++)
        {
            for (int y = 0; y < sourceSize; y++)
            {
                // Row-major index with row 0 at the bottom: pixel (3, 2) is 3 + 2 * 100 = 203.
                int index = x + y * sourceSize;
                // Fully transparent mask pixels clear the source pixel; elsewhere the mask's alpha
                // replaces the source alpha, giving a soft edge.
                if (mask[index].a == 0)
                {
                    pixels[index] = maskColor;
                }
                else {
                    pixels[index].a = mask[index].a;
                }
            }
        }

        var roundTexture = new Texture2D(sourceSize, sourceSize);
        roundTexture.SetPixels32(pixels);
        roundTexture.Apply();
        return roundTexture;
    }

    /// <summary>
    /// Each corner goes local to world through TransformPoint, then to pixels through the UI
    /// camera.
    /// </summary>
    public static Rect UISpaceToScreen(RectTransform target) {
        Rect newRect = new Rect();
        Rect originRect = target.rect;
        Vector3 leftBottom = new Vector3(originRect.xMin, originRect.yMin, 0);
        Vector3 rightTop = new Vector3(originRect.xMax, originRect.yMax, 0);

        Vector3 newLeftBottom = Global.uiCamera.WorldToScreenPoint(target.TransformPoint(leftBottom));
        Vector3 newRightTop = Global.uiCamera.WorldToScreenPoint(target.TransformPoint(rightTop));

        newRect.xMin = Mathf.Min(newLeftBottom.x, newRightTop.x);
        newRect.xMax = Mathf.Max(newLeftBottom.x, newRightTop.x);
        newRect.yMin = Mathf.Min(newLeftBottom.y, newRightTop.y);
        newRect.yMax = Mathf.Max(newLeftBottom.y, newRightTop.y);
        return newRect;
    }

    public static Rect WorldSpaceToScreen(RectTransform target) {
        Rect newRect = new Rect();
        Rect originRect = target.rect;
        Vector3 leftBottom = new Vector3(originRect.xMin, originRect.yMin, 0);
        Vector3 rightTop = new Vector3(originRect.xMax, originRect.yMax, 0);

        Vector3 newLeftBottom = Global.camera.cameraComponent.WorldToScreenPoint(target.TransformPoint(leftBottom));
        Vector3 newRightTop = Global.camera.cameraComponent.WorldToScreenPoint(target.TransformPoint(rightTop));

        newRect.xMin = Mathf.Min(newLeftBottom.x, newRightTop.x);
        newRect.xMax = Mathf.Max(newLeftBottom.x, newRightTop.x);
        newRect.yMin = Mathf.Min(newLeftBottom.y, newRightTop.y);
        newRect.yMax = Mathf.Max(newLeftBottom.y, newRightTop.y);
        return newRect;
    }

    /// <summary>
    /// Maps a scene object's rect through the scene camera and the canvas into the local space of
    /// space.
    /// </summary>
    public static Rect WorldSpaceToUISpace(RectTransform target, Transform space) {
        Rect newRect = new Rect();
        Rect originRect = target.rect;
        var canvasRect = Global.canvas.transform as RectTransform;

        // Viewport coordinates run from 0 to 1 across the camera view.
        Vector3 leftTop3 = Global.camera.cameraComponent.WorldToViewportPoint (target.TransformPoint(new Vector3(originRect.xMin, originRect.yMax, 0)));
        Vector3 rightBottom3 = Global.camera.cameraComponent.WorldToViewportPoint (target.TransformPoint(new Vector3(originRect.xMax, originRect.yMin, 0)));
        
        // Shifts viewport coordinates to centred canvas units: with a canvas width of 1080,
        // viewport x 0.75 becomes (0.75 - 0.5) * 1080 = 270.
        leftTop3.x = (leftTop3.x - 0.5f) * canvasRect.sizeDelta.x; 
        leftTop3.y = (leftTop3.y - 0.5f) * canvasRect.sizeDelta.y; 

        rightBottom3.x = (rightBottom3.x - 0.5f) * canvasRect.sizeDelta.x; 
        rightBottom3.y= (rightBottom3.y - 0.5f) * canvasRect.sizeDelta.y; 

        // Canvas-local point to world, then into the local coordinates of space.
        leftTop3 = space.InverseTransformPoint (Global.canvas.transform.TransformPoint (leftTop3));
        rightBottom3 = space.InverseTransformPoint (Global.canvas.transform.TransformPoint (rightBottom3));

        newRect.xMin = Mathf.Min(leftTop3.x, rightBottom3.x);
        newRect.xMax = Mathf.Max(leftTop3.x, rightBottom3.x);
        newRect.yMin = Mathf.Min(leftTop3.y, rightBottom3.y);
        newRect.yMax = Mathf.Max(leftTop3.y, rightBottom3.y);
        return newRect;
    }

    /// <summary>
    /// NameToLayer returns -1 for an unknown layer name and an object's layer is never -1, so a
    /// missing layer name never matches.
    /// </summary>
    public static bool IsUILayer(GameObject go)
    {
        if (go == null)
        {
            return false;
        }
        return go.gameObject.layer == LayerMask.NameToLayer("UI") 
            || go.gameObject.layer == LayerMask.NameToLayer("UIEffect");
    }
}
