/*
 * Shows the pushed dungeon reward and claims it. Init loads the panel once, and isIniting makes a
 * second call during loading end without showing. Show starts the detail request, waits for other
 * popups, and fills the reward slots. It then opens and lists damage rows once that request
 * returns. Hide optionally shares first, then claims through Request, which adds the rewards and
 * exits the battle. The static isClaim flag is set in Show and cleared after a successful claim.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class UIDungeonRewardGet : MonoBehaviour {
	private static UIDungeonRewardGet mInstance = null;
	public Popup popup;
	public GameObject detail;
	public GameObject detailRequestFailed;

	public Toggle toggle;
	public Image[] propImg;
	public Text[] shoptext;
	public GameObject damageItem;
	public GameObject detailList;
	public GameObject list;
	
	static GameAssetRequest request;
	public static bool isIniting;
	public static IEnumerator Init()
	{
		if(isIniting)
		{
			yield break;
		}

		if (mInstance == null)
		{
			isIniting = true;
			Global.locked = true;
			request = GameAssets.LoadAsync<GameObject>("DungeonUI/UI_DungeonRewardGet");
			yield return request;
			mInstance = (Instantiate(request.asset as GameObject) as GameObject).GetComponent<UIDungeonRewardGet>();
			Global.locked = false;
			isIniting = false;
		}
		yield return mInstance.Show();
	}
	static bool mIsClaim = false;
	public static bool isClaim
	{
		get
		{
			return mIsClaim;
		}
		set
		{
			mIsClaim = value;
		}
	}

	void Awake()
	{
		detail.SetActive(false);
		detailRequestFailed.SetActive(false);
	}
	
	IEnumerator Show()
	{
		// The detail request runs alongside the rest of Show, and DetailShow waits for it later.
		CoroutineProxy.Start(DungeonSceneManager.data.Request(DungeonData.Classify.detail,Utils.Hash("id", DungeonData.dataBase.DungeonRewardPush.Id)));
		// Opening waits until no other popup is up.
		while (Global.isPopup)
		{
			yield return null;
		}
		isClaim = true;
		int propCount = 0;
		// With no reward data nothing is filled or shown, though isClaim is already set.
		if (DungeonData.dataBase.DungeonRewardPush.rewardJson == null || DungeonData.dataBase.DungeonRewardPush.rewardJson.Count == 0)
		{
			yield break;
		}
		// Slots are filled in key order, so propImg and shoptext need at least as many entries as
		// there are reward keys.
		foreach (string prop in DungeonData.dataBase.DungeonRewardPush.rewardJson.Keys)
		{
			if ("money" == prop)
			{
				//游戏币保留$格式
				shoptext[propCount].text = Utils.FormatNum(JsonUtils.GetLong(DungeonData.dataBase.DungeonRewardPush.rewardJson, prop));
			}
			else
			{
				//其它类型数值为整型
				shoptext[propCount].text = JsonUtils.GetInt(DungeonData.dataBase.DungeonRewardPush.rewardJson, prop).ToString();
			}
			propImg[propCount].sprite = PropertyUtils.GetSprite(prop);
			propImg[propCount].SetNativeSize();
			propCount++;
		}
		// Exactly the first propCount slots are shown; for example, 2 rewards show children 0 and
		// 1.
		for (int i = 0; i < list.transform.childCount; i++)
		{
			if (i >= propCount)
			{
				list.transform.GetChild(i).gameObject.SetActive(false);
			}
			else
			{
				list.transform.GetChild(i).gameObject.SetActive(true);
			}
		}
		// Damage rows from an earlier showing are destroyed before new ones are added.
		for(int i=0;i < detailList.transform.childCount;i++)
		{
			Destroy(detailList.transform.GetChild(i).gameObject);
		}
		yield return popup.Show();
		yield return DetailShow();
	}
	
	public void Hide()
	{
		StartCoroutine(popup.Hide());
		// The stored detail result is dropped so that a later DetailShow does not read this one.
		DungeonSceneManager.data.requestReturn.Remove(DungeonData.Classify.detail);
		// With the share toggle on, the claim waits for the share callback; on Tencent it claims
		// whether or not sharing succeeded.
		if (toggle.isOn)
		{
			if(Global.platform == Platform.Tencent)
			{
				FriendsController.GetInstance().TencentFriend.ShareFriend(TencentShareType.BOSS, TencentCallBack);
			}
			else
			{
				FacebookDelegate.Share("Dungeon", Claim);
			}

		}
		else
		{
			Claim();
		}
	}

	void TencentCallBack(bool isSucc)
	{
		if(isSucc)
		{
			TopTip.Show(Language.GetText("Tencent.share.Succ"));
		}
		Claim();
	}

	void Claim()
	{
		CoroutineProxy.Start(Request());
	}

	/// <summary>
	/// Sets Global.locked around the claim call, and a missing result entry counts as success. On
	/// success it adds the rewards to the player, clears isClaim and exits the battle.
	/// </summary>
	public IEnumerator Request()
	{
		Global.locked = true;
		yield return DungeonSceneManager.data.Request(DungeonData.Classify.getreward, Utils.Hash("id", DungeonData.dataBase.DungeonRewardPush.Id));
		Global.locked = false;
		if (DungeonSceneManager.data.requestReturn.ContainsKey(DungeonData.Classify.getreward) && DungeonSceneManager.data.requestReturn[DungeonData.Classify.getreward] != 0)
		{
			NetUtils.BadNetwork();
			yield break;
		}
		yield return UserProperty.Add(DungeonData.dataBase.claimReward.rewardJson).WaitForCompletion();
		isClaim = false;
		yield return DungeonSceneManager.mInstance.ExitBattle();
	}

	IEnumerator DetailShow()
	{
		// Stops early if the scene's data object becomes null while waiting.
		while (DungeonSceneManager.data != null && DungeonSceneManager.data.IsRequesting(DungeonData.Classify.detail))
		{
			yield return null;
		}
		if (DungeonSceneManager.data == null)
			yield break;

		if(DungeonSceneManager.data.GetRequestReturn(DungeonData.Classify.detail) == 0)
		{
			for(int i=0;i < DungeonData.dataBase.damageList.Count; i++)
			{
				GameObject go = GameObject.Instantiate(damageItem) as GameObject;
				go.transform.SetParent(detailList.transform);
				go.transform.localScale = Vector3.one;
				go.transform.localPosition = Vector3.zero;
				UIDungeonDamageItem damageListItem = go.GetComponent<UIDungeonDamageItem>();
				damageListItem.userName = DungeonData.dataBase.damageList[i].name;
				damageListItem.damageNumber = DungeonData.dataBase.damageList[i].damage;
				damageListItem.SetColor(false, true);
			}
		}
		// Exactly one of the detail list and the failure notice is shown, chosen by the same
		// result code.
		detail.SetActive(DungeonSceneManager.data.GetRequestReturn(DungeonData.Classify.detail) == 0);
		detailRequestFailed.SetActive(DungeonSceneManager.data.GetRequestReturn(DungeonData.Classify.detail) != 0);
	}

	void OnDestroy()
	{
		mInstance = null;
		request.Unload();
	}
}
