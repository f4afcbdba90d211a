/*
 * A popup offering up to three packs of a prop type, fish or heart. BuyFish and BuyHeart start a
 * coroutine that loads and instantiates the prefab on first use, holding Global.locked during the
 * load. ShowInternal then raises the panel, registers it with the window stack, waits for payment
 * data behind a spinner and fills the slots from PaymentData.GetPropItems. When a slot purchase
 * lacks diamonds, the shared slot callback closes this panel, and DiamondChanged keeps the counter
 * current.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;

public class QuickBuy3Props : MonoBehaviour {
	/// <summary>
	/// Hiding does not destroy it, so later Show calls reuse this instance.
	/// </summary>
	static QuickBuy3Props		instance;
	/// <summary>
	/// Kept so OnDestroy can unload the loaded prefab.
	/// </summary>
	static GameAssetRequest		request;

	public Text title;
	public Text diamondLeft;
	public Button closeButton;
	public GameObject loading;
	public Popup popup;
	public UpdatePayIcon payIcon;
	public QuickBuy3PropsItem[] items = new QuickBuy3PropsItem[3];

	public static bool active{
		get {
			return instance != null && instance.gameObject.activeInHierarchy;
		}
	}

	void Awake(){
		SetLoadingActive(false);
		popup.independent = true;
		diamondLeft.text = Global.userData.diamond.ToString();
		EventCenter.AddListener("DiamondChanged", OnChangeDiamond);

		closeButton.onClick.AddListener(Hide);
	}

	void Start(){
		// The spinner is placed under the loading object, which SetLoadingActive toggles.
		Instantiate(Global.assets.loadingPrefab).transform.SetParent(loading.transform, false);
	}

	static IEnumerator Show(string type){
		if(instance == null){
			Global.locked = true;
			
			request = GameAssets.LoadAsync<GameObject>("Shop/QuickBuy3Props");
			yield return request;
			GameObject prefab = request.asset as GameObject;
			GameObject go = Instantiate(prefab) as GameObject;
			instance = go.GetComponent<QuickBuy3Props>();

			Global.locked = false;
		}
		yield return instance.ShowInternal(type);
	}

	public static void BuyFish(){
		CoroutineProxy.Start(Show("fish"));
	}

	public static void BuyHeart(){
		CoroutineProxy.Start(Show("heart"));
	}

	void OnChangeDiamond(object obj){
		diamondLeft.text = Global.userData.diamond.ToString();
	}

	void OnDestroy(){
		request.Unload();
		EventCenter.RemoveListener("DiamondChanged", OnChangeDiamond);
	}

	IEnumerator ShowInternal(string type){
		transform.SetAsLastSibling();
		CoroutineProxy.Start(popup.Show(false));

		// Static and shared by every slot, so the last panel shown owns the callback.
		QuickBuy3PropsItem.DiamondNotEnough = OnDiamondNotEnough;
		BackInfo info = new BackInfo(name);
		info.close = Hide;
		EventCenter.Invoke("WindowChange", info);

		payIcon.UpdateIcon();
		
		if(!PaymentData.IsDataBack())
		{
			SetLoadingActive(true);
			// Polls once per frame until PaymentData reports ready.
			while(!PaymentData.IsDataBack())
			{yield return 0;}
			SetLoadingActive(false);
		}

		ShopListItem[] itemDatas = PaymentData.GetPropItems(type);
		for(int i = 0; i < items.Length; ++i) {
			// Slots without an item get null, which hides them; two matching items leave the third
			// slot hidden.
			items[i].data = i < itemDatas.Length ? itemDatas[i] : null;
		}
		
		title.text = string.Format(Language.GetText("UI.quickBuyProp.title"), PropertyUtils.PropertyName(type));
	}
	
	void SetLoadingActive(bool value){
		loading.SetActive(value);

		title.gameObject.SetActive(!value);
		
		if(value)
		{
			// Indexes three slots directly, so items needs at least three entries.
			for(int i = 0; i < 3; ++i) {
				items[i].data = null;
			}
		}
	}

	public static void Hide(){
		if(instance == null || !instance.gameObject.activeInHierarchy){
			return;
		}

		instance.HidePanel();
	}
	
	public void HidePanel(){
		CoroutineProxy.Start(HideInternal());
	}

	IEnumerator HideInternal(){
		BackInfo info = new BackInfo(name);
		EventCenter.Invoke("CloseWindow", info);
		CoroutineProxy.Start(popup.Hide(false));
		yield return new WaitForSeconds(0.4f);
	}

	/// <summary>
	/// Closes the pet detail view if it is open, then this panel.
	/// </summary>
	void OnDiamondNotEnough() {
		if(UIPet.active) {
			CoroutineProxy.Start(UIPet.FromDetailBack2Pets());
			UIPet.Hide();
		}
		Hide();
	}

	public void More() {
		OnDiamondNotEnough();
		UIShop.Show();
	}
}
