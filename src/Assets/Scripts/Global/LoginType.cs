/// <summary>
/// 登录方式，值与Global.loginType一致（0游客，1Facebook，3QQ，4微信）
/// </summary>
public enum LoginType
{
    Guest = 0,
    QQ = 3,
    WeChat = 4
}
