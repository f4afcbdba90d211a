/*
 * Shows a rename popup and submits the entered name to the server. Init loads and instantiates the
 * prefab on its first call, caches the instance in a static, and then waits for the popup's show
 * animation. Change posts the name. When the server returns ret 0, the name is stored in the user
 * data, a flag is saved to PlayerPrefs, the menu's rename button is hidden and the popup closes.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using LitJson;

public class UIChangeName : MonoBehaviour {
	static UIChangeName mInstance;
	static GameAssetRequest request;
	public Popup popUp;
	public InputField inputField;

	protected internal static IEnumerator Init(){
		if(mInstance == null){
			request = GameAssets.LoadAsync<GameObject>("SmallFunction/UI_ChangeName");
			yield return request;
			mInstance = ((GameObject)Instantiate((request.asset as GameObject))).GetComponent<UIChangeName>();
		}
		yield return mInstance.Show();
	}

	public void OnDestroy(){
		request.Unload();
	}

	IEnumerator Show(){
		yield return popUp.Show(true);
	}

	public void Hide(){
		StartCoroutine(popUp.Hide(true));
	}

	public void Change(){
		StartCoroutine(ChangeUserName());
	}
	
	IEnumerator ChangeUserName(){
		//rename
		string mName = inputField.text;
		WWWForm form = new WWWForm();
		form.AddField("name", mName);
		form.AddField("cur_flag", 1);
		form.AddField("cur_pic", Global.userData.head);
		
		// Empty input stops here with a tip, before any request is sent.
		if(mName.Length == 0) {
			TopTip.Show(Language.GetText("UI.menu.changename.noInput"));
			yield break;
		}

		// Global.locked covers the whole request and is cleared when it finishes, whatever the
		// result.
		Global.locked = true;
		HTTPOperation operate = HTTP.Submit("userinfo/update",form);
		yield return operate;
		Global.locked = false;
		
		JsonData json = operate.GetJsonData();
		// A missing ret is read as int.MinValue, so it fails along with any nonzero code.
		if(JsonUtils.GetInt(json, "ret", int.MinValue) != 0) { NetUtils.BadNetwork(); yield break;}
		
		PlayerPrefs.SetString("HasChangeName","true");
		TopTip.Show(Language.GetText("UI.menu.changename.changeSuccess"));
		Global.userData.nick = mName;
		UIMenu.ChangeNameBtn.SetActive(false);
		Hide();
	}
}
