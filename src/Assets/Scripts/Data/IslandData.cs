/*
 * Holds one island's owner profile, building levels and health, and the per-building, per-level
 * price table parsed from server JSON. Parse reads the profile and, when present, the price table,
 * then hands the planet block to ParseBuildings, which is also public and refreshes buildings
 * alone. The completion check, status lookup and price total all read the arrays ParseBuildings
 * fills, so it must have run first.
 */
using UnityEngine;
using LitJson;

public class IslandData
{
    public const int buildingMaxLevel = 5;
    public const int buildingCount = 5;
    public const int maxShield = 3;
    public int uid;
    public string nick;
    public int islandId;
    public int[] buildings;
    public float[] buildingHps;
    public int[,] prices;
    public int shield;
    public int preShield;
    public int head;
    public string headUrl;
    public string platformUid;
    /// <summary>
    /// 海岛的等级
    /// </summary>
    public int level;
    public int attackTargetTab;
    public int attackTargetType;
    public static class Building { public const int Destroyed = 2; }

    public bool TryFindNewIsland()
    {
        // Opens the new-island panel only when every building is finished and a later island
        // exists; the completion result is returned either way.
        if (isCompleted && islandId < Global.userData.maxIslandId)
            CoroutineProxy.Start(FindNewIslandPanel.Show());
        return isCompleted;
    }

    public void Parse(JsonData json)
    {
        uid = JsonUtils.GetInt(json, "uid", this.uid);
        nick = Utils.ConvertText(JsonUtils.GetString(json, "name", this.nick));
        head = JsonUtils.GetInt(json, "cur_pic", this.head);
        headUrl = JsonUtils.GetString(json, "fbpic", this.headUrl);
        JsonData pc = JsonUtils.GetJson(json, "planetConfig");
        if (pc != null)
        {
            // The table is replaced only when planetConfig is present; otherwise earlier prices
            // stay, and GetTotalPrice needs them to be set.
            prices = new int[buildingCount, buildingMaxLevel];
            for (int i = 0; i < buildingCount; i++)
            {
                for (int j = 0; j < buildingMaxLevel; j++)
                {
                    JsonData jd = JsonUtils.GetJson(pc, "price");
                    prices[i, j] = JsonUtils.ToInt(jd[i][j]);
                }
            }
        }
        ParseBuildings(JsonUtils.GetJson(json, "planet"));
    }

    public void ParseBuildings(JsonData json)
    {
        // Arrays are rebuilt on each call. Buildings missing from the JSON stay at level 0 with
        // health 0, which GetBuildingStatus reports as destroyed. Listed buildings default to
        // health 1.
        buildings = new int[buildingCount];
        buildingHps = new float[buildingCount];
        JsonData[] jds = JsonUtils.ToArray(JsonUtils.GetJson(json, "building"));
        if (jds != null)
        {
            for (int i = 0; i < jds.Length; i++)
            {
                buildings[i] = JsonUtils.GetInt(jds[i], "lv", 0);
                buildingHps[i] = JsonUtils.GetFloat(jds[i], "hp", 1f);
            }
        }
        // The island id is capped at Global.userData.maxIslandId; shield and level keep their
        // previous values when their keys are absent.
        islandId = Mathf.Min(HardCode.SelfIslandId(JsonUtils.GetInt(json, "cur_planet", islandId)), Global.userData.maxIslandId);
        shield = JsonUtils.GetInt(json, "shield", shield);
        level = JsonUtils.GetInt(json, "star", level);
    }

    public bool isCompleted
    {
        get
        {
            // True only if all five buildings are at level 5 with health exactly 1.
            bool b = true;
            for (int i = 0; i < buildingCount; i++)
            {
                if (buildings[i] != buildingMaxLevel)
                {
                    b = false;
                    break;
                }
                if (buildingHps[i] != 1f)
                {
                    b = false;
                    break;
                }
            }
            return b;
        }
    }

    public int GetBuildingStatus(int index)
    {
        // Health 0 gives Destroyed (2). Exactly 1, or anything outside 0..1, gives 0. A value
        // strictly between 0 and 1 gives 1.
        if (buildingHps[index] == 0)
            return Building.Destroyed;
        if (buildingHps[index] == 1)
            return 0;
        if (buildingHps[index] > 0 && buildingHps[index] < 1)
            return 1;
        return 0;
    }

    public long GetTotalPrice(int[] buildings = null, float[] buildingHps = null)
    {
        if (buildings == null)
            buildings = this.buildings;
        if (buildingHps == null)
            buildingHps = this.buildingHps;
        long totalVal = 0;
        // Sums the price of every level a building has reached, scaling the top level by its
        // health and rounding up. For example, level 3 with prices 10, 20, 30 and health 0.45
        // gives 10 + 20 + ceil(13.5) = 44. Level 0 adds nothing.
        for (int i = 0; i < buildingCount; i++)
        {
            for (int j = 0; j < buildings[i]; j++)
                totalVal += Mathf.CeilToInt(prices[i, j] * (j == buildings[i] - 1 ? buildingHps[i] : 1));
        }
        return totalVal;
    }
}
