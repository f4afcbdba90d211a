/*
 * Shows a popup for browsing the player's earlier islands. It steps through them with last and
 * next buttons, and each valid step raises "ToSelfIsland". It also fills in the user's nick, star
 * count and head image. Opening the popup registers it through "WindowChange", and closing it
 * raises "HideFriendIsland" and "CloseWindow".
 */
using UnityEngine;
using UnityEngine.UI;

public class SelfIslandPanel : MonoBehaviour {
	public Text nick;
	public Text level;
	public Text islandName;
	public ImgUtils head;
	public Button lastButton, nextButton, closeButton;

	[SerializeField]
	private Popup popup1;

	private Popup popup;

	private int mIslandId;
	private int islandId{
		get{
			return mIslandId;
		}
		set{
			if(value == islandId)
				return;
			// Only ids from 1 to islandData.islandId − 1 are accepted. With a current islandId of
			// 4, for example, ids 1 to 3 are valid and id 3 hides the next button. Any value
			// outside that range, such as ToLast from 1, resets the id to 0 and clears the
			// controls.
			if(value > 0 && value < Global.islandData.islandId){
				mIslandId = value;

				lastButton.gameObject.SetActive(mIslandId > 1);
				nextButton.gameObject.SetActive(mIslandId < Global.islandData.islandId - 1);
				islandName.text = AssetBundleManager.islandAssets[mIslandId].islandName;

				EventCenter.Invoke("ToSelfIsland", mIslandId);
			}else{
				mIslandId = 0;
				lastButton.gameObject.SetActive(false);
				nextButton.gameObject.SetActive(false);
				islandName.text = string.Empty;
			}

		}
	}

	private void Awake(){
		popup = GetComponent<Popup>();
		popup.independent = true;

		islandId = 0;

		lastButton.onClick.AddListener(ToLast);
		nextButton.onClick.AddListener(ToNext);
		closeButton.onClick.AddListener(OnClose);
	}

	public void Show(int islandId){
		// A call is ignored while the popup is already open, or when the id is unchanged.
		if(popup.visible || islandId == this.islandId)
			return;
		StartCoroutine(popup.Show(false));
		StartCoroutine(popup1.Show(false));

		this.islandId = islandId;

		nick.text = Global.userData.nick;
		level.text = Global.userData.stars.ToString();
		// A positive head number selects a built-in head path. Otherwise the head uses the user's
		// headUrl.
		head.updateData(Utils.Hash("head", Global.userData.head > 0 ? "head/" + Global.userData.head : Global.userData.headUrl));
		BackInfo backInfo = new BackInfo(name);
		// The BackInfo gives the window system OnClose as the way to close this panel.
		backInfo.close = OnClose;
		EventCenter.Invoke("WindowChange", backInfo);
	}

	public void Hide(){
		if(!popup.visible)
			return;
		StartCoroutine(popup.Hide(false));
		StartCoroutine(popup1.Hide(false));

		islandId = 0;
	}

	public void ToLast(){
		islandId--;
	}

	public void ToNext(){
		islandId++;
	}

	/// <summary>
	/// Unlike Hide, closing does not check whether the popup is visible. It also raises the events
	/// that hide the friend island and remove the window.
	/// </summary>
	private void OnClose(){
		StartCoroutine(popup.Hide(false));
		StartCoroutine(popup1.Hide(false));
		EventCenter.Invoke("HideFriendIsland", null);

		islandId = 0;
		BackInfo backInfo = new BackInfo(name);
		EventCenter.Invoke("CloseWindow", backInfo);
	}
}
