/*
 * Runs a two-tab list window whose rows come from the "tongji/list/" request: tab 0 is built from
 * "week" with the "beitongji" entry put first, and tab 1 from "total". Show loads the window
 * prefab once, and ShowInternal plays the camera, clears both lists, starts the fetch, opens the
 * popup and selects a tab. A tab change restarts ChangeTab, which waits for any fetch still
 * running and then rebuilds that tab's VirtualList. The lists pull rows through RequestItem from a
 * pool of item prefabs. A successful fetch is reused for 30 seconds through canRequest and
 * requestTime.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using LitJson;
using System;

public class UIBadman : MonoBehaviour 
{
	/// <summary>
	/// Static flag: Awake sets it true, a successful fetch clears it, and RequestData sets it true
	/// again once the 30 second stamp has run out.
	/// </summary>
	public static bool canRequest = true;

	private static UIBadman mInstance;
	/// <summary>
	/// Shared load handles: index 0 holds the window prefab and index 1 the item prefab, and
	/// OnDestroy unloads and clears all of them.
	/// </summary>
	private static List<GameAssetRequest> request = new List<GameAssetRequest>();

	private UIWantedBuy wantedBuy;

	public Popup popup;
	public TabGroup tabGroup;
	public GameObject loading;
	public Text wantedCount;
	public GameObject icon;
	public Button closeBtn;
	public GameObject empty;

	private GameObject itemPrefab;
	private ObjectPool itemPool;

	[SerializeField]
	public ScrollRect[] scrollRects = new ScrollRect[2];
	public VirtualList[] lists = new VirtualList[2];

	private float requestTime = -1;
	private Coroutine tabCoroutine;
	private bool isRequesting;
	private bool mVisible;

	/// <summary>
	/// One array per tab (0 = week, 1 = total); null until the first successful fetch.
	/// </summary>
	private BadGuysData[][] datas;

	private IEnumerator InitializeItem()
	{
		if(itemPrefab == null)
		{
			request.Add(GameAssets.LoadAsync<GameObject>("BadGuys/UI_BadmanItem"));
			// Index 1 holds the item prefab only because Initialize added the window prefab at
			// index 0 before this runs.
			yield return request[1];	
			itemPrefab = request[1].asset as GameObject;
		}

		if(itemPool == null)
		{
			// The pool starts with 20 items, and the use listener is added in the same step, so it
			// is registered once per instance.
			itemPool = new ObjectPool(itemPrefab, 20, false);
			EventCenter.AddListener("OnWantedUse", OnWantedUse);
		}
	}
	
	public static IEnumerator Initialize()
	{
		if(mInstance == null)
		{
			// Global.locked stays set while the window prefab loads and is instantiated.
			Global.locked = true;
			request.Add(GameAssets.LoadAsync<GameObject>("BadGuys/UI_Badman"));
			yield return request[0];
			GameObject prefab = request[0].asset as GameObject;
			GameObject go = Instantiate(prefab) as GameObject;
			mInstance = go.GetComponent<UIBadman>();
			Global.locked = false;
		}
	}
	
	private void Awake()
	{
		empty.SetActive(false);
		canRequest = true;
		icon.SetActive(true);
		loading.SetActive(false);
		tabGroup.onChanged += OnTabChanged;
		closeBtn.onClick.AddListener(Hide);
		// Each list gets its own wrapper so RequestItem knows which tab's array to read.
		lists[0].requestItem = RequestItem0;
		lists[0].releaseItem = ReleaseItem;
		lists[1].requestItem = RequestItem1;
		lists[1].releaseItem = ReleaseItem;
		EventCenter.AddListener("OnWantedCountChange", onWantedCountChange);
	}
	
	private void Start()
	{
		StartCoroutine(InitializeItem());
		tabGroup.buttons[0].gameObject.SetActive(true);
		tabGroup.buttons[1].gameObject.SetActive(true);

		// A loading spinner is put under the loading object, which ChangeTab shows and hides.
		GameObject loadingUI = GameObject.Instantiate(Global.assets.loadingPrefab) as GameObject;
		loadingUI.transform.SetParent(loading.transform, false);
		
	}

	public static void Show(int tabIndex = 0)
	{
		CoroutineProxy.Start(ShowAfterInitialize(tabIndex));
	}

	private static IEnumerator ShowAfterInitialize(int tabIndex)
	{
		yield return Initialize();
		yield return mInstance.ShowInternal(tabIndex);
	}
	
	public IEnumerator ShowInternal(int tabIndex)
	{
		if(mInstance == null)
		{
			yield return Initialize();
		}
		
		// A second Show while the window is open returns here and does not refetch or reselect.
		if(mVisible) 
		{
			yield break;
		}
		
		mVisible = true;
		Global.locked = true;
		
		// Input is locked only while the camera moves to its Play state.
		yield return Global.camera.Play(CameraStatus.Play);
		Global.locked = false;

		foreach(VirtualList list in lists)
		{
			list.ClearList();
		}

		// The fetch and the popup animation run side by side; ChangeTab waits on isRequesting
		// before it fills a list.
		CoroutineProxy.Start(RequestData());
		CoroutineProxy.Start(popup.Show(false));

		Select(tabIndex);

		BackInfo info = new BackInfo(name);
		info.close = Hide;
		EventCenter.Invoke("WindowChange",info);
		
		yield break;
	}
	
	public static void Hide()
	{
		if(mInstance != null)
		{
			mInstance.HideInternal();
		}
	}
	
	public void HideInternal()
	{
		//当从摄像机当前所处的位置状态切换出来的时候摄像机的才会回到Play状态 在这里隐藏UI 避免出现BUG
		if(!mVisible || 
		   (Global.camera.status != CameraStatus.FriendIsland && Global.camera.status != CameraStatus.Play)) 
		{
			return;
		}
		
		mVisible = false;
		
		// Index -1 sends ChangeTab into its else branch, which hides the panel instead of building
		// a list.
		Select(-1);
		
		StartCoroutine(_HideInternal());
	}
	
	private IEnumerator _HideInternal()
	{
		// CloseWindow is sent only after the popup has finished hiding.
		yield return popup.Hide(true);
		
		BackInfo info = new BackInfo(name);
		EventCenter.Invoke("CloseWindow", info);
	}
	
	private void OnDestroy()
	{
		EventCenter.RemoveListener("OnWantedUse", OnWantedUse);
		EventCenter.RemoveListener("OnWantedCountChange", onWantedCountChange);
		itemPool.Destroy();
		itemPool = null;
		mInstance = null;
		// The static handles are released here, so the next Initialize loads both prefabs again.
		foreach(GameAssetRequest r in request) r.Unload();
		request.Clear();
	}

	public void Select(int tabIndex)
	{
		tabGroup.selectedIndex = tabIndex;
	}

	private void OnTabChanged(int tabIndex)
	{
		// Stopping the earlier ChangeTab keeps a tab that is no longer selected from rebuilding
		// its list after its wait ends.
		if(tabCoroutine != null) 
		{
			StopCoroutine(tabCoroutine);
			tabCoroutine = null;
		}
		tabCoroutine = StartCoroutine(ChangeTab());
	}

	private IEnumerator ChangeTab()
	{
		empty.SetActive(false);
		loading.SetActive(false);
		foreach(VirtualList list in lists)
		{
			list.ClearList();
		}

		if(tabGroup.selectedIndex >= 0)
		{
			// Only the selected tab's scroll view is active, and both are reset to the top, since
			// normalizedPosition (0,1) is the top-left.
			scrollRects[0].gameObject.SetActive(tabGroup.selectedIndex == 0);
			scrollRects[1].gameObject.SetActive(tabGroup.selectedIndex == 1);	

			scrollRects[0].normalizedPosition = new Vector2(0, 1);
			scrollRects[1].normalizedPosition = new Vector2(0, 1);

			yield return 0;
			yield return popup.ShowPanel();
			// The spinner shows only while a fetch is still running, and the list is built once
			// RequestData clears isRequesting.
			loading.SetActive(isRequesting);
			while(isRequesting) yield return 0;
			UpdateList(tabGroup.selectedIndex);
		}
		else
		{
			yield return StartCoroutine(popup.HidePanel());
		}
		// Clearing the handle stops OnTabChanged from stopping a coroutine that has already
		// finished.
		tabCoroutine = null;
	}

	private Transform RequestItem0(int index)
	{
		return RequestItem(0, index);
	}
	
	private Transform RequestItem1(int index)
	{
		return RequestItem(1, index);
	}

	/// <summary>
	/// Returns null when there is no data or the index is past the end: with 5 entries in tab 0,
	/// index 5 gives null.
	/// </summary>
	private Transform RequestItem(int tabIndex, int index)
	{
		if(datas != null && tabIndex >= 0)
		{
			BadGuysData[] l = datas[tabIndex];
			if(l != null && l.Length > index)
			{	
				GameObject g = itemPool.Retrive();
				BadmanListItem item = g.GetComponent<BadmanListItem>();
				item.data = l[index];
				return g.transform;
			}
		}
		
		return null;
	}

	private void ReleaseItem(Transform item, int index)
	{
		itemPool.Recycle(item.gameObject);
	}

	private IEnumerator RequestData()
	{
		//如果时间戳时间超过有效时间，也需要更新
		if(requestTime < 0 || Time.time - requestTime > 30) { canRequest = true; }

		// Example: a fetch at time 100 followed by a Show at 120 is skipped (20 < 30), while a
		// Show at 135 fetches again.
		if(isRequesting || !canRequest) yield break;
		empty.SetActive(false);
		// The flag is set before waiting for the Playing state, so ChangeTab keeps its spinner up
		// during that wait as well.
		isRequesting = true;
		while(Global.gameStatus != GameStatus.Playing) yield return 0;
		HTTPOperation opertation = HTTP.Submit("tongji/list/");
		yield return opertation;
		isRequesting = false;
		loading.SetActive(false);

		JsonData json = opertation.GetJsonData();
		// A missing "ret" reads as int.MinValue and counts as a failure.
		if(JsonUtils.GetInt(json, "ret", int.MinValue) == 0)
		{
			// Stamps the cache, so later Shows within 30 seconds reuse datas.
			canRequest = false;
			requestTime = Time.time;

			json = JsonUtils.GetJson(json, "data");
			wantedCount.text = JsonUtils.GetInt(json, "tongjiling", 0).ToString();
			JsonData beitongji = JsonUtils.GetJson(json, "beitongji");

			json = JsonUtils.GetJson(json, "list");
			if(json == null)
			{
				Debug.LogError("[Badman]List not exists.");
				yield break;
			}

			// Both tab arrays are built fresh on every successful fetch.
			datas = new BadGuysData[2][];
			for(int k = 0; k < datas.Length; ++k)
			{
				JsonData listJson = JsonUtils.GetJson(json, k == 0 ? "week" : "total");
				// A missing list key becomes an empty array, so that tab shows the empty
				// indicator.
				if(listJson == null)
				{
					listJson = new JsonData();
					listJson.SetJsonType(JsonType.Array);
				}

				if(k == 0 && beitongji != null)
				{
					// Example: a "week" list of 3 plus a "beitongji" object gives length 4, with
					// index 0 from beitongji and indices 1 to 3 from listJson[0] to listJson[2].
					datas[k] = new BadGuysData[listJson.Count + 1];
					for(int i = 0; i < datas[k].Length; ++i)
					{
						BadGuysData data = new BadGuysData();
						if(i == 0) 
						{	
							//当前玩家被同缉用到数据是以数组形式解析得到的 所以这里先解析元素0，把jsondata直接解析
							//因为后面得列表是jsonDada数组的
							data.Parse(beitongji);
							//添加此项条目证明要显示在被通缉的条目里面，添加此属性是为了有说话框的表现
							data.wantedMe = true;
						}
						else data.Parse(listJson[i - 1]);
						datas[k][i] = data;
					}
				}
				else
				{
					datas[k] = new BadGuysData[listJson.Count];
					for(int i = 0; i < datas[k].Length; ++i)
					{
						BadGuysData data = new BadGuysData();
						data.Parse(listJson[i]);
						datas[k][i] = data;
					}
				}
			}
		}
		else
		{
			// On failure canRequest and datas are left as they were.
			NetUtils.BadNetwork();
		}
	}

	public void ClickWantedCountBtn()
	{
		StartCoroutine(OnWantedButtonDelegete());
	}

	IEnumerator OnWantedButtonDelegete()
	{
		// Guests without GuestOpenWanted get UIWantedConnectFB; every other player gets
		// UIWantedBuy.
		if(Global.isGuest && !Global.GuestOpenWanted)
		{
			yield return UIWantedConnectFB.Show();
		}
		else
		{
			yield return UIWantedBuy.Show();
		}
	}

	private void UpdateList(int index)
	{
		if(index < 0 || datas == null || datas[index] == null) return;

		if(tabGroup.selectedIndex == index)
		{
			// The empty indicator is changed only when this tab is the one on screen.
			empty.SetActive(datas[index].Length == 0);
		}

		int lenght = datas[index].Length;

		// The list is cleared first, then rebuilt for the current entry count, and rows are pulled
		// again through RequestItem.
		lists[index].ClearList();
		lists[index].Rebuild(lenght);	
	}

	private void onWantedCountChange(object obj)
	{
		if(mInstance == null) return;

		//上面的显示数量
		wantedCount.text = Global.userData.wantedCount.ToString();
	}

	private void OnWantedUse(object obj)
	{
		if(datas == null) return;
		// The same uid can appear in both tabs, so every match in each array gets status 2.
		string id = (string)obj;
		foreach(BadGuysData[] _datas in datas)
		{
			foreach(BadGuysData data in _datas)
			{
				if(data.uid == id)
				{
					data.status = 2;
				}
			}
		}
	}
	
	//VIP界面弹出此功能不允许继续保留。1.角色切换出去VIP不允许弹出 2我自己去购买不允许弹出
	public void HideOnVIP()
	{
		// Goes through Hide, so the same visibility and camera checks in HideInternal apply.
		Hide();
	}
}
