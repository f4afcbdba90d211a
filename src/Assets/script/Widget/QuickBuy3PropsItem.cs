/*
 * One slot of the three-pack popup; it shows an item and, when clicked, buys it through
 * TradeController with the shared DiamondNotEnough callback.
 */
using UnityEngine;
using UnityEngine.UI;

public class QuickBuy3PropsItem : MonoBehaviour {
	/// <summary>
	/// Set by QuickBuy3Props.ShowInternal and shared by every slot.
	/// </summary>
	public static System.Action DiamondNotEnough;
	public Image icon;
	public Text description;
	public Text price;
	public Button button;

	ShopListItem mData;

	void Awake() {
		button.onClick.AddListener(OnBuy);
	}

	void OnBuy() {
		if(mData != null) {
			TradeController.TradeGoods(mData, DiamondNotEnough, "quick.buyProp");
		}
	}

	public ShopListItem data {
		set {
			// Reassigning the same non-null item skips the refresh; null always clears and hides
			// the slot.
			if(mData == value && value != null) {
				return;
			}
			mData = value;
			if(mData != null) {
				icon.sprite = Global.assets.shopAssets.GetSprite(mData.image);
				icon.SetNativeSize();
				description.text = PaymentData.GetItemDesc(mData);
				price.text = mData.price;
			}
			else {
				icon.sprite = null;
				description.text = string.Empty;
				price.text = string.Empty;
			}
			gameObject.SetActive(mData != null);
		}
	}
}
