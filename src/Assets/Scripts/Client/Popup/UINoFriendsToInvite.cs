/*
 * Shows a plain popup used when there are no friends to invite. Initialize loads and instantiates
 * its prefab once. Show runs ShowCoroutine, which sets Global.locked during that load, then opens
 * the popup and registers it so the back action hides it. Closing through OnClose or the back
 * action announces the close, waits for the hide animation and then runs the stored callback.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections;

/// <summary>
/// Ui no friends to invite.
/// </summary>
public class UINoFriendsToInvite : MonoBehaviour
{
    private static GameAssetRequest requestMain = null;
    /// <summary>
    /// The one shared instance, set by Initialize.
    /// </summary>
    private static UINoFriendsToInvite mInstance;

    private Popup popup;
    /// <summary>
    /// Set on each show and run after the hide animation; because it is static, the latest Show
    /// call sets it.
    /// </summary>
    private static UnityAction _onClose;
    private void Awake()
    {
        popup = gameObject.GetComponent<Popup>();
    }
    public void OnClose()
    {
        OnBtnBackHide();
    }
    public static IEnumerator Initialize()
    {
        if (mInstance == null)
        {

            requestMain = GameAssets.LoadAsync<GameObject>("NoFriends/UI_friends_NoFriendsToInvite");
            yield return requestMain;
            GameObject go = Instantiate(requestMain.asset as GameObject);
            go.name = "UI_friends_NoFriendsToInvite";
            mInstance = go.GetComponent<UINoFriendsToInvite>();
        }
    }

    #region popup
    public static void Show(UnityAction onClose = null, bool inviteImmediate = false)
    {
        CoroutineProxy.Start(ShowCoroutine(onClose, inviteImmediate));
    }

    /// <summary>
    /// Only the first call loads, with Global.locked set for the load; every call then opens the
    /// same instance.
    /// </summary>
    public static IEnumerator ShowCoroutine(UnityAction onClose = null, bool inviteImmediate = false)
    {
        if (mInstance == null)
        {
            Global.locked = true;
            yield return Initialize();
            Global.locked = false;
        }
        mInstance.ShowInternal(onClose, inviteImmediate);
    }

    /// <summary>
    /// Stores the callback, starts the show animation and registers with the window system so the
    /// back action calls OnBtnBackHide.
    /// </summary>
    private void ShowInternal(UnityAction onClose = null, bool inviteImmediate = false)
    {
        _onClose = onClose;
        CoroutineProxy.Start(popup.Show(false));
        BackInfo info = new BackInfo(name);
        info.close = OnBtnBackHide;
        EventCenter.Invoke("WindowChange", info);
        EventCenter.Invoke("UpdateNoticeNum", null);
    }

    public void OnBtnBackHide()
    {
        if (mInstance != null)
        {
            CoroutineProxy.Start(HideInternal());
        }
    }


    /// <summary>
    /// Returns at once when the popup is missing or not visible, so nothing is announced and the
    /// callback is not run.
    /// </summary>
    public IEnumerator HideInternal()
    {
        if (popup == null || !popup.visible)
        {
            yield break;
        }
        BackInfo info = new BackInfo(name);
        EventCenter.Invoke("CloseWindow", info);

        yield return popup.Hide(false);

        if (_onClose != null)
        {
            _onClose();
        }
    }
    #endregion
}
