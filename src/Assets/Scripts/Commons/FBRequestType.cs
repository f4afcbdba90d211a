/// <summary>
/// FacebookDelegate.AppRequest的请求类型
/// </summary>
public enum FBRequestType {
    Invite,
    Nudge,
    Recall,
    SendSpins
}
