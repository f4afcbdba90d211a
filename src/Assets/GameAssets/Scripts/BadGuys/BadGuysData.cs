/*
 * Holds one entry of the bad-guys list, filled field by field from its JSON. A missing status
 * reads as 1. isVIP is true only when vip equals exactly 1. The name passes through
 * Utils.ConvertText before it is stored.
 */
using LitJson;

// 坏人榜（tongji/list/）的一项。status: 1 可通缉，2 已通缉
public class BadGuysData
{
	public string uid;
	public string nick;
	public int attack;
	public int status;
	public bool wantedMe;
	public int head;
	public string headUrl;
	public bool isVIP;
	public int star;

	public void Parse(JsonData json)
	{
		uid = JsonUtils.GetString(json, "uid", string.Empty);
		nick = Utils.ConvertText(JsonUtils.GetString(json, "name", string.Empty));
		attack = JsonUtils.GetInt(json, "attackCount", 0);
		status = JsonUtils.GetInt(json, "status", 1);
		head = JsonUtils.GetInt(json, "cur_pic", 0);
		headUrl = JsonUtils.GetString(json, "fbpic", string.Empty);
		isVIP = JsonUtils.GetInt(json, "vip", 0) == 1;
		star = JsonUtils.GetInt(json, "star", 0);
	}
}
