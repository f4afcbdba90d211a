/*
 * Shows the message-center popup, loaded once from an asset into a static instance that is cleared
 * when it is destroyed. LoginCheck and Show both make sure the instance is loaded and then run
 * ShowInternal. ShowInternal waits for MessageModel's request, then shows a network error, the
 * empty state, or a virtual list whose rows come from a pool and are filled from model.datas by
 * index. The same component also plays the wanted-count effect and opens the wanted purchase flow.
 */
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using UnityEngine;
using UnityEngine.UI;

public class UIMessage : MonoBehaviour
{
	private static UIMessage mInstance;

	private static GameAssetRequest request;

	public GameObject loading;

	public GameObject list;

	public GameObject empty;

	public GameObject itemPrefab;

	public GameObject wantedCount;

	public Text wantedCountText;

	public RectTransform addWantedEffect;

	public VirtualList virtualList;

	public Popup popup;

	public ObjectCache assets;

	private ObjectPool messagePool;

	private UIWantedBuy wantedBuy;

	private static MessageModel mModel;

	/// <summary>
	/// Created lazily on first access; MessageModel.OnLogOut sets it to null so a new one is
	/// created later.
	/// </summary>
	public static MessageModel model
	{
		get
		{
			if (mModel == null)
			{
				mModel = new MessageModel();
			}
			return mModel;
		}
		set
		{
			mModel = value;
		}
	}

	/// <summary>
	/// Shows the popup at login only when the auto request returned at least one message. It waits
	/// until the game is not busy and the camera is in play or island mode. It skips the popup on a
	/// completed island and otherwise waits until the popup closes.
	/// </summary>
	public static IEnumerator LoginCheck()
	{
		yield return model.RequestDataAuto();
		if (model.datas == null || model.datas.Count == 0)
		{
			yield break;
		}
		if (mInstance == null)
		{
			yield return Initialize();
		}
		while (Global.busy || !Global.camera.isPlayOrIsland)
		{
			yield return 0;
		}
		if (Global.camera.status != CameraStatus.Island || !Global.islandData.isCompleted)
		{
			// false reuses the data just fetched by RequestDataAuto instead of requesting again.
			Show(false);
			while (mInstance != null && mInstance.popup.gameObject.activeSelf)
			{
				yield return 0;
			}
		}
	}

	public static void Show(bool requestData = true)
	{
		CoroutineProxy.Start(_Show(requestData));
	}

	public static Sprite GetSprite(string key)
	{
		if (mInstance != null)
		{
			return mInstance.assets.GetSprite(key);
		}
		return null;
	}

	private static IEnumerator _Show(bool requestData)
	{
		if (mInstance == null)
		{
			yield return Initialize();
		}
		yield return mInstance.ShowInternal(requestData);
	}

	/// <summary>
	/// Returns at once if the popup is already visible. Otherwise it clears the list, registers
	/// Hide as the back action, shows the popup, and waits for any running request before choosing
	/// which view to show.
	/// </summary>
	private IEnumerator ShowInternal(bool requestData)
	{
		if (popup.visible)
		{
			yield break;
		}
		if (requestData)
		{
			CoroutineProxy.Start(model.ReqeustData());
		}
		virtualList.ClearList();
		loading.SetActive(false);
		list.SetActive(false);
		empty.SetActive(false);
		BackInfo info = new BackInfo(mInstance.name);
		info.close = Hide;
		EventCenter.Invoke("WindowChange", info);
		CoroutineProxy.Start(popup.Show());
		// Set before the wait, so a later RequestDataAuto will not parse entries while the window
		// is in use.
		model.opened = true;
		if (model.requesting)
		{
			loading.SetActive(true);
			while (model.requesting)
			{
				yield return 0;
			}
			loading.SetActive(false);
		}
		// Null datas means the last request failed.
		if (model.datas == null)
		{
			NetUtils.BadNetwork();
		}
		else if (model.datas.Count == 0)
		{
			empty.SetActive(true);
		}
		else
		{
			foreach (Hashtable data in model.datas)
			{
				if (data.ContainsKey("iconKey"))
				{
					Sprite sprite = GetSprite((string)data["iconKey"]);
					if (sprite != null)
					{
						// Resolved sprites are stored back into the shared entries, which the item
						// views then read.
						data["icon"] = sprite;
					}
				}
			}
			list.SetActive(true);
			virtualList.Rebuild(model.datas.Count);
			model.noticeVisible = false;
		}
	}

	public void Hide()
	{
		BackInfo info = new BackInfo(mInstance.name);
		EventCenter.Invoke("CloseWindow", info);
		StartCoroutine(popup.Hide());
	}

	public static void HidePanel()
	{
		if (!(mInstance == null))
		{
			mInstance.Hide();
		}
	}

	public void HideAction()
	{
		Hide();
	}

	/// <summary>
	/// The instance is checked again after the async load because another coroutine may have
	/// created it in the meantime.
	/// </summary>
	public static IEnumerator Initialize()
	{
		if (mInstance == null)
		{
			request = GameAssets.LoadAsync<GameObject>("Message/UI_Message");
			yield return request;
			if (mInstance == null)
			{
				GameObject gameObject = Object.Instantiate(request.asset as GameObject);
				gameObject.name = "UI_Message";
				mInstance = gameObject.GetComponent<UIMessage>();
			}
		}
	}

	private void Awake()
	{
		// Pool of row objects, 20 in size; the virtual list asks for rows through these callbacks.
		messagePool = new ObjectPool(itemPrefab, 20);
		virtualList.requestItem = OnRequestItem;
		virtualList.releaseItem = OnReleaseItem;
		virtualList.invisibleRelease = false;
		EventCenter.AddListener("OnWantedCountChange", OnWantedCountChange);
		EventCenter.Invoke("OnWantedCountChange");
		UIMessageItem.hideMessage = HideAction;
	}

	private void Start()
	{
		EventCenter.AddListener("UpdateUIMessageSize", UpdateVirtualList);
		Object.Instantiate(Global.assets.loadingPrefab).transform.SetParent(loading.transform, false);
	}

	private Transform OnRequestItem(int index)
	{
		GameObject gameObject = messagePool.Retrive();
		UIMessageItem component = gameObject.GetComponent<UIMessageItem>();
		// The index is checked against the current data; an out-of-range index logs an error and
		// returns null.
		if (index >= model.datas.Count)
		{
			Debug.LogError(string.Format("Error index:{0}  Count:{1}", index, model.datas.Count));
			return null;
		}
		component.SetData(model.datas[index]);
		// The row is named with its one-based position.
		gameObject.name = (index + 1).ToString();
		return gameObject.transform;
	}

	private void OnReleaseItem(Transform transform, int index)
	{
		// Released rows are detached and destroyed rather than returned to the pool.
		transform.SetParent(null, false);
		Object.Destroy(transform.gameObject);
	}

	private void OnWantedCountChange(object obj)
	{
	}

	public static void OnWantedBuy()
	{
		if (mInstance != null)
		{
			mInstance.PlayAddWantedCount();
		}
	}

	/// <summary>
	/// Scales the effect to 1 with an elastic ease over 1s after a 0.3s delay, then shrinks it to 0
	/// over 0.5s after another 0.3s delay, and finally hides it.
	/// </summary>
	private void PlayAddWantedCount()
	{
		addWantedEffect.gameObject.SetActive(true);
		HOTween.To(addWantedEffect, 1f, new TweenParms().Prop("localScale", new Vector3(1f, 1f, 1f)).Delay(0.3f).Ease(EaseType.EaseOutElastic)
			.OnComplete(delegate
			{
				HOTween.To(addWantedEffect, 0.5f, new TweenParms().Prop("localScale", new Vector3(0f, 0f, 0f)).Delay(0.3f).Ease(EaseType.Linear)
					.OnComplete(delegate
					{
						addWantedEffect.gameObject.SetActive(false);
					}));
			}));
	}

	public void ClickWantedCountBtn()
	{
		// Guests go to the connect screen unless GuestOpenWanted is set.
		if (Global.isGuest && !Global.GuestOpenWanted)
		{
			CoroutineProxy.Start(UIWantedConnectFB.Show());
		}
		else
		{
			CoroutineProxy.Start(UIWantedBuy.Show());
		}
	}

	private void OnDestroy()
	{
		messagePool.Destroy();
		messagePool = null;
		EventCenter.RemoveListener("OnWantedCountChange", OnWantedCountChange);
		EventCenter.RemoveListener("UpdateUIMessageSize", UpdateVirtualList);
		// Clearing the static instance makes the next Show or LoginCheck load the asset again.
		mInstance = null;
		request.Unload();
		UIMessageItem.ResourceUnload();
	}

	public void UpdateVirtualList(object obj)
	{
		// The event payload must be the resized row's Transform; any other object throws on this
		// cast.
		Transform transform = (Transform)obj;
		virtualList.OnItemSizeChanged(transform);
	}
}
