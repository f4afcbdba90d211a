/*
 * Holds the result of one steal, read from server JSON. Each missing key gets a default: false,
 * zero or an empty string.
 */
using LitJson;

public class StealData
{
    /// <summary>
    /// CASHKING
    /// </summary>
    public bool cashKing;
    /// <summary>
    /// 被偷的钱
    /// </summary>
    public long money;
    /// <summary>
    /// 被偷者的昵称
    /// </summary>
    public string name;
    /// <summary>
    /// 被偷者的国旗
    /// </summary>
    public int flag;
    /// <summary>
    /// 被偷者使用的头像索引
    /// </summary>
    public int head;

    /// <summary>
    /// Platform picture URL of the player who was stolen from, read from the fbpic key.
    /// </summary>
    public string platformHeadURL;

    public void Parse(JsonData json)
    {
        cashKing = JsonUtils.GetBool(json, "king", false);
        money = JsonUtils.GetLong(json, "money", 0);
        name = Utils.ConvertText(JsonUtils.GetString(json, "name", string.Empty));
        flag = JsonUtils.GetInt(json, "cur_flag", 0);
        head = JsonUtils.GetInt(json, "cur_pic", 0);
        platformHeadURL = JsonUtils.GetString(json, "fbpic", string.Empty);
    }
}
