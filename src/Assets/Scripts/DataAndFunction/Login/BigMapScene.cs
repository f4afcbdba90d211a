/*
 * Runs the map guide's set-up on the shared MapManager's model and map.
 */
using System.Collections;

/// <summary>
/// 登录时大地图的初始化：地图的新手引导要在进入地图之前就存在（引导点击UIMenu的地图按钮）。
/// </summary>
public class BigMapScene
{
	public static IEnumerator Init()
	{
		yield return MapShipGuide.Init(MapManager.Instance.mapModel, MapManager.Instance.map);
	}
}
