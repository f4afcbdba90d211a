/*
 * A lazily created singleton popup about the invite-all result. Awake builds two text items and
 * picks a title by platform. ShowCoroutine loads the prefab once, and ShowInternal opens the popup
 * and registers OnClose for back navigation. Closing raises ExitUIFriendClick, hides the popup and
 * runs the stored callback. Destruction unloads the static prefab request.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using Holoville.HOTween;
using Spine.Unity;
using UnityEngine.UI;

public class UIfriendsInviteAll:MonoBehaviour
{
	public GameObject itemPrefab;
	private static UIfriendsInviteAll mInstance;
	
	private Popup popup;
	private static UnityAction _onClose;

	public Text tittleText;
	
	private static GameAssetRequest requestMain = null;

	public static bool active {
		get {
			return mInstance != null && mInstance.gameObject.activeInHierarchy;
		}
	}

	void Awake()
	{
		popup = gameObject.GetComponent<Popup>();
		ShowInviteDescList();
	}
	
	void ShowInviteDescList()
	{
		string[] content = new string[2];
		// One platform value gets its own title and texts, and every other platform uses the
		// generic keys.
		if(Global.platform == Platform.Tencent)
		{
			tittleText.text = Language.GetText("Tencent.InviteFriend.tittle");
			content[0] = Language.GetText("Tencent.InviteFriend.finish0");
			content[1] = Language.GetText("Tencent.InviteFriend.finish1");
		}else
		{
			tittleText.text = Language.GetText("UI.FreeSpins.Title2");
			content[0] = Language.GetText("UI.friends.inviteAll.tip");
			content[1] = Language.GetText("UI.friends.inviteAll.imgText");
		}
		Transform tr = transform.FindChild("Content");
		Hashtable ht = new Hashtable();
		GameObject itemInst = null;
		
		UIGroupAppear appear = GetComponent<UIGroupAppear>();
		// Three slots: the two text items, then the OK button last.
		appear.items = new GameObject[content.Length + 1];

		for(int i = 0; i <content.Length; i++)
		{
			itemInst = GameObject.Instantiate(itemPrefab) as GameObject;
			itemInst.name = i.ToString();
			// The same Hashtable is reused and overwritten before each item's broadcast.
			ht["text"] = content[i];
			itemInst.BroadcastMessage("updateData", ht);
			itemInst.transform.SetParent(tr,false);
			appear.items[i] = itemInst;
		}
		appear.items[appear.items.Length - 1] = transform.FindChild("OK").gameObject;
	}
	
	public static IEnumerator Initialize()
	{
		if (mInstance == null) {
			requestMain = GameAssets.LoadAsync<GameObject>("InviteFriendAll/UI_friends_InvitedAll");
			yield return requestMain;
			
			GameObject go = GameObject.Instantiate(requestMain.asset as GameObject) as GameObject;
			go.name = "UI_friends_InvitedAll";

			mInstance = go.GetComponent<UIfriendsInviteAll>();
		}
	}
	
	public static void Show(UnityAction onClose = null, bool inviteImmediate = false)
	{
		CoroutineProxy.Start(ShowCoroutine(onClose, inviteImmediate));
	}
	
	public static IEnumerator ShowCoroutine(UnityAction onClose = null, bool inviteImmediate = false)
	{
		if (mInstance == null) {
			Global.locked = true;
			// Global.locked is set only for the load and is cleared before the popup shows.
			yield return Initialize();
			Global.locked = false;
		}
		
		mInstance.ShowInternal(onClose, inviteImmediate);
	}
	
	void ShowInternal(UnityAction onClose = null, bool inviteImmediate = false)
	{
		_onClose = onClose;
		CoroutineProxy.Start(popup.Show(false));
		
		BackInfo info = new BackInfo(name);
		// Back navigation calls OnClose, so it also raises ExitUIFriendClick.
		info.close = OnClose;
		
		EventCenter.Invoke("WindowChange", info);
		
		EventCenter.Invoke("UpdateNoticeNum", null);
	}

	void OnDestroy()
	{
		requestMain.Unload();
	}
	
	public IEnumerator HideInternal()
	{
		// Returns without raising events when the popup is missing or already hidden.
		if (popup == null || !popup.visible) yield break;
		
		BackInfo info = new BackInfo(name);
		EventCenter.Invoke("CloseWindow", info);
		
		yield return popup.Hide(false);
		
		// Runs after the hide animation. The field is static, so this is the callback from the
		// latest Show.
		if (_onClose != null)
			_onClose();
	}
	
	public void OnClose()
	{
		EventCenter.Invoke("ExitUIFriendClick", null);
		if (mInstance != null)
			CoroutineProxy.Start(HideInternal());
	}
}
