/*
 * Builds and drives the world map. The static Initialization coroutine instantiates the map
 * prefab, hands its components to the map manager and runs initParts, which fetches asset bundles,
 * moves to the target island and streams in islands and scene chunks around it. Islands and scene
 * parts live in zero-based arrays that are filled lazily near the current position. The
 * isInitIsland and initMapSceneParts flags make overlapping loaders wait for one another. Each
 * frame, Update turns the model's rotation into a fractional island value whose setter blends the
 * sky and toggles scene parts. Release unloads the bundles and destroys the map.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Selects how the map is entered. initParts stores it and passes it to MoveToIsLand,
/// LoadAssetBunddle forwards it to the loading bar, InitMapSceneParts4Index places the port objects
/// only for Normal, and InitIsland4Index adds the cross-island lock overlay for FindNewIsland.
/// </summary>
public enum ToMapType
{
    /// <summary>正常进入</summary>
    Normal  = 0,
    /// <summary>开启岛屿</summary>
    UnlockIsland = 1,
    /// <summary>寻找新的岛屿</summary>
    FindNewIsland = 2 
}

public class MapScene : MonoBehaviour
{
    /// <summary>
    /// Static so that the prefab load handles survive until OnDestroy unloads them: slot 0 comes
    /// from Initialization and slots 1 to 3 from initPrefab. Initialization must run first, because
    /// it allocates the array that initPrefab writes into.
    /// </summary>
    static GameAssetRequest[] request;
    #region 脚本用到变量
    /// <summary>每四个岛的距离</summary>
    private const float distance4Islands = 0.026700433f;
	Map mMap;
    public Transform bigMap;

    /// <summary>
    /// Sized to the scene of the player's highest island plus one extra slot. The index is scene
    /// number minus one, and a slot stays null until InitMapSceneParts4Index loads that scene.
    /// </summary>
    MapScenePart[] mMapSceneParts;
    [SerializeField]
    //大海的根节点
    private GameObject isLandRoot;
    //所有加载过的岛屿
    private GameObject[] isLands; 
    //所有的路和部分大海的父节点
    public RoadsRoot roadSAndSceneSRoot;
    //所有背景的父节点
    public GameObject background;
    public GameObject Scene;
    /// <summary>
    /// One texture per scene, indexed by scene number minus one. InitSkyTexture allocates it and
    /// InitMapSceneParts4Index fills a slot as it loads each scene's Sky asset.
    /// </summary>
    private Texture[] skyTextures;
	[SerializeField]
	private GameObject sky;
    //界面切换类型
    public ToMapType mToMapType;
    #endregion
    #region 属性
    public GameObject IsLandRoot
    {
        get
        {
            return isLandRoot;
        }
    }
    public GameObject[] Islands
    {
        get
        {
            return isLands;
        }
    }
    public RoadsRoot RoadSAndSceneSRoot
    {
        get
        {
            return roadSAndSceneSRoot;
        }
    }

    public float[] IslandPosition
    {
        get
        {
            return islandPosition;
        }
    }

    /// <summary>
    /// Returns the ShipPosition child of an island by its one-based number, so islandNo 3 reads
    /// isLands[2]. It returns null when the number is zero or below, when it is above the model's
    /// IslandId, or when that island has not been instantiated yet.
    /// </summary>
    public Transform GetShipPositonByNO(int islandNo)
    {
        Transform t = null;
        if (islandNo > MapManager.Instance.mapModel.IslandId||islandNo<=0||isLands[islandNo - 1] == null)
        {
            return null;
        }
        t = isLands[islandNo-1].transform.FindChild("ShipPosition");
        return t;
    }
    [SerializeField]
    private MapSceneEffect mMapSceneEffect;
    public MapSceneEffect MapSceneEffect
    {
        get
        {
            return mMapSceneEffect;
        }
    }
    #endregion

    #region 魔法函数
    /// <summary>
    /// Creates the three port objects up front, so later placement only reparents them. It also
    /// sizes the scene-part array and precomputes the island rotations.
    /// </summary>
    void Awake()
    {
        mMap = MapManager.Instance.map;
        gangkou = new GameObject[3];
        for (int i = 0; i < 3; i++)
        {
            gangkou[i] = Instantiate(gangkouPrefab);
            gangkou[i].name = "gangkou " + i;
            gangkou[i].GetComponent<MapGangkou>().SetModel(this);
        }
        int sceneNumber = MapModel.GetSceneNumFromIslandNum(Global.userData.maxIslandId);
        mMapSceneParts = new MapScenePart[sceneNumber + 1];
        initIslandRotation();
    }
	/// <summary>
	/// Starts the sky watcher in parallel, then loads the level-up effect and the lock prefabs.
	/// InitIsland4Index waits on those prefabs before it builds any locked island.
	/// </summary>
	IEnumerator Start()
	{
		StartCoroutine(InitSkyTexture());
        yield return initPrefab();
	}

	void Update()
	{
		// Recomputed every frame; the setter clamps the value and does work only when it changes.
		currentIslandValue = GetIslandNO4Rotation();
    }
    #endregion

    #region InitIslandAndSceneResource
    /// <summary>
    /// Loads and instantiates the map prefab and registers its MapScene, MapOperate and ShipClick
    /// with the manager. It reports a bad network and stops if the MapScene component is absent or
    /// the model's request did not succeed; otherwise it runs initParts to completion.
    /// </summary>
    public static IEnumerator Initialization(ToMapType toMapType = ToMapType.Normal)
    {
        request = new GameAssetRequest[4];
        request[0] = GameAssets.LoadAsync<GameObject>("Map/DaDiTu");
        yield return request[0];
        GameObject mapPrefab = request[0].asset as GameObject;
        GameObject map = Instantiate(mapPrefab) as GameObject;
        MapScene mapScene = map.GetComponent<MapScene>();
        MapOperate mapOperate = map.GetComponent<MapOperate>();
        ShipClick shipClick = map.GetComponent<ShipClick>();
        MapManager.Instance.map.SetModel(mapScene, mapOperate, shipClick);
        if (mapScene == null)
        {
            Debug.LogError("获取大地图的脚本失败");
            NetUtils.BadNetwork();
            yield break;
        }
        if (!MapManager.Instance.mapModel.requestSuccess)
        {
            Debug.LogError("初始化大地图数据失败");
            NetUtils.BadNetwork();
            yield break;
        }
        yield return mapScene.initParts(toMapType);
    }
    /// <summary>
    /// The order matters. It fits the screen, fetches bundles and updates the daily fish count,
    /// then waits for any island pass in progress before MoveToIsLand. After that, islands and
    /// scene parts around CurrentIslandNum load together, and IsInitAllParts is set only once both
    /// finish and the friends UI is shown.
    /// </summary>
    IEnumerator initParts(ToMapType toMapType = ToMapType.Normal)
    {
        mToMapType = toMapType;
        AdaptScreen();
        yield return InitIsland(mToMapType);
        yield return mMap.mUiMap.UpdateFishNumPerDay();
        // Yields at least one frame, then keeps waiting while an InitIsland4Index pass holds
        // isInitIsland.
        do
        {
            yield return 0;
        } while (isInitIsland);
        mMap.MoveToIsLand(toMapType);
        // Both coroutines start before either is awaited, so island and scene loading overlap.
        var cIsland = StartCoroutine(InitIsland4Index(mMap.mMapModel.CurrentIslandNum));
        var cMapSceneParts = StartCoroutine(InitMapSceneParts4Index(mMap.mMapModel.CurrentIslandNum));
        yield return cIsland;
        yield return cMapSceneParts;
        //初始化朋友
        MapManager.Instance.uiMap.ShowFriendsUI();
        IsInitAllParts = true;
    }
	/// <summary>
	/// Stops movement and waits for any scene-part pass to finish. It then unloads the island
	/// bundles for islands 1 to IslandId and the scene bundles from the highest island's scene down
	/// to 1. Finally it destroys the map, the port objects and the level-up effect.
	/// </summary>
	public IEnumerator Release()
	{ 
        mMap.mMapModel.canMove = false;
        while (initMapSceneParts)
        {
            yield return 0;
        }
       for(int i = 0; i < mMap.mMapModel.IslandId; i++)
        {
            string assetBundleName = AssetBundleManager.islandAssets[i + 1].mapAssetBundle;
            AssetBundleManager.Unload(assetBundleName, true);
        }
        int sceneNumber = MapModel.GetSceneNumFromIslandNum(Global.userData.maxIslandId);
        for (int i = sceneNumber; i >= 1; i--)
        {
            string assetBundleName = AssetBundleManager.scenesAssets[i].mapSceneAssetBundle;
            AssetBundleManager.Unload(assetBundleName, true);
        }
        while (initMapSceneParts)
        {
            yield return 0;
        }
        Destroy(gameObject);
        if(gangkou!=null&&gangkou.Length>0)
        {
            for (int i = gangkou.Length ; i >0; i--)
            {
                Destroy(gangkou[i - 1].gameObject);
            }
        }
        if (shipLevelUpEffect != null)
        {
            Destroy(shipLevelUpEffect);
        }
        yield return 0;
    }
    #endregion
    #region 屏幕适配
    /// <summary>
    /// t compares the screen aspect with a 640x960 layout. On 1080x1920, t = 1080*960/(1920*640) ≈
    /// 0.84 and nothing is scaled. On 768x1024, t = 768*960/(1024*640) = 1.125, so the background
    /// is widened 1.125 times on x and the sky's parent is scaled 1.125 times on all axes.
    /// </summary>
    void AdaptScreen()
	{
		Vector2 vec = ScreenAdaptive.GetResolution();
		float width = 640f;
		float height = 960f;
		var size = background.transform.localScale;
		float t = vec.x * height / (vec.y * width);
		if (t > 1)
		{
			background.transform.localScale = new Vector3(size.x * t, size.y, size.z);
		}
		size = sky.transform.parent.localScale;
		if (t > 1)
		{
            sky.transform.parent.localScale *= t;
        }
        // webgl依赖由天空盒Mesh拼合而成，可以在UV上直接进行位移。
        if (Utils.IsWebGL())
        {
            sky.transform.parent.GetComponentInChildren<MeshRenderer>().material.mainTextureOffset = new Vector2(0, 0.2f);
        }
    }
    #endregion
    #region 加载岛屿资源
    /// <summary>
    /// Loads the scene chunk containing islandNO plus up to two chunks on each side, skipping
    /// indices that are out of range or already loaded. For each chunk it gets or loads the bundle,
    /// instantiates the Scene, Background and Road prefabs under their roots, stores the Sky
    /// texture and registers the roads. A bundle that fails to load clears the flag and ends the
    /// whole pass.
    /// </summary>
    public IEnumerator InitMapSceneParts4Index(int islandNO)
    {
        while(initMapSceneParts)
        {
            yield return null;
        }
        initMapSceneParts = true;
        // Zero-based scene index. If islandNO lies in scene 4, this is 3 and the loop visits
        // indices 1 to 5, keeping only those from 0 up to the highest island's scene index.
        int SceneNumber = MapModel.GetSceneNumFromIslandNum(islandNO) - 1;
        for (int i = SceneNumber-2; i <= SceneNumber+2; i++)
        {
			if (i < 0 || i > MapModel.GetSceneNumFromIslandNum(Global.userData.maxIslandId)-1||mMapSceneParts==null
               ||mMapSceneParts[i]!=null)
			{
				continue;
			}
            // Created before the awaits, so the slot already counts as loaded. A new part starts
            // active, and each object instantiated below copies its current state, because
            // SetSceneStatus may change that state while the loads are pending.
            mMapSceneParts[i] = new MapScenePart();
            string assetBundleName = AssetBundleManager.scenesAssets[i + 1].mapSceneAssetBundle;
            AssetBundle assetBundle = AssetBundleManager.GetLoaded(assetBundleName);
            if (assetBundle == null)
            {
                AssetBundleOperation operation = AssetBundleManager.Load(assetBundleName);
                yield return operation;
                assetBundle = operation.assetBundle;
                if (assetBundle == null)
                {
                    Debug.LogError("Load Error.");
                    initMapSceneParts = false;
                    yield break;
                }
            }
            AssetBundleRequest request = assetBundle.LoadAssetAsync<GameObject>("Scene");
            yield return request;
            GameObject MapScenePrefab = request.asset as GameObject;
            GameObject mapScene = Instantiate(MapScenePrefab) as GameObject;
            mapScene.transform.SetParent(Scene.transform,false);
            mMapSceneParts[i].Scene = mapScene;
            mapScene.SetActive(mMapSceneParts[i].active);
            // Combines the chunk's children for static batching once, right after instantiation.
            StaticBatchingUtility.Combine(mapScene);

            request = assetBundle.LoadAssetAsync<Texture>("Sky");
            yield return request;
            // InitSkyTexture allocates this array and runs in parallel, so this pass may get here
            // first and must wait for it.
            while (skyTextures == null || skyTextures.Length == 0)
            {
                yield return 0;
            }
            // A Sky texture whose scene index falls beyond the array sized from the highest island
            // is not stored.
            if (i < skyTextures.Length)
            {
                skyTextures[i] = request.asset as Texture;
            }
            request = assetBundle.LoadAssetAsync<GameObject>("Background");
            yield return request;
            GameObject BackgroundPrefab = request.asset as GameObject;
            GameObject Background = Instantiate(BackgroundPrefab) as GameObject;
            Background.transform.SetParent(background.transform, false);
            mMapSceneParts[i].background = Background;
            Background.SetActive(mMapSceneParts[i].active);

            request = assetBundle.LoadAssetAsync<GameObject>("Road");
            yield return request;
            GameObject RoadPrefab = request.asset as GameObject;
            GameObject Road = Instantiate(RoadPrefab) as GameObject;
            Road.transform.SetParent(roadSAndSceneSRoot.transform,false);
            mMapSceneParts[i].Roads = Road;
            Road.SetActive(mMapSceneParts[i].active);
            RoadsRootChildren rrc = Road.transform.GetComponent<RoadsRootChildren>();
            // Shared road table, allocated on first use with totalMap plus four slots. Each road
            // chunk writes its roads starting at StartIslandNO, so StartIslandNO 8 with three
            // roads fills slots 8, 9 and 10.
            if (roadSAndSceneSRoot.RoadS==null)
            {
                roadSAndSceneSRoot.RoadS = new GameObject[MapManager.Instance.mapModel.totalMap+4];
            }
            for(int j = 0; j < rrc.Roads.Length; j++)
            {
                this.roadSAndSceneSRoot.RoadS[rrc.StartIslandNO + j] = rrc.Roads[j];
                // Roads at slot IslandId-1 or below are shown and later ones are hidden. With
                // IslandId 5, slots 0 to 4 show and slot 5 onward stays hidden.
                if (rrc.StartIslandNO + j>MapManager.Instance.mapModel.IslandId-1)
                {
                    rrc.Roads[j].SetActive(false);
                }
                else
                {
                    rrc.Roads[j].SetActive(true);
                }
            }
        }
        // Only a Normal entry places the port objects here; other entry types leave them where
        // they are.
        if(mToMapType==ToMapType.Normal)
		{
			while(gangkou==null)
			{
				yield return 0;
			}
			for(int i = 0; i < gangkou.Length; i++)
			{
				while(gangkou[i]==null)
					{
						Debug.LogError("gangkou为空");
						yield return 0;
					}
				SetGangkouPosition(islandNO, i);
			}
		}
        initMapSceneParts = false;
    }

    /// <summary>
    /// Parents port i to the ShipPosition of island islandNO+i and sets its level from
    /// IslandInfos[islandNO+i-1]. It returns early if the port is already there at the local
    /// origin, and it first detaches whatever is already under that point. When that island has no
    /// ship position, it parks the port at world position (1,1,1).
    /// </summary>
    void SetGangkouPosition(int islandNO,int i)
    {
        Transform t = GetShipPositonByNO(islandNO + i);
        if (t != null)
        {
            if (gangkou[i].transform.parent == t && gangkou[i].transform.localPosition == Vector3.zero)
            {
                return;
            }
            if (t.childCount > 0)
            {
                t.DetachChildren();
            }
            gangkou[i].transform.SetParent(t,false);
            gangkou[i].transform.localPosition = Vector3.zero;
            gangkou[i].transform.localScale = Vector3.one;
            gangkou[i].transform.localEulerAngles = Vector3.zero;
            gangkou[i].GetComponent<MapGangkou>().SetLevel(MapManager.Instance.mapModel.IslandInfos[islandNO+i-1].CurrentlLevel);
        }
        else
        {
            if (gangkou[i].transform.position != Vector3.one)
            {
                gangkou[i].transform.position = Vector3.one;
            }
        }
    }
	
    public IEnumerator InitIsland(ToMapType toMapType)
    {
        //当根节点为空时初始化数据失败,报错
        if (isLandRoot == null)
        {
            Debug.LogError("岛屿的父节点没有找到");
            yield break;
        }

		yield return LoadAssetBunddle(toMapType);
    }

    /// <summary>
    /// Waits for any other island pass and for LoadAssetBunddle to allocate isLands, then builds
    /// the islands at zero-based indices islandId-2 through islandId+1. With islandId 5 that is
    /// indices 3 to 6. Indices below IslandId come from their island bundle and the rest from the
    /// lock prefab, and each object is named by its one-based number.
    /// </summary>
    public IEnumerator InitIsland4Index(int islandId)
    {
        while (isInitIsland||isLands==null)
        {
            yield return null;
        }
        isInitIsland = true;
        for (int i = islandId - 2; i < islandId + 2; i++)
        {
            if (i >= mMap.mMapModel.totalMap || i < 0 || isLands[i] != null)
            {
                continue;
            }
            GameObject landGO;
            if (i < mMap.mMapModel.IslandId)
            {
                string assetBundleName = AssetBundleManager.islandAssets[i + 1].mapAssetBundle;
                AssetBundle assetBundle = AssetBundleManager.GetLoaded(assetBundleName);
                if (assetBundle == null)
                {
                    AssetBundleOperation operation = AssetBundleManager.Load(assetBundleName);
                    yield return operation;
                    assetBundle = operation.assetBundle;
                    if (assetBundle == null)
                    {
                        Debug.LogError("Load Error.");
                        isInitIsland = false;
                        yield break;
                    }
                }
                AssetBundleRequest request = assetBundle.LoadAssetAsync<GameObject>("Island");
                yield return request;
                GameObject islandPrefab = request.asset as GameObject;
                landGO = Instantiate(islandPrefab) as GameObject;
                landGO.name = (i + 1).ToString();

            }
            else
            {
                // Islands past IslandId use the lock prefab, which initPrefab may still be
                // loading.
                while (lockIslandPrefab == null)
                {
                    yield return 0;
                }
                landGO = Instantiate(lockIslandPrefab) as GameObject;
                landGO.name = (i + 1).ToString();
            }
            if (mToMapType == ToMapType.FindNewIsland && i == mMap.mMapModel.IslandId - 1)
            {
                while (lockIsland4CrossIslandPrefab == null)
                {
                    yield return 0;
                }
                findNewIslandLockIsland = Instantiate(lockIsland4CrossIslandPrefab) as GameObject;
                findNewIslandLockIsland.transform.SetParent(isLandRoot.transform, false);
            }
            landGO.transform.SetParent(isLandRoot.transform,false);
            isLands[i] = landGO;
            // Fans the islands around the x axis: index 0 sits at -21 degrees and each next index
            // 9.6154 degrees further, so index 3 sits at 7.8462.
            isLands[i].transform.localEulerAngles = Vector3.right * (startEulerAngles + perEulerAngles * i);
            if(findNewIslandLockIsland!=null&&i == mMap.mMapModel.IslandId - 1)
            {
                findNewIslandLockIsland.transform.localEulerAngles = Vector3.right * (startEulerAngles + perEulerAngles * i);
                if (!findNewIslandLockIsland.activeSelf)
                {
                    findNewIslandLockIsland.SetActive(true);
                }
                // On a FindNewIsland entry, the real island at IslandId-1 stays built but hidden
                // while the overlay stands in its place.
                isLands[i].gameObject.SetActive(false);
            }
        }
        isInitIsland = false;
    }
    #region 旋转相关
    float[] islandPosition;   //每个岛的旋转位置
    private float startEulerAngles = -21f;
    private float perEulerAngles = 9.6154f;
    /// <summary>
    /// Island i sits at i/13 of 0.34710562. That step, about 0.0267004, matches distance4Islands to
    /// rounding, so index 13 maps to 0.34710562. The method then seeds CurrentIslandNum from the
    /// model.
    /// </summary>
    private void initIslandRotation()
    {
        islandPosition = new float[mMap.mMapModel.totalMap];
        for (int i = 0; i < islandPosition.Length; i++)
        {
            //岛的的位置存成和船只位置一样,以便以后的代码统一
            islandPosition[i] = i / 13f * 0.34710562f;
        }
        mMap.mMapModel.CurrentIslandNum = mMap.mMapModel.GetCurrentIslandNumber();
    }

    //根据旋转位置得到第几个岛,distance4Islands为四个岛的距离
    private float GetIslandNO4Rotation()
    {
        // Maps rotation back to a one-based fractional island number. Rotation 0.015 gives 1.0 and
        // each further distance4Islands adds 1, so 0.015 + 2 * 0.026700433 gives 3.0.
        return (mMap.mMapModel.Rotation - 0.015f) / distance4Islands + 1f;
    }
    #endregion
    #endregion
    #region 船只动画相关

    
    /// <summary>
    /// Returns the first port object, which SetGangkouPosition puts on the current island itself
    /// during a Normal entry.
    /// </summary>
    public Transform SeaAreaForNewbieGuide
    {
        get
        {
            return gangkou[0].transform;
        }
    }
    #endregion
    #region 天空盒动画
    Material skyMaterial;
    /// <summary>
    /// Allocates one sky slot per scene up to the highest island's scene. It then polls each frame
    /// until the texture for the current island's scene is loaded and puts it in both texture slots
    /// of the sky material; after that, ChangeSkyTexture updates it.
    /// </summary>
    IEnumerator InitSkyTexture()
    {
        skyMaterial = sky.GetComponent<MeshRenderer>().GetSharedMaterial();
        skyTextures = new Texture[MapModel.GetSceneNumFromIslandNum(Global.userData.maxIslandId)];
        int count = skyTextures.Length;
        bool isInitSkyTexture = true;
        while (isInitSkyTexture)
        {
            int currentIslandNO = MapModel.GetSceneNumFromIslandNum(mMap.mMapModel.GetCurrentIslandNumber()) - 1;
            if (skyTextures[currentIslandNO] != null)
            {
                skyMaterial.SetTexture("_MainTex", skyTextures[currentIslandNO]);
                skyMaterial.SetTexture("_EffectTex", skyTextures[currentIslandNO]);
                isInitSkyTexture = false;
                yield break;
            }
            yield return 0;
        }
    }
    #endregion

    #region Prefab初始化
    /// <summary>
    /// Fills request slots 1 to 3 in order. The level-up effect is instantiated once, hidden, and
    /// reused by ShipLevelUpEffect, and the two lock prefabs release InitIsland4Index's waits.
    /// </summary>
    IEnumerator initPrefab()
    {
        request[1] = GameAssets.LoadAsync<GameObject>("Map/Chuan_shengji");
        yield return request[1];
        shipLevelUpEffectPrefab = request[1].asset as GameObject;
        shipLevelUpEffect = GameObject.Instantiate(shipLevelUpEffectPrefab) as GameObject;
        shipLevelUpEffect.SetActive(false);

        request[2] = GameAssets.LoadAsync<GameObject>("Map/LockIsland3D");
        yield return request[2];
        lockIslandPrefab = request[2].asset as GameObject;

        request[3] = GameAssets.LoadAsync<GameObject>("Map/LockIsland3D4CrossIsland");
        yield return request[3];
        lockIsland4CrossIslandPrefab = request[3].asset as GameObject;
    }
    #endregion

    #region Other
    private GameObject fishUI;
    private GameObject fishUIPrefab;
    private GameObject lockIslandPrefab;
    private GameObject lockIsland4CrossIslandPrefab;
    [SerializeField] GameObject gangkouPrefab;
    public GameObject[] gangkou;

    ///<summary>船只升级特效的预设体）</summary>
    private GameObject shipLevelUpEffectPrefab;
    ///<summary>船只升级实例化出来的普效</summary>
    private GameObject shipLevelUpEffect;

    public GameObject findNewIslandLockIsland;

    /// <summary>
    /// Moves the single effect instance under the parent of the given transform and resets its
    /// local position, rotation and scale. It then turns the instance off and on again, so it is
    /// re-enabled even if it was already showing.
    /// </summary>
    public IEnumerator ShipLevelUpEffect(Transform parent)
    {
        shipLevelUpEffect.SetActive(false);
        shipLevelUpEffect.transform.SetParent(parent.parent);
        shipLevelUpEffect.transform.localPosition = Vector3.zero;
        shipLevelUpEffect.transform.localEulerAngles = Vector3.zero;
        shipLevelUpEffect.transform.localScale = Vector3.one * 5.882353f;
        shipLevelUpEffect.SetActive(true);
        yield return 0;
    }
    /// <summary>
    /// Unloads the static prefab requests from the last slot to the first; slots that were never
    /// filled are null and skipped.
    /// </summary>
    void OnDestroy()
    {
        for(int i = request.Length - 1; i >= 0; i--)
        {
            if (request[i] != null)
            {
                request[i].Unload();
            }
        }
    }
    /// <summary>
    /// Starts a load for each scene bundle up to the highest island's scene and each island bundle
    /// up to IslandId that is not loaded and for which NeedDownload is true. It allocates isLands,
    /// which InitIsland4Index waits for, then polls until every load completes while showing the
    /// average progress on the loading bar.
    /// </summary>
    public IEnumerator LoadAssetBunddle(ToMapType toMapType)
    {
        var assetBundleOperations = new Dictionary<string, AssetBundleOperation>();
        int SceneNumber = MapModel.GetSceneNumFromIslandNum(Global.userData.maxIslandId);
        for (int i = 1; i <= SceneNumber; ++i)
        {
            string assetBundleName = AssetBundleManager.scenesAssets[i].mapSceneAssetBundle;
            if (AssetBundleManager.GetLoaded(assetBundleName) == null && AssetBundleManager.NeedDownload(assetBundleName))
            {
                assetBundleOperations.Add(assetBundleName, AssetBundleManager.Load(assetBundleName));
            }
        }
        isLands = new GameObject[MapManager.Instance.mapModel.totalMap];
        for (int i = 0; i < mMap.mMapModel.IslandId; ++i)
        {
            string assetBundleName = AssetBundleManager.islandAssets[i + 1].mapAssetBundle;
            if (AssetBundleManager.GetLoaded(assetBundleName) == null && AssetBundleManager.NeedDownload(assetBundleName))
            {
                assetBundleOperations.Add(assetBundleName, AssetBundleManager.Load(assetBundleName));
            }
        }
        // With nothing to fetch, the polling loop and the loading bar are skipped entirely.
        if (assetBundleOperations.Count > 0)
        {
            var progress = 0.0f;
            while (true)
            {
                var count = 0;
                var totalProgress = 0.0f;
                string reloadKey = null;
                foreach (var keyValue in assetBundleOperations)
                {
                    ++count;
                    if (keyValue.Value.isDone && !string.IsNullOrEmpty(keyValue.Value.error))
                    {
                        reloadKey = keyValue.Key;
                        break;
                    }
                    totalProgress += keyValue.Value.progress;
                }
                if (!string.IsNullOrEmpty(reloadKey))
                {
                    yield return new WaitForSeconds(3f);
                    AssetBundleManager.Unload(assetBundleOperations[reloadKey].assetBundleName, false);
                    assetBundleOperations[reloadKey] = AssetBundleManager.Load(assetBundleOperations[reloadKey].assetBundleName);
                    continue;
                }
                // Plain average over the loads: two bundles at 0.5 and 1.0 show 0.75, and the loop
                // ends only when the average reaches 1.
                progress = count > 0 ? totalProgress / count : 0.0f;
                Global.camera.loadingProgress(progress, toMapType);
                if (progress >= 1.0f)
                {
                    break;
                }
                yield return 0;
            }
        }
        assetBundleOperations.Clear();

    }
    private float mCurrentIslandValue;
    /// <summary>
    /// Clamped to the range 1 to maxIslandId. An unchanged value, or a sky material that is still
    /// unset, skips the update. Otherwise the sky blend is refreshed and scene parts are toggled
    /// around the scene of CurrentIslandNum.
    /// </summary>
    private float currentIslandValue
    {
        set
        {
            value = Mathf.Clamp(value, 1, Global.userData.maxIslandId);
            if (mCurrentIslandValue == value)
            {
                return;
            }
            mCurrentIslandValue = value;
            if (skyMaterial == null)
            {
                return;
            }
            ChangeSkyTexture();
            ChangeSceneStatus(MapModel.GetSceneNumFromIslandNum(mMap.mMapModel.CurrentIslandNum));
        }
        get
        {
            return mCurrentIslandValue;
        }
    }

    /// <summary>
    /// The integer part picks the current island's scene texture for _MainTex and the next island's
    /// scene texture for _EffectTex, and the fraction goes to _Percent. At 3.4, _Percent is 0.4,
    /// and if islands 3 and 4 share a scene, both slots get that scene's texture. If the current
    /// texture is not loaded yet, only _Percent is updated.
    /// </summary>
    void ChangeSkyTexture()
    {
        int currentIslandIndex = Mathf.FloorToInt(mCurrentIslandValue);
        int nextIslandIndex = Mathf.Min(currentIslandIndex + 1, Global.userData.maxIslandId);
        int currentSceneIndex = MapModel.GetSceneNumFromIslandNum(currentIslandIndex);
        int nextSceneIndex = MapModel.GetSceneNumFromIslandNum(nextIslandIndex);
        skyMaterial.SetFloat("_Percent", mCurrentIslandValue - currentIslandIndex);
        if (skyTextures[currentSceneIndex - 1] == null)
        {
            return;
        }
        if (skyMaterial.GetTexture("_MainTex") != skyTextures[currentSceneIndex - 1])
        {
            skyMaterial.SetTexture("_MainTex", skyTextures[currentSceneIndex - 1]);
        }
        if (skyMaterial.GetTexture("_EffectTex") != skyTextures[nextSceneIndex - 1])
        {
            skyMaterial.SetTexture("_EffectTex", skyTextures[nextSceneIndex - 1]);
        }
    }

    /// <summary>
    /// For scene number n, shows zero-based indices n-2 to n (scenes n-1, n and n+1) and hides
    /// indices n-3 and n+1. For scene 5, indices 3 to 5 are shown and indices 2 and 6 hidden; parts
    /// farther away keep their state.
    /// </summary>
    void ChangeSceneStatus(int currentSceneIndex)
    {
        SetSceneStatus(currentSceneIndex - 3, false);
        SetSceneStatus(currentSceneIndex - 2, true);
        SetSceneStatus(currentSceneIndex - 1, true);
        SetSceneStatus(currentSceneIndex, true);
        SetSceneStatus(currentSceneIndex + 1, false);
    }

    /// <summary>
    /// Ignores out-of-range or not-yet-loaded indices, so callers can pass neighbors beyond either
    /// end.
    /// </summary>
    void SetSceneStatus(int sceneIndex, bool status)
    {
        if (sceneIndex < 0 || mMapSceneParts == null || sceneIndex > mMapSceneParts.Length - 1 || mMapSceneParts[sceneIndex] == null)
        {
            return;
        }
        mMapSceneParts[sceneIndex].SetActive(status);
    }

    /// <summary>
    /// For zero-based index k, shows islands k-1 to k+3 and hides k-2 and k+4; islands farther away
    /// keep their state. With k at 5, indices 4 to 8 are shown and indices 3 and 9 hidden.
    /// </summary>
    public void ChangeIslandStatus(int currentIslandIndex)
    {
        SetIslandStatus(currentIslandIndex - 2, false);
        SetIslandStatus(currentIslandIndex - 1, true);
        SetIslandStatus(currentIslandIndex, true);
        SetIslandStatus(currentIslandIndex + 1, true);
        SetIslandStatus(currentIslandIndex + 2, true);
        SetIslandStatus(currentIslandIndex + 3, true);

        SetIslandStatus(currentIslandIndex + 4, false);
    }

    /// <summary>
    /// Ignores an unallocated array, out-of-range indices and slots not built yet, and calls
    /// SetActive only when the state would change.
    /// </summary>
    void SetIslandStatus(int islandIndex, bool status)
    {
        if (isLands == null || islandIndex > isLands.Length - 1 || islandIndex < 0 || isLands[islandIndex] == null)
        {
            return;
        }
        if (isLands[islandIndex].activeSelf != status)
        {
            isLands[islandIndex].SetActive(status);
        }
    }
    #endregion
    /// <summary>
    /// Set by initParts once the first island and scene loads around the current island are done.
    /// </summary>
    public bool IsInitAllParts;

    /// <summary>
    /// True while an InitMapSceneParts4Index pass runs; other passes and Release wait on it.
    /// </summary>
    bool initMapSceneParts;
    bool needToDownLoadAssetbundle = true;
    /// <summary>
    /// True while an InitIsland4Index pass runs; initParts and later passes wait on it.
    /// </summary>
    bool isInitIsland;
}
