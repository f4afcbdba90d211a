/*
 * Holds the shop catalogue as a lazily created singleton. Init asks the server which payment
 * channels exist, and an android or ios entry triggers a fetch of the platform's product list,
 * which is parsed into ShopListItem objects. Items are stored three ways: tab lists in datas,
 * diamond lists split into shown and hidden under the official key, and a pid lookup shared by all
 * lists. On Oasis builds without the SDK, the native store is then asked for localized prices,
 * which arrive through the ProductInfoBack event and overwrite item prices. IsDataBack reports
 * readiness, and the static getters fall back to empty results when data is absent; Logout drops
 * the instance so the next access starts empty.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;

public class PaymentData {
	/// <summary>
	/// Key for the server-driven lists inside diamonds, and the default payType that IsDataBack
	/// treats specially.
	/// </summary>
	private const string official = "official";

	/// <summary>
	/// Becomes true when Load finishes without a store query, or when ChangeValue has applied store
	/// prices.
	/// </summary>
	bool isOfficialBack;
	/// <summary>
	/// Per pay type, diamond items split by propShowType: show holds the list's diamond array and
	/// hiden holds diamond items from the other array. A present key with a null value marks a load
	/// that has started but not finished.
	/// </summary>
	Dictionary<string, Dictionary<propShowType, List<ShopListItem>>> diamonds;
	/// <summary>
	/// Tab name to items, built from every non-empty array key of the list except other; the other
	/// key holds the non-diamond items from the other array.
	/// </summary>
	Dictionary<string, List<ShopListItem>> datas;
	/// <summary>
	/// pid to item across every list. BuildListItem keeps the first item seen for a pid while
	/// ResolutionOtherList overwrites it, and ChangeValue's price updates reach only the instance
	/// stored here.
	/// </summary>
	Dictionary<string, ShopListItem> items;
	/// <summary>
	/// Seconds to wait before the next delayed retry; RetryDelay raises it by one each time and
	/// nothing resets it within an instance.
	/// </summary>
	int delay = 1;

	static PaymentData _paymentData;

	private PaymentData(){
		// The finalizer removes these same two listeners.
		EventCenter.AddListener("ProductInfoBack", OnOfficialInfoBack);
		EventCenter.AddListener("Logout", OnLogout);
		diamonds = new Dictionary<string, Dictionary<propShowType, List<ShopListItem>>>();
		datas = new Dictionary<string, List<ShopListItem>>();
		items = new Dictionary<string, ShopListItem>();
	}

	static PaymentData paymentData{
		get {
			if(_paymentData == null){
				_paymentData = new PaymentData();
			}
			return _paymentData;
		}
	}

	/// <summary>
	/// Loading starts only here, so before Init the getters return empty lists or null and
	/// IsDataBack returns false.
	/// </summary>
	public static void Init(){
		paymentData.LoadList();
	}

	~PaymentData(){
		EventCenter.RemoveListener("ProductInfoBack", OnOfficialInfoBack);
		EventCenter.RemoveListener("Logout", OnLogout);
	}

	void OnLogout(object obj){
		// Only clears the static reference; the next static call constructs a fresh instance whose
		// data stays empty until Init runs again.
		_paymentData = null;
	}

	void LoadList(){
		WWWForm form = new WWWForm();
		form.AddField("subscriberId", Global.userData.subscriberId);
		HTTP.Submit("paycenter/get/", form, new HTTPCallback((JsonData json) => {
			// A non-zero or missing ret resubmits the same request at once.
			if(JsonUtils.GetInt(json, "ret", int.MinValue) != 0){
				LoadList();
				return;
			}

			json = json["list"];
			foreach(JsonData entry in JsonUtils.ToArray(json)){
				string type = JsonUtils.GetString(entry, "type", string.Empty);
				if(string.IsNullOrEmpty(type)){
					continue;
				}
				// Storing null marks the official data as loading, which keeps ChangeValue
				// waiting; the fetch starts once for each matching entry.
				if(type.Equals("android") || type.Equals("ios")){
					diamonds[official] = null;
					LoadOfficial();
				}
			}
		}));
	}

	void LoadOfficial(){
		// Only Oasis and Tencent fetch a list; on other platforms diamonds[official] stays null
		// and isOfficialBack stays false.
		switch(Global.platform){
		case Platform.Oasis:
		case Platform.Tencent:
			Load("paycenter/list/");
			break;
		default:
			break;
		}
	}

	void Load(string url){
		WWWForm form = new WWWForm();
		HTTP.Submit(url, form, new HTTPCallback((JsonData json) => {
			if(JsonUtils.GetInt(json, "ret", int.MinValue) != 0){
				// A failed load retries after a growing delay while playing, immediately while
				// loading, and not at all in any other game status.
				if(Global.gameStatus == GameStatus.Playing){
					CoroutineProxy.Start(RetryDelay(url));
				}
				else if(Global.gameStatus == GameStatus.Loading){
					Load(url);
				}
				return;
			}

			JsonData list = JsonUtils.GetJson(json, "list");
			// Order matters: diamonds[official] and datas must be replaced first, because
			// ResolutionOtherList adds hidden diamonds into diamonds[official] and writes
			// datas["other"].
			diamonds[official] = ResolutionDiamonds(list);
			datas = Resolution(list);
			ResolutionOtherList(official, JsonUtils.GetArray(list, "other"));

			// Oasis records the adjust currency and marks data ready only with the SDK or in the
			// editor; Tencent or the editor marks it ready at once. Any other case continues to
			// the store price query.
			if(Global.platform == Platform.Oasis){
				AdjustDelegate.currency = JsonUtils.GetString(list, "adjustCurrency", string.Empty);
				if(Config.UseOasisSDK || Utils.IsUnityEditor()){
					isOfficialBack = true;
					return;
				}
			}
			else if(Global.platform == Platform.Tencent || Utils.IsUnityEditor()){
				isOfficialBack = true;
				return;
			}

			// The native query is sent only for Oasis on Android or iPhone, and readiness then
			// waits for ProductInfoBack.
			string[] param = GetOfficialParam();
			if(param.Length > 0){
				if(Global.platform == Platform.Oasis){
					if(Utils.IsAndroid()){
						AndroidNative.QueryProductInfo(param);
					}
					else if(Utils.IsIPhone()){
						IOSNative.QueryProductInfo(param);
					}
				}
			}
			else{
				Debug.LogError("Official Param is empty.");
			}
		}));
	}

	IEnumerator RetryDelay(string url){
		// With a shop window open the retry runs next frame; otherwise it waits delay seconds, so
		// successive failures wait 1, then 2, then 3 seconds.
		if(UIShop.active || UIQuickPayment.isActive){
			yield return 0;
		}
		else{
			yield return new WaitForSeconds(delay++);
		}
		Load(url);
	}

	void OnOfficialInfoBack(object obj){
		JsonData data = (JsonData)obj;
		CoroutineProxy.Start(ChangeValue(data));
	}

	IEnumerator ChangeValue(JsonData data){
		// Waits until Load has stored the diamond lists, so that items holds the pids even if the
		// store reply arrives first.
		while(!diamonds.ContainsKey(official) || diamonds[official] == null){
			yield return 0;
		}

		foreach(JsonData json in JsonUtils.ToArray(data)){
			// Android replies use sku and price, other platforms productIdentifier and
			// localizedPrice; a reply without a price keeps the server's price.
			string pid = JsonUtils.GetString(json, Utils.IsAndroid() ? "sku" : "productIdentifier", string.Empty);
			if(string.IsNullOrEmpty(pid) || !items.ContainsKey(pid)){
				Debug.LogError("Unknow product:" + pid);
			}
			else{
				ShopListItem item = items[pid];
				item.price = JsonUtils.GetString(json, Utils.IsAndroid() ? "price" : "localizedPrice", item.price);
			}
		}
		isOfficialBack = true;
	}

	Dictionary<propShowType, List<ShopListItem>> ResolutionDiamonds(JsonData data){
		Dictionary<propShowType, List<ShopListItem>> result = new Dictionary<propShowType, List<ShopListItem>>();
		result[propShowType.show] = BuildListItem(JsonUtils.GetArray(data, "diamond"));
		return result;
	}

	Dictionary<string, List<ShopListItem>> Resolution(JsonData data){
		Dictionary<string, List<ShopListItem>> result = new Dictionary<string, List<ShopListItem>>();
		if(data.Count <= 0){
			return result;
		}

		foreach(string key in data.Keys){
			// Skips the empty key, other, and any key whose value is not a non-empty array, so no
			// tab maps to an empty list.
			if(key.Equals(string.Empty) || key.Equals("other") || !data[key].IsArray || data[key].Count <= 0){
				continue;
			}
			result[key] = BuildListItem(JsonUtils.GetArray(data, key));
		}
		return result;
	}

	List<ShopListItem> BuildListItem(JsonData[] data){
		List<ShopListItem> list = new List<ShopListItem>();
		if(data == null || data.Length <= 0){
			return list;
		}

		for(int i = 0; i < data.Length; ++i){
			ShopListItem item = new ShopListItem(data[i]);
			list.Add(item);
			if(!items.ContainsKey(item.pid)){
				items.Add(item.pid, item);
			}
		}
		return list;
	}

	void ResolutionOtherList(string payType, JsonData[] data){
		// Replaced on every call, even when the array is missing, so GetOfficialParam can always
		// read datas["other"].
		datas["other"] = new List<ShopListItem>();
		if(data == null || data.Length <= 0){
			return;
		}

		for(int i = 0; i < data.Length; ++i){
			ShopListItem item = new ShopListItem(data[i]);
			items[item.pid] = item;
			if(item.buyType == ShopType.Diamond){
				// The hidden list is created on the first diamond found in other.
				if(!diamonds[payType].ContainsKey(propShowType.hiden)){
					diamonds[payType][propShowType.hiden] = new List<ShopListItem>();
				}
				diamonds[payType][propShowType.hiden].Add(item);
			}
			else{
				datas["other"].Add(item);
			}
		}
	}

	/// <summary>
	/// Collects the pids of every diamond item, shown or hidden, via items, plus the first-pay
	/// items from the other list.
	/// </summary>
	string[] GetOfficialParam(){
		List<string> pids = new List<string>();
		foreach(ShopListItem item in items.Values){
			if(item.buyType == ShopType.Diamond){
				pids.Add(item.pid);
			}
		}
		foreach(ShopListItem item in datas["other"]){
			if(item.buyType == ShopType.FirstPay){
				pids.Add(item.pid);
			}
		}
		return pids.ToArray();
	}

	public static List<ShopListItem> GetItemList(string type){
		// Returns only the shown diamonds; hidden ones are reachable through GetItemByPid.
		if(type.Equals("diamond")){
			if(paymentData.diamonds == null || !paymentData.diamonds.ContainsKey(official)
				|| paymentData.diamonds[official] == null
				|| !paymentData.diamonds[official].ContainsKey(propShowType.show)
				|| paymentData.diamonds[official][propShowType.show] == null){
				return new List<ShopListItem>();
			}
			return paymentData.diamonds[official][propShowType.show];
		}

		if(paymentData.datas == null || !paymentData.datas.ContainsKey(type)){
			return new List<ShopListItem>();
		}
		List<ShopListItem> list = paymentData.datas[type];
		if(list == null){
			list = new List<ShopListItem>();
		}
		return list;
	}

	public static ShopListItem GetWanted(){
		if(paymentData.items == null){
			return null;
		}
		foreach(ShopListItem item in paymentData.items.Values){
			if(item.buyType == ShopType.Wanted){
				return item;
			}
		}
		return null;
	}

	public static ShopListItem GetItemByPid(string pid){
		ShopListItem item = null;
		paymentData.items.TryGetValue(pid, out item);
		return item;
	}

	public static ShopListItem GetVIP(string payType = official){
		foreach(ShopListItem item in GetItemList("item")){
			if(item.buyType == ShopType.Prop && item.subItem.Equals("vip")){
				return item;
			}
		}
		return null;
	}

	public static ShopListItem GetSpeaker(string payType = official){
		foreach(ShopListItem item in GetItemList("item")){
			if(item.buyType == ShopType.Prop && item.subItem.Equals("speaker")){
				return item;
			}
		}
		return null;
	}

	/// <summary>
	/// Matches subItem exactly and returns the first match in the item tab's order.
	/// </summary>
	public static ShopListItem GetPropItem(string propType, string payType = official){
		foreach(ShopListItem item in GetItemList("item")){
			if(item.subItem.Equals(propType)){
				return item;
			}
		}
		return null;
	}

	public static ShopListItem[] GetPropItems(string propType, string payType = official){
		List<ShopListItem> list = new List<ShopListItem>();
		foreach(ShopListItem item in GetItemList("item")){
			// An item matches by its own subItem or by carrying the prop inside its buyItems.
			if(item.subItem == propType || (item.buyItems != null && item.buyItems.ContainsKey(propType))){
				list.Add(item);
			}
		}
		list.Sort(SortPropItem);
		return list.ToArray();
	}

	/// <summary>
	/// Items with more than one buyItems entry go last, and the rest ascend by buyNum; buyNum 10, a
	/// two-entry package and buyNum 5 sort as 5, 10, package.
	/// </summary>
	static int SortPropItem(ShopListItem item1, ShopListItem item2){
		if(item1.buyItems != null && item1.buyItems.Count > 1){
			return (item2.buyItems != null && item2.buyItems.Count > 1) ? 0 : 1;
		}
		if(item2.buyItems != null && item2.buyItems.Count > 1){
			return -1;
		}
		if(item2.buyNum > item1.buyNum){
			return -1;
		}
		return item1.buyNum > item2.buyNum ? 1 : 0;
	}

	public static ShopListItem GetItemByMoney4QuickPay(long money){
		// The shortfall between the requested amount and the user's money.
		long need = money - Global.userData.money;
		ShopListItem needItem = null;
		foreach(ShopListItem item in GetItemList("money")){
			// The effective amount multiplies buyNum by quickDis if it is above 1, else by dis if
			// it is above 1, else by 1; buyNum 100 with quickDis 1.5 gives 150.
			long itemNum = Mathf.RoundToInt(item.buyNum * (item.quickDis > 1f ? item.quickDis : item.dis > 1f ? item.dis : 1f));
			if(itemNum == need){
				return item;
			}
			needItem = Despose4GetItem(need, needItem, item, itemNum);
		}
		return needItem;
	}

	/// <summary>
	/// Keeps the candidate closest to covering need: one below need is replaced by any larger
	/// amount, one above need by a smaller amount still above need. With need 120 and amounts 100,
	/// 150, 200 in that order, 150 replaces 100 and 200 does not replace 150.
	/// </summary>
	static ShopListItem Despose4GetItem(long need, ShopListItem needItem, ShopListItem item, long itemNum){
		if(needItem == null){
			needItem = item;
		}
		long needNum = Mathf.RoundToInt(needItem.buyNum * (needItem.quickDis > 1f ? needItem.quickDis : needItem.dis > 1f ? needItem.dis : 1f));
		if(needNum < need && needNum < itemNum){
			needItem = item;
		}
		if(needNum > need && needNum > itemNum && itemNum > need){
			needItem = item;
		}
		return needItem;
	}

	public static ShopListItem GetItemByTili(){
		ShopListItem lower = null;
		ShopListItem upper = null;
		foreach(ShopListItem item in GetItemList("tili")){
			// An exact match wins at once; otherwise the nearest buyNum below and above are
			// tracked.
			if(item.buyNum == Global.userData.buyNum){
				return item;
			}
			if(item.buyNum < Global.userData.buyNum){
				if(lower == null || item.buyNum > lower.buyNum){
					lower = item;
				}
			}
			if(item.buyNum > Global.userData.buyNum){
				if(upper == null || item.buyNum < upper.buyNum){
					upper = item;
				}
			}
		}

		if(lower == null && upper == null){
			return null;
		}
		if(lower == null){
			return upper;
		}
		if(upper == null){
			return lower;
		}
		// Equal distances pick the upper item: a user buyNum of 10 between items of 8 and 12
		// returns 12.
		return Mathf.Abs(Global.userData.buyNum - lower.buyNum) < Mathf.Abs(Global.userData.buyNum - upper.buyNum) ? lower : upper;
	}

	public static ShopListItem GetItemByDiamond4Quick(int need){
		if(!IsDataBack(official)){
			return null;
		}
		List<ShopListItem> list = GetItemList("diamond");
		ShopListItem last = null;
		foreach(ShopListItem item in list){
			last = item;
			// Applies quickDis without the above-1 check used elsewhere. Relies on server list
			// order: with need 250 and items of 100 and 300 at multiplier 1, it returns 300, and
			// if no item reaches need it returns the last.
			if(Mathf.RoundToInt(item.buyNum * item.quickDis) >= need){
				return item;
			}
		}
		return last;
	}

	public static bool IsDataBack(string payType = official){
		if(payType.Equals(official)){
			return paymentData.isOfficialBack;
		}
		// Other pay types count as ready once datas holds a non-null list under that key.
		return paymentData.datas.ContainsKey(payType) && paymentData.datas[payType] != null;
	}

	/// <summary>
	/// A num of 0 means use the item's buyNum. Package items give one formatted line per buyItems
	/// entry joined by newlines, and unlisted types give null.
	/// </summary>
	public static string GetItemDesc(ShopListItem item, long num = 0){
		if(num == 0){
			num = item.buyNum;
		}
		switch(item.buyType){
		case ShopType.Money:
		case ShopType.Energy:
		case ShopType.Diamond:
			return Utils.FormatNum(num);
		case ShopType.Wanted:
		case ShopType.Prop:
			return string.Format(PropertyUtils.PropertyName4Shop(item.subItem), num);
		case ShopType.Package:
			if(item.buyItems != null){
				List<string> lines = new List<string>();
				foreach(string key in item.buyItems.Keys){
					lines.Add(string.Format(PropertyUtils.PropertyName4Shop(key), item.buyItems[key]));
				}
				return string.Join("\n", lines.ToArray());
			}
			return string.Empty;
		default:
			return null;
		}
	}

	/// <summary>
	/// Uses the same multiplier rule as the quick-pay search. The result is at least 1 when any
	/// item exists and 0 when items is empty.
	/// </summary>
	public static float GetMaxShopDiscount(){
		float discount = 1f;
		float max = 0f;
		foreach(ShopListItem item in paymentData.items.Values){
			discount = item.quickDis > 1f ? item.quickDis : item.dis > 1f ? item.dis : 1f;
			if(discount > max){
				max = discount;
			}
		}
		return max;
	}
}
