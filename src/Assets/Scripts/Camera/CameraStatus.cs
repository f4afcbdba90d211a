/// <summary>
/// 镜头所处的场景，To 开头的是正在飞往该场景
/// </summary>
public enum CameraStatus
{
	/// <summary>
	/// None is 0, the value a field of this type holds until something sets it.
	/// </summary>
	None,
	Play,
	ToPlay,
	Island,
	ToIsland,
	Map,
	Mapgold,
	ToMapgold,
	FriendIsland,
	ToFriendIsland,
	NewIsland,
	Sky,
	Attack,
	ToAttack,
	Steal,
	ToSteal,
	StealSelected,
	ToStealSelected,
	Dungeon,
}
