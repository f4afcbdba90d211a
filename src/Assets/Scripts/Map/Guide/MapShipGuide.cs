/*
 * Runs a one-time map guide as a state machine, in which assigning CurrentMapShipGuideStatus calls
 * the handler for that step. The handlers show a pointing finger, a welcome panel and a highlight
 * mask. The "CameraStatus" and "UIMainToggle" events move the guide between steps: pointing at the
 * menu's map button, moving the map to island 1, pointing at a sea area, and pointing at the ship
 * level-up or fish-collect targets. Step coroutines hold Global.locked while they wait for map
 * data to be ready. DestroySelf clears the static needInit flag, so Init will not build the guide
 * again.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class MapShipGuide : MonoBehaviour
{
    public static bool needInit = true;
    private MapModel mMapModel;
    private Map mMap;
    /// <summary>
    /// Slot 0 holds the guide prefab and slot 1 holds the sea-area overlay; OnDestroy unloads
    /// whichever slots were filled.
    /// </summary>
    private static GameAssetRequest[] request;
    [SerializeField]
    private GameObject clickfinger;
    [SerializeField]
    private GameObject Welcome;
    [SerializeField]
    private Text WelComeText;
    [SerializeField]
    private GuideMask mask;
    private bool mHasClicked = false;
    private bool canDestroy = false;
    private bool mUIStatus = false;
    private GuideClickTarget gct;
    private MapShipGuideStatus mMapShipGuideStatus = MapShipGuideStatus.Hide;
    private Coroutine moveToSea;
    /// <summary>
    /// Delay in seconds passed to GuideClick.Show for the menu and ship steps; the sea-area and
    /// fish steps pass 0 instead.
    /// </summary>
    private float delayForShowGuide = 1;
    public static bool isGuiding = false;
    /// <summary>
    /// Static, so other code can read it; ShipUISetTarget clears it while the ship step runs, and
    /// Hide and DestroySelf set it back.
    /// </summary>
    public static bool canRaycast = true;
    public MapShipGuideStatus CurrentMapShipGuideStatus
    {
        get
        {
            return mMapShipGuideStatus;
        }

        set
        {
			
            // The value is stored before the checks below, so the property reports the requested
            // step even when it is overridden.
            mMapShipGuideStatus = value;
            if (PetGuide.isGuiding)
            {
                Hide();
                return;
            }

            // For example, on islandId 2 with no fish to collect, any requested step destroys the
            // guide.
            if(false == MapManager.Instance.collectFishController.CanCollect() && 1 < Global.islandData.islandId)
            {
                DestroySelf();
                return;
            }
            switch (mMapShipGuideStatus)
            {
                case MapShipGuideStatus.Hide:

                    Hide();
                    break;
                case MapShipGuideStatus.UIMenu:

                    UIGuide();
                    break;
                case MapShipGuideStatus.ToMap:
                    MapGuide();
                    break;
                case MapShipGuideStatus.SeaArea:
                    MapSeaAreaGuide();
                    break;
                case MapShipGuideStatus.UIShip:
                    ShipUIGuide();
                    break;
                case MapShipGuideStatus.FishCollect:
                    FishCollect();
                    break;
                case MapShipGuideStatus.Destroy:
                    DestroySelf();//destroy
                    break;
                default:
                    break;
            }
        }
    }

    public bool NeedGuide
    {
        get
        {
            // Both conditions must hold, so the guide never runs on islandId 1 or below.
            return MapModel.Value_NeedMapShipGuide && Global.islandData.islandId > 1;
        }
    }


    public static IEnumerator Init(MapModel mapModel, Map map)
    {
        // Nothing is created if a guide is already registered, or if an earlier guide destroyed
        // itself and cleared needInit.
        if (MapManager.Instance.mapshipguide == null)
        {
            if (needInit)
            {
                request = new GameAssetRequest[2];
                request[0] = GameAssets.LoadAsync<GameObject>("Guide/MapGuide");
                yield return request[0];
                GameObject prefab = request[0].asset as GameObject;
                MapShipGuide mapshipguide = Instantiate(prefab).GetComponent<MapShipGuide>();
                // The models must be set before any step coroutine runs, because those coroutines
                // dereference mMapModel and mMap.
                mapshipguide.SetModel(mapModel, map);
                MapManager.Instance.mapshipguide = mapshipguide;
            }
        }
    }

    void Awake()
    {
        // Assigns the field directly, so no handler runs during Awake.
        mMapShipGuideStatus = MapShipGuideStatus.Hide;
    }

    // Use this for initialization
    void Start()
    {
        // Paired with the RemoveListener calls in OnDestroy, so a destroyed guide stops receiving
        // events.
        EventCenter.AddListener("CameraStatus", changeStatus);
        EventCenter.AddListener("UIMainToggle", UIMainToggle);

        mask.gameObject.SetActive(false);
    }
    void OnDestroy()
    {
        EventCenter.RemoveListener("CameraStatus", changeStatus);
        EventCenter.RemoveListener("UIMainToggle", UIMainToggle);

        for (int i = 0; i < request.Length; i++)
        {
            if (request[i] != null)
            {
                request[i].Unload();
            }
        }
    }
    private void Hide()
    {
        canRaycast = true;
        if (clickfinger != null)
        {
            clickfinger.GetComponent<GuideClick>().Hide();
        }

        if (Welcome != null)
        {
            if (Welcome.activeInHierarchy == true)
            {
                Welcome.SetActive(false);
            }
        }

        if (moveToSea != null)
        {
            // The move coroutine runs on CoroutineProxy rather than on this component, so it has
            // to be stopped explicitly here.
            CoroutineProxy.Stop(moveToSea);
        }

        mask.Hide(true);
    }

    /// <summary>
    /// UI点击指引 针对UIMenu中的Map按钮
    /// </summary>
    /// <param name="o"></param>
    private void UIGuide(object o = null)
    {
        // Set before the NeedGuide check, so it is recorded even when no finger is shown.
        mUIStatus = true;

        if (false == NeedGuide)
        {
            return;
        }

        if (UIMenu.MapItem == null)
        {
            Debug.LogError("地图新手引导主场景：找不到UIMenu的Map对象", null);
            CurrentMapShipGuideStatus = MapShipGuideStatus.Destroy;
            return;
        }

        // The finger is offset 50 units to the left of the menu's map button.
        gct = new GuideClickTarget(UIMenu.MapItem.transform, 1, Vector3.right * -50);
        clickfinger.GetComponent<GuideClick>().Show(gct, delayForShowGuide);
    }

    private void changeStatus(object o)
    {
        // Expects the event payload to be a boxed int holding a CameraStatus value.
        CameraStatus status = (CameraStatus)(int)o;
        if (status == CameraStatus.Map && !Global.isFindingNewIsland)
        {
            CurrentMapShipGuideStatus = MapShipGuideStatus.ToMap;
        }
    }
    /// <summary>
    /// map->seaarea
    /// </summary>
    private void MapGuide()
    {
        moveToSea = CoroutineProxy.Start(NewBieGuideMove());
    }

    public IEnumerator NewBieGuideMove()
    {
        // Waits one frame before locking input.
        yield return 0;
        Global.locked = true;

        if (false == NeedGuide)
        {
            Global.locked = false;
            yield break;
        }
        // Map dragging is turned off for the rest of the guide; this method does not turn it back
        // on.
        mMapModel.canMove = false;
        while (true)
        {
            if (mMapModel.IslandInfos.Length > 0)
            {
                break;
            }
            yield return 0;
        }

        // Pans the map to island 1 over about one second, and waits until the pan finishes.
        yield return mMap.MoveToIsLandSlowly(1, 1f);
        Global.locked = false;

        // Starts the sea-area step, which takes the lock again in its own coroutine.
        CurrentMapShipGuideStatus = MapShipGuideStatus.SeaArea;

        if (Welcome != null)
        {
            // The camera may have left the map during the pan, so the welcome panel is shown only
            // if it is still on the map.
            if(Global.camera.status == CameraStatus.Map)
            {
                Welcome.SetActive(true);
            }
            else
            {
                Welcome.SetActive(false);
            }
        }
    }

    /// <summary>
    /// 大地图引导海域
    /// </summary>
    private void MapSeaAreaGuide()
    {
        // Runs on this component, so the coroutine ends if the guide object is destroyed.
        StartCoroutine(MapSeaAreaSetTarget());

    }

    /// <summary>
    /// 大地图引导海域Coroutine
    /// </summary>
    /// <returns></returns>
    private IEnumerator MapSeaAreaSetTarget()
    {
        Global.locked = true;
        MapShipGuide.isGuiding = true;

        // Waits until the model reports island 1 as the current island.
        while (true)
        {
            if (mMapModel.CurrentIslandNum == 1)
            {
                break;
            }
            yield return 0;
        }
        clickfinger.SetActive(true);
        while (mMap.SeaAreaForNewbieGuide == null)
        {
            yield return 0;
        }

        gct = new GuideClickTarget(mMap.SeaAreaForNewbieGuide, 1, default(Vector3));
        clickfinger.GetComponent<GuideClick>().Show(gct, 0f);

        // The overlay is loaded only after the finger is shown, and it is parented beside the sea
        // area with worldPositionStays false, so it keeps its prefab-local layout.
        request[1] = GameAssets.LoadAsync<GameObject>("Map/SeaAreaUIForNewbieGuide");
        yield return request[1];
        GameObject SeaAreaUIForNewbieGuideGo = Instantiate(request[1].asset as GameObject);
        SeaAreaUIForNewbieGuideGo.transform.SetParent(mMap.SeaAreaForNewbieGuide.parent, false);
        mask.Show(true);
        // The mask cuts out around the overlay's first child; that child's order in the prefab
        // matters.
        mask.target = new GuideMaskTarget(SeaAreaUIForNewbieGuideGo.transform.GetChild(0).GetComponent<RectTransform>(), Vector2.right * 1.5f + Vector2.up * 2f, Vector2.right * 15f);

        Global.locked = false;
        yield return 0;
    }
    private void ShipUIGuide()
    {
        CoroutineProxy.Start(ShipUISetTarget());
    }


    private IEnumerator ShipUISetTarget()
    {
        Global.locked = true;
        // Raycasts stay off until a later Hide or DestroySelf when the level-zero target is shown.
        canRaycast = false;
        while (true)
        {
            if (mMap.ShipLevelUpIsInit())
            {
                break;
            }
            yield return 0;
        }

        clickfinger.SetActive(true);
        // Only on island 1 does the step point at the LevelZero button, 20 units above it. On any
        // other island it falls back to the Hide step.
        if (mMapModel.CurrentIslandNum == 1)
        {
            gct = new GuideClickTarget(mMap.LevelZero, 1, Vector3.up * 20f);
            clickfinger.GetComponent<GuideClick>().Show(gct, delayForShowGuide);
            mask.Show(true);
            mask.target = new GuideMaskTarget(mMap.LevelZero.GetComponent<RectTransform>(), Vector2.one * 2.5f, Vector2.up * 20f);
            canDestroy = true;
        }
        else
        {
            CurrentMapShipGuideStatus = MapShipGuideStatus.Hide;
        }
        Global.locked = false;
        yield return 0;
    }

    private void FishCollect()
    {
        CoroutineProxy.Start(FishCollectSetTarget());
    }
    public IEnumerator FishCollectSetTarget()
    {
        // Reads the island number from MapManager's model, not from mMapModel.
        while (true)
        {
            if (MapManager.Instance.mapModel.CurrentIslandNum == 1)
            {
                break;
            }
            yield return 0;
        }
        clickfinger.SetActive(true);
        // If the map scene is missing, the finger stays active but no target is given and the step
        // stops here.
        if (mMap.mapScene == null)
        {
            Debug.LogWarning("大地图初始化失败 call user01", null);
            yield break;
        }

        Welcome.SetActive(true);
        // Centres the welcome panel before the localised fish-collect text is shown.
        Welcome.transform.GetComponent<RectTransform>().anchoredPosition3D = Vector3.zero;
        WelComeText.text = Language.GetText("MapGuide.CollectFish");

        gct = new GuideClickTarget(MapManager.Instance.uiMap.MapShipGuide_FishCollect, 1, default(Vector3));
        clickfinger.GetComponent<GuideClick>().Show(gct, 0f);
        mask.Show(true);
        mask.target = new GuideMaskTarget(MapManager.Instance.uiMap.MapShipGuide_FishCollect, Vector2.right * 1.7f + Vector2.up * 2.2f, Vector2.up * 5f + Vector2.left * 5f);
        yield return 0;
    }




    public void DestroySelf()
    {
        isGuiding = false;
        canRaycast = true;
        // Because this flag is static, later Init calls skip creation.
        needInit = false;
        Welcome.SetActive(false);
        Destroy(gameObject);
    }


    /// <summary>
    /// Adds up CurrentlLevel over every island and returns true only when the total is zero. For
    /// example, levels {0,0,0} give true and {0,2} give false; a null model, null array or empty
    /// array gives false.
    /// </summary>
    private bool needNewbieGuide()
    {
        if (MapManager.Instance.mapModel == null || MapManager.Instance.mapModel.IslandInfos == null)
        {
            return false;
        }

        if (MapManager.Instance.mapModel.IslandInfos.Length == 0)
        {
            return false;
        }
        int level = 0;
        int i = MapManager.Instance.mapModel.IslandInfos.Length - 1;
        for (; i >= 0; i--)
        {
            level += MapManager.Instance.mapModel.IslandInfos[i].CurrentlLevel;
        }

        if (level == 0)
        {
            return true;
        }
        return false;
    }

    private void UIMainToggle(object args)
    {
        // Menu toggles are ignored while the guide is not needed, while the pet guide runs, or
        // while a step holds the lock.
        if (NeedGuide == false || PetGuide.isGuiding || Global.locked)
        {
            return;
        }
        bool isOpen = (bool)args;

        // Closing the menu points at its map button unless the game is busy; opening it hides the
        // guide.
        if (!isOpen)
        {
            if (Global.busy == false)
                CurrentMapShipGuideStatus = MapShipGuideStatus.UIMenu;
        }
        else
        {
            CurrentMapShipGuideStatus = MapShipGuideStatus.Hide;
        }
    }

    public void SetModel(MapModel mapModel, Map map)
    {
        mMapModel = mapModel;
        mMap = map;
    }
}
