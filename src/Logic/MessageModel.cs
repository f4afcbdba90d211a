/*
 * Fetches the message-center list from the server, turns each JSON entry into a Hashtable of
 * display fields, and keeps the result in the public datas list that UIMessage reads. Either
 * request coroutine first sets datas to null, then replaces it with a list only when the reply has
 * ret 0, so null afterwards means the request failed. ParseData picks extra fields by numeric type
 * and counts system reward entries in SystemRewardCount. Changes to that count and to
 * noticeVisible raise UpdateNoticeNum. Logout drops the shared model and resets its state.
 */
using System.Collections;
using System.Collections.Generic;
using LitJson;
using UnityEngine;

public class MessageModel
{
	/// <summary>
	/// Null before any request and after a failed one; an empty list means the request succeeded
	/// with no messages.
	/// </summary>
	public List<Hashtable> datas;

	/// <summary>
	/// True while ReqeustData is in flight; callers such as UIMessage.ShowInternal poll it to wait
	/// for the result.
	/// </summary>
	public bool requesting;

	/// <summary>
	/// Set once the popup has been shown; RequestDataAuto skips parsing while it is true, leaving
	/// an empty list.
	/// </summary>
	public bool opened;

	private bool mNoticeVisible;

	/// <summary>
	/// Number of parsed entries of types 101, 102, 103, 104, 106 and 1001; ParseData recounts it
	/// from zero.
	/// </summary>
	public int SystemRewardCount;

	public MessageModel()
	{
		// The model registers these listeners itself, so each new instance built through
		// UIMessage.model registers again.
		EventCenter.AddListener("OnlineLoss", OnLoss);
		EventCenter.AddListener("Logout", OnLogOut);
	}

	/// <summary>
	/// Sends the request with type "auto", used by the login check. It does not touch the
	/// requesting flag, so it does not block ReqeustData or wait for it.
	/// </summary>
	public IEnumerator RequestDataAuto()
	{
		datas = null;
		WWWForm form = new WWWForm();
		form.AddField("type", "auto");
		HTTPOperation operation = HTTP.Submit("msgcenter/get/", form);
		yield return operation;
		JsonData json = operation.GetJsonData();
		// A missing ret reads as int.MinValue, so it counts as failure and datas stays null.
		if (JsonUtils.GetInt(json, "ret", int.MinValue) == 0)
		{
			datas = new List<Hashtable>();
			JsonData data = JsonUtils.GetJson(json, "data");
			// When the popup was already opened, datas stays an empty list; LoginCheck then sees
			// zero entries and shows nothing.
			if (data != null && data.IsArray && data.Count > 0 && !opened)
			{
				ParseData(data);
			}
		}
	}

	/// <summary>
	/// When a request is already running, this waits for it to finish and returns without sending
	/// another, so the caller reads the datas that request produced.
	/// </summary>
	public IEnumerator ReqeustData()
	{
		if (requesting)
		{
			while (requesting)
			{
				yield return 0;
			}
			yield break;
		}
		requesting = true;
		datas = null;
		WWWForm form = new WWWForm();
		HTTPOperation operation = HTTP.Submit("msgcenter/get/", form);
		yield return operation;
		JsonData json = operation.GetJsonData();
		if (JsonUtils.GetInt(json, "ret", int.MinValue) == 0)
		{
			datas = new List<Hashtable>();
			JsonData data = JsonUtils.GetJson(json, "data");
			if (data != null && data.IsArray && data.Count > 0)
			{
				ParseData(data);
			}
		}
		// Only reached after the response is handled, so pollers resume only once datas holds its
		// final value.
		requesting = false;
	}

	/// <summary>
	/// Builds one Hashtable per array entry. Common fields are set first and type branches then add
	/// to them or override them. UpdateNoticeNum is raised once before the loop and again after
	/// each entry, so listeners see the count grow.
	/// </summary>
	private void ParseData(JsonData jsonData)
	{
		SystemRewardCount = 0;
		EventCenter.Invoke("UpdateNoticeNum");
		for (int i = 0; i < jsonData.Count; i++)
		{
			Hashtable data = new Hashtable();
			JsonData json = jsonData[i];
			int type = JsonUtils.GetInt(json, "type", 0);
			data["type"] = type;
			data["name"] = Utils.ConvertText(JsonUtils.GetString(json, "name", string.Empty));
			// The server time is a number of seconds, shown as a relative minute, hour or day
			// label.
			data["time"] = FormatTime(JsonUtils.GetInt(json, "time"));
			data["iconKey"] = GetIconKey(type);
			data["msg"] = GetMessage(type, json);
			data["star"] = JsonUtils.GetInt(json, "star");
			data["friend"] = JsonUtils.GetInt(json, "friSrc");
			// cur_pic defaults to 1. A nonzero value picks a local "head/N" sprite key, and 0
			// falls back to the fbpic string. Several type branches below overwrite head.
			int curPic = JsonUtils.GetInt(json, "cur_pic", 1);
			if (curPic != 0)
			{
				data["head"] = "head/" + curPic;
			}
			else
			{
				data["head"] = JsonUtils.GetString(json, "fbpic");
			}
			data["wanted"] = JsonUtils.GetInt(json, "tj", 0);
			data["uid"] = JsonUtils.GetString(json, "uid", string.Empty);
			// System reward types use a fixed head and name where set, and each of them increments
			// SystemRewardCount.
			if (type == 101)
			{
				data["id"] = JsonUtils.GetString(json, "id", string.Empty);
				data["uid"] = JsonUtils.GetString(json, "uid", string.Empty);
				data["count"] = JsonUtils.GetInt(json, "count", 0);
				data["tili"] = JsonUtils.GetInt(json, "tili", 0);
				SystemRewardCount++;
			}
			else if (type == 102)
			{
				data["id"] = JsonUtils.GetString(json, "id", string.Empty);
				data["money"] = JsonUtils.GetInt(json, "money", 0);
				data["tili"] = JsonUtils.GetInt(json, "tili", 0);
				data["heart"] = JsonUtils.GetInt(json, "heart", 0);
				data["fish"] = JsonUtils.GetInt(json, "fish", 0);
				data["vip"] = JsonUtils.GetInt(json, "vip", 0);
				data["speaker"] = JsonUtils.GetInt(json, "speaker", 0);
				data["diamond"] = JsonUtils.GetInt(json, "diamond");
				data["name"] = Language.GetText("UI.FreeSpins.Boom");
				data["head"] = "head/27";
				SystemRewardCount++;
			}
			else if (type == 103)
			{
				data["id"] = JsonUtils.GetString(json, "id", string.Empty);
				data["name"] = Language.GetText("UI.FreeSpins.Boom");
				data["head"] = "head/27";
				SystemRewardCount++;
			}
			else if (type == 104)
			{
				data["id"] = JsonUtils.GetString(json, "id", string.Empty);
				data["name"] = Utils.ConvertText(JsonUtils.GetString(json, "name", string.Empty));
				data["head"] = "head/27";
				SystemRewardCount++;
			}
			else if (type == 106)
			{
				data["id"] = JsonUtils.GetString(json, "id", string.Empty);
				data["title"] = JsonUtils.GetString(json, "title", string.Empty);
				// The head becomes a full CDN path built from the img file name instead of a local
				// sprite key.
				data["head"] = Global.CdnUrl + "img/notice/" + JsonUtils.GetString(json, "img", string.Empty);
				data["reward"] = JsonUtils.GetString(json, "reward", string.Empty);
				SystemRewardCount++;
			}
			else if (type == 1)
			{
				data["attackCount"] = JsonUtils.GetInt(json, "attackCount");
				data["uidCount"] = JsonUtils.GetInt(json, "uidCount");
			}
			else if (type == 2)
			{
				data["buidingId"] = JsonUtils.GetInt(json, "buidingId");
				data["sub_msg"] = AddSubMsg(JsonUtils.GetJson(json, "content"));
			}
			else if (type == 3)
			{
				data["buidingId"] = JsonUtils.GetInt(json, "buidingId");
				data["sub_msg"] = AddSubMsg(JsonUtils.GetJson(json, "content"));
			}
			else if (type == 4)
			{
				data["buidingId"] = JsonUtils.GetInt(json, "buidingId");
				data["sub_msg"] = AddSubMsg(JsonUtils.GetJson(json, "content"));
			}
			else if (type == 5)
			{
				data["name"] = Utils.ConvertText(JsonUtils.GetString(json, "name", string.Empty));
				data["stealMoney"] = JsonUtils.GetInt(json, "stealMoney");
				data["tjType"] = JsonUtils.GetString(json, "tjType", string.Empty);
				data["uid"] = JsonUtils.GetString(json, "uid", string.Empty);
				data["sub_msg"] = AddSubMsg(JsonUtils.GetJson(json, "content"));
			}
			else if (type == 6)
			{
				// Type 6 keeps its title and image inside a nested msg object instead of at the
				// top level.
				JsonData msgJson = JsonUtils.GetJson(json, "msg");
				data["title"] = JsonUtils.GetString(msgJson, "title", string.Empty);
				data["head"] = Global.CdnUrl + "img/notice/" + JsonUtils.GetString(msgJson, "img", string.Empty);
			}
			else if (type == 7)
			{
				// Here tjType is an int read from a nested object, while type 5 stores it as a
				// string.
				data["tjType"] = JsonUtils.GetInt(JsonUtils.GetJson(json, "tjType"), "beitongji");
				data["uid"] = JsonUtils.GetString(json, "uid", string.Empty);
			}
			else if (type == 8)
			{
				data["tName"] = JsonUtils.GetString(json, "tName", string.Empty);
				data["money"] = JsonUtils.GetInt(json, "money");
				data["tTime"] = JsonUtils.GetString(json, "tTime", string.Empty);
			}
			else if (type == 9)
			{
				data["tName"] = JsonUtils.GetString(json, "tName", string.Empty);
				data["reward"] = JsonUtils.GetJson(JsonUtils.GetJson(json, "reward"), "money");
			}
			else if (type == 10)
			{
				// Type 10 shows the current player's own name, head and stars, not the sender's.
				data["name"] = Global.userData.nick;
				data["head"] = Global.userData.headUrl;
				data["star"] = Global.userData.stars;
			}
			else if (type == 400)
			{
				data["name"] = Language.GetText("UI.msg.DungeonFriends");
				data["head"] = "head/28";
				// Every dungeon entry raises ActivitiesUpdate with notice true for the dungeon
				// activity, once per entry.
				EventCenter.Invoke("ActivitiesUpdate", Utils.Hash("id", "dungeon", "notice", true));
			}
			else if (type == 401)
			{
				data["name"] = Language.GetText("UI.Dungeon.BossName");
				data["head"] = "head/28";
				EventCenter.Invoke("ActivitiesUpdate", Utils.Hash("id", "dungeon", "notice", true));
			}
			else if (type == 1001)
			{
				data["name"] = Language.GetText("UI.msg.askTitle");
				data["askUrl"] = JsonUtils.GetString(json, "askUrl", string.Empty);
				data["id"] = JsonUtils.GetString(json, "id", string.Empty);
				data["head"] = "head/27";
				SystemRewardCount++;
			}
			// The entry is added only while a list exists.
			if (datas != null)
			{
				datas.Add(data);
			}
			EventCenter.Invoke("UpdateNoticeNum");
		}
	}

	/// <summary>
	/// Converts the content array into one Hashtable per item keyed by subType. A null array gives
	/// an empty array, never null. Sub-types 7 to 9 keep only subType, and any other value logs an
	/// error but still keeps its entry.
	/// </summary>
	private Hashtable[] AddSubMsg(JsonData json)
	{
		if (json == null)
		{
			Hashtable[] emptyMsgs = new Hashtable[0];
			return emptyMsgs;
		}
		Hashtable[] subMsgs = new Hashtable[json.Count];
		for (int i = 0; i < json.Count; i++)
		{
			subMsgs[i] = new Hashtable();
			subMsgs[i]["subType"] = JsonUtils.GetInt(json[i], "subType", 0);
			switch (JsonUtils.GetInt(json[i], "subType", 0))
			{
			case 0:
				subMsgs[i]["tj"] = JsonUtils.GetInt(json[i], "tj", 0);
				subMsgs[i]["tName"] = JsonUtils.GetString(json[i], "tName", string.Empty);
				break;
			case 1:
				subMsgs[i]["petId"] = JsonUtils.GetInt(json[i], "petId", 0);
				subMsgs[i]["petAddMoney"] = JsonUtils.GetInt(json[i], "petAddMoney", 0);
				break;
			case 2:
				subMsgs[i]["petId"] = JsonUtils.GetInt(json[i], "petId", 0);
				subMsgs[i]["shield"] = JsonUtils.GetInt(json[i], "shield", 0);
				break;
			case 3:
				subMsgs[i]["dfType"] = JsonUtils.GetInt(json[i], "dfType", 0);
				subMsgs[i]["petId"] = JsonUtils.GetInt(json[i], "petId", 0);
				break;
			case 4:
				subMsgs[i]["petId"] = JsonUtils.GetInt(json[i], "petId", 0);
				break;
			case 5:
				subMsgs[i]["petId"] = JsonUtils.GetInt(json[i], "petId", 0);
				break;
			case 6:
				subMsgs[i]["petId"] = JsonUtils.GetInt(json[i], "petId", 0);
				break;
			case 7:
				break;
			case 8:
				break;
			case 9:
				break;
			default:
				Debug.LogError("消息中心：读取数据失败");
				break;
			}
		}
		return subMsgs;
	}

	/// <summary>
	/// Rounds seconds down to the largest unit. Under 60 seconds, including negative values, it
	/// shows 1 minute. For example, 150 gives 2 minutes, 7200 gives 2 hours and 90000 gives 1 day.
	/// </summary>
	public static string FormatTime(int time)
	{
		if (time < 60)
		{
			return string.Format(Language.GetText("UI.msg.minute"), 1);
		}
		int count;
		if (time < 3600)
		{
			// time / 60 is already integer division, so FloorToInt only converts the int result.
			count = Mathf.FloorToInt(time / 60);
			return string.Format(Language.GetText("UI.msg.minute"), count);
		}
		if (time < 86400)
		{
			count = Mathf.FloorToInt(time / 3600);
			return string.Format(Language.GetText("UI.msg.hour"), count);
		}
		count = Mathf.FloorToInt(time / 86400);
		return string.Format(Language.GetText("UI.msg.day"), count);
	}

	/// <summary>
	/// Types not handled by the outer switch go to the inner one: 8 and 9 map to "wanted", 201 maps
	/// to "pet", and everything else maps to "system". UIMessage looks up these keys as sprites.
	/// </summary>
	private string GetIconKey(int type)
	{
		string result = "system";
		switch (type)
		{
		case 1:
			result = "wanted";
			break;
		case 2:
			result = "defensed";
			break;
		case 3:
			result = "damaged";
			break;
		case 4:
			result = "destroyed";
			break;
		case 5:
			result = "steal";
			break;
		case 6:
			result = "speaker";
			break;
		case 7:
			result = "selfWanted";
			break;
		case 10:
			result = "repair";
			break;
		default:
			switch (type)
			{
			case 8:
			case 9:
				result = "wanted";
				break;
			case 201:
				result = "pet";
				break;
			default:
				result = "system";
				break;
			}
			break;
		}
		return result;
	}

	/// <summary>
	/// Builds localized text keys. A nonzero friSrc appends "_friend" to the key, and a non-empty
	/// tName switches attack types 2 to 4 to the wantedBeAttacked text with the shortened nick. For
	/// example, type 2 with no tName and friSrc 1 uses "UI.msg.tryAttack_friend".
	/// </summary>
	private static string GetMessage(int type, JsonData json)
	{
		string result = string.Empty;
		string tName = JsonUtils.GetString(json, "tName", string.Empty);
		bool hasTarget = tName != string.Empty;
		bool friend = JsonUtils.GetInt(json, "friSrc", 0) != 0;
		switch (type)
		{
		case 1:
			result = Language.GetText("UI.msg.wantedCompleted");
			break;
		case 2:
			result = ((!hasTarget) ? Language.GetText("UI.msg.tryAttack" + ((!friend) ? string.Empty : "_friend")) : string.Format(Language.GetText("UI.msg.wantedBeAttacked" + ((!friend) ? string.Empty : "_friend")), Utils.ShortenNick(tName)));
			break;
		case 3:
			result = ((!hasTarget) ? string.Format(Language.GetText("UI.msg.damage" + ((!friend) ? string.Empty : "_friend"))) : string.Format(Language.GetText("UI.msg.wantedBeAttacked" + ((!friend) ? string.Empty : "_friend")), Utils.ShortenNick(tName)));
			break;
		case 4:
			result = ((!hasTarget) ? string.Format(Language.GetText("UI.msg.destroy" + ((!friend) ? string.Empty : "_friend"))) : string.Format(Language.GetText("UI.msg.wantedBeAttacked" + ((!friend) ? string.Empty : "_friend")), Utils.ShortenNick(tName)));
			break;
		case 5:
			result = string.Format(Language.GetText("UI.msg.steal" + ((!friend) ? string.Empty : "_friend")), Utils.FormatNum(JsonUtils.GetLong(json, "stealMoney", 0L)));
			break;
		case 6:
		{
			JsonData msgJson = JsonUtils.GetJson(json, "msg");
			result = JsonUtils.GetString(msgJson, "desc", string.Empty);
			break;
		}
		case 7:
			result = Language.GetText("UI.msg.wantedWarning" + ((!friend) ? string.Empty : "_friend"));
			break;
		case 8:
			result = string.Format(Language.GetText("UI.msg.wantedNotice"), Utils.ShortenNick(tName));
			break;
		case 9:
			result = string.Format(Language.GetText("UI.msg.friendIssueWanted"), Utils.ShortenNick(tName));
			break;
		case 10:
			result = Language.GetText("UI.msg.repairBuilding");
			break;
		case 101:
			result = Language.GetText("UI.msg.inviteSuc");
			break;
		case 102:
		case 103:
		case 106:
		{
			string text = string.Empty;
			text = PropertyUtils.GetText(json);
			if (!string.IsNullOrEmpty(text))
			{
				result = string.Format(Language.GetText("UI.actionBonus.sent"), text);
			}
			break;
		}
		case 104:
			result = string.Format(Language.GetText("UI.msg.recallSuc"));
			break;
		case 400:
			result = string.Format(Language.GetText("UI.msg.DungeonNotice"), Language.GetText("UI.Dungeon.BossName"));
			break;
		case 401:
			result = Language.GetText("UI.msg.DungeonReward");
			break;
		case 1001:
			result = Language.GetText("UI.msg.askContent");
			break;
		default:
			result = Language.GetText("UI.msg.unknown");
			break;
		}
		return result;
	}

	/// <summary>
	/// Losing the connection marks the notice as visible, which raises UpdateNoticeNum when the
	/// value changes.
	/// </summary>
	private void OnLoss(object args)
	{
		noticeVisible = true;
	}

	private void OnLogOut(object args)
	{
		// Clearing the static model makes the next UIMessage.model access build a fresh instance.
		UIMessage.model = null;
		Reset();
	}

	private void Reset()
	{
		datas = null;
		requesting = false;
		opened = false;
		mNoticeVisible = false;
		SystemRewardCount = 0;
		EventCenter.Invoke("UpdateNoticeNum");
	}

	/// <summary>
	/// The setter raises UpdateNoticeNum only when the value actually changes.
	/// </summary>
	public bool noticeVisible
	{
		get
		{
			return mNoticeVisible;
		}
		set
		{
			if (mNoticeVisible != value)
			{
				mNoticeVisible = value;
				EventCenter.Invoke("UpdateNoticeNum");
			}
		}
	}
}
