/*
 * Gives a UI element one of three scale effects chosen by shakeType. A list item gets a pop-in
 * tween from half size each time it is enabled. Red-point buttons and the main screen get a
 * repeating squash-and-stretch pulse driven from Update, with Enable picking the pulse's extreme
 * scales. The Animator is switched off while script-driven scaling runs and switched back on when
 * each effect ends.
 */
using UnityEngine;
using System.Collections;

using Holoville.HOTween;

[RequireComponent( typeof( RectTransform ) )]
public class ButtonShaker : MonoBehaviour
{
    public enum ShakeType
    {
        None,
        gapScaleWithRedPoint,//红点按钮的缩放效果
        listItemAppearScale,//列表项生成的缩放效果
        UIMainAppear,//主场景生成时的效果
    }

    [SerializeField]
    ShakeType shakeType;

    Vector3 scaleMin;
    Vector3 scaleMax;
    RectTransform _rect;

    Animator ani;


    float gap = 5.0f;

    RectTransform rect
    {
        get
        {
            if ( _rect == null ) _rect = GetComponent<RectTransform>();
            return _rect;
        }
    }

    // Use this for initialization
    void Awake()
    {
        this.ani = GetComponent<Animator>();
    }

    void OnEnable()
    {
        StartCoroutine( Enable() );
    }

    IEnumerator Enable()
    {
        switch ( shakeType )
        {
            case ShakeType.gapScaleWithRedPoint:
                scaleMin = new Vector3( 0.7f , 1.2f , 1f );
                scaleMax = new Vector3( 1.2f , 0.8f , 1f );
                break;

            case ShakeType.listItemAppearScale:
                OnAppearScale();
                break;

            case ShakeType.UIMainAppear:
                yield return null;
                scaleMin = new Vector3( 0.95f , 1.1f , 1f );
                scaleMax = new Vector3( 1.03f , 0.9f , 1f );
                break;
        }
    }

    void OnAppearScale( bool isDelay = false )
    {
        rect.localScale = Vector3.one * 0.5f;

        if ( ani == null )
            ani = rect.GetComponent<Animator>();
        if ( ani != null )
            ani.enabled = false;

        // Any running tween on the rect is killed first, so a re-enable restarts from half size
        // instead of stacking two tweens.
        HOTween.Kill( rect );

        HOTween.To( rect , 0.5f , new TweenParms()
            .Prop( "localScale" , Vector3.one )
            .Ease( EaseType.EaseOutBack )
            .OnComplete( () =>
            {
                if ( ani != null )
                    ani.enabled = true;
            } )
        );
    }

    void Update()
    {
        if (shakeType != ShakeType.gapScaleWithRedPoint && shakeType != ShakeType.UIMainAppear)
        {
            return;
        }

        // gap counts down from 5 seconds. The curve parameter -gap*2 rises from -10 after a reset,
        // to 0 when gap reaches 0 and to 1 when gap reaches -0.5, where the cycle ends and
        // restarts.
        gap -= Time.deltaTime;

        if (!canScaleWithRedPoint()) { return; }

        if (ani != null) ani.enabled = false;

        rect.localScale = Bezier.GetPoint( Vector3.one , scaleMin , scaleMax , Vector3.one , -gap * 2.0f );

        // At the end of a cycle the Animator is re-enabled and the reference dropped, so later
        // cycles in Update no longer toggle it.
        if (gap <= -0.5f)
        {
            if (ani != null) ani.enabled = true;
            gap = 5.0f;
            ani = null;
        }
    }

    public void OnBecameVisible()
    {
        Debug.LogError("OnBecameVisible:" + Utils.GetTransformPath(transform, true), null);
    }

    bool canScaleWithRedPoint()
    {
        return true;
    }

    void OnDisable()
    {
        StopAllCoroutines();
    }

    public void SetShakeType( ShakeType mShakeType )
    {
        this.shakeType = mShakeType;
    }
}
