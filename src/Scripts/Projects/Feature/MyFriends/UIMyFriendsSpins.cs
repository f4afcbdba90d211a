/*
 * Free-spins friends panel. A VirtualList fills rows from the full friend list plus trailing extra
 * rows, or from search matches when the search box is open and has results. Show starts loading
 * spins data if nothing is in flight or loaded, and sets refresh. Update then waits for the
 * request to finish and rebuilds once. Friend and invite rows come from two pools, while the guest
 * connect item is a single scene object reparented on release.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class UIMyFriendsSpins : MonoBehaviour {

	[SerializeField] UIMyFriends uiMyFriends;

	[SerializeField] VirtualList vlist;
	[SerializeField] GameObject addFriend;
	[SerializeField] GameObject addNotice;
	[SerializeField] GameObject searchFriend;
	[SerializeField] GameObject loading;

	[SerializeField] GameObject prefabFriend;
	[SerializeField] GameObject prefabMoreFriend;
    [SerializeField] GameObject connectItem;

    InputField searchInput;
	Canvas canvas;
	bool refresh = false;

	ObjectPool friendPool;
	ObjectPool moreFriendPool;

	/// <summary>
	/// Snapshot taken from GetAllFriends once the spins data has arrived.
	/// </summary>
	List<MyFriendData> _friendList = new List<MyFriendData>();
	/// <summary>
	/// Matches for the current search text, sorted by SortNick.
	/// </summary>
	List<MyFriendData> siftFriends = new List<MyFriendData>();

	void Awake () {		
		canvas = GetComponent<Canvas>();
		canvas.enabled = false;
		friendPool = new ObjectPool(prefabFriend, 20, false);
		moreFriendPool = new ObjectPool(prefabMoreFriend, 3, false);
		searchInput = searchFriend.GetComponent<InputField>();
		vlist.requestItem = RequestListItem;
		vlist.releaseItem = ReleaseListItem;
		vlist.ClearList();

        connectItem.SetActive(false);
		EventCenter.AddListener("MyFriendNumUpdate", Check4ShowAddNotice);
	}

	void OnDestroy () {
		EventCenter.RemoveListener("MyFriendNumUpdate", Check4ShowAddNotice);
	}

	Transform RequestListItem (int index) {
		// Falls back to the full list when the search bar is hidden, the text is empty, or nothing
		// matched.
		if (addFriend.activeInHierarchy || string.IsNullOrEmpty(searchInput.text) || siftFriends.Count <= 0) {
			return RequestFriendListItem(index);
		} else {
			return RequestSiftListItem (index);
		}
	}

	Transform RequestFriendListItem (int index) {
		if (index < 0) {
			Debug.LogError("RequestFriendListItem invalid index:" + index);
			return null;
		}

		Transform listTrans = null;
		// Indexes past the friends are extra rows. A guest gets the single connect item; others
		// get pooled invite rows.
		if (index >= _friendList.Count) {
            if (Global.isGuest)
            {
                connectItem.gameObject.SetActive(true);
                return connectItem.transform;
            }
			listTrans = moreFriendPool.Retrive().transform;
			listTrans.GetComponent<InviteListItem>().onInvite = OnInviteClick;
			return listTrans;
		}

		listTrans = friendPool.Retrive().transform;
		listTrans.GetComponent<UIMyFriendsFriendItem>().Init(_friendList[index], UIMyFriends.showType.freeSpins, uiMyFriends);
		return listTrans;
	}

	Transform RequestSiftListItem (int index) {
		if (index < 0) {
			Debug.LogError("RequestSiftListItem invalid index:" + index);
			return null;
		}
		
		Transform listTrans = friendPool.Retrive().transform;
		listTrans.GetComponent<UIMyFriendsFriendItem>().Init(siftFriends[index], UIMyFriends.showType.freeSpins, uiMyFriends);
		return listTrans;
	}

	void ReleaseListItem (Transform trans, int index) {
        
		// The connect item is not pooled. It is parked under the main panel and hidden.
		if (trans.GetComponent<ConnectListItem>() != null)
        {
            trans.SetParent(uiMyFriends.transform);
            trans.gameObject.SetActive(false);
			return;
		}
		
		if (trans.GetComponent<UIMyFriendsFriendItem>() != null) {
			friendPool.Recycle(trans.gameObject);
		} else {
			moreFriendPool.Recycle (trans.gameObject);
		}
	}

	void OnInviteClick () {
		uiMyFriends.OnBtnCloseClick();
        FriendsController.GetInstance().Route();        
	}

	public void Show () {
		canvas.enabled = true;
		vlist.ClearList();
		loading.SetActive(true);
		// Skips loading when a request is already running or the data has arrived.
		if (!MyFriendsMgr.instance.isRequestingSpins && !MyFriendsMgr.instance.isSpinsBack) {
			MyFriendsMgr.instance.LoadSpinsData(null);
		}
		searchInput.text = string.Empty;
		addFriend.SetActive (true);
		addNotice.SetActive (false);
		searchFriend.SetActive (false);
		refresh = true;
		Check4ShowAddNotice (null);
	}

	public void Hide () {
		canvas.enabled = false;
		refresh = false;
		vlist.ClearList();
	}

	void Update () {
		Check4ShowFriends();
	}

	void Check4ShowFriends () {
		// Waits while a request is running. If it ended without data, the list is emptied and the
		// bad-network message shown.
		if (!refresh || (MyFriendsMgr.instance.isRequestingSpins && !MyFriendsMgr.instance.isSpinsBack) || !canvas.enabled) {
			return;
		}

		refresh = false;
		loading.SetActive(false);
		if (!MyFriendsMgr.instance.isSpinsBack) {
			vlist.ClearList();
			NetUtils.BadNetwork();
			return;
		}

		_friendList = MyFriendsMgr.instance.GetAllFriends();
		SetListCount();
	}

	void SetListCount () {
		// One extra row for guests and three otherwise. For example, 12 friends gives 13 rows for
		// a guest and 15 for anyone else.
		vlist.Rebuild(_friendList.Count + (Global.isGuest ? 1 : 3));
        vlist.GetComponent<ScrollRect>().verticalNormalizedPosition = 1f;
	}

	void Check4ShowAddNotice (object obj) {
		int num = MyFriendsMgr.instance.relationNotManagedNum;
		addNotice.SetActive(num > 0);
		// Counts over 99 show as "99+". For example, 120 shows as "99+".
		addNotice.GetComponentInChildren<Text>(true).text = num > 99 ? "99+" : num.ToString();
	}

	public void OnBtnNewFriendClick () {
		uiMyFriends.SpinShowAddFriends();
	}

	public void ShowSearch () {
		addFriend.SetActive (false);
		searchFriend.SetActive (true);
		searchInput.ActivateInputField ();
	}

	public void OnBtnSearchCleanClick () {
		if (searchInput.isFocused) {
			searchInput.DeactivateInputField();
		}
		addFriend.SetActive (true);
		searchFriend.SetActive (false);

		// The list is rebuilt only if there was search text, and the text is cleared afterwards.
		if (string.IsNullOrEmpty (searchInput.text)) {
			return;
		}
		SetListCount();
		searchInput.text = string.Empty;
	}

	public void OnSearchTextChange (string str) {
		// Reads the field rather than the argument. Clearing the text drops the matches and
		// restores the full list.
		if (string.IsNullOrEmpty(searchInput.text)) {
			siftFriends.Clear();
			SetListCount();
			return;
		}

		// The query is lowercased before both the lookup and the sort.
		string searchText = searchInput.text.ToLower ();
		List<MyFriendData> newSiftFriends = MyFriendsMgr.instance.GetFriendsByNick(searchText);
		newSiftFriends.Sort(new SortNick(searchText).Sort);
		siftFriends = newSiftFriends;
		// The list size is the match count alone, with no extra rows.
		vlist.Rebuild(siftFriends.Count);
		vlist.GetComponent<ScrollRect>().verticalNormalizedPosition = 1;
	}

	/// <summary>
	/// Redraws the spin buttons of each friend row currently built under the scroll content,
	/// without rebuilding the list.
	/// </summary>
	public void RefreshPanel () {
		Transform content = vlist.GetComponent<ScrollRect>().content;
		List<UIMyFriendsFriendItem> list = new List<UIMyFriendsFriendItem>(content.GetComponentsInChildren<UIMyFriendsFriendItem>());
		for (int i = 0, max = list.Count; i < max; i++) {
			list[i].UpdateSpinsComponents();
		}
	}
}
