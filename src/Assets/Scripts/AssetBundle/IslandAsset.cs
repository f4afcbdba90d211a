/*
 * Plain data records that pair an island id and name with the names of the asset bundles for its
 * map, island, UI island and wheel, plus shadow and scene indices.
 */
using UnityEngine;

public class IslandAsset
{
    public int islandId;
    public string islandName;
    public string mapAssetBundle;
    public string islandAssetBundle;
    public string uiIslandAssetBundle;
    public string wheelAssetBundle;
    public int shadowIndex;
    public int sceneIndex;
}

public class IslandAssetBundleName
{
    public int islandId;
    public string islandName;
    public string uiIslandName;
    public string wheelName;
}
