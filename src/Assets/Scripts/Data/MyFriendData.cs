/*
 * Describes one friend in the free-spins list. spinStatus packs three flags: bit 0 marks already
 * sent, bit 1 received, and bit 2 claimed. canSend, canClaim and received read those bits, while
 * Send and Claim set them locally. A second constructor builds a placeholder entry tied to no
 * user.
 */
using UnityEngine;
using LitJson;

public class MyFriendData
{
    public int uid;
    public string nick;
    public FriendType friendType;
    /// <summary>
    /// 各个平台上的唯一的uid，由平台分配（可由平台分配方式推测）
    /// </summary>
    public string platformID;
    public char spinStatus;
    public bool isVIP;
    public bool hasStarInfo;
    public int star;
    public string headUrl;
    /// <summary>
    /// Placeholder with bits 0 and 1 set, so it cannot be sent to and counts as received. With
    /// canClaimBoom true the status is 3 and canClaim is true; otherwise it is 7 and canClaim is
    /// false.
    /// </summary>
    public MyFriendData(bool canClaimBoom)
    {
        uid = 0;
        nick = Language.GetText("UI.FreeSpins.Boom");
        friendType = FriendType.NotInstall;
        platformID = string.Empty;
        spinStatus = (char)1;
        spinStatus |= (char)(1 << 1);
        if (!canClaimBoom)
            spinStatus |= (char)(1 << 2);
        isVIP = false;
        headUrl = "head/30";
        hasStarInfo = false;
    }

    public MyFriendData(JsonData json)
    {
        uid = JsonUtils.GetInt(json, "uid", 0);
        nick = Utils.ConvertText(JsonUtils.GetString(json, "name", string.Empty));
        friendType = (FriendType)JsonUtils.GetInt(json, "src", 0);
        platformID = JsonUtils.GetString(json, "siteuid", string.Empty);
        // The server status is cast to char, which keeps only its low 16 bits.
        spinStatus = (char)JsonUtils.GetInt(json, "status", 0); 
        isVIP = JsonUtils.GetInt(json, "vip", 0) == 1;
        int cur_pic = JsonUtils.GetInt(json, "cur_pic", 0);
        // A positive cur_pic selects a built-in head path such as head/5; otherwise the platform
        // picture URL is used.
        if (cur_pic > 0)
            headUrl = string.Format("head/{0}", cur_pic);
        else
            headUrl = JsonUtils.GetString(json, "fbpic", string.Empty);
        // star is read only when the key exists, so callers check hasStarInfo before trusting the
        // default 0.
        hasStarInfo = json.Keys.Contains("star");
        if (hasStarInfo)
            star = JsonUtils.GetInt(json, "star", 0);
    }

    /// <summary>
    /// 可领取
    /// </summary>
    /// <value><c>true</c> if can claim; otherwise, <c>false</c>.</value>
    public bool canClaim { get { return ((spinStatus & 2) > 0) && ((spinStatus & 4) < 1); } }

    /// <summary>
    /// 可以赠送
    /// </summary>
    /// <value><c>true</c> if can send; otherwise, <c>false</c>.</value>
    public bool canSend { get { return (spinStatus & 1) < 1; } }

    public bool received { get { return (spinStatus & 2) > 0; } }

    public void Claim()
    {
        spinStatus |= (char)(1 << 2);
    }

    public void Send()
    {
        spinStatus |= (char)1;
    }
}
