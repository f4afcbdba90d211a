// Stands in for Tencent Bugly's BuglyAgent: crash reports that record nothing.
public static class BuglyAgent
{
	public static void ConfigDefault(string channel, string version, string user, long delay) { }
	public static void ConfigDebugMode(bool enable) { }
	public static void InitWithAppId(string appId) { }
	public static void EnableExceptionHandler() { }
	public static void SetUserId(string userId) { }
}
