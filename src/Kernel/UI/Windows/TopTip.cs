/*
 * Slides short messages in from the top using pooled TopTip objects, showing queued tips one after
 * another. Initialize must run first to set the canvas and build the pool from the TopTip prefab.
 * Show adds a TopTipData to a static queue and starts the head tip. ShowInternal tweens that tip
 * in and holds or scrolls its text; HideInternal tweens it out, dequeues it, starts the next one
 * and recycles the object. ShowForever bypasses the queue, and its tip stays until Hide is called.
 */
using System.Collections;
using UnityEngine;
using Holoville.HOTween;
using UnityEngine.UI;
using System.Collections.Generic;

public class TopTipData
{
    public string message;
    /// <summary>
    /// Seconds the tip stays fully shown; the wait loops read it live, so changing it shortens a
    /// tip already on screen.
    /// </summary>
    public float stayTime;
    public bool autoHide;
    public TopTipData(string message, float stayTime, bool autoHide)
    {
        this.message = message;
        this.stayTime = stayTime;
        this.autoHide = autoHide;
    }
}

public class TopTip : MonoBehaviour 
{ 
    private const float defaultStayTime = 2;
    private const float tweenDuration = 0.25f;
    private static Queue queue = new Queue();
    public RectTransform panel;
    public GameObject mask;

    private static RectTransform canvas;
    private static GameObject prefab;
    private static ObjectPool pool;

    void Awake()
    {
        // y 68 is the hidden position; ShowInternal tweens the panel to 10 and HideInternal tweens
        // it back to 68.
        panel.anchoredPosition = new Vector2(0, 68);
        textComponent = GetComponentInChildren<Text>();
    }
    private TopTipData mData;
    private Text textComponent;
    public TopTipData data
    {
        get
        {
            return mData;
        }
        set
        {
            // Reassigning the same object does not rewrite the text.
            if (mData == value)
            {
                return;
            }
            mData = value;
            textComponent.text = mData.message;
        }
    }
    /// <summary>
    /// True from the start of ShowInternal until its hold ends, and during the slide-out;
    /// HideInternal waits on it so the slide-out does not start early.
    /// </summary>
    private bool tweening;
    public IEnumerator ShowInternal()
    {
        tweening = true;
        Tweener tweener = HOTween.To(panel, tweenDuration, new TweenParms().Prop("anchoredPosition", new Vector2(0, 10)));

        float textWidth = textComponent.preferredWidth;
        float maskWidth = mask.GetComponent<RectTransform>().sizeDelta.x;

        // Text wider than the mask is scrolled: it is held for half of stayTime, slid left by the
        // overflow at 200 units per second, then held for the other half. Example: 600-wide text
        // in a 400-wide mask slides 200 in 1 second.
        if (textWidth > maskWidth)
        {
            float slideLength = textWidth - maskWidth;

            textComponent.rectTransform.sizeDelta = new Vector2(textWidth, textComponent.rectTransform.sizeDelta.y);
            textComponent.alignment = TextAnchor.MiddleLeft;

            yield return tweener.WaitForCompletion();

            Vector2 disPosition = new Vector2(-slideLength, 0);
            float slideDuration = slideLength / 200;
            float startTime = Time.time;
            while (Time.time - startTime < mData.stayTime / 2)
            {
                yield return 0;
            }
            tweener = HOTween.To(textComponent.rectTransform, slideDuration, new TweenParms().Prop("anchoredPosition", disPosition).Ease(EaseType.Linear));
            yield return tweener.WaitForCompletion();

            startTime = Time.time;

            while (Time.time - startTime < mData.stayTime / 2)
            {
                yield return 0;
            }
        }
        else
        {
            // Text that fits is centered in a mask-wide rect and held for the full stayTime.
            textComponent.rectTransform.sizeDelta = new Vector2(maskWidth, textComponent.rectTransform.sizeDelta.y);
            textComponent.alignment = TextAnchor.MiddleCenter;
            yield return tweener.WaitForCompletion();

            float startTime = Time.time;
            while (Time.time - startTime < mData.stayTime)
            {
                yield return 0;
            }
        }
        tweening = false;
        if (mData.autoHide)
        {
            yield return HideInternal();
        }
    }
    public void Hide()
    {
        if (gameObject.activeSelf)
        {
            // Zeroing stayTime ends any hold loop still running, and HideInternal then waits for
            // tweening to clear.
            mData.stayTime = 0;
            StartCoroutine(HideInternal());
        }
    }
    private IEnumerator HideInternal()
    {
        while (tweening)
        {
            yield return 0;
        }
        tweening = true;
        Tweener tweener = HOTween.To(panel, tweenDuration, new TweenParms().Prop("anchoredPosition", new Vector2(0, 68)));
        yield return tweener.WaitForCompletion();
        tweening = false;
        // Resets the scroll offset so the recycled object starts with unshifted text.
        textComponent.rectTransform.anchoredPosition = new Vector2(0, 0);
        // Only a tip whose data is at the head of the queue advances it; a ShowForever tip is not
        // in the queue, so it is just recycled.
        if (queue.Count != 0 && queue.Peek() == mData)
        {
            queue.Dequeue();
            ShowNext();
        }
        pool.Recycle(gameObject);
    }

    public static void Show(string message)
    {
        Show(message, defaultStayTime);
    }
    static void Show(string message, float stayTime)
    {
        // Negative times are clamped to 0.
        stayTime = Mathf.Max(0, stayTime);
        foreach (TopTipData tp in queue)
        {
            // A message that is already queued is not queued again.
            if (tp.message == message)
            {
                return;
            }
        }
        foreach (TopTipData tp in queue)
        {
            // Every queued tip, including the one on screen, has its stayTime cut to a quarter,
            // e.g. 2 becomes 0.5, so the backlog clears faster.
            tp.stayTime /= 4;
        }
        TopTipData data = new TopTipData(message, stayTime, true);
        queue.Enqueue(data);
        // Only the first entry starts display here; HideInternal starts the later ones.
        if (queue.Count == 1)
        {
            ShowNext();
        }
    }
    public static TopTip ShowForever(string message)
    {
        TopTip tt = GetTopTip();
        tt.data = new TopTipData(message, defaultStayTime, false);
        CoroutineProxy.StartWithoutStop(tt.ShowInternal());
        return tt;
    }
    static void ShowNext()
    {
        if (queue.Count > 0)
        {
            TopTip tt = GetTopTip();
            // The head is peeked, not removed, until HideInternal is done with it.
            tt.data = queue.Peek() as TopTipData;
            CoroutineProxy.StartWithoutStop(tt.ShowInternal());
        }
    }
    public static TopTip GetTopTip()
    {
        GameObject go = pool.Retrive();
        TopTip tt = go.GetComponent<TopTip>();
        go.transform.SetParent(canvas, false);
        return tt;
    }

    public static IEnumerator Initialize()
    {
        canvas = CanvasSingleton.GetCanvas();
        GameAssetRequest request = GameAssets.LoadAsync<GameObject>("TopTip/TopTip");
        yield return request;
        pool = new ObjectPool(request.asset as GameObject, 1, false, true);
    }
}
