/*
 * Gives each island a lightmap index in the order islands are first loaded, and only while
 * Config.BackedGI is on: the first gets 0, the next 1, and a repeated load keeps its index.
 * SetIslandId applies the index to every Renderer below an object and leaves unknown islands
 * alone. RemoveAll restarts numbering at 0.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 烘焙光照（Config.BackedGI）：每个载入的岛屿占一个 lightmap 下标，
/// 岛屿的地面和建筑的 Renderer 使用该岛屿的 lightmap
/// </summary>
public static class LightmapSetter
{
	static Dictionary<int, int> mLightmapIndexes = new Dictionary<int, int>();

	public static void LoadLightmap(int islandId)
	{
		if (!Config.BackedGI || mLightmapIndexes.ContainsKey(islandId))
			return;
		mLightmapIndexes[islandId] = mLightmapIndexes.Count;
	}

	public static void SetIslandId(GameObject go, int islandId)
	{
		int index;
		if (go == null || !mLightmapIndexes.TryGetValue(islandId, out index))
			return;
		foreach (Renderer renderer in go.GetComponentsInChildren<Renderer>())
			renderer.lightmapIndex = index;
	}

	public static void RemoveAll()
	{
		mLightmapIndexes.Clear();
	}
}
