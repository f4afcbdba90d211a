/*
 * Small context button shown at a given position for a user, whose label and action follow the
 * friends window's current panel. It offers delete on the free spins panel and add friend on the
 * global chat panel. Any mouse release after it has fully scaled in starts its hide tween.
 */
using UnityEngine;
using UnityEngine.UI;
using Holoville.HOTween;

public class UIMyFriendMoreOption : MonoBehaviour
{
    private static UIMyFriendMoreOption option;

    /// <summary>
    /// Target user for the action; Hide sets it to zero, and OnBtnClick ignores zero.
    /// </summary>
    private int uid;

    public static bool active
    {
        get
        {
            if(null == option)
                return false;
            return option.gameObject.activeInHierarchy;
        }
    }

    private void Awake()
    {
        option = this;
        gameObject.SetActive(false);
    }

    public static void Show(Vector3 pos, int uid)
    {
        if (null == option)
            return;
        option.Init(pos, uid);
    }

    private void Init(Vector3 pos, int uid)
    {
        this.uid = uid;
        gameObject.SetActive(true);
        transform.position = pos;
        transform.localScale = Vector3.zero;
        switch (UIMyFriends.showingPanel)
        {
            case UIMyFriends.showType.freeSpins:
                GetComponentInChildren<Text>().text = Language.GetText("UI.MyFriends.delete");
                break;
            case UIMyFriends.showType.globalChat:
                GetComponentInChildren<Text>().text = Language.GetText("UI.MyFriends.addFriend");
                break;
            // Other panels have no extra option, so the button is hidden again at once.
            default:
                gameObject.SetActive(false);
                return;
        }
        HOTween.Kill(transform);
        HOTween.To(transform, 0.4f, new TweenParms().Prop("localScale", Vector3.one).Ease(EaseType.EaseOutBack));
    }

    public static void Close()
    {
        if (null == option)
            return;
        option.gameObject.SetActive(false);
    }

    private void Update()
    {
        if (Input.GetMouseButtonUp(0))
        {
            // Releases during the opening tween, before full scale is reached, do not hide it.
            if (transform.localScale != Vector3.one) return;
            Hide();
        } 
    }

    private void Hide()
    {
        uid = 0;
        HOTween.Kill(transform);
        HOTween.To(transform, 0.4f,
            new TweenParms().Prop("localScale", Vector3.zero).Ease(EaseType.EaseInBack).
                OnComplete(() => { gameObject.SetActive(false); }));
    }

    public void OnBtnClick()
    {
        if(uid <= 0) return;
        switch (UIMyFriends.showingPanel)
        {
            case UIMyFriends.showType.freeSpins:
                UIMyFriendDelete.Show(uid);
                break;
            case UIMyFriends.showType.globalChat:
                Global.loadingActive = true;
                // Sends a Search-type add request; the result code goes to ShowAddFriendToptip.
                MyFriendsMgr.instance.Add(uid, FriendType.Search, DisposeClickCallBack);
                break;
        }
    }

    private void DisposeClickCallBack(int ret)
    {
        Global.loadingActive = false;
        Hide();
        UIMyFriends.ShowAddFriendToptip(ret);
    }
}
