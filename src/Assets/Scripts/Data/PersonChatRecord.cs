/*
 * Holds chat data: a per-friend conversation record copied from friend data, and single messages
 * whose text may arrive wrapped in a JSON object. A global-chat variant's payload also carries the
 * sender's profile.
 */
using System.Collections.Generic;
using LitJson;

[System.Serializable]
public class PersonalChatRecord
{
    public int uid;
    public bool hasNew;
    public string nick;
    public string headUrl;
    /// <summary>
    /// 100 is only the initial capacity, not a limit on the number of messages.
    /// </summary>
    public List<ChatMsg> msgs = new List<ChatMsg>(100);
    public bool isVIP;

    public PersonalChatRecord(MyFriendData data)
    {
        uid = data.uid;
        nick = data.nick;
        headUrl = data.headUrl;
        isVIP = data.isVIP;
    }
}

[System.Serializable]
public class ChatMsg
{
    public ulong requestID;
    public int senderID;
    public string msg;
    public YIM.ErrorCode status;
    public int recordTime;
    public ChatMsg(int senderID, ulong requestID, string msg, YIM.ErrorCode status)
    {
        // A non-empty JSON object yields its "msg" field, or an empty string if that field is
        // absent. Plain text, arrays and unparsable input keep the raw string.
        try
        {
            JsonData j = JsonMapper.ToObject(msg);
            if (j.GetJsonType() == JsonType.Object && j.Keys.Count > 0)
                this.msg = JsonUtils.GetString(j, "msg", string.Empty);
            else
                this.msg = msg;
        }
        catch (JsonException)
        {
            this.msg = msg;
        }
        this.requestID = requestID;
        this.senderID = senderID;
        this.status = status;
        this.recordTime = Utils.ConvertUTCDateTimeInt(System.DateTime.Now);        
    }
}

/// <summary>
/// 平台聊天的时候，在message里面额外提交了发送者的信息
/// </summary>
public class GlobalChatMsg : ChatMsg
{
    public string nick;
    public string headUrl;
    public bool isVIP = false;
    public bool hasStarInfo;
    public int star;
    public GlobalChatMsg(int senderID, ulong requestID, string msg, YIM.ErrorCode status)
        : base(senderID, requestID, JsonUtils.GetString(JsonMapper.ToObject(msg), "msg", string.Empty), status)
    {
        JsonData json = JsonMapper.ToObject(msg);
        nick = JsonUtils.GetString(json, "nick", string.Empty);
        headUrl = JsonUtils.GetString(json, "headUrl", string.Empty);
        isVIP = JsonUtils.GetBool(json, "vip", false);
        // star is read only when present; hasStarInfo tells callers whether it is meaningful.
        hasStarInfo = json.Keys.Contains("star");
        if (hasStarInfo)
            star = JsonUtils.GetInt(json, "star", 0);
    }
}
