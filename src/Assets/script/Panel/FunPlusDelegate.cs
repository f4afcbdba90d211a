/// <summary>
/// FunPlus平台SDK：FunPlus的客服系统不在本工程中，打开客服只记录日志
/// </summary>
public static class FunPlusDelegate
{
    /// <summary>
    /// Returns right after the log line; no window opens.
    /// </summary>
    public static void ShowFeedback()
    {
        Debug.Log("[FunPlusDelegate] ShowFeedback: FunPlus help desk is not available.");
    }
}
