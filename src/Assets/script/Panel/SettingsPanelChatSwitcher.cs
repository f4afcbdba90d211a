/*
 * Drives a two-state slide switch for MyChatMgr.instance.canShowChatTip. When on, the handle sits
 * at x = 14.5 and the "on" rect is 65 wide while the "off" rect is 36. When off, these values are
 * mirrored. OnEnable snaps the switch to the current flag, and a click flips the flag and tweens
 * to the new layout over 0.2 seconds.
 */
using UnityEngine;
using Holoville.HOTween;

public class SettingsPanelChatSwitcher : MonoBehaviour {

    [SerializeField]
    private RectTransform handle;
    [SerializeField]
    private RectTransform rectOn;
    [SerializeField]
    private RectTransform rectOff;

    void OnEnable()
    {
        SetPos(false);
    }

    public void OnBtnClick()
    {
        MyChatMgr.instance.canShowChatTip = !MyChatMgr.instance.canShowChatTip;
        SetPos(true);
    }

    void SetPos(bool anim)
    {
        bool isOn = MyChatMgr.instance.canShowChatTip;
        if (!anim)
        {
            handle.anchoredPosition = new Vector2(isOn ? 14.5f : -14.5f, 0);
            rectOn.sizeDelta = new Vector2(isOn ? 65 : 36, 35);
            rectOff.sizeDelta = new Vector2(isOn ? 36 : 65, 35);
            return;
        }
        // Running tweens on the three rects are stopped first, so a quick second click starts from
        // the current position instead of competing with an older tween.
        HOTween.Kill(handle);
        HOTween.Kill(rectOn);
        HOTween.Kill(rectOff);

        HOTween.To(handle, 0.2f, "anchoredPosition", new Vector2(isOn ? 14.5f : -14.5f, 0));
        HOTween.To(rectOn, 0.2f, "sizeDelta", new Vector2(isOn ? 65 : 36, 35));
        HOTween.To(rectOff, 0.2f, "sizeDelta", new Vector2(isOn ? 36 : 65, 35));
    }
}
