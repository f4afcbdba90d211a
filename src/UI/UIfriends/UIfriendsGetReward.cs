/*
 * A lazily created singleton popup that lists invite-reward tips and a claim button. ShowCoroutine
 * loads the prefab once under Global.locked. ShowInternal then opens the popup and registers
 * OnBtnBackHide for back navigation. Claiming posts to the server: success or an already-claimed
 * answer marks the reward taken and hides the popup. Success also applies the returned properties
 * and any pet.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using Holoville.HOTween;
using Spine.Unity;

public class UIfriendsGetReward:MonoBehaviour
{
	public GameObject itemPrefab;
	private static UIfriendsGetReward mInstance;
	
	private Popup popup;
	private static UnityAction _onClose;
	/// <summary>
	/// Indices into the localized tips array, one per listed item.
	/// </summary>
	private int[] tips = new int[2];

	private static GameAssetRequest requestMain = null;

	public static bool active {
		get {
			return mInstance != null && mInstance.gameObject.activeInHierarchy;
		}
	}

	void Awake()
	{
		popup = gameObject.GetComponent<Popup>();
		ShowRewardDescList();
	}
	
	void ShowRewardDescList()
	{
		tips[0] = 0;
		// The second tip is entry 2 when friends data is missing or rewardTag is set, and entry 1
		// otherwise.
		tips[1] = FriendsController.GetInstance().FriendsData == null || FriendsController.GetInstance().FriendsData.rewardTag ? 2 :1;
		string[] content = Language.GetArray("UI.friends.reward.tips");		
		Transform tr = transform.FindChild("Content");
		Hashtable ht = new Hashtable();
		GameObject itemInst = null;
		UIGroupAppear appear = GetComponent<UIGroupAppear>();
		// Four slots in order: the intro text, the two tips, then the OK button.
		appear.items = new GameObject[tips.Length + 2];
		appear.items[0] = transform.FindChild("Content/Text").gameObject;
		for(int i = 0; i < tips.Length; i++)
		{
			itemInst = GameObject.Instantiate(itemPrefab) as GameObject;
			itemInst.name = i.ToString();
			ht["text"] = content[tips[i]];
			itemInst.BroadcastMessage("updateData", ht);
			itemInst.transform.SetParent(tr, false);
			appear.items[i + 1] = itemInst;
		}
		appear.items[appear.items.Length - 1] = transform.FindChild("OK").gameObject;
	}
	
	public static IEnumerator Initialize()
	{
		if (mInstance == null) {
			requestMain = GameAssets.LoadAsync<GameObject>("InviteFriend/UI_friends_GetReward");
			yield return requestMain;
			
			GameObject go = GameObject.Instantiate(requestMain.asset as GameObject) as GameObject;
			go.name = "UI_friends_GetReward";
			
			mInstance = go.GetComponent<UIfriendsGetReward>();
		}
	}

	public static void Show(UnityAction onClose = null, bool inviteImmediate = false)
	{
		CoroutineProxy.Start(ShowCoroutine(onClose, inviteImmediate));
	}
	
	public static IEnumerator ShowCoroutine(UnityAction onClose = null, bool inviteImmediate = false)
	{
		if (mInstance == null) {
			// Global.locked is held only while the prefab loads.
			Global.locked = true;
			yield return Initialize();
			Global.locked = false;
		}
		
		mInstance.ShowInternal(onClose, inviteImmediate);
	}
	
	void ShowInternal(UnityAction onClose = null, bool inviteImmediate = false)
	{
		// This field is static, so each Show replaces the callback that runs after the next hide.
		_onClose = onClose;
		CoroutineProxy.Start(popup.Show(false));
		
		BackInfo info = new BackInfo(name);
		info.close = OnBtnBackHide;
		
		EventCenter.Invoke("WindowChange", info);
		
		EventCenter.Invoke("UpdateNoticeNum", null);
	}
	
	public void OnBtnBackHide()
	{
		if (mInstance != null)
			CoroutineProxy.Start(HideInternal());
	}
	
	public IEnumerator HideInternal()
	{
		// If the popup is already hidden, this skips the second hide and no CloseWindow event
		// fires.
		if (popup == null || !popup.visible) yield break;
		
		BackInfo info = new BackInfo(name);
		EventCenter.Invoke("CloseWindow", info);
		
		yield return popup.Hide(false);
		
		if (_onClose != null)
			_onClose();
	}

	public void GetReward()
	{
		HTTP.Submit("userinvite/sendReward", null, (data)=>{
			// A missing ret reads as int.MinValue and falls through to the bad-network branch.
			int code = JsonUtils.GetInt(data, "ret", int.MinValue);
			if (code == 0)
			{
				OnBtnBackHide();
				FriendsController.GetInstance().SetFriendsDataIsRewarded(true);
				CoroutineProxy.Start(RewardGain(data));
				EventCenter.Invoke("DailyTaskRecord", Utils.Hash("id", "invite", "record", 1));
			}
			else if (code == 1)
			{
				FriendsController.GetInstance().SetFriendsDataIsRewarded(true);
				FriendsController.GetInstance().Route();
				OnBtnBackHide();
			} 
			else 
			{
				NetUtils.BadNetwork();
			}
		});
	}

	IEnumerator RewardGain(JsonData json)
	{ 
		// The pet is granted only after the property update finishes, and only for a positive id.
		yield return UserProperty.Update(json).WaitForCompletion();
		int petId = JsonUtils.GetInt(json, "pet", 0);
		if (petId > 0) Pet.GainPet(petId);
	}

	public void OnGetReward()
	{
		GetReward();
	}
}
