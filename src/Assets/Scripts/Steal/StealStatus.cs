// 偷钱流程的状态（StealController 通过 "StealStatus" 事件发出）
public enum StealStatus
{
	/// <summary>
	/// Inactive is 0, so it is the value of any StealStatus field that was never set.
	/// </summary>
	Inactive,
	Prepare,
	Ready,
	Stealing,
	Stole,
	Backing,
}
