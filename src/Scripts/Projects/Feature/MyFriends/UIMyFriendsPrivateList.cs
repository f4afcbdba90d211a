/*
 * Private chat list panel. A VirtualList asks for rows by index, and each row is a pooled
 * UIMyFriendsFriendItem in chat-list mode, built from MyChatMgr.personalChatList and the matching
 * friend. Show only marks the list for refresh. Update waits until chat login and the spins data
 * are both ready, then rebuilds once.
 */
using UnityEngine;
using System.Collections;

public class UIMyFriendsPrivateList : MonoBehaviour {

	[SerializeField] UIMyFriends uiMyFriends;

	[SerializeField] GameObject loading;
	[SerializeField] GameObject noMsg;

	[SerializeField] VirtualList vlist;
	[SerializeField] GameObject listItem;

	Canvas canvas;
	ObjectPool privateListPool;

	bool refresh = false;

	void Awake () {
		canvas = GetComponent<Canvas>();
		canvas.enabled = false;
		vlist.requestItem = RequestListItem;
		vlist.releaseItem = ReleaseListItem;
		vlist.ClearList();

		privateListPool = new ObjectPool(listItem, 20, false);
		EventCenter.AddListener("MyFriendNewMsg", OnNewMsg);
	}

	void OnDestroy () {
		EventCenter.RemoveListener("MyFriendNewMsg", OnNewMsg);
	}

	Transform RequestListItem (int index) {
		// Returns null for an out-of-range index or when the record's uid has no friend entry.
		if (index < 0 || index >= MyChatMgr.instance.personalChatCount) {
			return null;
		}

		MyFriendData friend = null;
		PersonalChatRecord chatRecord = MyChatMgr.instance.personalChatList[index];
		friend = MyFriendsMgr.instance.GetFriendByUID(chatRecord.uid);
		if (friend == null || chatRecord == null) {
			return null;
		}

		Transform itemTrans = privateListPool.Retrive().transform;
		itemTrans.GetComponent<UIMyFriendsFriendItem>().Init(friend, UIMyFriends.showType.chatList, uiMyFriends);

		return itemTrans;
	}

	void ReleaseListItem (Transform trans, int index) {
		privateListPool.Recycle (trans.gameObject);
	}

	void OnNewMsg(object obj) {
		Hashtable data = (Hashtable)obj;
		// A newChat event means a conversation was added, so the whole list is rebuilt with the
		// new count. Message updates to existing rows are handled by the rows themselves.
		if (data.ContainsKey("newChat") && (bool)data["newChat"]) {
			noMsg.SetActive(false);
			vlist.Rebuild (MyChatMgr.instance.personalChatCount);
		}
	}

	public void Show () {
		canvas.enabled = true;
		loading.SetActive(true);
		vlist.ClearList();
		// noMsg stays shown while loading, until Update decides from the actual count.
		noMsg.SetActive(true);
		refresh = true;
	}

	public void Hide () {
		canvas.enabled = false;
		vlist.ClearList();
		refresh = false;
	}

	void Update () {
		if (!refresh || !MyChatMgr.isChatLoginSucc || !MyFriendsMgr.instance.isSpinsBack) {
			return;
		}
		refresh = false;

		loading.SetActive(false);
		vlist.Rebuild(MyChatMgr.instance.personalChatCount);
		noMsg.SetActive(MyChatMgr.instance.personalChatCount <= 0);
	}
}
