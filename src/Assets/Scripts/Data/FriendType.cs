// 好友的来源：服务器"src"的整数值；加好友时以小写的名字提交
public enum FriendType
{
    /// <summary>
    /// NotInstall is 0; FBandTencent is 1 and Search is 2.
    /// </summary>
    NotInstall,
    FBandTencent,
    Search
}
