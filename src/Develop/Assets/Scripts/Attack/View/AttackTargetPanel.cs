/*
 * A singleton attack target panel that shows the chosen target's header and tabbed lists of
 * revenge and friend targets, loaded on demand by Show. SetData parses the server JSON into one
 * array per tab. Selecting a tab runs ChangeTab, which opens the panel and rebuilds the virtual
 * list; the list fills its rows through RequestItem and ReleaseItem from a pool. An
 * "AttackSwitchTarget" event previews another target: the header changes at once, the island is
 * fetched over HTTP, and the previous target comes back if the fetch fails.
 */
using UnityEngine;
using System.Collections;
using LitJson;
using UnityEngine.UI;
using System;

public class AttackTargetPanel : MonoBehaviour {

	/// <summary>
	/// Set in Awake. Show creates the panel from the prefab when this is null.
	/// </summary>
	public static AttackTargetPanel mInstance;

	/// <summary>
	/// Kept so OnDestroy can unload the prefab that Show loaded.
	/// </summary>
	private static GameAssetRequest request;

	public Popup popup;
	public TabGroup tabGroup;
	public VirtualList virtualList;
	public ScrollRect scrollRect;
	public GameObject itemPrefab;
	public InviteListItem inviteItem;
	public ConnectListItem connectItem;
	public Button closeButton;
	public GameObject tips;
	public Text targetLevel;
	public Text targetNick;

	[HideInInspector]
	public CanvasGroup canvasGroup;

	public AttackTargetData currentTargetUser;
	private AttackTargetData previousTargetUser;
	private ObjectPool itemPool;
	/// <summary>
	/// Holds one array per TargetTabs value, filled by SetData. In the revenge array, slot 0 is the
	/// current target (type 0), then "tongji" entries (type 3), then "list" entries (type 1).
	/// </summary>
	private AttackTargetData[][] datas = new AttackTargetData[(int)TargetTabs.total][];
	private IslandData randomIslandData;
	private Coroutine switchCoroutine;
	private Coroutine tabCoroutine;
	/// <summary>
	/// Holds the tab whose data the virtual list currently shows. -1 makes the next UpdateView
	/// rebuild for any selected tab.
	/// </summary>
	private int listViewIndex = -1;
	private bool mVisible;

	/// <summary>
	/// True only when revenge slot 1 has type 3, which SetData produces when the JSON has at least
	/// one "tongji" entry. Example: [target, tongji, list] gives true, and [target, list] gives
	/// false.
	/// </summary>
	public static bool hasWanted{
		get{			
			if(mInstance == null || mInstance.datas == null || mInstance.datas[(int)TargetTabs.revenge] == null){
				return false;
			}else if(mInstance.datas[(int)TargetTabs.revenge].Length <= 1){
				return false;
			}else if(mInstance.datas[(int)TargetTabs.revenge][1].type != 3){
				return false;
			}
			return true;
		}
	}

	private AttackTargetData[] currentData;

	#region Unity events

	public AttackTargetPanel GetInstance(){
		return mInstance;
	}

	public static void DeleteData(AttackTargetData data,GameObject go)
	{
		mInstance.DeleteData (data);
	}

	/// <summary>
	/// Finds the first revenge entry with a matching uid, then copies every other entry into an
	/// array one shorter. Example: length 4 with a match at 2 gives temps = [old0, old1, old3].
	/// Nothing happens when there is no match.
	/// </summary>
	void DeleteData(AttackTargetData data)
	{
		bool  flag = false;
		int index = 0;
		foreach(AttackTargetData temp in datas[(int) TargetTabs.revenge]){
			if(temp.uid == data.uid){
				flag = true;
				break;
			}
			index++;
		}

		if (!flag) {
			return;
		}

		AttackTargetData[] temps = new AttackTargetData[datas[(int)TargetTabs.revenge].Length - 1];

		for (int i = 0; i < temps.Length; i++) {
			temps [i] = datas [(int)TargetTabs.revenge] [i < index ? i : i + 1];
		}

		datas[(int)TargetTabs.revenge] = temps;
		// The list is rebuilt only while the revenge tab is showing.
		if(tabGroup.selectedIndex == (int)TargetTabs.revenge){
			currentData = temps;
			virtualList.Rebuild(currentData.Length);
		}
	}

	private void Awake(){
		AttackTargetPanel .mInstance = this;
		// The news strings are static, so they load once and all list items share them.
		if (AttackTargetListItem.newsTexts == null)
		{
			AttackTargetListItem.newsTexts = Language.GetArray ("AttackTarget.jokeNews");
			AttackTargetListItem.attackNews = Language.GetText ("AttackTarget.attackNews");
			AttackTargetListItem.stealNews = Language.GetText ("AttackTarget.stealNews");
		}
		itemPool = new ObjectPool (itemPrefab, 20);
		// The virtual list creates and returns its rows only through these two callbacks.
		virtualList.requestItem = RequestItem;
		virtualList.releaseItem = ReleaseItem;
		popup.independent = true;
		popup.panelAutoActive = true;
		inviteItem.gameObject.SetActive(false);
		connectItem.gameObject.SetActive(false);
		inviteItem.onInvite = OnInvite;
		connectItem.onConnect = OnConnect;
		scrollRect.gameObject.SetActive (false);
		canvasGroup = GetComponent<CanvasGroup>();
		closeButton.onClick.AddListener(OnClose);
		tabGroup.onChanged += OnTabChange;

		// Only one of the friend and random tabs shows, based on Config.FriendEnabled. OnEnable
		// then overrides this on every activation.
		tabGroup.buttons[(int)TargetTabs.friend].gameObject.SetActive(Config.FriendEnabled);
		tabGroup.buttons[(int)TargetTabs.random].gameObject.SetActive(!Config.FriendEnabled);

		EventCenter.AddListener("AttackSwitchTarget",OnSwitchTarget);

		NewbieGuide.SetClickTarget("RevengeTab",tabGroup.buttons[(int)TargetTabs.revenge].transform );
		NewbieGuide.SetClickTarget("AttackFriendsTab",tabGroup.buttons[(int)TargetTabs.friend].transform );
		NewbieGuide.SetMaskTarget("AttackFriendsTab",tabGroup.buttons[(int)TargetTabs.revenge].transform as RectTransform,Vector2.one * 1.5f);
    }

	void OnEnable(){
		// During the ATTACK guide step, the tips and the revenge tab stay hidden. The friend tab
		// shows only after the guide reaches OK.
		tips.SetActive(Global.userData.guide != OldGuide.ATTACK);
		tabGroup.buttons[(int)TargetTabs.revenge].gameObject.SetActive (Global.userData.guide != OldGuide.ATTACK);
		tabGroup.buttons[(int)TargetTabs.friend].gameObject.SetActive (Global.userData.guide == OldGuide.OK && Config.FriendEnabled);
		tabGroup.buttons[(int)TargetTabs.random].gameObject.SetActive (false);
	}

	void OnDestroy(){
		EventCenter.RemoveListener("AttackSwitchTarget",OnSwitchTarget);
		request.Unload();
	}

	void Update () {
		// The panel takes input only while the camera is in Attack status.
		canvasGroup.blocksRaycasts = Global.camera.status == CameraStatus.Attack;
	}

	#endregion

	/// <summary>
	/// When showExtraItem is true, the last row (the extra slot UpdateView adds) returns the
	/// connect item for guests, or the invite item when invitations are allowed. Any other valid
	/// index gets a pooled item bound to currentData[index]. Otherwise the method returns null.
	/// </summary>
	private Transform RequestItem(int index){
		if(showExtraItem && index == virtualList.itemCount - 1){
			if(Global.isGuest){
				connectItem.gameObject.SetActive(true);
				return connectItem.transform;
			}else if(FriendsController.GetInstance().canInviteFriends){
				inviteItem.gameObject.SetActive(true);
				return inviteItem.transform;
			}
		}else if(currentData != null && tabGroup.selectedIndex >=0 && index < currentData.Length) {
			GameObject go = itemPool.Retrive();
			AttackTargetListItem item = go.GetComponent<AttackTargetListItem>();
			item.data = currentData[index];
			go.name = index.ToString();
			return go.transform;
		}
		return null;
	}

	private void ReleaseItem(Transform item,int index){
		// The invite and connect items are not pooled. They are hidden and parented back to the
		// panel.
		if(item == inviteItem.transform || item == connectItem.transform){
			item.gameObject.SetActive(false);
			item.SetParent(this.transform);
		}else{
			itemPool.Recycle(item.gameObject);
		}
	}

	/// <summary>
	/// The delay counts from the start of the call, so load time uses it up. Example: delay 1 with
	/// a 0.4 s load waits 0.6 s; a load over 1 s waits 0.
	/// </summary>
	public static IEnumerator Show(JsonData json = null,float delay = 0){
		float startTime = Time.time;
		if(mInstance == null){
			request = GameAssets.LoadAsync<GameObject>("Attack/AttackTargetPanel");
			yield return request;
			GameObject go = Instantiate(request.asset as GameObject) as GameObject;
			go.name = "AttackTargetPanel";
			mInstance = go.GetComponent<AttackTargetPanel>();
		}

		yield return new WaitForSeconds(Mathf.Max(0,delay - (Time.time - startTime)));

		mInstance.ShowInternal(json);

	}

	/// <summary>
	/// Repeated calls do nothing while the panel is visible. The tab is cleared first so the popup
	/// opens with no list.
	/// </summary>
	void ShowInternal(JsonData json){
		if(mVisible){
			return;
		}	
		mVisible = true;
		Select(-1);
		CoroutineProxy.Start (popup.Show (false));
		if(json != null){
			SetData(json);
		}
	}

	public static void Hide(){
		if(mInstance != null){
			CoroutineProxy.Start(mInstance.HideInternal());
		}
	}

	/// <summary>
	/// Stops any pending target switch, waits for the popup to hide, then clears the list and
	/// reports CloseWindow with the panel name.
	/// </summary>
	public IEnumerator HideInternal(){

		if(!mVisible){
			yield break;
		}
		mVisible = false;
		if(switchCoroutine != null){
			StopCoroutine(switchCoroutine);
			switchCoroutine = null;
		}
		Select(-1);
		yield return popup.Hide(false);
		ClearList();
		BackInfo info = new BackInfo(name);
		EventCenter.Invoke("CloseWindow",info);
	}

	public static void Destroy(){
		if(mInstance != null){
			Destroy(mInstance.gameObject);
		}
	}

	/// <summary>
	/// -1 means no tab. ChangeTab treats a negative index as closing the list panel.
	/// </summary>
	public void Select(int tabIndex){
		tabGroup.selectedIndex = tabIndex;
	}

	/// <summary>
	/// Runs between AttackTabChanging guide events. With a tab selected, it hides the scroll view
	/// and registers OnClose as the window's close action. It then shows the black mask, waits for
	/// the panel to open and fills the list. With no tab, it resets listViewIndex and hides the
	/// mask and panel.
	/// </summary>
	IEnumerator ChangeTab(){
		NewbieGuide.InvokeEvent(GuideEvent.AttackTabChanging,true);
		BackInfo info = new BackInfo(name);
		info.isCleanList = true;
		EventCenter.Invoke("CloseWindow",info);
		if(tabGroup.selectedIndex >= 0){
			scrollRect.gameObject.SetActive (false);
			info.close = OnClose;
			EventCenter.Invoke("WindowChange",info);
			showMask = true;
			yield return popup.ShowPanel();
			UpdateView();
			scrollRect.gameObject.SetActive (true);
		}else{
			listViewIndex = -1;
			showMask = false;
			yield return popup.HidePanel();
		}
		tabCoroutine = null;
		NewbieGuide.InvokeEvent(GuideEvent.AttackTabChanging,false);
	}

	void UpdateView(){

		// Rebuilds only when the selected tab changes. It adds one row for the extra item; for
		// example, 5 friends with invite shown gives 6 rows, and row 5 is the invite item.
		if(tabGroup.selectedIndex >= 0 && listViewIndex != tabGroup.selectedIndex){

			listViewIndex = tabGroup.selectedIndex;
			currentData = datas[tabGroup.selectedIndex];
			virtualList.Rebuild(currentData.Length + (showExtraItem ? 1 : 0));
		}
	}

	/// <summary>
	/// The current target comes from the wheel JSON as type 0. randomIslandData is kept so
	/// SwitchTarget can show that uid's island without an HTTP call.
	/// </summary>
	void SetData(JsonData json){
		AttackTargetData localTargetUser = new AttackTargetData();
		localTargetUser.ParseFromWheel(json);
		localTargetUser.type = 0;
		SetTargetUser(localTargetUser);

		randomIslandData = new IslandData();
		randomIslandData.Parse(json);

		int revengeCount = 0;
		// Only a "revenge" object is parsed. A missing or array value leaves the revenge tab with
		// just the current target. wantedMoney reads tongji_reward.money and passes the old value
		// as the fallback.
		if(json.Keys.Contains("revenge") && !json["revenge"].IsArray){
			JsonData revengeJson = json["revenge"];
			Global.userData.wantedMoney = JsonUtils.GetLong(JsonUtils.GetJson(revengeJson,"tongji_reward"),"money",Global.userData.wantedMoney);
			JsonData[] level1s = null;
			if(revengeJson.Keys.Contains("tongji")){
				level1s = JsonUtils.ToArray(revengeJson["tongji"]);
				revengeCount = level1s.Length;
			}
			JsonData[] revenges = null;
			if(revengeJson.Keys.Contains("list")){
				revenges = JsonUtils.ToArray(revengeJson["list"]);
				revengeCount += revenges.Length;
			}
			// Example: 2 tongji and 3 list entries give 6 slots: 0 is the target, 1–2 are tongji
			// and 3–5 are list entries.
			datas[(int)TargetTabs.revenge] = new AttackTargetData[ revengeCount +  1];
			datas[(int)TargetTabs.revenge][0] = localTargetUser;
			if(level1s != null){
			for(int i = 0 ; i < level1s.Length ; i++){
				AttackTargetData data = new AttackTargetData();
				data.Parse(level1s[i]);
				data.type = 3;
				datas[(int)TargetTabs.revenge][i + 1] = data;
			}
			}
			if(revenges != null){
			for(int i = 0 ; i < revenges.Length ; i++){
				AttackTargetData data = new AttackTargetData();
				data.Parse(revenges[i]);
				data.type = 1;
				datas[(int)TargetTabs.revenge][level1s == null ? i + 1 : level1s.Length + i + 1] = data;
			}
			}
		}else{
			revengeCount = 1;
			datas[(int)TargetTabs.revenge] = new AttackTargetData[revengeCount];
			datas[(int)TargetTabs.revenge][0] = localTargetUser;
		}
		if(json.Keys.Contains("friend")){
			JsonData friendJson = json["friend"];
			int friendCount = friendJson.Count;
			datas[(int)TargetTabs.friend] = new AttackTargetData[friendCount];
			for(int i = 0 ; i < friendCount ; i++){
				AttackTargetData friend = new AttackTargetData();
				friend.Parse(friendJson[i]);
				friend.type = 2;
				// A friend whose uid is already in the revenge list reuses that revenge object and
				// keeps its type, so both tabs share one instance.
				for(int j = 0 ; j < datas[(int)TargetTabs.revenge].Length ; j ++){
					if(friend.uid == datas[(int)TargetTabs.revenge][j].uid){
						friend = datas[(int)TargetTabs.revenge][j];
						break;
					}
				}
				datas[(int)TargetTabs.friend][i] = friend;
			}
		}else{
			datas[(int)TargetTabs.friend] = new AttackTargetData[0];
		}
	}

	/// <summary>
	/// Activates the popup for a moment so the header text and the broadcast reach its children,
	/// then restores its previous active state. The head is "head/&lt;id&gt;" when head &gt; 0,
	/// otherwise headUrl.
	/// </summary>
	void SetTargetUser(AttackTargetData targetUser){
		currentTargetUser = targetUser;
		bool oldActive = popup.gameObject.activeSelf;
		popup.gameObject.SetActive(true);
		targetNick.text = targetUser.nick;
		targetNick.GetComponent<VIPName>().SetVIPStatus(targetUser.isVIP);
		targetLevel.text = targetUser.level.ToString();
		tabGroup.BroadcastMessage("updateData",Utils.Hash("head",targetUser.head > 0 ? "head/" + targetUser.head : targetUser.headUrl));
		popup.gameObject.SetActive(oldActive);
	}

	/// <summary>
	/// First undoes any unfinished preview and stops a running switch. It stores the selected tab
	/// plus one (so -1 becomes 0) before clearing the selection, which closes the list. Choosing
	/// the current target stops here.
	/// </summary>
	void OnSwitchTarget(object args){
		if(previousTargetUser != null){
			SetTargetUser(previousTargetUser);
			previousTargetUser = null;
		}
		if(switchCoroutine != null){
			StopCoroutine(switchCoroutine);
		}
		AttackTargetData mData = args as AttackTargetData;
		int _tabIndex = tabGroup.selectedIndex + 1;
		tabGroup.selectedIndex = -1;
		if(mData.uid == currentTargetUser.uid) {
			return;
		}
		switchCoroutine = StartCoroutine(SwitchTarget(mData,_tabIndex));
	}

	/// <summary>
	/// Shows the new target right away and hides the island and player info. A uid matching
	/// randomIslandData reuses that island. Otherwise it posts puid, and ret == 0 builds an island
	/// carrying the target's names, head, tab and type. Any other result reports bad network,
	/// restores the previous header and shows a null island.
	/// </summary>
	private IEnumerator SwitchTarget(AttackTargetData mData,int tab){
		previousTargetUser = currentTargetUser;
		SetTargetUser(mData);
		EventCenter.Invoke("AttackHideIsland",null);
		HidePlayerInfo ();
		if(randomIslandData != null && randomIslandData.uid == mData.uid){
			EventCenter.Invoke("AttackShowIsland",randomIslandData);
		}else{
			WWWForm form = new WWWForm();
			form.AddField("puid", mData.uid);
			HTTPOperation operation =  HTTP.Submit("userplanet/get/",form);
			yield return operation;
			JsonData json = operation.GetJsonData();
			if(JsonUtils.GetInt(json,"ret",int.MinValue) == 0){
				IslandData island = new IslandData();
				island.Parse(json);
				island.uid = mData.uid;
				island.nick = mData.nick;
				island.head = mData.head;
				island.headUrl = mData.headUrl;
				island.attackTargetTab = tab;
				island.attackTargetType = mData.type;
				EventCenter.Invoke("AttackShowIsland",island);
			}else{
				NetUtils.BadNetwork();
				SetTargetUser(previousTargetUser);
				EventCenter.Invoke("AttackShowIsland",null);
			}
		}
		switchCoroutine = null;
		previousTargetUser = null;
	}

	void OnInvite(){
		FriendsController.GetInstance().Route();
	}

	void OnConnect(){
		FriendsController.GetInstance().Route();
	}

	void OnClose(){
		Select(-1);
	}

	/// <summary>
	/// Resets listViewIndex so the next tab always rebuilds, and scrolls back to the top.
	/// </summary>
	void ClearList(){
		listViewIndex = -1;
		virtualList.ClearList();
		scrollRect.verticalNormalizedPosition = 1;
	}

	/// <summary>
	/// Restarts ChangeTab, stopping any run still in progress. The skill selector is hidden while a
	/// list is open and shown again when the list closes.
	/// </summary>
	void OnTabChange(int tabIndex){

		NewbieGuide.InvokeEvent(GuideEvent.AttackTabChanged,tabIndex);

		if(tabCoroutine != null){
			StopCoroutine(tabCoroutine);
		}

		tabCoroutine = StartCoroutine(ChangeTab());

		if(tabIndex >= 0){
			UISkillSelector.Hide();
		} else {
			CoroutineProxy.Start (UISkillSelector.Show (null));
		}
	}

	/// <summary>
	/// True only on the friend tab, when invitations are allowed or the user is a guest.
	/// </summary>
	private bool showExtraItem{
		get{
			return tabGroup.selectedIndex == (int)TargetTabs.friend && (FriendsController.GetInstance().canInviteFriends || Global.isGuest);
		}
	}

	private bool mShowMask;
	/// <summary>
	/// Raises BlackMaskActive only when the value actually changes.
	/// </summary>
	private bool showMask{
		get{ return mShowMask; }
		set{ 
			if(mShowMask == value){
				return;
			}
			mShowMask = value;
			EventCenter.Invoke("BlackMaskActive",mShowMask);
		}
	}

	/// <summary>
	/// Both helpers forward to the AttackLoadAnim on the tab group and do nothing when there is no
	/// panel.
	/// </summary>
	public static void ShowPlayerInfo(){
		if (mInstance != null)
			mInstance.tabGroup.GetComponent<AttackLoadAnim> ().OnShowInfo ();
	}

	public static void HidePlayerInfo(){
		if (mInstance != null)
			mInstance.tabGroup.GetComponent<AttackLoadAnim> ().OnHideInfo ();
	}

}
