/*
 * Show loads the error popup prefab on first use. Each call then sets the message, brings the
 * popup to the front and plays the show animation, and only afterwards registers the popup so that
 * back handling closes it through OnCloseClick.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

// 通缉目标不可用时的提示（如已被别人换掉）
public class UIWantedError : MonoBehaviour {
	public static UIWantedError mInstance = null;

	public Popup popup;
	public Text content;

	static GameAssetRequest request;

	public static void Show(string message) {
		CoroutineProxy.Start(ShowCoroutine(message));
	}

	static IEnumerator ShowCoroutine(string message) {
		if (mInstance == null) {
			request = GameAssets.LoadAsync<GameObject> ("Wanted/UI_Wanted_Error");
			yield return request;
			GameObject go = Instantiate (request.asset as GameObject) as GameObject;
			mInstance = go.GetComponent<UIWantedError> ();
		}
		// A later message replaces the text of the same instance.
		mInstance.content.text = message;
		mInstance.transform.SetAsLastSibling();
		yield return mInstance.popup.Show(false);
		BackInfo info = new BackInfo(mInstance.name);
		info.close = mInstance.OnCloseClick;
		EventCenter.Invoke("WindowChange", info);
	}

	void Awake() {
		popup.independent = true;
	}

	void OnDestroy() {
		request.Unload ();
	}

	public void OnCloseClick() {
		CoroutineProxy.Start(popup.Hide(false));
		BackInfo info = new BackInfo(name);
		EventCenter.Invoke("CloseWindow", info);
	}
}
