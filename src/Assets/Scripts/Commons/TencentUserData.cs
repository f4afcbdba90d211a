/// <summary>
/// MSDK（QQ/微信）登录返回的用户信息
/// </summary>
public class TencentUserData {
    /// <summary>
    /// Stays -1 until Login copies in the type it was called with.
    /// </summary>
    public int loginType = -1;  // LoginType.QQ或LoginType.WeChat
    public string openid = string.Empty;
    public string accessToken = string.Empty;
    public string payToken = string.Empty;  // 仅QQ
    /// <summary>
    /// Sent in the login form as "pf" and "pfkey".
    /// </summary>
    public string pf = string.Empty;
    public string pfKey = string.Empty;
}
