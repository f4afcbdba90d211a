/*
 * Shows the boat model for an island's ship level by activating at most one entry of the
 * serialized ships array, and none at level 0. LevelUp first writes the new level into MapModel's
 * island data. It then plays MapScene's effect if SetModel gave a scene, waits the given seconds,
 * switches the model and refreshes the map UI's fish-per-day figure.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// 港口：岛屿上的渔船模型，按船只等级显示。
/// </summary>
public class MapGangkou : MonoBehaviour
{
    /// <summary>各等级的船（下标0为1级）</summary>
    [SerializeField]
    private GameObject[] ships;
    MapScene mMapScene;

    public void SetModel(MapScene mapScene)
    {
        mMapScene = mapScene;
    }

    /// <summary>
    /// 显示该等级的船,0级没有船
    /// </summary>
    public void SetLevel(int shipLevel)
    {
        for (int i = 0; i < ships.Length; i++)
        {
            // E.g. level 2 shows ships[1]; level 0, or any level above ships.Length, shows none.
            ships[i].SetActive(i == shipLevel - 1);
        }
    }

    /// <summary>
    /// 船只升级：更新岛屿数据，播放升级特效后换成新的船.
    /// </summary>
    /// <param name="islandNo">岛屿下标(0 ~ totalMap-1)</param>
    public IEnumerator LevelUp(int islandNo, int shipLevel, float seconds)
    {
        MapManager.Instance.mapModel.IslandInfos[islandNo].CurrentlLevel = shipLevel;
        if (mMapScene != null)
        {
            yield return mMapScene.ShipLevelUpEffect(transform);
        }
        yield return new WaitForSeconds(seconds);
        SetLevel(shipLevel);
        if (MapManager.Instance.uiMap != null)
        {
            yield return MapManager.Instance.uiMap.UpdateFishNumPerDay();
        }
    }
}
