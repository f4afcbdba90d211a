/*
 * Describes one purchasable shop entry built from a server JSON object, with the fields read
 * depending on buyType. Money, Energy and Diamond read a plain buyNum; Wanted and Prop take the
 * first key and count of buyItem; FirstPay and Package copy the whole buyItem object into
 * buyItems; sale comes from flag clamped to 0..2.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;

public class ShopListItem {
	//--------data---------
	public string subItem = string.Empty;
	public string image;
	public ShopType buyType;
	public int buyNum;
	public long buyMoney;
	public int buyTili;
	public string srcPrice;

	/// <summary>
	/// Stays null unless the type is FirstPay or Package and buyItem is an object rather than an
	/// array.
	/// </summary>
	public Dictionary<string, int> buyItems;

	public string pid;
	public string price;
	/// <summary>
	/// Both discounts default to 1 when absent; PaymentData mostly applies them only when above 1.
	/// </summary>
	public float dis;
	public float quickDis;
	public saleType sale;		//是否为热卖特价等
	public double adjustAmount;

	public ShopListItem(){}
	
	public ShopListItem(JsonData json){
		pid = JsonUtils.GetString(json, "pid", string.Empty);
		buyType = (ShopType)JsonUtils.GetInt(json, "buyType", 0);
		price = JsonUtils.GetString(json, "price", string.Empty);
		image = JsonUtils.GetString(json, "image", string.Empty);
		dis = JsonUtils.GetFloat(json, "dis", 1f);
		quickDis = JsonUtils.GetFloat(json, "quickDis", 1f);
		adjustAmount = JsonUtils.GetDouble(json, "adPrice", 0);
		
		JsonData buyItemJson = JsonUtils.GetJson(json, "buyItem");
		switch(buyType)
		{
		case ShopType.Money:
		case ShopType.Energy:
		case ShopType.Diamond:
			buyNum = JsonUtils.GetInt(json, "buyNum", 0);
			break;
		case ShopType.Wanted/* bounty */:
			if(buyItemJson != null)
			{
				foreach(string key in buyItemJson.Keys)
				{
					subItem = key;
					buyNum = JsonUtils.GetInt(buyItemJson, key, 0);
					break;
				}
			}
			break;
		case ShopType.FirstPay:
			buyMoney = JsonUtils.GetLong(json, "buyMoney", 0);
			buyTili = JsonUtils.GetInt(json, "buyTili", 0);
			srcPrice = JsonUtils.GetString(json, "srcPrice", string.Empty);

			if(buyItemJson != null && buyItemJson.GetJsonType() != JsonType.Array)
			{
				buyItems = new Dictionary<string, int>();
				foreach(string key in buyItemJson.Keys)
				{
					buyItems.Add(key, JsonUtils.GetInt(buyItemJson, key, 0));
				}
			}
			break;
		case ShopType.Prop: // props
			if(buyItemJson != null)
			{
				foreach(string key in buyItemJson.Keys)
				{
					subItem = key;
					buyNum = JsonUtils.GetInt(buyItemJson, key, 0);
					break;
				}
			}
			break;
		case ShopType.Package: // package
			// Falls back to fish_heart when the package name is absent.
			subItem = JsonUtils.GetString(json, "package", "fish_heart");
			if(buyItemJson != null && buyItemJson.GetJsonType() != JsonType.Array) {
				buyItems = new Dictionary<string, int>();
				foreach(string key in buyItemJson.Keys)
				{
					buyItems.Add(key, JsonUtils.GetInt(buyItemJson, key, 0));
				}
			}
			break;		
		default:
			break;
		}

		sale = (saleType) Mathf.Clamp(JsonUtils.GetInt(json, "flag", 0), 0, 2);
	}
}
