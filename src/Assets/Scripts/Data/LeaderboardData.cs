/*
 * Parses one leaderboard row, whose ranked value comes from a key chosen by the row type, and can
 * copy itself.
 */
using UnityEngine;
using LitJson;

public class LeaderboardItemType
{
    /// <summary>
    /// Row types; each value indexes vlaueKeys in LeaderboardData.
    /// </summary>
    public const int LEVEL = 0;
    public const int GLOD = 1;
}

public class LeaderboardData
{
    public int type;
    public int uid;
    public string nick;
    public int head;
    public string headUrl;
    public int flag;
    public int value;
    public int rank;
    public bool isVIP;
    static string[] vlaueKeys = new string[] { "star", "money" };

    public void Parse(JsonData json, int type = LeaderboardItemType.LEVEL)
    {
        this.type = type;
        nick = Utils.ConvertText(JsonUtils.GetString(json, "name", string.Empty));
        head = JsonUtils.GetInt(json, "cur_pic", 0);
        headUrl = JsonUtils.GetString(json, "fbpic", string.Empty);
        flag = JsonUtils.GetInt(json, "cur_flag", 0);
        rank = JsonUtils.GetInt(json, "rank", 0);
        uid = JsonUtils.GetInt(json, "uid", 0);
        // LEVEL reads "star" and GLOD reads "money"; any other type indexes past the array and
        // throws.
        value = JsonUtils.GetInt(json, vlaueKeys[type], 0);
        isVIP = JsonUtils.GetInt(json, "vip", 0) == 1;
        // Star values are capped at the total obtainable, e.g. 10 islands × 30 stars per island =
        // 300.
        if (type == LeaderboardItemType.LEVEL)
            value = Mathf.Min(value, Global.userData.maxIslandId * Global.userData.starPreIsland);
    }

    public LeaderboardData GetClone()
    {
        // A shallow copy is enough because every field is a value type or an immutable string.
        return this.MemberwiseClone() as LeaderboardData;
    }
}
