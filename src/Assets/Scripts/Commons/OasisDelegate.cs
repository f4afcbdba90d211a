/// <summary>
/// Oasis平台的设置
/// </summary>
public static class OasisDelegate {
    // 广告包（spam）：iOS用另一个AppId与Adjust的token，渠道加"_spam"
    public static bool isSpam = false;
}
