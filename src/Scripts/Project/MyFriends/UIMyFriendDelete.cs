/*
 * Confirmation popup for removing a friend. Show records the uid, opens the popup and registers a
 * close callback with the window events. The delete button asks MyFriendsMgr to delete that friend
 * behind the loading indicator, then refreshes the free spins list and closes.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIMyFriendDelete : MonoBehaviour
{
    /// <summary>
    /// Set by Awake; Show does nothing until an instance exists.
    /// </summary>
    private static UIMyFriendDelete delete;

    private Popup popUp;

    private int uid;

    private void Awake()
    {
        delete = this;
        popUp = GetComponentInChildren<Popup>();
        popUp.independent = true;
    }

    public static void Show(int uid)
    {
        if (null == delete) return;
        delete.transform.SetAsLastSibling();
        delete.ShowPanel(uid);
    }

    private void ShowPanel(int uid)
    {
        this.uid = uid;
        CoroutineProxy.Start(popUp.Show(false));

        BackInfo info = new BackInfo(this.name);
        info.close = Hide;
        EventCenter.Invoke("WindowChange", info);
    }

    public void Hide()
    {
        CoroutineProxy.Start(popUp.Hide(false));
        BackInfo info = new BackInfo(this.name);
        EventCenter.Invoke("CloseWindow", info);
    }

    public void OnBtnDeleteClick()
    {
        Global.loadingActive = true;
        MyFriendsMgr.instance.DeleteFriend(uid, DeleteFriendCallBack);
    }

    private void DeleteFriendCallBack(bool succ)
    {
        Global.loadingActive = false;
        UIMyFriends.RefreshList(UIMyFriends.showType.freeSpins);
        Hide();
    }
}
