/*
 * Shows a popup list of friends' dungeons, loaded once by Init and shown again on each call. Show
 * waits for the friendsScheduleInfo request. It then adds an invite or connect entry, shows the
 * empty state, or rebuilds the VirtualList, which takes rows from an ObjectPool through
 * RequestItem and returns them through ReleaseItem. A row's detail button opens a panel listing
 * that dungeon's damage, which reuses the last fetch when the same dungeon is asked for again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class UIDungeonFriendList : MonoBehaviour {
	public static UIDungeonFriendList mInstance = null;
	public Popup popup;
	public Text tip;

	public Transform inviteItem;
	public Transform connectItem;
	public GameObject detail;
	public GameObject detailList;
	public GameObject damageItem;

	public GameObject listPart;
	public GameObject listIsEmptyPart;
	public Text listIsEmptyText;

	public GameObject loading;

	public Transform listContainer;
	public VirtualList list;
	private static GameObject item;
	private ObjectPool objPool;
	private string lastDungeonId = "";


	#region LifeCycle

	private static List<GameAssetRequest> request = new List<GameAssetRequest>();
	/// <summary>
	/// The row prefab must load before the list prefab, because Awake runs during Instantiate and
	/// builds the pool from item.
	/// </summary>
	public static IEnumerator Init(){
		if(mInstance == null){
			Global.locked = true;

			request.Add(GameAssets.LoadAsync<GameObject>("DungeonUI/UI_DungeonFriendItem"));
			yield return request[0];
			item = request[0].asset as GameObject;

			request.Add(GameAssets.LoadAsync<GameObject>("DungeonUI/UI_DungeonFriendList"));
			yield return request[1];
			mInstance = (Instantiate((request[1].asset as GameObject))as GameObject).GetComponent<UIDungeonFriendList>();

			Global.locked = false;
		}
		yield return mInstance.Show();
	}
	
	void Awake(){
		objPool = new ObjectPool(item,20,false);

		// The VirtualList asks for rows by index and hands them back through these callbacks.
		list.requestItem = RequestItem;
		list.releaseItem = ReleaseItem;

		loading.SetActive(false);
		
		EventCenter.AddListener("JoinDungeon",OnJoin);
		tip.text = string.Format(Language.GetText("UI.Dungeon.FriendList.Tip"),Language.GetText("UI.Dungeon.BossName"));
		listIsEmptyText.text = string.Format(Language.GetText("UI.Dungeon.FriendList.Nomsg"),Language.GetText("UI.Dungeon.BossName"));
	}

	/// <summary>
	/// Both list parts start hidden each time the popup is enabled, until Show decides which one to
	/// display.
	/// </summary>
	void OnEnable(){
		listPart.SetActive(false);
		listIsEmptyPart.SetActive(false);
	}
	void Start(){
		Instantiate(Global.assets.loadingPrefab).transform.SetParent(loading.transform,false);
	}
	
	void OnDestroy(){
		objPool.Destroy();
		objPool = null;
		EventCenter.RemoveListener("JoinDungeon",OnJoin);
		mInstance = null;
		foreach(GameAssetRequest response in request){
			response.Unload();
		}
		request.Clear();
	}


	/// <summary>
	/// The loading spinner stays up until the request finishes. A result of 1 moves a connect entry
	/// (for guests) or an invite entry into the list container; other nonzero results report a bad
	/// network.
	/// </summary>
	IEnumerator Show () {
		loading.SetActive(true);
		yield return popup.Show(true);

		while(DungeonSceneManager.data.IsRequesting(DungeonData.Classify.friendsScheduleInfo)){
			yield return null;
		}
		loading.SetActive(false);
		if(DungeonSceneManager.data.GetRequestReturn(DungeonData.Classify.friendsScheduleInfo) != 0){
			if(DungeonSceneManager.data.GetRequestReturn(DungeonData.Classify.friendsScheduleInfo) == 1){
				if(Global.isGuest){
					connectItem.gameObject.SetActive(true);
					connectItem.SetParent(listContainer);
				}else{
					inviteItem.gameObject.SetActive(true);
					inviteItem.SetParent(listContainer);
				}

			}else{
				NetUtils.BadNetwork();
			}
		}
		// The empty state appears only when there are no friends and the result was 1. In every
		// other case, including a failed request, the list is rebuilt with the current count.
		if(DungeonData.dataBase.friendsInfo.Count == 0 && DungeonSceneManager.data.GetRequestReturn(DungeonData.Classify.friendsScheduleInfo) == 1){
			listPart.SetActive(false);
			listIsEmptyPart.SetActive(true);
		}else{
			listPart.SetActive(true);
			listIsEmptyPart.SetActive(false);
			list.Rebuild(DungeonData.dataBase.friendsInfo.Count);
		}
	}

	/// <summary>
	/// status is set after remainHp, totalHp and percent because its setter copies them into the HP
	/// bar.
	/// </summary>
	private Transform RequestItem(int index){
		GameObject now = objPool.Retrive();

		UIDungeonFriendItem UIitem = now.GetComponent<UIDungeonFriendItem>();
		UIitem.dungeonId = DungeonData.dataBase.friendsInfo[index].id;
		UIitem.nick = DungeonData.dataBase.friendsInfo[index].name;
		UIitem.time = DungeonData.dataBase.friendsInfo[index].remainTime;
		UIitem.totalHp = DungeonData.dataBase.friendsInfo[index].totalHp;

		UIitem.fbpic = DungeonData.dataBase.friendsInfo[index].fbpic;
		UIitem.headId = DungeonData.dataBase.friendsInfo[index].headId;

		UIitem.percent = DungeonData.dataBase.friendsInfo[index].percent;
		UIitem.remainHp = DungeonData.dataBase.friendsInfo[index].remainHp;
		UIitem.hasFight = DungeonData.dataBase.friendsInfo[index].hasFight;
		UIitem.hasInvite = DungeonData.dataBase.friendsInfo[index].hasInvite;
		UIitem.status = DungeonData.dataBase.friendsInfo[index].status;

		UIitem.ViewUpdate();
		return now.transform;
	}

	private void ReleaseItem(Transform item,int index){
		objPool.Recycle(item.gameObject);
	}
	#endregion
	
	/// <summary>
	/// Moves the invite and connect entries back under the popup so the next Show can add them
	/// again, and empties the virtual list.
	/// </summary>
	public void Hide(){
		CoroutineProxy.Start(popup.Hide(true));
		inviteItem.gameObject.SetActive(false);
		inviteItem.SetParent(popup.transform);
		connectItem.gameObject.SetActive(false);
		connectItem.SetParent(popup.transform);
		list.ClearList();
	}
	public void ClickHideEvnt(){
		ShowDetail(false);
	}
	public void ShowDetail(bool show,Hashtable ht = null){
		// Ignores requests that match the panel's current state. Closing it while a detail request
		// runs stops that coroutine and removes the detail entry from isRequesting, so a later
		// request isn't blocked.
		if(show == detail.gameObject.activeSelf){
			return;
		}

		if(!show && coroutine != null){
			StopCoroutine(coroutine);
			DungeonSceneManager.data.isRequesting.Remove(DungeonData.Classify.detail);
		}

		detail.gameObject.SetActive(show);
		if(show){
			// When showing, ht must hold a Vector3 under pos.
			detail.transform.position = (Vector3)ht["pos"];
		}
		if(!detail.gameObject.activeSelf){
			return;
		}
		StartCoroutine(DetailItemShow(ht));
	}

	private Coroutine coroutine;
	/// <summary>
	/// Clears old rows, then returns early if a detail request is running. It requests again when
	/// there is no result yet, the last request failed, or a different dungeon id is asked for;
	/// otherwise it reuses damageList from the last fetch. Destroy is deferred, so the old rows
	/// vanish at frame end.
	/// </summary>
	private IEnumerator DetailItemShow(Hashtable ht){
		for(int i=0;i<detailList.transform.childCount;i++){
			Destroy(detailList.transform.GetChild(i).gameObject);
		}

		if(DungeonSceneManager.data.isRequesting.ContainsKey(DungeonData.Classify.detail) && DungeonSceneManager.data.isRequesting[DungeonData.Classify.detail]){
			yield break;
		}

		if( !DungeonSceneManager.data.requestReturn.ContainsKey(DungeonData.Classify.detail) ||
		   DungeonSceneManager.data.requestReturn[DungeonData.Classify.detail] != 0 ||
		   (ht != null && ht.ContainsKey("id") && lastDungeonId != (string)ht["id"])
		   ){
			coroutine = StartCoroutine(DungeonSceneManager.data.Request(DungeonData.Classify.detail,ht));
			yield return coroutine;
			if(DungeonSceneManager.data.requestReturn[DungeonData.Classify.detail] != 0){
				yield break;
			}
			lastDungeonId = (string)ht["id"];
		}

		for(int i=0;i<DungeonData.dataBase.damageList.Count;i++){
			GameObject go = Instantiate(damageItem)as GameObject;
			go.transform.SetParent(detailList.transform);
			go.transform.localScale = Vector3.one;
			go.transform.localPosition = Vector3.zero;
			UIDungeonDamageItem damageListItem = go.GetComponent<UIDungeonDamageItem>();
			damageListItem.userName = DungeonData.dataBase.damageList[i].name;
			damageListItem.damageNumber = DungeonData.dataBase.damageList[i].damage;
			// Detail rows show the line but no background, giving width 200.
			damageListItem.SetColor(true,false);
		}
	}


	
	/// <summary>
	/// Joining hides the popup object directly, without the popup's hide animation.
	/// </summary>
	private void OnJoin(object obj){
		popup.gameObject.SetActive(false);
	}

	public void ConnectFb(){
		EventCenter.Invoke("BindAccount",1);
	}

	public void InviteWeiXin(){
		FriendsController.GetInstance().TencentFriend.InviteFriend();
	}

	public void InviteQQ(){
		FriendsController.GetInstance().TencentFriend.InviteFriend();
	}

	public void InviteFriends(){
		CoroutineProxy.Start(_InviteFriends());
	}
	/// <summary>
	/// Puts the entries back and closes the popup before handing control to
	/// FriendsController.Route.
	/// </summary>
	IEnumerator _InviteFriends(){
		inviteItem.gameObject.SetActive(false);
		inviteItem.SetParent(popup.transform);
		connectItem.gameObject.SetActive(false);
		connectItem.SetParent(popup.transform);
		list.ClearList();
		yield return popup.Hide(true);
		FriendsController.GetInstance().Route();
	}
}
