/// <summary>
/// 地图的表现状态（MapDoor的进入与退出）。
/// </summary>
public enum MapControlStatus {
	none,
	ToMap,
	Map,
	ToIsland,
	Island
}
