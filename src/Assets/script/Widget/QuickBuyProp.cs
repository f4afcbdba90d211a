/*
 * A single-item quick-buy popup with entry points for fish, heart, speaker, summon and dungeongun.
 * Show loads the prefab once under Global.locked. ShowInternal then raises the panel, registers it
 * with the window stack and waits for payment data behind a spinner. It fills count, price,
 * animation and text from PaymentData.GetPropItem; buying closes the panel before the item goes to
 * TradeController.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class QuickBuyProp : MonoBehaviour {
	static QuickBuyProp			instance;
	static GameAssetRequest		request;

	public Text title;
	public Text content;
	public Text count;
	public Text price;
	public PropSpineController spine;
	public Button closeButton;
	public Button buyButton;
	public GameObject loading;
	public Popup popup;
	public UpdatePayIcon payIcon;

	ShopListItem item;

	void Awake(){
		SetLoadingActive(false);
		popup.independent = true;
		closeButton.onClick.AddListener(Hide);
		buyButton.onClick.AddListener(OnBuy);
	}

	void Start(){
		Instantiate(Global.assets.loadingPrefab).transform.SetParent(loading.transform, false);
	}

	static IEnumerator Show(string type){
		if(instance == null){
			Global.locked = true;
			
			request = GameAssets.LoadAsync<GameObject>("Shop/QuickBuyProp");
			yield return request;
			GameObject prefab = request.asset as GameObject;
			GameObject go = Instantiate(prefab) as GameObject;
			instance = go.GetComponent<QuickBuyProp>();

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

	public static void BuySpeaker() {
		CoroutineProxy.Start(Show("speaker"));
	}
	
	public static void BuySummon(){
		CoroutineProxy.Start(Show("summon"));
	}

	public static void BuyShell() {
		CoroutineProxy.Start(Show("dungeongun"));
	}

	void OnDestroy(){
		request.Unload();
	}

	private IEnumerator ShowInternal(string type){
		transform.SetAsLastSibling();
		CoroutineProxy.Start(popup.Show(false));
		
		BackInfo info = new BackInfo(name);
		info.close = Hide;
		EventCenter.Invoke("WindowChange", info);

		payIcon.UpdateIcon();
		
		if(!PaymentData.IsDataBack())
		{
			SetLoadingActive(true);
			while(!PaymentData.IsDataBack())
			{yield return 0;}
		}

		// Runs even when no wait was needed, so the content is always visible after showing.
		SetLoadingActive(false);

		// Takes the first item tab entry whose subItem equals type exactly.
		item = PaymentData.GetPropItem(type);

		spine.Play(type);
		count.text = string.Format("X{0}", item.buyNum);
		price.text = item.price; 

		title.text = string.Format(Language.GetText("UI.quickBuyProp.title"), PropertyUtils.PropertyName(type));
		content.text = string.Format(PropertyUtils.GetDescrbe4QuickBuy(type));
	}
	
	private void SetLoadingActive(bool value){
		loading.SetActive(value);

		price.gameObject.SetActive(!value);
		spine.gameObject.SetActive(!value);
		count.gameObject.SetActive(!value);
		title.gameObject.SetActive(!value);
		content.gameObject.SetActive(!value);
	}

	private void Hide(){
		BackInfo info = new BackInfo(name);
		EventCenter.Invoke("CloseWindow", info);
		
		StartCoroutine(popup.Hide(false));
	}

	private void OnBuy(){
		// Clicks are ignored while the spinner shows or before an item is set.
		if(loading.activeSelf || item == null){
			return;
		}
		Hide();

		TradeController.TradeGoods(item, Hide, "quick.buyProp");
	}
	
	private void OnBuySuccess(){
		Hide();
	}
}
