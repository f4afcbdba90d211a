/*
 * Show loads and instantiates the prefab only on the first call, reuses mInstance afterwards,
 * moves it to the front and opens it. Opening registers OnCloseClick as the window's close action
 * through the WindowChange event. Closing hides the popup and sends CloseWindow; OnConnectClick
 * closes first, then fires BindAccount with the Facebook platform value.
 */
using System.Collections;
using UnityEngine;

// 游客使用通缉令前，提示先连接 Facebook
public class UIWantedConnectFB : MonoBehaviour {
	public static UIWantedConnectFB mInstance = null;

	public Popup popup;

	static GameAssetRequest request;

	public static IEnumerator Show() {
		if (mInstance == null) {
			request = GameAssets.LoadAsync<GameObject> ("Wanted/UI_Wanted_ConnectFB");
			yield return request;
			GameObject go = Instantiate (request.asset as GameObject) as GameObject;
			mInstance = go.GetComponent<UIWantedConnectFB> ();
		}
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

	public void OnConnectClick() {
		OnCloseClick();
		EventCenter.Invoke("BindAccount", (int)Platform.Facebook);
	}

	public void OnCloseClick() {
		CoroutineProxy.Start(popup.Hide(false));
		BackInfo info = new BackInfo(name);
		EventCenter.Invoke("CloseWindow", info);
	}
}
