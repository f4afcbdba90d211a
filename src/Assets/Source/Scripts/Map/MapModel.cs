/*
 * Holds the big map's game state: the parsed ship and friend data for each island and the map
 * rotation that decides which island is current. Setting Rotation clamps it and spins the scene's
 * big map and island root around the x axis. When the rounded island number changes, the setter
 * records it and starts MapScene coroutines that load the nearby islands and scene parts. Parse
 * must run before totalMap, GetMoneyForUpgradeShip and CanLevelUpShips return anything but their
 * empty-map answers. The two fish coroutines update Global.userData.fishCount and pass the server
 * reply to SetCollectFish, which resets CollectFishController's collect timer.
 */
using UnityEngine;
using System.Collections;
using LitJson;

/// <summary>
/// 地图内的游戏逻辑数据，model.
/// </summary>
public class MapModel
{
    /// <summary>每个岛的旋转距离（与MapScene.islandPosition相同）</summary>
    private const float distance4Islands = 0.34710562f / 13f;
    /// <summary>岛屿在视野中心时的旋转偏移</summary>
    private const float islandOffset = 0.015f;

    /// <summary>
    /// 大地图中线的x坐标，船在中线左边时船只界面要翻转。
    /// </summary>
    public const float CentreLine_X = 0f;

    /// <summary>
    /// 最大旋转值（MapOperate.Start中设置）
    /// </summary>
    public static float maxRotation { get; set; }

    /// <summary>
    /// 是否需要大地图的新手引导（所有岛屿都还没有船）
    /// </summary>
    public static bool Value_NeedMapShipGuide { get; set; }

    /// <summary>
    /// 当前岛屿编号（1 ~ totalMap），不在地图时为-1.
    /// </summary>
    public int CurrentIslandNum { get; set; }

    /// <summary>
    /// 每个岛屿的船只信息，下标0为第1个岛.
    /// </summary>
    public IslandInfo[] IslandInfos { get; private set; }

    /// <summary>
    /// 地图是否可以操作
    /// </summary>
    public bool canMove { get; set; }

    /// <summary>
    /// 正在请求地图数据
    /// </summary>
    public bool requesting { get; set; }

    /// <summary>
    /// 地图数据请求成功
    /// </summary>
    public bool requestSuccess { get; set; }

    /// <summary>
    /// 已开启的最大岛屿编号（玩家当前的岛）
    /// </summary>
    public int IslandId
    {
        // Read from Global.islandData on every access and independent of the parsed IslandInfos,
        // so CanLevelUpShips bounds its loop by both this and totalMap.
        get { return Global.islandData.islandId; }
    }

    /// <summary>
    /// 地图上岛屿的总数
    /// </summary>
    public int totalMap
    {
        // Zero until Parse has stored IslandInfos, so GetCurrentIslandNumber clamps to island 1
        // before then.
        get { return IslandInfos == null ? 0 : IslandInfos.Length; }
    }

    /// <summary>
    /// Backing field for Rotation, in whole turns; GetCurrentIslandNumber reads it directly.
    /// </summary>
    float mRotation;
    /// <summary>
    /// 地图的旋转值（以圈为单位），决定当前岛屿.
    /// </summary>
    public float Rotation
    {
        get { return mRotation; }
        set
        {
            // A maxRotation of zero or less means no limit is set, so the value is stored
            // unclamped and may go negative.
            if (maxRotation > 0)
            {
                value = Mathf.Clamp(value, 0, maxRotation);
            }
            mRotation = value;
            MapScene mapScene = MapManager.Instance.map.mapScene;
            if (mapScene != null)
            {
                // One turn is 360 degrees, and Vector3.left makes the angle negative about x, e.g.
                // Rotation 0.1 gives euler (-36, 0, 0); both transforms get the same angle so the
                // islands stay aligned with the map.
                Vector3 euler = Vector3.left * mRotation * 360f;
                if (mapScene.bigMap != null) mapScene.bigMap.localEulerAngles = euler;
                if (mapScene.IsLandRoot != null) mapScene.IsLandRoot.transform.localEulerAngles = euler;
            }
            // The view is updated on every set, but loading happens only when the island number
            // actually changes.
            int islandNO = GetCurrentIslandNumber();
            if (islandNO == CurrentIslandNum) return;
            CurrentIslandNum = islandNO;
            // 加载当前岛屿附近的岛和场景
            if (mapScene != null && mapScene.IsInitAllParts)
            {
                // Runs only once MapScene has initialised all parts; CurrentIslandNum is updated
                // either way, so a later set that lands on the same island returns early above.
                mapScene.StartCoroutine(mapScene.InitIsland4Index(islandNO));
                mapScene.StartCoroutine(mapScene.InitMapSceneParts4Index(islandNO));
            }
        }
    }

    public MapModel()
    {
        // -1 differs from every number GetCurrentIslandNumber can return, because that result is
        // at least 1, so the first Rotation set always takes the change branch.
        CurrentIslandNum = -1;
    }

    /// <summary>
    /// 岛屿所在的大地图地块编号（AssetBundleManager.scenesAssets的key）
    /// </summary>
    public static int GetSceneNumFromIslandNum(int islandNum)
    {
        IslandAsset islandAsset;
        // Island numbers with no entry in AssetBundleManager.islandAssets fall back to scene 1.
        if (AssetBundleManager.islandAssets.TryGetValue(islandNum, out islandAsset))
        {
            return islandAsset.sceneIndex;
        }
        return 1;
    }

    /// <summary>
    /// 解析地图数据.
    /// {"island":[{"level":0,"ship":[{"money":0,"reward":0},...],"friends":[{"uid":1,"cur_pic":1,"name":"","fbpic":""}]},...]}
    /// </summary>
    public void Parse(JsonData json)
    {
        // A new array is filled and assigned only at the end, so readers keep seeing the old
        // IslandInfos until parsing completes.
        JsonData[] islands = JsonUtils.GetArray(json, "island");
        IslandInfo[] infos = new IslandInfo[islands.Length];
        // Sum of every island's ship level, used only to decide below whether the map ship guide
        // is needed.
        int level = 0;
        for (int i = 0; i < islands.Length; i++)
        {
            infos[i] = new IslandInfo();
            infos[i].CurrentlLevel = JsonUtils.GetInt(islands[i], "level", 0);
            level += infos[i].CurrentlLevel;
            JsonData[] ships = JsonUtils.GetArray(islands[i], "ship");
            // Copies at most as many ships as IslandInfo already holds; extra JSON entries are
            // ignored and missing ones are left as the constructor made them.
            for (int j = 0; j < ships.Length && j < infos[i].Ships.Length; j++)
            {
                infos[i].Ships[j].Money = JsonUtils.GetInt(ships[j], "money", 0);
                infos[i].Ships[j].Reward = JsonUtils.GetInt(ships[j], "reward", 0);
            }
            JsonData[] friends = JsonUtils.GetArray(islands[i], "friends");
            infos[i].Friends = new FriendInfo[friends.Length];
            for (int j = 0; j < friends.Length; j++)
            {
                FriendInfo friend = new FriendInfo();
                friend.Uid = JsonUtils.GetInt(friends[j], "uid", 0);
                friend.Cur_pic = JsonUtils.GetInt(friends[j], "cur_pic", 0);
                friend.Name = JsonUtils.GetString(friends[j], "name", string.Empty);
                friend.Fb_pic = JsonUtils.GetString(friends[j], "fbpic", string.Empty);
                // Friends are tagged with the 1-based island number, matching CurrentIslandNum,
                // not with the 0-based index i.
                friend.IslandNo = i + 1;
                infos[i].Friends[j] = friend;
            }
        }
        IslandInfos = infos;
        // True only when islands exist and the levels sum to 0, e.g. two islands at level 0 give
        // true and an empty island list gives false.
        Value_NeedMapShipGuide = infos.Length > 0 && level == 0;
    }

    /// <summary>
    /// 玩家的鱼数，并开始计算可收集的鱼.
    /// </summary>
    public static IEnumerator GetFishCount()
    {
        HTTPOperation operation = HTTP.Submit("bigMap/fish");
        yield return operation;
        JsonData json = operation.GetJsonData();
        // A missing ret reads as int.MinValue and counts as a failure; on failure the coroutine
        // logs and stops, leaving the fish count and the collect timer unchanged.
        if (JsonUtils.GetInt(json, "ret", int.MinValue) != 0)
        {
            Debug.LogError("获取鱼数失败:" + JsonUtils.GetInt(json, "ret", int.MinValue));
            yield break;
        }
        // A reply without a fish field keeps the current count.
        Global.userData.fishCount = JsonUtils.GetInt(json, "fish", Global.userData.fishCount);
        SetCollectFish(json);
    }

    /// <summary>
    /// 收集地图上的鱼
    /// </summary>
    /// <param name="fishCount">收集的鱼数</param>
    public IEnumerator PostFishCollect(int fishCount)
    {
        CollectFishController controller = MapManager.Instance.collectFishController;
        // Collecting stays true through the request and the animation and is cleared only at the
        // end, on success and on failure.
        controller.Collecting = true;
        WWWForm form = new WWWForm();
        form.AddField("fish", fishCount);
        HTTPOperation operation = HTTP.Submit("bigMap/collect", form);
        yield return operation;
        JsonData json = operation.GetJsonData();
        UI_Map uiMap = MapManager.Instance.uiMap;
        if (uiMap != null)
        {
            // Stopped before the result is checked, so the loading animation ends either way.
            uiMap.StopFishLoadingAniamtion();
        }
        if (JsonUtils.GetInt(json, "ret", int.MinValue) == 0)
        {
            if (uiMap != null)
            {
                // The click animation is awaited before the count changes, so the new total
                // appears after it has played.
                yield return uiMap.FishCollectClickAnimation();
            }
            // Without a fish field, the local count is raised by the posted amount, e.g. 120 + 30
            // gives 150.
            Global.userData.fishCount = JsonUtils.GetInt(json, "fish", Global.userData.fishCount + fishCount);
            EventCenter.Invoke("DailyTaskRecord", Utils.Hash("id", "collectFish", "record", 1));
        }
        else
        {
            Debug.LogError("收集鱼失败:" + JsonUtils.GetInt(json, "ret", int.MinValue));
            NetUtils.BadNetwork();
        }
        // Also runs after a failure, so the timer is reset from whatever fields that reply
        // carries.
        SetCollectFish(json);
        controller.Collecting = false;
    }

    /// <summary>
    /// 设置可收集的鱼数和计时，并重新开始计数.
    /// </summary>
    static void SetCollectFish(JsonData json)
    {
        CollectFishController controller = MapManager.Instance.collectFishController;
        // Each field falls back to the controller's current value when the reply lacks it.
        controller.fishCollect = JsonUtils.GetInt(json, "collectFish", controller.fishCollect);
        controller.recoverTime = JsonUtils.GetFloat(json, "recoverTime", controller.recoverTime);
        controller.indicatorTime = JsonUtils.GetFloat(json, "indicatorTime", controller.indicatorTime);
        // Working is cleared first; with an indicatorTime of 0 or less, no new calculation
        // coroutine is started.
        controller.Working = false;
        if (controller.indicatorTime > 0)
        {
            controller.CalculationMinCollectFish4UI();
            controller.CalculationCoroutine = CoroutineProxy.Start(controller.StartCalculation());
        }
    }

    /// <summary>
    /// 升级该岛下一级船只需要的金币，已满级返回long.MaxValue.
    /// </summary>
    /// <param name="islandNo">岛屿编号 1 ~ totalMap</param>
    public long GetMoneyForUpgradeShip(int islandNo)
    {
        // An out-of-range number or an unparsed map returns long.MaxValue, the same answer as a
        // fully upgraded island.
        if (IslandInfos == null || islandNo < 1 || islandNo > IslandInfos.Length)
        {
            return long.MaxValue;
        }
        IslandInfo info = IslandInfos[islandNo - 1];
        if (info.CurrentlLevel < 0 || info.CurrentlLevel >= info.Ships.Length)
        {
            return long.MaxValue;
        }
        // Ships[level] holds the price of the next level, e.g. level 2 reads Ships[2], the third
        // entry; a level equal to Ships.Length counts as maxed.
        return info.Ships[info.CurrentlLevel].Money;
    }

    /// <summary>
    /// 可以升级船只的岛屿数
    /// </summary>
    public int CanLevelUpShips()
    {
        int count = 0;
        // Counts only islands up to the player's IslandId that Parse also loaded.
        for (int i = 1; i <= IslandId && i <= totalMap; i++)
        {
            if (Global.userData.money >= GetMoneyForUpgradeShip(i))
            {
                count++;
            }
        }
        return count;
    }

    /// <summary>
    /// 岛屿在视野中心时的旋转值
    /// </summary>
    public float GetRotation4IslandNO(int islandNo)
    {
        // Linear mapping, e.g. island 1 gives 0.015 turns and island 14 gives 0.015 + 13 *
        // distance4Islands = 0.36210562.
        return (islandNo - 1) * distance4Islands + islandOffset;
    }

    /// <summary>
    /// Uses CurrentIslandNum as it stands, so call it after a Rotation set has assigned a real
    /// island number.
    /// </summary>
    public float GetRotation4CurrentIslandNO()
    {
        return GetRotation4IslandNO(CurrentIslandNum);
    }

    /// <summary>
    /// 根据旋转值得到当前的岛屿编号
    /// </summary>
    public int GetCurrentIslandNumber()
    {
        // Inverse of GetRotation4IslandNO, rounded to the nearest island and clamped to
        // 1..totalMap, e.g. rotation 0.05: (0.05 - 0.015) / 0.0267 ≈ 1.31 rounds to 1, giving
        // island 2.
        int islandNO = Mathf.RoundToInt((mRotation - islandOffset) / distance4Islands) + 1;
        return Mathf.Clamp(islandNO, 1, Mathf.Max(1, totalMap));
    }
}
