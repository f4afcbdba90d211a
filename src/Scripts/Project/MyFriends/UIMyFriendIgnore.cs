/*
 * Popup asking to ignore all pending friend requests. Show scales it in from zero, and OnIgnore
 * calls IgnoreAll behind the loading indicator. Both the callback and OnCancel shrink the popup
 * and deactivate it when the tween ends.
 */
using UnityEngine;
using UnityEngine.UI;
using Holoville.HOTween;

public class UIMyFriendIgnore : MonoBehaviour
{
    private static UIMyFriendIgnore ignore;

    private void Awake()
    {
        ignore = this;
        transform.localScale = Vector3.zero;
        gameObject.SetActive(false);
    }

    public static void Show()
    {
        // Uses the instance stored by Awake; killing tweens first stops a running close from
        // deactivating it again.
        HOTween.Kill(ignore.transform);
        ignore.gameObject.SetActive(true);
        HOTween.To(ignore.transform, 0.5f, new TweenParms().Prop("localScale", Vector3.one).Ease(EaseType.EaseOutBack));
    }

    public void OnIgnore()
    {
        Global.loadingActive = true;
        MyFriendsMgr.instance.IgnoreAll(IgnoreAllCallBack);
    }

    private void IgnoreAllCallBack(bool succ)
    {
        UIMyFriends.RefreshList(UIMyFriends.showType.addFriends);
        Global.loadingActive = false;
        OnCancel();
    }

    public void OnCancel()
    {
        HOTween.Kill(transform);
        HOTween.To(transform, 0.5f,
            new TweenParms().Prop("localScale", Vector3.zero).Ease(EaseType.EaseInBack).
                OnComplete(() => { gameObject.SetActive(false); }));
    }
}
