/*
 * Plays a repeating swipe hint from a start target to an end target. In each cycle a hand fades
 * and scales in, slides to the end while a line stretches after it, then fades out. One shared
 * instance is loaded on demand and parented under PetGuide.guide. Show loops until
 * PetGuide.draggingFinished turns true. Hide fades the whole overlay, kills the stored tweens and
 * destroys the object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class NewGuideSwipe : MonoBehaviour {
    public static NewGuideSwipe Instance;
    /// <summary>
    /// Static because the static Show loads it; OnDestroy unloads it.
    /// </summary>
    private static GameAssetRequest request;
    public RectTransform hand;
    public RectTransform line;
    public RectTransform handEffect;
    public RectTransform endEffect;
    public RectTransform endPos;
    public RectTransform startPos;

    private CanvasGroup cg;
    private CanvasGroup handCanvasGroup;

    /// <summary>
    /// Kept in fields so HideAll can kill tweens still running when the overlay is dismissed.
    /// </summary>
    private Tweener showHandAlphaTweener;
    private Tweener showHandScaleAndPosTweener;
    private Tweener handMoveTweener;
    private Tweener lineScaleTweener;
    private Tweener hideHandAlphaTweener;

    // Use this for initialization
    void Awake () {
        cg = GetComponent<CanvasGroup>();
        cg.alpha = 1;
        handCanvasGroup = hand.GetComponent<CanvasGroup>();
        line.gameObject.SetActive(false);
        handEffect.gameObject.SetActive(false);
        endEffect.gameObject.SetActive(false);
        // Stretches the overlay to fill its parent, so local points computed in Show match the
        // parent's area.
        RectTransform rt = (transform as RectTransform);
        rt.localScale = Vector3.one;
        rt.anchoredPosition = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.anchorMin = Vector2.zero;
    }
	
	void OnDestroy () {
        request.Unload();
    }
    #region
    public static IEnumerator Show(RectTransform StartPos, RectTransform EndPos, Vector2 startOffset, Vector2 endOffset, float delay = 1, float lineScaleFactor = 2)
    {
        if(Instance == null)
        {
            request = GameAssets.LoadAsync<GameObject> ("Guide/NewGuideSwipe");
            yield return request;
            GameObject go = GameObject.Instantiate(request.asset as GameObject);
            Instance = go.GetComponent<NewGuideSwipe>();
            go.transform.SetParent(PetGuide.guide.transform, false);
        }

		Instance.cg.alpha = 1;

        Vector2 posStart = Vector2.zero;
        // The target's world position goes to screen space through the UI camera, then into the
        // overlay's local space with a null camera, which is Unity's convention for an overlay
        // canvas. If the conversion fails, the previous start position is kept.
        if(RectTransformUtility.ScreenPointToLocalPointInRectangle(Instance.transform.GetComponent<RectTransform> (), Global.uiCamera.WorldToScreenPoint(StartPos.position), null, out posStart))
        {
            Instance.startPos.anchoredPosition = new Vector2(posStart.x, posStart.y) + startOffset;
        }

        Vector2 posEnd = Vector2.zero;
        if(RectTransformUtility.ScreenPointToLocalPointInRectangle(Instance.transform.GetComponent<RectTransform>(), Global.uiCamera.WorldToScreenPoint(EndPos.position), null, out posEnd))
        {
            Instance.endPos.anchoredPosition = new Vector2(posEnd.x, posEnd.y) + endOffset;
        }

        #region 拖拽动画
        // The flag is checked only between full cycles, so a cycle that has started still
        // finishes. With the defaults, one cycle lasts about 0.4 + 1 + 0.6 + 1 = 3 seconds.
        while (!PetGuide.draggingFinished)
        {
            yield return Instance.ShowHand(Instance.startPos.anchoredPosition);

            yield return Instance.MoveHand(lineScaleFactor);

            yield return Instance.HideHand();

            yield return new WaitForSeconds(delay);
        }
        #endregion
    }

    #region
    IEnumerator ShowHand(Vector2 endShowHandPos)
    {
        handCanvasGroup.alpha = 0;
        hand.localScale = 1.3f * Vector3.one;
        // The hand enters from 150 units right of and below its resting point, at 1.3 times its
        // size.
        Vector2 startShowHandPos = endShowHandPos + new Vector2(150, -150);
        hand.anchoredPosition = startShowHandPos;
        handEffect.anchoredPosition = startShowHandPos;
        handEffect.gameObject.SetActive(false);
        
        showHandAlphaTweener = HOTween.To(handCanvasGroup, .4f, new TweenParms().Prop("alpha", 1));
        showHandScaleAndPosTweener = HOTween.To(hand, .4f, new TweenParms().Prop("localScale", Vector3.one).Prop("anchoredPosition", endShowHandPos));
        
        // Both tweens started together and have the same length, so waiting on them one after the
        // other costs no extra time.
        yield return showHandAlphaTweener.WaitForCompletion();
        yield return showHandScaleAndPosTweener.WaitForCompletion();

        handEffect.gameObject.SetActive(true);
    }

    IEnumerator MoveHand(float lineScaleFactor)
    {
        // Adding 180 degrees points the line's local x axis from the end back toward the start.
        // For example, an end straight to the right of the start gives atan2 = 0, so the rotation
        // is 180 degrees.
        float angleInRadian = Mathf.Atan2(endPos.anchoredPosition.y - startPos.anchoredPosition.y, endPos.anchoredPosition.x - startPos.anchoredPosition.x);
        line.localEulerAngles = new Vector3(0, 0, angleInRadian * 180 / 3.1415927f + 180);
        line.localScale = new Vector3(0, 1, 1);
        line.gameObject.SetActive(true);

        endEffect.anchoredPosition = endPos.anchoredPosition;
        endEffect.gameObject.SetActive(false);

        handMoveTweener = HOTween.To(hand, 1, "anchoredPosition", endPos.anchoredPosition);
        // The line grows from zero width to lineScaleFactor in the same second the hand moves.
        lineScaleTweener = HOTween.To(line, 1, "localScale", new Vector3(lineScaleFactor, 1, 1));

        yield return handMoveTweener.WaitForCompletion();
        yield return lineScaleTweener.WaitForCompletion();

        endEffect.gameObject.SetActive(true);
    }

    IEnumerator HideHand()
    {
        hideHandAlphaTweener = HOTween.To(handCanvasGroup, .6f, new TweenParms().Prop("alpha", 0));

        yield return hideHandAlphaTweener.WaitForCompletion();
        // Collapses the line so the next cycle starts with it hidden.
        line.localScale = new Vector3(0, 1, 1);
    }
    #endregion
    #endregion
    #region
    /// <summary>
    /// 渐隐所有动画
    /// </summary>
    public static IEnumerator Hide()
    {
        // Needs an existing Instance.
        yield return Instance.HideAll();
    }

    private IEnumerator HideAll()
    {
        // Fades the whole group first, so everything disappears together before the tweens are
        // killed.
        yield return HOTween.To(cg, .4f, "alpha", 0).WaitForCompletion();

        HOTween.Kill(showHandAlphaTweener);
        HOTween.Kill(showHandScaleAndPosTweener);
        HOTween.Kill(handMoveTweener);
        HOTween.Kill(lineScaleTweener);
        HOTween.Kill(hideHandAlphaTweener);
        Destroy(gameObject);
    }
    #endregion
}
