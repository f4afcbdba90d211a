/*
 * Shows a one-instance tooltip bubble. Start registers the instance and hides it at zero scale.
 * Show sizes the bubble to its text, moves it to the given point and scales it up over 0.4
 * seconds. While the bubble is at full size, any left mouse press scales it back down and then
 * deactivates it.
 */
using UnityEngine;
using UnityEngine.UI;
using Holoville.HOTween;

/// <summary>
/// 道具详情
/// </summary>
public class UIShopItemDesc : MonoBehaviour
{
    private static UIShopItemDesc uiDesc;
    private Vector2 backgroundDeltaSize = Vector2.zero;
    public Text text;
    private Vector2 textMin;
    private Vector2 textMax;
    void Start()
    {
        // Show does nothing until this Start has run and set the static instance.
        uiDesc = this;
        gameObject.SetActive(false);
        transform.localScale = Vector3.zero;
    }
    void Update()
    {

        if (Input.GetMouseButtonDown(0))
        {
            // IOS刷新bug临时修改
            if (transform.localScale != Vector3.one)
            {
                return;
            }

            HOTween.Kill(transform);
            HOTween.To(transform, 0.4f, new TweenParms().Prop("localScale", Vector3.zero).Ease(EaseType.EaseInBack).OnComplete(delegate ()
            {
                gameObject.SetActive(false);
            }));
        }
    }

    public static void Show(Vector3 pos, string txt)
    {
        if (uiDesc == null) { return; }
        uiDesc.ChangeSize(txt);
        uiDesc.transform.position = pos;
        uiDesc.transform.localScale = Vector3.zero;
        uiDesc.gameObject.SetActive(true);

        HOTween.Kill(uiDesc.transform);
        HOTween.To(uiDesc.transform, 0.4f, new TweenParms().Prop("localScale", Vector3.one).Ease(EaseType.EaseOutBack));
    }

    private void ChangeSize(string txt)
    {
        RectTransform trans = transform as RectTransform;
        // 来调整背景边框大小
        if (backgroundDeltaSize == Vector2.zero)
        {
            backgroundDeltaSize = trans.sizeDelta - text.rectTransform.sizeDelta;
            textMin = text.rectTransform.sizeDelta;
            // Width is capped at 322 while height is effectively unbounded, so long text wraps and
            // grows downward.
            textMax = new Vector2(322, 0x7fffffff);
        }

        text.text = txt;

        float width = Mathf.Clamp(text.preferredWidth, textMin.x, textMax.x);
        Vector2 sizeDelta = new Vector2(width, textMin.y);
        // The width is applied before preferredHeight is read, so the height is measured for the
        // wrapped width; for example, a preferred width of 500 is clamped to 322 and the height
        // then covers the extra lines.
        text.rectTransform.sizeDelta = sizeDelta;

        sizeDelta.y = Mathf.Clamp(text.preferredHeight, textMin.y, textMax.y);
        text.rectTransform.sizeDelta = sizeDelta;

        trans.sizeDelta = sizeDelta + backgroundDeltaSize;
        // Keeps the pivot 47 units from the left edge at any width; for example, a width of 400
        // gives a pivot x of 0.1175.
        trans.pivot = new Vector2(47f / trans.sizeDelta.x, 0f);
    }
}
