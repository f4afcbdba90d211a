/*
 * Holds the single map state: the model, the Map built on it, the map UI, the guide and the fish
 * counter. Instance creates it on first use. The counter is made lazily on its own object, which
 * survives scene loads. InitMapUI notes whether a UI existed before UI_Map.Initialize, so only a
 * newly created UI is hidden. RequestMapData keeps requesting true for the whole call and parses
 * only when ret is 0; a missing ret reads as int.MinValue and is logged as a failure.
 */
using UnityEngine;
using System.Collections;
using LitJson;

/// <summary>
/// 大地图管理：地图数据、地图、地图UI、地图引导和收鱼的入口。
/// </summary>
public class MapManager
{
    static MapManager mInstance;
    public static MapManager Instance
    {
        get
        {
            if (mInstance == null)
            {
                mInstance = new MapManager();
            }
            return mInstance;
        }
    }

    MapModel mMapModel;
    Map mMap;
    CollectFishController mCollectFishController;

    /// <summary>
    /// 地图UI，UI_Map.Initialize中设置.
    /// </summary>
    public UI_Map uiMap;
    /// <summary>
    /// 地图新手引导，MapShipGuide.Init中设置.
    /// </summary>
    public MapShipGuide mapshipguide;

    MapManager()
    {
        // The model is made first because Map takes it in its constructor.
        mMapModel = new MapModel();
        mMap = new Map(mMapModel);
    }

    /// <summary>
    /// 地图内的游戏逻辑数据
    /// </summary>
    public MapModel mapModel
    {
        get { return mMapModel; }
    }

    /// <summary>
    /// 大地图主类
    /// </summary>
    public Map map
    {
        get { return mMap; }
    }

    /// <summary>
    /// 地图上鱼的收集计数
    /// </summary>
    public CollectFishController collectFishController
    {
        get
        {
            if (mCollectFishController == null)
            {
                GameObject go = new GameObject("CollectFishController");
                Object.DontDestroyOnLoad(go);
                mCollectFishController = go.AddComponent<CollectFishController>();
            }
            return mCollectFishController;
        }
    }

    /// <summary>
    /// 初始化地图UI，并和地图相互关联.
    /// </summary>
    public IEnumerator InitMapUI()
    {
        bool create = uiMap == null;
        yield return UI_Map.Initialize();
        // UI_Map.Initialize is what sets uiMap. If it left uiMap null, there is no UI to link, and
        // the guide isn't started.
        if (uiMap == null)
        {
            yield break;
        }
        if (create)
        {
            // 进入地图时(MapDoor.ToMap)才显示
            uiMap.gameObject.SetActive(false);
        }
        mMap.SetMapUI(uiMap);
        uiMap.SetMap(mMap);
        yield return MapShipGuide.Init(mMapModel, mMap);
    }

    /// <summary>
    /// 进入地图.
    /// </summary>
    public void ToMap()
    {
        mMap.ToMap();
    }

    /// <summary>
    /// 请求地图数据.
    /// </summary>
    public IEnumerator RequestMapData()
    {
        mMapModel.requesting = true;
        HTTPOperation operation = HTTP.Submit("bigMap/list");
        yield return operation;
        JsonData json = operation.GetJsonData();
        mMapModel.requestSuccess = JsonUtils.GetInt(json, "ret", int.MinValue) == 0;
        if (mMapModel.requestSuccess)
        {
            mMapModel.Parse(json);
        }
        else
        {
            Debug.LogError("请求大地图数据失败:" + JsonUtils.GetInt(json, "ret", int.MinValue));
        }
        mMapModel.requesting = false;
    }
}
