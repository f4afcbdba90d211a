/*
 * Parses one relation entry from server JSON: identity, friend type, VIP flag, star count, head
 * picture and invite status.
 */
using UnityEngine;
using LitJson;

public class RelationData
{
    public enum inviteStatus
    {
        /// <summary>
        /// none is an alias of notManage and shares the value 0.
        /// </summary>
        notManage = 0, none = notManage,
        accept
    }


    public int uid;
    public string nick;

    /// <summary>
    /// 为平台的哪类好友, 如Facebook的应用安装的朋友（AppUsers）也是 朋友
    /// </summary>
    public FriendType friendType;
    public bool isVIP;
    public int star;
    public string headUrl;
    public inviteStatus status;

    public RelationData(JsonData json)
    {
        uid = JsonUtils.GetInt(json, "uid", 0);
        nick = JsonUtils.GetString(json, "name", string.Empty);
        friendType = (FriendType)JsonUtils.GetInt(json, "src", 0);
        isVIP = JsonUtils.GetInt(json, "vip", 0) == 1;
        star = JsonUtils.GetInt(json, "star", 0);
        int cur_pic = JsonUtils.GetInt(json, "cur_pic", 0);
        // cur_pic 0 falls back to the platform picture URL; any other value builds a built-in head
        // path such as head/12.
        if (cur_pic == 0)
        {
            headUrl = JsonUtils.GetString(json, "fbpic", string.Empty);
        }
        else
        {
            headUrl = string.Format("head/{0}", cur_pic);
        }

        // Only status 2 counts as accepted; 1, a missing key and every other code map to
        // notManage.
        switch (JsonUtils.GetInt(json, "status", 0))
        {
            case 2:
                status = inviteStatus.accept;
                break;
            case 1:
            default:
                status = inviteStatus.notManage;
                break;
        }
    }
}
