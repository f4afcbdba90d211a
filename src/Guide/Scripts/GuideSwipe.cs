/*
 * Shows a swipe hint after a delay. Show records a target time, and Update switches content on
 * once Time.time passes it. Hide resets the time to float.MaxValue, so the content turns off on
 * the next frame. Setting isLeft to false turns content 180 degrees about its Y axis.
 */
using UnityEngine;

public class GuideSwipe : MonoBehaviour
{
    public Transform content;
    float showTime = float.MaxValue;

    void Awake()
    {
        content.gameObject.SetActive(false);
    }

    void Update()
    {
        visible = Time.time > showTime;
    }

    public void Show(bool isLeft, float delay = 0)
    {
        this.isLeft = isLeft;
        showTime = Time.time + delay;
    }

    public void Show(float delay = 0)
    {
        showTime = Time.time + delay;
    }

    public void Hide()
    {
        showTime = float.MaxValue;
    }

    public bool isLeft { set { content.localEulerAngles = Vector3.up * (value ? 0 : 180); } }
    private bool mVisible = false;

    private bool visible
    {
        get { return mVisible; }
        set
        {
            if (mVisible == value) return;
            mVisible = value;
            content.gameObject.SetActive(mVisible);
        }
    }

    public bool hidden { get { return showTime == float.MaxValue; } }
}
