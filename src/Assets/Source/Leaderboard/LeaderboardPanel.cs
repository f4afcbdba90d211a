/*
 * Singleton leaderboard popup with three tabs (global, local and friend, by the type sent to
 * rank/getNew/). Each tab has a VirtualList that pulls rows by index through RequestItemN and
 * returns them through ReleaseItem to a pool of 20 pooled items. Initialize must complete before
 * Show. Each tab's rows are fetched once by RequestData, with at most one request in flight across
 * all tabs, and cached in datas. UpdateSelfStars edits that cache locally when the player's star
 * count changes. ChangeTab runs on every tab change and coordinates the mask, the panel animation
 * and the loading spinner; its canUpdateView flag holds RequestData's list rebuild until the
 * transition ends.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class LeaderboardPanel : MonoBehaviour {

	[SerializeField]
	public Sprite[] rankHead = new Sprite[4];
	public Popup popup;
	public InviteListItem inviteItem;
	public ConnectListItem  connectItem;
	public TabGroup tabGroup;
	public Button closeButton;
	public Button panelCloseButton;
	public ScrollRect[] scrollRects = new ScrollRect[3];
	public GameObject titleText;
	public VirtualList[] lists = new VirtualList[3];

	public GameObject loading;

	private static LeaderboardPanel mInstance;
	private static GameAssetRequest request;

	private LeaderboardData[][] datas = new LeaderboardData[3][];
	private GameObject itemPrefab;
	private ObjectPool itemPool;
	private bool isRequesting = false;
	private bool mVisbile = false;
	private bool canUpdateView = false;
	private float requestTime = 0;
	private int selfStars = 0;
	private bool showMask = false;

	/// <summary>
	/// BlackMaskActive fires only on an actual change, so repeated assignments send no duplicate
	/// events.
	/// </summary>
	private bool ShowMask {
		set {
			if(showMask==value)
				return ;
			showMask = value;
			EventCenter.Invoke("BlackMaskActive",showMask);
		}
		get {
			return showMask;
		}
	}

	private void Awake() {
		loading.SetActive(false);
		popup.autoHide = Hide;
		popup.panelAutoActive = true;
		LeaderboardListItem.rankHead = rankHead; //first 3 head
		inviteItem.gameObject.SetActive(false);
		connectItem.gameObject.SetActive(false);
		inviteItem.onInvite += OnInvite;
		connectItem.onConnect += OnConnect;
		tabGroup.onChanged += OnTabChanged;
		panelCloseButton.onClick.AddListener(Hide);
		closeButton.onClick.AddListener(BottomHide);
		// Each list gets its own request callback so that the tab index is bound. Release is
		// shared because pooled rows are identical.
		lists[0].requestItem = RequestItem0;
		lists[0].releaseItem = ReleaseItem;
		lists[1].requestItem = RequestItem1;
		lists[1].releaseItem = ReleaseItem;
		lists[2].requestItem = RequestItem2;
		lists[2].releaseItem = ReleaseItem;
	}

	private void Start() {
		StartCoroutine(InitializeItem());
		// The three tabs show only when friends are enabled; otherwise a plain title is shown
		// instead.
		tabGroup.buttons[0].gameObject.SetActive (Config.FriendEnabled);
		tabGroup.buttons[1].gameObject.SetActive (Config.FriendEnabled);
		tabGroup.buttons[2].gameObject.SetActive (Config.FriendEnabled);
		titleText.SetActive (!Config.FriendEnabled);
		Instantiate(Global.assets.loadingPrefab).transform.SetParent(loading.transform, false);
	}
		
	private void OnDestroy() {
		request.Unload();
	}

	/// <summary>
	/// Until this finishes, itemPool is null; the prefab load is skipped on later calls.
	/// </summary>
	private IEnumerator InitializeItem() {
		if(itemPrefab == null) {
			request = GameAssets.LoadAsync<GameObject>("Leaderboard/LeaderboardItem");
			yield return request;
			itemPrefab = request.asset as GameObject;
		}
		if(itemPool == null) {
			itemPool = new ObjectPool(itemPrefab, 20, false);
		}
	}

	/// <summary>
	/// 初始化
	/// </summary>
	public static IEnumerator Initialize() {
		// Instantiates the panel only once; Show logs an error and returns if this has not
		// completed.
		if(mInstance == null) {
			request = GameAssets.LoadAsync<GameObject>("Leaderboard/LeaderboardPanel");
			yield return request;
			GameObject prefab = request.asset as GameObject;
			GameObject go = Instantiate(prefab) as GameObject;
			mInstance = go.GetComponent<LeaderboardPanel>();
		}
	}

	public static void Show(int tabIndex = 0) {
		if(mInstance == null) {
			Debug.LogError("LeaderboardPanel is not initialized.");
			return;
		}
		CoroutineProxy.Start(mInstance.ShowInternal(tabIndex));
	}

	/// <summary>
	/// On the friend island, only the tab panel collapses so the island stays in view; otherwise
	/// the whole leaderboard closes.
	/// </summary>
	private void BottomHide()
	{
		if(Global.camera.status == CameraStatus.FriendIsland)
		{
			HidePanel ();
		}
		else
		{
			Hide();
		}
	}
	/// <summary>
	/// HideFriendIsland fires even when there is no instance; FriendIsland reacts to it only while
	/// the camera is at the friend island.
	/// </summary>
	public static void Hide() {
		if(mInstance != null) {
			mInstance.HideInternal();
		}

		EventCenter.Invoke ("HideFriendIsland",null);
	}

	public IEnumerator ShowInternal(int tabIndex) {
		// mVisbile stops a second Show from replaying the camera move and the popup animation.
		if(mVisbile) {
			yield break;
		}

		mVisbile = true;

		UpdateSelfStars();
		// Global.locked is held for the camera move to Play status.
		Global.locked = true;
		yield return Global.camera.Play(CameraStatus.Play);
		Global.locked = false;
		foreach (VirtualList list in lists) {
			list.ClearList();
		}
		// Fetches only when this tab has no cached data and no request is running; otherwise
		// ChangeTab later uses the cache or retries.
		if(datas[tabIndex] == null && !isRequesting) {
			CoroutineProxy.Start(RequestData(0f, tabIndex));
		}
		CoroutineProxy.Start(popup.Show(false));
		Select(tabIndex);
		// Registers Hide as this window's close action for the window stack.
		BackInfo info = new BackInfo(name);
		info.close = Hide;
		EventCenter.Invoke("WindowChange", info);
	}

	public void HideInternal() {
		// Hides only while visible and while the camera is at the friend island or in Play status.
		if(!mVisbile || (Global.camera.status != CameraStatus.FriendIsland && Global.camera.status != CameraStatus.Play)) {
			return;
		}

		mVisbile = false;
		// Index -1 deselects every tab, which sends ChangeTab down its hide-panel branch.
		Select(-1);
		StartCoroutine(popup.Hide(false));

		BackInfo info = new BackInfo(name);
		EventCenter.Invoke("CloseWindow", info);
	}
	
	private IEnumerator ChangeTab() {
		loading.SetActive(false);
		// Turning canUpdateView off keeps a response that arrives mid-transition from rebuilding
		// lists; RequestData waits for it to become true.
		canUpdateView = false;
		foreach (VirtualList list in lists) {
			list.ClearList();
		}
		if(tabGroup.selectedIndex >= 0) {
			// Only the selected tab's scroll view is active, and all three are reset to the top (y
			// = 1).
			scrollRects[0].gameObject.SetActive(tabGroup.selectedIndex == 0);
			scrollRects[1].gameObject.SetActive(tabGroup.selectedIndex == 1);
			scrollRects[2].gameObject.SetActive(tabGroup.selectedIndex == 2);
			scrollRects[0].normalizedPosition = new Vector2(0, 1f);
			scrollRects[1].normalizedPosition = new Vector2(0, 1f);
			scrollRects[2].normalizedPosition = new Vector2(0, 1f);
			yield return 0;
			ShowMask = true;
			yield return popup.ShowPanel();
			// A request started for another tab must end before this one can start; RequestData
			// hides loading when its response arrives, which ends this wait.
			loading.SetActive(isRequesting);
			while(isRequesting && loading.activeInHierarchy) {
				yield return 0;
			}
			if(tabGroup.selectedIndex >= 0 && datas[tabGroup.selectedIndex] == null && !isRequesting) {
				StartCoroutine(RequestData(0f, tabGroup.selectedIndex));
			}
			loading.SetActive(isRequesting);
			// Waits for this tab's own request, if one was just started, before building the list.
			while(loading.activeInHierarchy) {
				yield return 0;
			}
			UpdateList(tabGroup.selectedIndex);
			canUpdateView = true;
		} else {
			ShowMask = false;
			yield return popup.HidePanel();
		}
	}

	private void OnTabChanged(int tabIndex) {
		CoroutineProxy.Start(ChangeTab());
	}
	
	public void Select(int tabIndex) {
		tabGroup.selectedIndex = tabIndex;
	}

	public static void HidePanel()
	{
		mInstance.Select (-1);
	}

	private Transform RequestItem0(int index) {
		return RequestItem(0, index);
	}

	private Transform RequestItem1(int index) {
		return RequestItem(1, index);
	}

	private Transform RequestItem2(int index) {
		// The friend tab's last slot holds an extra button, and guests get connect in preference
		// to invite. UpdateList counts this slot with buttonLength.
		if((FriendsController.GetInstance().canInviteFriends || Global.isGuest) && index == lists[2].itemCount - 1) {
			if(Global.isGuest) {
				connectItem.gameObject.SetActive(true);
				return connectItem.transform;
			}
			if(FriendsController.GetInstance().canInviteFriends) {
				inviteItem.gameObject.SetActive(true);
				return inviteItem.transform;
			}
			return null;
		}
		return RequestItem(2, index);
	}

	private Transform RequestItem(int tabIndex, int index) {
		// Returns null when the tab has no data or the index lies past the end of its data.
		if(datas[tabIndex] != null && tabIndex >= 0) {
			LeaderboardData[] tabData = datas[tabIndex];
			if(tabData != null && tabData.Length > index) {
				GameObject item = itemPool.Retrive();
				LeaderboardListItem component = item.transform.GetComponent<LeaderboardListItem>();
				component.data = tabData[index];
				return item.transform;
			}
		}
		return null;
	}

	private void ReleaseItem(Transform item, int index) {
		// The invite and connect items are not pooled; they are deactivated and moved back under
		// the popup so they can be reused.
		if(item == inviteItem.transform || item == connectItem.transform) {
			item.gameObject.SetActive(false);
			item.SetParent(popup.transform);
		} else {
			itemPool.Recycle(item.gameObject);
		}
	}

	/// <summary>
	/// 请求数据
	/// </summary>
	private IEnumerator RequestData(float delay = 0 , int TabIndex = 0) {
		// Requests are serialized across tabs: a call made while another is running is dropped,
		// and ChangeTab asks again afterwards.
		if(datas[TabIndex] != null || isRequesting) {
			yield break;
		}
		isRequesting = true;
		// The request is not sent until the game status is Playing.
		while(Global.gameStatus != GameStatus.Playing) {
			yield return 0;
		}
		if(delay > 0) {
			yield return new WaitForSeconds(delay);
		}

		WWWForm form = new WWWForm();
		switch (TabIndex) {
		case 0://全球
			form.AddField("type", "global");
			break;
		case 1://本区
			form.AddField("type", "local");
			break;
		case 2://好友
			form.AddField("type", "friend");
			break;
		}
		HTTPOperation operation = HTTP.Submit("rank/getNew/", form);
		yield return operation;
		// Clearing isRequesting and hiding loading here lets ChangeTab's waits finish whether or
		// not the response is valid.
		isRequesting = false;
		loading.SetActive(false);

		LitJson.JsonData json = operation.GetJsonData();
		if(JsonUtils.GetInt(json, "ret", int.MinValue) == 0) {
			LitJson.JsonData[] jsonlist = JsonUtils.GetArray(json, "list");
			datas[TabIndex] = new LeaderboardData[jsonlist.Length];
			for(int i = 0; i < jsonlist.Length; i++) {
				LeaderboardData data = new LeaderboardData();
				data.Parse(jsonlist[i]);
				datas[TabIndex][i] = data;
			}
			while(!canUpdateView) { // 动画进行中、先保存数据
				yield return 0;
			}
			// The player's rank goes under key "rank{TabIndex}", for example rank2 for the friend
			// tab. A self of 57 is shown as 57, while 12000 or a missing value shows the
			// Leaderboard.TopGlobal1 text.
			long self = JsonUtils.GetLong(json, "self", -1);

			Hashtable htRank = new Hashtable ();
			if (self == -1) { // 找不到给一个定值
				htRank.Add (string.Format ("rank{0}", TabIndex), Language.GetText ("Leaderboard.TopGlobal1"));
			} else if (self > 10000) { // 超过10000展示定值
				htRank.Add (string.Format ("rank{0}", TabIndex), Language.GetText ("Leaderboard.TopGlobal1"));
			} else {
				htRank.Add (string.Format ("rank{0}", TabIndex), self);
			}
			// Delivered to updateData methods on this object and its children.
			this.BroadcastMessage ("updateData", htRank);
			// Rebuilds every list; tabs without data return early in UpdateList.
			for (int i = 0; i < datas.Length; i++) {
				UpdateList (i);
			}
			requestTime = Time.time;
		} else if(popup.gameObject.activeSelf) {
			NetUtils.BadNetwork();
		}
	}

	/// <summary>
	/// Re-ranks the player in each cached tab when stars have changed. lastIndex is the player's
	/// row and newIndex is the first row whose value is at most the player's stars, which assumes
	/// the values are sorted descending. Example: values 100, 80, 60, 40 with the player at index 3
	/// now on 90 stars give newIndex 1. Rows 1 and 2 shift down with rank+1, and the player moves
	/// to index 1 with rank 2. If the same player instead drops from index 0 to 50 stars, newIndex
	/// 3 becomes 2, because removing the player shifts the later rows up.
	/// </summary>
	private void UpdateSelfStars() {
		if (datas == null || selfStars == Global.userData.stars) {
			return;
		}
		for (int i = 0; i < datas.Length; i++) {
			int lastIndex = -1;
			int newIndex = -1;
			if (datas [i] == null)
				continue;
			for (int j = 0; j < datas [i].Length; j++) {
				if (datas [i] [j].uid == Global.userData.uid) {
					lastIndex = j;
					break;
				}
			}
			for (int j = 0; j < datas [i].Length; j++) {
				if (Global.userData.stars >= datas [i] [j].value) {
					newIndex = j;
					break;
				}
			}
			if (lastIndex >= 0 && newIndex > lastIndex) {
				newIndex--;
			}
			if (lastIndex >= 0) { // 刷新界面上的 value
				datas [i] [lastIndex].value = Global.userData.stars;
			}
			if (lastIndex == -1 && newIndex != -1) { //由无到有 插入新的；
				// The last row's object is overwritten in place with the player's details, and
				// that row then becomes the one to move.
				LeaderboardData temp = datas [i] [datas [i].Length - 1]; 
				temp.uid = Global.userData.uid;
				temp.nick = Global.userData.nick;
				temp.head = Global.userData.head;
				temp.headUrl = Global.userData.headUrl;
				temp.value = Global.userData.stars;
				lastIndex = datas [i].Length - 1;
			}
			if (lastIndex != -1 && newIndex != -1 && newIndex != lastIndex) {
				// The row is cloned before the shift loop overwrites its slot.
				LeaderboardData temp = datas [i] [lastIndex].GetClone ();
				temp.rank = newIndex + 1;
				if (newIndex < lastIndex) {
					for (int j = lastIndex; j > newIndex; j--) {
						datas [i] [j] = datas [i] [j - 1];
						datas [i] [j].rank++;
					}

				} else {
					for (int j = lastIndex; j < newIndex; j++) {
						datas [i] [j] = datas [i] [j + 1];
						datas [i] [j].rank--;
					}

				}
				datas [i] [newIndex] = temp;
				// The view is refreshed here only while the panel is hidden and after at least one
				// successful fetch.
				if (!mVisbile && requestTime > 0) {
						UpdateList (i);
						BroadcastMessage ("updateData", Utils.Hash ("rank", Utils.FormatNum (newIndex)));
				}
			
			}

		}
		selfStars = Global.userData.stars;
	}

	/// <summary>
	/// The list length is the number of data rows plus one extra slot on the friend tab when the
	/// invite or connect button applies; for example, 30 friends plus invite give 31 slots, and
	/// index 30 is the button.
	/// </summary>
	private void UpdateList(int index) {
		if(index < 0 || datas[index] == null){
			return ;
		}
		int dataLength = datas[index].Length;
		int buttonLength;
		if(index == 2 && (FriendsController.GetInstance().canInviteFriends || Global.isGuest)) {
			buttonLength = 1;
		} else {
			buttonLength = 0;
		}
		int length = dataLength + buttonLength;
		lists[index].ClearList();
		lists[index].Rebuild(length);
	}

	private void OnInvite() {
		FriendsController.GetInstance().Route();
	}

	private void OnConnect() {
		FriendsController.GetInstance().Route();
	}
}
