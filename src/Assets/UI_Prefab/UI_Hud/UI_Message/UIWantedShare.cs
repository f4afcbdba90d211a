/*
 * Share prompt reused across calls: Show loads the prefab once, then on every call stores the
 * target name, fills the localized text with it, moves the popup to the front and opens it.
 * Opening registers OnCloseClick through WindowChange. The share button passes the stored name to
 * FacebookDelegate.Share with OnCloseClick as its callback, and closing hides the popup and sends
 * CloseWindow.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

// 通缉令使用成功后，提示分享
public class UIWantedShare : MonoBehaviour {
	public static UIWantedShare mInstance = null;

	public Popup popup;
	public Text content;

	static GameAssetRequest request;

	string wantedName = string.Empty;

	public static IEnumerator Show(string tName) {
		if (mInstance == null) {
			request = GameAssets.LoadAsync<GameObject> ("Wanted/UI_Wanted_Share");
			yield return request;
			GameObject go = Instantiate (request.asset as GameObject) as GameObject;
			mInstance = go.GetComponent<UIWantedShare> ();
		}
		mInstance.wantedName = tName;
		mInstance.content.text = string.Format(Language.GetText("UI.Wanted.Share"), tName);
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

	public void OnShareClick() {
		FacebookDelegate.Share("wantedShare", OnCloseClick, Utils.Hash("name", wantedName));
	}

	public void OnCloseClick() {
		CoroutineProxy.Start(popup.Hide(false));
		BackInfo info = new BackInfo(name);
		EventCenter.Invoke("CloseWindow", info);
	}
}
