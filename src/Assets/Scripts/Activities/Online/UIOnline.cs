/*
 * Runs the online-reward draw panel. Show loads the prefab once and keeps at least 0.4 s between
 * the call and the display; ShowInternal then fills one item per child of Container/box from
 * OnlineData. A draw starts three coroutines together. Request posts to "action/reward/" and
 * stores the target slot, FocusMove walks a highlight around the slots by broadcasting
 * UpdateState, and LoadRewardPanel loads the result panel that OnMoveEnd opens once the highlight
 * stops. isFocusMoving blocks hiding, drawing and the rule popup while a spin is running.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class UIOnline : MonoBehaviour
{
	private static UIOnline instance = null;

	private Popup popUp;
	[SerializeField] private Text leftCount;
	[SerializeField] private Text tip;
	[SerializeField] private RectTransform desc;
	[SerializeField] private Button lottery;
	[SerializeField] private Sprite yellow;
	[SerializeField] private Sprite gray;

	[SerializeField] private UIOnlineShine shine;
	[SerializeField] private GameObject itemPrefab;

	private RectTransform box;
	/// <summary>
	/// There is one slot per child of box; the slot count sets the size of items and the range of
	/// index.
	/// </summary>
	private Transform[] itemPos;
	private UIOnlineItem[] items;

	private bool isItemsCreated;

	/// <summary>
	/// The 1-based slot holding the highlight, cycling from 1 to the slot count.
	/// </summary>
	private int index = 1;
	private bool isFocusMoving;

	public GameObject loading;

	/// <summary>
	/// The slot the server picked, or -1 while the draw result is unknown; FocusMove keeps spinning
	/// until it is set.
	/// </summary>
	private int target = -1;

	private static GameAssetRequest request;
	private static GameAssetRequest requestUI_OnlineDesc;
	private static GameAssetRequest requestUI_OnlineReward;

	void Awake()
	{
		instance = this;
		popUp = GetComponent<Popup>();

		box = transform.FindChild("Container/box").GetComponent<RectTransform>();
		itemPos = new Transform[box.childCount];
		for(int i = 0; i < itemPos.Length; i++)
		{
			itemPos[i] = box.GetChild(i);
		}
		items = new UIOnlineItem[itemPos.Length];

		loading.SetActive(false);

		lottery.onClick.AddListener(Lottery);
		EventCenter.AddListener("Logout",new UnityEngine.Events.UnityAction<object>(OnLogout));
	}

	void OnLogout(object obj)
	{
		// Unsubscribes itself and clears the shared activity data.
		EventCenter.RemoveListener("Logout",new UnityEngine.Events.UnityAction<object>(OnLogout));
		OnlineData.CleanData();
	}

	void Start()
	{
		ChangeTextAndBtnStatus();

		var gui = Instantiate<GameObject>(Global.assets.loadingPrefab);
		gui.transform.SetParent(loading.transform,false);
	}

	public static IEnumerator Show()
	{
		Global.locked = true;
		float time = Time.time;
		
		if(instance == null)
		{
			yield return Initialize();
		}

		// Shows no sooner than 0.4 s after the call: a 0.1 s load leaves 0.3 s of waiting.
		yield return new WaitForSeconds(Mathf.Max(0,.4f-(Time.time - time)));
		
		instance.ShowInternal();
		
		Global.locked = false;
	}

	private static IEnumerator Initialize()
	{
		request = GameAssets.LoadAsync<GameObject>("Online/UI_Online");
		yield return request;
		Instantiate(request.asset);
		// The rule popup prefab loads in the background; ShowDes ignores taps until that load is
		// done.
		CoroutineProxy.Start(LoadDesc());
	}

	private static IEnumerator LoadDesc()
	{
		yield return requestUI_OnlineDesc = GameAssets.LoadAsync<GameObject>("Online/UI_OnlineDes");
	}
	
	private void ShowInternal()
	{
		var info = new BackInfo(name);
		info.close = HideInternal;
		EventCenter.Invoke("WindowChange",info);

		// Items are built once; later shows only refresh the texts and the button.
		if(!isItemsCreated)
		{
			CoroutineProxy.Start(CreatItems());
		}
		else
		{
			ChangeTextAndBtnStatus();
		}

		CoroutineProxy.Start(popUp.Show(false));
		shine.isBright = false;
	}

	public void HideInternal()
	{
		HideWithoutRecordTime();
	}

	private void HideWithoutRecordTime()
	{
		// Closing is ignored while the highlight is moving, so a draw always runs to its end.
		if(isFocusMoving)
			return;

		var info = new BackInfo(name);
		EventCenter.Invoke("CloseWindow",info);
		StartCoroutine(popUp.Hide(false));
		EventCenter.Invoke("ActivitiesUpdate",Utils.Hash(
			"id","olTime",
			"notice",OnlineData.leftCount > 0,
			"done",false
			));
	}
	
	IEnumerator CreatItems()
	{
		loading.SetActive(true);
		if(!OnlineData.isDataBack)
		{
			OnlineData.Init();
		}
		while(!OnlineData.isDataBack)
		{
			yield return 0;
		}
		// The panel may have been destroyed while this coroutine waited for data.
		if(instance == null)
			yield break;
		for(int i=0;i<itemPos.Length;i++)
		{
			var item = items[i];
			if(item == null)
			{
				var go = Instantiate<GameObject>(itemPrefab);
				item = items[i] = go.GetComponent<UIOnlineItem>();
			}
			// Slot i takes data[i], so the list needs at least as many entries as box has
			// children.
			item.Parse(OnlineData.data[i]);
			item.transform.SetParent(box.GetChild(i),false);
			item.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
			item.transform.GetComponent<RectTransform>().localScale = Vector3.one;
		}
		isItemsCreated = true;
		ChangeTextAndBtnStatus();
		loading.SetActive(false);
	}

	void ChangeTextAndBtnStatus()
	{
		// Before data arrives, the tip, the button and the description are hidden.
		if(!OnlineData.isDataBack)
		{
			tip.gameObject.SetActive(false);
			lottery.gameObject.SetActive(false);
			desc.gameObject.SetActive(false);
			return;
		}
		leftCount.text = string.Format(Language.GetText("UI.Online.leftCount"),OnlineData.leftCount);
		
		desc.gameObject.SetActive(true);
		lottery.gameObject.SetActive(true);
		lottery.GetComponent<Image>().sprite = OnlineData.leftCount > 0 ? yellow : gray;
		lottery.interactable = OnlineData.leftCount > 0;
		
		var shadow = lottery.GetComponentInChildren<Outline>();
		if (shadow != null)
		{
			shadow.effectColor = OnlineData.leftCount > 0 ? (Color) new Color32(215, 106, 18, 255)
				: (Color)new Color32(128, 128, 128, 255);
		}
		// With draws left, the button sits higher (y 105) and the tip is hidden. Otherwise the
		// button drops to y 73 and the tip shows the daily limit or, if needTili is above 0, the
		// amount needed, in red at 10 or less (8 becomes <color=#ff2a00>8</color>). If neither
		// applies, the tip keeps its last text.
		if(OnlineData.leftCount > 0)
		{
			lottery.transform.GetComponent<RectTransform>().anchoredPosition = Vector2.up * 105;
			desc.anchoredPosition = lottery.transform.GetComponent<RectTransform>().anchoredPosition + Vector2.right * 185;
			tip.gameObject.SetActive(false);
		}
		else
		{
			lottery.transform.GetComponent<RectTransform>().anchoredPosition = Vector2.up * 73;
			desc.anchoredPosition = lottery.transform.GetComponent<RectTransform>().anchoredPosition + Vector2.right * 185;
			tip.gameObject.SetActive(true);
			if(OnlineData.endGain)
			{
				tip.text = Language.GetText("UI.Online.todayMax");
			}
			else if(OnlineData.needTili > 0)
			{
				var str = OnlineData.needTili.ToString();
				if(OnlineData.needTili <= 10)
					str = string.Format("<color=#ff2a00>{0}</color>",str);
				tip.text = string.Format(Language.GetText("UI.Online.NeedTili"),str);
			}
		}
	}

	public void ShowDes()
	{
		if(isFocusMoving || !requestUI_OnlineDesc.isDone)
			return;
		Instantiate<GameObject>(requestUI_OnlineDesc.asset as GameObject).GetComponent<UIOnlineDes>().Show();
	}

	public void Lottery()
	{
		if(OnlineData.leftCount <= 0 || isFocusMoving)
			return;
		
		// The request, the spin and the reward panel load run side by side; isFocusMoving is
		// cleared by FocusMove or by a failed request.
		isFocusMoving = true;
		StartCoroutine(Request());
		StartCoroutine(FocusMove());
		StartCoroutine(LoadRewardPanel());
	}
	
	IEnumerator Request()
	{
		// The count is taken before the request so the button updates at once; a failed request
		// adds it back.
		OnlineData.leftCount--;
		target = -1;
		ChangeTextAndBtnStatus();

		var form = new WWWForm();
		form.AddField("id","olTime");
		var operation = HTTP.Submit("action/reward/",form);
		yield return operation;
		
		var json = operation.GetJsonData();
		if(JsonUtils.GetInt(json,"ret",int.MinValue) != 0)
		{
			NetUtils.BadNetwork();
			OnlineData.leftCount++;
			ChangeTextAndBtnStatus();
			leftCount.text = OnlineData.leftCount.ToString();

			isFocusMoving = false;
			// Stops this behaviour's coroutines, which ends the spin and the panel load, then
			// clears the highlight.
			StopAllCoroutines();
			box.BroadcastMessage("Focus",false);
			shine.isBright = false;
			yield break;
		}

		EventCenter.Invoke("DailyTaskRecord",Utils.Hash(
			"id","act_oltime","record",1
			));
		// rewardIndex defaults to 1 when absent; it is a 1-based slot, compared against index.
		target = JsonUtils.GetInt(json,"rewardIndex",1);
		OnlineData.endGain = JsonUtils.GetInt(json,"todayEnd",0) == 1;
		OnlineData.SetReward(target,json);
	}

	IEnumerator LoadRewardPanel()
	{
		requestUI_OnlineReward = GameAssets.LoadAsync<GameObject>("Online/UI_OnlineReward");
		yield return requestUI_OnlineReward;
	}

	IEnumerator FocusMove()
	{
		shine.isBright = true;
		box.BroadcastMessage("LosingFocus");
		float startTime = Time.time;
		// The spin has three phases. First it speeds up by a factor of 0.7 per step from 0.52 s to
		// the 0.04 s floor, taking eight moves (0.52, 0.364, 0.255 ... 0.043, then 0.030 clamped
		// to 0.04). Next it spins at 0.04 s for at least 3.5 s, until the result is known and the
		// highlight sits at a fixed offset from target. Last it slows by 1.17 per step until it
		// lands on target with a gap of at least 0.3 s.
		float gap = .52f;
		box.BroadcastMessage("UpdateState",index);
		while(gap > .04f)
		{
			yield return WaitAndMove2Next(gap);
			gap = gap > .04f ? Mathf.Clamp(gap * .7f,.04f,.52f) : .04f;
		}
		while(true)
		{
			yield return WaitAndMove2Next(gap);
			// The fast phase ends when index - 1 equals (target + 6) modulo the slot count; with 8
			// slots and target 3, that is index 2.
			if(Time.time - startTime >= 3.5f && target != -1 && index - 1 == (target + 6) % itemPos.Length)
				break;
		}
		while(index != target || gap < .3f)
		{
			yield return WaitAndMove2Next(gap);
			gap = Mathf.Clamp(gap * 1.17f,.04f,1f);
		}
		target = -1;
		// Pauses 1 to 1.5 s on the result before the reward panel opens.
		yield return new WaitForSeconds(Random.Range(1f,1.5f));
		
		isFocusMoving = false;
		OnMoveEnd();
	}

	IEnumerator WaitAndMove2Next(float waitTime)
	{
		yield return new WaitForSeconds(waitTime);
		// Wraps from the last slot back to 1.
		index = index == itemPos.Length ? 1 : index+1;
		box.BroadcastMessage("UpdateState",index);
	}

	void OnMoveEnd()
	{
		ChangeTextAndBtnStatus();
		
		// Uses the reward panel asset that was loaded during the spin, which lasts at least 3.5 s.
		var ro = Instantiate(requestUI_OnlineReward.asset as GameObject).GetComponent<UIOnlineReward>();
		ro.SetUIOnline(this);
		// After the last draw the reward panel gets false and this panel closes; otherwise it gets
		// true and this panel stays open.
		if(OnlineData.leftCount <= 0)
		{
			ro.Show(false);
			HideWithoutRecordTime();
		}
		else
		{
			ro.Show(true);
		}
	}

	void OnDestroy()
	{
		request.Unload();
		CoroutineProxy.Start(UnloadDesc());
		if (requestUI_OnlineReward != null)
		{
			requestUI_OnlineReward.Unload();
			requestUI_OnlineReward = null;
		}
	}

	private static IEnumerator UnloadDesc()
	{
		// The description request field may not be set yet, so unloading waits a frame at a time
		// until it is.
		while (requestUI_OnlineDesc == null)
		{
			yield return null;
		}
		requestUI_OnlineDesc.Unload();
		requestUI_OnlineDesc = null;
	}
}
