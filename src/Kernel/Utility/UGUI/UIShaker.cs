/*
 * Plays scale animations on a UI element chosen by shakeType. OnEnable starts Enable, which either
 * sets squash keyframes for the two periodic modes or runs a one-time pop-in for list items. For
 * the periodic modes, Update counts a 5-second timer down and then plays a half-second squash, but
 * only while the Image on the last child, the red point, is visible.
 */
using UnityEngine;
using Holoville.HOTween;
using UnityEngine.UI;
using System.Collections;
[RequireComponent(typeof(RectTransform))]
public class UIShaker : MonoBehaviour {

    [SerializeField]
    ShakeType shakeType = ShakeType.None;
    private Vector3 scaleMin;
    private Vector3 scaleMax;
    RectTransform _rect;
    RectTransform rect
    {
        get
        {
            // Cached on first use; RequireComponent ensures the component exists.
            if (_rect == null) { 
                _rect = GetComponent<RectTransform>();
            }
            return _rect;
        }
    }

    Image redPoint;
    Animator ani;
    float gap = 5f;
    void Awake() {
        ani = this.GetComponent<Animator>();
    }
    private void OnEnable()
    {
        StartCoroutine(Enable());
    }

    IEnumerator Enable()
    {
        switch (shakeType)
        {
            case ShakeType.gapScaleWithRedPoint:
                scaleMin = new Vector3(0.7f, 1.2f, 1);
                scaleMax = new Vector3(1.2f, 0.8f, 1);
                break;
            case ShakeType.listItemAppearScale:
                OnAppearScale();
                break;
            case ShakeType.UIMainAppear:
                // Waits one frame before setting the keyframes that Update uses.
                yield return null;
                scaleMin = new Vector3(0.95f, 1.1f, 1);
                scaleMax = new Vector3(1.03f, 0.9f, 1);
                break;
        }
    }
    void OnAppearScale(bool isDelay = false)
    {
        rect.localScale = Vector3.one * 0.5f;
        if (ani == null)
        {
            ani = rect.GetComponent<Animator>();
        }
        if (ani != null)
        {
            ani.enabled = false;
        }
        // Kills any running tween on the rect first so the pop-in starts from 0.5.
        HOTween.Kill(rect);
        HOTween.To(rect, 0.5f, new TweenParms().Prop("localScale", Vector3.one).Ease(EaseType.EaseOutBack).OnComplete(delegate {
            if (ani != null)
            {
                ani.enabled = true;
            }
        }));

    }

    private void Update()
    {
        if (shakeType != ShakeType.gapScaleWithRedPoint && shakeType != ShakeType.UIMainAppear)
        {
            return;
        }
        gap -= Time.deltaTime;
        if (!canScaleWithRedPoint()) { return; }
        if (ani != null)
        {
            ani.enabled = false;
        }
        // As gap goes from 0 to -0.5, the curve parameter -gap*2 runs from 0 to 1; e.g. at gap
        // -0.25 it is 0.5, midway through the squash from one through scaleMin and scaleMax back
        // to one.
        rect.localScale = Bezier.GetPoint(Vector3.one, scaleMin, scaleMax, Vector3.one, - gap * 2);
        if (gap <= -0.5f) {
            if (ani != null)
            {
                ani.enabled = true;
            }
            // Restarts the 5-second timer and drops the cached red point and Animator; the red
            // point is looked up again on the next cycle.
            gap = 5f;
            redPoint = null;
            ani = null;
        }
    }
    public void OnBecameVisible() {
        Debug.LogError("OnBecameVisible:"+Utils.GetTransformPath(transform));
    }
    bool canScaleWithRedPoint()
    {
        // No squash while the timer is still running, while the rect is being tweened, or while it
        // is scaled to zero.
        if (gap >= 0f || HOTween.IsTweening(rect) || rect.localScale == Vector3.zero) {
            return false;
        }
        if (redPoint == null)
        {
            redPoint = transform.GetChild(transform.childCount - 1).GetComponent<Image>();
        }
        // A missing, inactive or disabled red point restarts the full 5-second wait.
        if (redPoint == null || !redPoint.gameObject.activeInHierarchy || !redPoint.enabled)
        {
            redPoint = null;
            gap = 5f;
            return false;
        }
        return true;
    }
    private void OnDisable()
    {
        StopAllCoroutines();
    }

    public void SetShakeType(ShakeType mShakeType)
    {
        shakeType = mShakeType;
    }

    public enum ShakeType
    {
        None ,                      //用于控制shake和redpoint的互动
        gapScaleWithRedPoint,       //钻石商城主页面的偏移
        listItemAppearScale,        //列表item出现的偏移
        UIMainAppear                //主页面刚出现移动
    }
}
