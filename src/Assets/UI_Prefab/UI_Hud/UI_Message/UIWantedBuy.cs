/*
 * Shows a lazily created, single shared popup for buying a wanted item, and spends it when needed.
 * The Show overload taking a uid marks useImmediately, so BuySucc spends the purchase on that uid
 * through UseWanted; the parameterless overload makes BuySucc just close and notify UIMessage.
 * Update disables the buy button while the "official" payment data is not back.
 */
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using LitJson;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class UIWantedBuy : MonoBehaviour {
	public static UIWantedBuy mInstance = null;

	/// <summary>
	/// Whichever Show overload ran last sets this value, and BuySucc reads it.
	/// </summary>
	public static bool useImmediately = false;

	[SerializeField]
	Transform content;

	public Popup popup;
	public GameObject loading;
	public Text priceText;
	public Button buyButton;

	public UIWantedPayIcon payIcon;

	static GameAssetRequest request;

	string wanteduid = string.Empty;
	string wantedName = string.Empty;
	string mSubType = string.Empty;
	/// <summary>
	/// The first call waits one frame, loads and instantiates the prefab, and keeps it as
	/// mInstance. Later calls reuse that instance and only replace the target uid, name and
	/// subType.
	/// </summary>
	public static IEnumerator Show(string uid, string tName, string subType = "") {
		if (mInstance == null) {
			yield return 0;
			request = GameAssets.LoadAsync<GameObject> ("Wanted/UI_Wanted_Buy");
			yield return request;
			GameObject prefab = request.asset as GameObject;

			GameObject go = Instantiate (prefab) as GameObject;
			mInstance = go.GetComponent<UIWantedBuy> ();
		}
		mInstance.wanteduid = uid;
		mInstance.wantedName = tName;
		mInstance.mSubType = subType;
		useImmediately = true;
		mInstance.ShowInternal ();
	}

	public static IEnumerator Show() {
		if (mInstance == null) {
			yield return 0;
			request = GameAssets.LoadAsync<GameObject> ("Wanted/UI_Wanted_Buy");
			yield return request;
			GameObject prefab = request.asset as GameObject;

			GameObject go = Instantiate (prefab) as GameObject;
			mInstance = go.GetComponent<UIWantedBuy> ();
		}
		useImmediately = false;
		mInstance.ShowInternal ();
	}

	/// <summary>
	/// Does nothing if the popup was never created.
	/// </summary>
	public static void BuySucc() {
		if (mInstance != null) {
			if (useImmediately) {
				CoroutineProxy.Start (mInstance.UseWanted());
			}else {
				mInstance.OnCloseClick();
				//update uimessage
				UIMessage.OnWantedBuy();
			}
		}
	}

	void Awake() {
		popup.independent = true;
	}

	void Start() {
		Instantiate(Global.assets.loadingPrefab).transform.SetParent(loading.transform, false);
	}

	/// <summary>
	/// The static request holds the prefab loaded by Show.
	/// </summary>
	void OnDestroy() {
		request.Unload ();
	}
	ShopListItem item;
	void SetPrice() {
		item = PaymentData.GetWanted ();
		priceText.text = item.price;
	}

	void ShowInternal() {
		transform.SetAsLastSibling();
		payIcon.SetType();
		SetPrice ();
		CoroutineProxy.Start(ShowCoroutine());
	}

	public void OnCloseClick() {

		if (mInstance == null) {
			return;
		}

		HideMask();
		CoroutineProxy.Start(popup.Hide(false));
		BackInfo info = new BackInfo(name);
		EventCenter.Invoke("CloseWindow", info);
	}

	public void OnBuyClick() {
		if (!PaymentData.IsDataBack ("official")) {
			return;
		}

		// An empty subType gives "tongji"; a subType of "x" gives "tongji_x".
		string trackingArg = string.IsNullOrEmpty(mSubType) ? "tongji" : "tongji_" + mSubType;

		TradeController.TradeGoods (item, OnCloseClick, trackingArg);
	}

	/// <summary>
	/// Tries tongji/use/ up to three times. On ret 0 it stores the new "tongjiling" count, falling
	/// back to the current count, and raises OnWantedUse so the matching UIMessageItem restyles. It
	/// then closes, opens the share popup and, one frame later, sends the quiet message. After
	/// three failures retryTimes is 0, and the popup closes and reports a bad network.
	/// </summary>
	IEnumerator UseWanted() {
		Global.loadingActive = true;
		int retryTimes = 3;

		while (retryTimes > 0) {
			WWWForm formData = new WWWForm();
			formData.AddField("puid", wanteduid);

			HTTPOperation operation = HTTP.Submit("tongji/use/", formData);
			yield return operation;
			UIBadman.canRequest = true;
			JsonData json = operation.GetJsonData();
			if (JsonUtils.GetInt(json, "ret", int.MinValue) == 0)
			{
				Global.userData.SetWantedCount(JsonUtils.GetInt(json, "tongjiling", Global.userData.wantedCount), false);

				EventCenter.Invoke("OnWantedUse", wanteduid);
				Global.loadingActive = false;
				OnCloseClick ();
				CoroutineProxy.Start (UIWantedShare.Show (wantedName));
				yield return 0;
				MyFriendsMgr.instance.WantedSendQuietMessage ();
				yield break;
			}
			retryTimes--;
		}
		if (retryTimes == 0) {
			OnCloseClick ();
			NetUtils.BadNetwork ();
		}
		Global.loadingActive = false;
	}

	/// <summary>
	/// Polled every frame while the popup is shown, so the spinner and button state follow the
	/// payment data as soon as it arrives.
	/// </summary>
	void Update() {
		if (this.popup.gameObject.activeSelf && !PaymentData.IsDataBack ("official")) {
			loading.SetActive (true);
			buyButton.interactable = false;
		} else {
			loading.SetActive (false);
			buyButton.interactable = true;
		}
	}

	/// <summary>
	/// The window is registered with WindowChange only after the show animation finishes, with
	/// OnCloseClick as its close action.
	/// </summary>
	IEnumerator ShowCoroutine() {
		yield return popup.Show(false);
		BackInfo info = new BackInfo(name);
		info.close = OnCloseClick;
		EventCenter.Invoke("WindowChange", info);
	}

	public void HideMask() {		
	}

	void Deactive() {
	}
}
