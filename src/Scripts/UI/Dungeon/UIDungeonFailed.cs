/*
 * Loads the failure popup once and shows it on each Init, waiting until no other popup is open
 * before showing it.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class UIDungeonFailed : MonoBehaviour {
	public static UIDungeonFailed mInstance = null;
	public Popup popup;
	public Text detail;

	private static GameAssetRequest request;

	public static IEnumerator Init(){
		if(mInstance == null){
			request = GameAssets.LoadAsync<GameObject>("DungeonUI/UI_DungeonFailed");
			yield return request;
			mInstance = (Instantiate((request.asset as GameObject))as GameObject).GetComponent<UIDungeonFailed>();
		}
		yield return mInstance.Show();
	}

	void Awake(){
		// The failure text is formatted with the boss name as its argument.
		detail.text = string.Format(Language.GetText("UI.Dungeon.Failed"),Language.GetText("UI.Dungeon.BossName"));
	}

	IEnumerator Show () {
		while(Global.isPopup){
			yield return null;
		}
		yield return popup.Show(true);
	}

	public void Hide(){
		StartCoroutine(popup.Hide(true));
	}

	void OnDestroy(){
		// Clearing mInstance lets the next Init load the prefab again.
		mInstance = null;
		request.Unload();
	}
}
