/*
 * Builds and runs the dungeon friend-invite popup. Init loads the row prefab and the panel once.
 * Show fetches the invite list from the server and fills one pooled row per friend, and Invite
 * sends the checked rows' uids back. The static instance, row prefab and asset requests are shared
 * across openings and released together in OnDestroy. The select-all toggle and the rows' toggles
 * keep each other in step through ChangeToggle and SelectAll, and the change flag stops the two
 * from re-triggering each other. Guests with no friends get the connectFbItem row instead of the
 * empty-list notice.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;

public class UIDungeonInvite : MonoBehaviour
{
	public static UIDungeonInvite mInstance;

	public Popup popup;
	public GameObject list;
	//好友列表
	public GameObject connectFbItem;
	//连接FB的好友
	public GameObject loading;
	public GameObject NoFriend;

	private ObjectPool objPool;

	public Toggle toggle;

	/// <summary>
	/// Row prefab loaded by Init. It must be set before the panel is instantiated, because Awake
	/// builds the pool from it.
	/// </summary>
	private static GameObject item;

	/// <summary>
	/// Init reads the row prefab from index 0 and the panel from index 1, so this list must be
	/// empty whenever mInstance is null. OnDestroy unloads and clears it.
	/// </summary>
	private static List<GameAssetRequest> requests = new List<GameAssetRequest>();
	//SiteUID列表
	private List<string> mListSiteuid;

	public static IEnumerator Init()
	{
		if (mInstance == null)
		{
			Global.locked = true;
			// The row prefab is loaded first so that item is already set when Instantiate below
			// runs Awake; Global.locked stays set across both loads.
			requests.Add(GameAssets.LoadAsync<GameObject>("DungeonUI/UI_DungeonInviteItem"));
			yield return requests[0];
			item = requests[0].asset as GameObject;
			requests.Add(GameAssets.LoadAsync<GameObject>("DungeonUI/UI_DungeonInvite"));
			yield return requests[1];
			mInstance = (Instantiate(requests[1].asset as GameObject) as GameObject).GetComponent<UIDungeonInvite>();
			Global.locked = false;
		}
		yield return mInstance.Show();
	}
	
	void Awake()
	{
		// Rows come from a pool built on the shared prefab with the argument 50; Hide returns them
		// all.
		objPool = new ObjectPool(item,50);
		loading.SetActive(false);
	}
	
	void Start()
	{
		Instantiate(Global.assets.loadingPrefab).transform.SetParent(loading.transform, false);
	}
	
	void OnDestroy()
	{
		objPool.Destroy();
		objPool = null;
		mInstance = null;
		foreach (GameAssetRequest request in requests)
		{
			request.Unload();
		}
		requests.Clear();
	}

	/// <summary>
	/// Takes a pooled row, copies the fields of friend index from the downloaded invite list, and
	/// parents the row under list with its position and scale reset. siteuid is copied only on
	/// Tencent, which is also the only case where Invite reads it.
	/// </summary>
	void RequestItem(int index)
	{
		GameObject go = objPool.Retrive();
		UIDungeonInviteItem item=go.GetComponent<UIDungeonInviteItem>();
		item.nick=DungeonData.dataBase.friendsInviteInfo[index].name;
		item.uid=DungeonData.dataBase.friendsInviteInfo[index].uid;
		item.vip=DungeonData.dataBase.friendsInviteInfo[index].vip;
		item.version=DungeonData.dataBase.friendsInviteInfo[index].version;
		item.island=DungeonData.dataBase.friendsInviteInfo[index].island;
		if(Global.platform == Platform.Tencent)
		{
			item.siteuid = DungeonData.dataBase.friendsInviteInfo[index].siteuid;
		}
		// ViewUpdate sets the row's starting check state from island and version.
		item.ViewUpdate();
		go.transform.SetParent(list.transform);
		go.transform.localPosition = Vector3.zero;
		go.transform.localScale = Vector3.one;
	}

	IEnumerator Show()
	{
		toggle.isOn = true;
		yield return popup.Show();
		Global.loadingActive = true;
		// The request is yielded, and then its isRequesting flag is also polled until it clears.
		yield return DungeonSceneManager.data.Request(DungeonData.Classify.inviteList);
		while (DungeonSceneManager.data.isRequesting[DungeonData.Classify.inviteList])
		{
			yield return null;
		}
		Global.loadingActive = false;
		// Any non-zero result code counts as failure: the network notice is shown and no rows are
		// built.
		if (DungeonSceneManager.data.requestReturn[DungeonData.Classify.inviteList] != 0)
		{
			NetUtils.BadNetwork();
			yield break;
		}

		// The empty-list notice is only for non-guests; guests with no friends get the connect row
		// below instead.
		NoFriend.SetActive(!Global.isGuest && DungeonData.dataBase.friendsInviteInfo.Count == 0);
		if (list.activeSelf)
		{
			for (int i = 0; i < DungeonData.dataBase.friendsInviteInfo.Count; i++)
			{
				RequestItem(i);
			}
		}
		if (Global.isGuest && DungeonData.dataBase.friendsInviteInfo.Count == 0)
		{
			connectFbItem.transform.SetParent(list.transform);
			connectFbItem.gameObject.SetActive(true);
		}
	}

	//SiteUID列表
	private	List<string> listSiteuid
	{
		get
		{
			if(null == mListSiteuid)
			{
				mListSiteuid = new List<string>();
			}
			return mListSiteuid;
		}
		set
		{
			mListSiteuid = value;
		}
	}


	List<string> listUid = new List<string>();
	/// <summary>
	/// Collects rows that are both eligible and checked and joins their uids with commas, so uids a
	/// and b give "a,b". It sends them with "all" when the select-all toggle is on. With no checked
	/// rows it shows a tip and sends nothing.
	/// </summary>
	public void Invite()
	{
		string uidList = string.Empty;
		string all = string.Empty;
		int num = 0;
		
		listUid.Clear();
		if (Global.platform == Platform.Tencent)
		{
			listSiteuid.Clear();
		}
		foreach (UIDungeonInviteItem item in list.GetComponentsInChildren<UIDungeonInviteItem>())
		{
			if (item.canToggle && item.toggle.isOn == true)
			{
				num++;
				listUid.Add(item.uid);
				if (Global.platform == Platform.Tencent)
				{
					listSiteuid.Add(item.siteuid);
				}
			}
			// This is only assigned inside the loop, so with no rows it stays empty; that case
			// also has an empty uid list and returns early.
			all = toggle.isOn ? "all" : string.Empty;
		}
		
		uidList = string.Join(",", listUid.ToArray());
		
		if (uidList.Length == 0)
		{
			TopTip.Show(Language.GetText("UI.Dungeon.InviteFriend.NoSelect"));
			return ;
		}
		
		// The send runs as a coroutine on the scene manager rather than on this panel.
		DungeonSceneManager.mInstance.StartCoroutine(Request(uidList, all, listSiteuid));
	}

	public bool change;
	/// <summary>
	/// Called from a row click. It turns select-all on only if every eligible row is checked, and
	/// ignores rows that cannot be toggled. change is held true meanwhile, so SelectAll returns at
	/// once if it runs during this.
	/// </summary>
	public void ChangeToggle()
	{
		change = true;
		bool foceToggle = true;
		foreach (UIDungeonInviteItem item in list.GetComponentsInChildren<UIDungeonInviteItem>())
		{
			if(item.island + item.version == 2 && item.toggle.isOn == false)
			{
				foceToggle = false;
				break;
			}
		}
		toggle.isOn = foceToggle;
		change = false;
	}

	/// <summary>
	/// Copies the select-all state to every eligible row. It returns at once while change is set,
	/// and it holds change itself so each row's Click skips calling back into ChangeToggle.
	/// </summary>
	public void SelectAll()
	{
		if(change)
			return;
		
		change = true;
		foreach (UIDungeonInviteItem item in list.GetComponentsInChildren<UIDungeonInviteItem>())
		{
			if(item.island + item.version == 2)
			{
				item.toggle.isOn = toggle.isOn;
			}
		}
		change = false;
	}

	/// <summary>
	/// Starts the invite request without waiting on the call, shows the spinner while the request
	/// flag is set, then reports failure or success. On success it hides the panel and, on Tencent,
	/// sends a quiet message to the collected site uids when there are any.
	/// </summary>
	IEnumerator Request(string uidList,string all, List<string> siteuidList = null)
	{
		StartCoroutine(DungeonSceneManager.data.Request(DungeonData.Classify.inviteFriend, Utils.Hash("list", uidList,"all",all)));
		loading.SetActive(true);
		while (DungeonSceneManager.data.isRequesting[DungeonData.Classify.inviteFriend])
		{
			yield return null;
		}
		loading.SetActive(false);
		if(DungeonSceneManager.data.requestReturn[DungeonData.Classify.inviteFriend] != 0)
		{
			TopTip.Show(Language.GetText("UI.Dungeon.InviteFriend.Fail"));
			yield break;
		}
		TopTip.Show(Language.GetText("UI.Dungeon.InviteFriend.Success"));
		Hide();

		//SiteUID处理
		if((Platform.Tencent == Global.platform) && (siteuidList.Count > 0))
		{
			FriendsController.GetInstance().TencentFriend.SendQuietMessage("BossInvite", siteuidList, "Dungeon");
		}
	}

	/// <summary>
	/// Returns all rows to the pool and closes the popup. For guests, the connect row is moved back
	/// under the popup and hidden so the next Show can place it again.
	/// </summary>
	public void Hide()
	{
		objPool.Recycle();
		StartCoroutine(popup.Hide());
		if (Global.isGuest)
		{
			connectFbItem.transform.SetParent(popup.transform);
			connectFbItem.gameObject.SetActive(false);
		}
	}

	public void ConnectFb()
	{
		EventCenter.Invoke("BindAccount", (int)UIFaceBookScreenLog.BindType.TopMain);
	}

	public void InviteTencent()
	{
		FriendsController.GetInstance().TencentFriend.InviteFriend();
	}
}
