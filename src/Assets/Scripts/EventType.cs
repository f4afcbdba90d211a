/// <summary>
/// EventCenter 的事件名
/// </summary>
public static class EventType
{
	public const string ActivitiesUpdate = "ActivitiesUpdate";
	public const string BindAccount = "BindAccount";
	/// <summary>
	/// Each constant's value equals its name. UIAssistant and UpdatePanel pass the CloseWindow and
	/// WindowChange strings as literals, with a BackInfo argument.
	/// </summary>
	public const string CloseWindow = "CloseWindow";
	public const string DailyTaskRecord = "DailyTaskRecord";
	public const string Logout = "Logout";
	public const string NewDays = "NewDays";
	public const string WindowChange = "WindowChange";
}
