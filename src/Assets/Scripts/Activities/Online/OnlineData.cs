/*
 * Holds the online-reward activity data in one static OnlineData instance, which the static
 * properties read and write. Init creates that instance if needed and fetches "action/detail/".
 * When ret is 0, Parse builds the reward list, reads the user counters and posts an
 * ActivitiesUpdate event. Until then, and after CleanData drops the instance, the getters return
 * defaults: null list and time, 0 counts, endGain true and isDataBack false.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;

/// <summary>
/// 在线领奖数据结构
/// </summary>
public class OnlineReward
{
	public int index;
	public Sprite icon;
	public string type;
	public int num;

	/// <summary>
	/// Builds a one-key object from type and num: type "money" with num 500 gives {"money":500}.
	/// </summary>
	public JsonData json
	{
		get
		{
			var json = new JsonData();
			json.SetJsonType(JsonType.Object);
			json[type] = num;
			return json;
		}
	}
}

/// <summary>
/// 在线数据
/// </summary>
public class OnlineData
{
	private List<OnlineReward> datas;

	private int count;
	private int tili;
	
	private string time;

	public static JsonData rewardPHP;
	private bool mEndGain = true;

	private int rewardIndex = -1;

	static OnlineData onlindData = null;
	public static List<OnlineReward> data
	{
		get { return onlindData == null ? null : onlindData.datas; }
	}

	public static int leftCount
	{
		get { return onlindData == null ? 0 : onlindData.count; }
		set
		{
			if(onlindData == null)
				return;
			onlindData.count = value;
		}
	}

	public static int needTili
	{
		get { return onlindData == null ? 0 : onlindData.tili; }
		set
		{
			if(onlindData == null)
				return;
			onlindData.tili = value;
			// Setting needTili to 0 starts a refetch through Init.
			if(value == 0)
				Init();
		}
	}

	public static bool endGain
	{
		get { return onlindData == null ? true : onlindData.mEndGain; }
		set
		{
			if(onlindData == null)
				return;
			onlindData.mEndGain = value;
		}
	}

	public static string onlineTime
	{
		get { return onlindData == null ? null : onlindData.time; }
	}

	public static OnlineReward reward
	{
		// rewardIndex is 0-based: SetReward stores the server's index minus 1, and -1 means no
		// reward.
		get { return onlindData == null || onlindData.rewardIndex < 0 ? null : data[onlindData.rewardIndex]; }
	}

	public static bool isDataBack
	{
		get { return onlindData == null ? false : onlindData.datas != null; }
	}

	public static void SetReward(int index,JsonData json)
	{
		if (onlindData == null)
		{
			return;
		}
		onlindData.rewardIndex = index - 1;
		rewardPHP = json;
	}

	public static void Init()
	{
		if(onlindData == null)
		{
			onlindData = new OnlineData();
		}
		// An existing instance is reused, so a refetch replaces datas and the counters on the same
		// object.
		CoroutineProxy.Start(onlindData.init());
	}
	
	IEnumerator init()
	{
		var form = new WWWForm();
		form.AddField("id","olTime");
		var operation = HTTP.Submit("action/detail/",form);
		yield return operation;
		
		var json = operation.GetJsonData();
		// A missing ret reads as int.MinValue; any nonzero ret leaves datas, and with it
		// isDataBack, as they were.
		if(JsonUtils.GetInt(json,"ret",int.MinValue) != 0)
			yield break;

		datas = new List<OnlineReward>();
		json = JsonUtils.GetJson(json,"data");
		Parse(json);
	}
	
	void Parse(JsonData json)
	{
		var list = JsonUtils.GetJson(json,"rewardArr");
		var iconNames = JsonUtils.GetJson(json,"pic");
		// Each key of rewardArr is a numeric index, and the same key looks up the icon name in
		// pic.
		foreach (string id in list.Keys)
		{
			var data = new OnlineReward();
			data.index = Convert.ToInt32(id);
			
			string str = JsonUtils.GetString(iconNames,id,string.Empty);
			data.icon = Global.assets.shopAssets.GetSprite(str);
			
			str = JsonUtils.GetString(list,id,string.Empty);
			var gift = str.Split(',');
			// A value with three comma fields takes type and num from the last two ("x,money,500"
			// gives money and 500); any other value takes them from the first two.
			if(gift.Length == 3)
			{
				data.type = gift[1];
				data.num = Convert.ToInt32(gift[2]);
			}
			else
			{
				data.type = gift[0];
				data.num = Convert.ToInt32(gift[1]);
			}

			datas.Add(data);
		}
		
		json = JsonUtils.GetJson(json,"userData");
		// leftCount goes through the static setter, which writes to the singleton this method runs
		// on.
		leftCount = JsonUtils.GetInt(json,"leftCount",0);
		tili = JsonUtils.GetInt(json,"needTili",0);
		mEndGain = JsonUtils.GetInt(json,"todayEnd",0) == 1;

		EventCenter.Invoke("ActivitiesUpdate",Utils.Hash(
			"id","olTime",
			"notice",leftCount > 0,
			"done",false
			));
	}

	public static IEnumerator SetContent(JsonData json)
	{
		// Waits one frame at a time until Init has created the instance, then stores
		// "actStart-actEnd" as onlineTime.
		while (onlindData == null)
		{
			yield return 0;
		}
		onlindData.time = string.Format("{0}-{1}",
		                                JsonUtils.GetString(json,"actStart",string.Empty),
		                                JsonUtils.GetString(json,"actEnd",string.Empty));
	}

	/// <summary>
	/// 清理
	/// </summary>
	public static void CleanData()
	{
		onlindData = null;
	}
}
