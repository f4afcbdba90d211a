/*
 * One entry in the attack-target lists, filled from server JSON. ParseFromWheel reads the fields
 * shared with the wheel target. Parse runs it first, then replaces level with a top-level star if
 * one is present and adds the source player, attack count and stolen money. Missing keys default
 * to 0, false or empty, except level, which keeps the planet star.
 */
using LitJson;

// 攻击目标列表的一项。type: 0 转盘目标，1 复仇，2 好友，3 通缉，4 （显示同 1）
public class AttackTargetData
{
	public int uid;
	public int type;
	public string nick;
	public bool isVIP;
	public int level;
	public int head;
	public string headUrl;
	public string srcname;
	public int srcuid;
	public int attackCount;
	public long stealMoney;
	public bool isShowEmpty;

	// 复仇、通缉、好友列表的一项
	public void Parse(JsonData json)
	{
		ParseFromWheel(json);
		level = JsonUtils.GetInt(json, "star", level);
		srcname = JsonUtils.GetString(json, "srcname", string.Empty);
		srcuid = JsonUtils.GetInt(json, "srcuid", 0);
		attackCount = JsonUtils.GetInt(json, "attackCount", 0);
		stealMoney = JsonUtils.GetLong(json, "stealMoney", 0L);
		// Only an empty value of exactly 1 sets the flag.
		isShowEmpty = JsonUtils.GetInt(json, "empty", 0) == 1;
	}

	// 转盘的 fireTarget，与 IslandData.Parse 读的是同一个 json
	public void ParseFromWheel(JsonData json)
	{
		uid = JsonUtils.GetInt(json, "uid", 0);
		nick = Utils.ConvertText(JsonUtils.GetString(json, "name", string.Empty));
		head = JsonUtils.GetInt(json, "cur_pic", 0);
		headUrl = JsonUtils.GetString(json, "fbpic", string.Empty);
		isVIP = JsonUtils.GetInt(json, "vip", 0) == 1;
		level = JsonUtils.GetInt(JsonUtils.GetJson(json, "planet"), "star", 0);
	}
}
