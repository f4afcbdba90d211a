/*
 * Each frame, when the parent's width changes, adjusts this rect's horizontal offsets so its width
 * is a whole multiple of the sprite's texture width, centred in the parent.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
public class DashLineFixedWidth : MonoBehaviour {
    private RectTransform rectTransform;
    private float             offsetWidth;
    private float             imageWidth;
    private float width;

    void Start () {
        rectTransform   = transform as RectTransform;
        // The starting inset, left offset minus right offset, is read once in Start.
        offsetWidth = rectTransform.offsetMin.x - rectTransform.offsetMax.x;
        Image image     = GetComponent<Image>();
        imageWidth      = image.sprite.textureRect.width;
    }

    // Update is called once per frame
    void Update () {
        OnWidthChanged();
    }

    private void OnWidthChanged() {
        RectTransform parent = transform.parent as RectTransform;
        if (parent != null) {
            if (width != parent.rect.width) {
                width = parent.rect.width;
                // Example: parent width 100, offsetWidth 10 and imageWidth 8 give ceil(90/8) = 12
                // tiles and a length of 96, so the offsets become 2 and -2.
                float length = Mathf.Ceil((width - offsetWidth) / imageWidth) * imageWidth;
                rectTransform.offsetMin = new Vector2((width - length) * 0.5f, rectTransform.offsetMin.y);
                rectTransform.offsetMax = new Vector2(-(width - length) * 0.5f, rectTransform.offsetMax.y);
            }
        }
    }
}
