/*
 * Confirmation popup for using a wanted order on one player. Show loads the prefab once, then
 * stores the target uid and name, fills the text and opens the popup; OnUseClick starts UseWanted,
 * which posts the uid. On the first reply with ret 0 it stores the new order count, raises
 * OnWantedUse, closes, opens UIWantedShare with the name and sends a quiet message a frame later.
 * If every attempt fails, it closes and shows the bad-network notice.
 */
using System.Collections;
using LitJson;
using UnityEngine;
using UnityEngine.UI;

// 确认对某人使用一张通缉令（tongji/use/）
public class UIWantedUse : MonoBehaviour {
	public static UIWantedUse mInstance = null;

	public Popup popup;
	public Text content;

	static GameAssetRequest request;

	string wanteduid = string.Empty;
	string wantedName = string.Empty;

	public static IEnumerator Show(string uid, string tName) {
		if (mInstance == null) {
			request = GameAssets.LoadAsync<GameObject> ("Wanted/UI_Wanted_Use");
			yield return request;
			GameObject go = Instantiate (request.asset as GameObject) as GameObject;
			mInstance = go.GetComponent<UIWantedUse> ();
		}
		mInstance.wanteduid = uid;
		mInstance.wantedName = tName;
		mInstance.content.text = string.Format(Language.GetText("UI.Wanted.Use"), tName);
		mInstance.transform.SetAsLastSibling();
		CoroutineProxy.Start(mInstance.ShowCoroutine());
	}

	void Awake() {
		popup.independent = true;
	}

	void OnDestroy() {
		request.Unload ();
	}

	IEnumerator ShowCoroutine() {
		yield return popup.Show(false);
		BackInfo info = new BackInfo(name);
		info.close = OnCloseClick;
		EventCenter.Invoke("WindowChange", info);
	}

	public void OnCloseClick() {
		CoroutineProxy.Start(popup.Hide(false));
		BackInfo info = new BackInfo(name);
		EventCenter.Invoke("CloseWindow", info);
	}

	public void OnUseClick() {
		CoroutineProxy.Start(UseWanted());
	}

	IEnumerator UseWanted() {
		Global.loadingActive = true;
		// Any reply whose ret is not 0 counts as a failed attempt, and the request is sent again
		// at once with no delay, up to 3 tries in total.
		int retryTimes = 3;

		while (retryTimes > 0) {
			WWWForm formData = new WWWForm();
			formData.AddField("puid", wanteduid);

			HTTPOperation operation = HTTP.Submit("tongji/use/", formData);
			yield return operation;
			UIBadman.canRequest = true;
			JsonData json = operation.GetJsonData();
			if (JsonUtils.GetInt(json, "ret", int.MinValue) == 0) {
				// Keeps the current count when the reply has no tongjiling field.
				Global.userData.SetWantedCount(JsonUtils.GetInt(json, "tongjiling", Global.userData.wantedCount), false);

				EventCenter.Invoke("OnWantedUse", wanteduid);
				Global.loadingActive = false;
				OnCloseClick ();
				CoroutineProxy.Start (UIWantedShare.Show (wantedName));
				// Waits one frame between starting the share popup and sending the quiet message.
				yield return 0;
				MyFriendsMgr.instance.WantedSendQuietMessage ();
				yield break;
			}
			retryTimes--;
		}
		OnCloseClick ();
		NetUtils.BadNetwork ();
		Global.loadingActive = false;
	}
}
