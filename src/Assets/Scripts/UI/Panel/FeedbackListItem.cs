/*
 * A chat-style list entry whose text and background bubble resize to fit the message. The message
 * setter measures the text's preferred width and clamps it between a minimum and the text's
 * original width. It then clamps the preferred height and sizes the background and the
 * LayoutElement height to match. FeedbackType names the values 0 and 1 for user and admin entries.
 */
using UnityEngine;
using UnityEngine.UI;

public class FeedbackListItem : MonoBehaviour
{
    private static Vector2 textMin;
    private static Vector2 textMax;

    public Text text;
    public RectTransform background;

    [HideInInspector]
    public int feedbackType;

    private static Vector2 backgroundDeltaSize = Vector2.zero;
    private static Vector2 backgroundMin = new Vector2(162, 100);

    private LayoutElement layout;

    void Awake()
    {
        layout = GetComponent<LayoutElement>();
    }

    public string message
    {
        get { return text.text; }
        set
        {
            // The padding between background and text, and the clamp bounds, are measured once
            // from the first item and shared through static fields. For example, a padding of
            // 20x20 gives a text minimum of 142x80.
            if (backgroundDeltaSize == Vector2.zero)
            {
                backgroundDeltaSize = background.sizeDelta - text.rectTransform.sizeDelta;
                textMin = backgroundMin - backgroundDeltaSize;
                textMax = new Vector2(text.rectTransform.rect.width, int.MaxValue);
            }

            if (text.text == value)
                return;

            text.text = value;

            // The width is set first, with the height held at textMin.y, so that preferredHeight
            // is then measured at the new width.
            float w = text.preferredWidth;
            float width = Mathf.Clamp(w, textMin.x, textMax.x);
            Vector2 size = new Vector2(width, textMin.y);
            text.rectTransform.sizeDelta = size;

            size.y = Mathf.Clamp(text.preferredHeight, textMin.y, textMax.y);
            background.sizeDelta = size + backgroundDeltaSize;
            layout.preferredHeight = background.sizeDelta.y;

            // Text wider than the maximum wraps and is left-aligned; narrower text is centered.
            text.alignment = w > textMax.x ? TextAnchor.MiddleLeft : TextAnchor.MiddleCenter;
        }
    }
}

public class FeedbackType
{
    public const int User = 0;
    public const int Admin = 1;
}
