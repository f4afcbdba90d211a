/*
 * Maps property names to shop icon IDs and to localized text. Each text helper prefixes the name
 * with a fixed Language key. GetText(JsonData) combines several rewards into one localized
 * sentence.
 */
using LitJson;
using System.Collections.Generic;
using UnityEngine;

public class PropertyUtils : MonoBehaviour{
	public static Sprite GetSprite(string propName){
		var imageId = GetImageId(propName);
		// Returns null until Global.assets and its shopAssets are loaded.
		if(Global.assets != null && Global.assets.shopAssets != null){
			return Global.assets.shopAssets.GetSprite(imageId.ToString());
		}

		return null;
	}
	
	//brief 道具对应的图标ID,参见Depend/IAPIcon
	private static int GetImageId(string propName){
		// Any unlisted name returns 0. GetText(JsonData) uses that 0 to skip keys.
		switch(propName){
			case PropertyNames.Wanted: return 201;
			case PropertyNames.Heart: return 202;
			case PropertyNames.Fish: return 203;
			case PropertyNames.Vip: return 204;
			case PropertyNames.Speaker: return 205;
			case PropertyNames.Summon: return 206;
			case PropertyNames.Shell: return 207;
			case PropertyNames.Energy: return 199;
			case PropertyNames.Money: return 1;
			case PropertyNames.Diamond: return 301;
		}

		return 0;
	}
	#region 道具对应的显示信息
	//brief 商城提示信息
	public static string PropertyName4Shop(string propName){
		return Language.GetText("UI.shop.name."+propName);
	}

	//brief 推送信息
	public static string PropertyName(string propName){
		return Language.GetText("PropName."+propName);
	}

	public static string GetText(JsonData json){
		if(json == null) return string.Empty;

		List<string> list = new List<string>();
		// For example, {"heart":2,"gold":5}: "gold" maps to 0 and is skipped, and "heart" is
		// formatted with 2. The remaining texts are joined with the localized "and".
		foreach(string key in json.Keys){
			if(GetImageId(key)==0) continue;

			// A missing or unreadable value counts as 0.
			int value = JsonUtils.GetInt(json,key,0);
			var text = AnalysisText(key,value);
			if(!string.IsNullOrEmpty(text))
				list.Add(text);
		}

		return string.Join(Language.GetText("UI.actionBonus.and"),list.ToArray());
	}

	//brief 战斗获得（收获礼物）
	public static string GetText(string propName,int value)
	{
		var msg = AnalysisText(propName, value);
		return msg;
	}

	//brief 支付中获得道具
	private static string AnalysisText(string propName,int value){
		// The localized text supplies the format string; value fills its {0}.
		var text = string.Format(Language.GetText("UI.actionBonus."+propName), value);
		return text;
	}

	//brief 描述文字（商城/支付中上方的说明）
	public static string GetDescribe4Pay(string propName){
		return Language.GetText("UI.actionBonusExplain."+propName);
	}

	//brief 音符不足时的快捷购买购买描述
	public static string GetDescrbe4QuickBuy(string propName){
		// Only Shell uses a quick-buy key; every other name shares the pay description key.
		if(propName == PropertyNames.Shell){
			return Language.GetText("UI.quickBuy."+propName);
		}
		return Language.GetText("UI.actionBonusExplain."+propName);
	}

	//brief 商城中打折商品的描述信息
	public static string GetDescribe4Shop(string propName){
		return Language.GetText("UI.shop.desc."+propName);
	}
	#endregion

	private static Dictionary<string,int> imageIdCache;
}
