/*
 * Lists friend relations in a virtual scroll list and adds friends by a typed user id. The
 * VirtualList asks RequestListItem for a view per index, filled from MyFriendsMgr and taken from a
 * pool of 20 prefab instances, and returns views through ReleaseListItem. Show clears the list,
 * shows a spinner and starts a load unless one is running or the data is already back. Update then
 * waits for the request to end and either rebuilds the list scrolled to the top or reports a bad
 * network.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIMyRelations : MonoBehaviour
{
    [SerializeField]
    private InputField inviteInput;
    [SerializeField]
    private VirtualList vlist;
    [SerializeField]
    private GameObject loading;
    [SerializeField]
    private GameObject ignoreAll;
    [SerializeField]
    private GameObject prefabRelationItem;

    private Canvas canvas;
    private ObjectPool relationPool;
    private bool refresh;

    void Awake()
    {
        canvas = GetComponent<Canvas>();
        canvas.enabled = false;
        
        vlist.requestItem = RequestListItem;
        vlist.releaseItem = ReleaseListItem;
        relationPool = new ObjectPool(prefabRelationItem, 20, false);
    }

    Transform RequestListItem(int index)
    {
        RelationData data = MyFriendsMgr.instance.GetRelationByIndex(index);
        // If there is no relation at this index, no item is produced and nothing is taken from the
        // pool.
        if (data == null)
        {
            return null;
        }

        GameObject obj = relationPool.Retrive();
        Transform trans = obj.transform;
        UIMyFriendsRelationItem item = trans.GetComponent<UIMyFriendsRelationItem>();
        item.Init(data);
        return trans;
    }

    void ReleaseListItem(Transform item, int index)
    {
        relationPool.Recycle(item.gameObject);
    }

    public void Show()
    {
        canvas.enabled = true;
        ignoreAll.SetActive(false);

        vlist.ClearList();
        loading.SetActive(true);
        if (!MyFriendsMgr.instance.isRequestingRelation && !MyFriendsMgr.instance.isRelationBack)
            MyFriendsMgr.instance.LoadRelationData();
        // The flag lets Update apply the result once per Show, even when the data had already
        // loaded.
        refresh = true;
    }

    public void Hide()
    {
        canvas.enabled = false;
        refresh = false;
        vlist.ClearList();
    }

    void Update()
    {
        if (!refresh || MyFriendsMgr.instance.isRequestingRelation || !canvas.enabled)
            return;

        refresh = false;
        loading.SetActive(false);

        if (!MyFriendsMgr.instance.isRelationBack)
        {
            ignoreAll.SetActive(false);
            vlist.ClearList();
            NetUtils.BadNetwork();
            return;
        }

        ignoreAll.SetActive(MyFriendsMgr.instance.relationNotManaged);
        vlist.GetComponent<ScrollRect>().verticalNormalizedPosition = 1f;
        vlist.Rebuild(MyFriendsMgr.instance.relationsCount);
    }

    public void OnBtnAddClick()
    {
        // Capping the input at nine characters keeps an all-digit value, at most 999999999, inside
        // int range for the parse below.
        if (string.IsNullOrEmpty(inviteInput.text) || inviteInput.text.Length >= 10)
            return;

        int uid = int.Parse(inviteInput.text);
        // The field is cleared right after parsing, even when the checks below then drop the
        // request.
        inviteInput.text = string.Empty;

        if (uid == Global.userData.uid)
        {
            return;
        }

        if (MyFriendsMgr.instance.HasFriend(uid))
        {
            TopTip.Show(Language.GetText("UI.MyFriends.addOwned"));
            return;
        }

        if (uid <= 0)
            return;

        // The global loading flag stays on until AddFriend turns it off and reports the result
        // code.
        Global.loadingActive = true;
        MyFriendsMgr.instance.Add(uid, FriendType.Search, AddFriend);
    }

    void AddFriend(int ret)
    {
        Global.loadingActive = false;
        UIMyFriends.ShowAddFriendToptip(ret);
    }

    public void OnBtnIgnoreAllClick()
    {
        if (MyFriendsMgr.instance.hasRelationCanIgnore)
            UIMyFriendIgnore.Show();
    }
}
