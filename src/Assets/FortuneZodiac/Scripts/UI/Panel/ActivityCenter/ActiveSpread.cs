/*
 * Drives the top activity button, which stands for all unfinished or permanent ActData entries.
 * With one entry it behaves like that entry's own button; with more it toggles a vertical list of
 * ActButtons, tweening the list height, the icon spin and each child's scale. The fixed ExtButton
 * list is scaled away while opening and scaled back in after closing. isMoving keeps the animation
 * coroutine from overlapping itself, and isOpen flips only at its end. updateData, reached through
 * ActivityCenter's broadcast, recounts the entries and sets the red point.
 */
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;
using UnityEngine;

public class ActiveSpread : ActBtnBase
{
    [SerializeField]
    RectTransform actList;    //附属按钮列表的外框
    [SerializeField]
    RectTransform actContainer;   // 附属按钮列表
    [SerializeField]
    RectTransform extList;    //固定附属按钮列表
    bool isOpen;    //标记此列表是否已经打开
    float _btnHeight;
    /// <summary>
    /// Number of ActData entries that are not done or are permanent, as counted by updateData; it
    /// selects the click behaviour.
    /// </summary>
    int actCount;
    [SerializeField]
    Transform icon;
    /// <summary>
    /// The running ExtListActiveAni, kept so that a later hide can stop the staggered pop-in.
    /// </summary>
    Coroutine coroutine;

    bool isMoving;

    new ActData data { get { return _data as ActData; } set { _data = value; } }


    void Start()
    {
        actList.sizeDelta = new Vector2(actList.sizeDelta.x, 0);
        GetComponentInChildren<UnityEngine.UI.Button>().onClick.AddListener(OnClick);
    }

    void Update()
    {
        // An open list collapses by itself while the game is busy, because ChangeListLength
        // toggles and with isOpen true it closes.
        if (actCount > 1 && Global.busy && isOpen && !isMoving)
            StartCoroutine(ChangeListLength());
    }

    //UI按钮触发
    void OnClick ()
    {
        // Clicks are dropped during the first-show animation, during a list animation, or while
        // busy.
        if (ActivityCenter.mInstance.isPlayingInit || isMoving || Global.busy)
            return;

        switch (actCount)
        {
            case 0:
                return;
            case 1:
                OnBtnClick();
                break;
            default:
                StartCoroutine(ChangeListLength());
                break;
        }
    }

    public void HideListAndShowChat ()
    {
        if (!isOpen)
            return;

        // Collapses instantly, without the tweens of ChangeListLength, and brings back the fixed
        // list.
        var size = new Vector2(actList.sizeDelta.x, 0);
        actList.sizeDelta = size;
        SetExtListActive(true);
        for (int i = 0, count = actList.GetChild(0).childCount; i < count; i++)
            actList.GetChild(0).GetChild(i).localScale = Vector3.zero;

        isOpen = false;
    }

    public void SetExtListActive (bool active)
    {
        if (active)
        {
            coroutine = StartCoroutine(ExtListActiveAni());
        }
        else
        {
            if (coroutine != null)
                StopCoroutine(coroutine);
            // Hiding kills any running scale tween, so a pop-in cannot regrow a button after it
            // has been zeroed.
            foreach (var btn in extList.GetComponentsInChildren<ExtButton>())
            {
                HOTween.Kill(btn.transform);
                btn.transform.localScale = Vector3.zero;
            }
        }
    }

    IEnumerator ExtListActiveAni ()
    {
        foreach (var btn in extList.GetComponentsInChildren<ExtButton>())
        {
            HOTween.Kill(btn.transform);
            HOTween.To(btn.transform, 0.15f, new TweenParms().
                Prop("localScale", Vector3.one).
                Ease(EaseType.EaseOutSine));
            // Buttons pop in 0.05 s apart; for example, three buttons start at 0, 0.05 and 0.1 s.
            yield return new WaitForSeconds(0.05f);
        }
    }

    IEnumerator ChangeListLength ()
    {
        if (isMoving)
            yield break;

        if (!isOpen)
        {
            SetExtListActive(false);
        }

        isMoving = true;
        AudioPlayer.Play("ClickList.mp3");
        int activeCount = 0;
        for (int i = 0; i < actContainer.childCount; i++)
        {
            activeCount += actContainer.GetChild(i).gameObject.activeSelf ? 1 : 0;
        }
        // Open height is 80 per active child plus 10, so three active buttons give 250, while
        // closing targets 0.
        var aimSize = new Vector2(actList.sizeDelta.x, isOpen ? 0 : (80 * activeCount + 10));
        HOTween.To(icon, 0.4f, new TweenParms().
            Prop("localEulerAngles", Vector3.back * (isOpen ? 360 : -360)).
            Ease(EaseType.EaseOutBack).
            OnComplete(() =>
            {
                icon.localEulerAngles = Vector3.zero;
            }));
        var listBg = actList.parent.GetChild(0).GetComponent<RectTransform>();
        // Duration counts all children, active or not, so 5 children take 0.6 s. listBg copies the
        // size on each tween step so the background tracks the list.
        var tweener = HOTween.To(actList, 0.12f * actContainer.childCount, new TweenParms().
            Prop("sizeDelta", aimSize).
            OnComplete(() =>
            {
                // Only the closing tween ends at height 0, so the fixed list returns after
                // closing, not after opening.
                if (aimSize.y <= 0)
                {
                    SetExtListActive(true);
                }
            }).
            OnUpdate(() =>
            {
                listBg.sizeDelta = actList.sizeDelta;
            }));
        if (!isOpen)
        {
            // Children start at scale zero and pop in 0.35 s after the height tween starts, so
            // they appear inside an already growing frame.
            for (int i = 0; i < actContainer.childCount; i++)
            {
                actContainer.GetChild(i).localScale = Vector3.zero;
            }
            yield return new WaitForSeconds(0.35f);
        }

        if (isOpen)
        {
            // Closing shrinks children from last to first, 0.02 s apart.
            for (int i = actContainer.childCount - 1; i >= 0; i--)
            {
                HOTween.To(actContainer.GetChild(i), 0.1f, new TweenParms().
                    Prop("localScale", Vector3.zero));
                yield return new WaitForSeconds(0.02f);
            }
        }
        else
        {
            for (int i = 0; i < actContainer.childCount; i++)
            {
                HOTween.To(actContainer.GetChild(i), 0.1f, new TweenParms().
                    Prop("localScale", Vector3.one));
                yield return new WaitForSeconds(0.02f);
            }
        }
        // isMoving stays true until the height tween plus 0.05 s are done, which keeps clicks and
        // Update from starting another toggle.
        yield return tweener.WaitForCompletion();
        yield return new WaitForSeconds(0.05f);
        isMoving = false;
        isOpen = !isOpen;
    }

    public override bool updateData ()
    {
        if (ActivityModule.mInstance.actDatas == null)
            return false;
        int num = 0;
        // data ends up as the last qualifying entry in dictionary order; with exactly one entry,
        // that is the one this button represents.
        foreach (var unit in ActivityModule.mInstance.actDatas.Values)
        {
            if (!unit.isDone || unit.permanent)
            {
                data = unit;
                num++;
            }
        }
        actCount = num;
        switch (actCount)
        {
            case 0:
                // With no activity left, the whole activity center object is removed.
                Destroy(ActivityCenter.mInstance.gameObject);
                break;
            case 1:
                ChangeIconAndContent();
                // A single activity needs no list, so the list object is destroyed and a click
                // opens that activity directly.
                if (actList != null)
                    Destroy(actList.gameObject);
                base.updateData();
                break;
            default:
                StartCoroutine(UpdateLength());
                break;
        }
        updatePoint();
        return true;
    }

    IEnumerator UpdateLength ()
    {
        if (isMoving)
            yield break;

        // Waits past this frame so that activeSelf changes made by the same broadcast are in place
        // before the open height is recalculated.
        yield return null;
        yield return new WaitForEndOfFrame();

        if (isOpen)
        {
            int activeCount = 0;
            for (int i = 0; i < actContainer.childCount; i++)
            {
                activeCount += actContainer.GetChild(i).gameObject.activeSelf ? 1 : 0;
            }
            var aimSize = new Vector2(actList.sizeDelta.x, 80 * activeCount + 10);
            actList.sizeDelta = aimSize;
        }
    }

    void updatePoint()
    {
        bool point = false;
        // The red point shows if any listed activity is visible and has a notice; ExtData notices
        // are not counted here.
        foreach (var item in ActivityModule.mInstance.actDatas.Values)
        {
            if (item.notice && item.isShow)
            {
                point = true;
                break;
            }
        }
        transform.FindChild("redPoint").gameObject.SetActive(point);
    }
}
