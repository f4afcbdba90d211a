/*
 * Turns taps on the big map into island actions. On mouse release, unless a global busy, buying,
 * pending-UI or guide flag blocks it, a short ray is cast into the "Map Raycast" layer. The hit
 * collider's name picks the action. Ship and fishing-ground hits move to the island and open the
 * ShipLevelUp panel. "Root" does the same only for reached islands that have a ship position.
 * "Lock" only moves the camera. While an action runs, ClickUIFinish and mapModel.canMove are
 * cleared. They are restored here or by ShipLevelUp's fade completion. Start loads the panel
 * prefab asynchronously and links it back through SetModel.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ShipClick : MonoBehaviour
{
    /// <summary>
    /// Static, so the load request is shared by all instances; OnDestroy unloads it.
    /// </summary>
    static GameAssetRequest request;
    Map mMap;
    public ShipLevelUp mShipLevelUp;
    GameObject fishUIPrefab;
    GameObject mCurrentFishUI;
    GameObject colliderGO;
    Vector3 clickPosition;
    int islandNO;
    /// <summary>
    /// Ray length in world units for map taps.
    /// </summary>
    float distance = 1.6f;
    /// <summary>
    /// Maximum press-to-release movement in pixels that still counts as a tap and not a drag.
    /// </summary>
    float maxClickwucha;
    /// <summary>
    /// Rotation drift past which an open panel is hidden automatically.
    /// </summary>
    float maxShowUIWuCha;
    public bool ClickUIFinish = true;

    void Awake()
    {
        mMap = MapManager.Instance.map;
    }

    IEnumerator Start()
    {
        // The larger screen side / 200: on 1920x1080 a tap may move at most 9.6 pixels.
        maxClickwucha = (ScreenAdaptive.GetResolution().x > ScreenAdaptive.GetResolution().y ? ScreenAdaptive.GetResolution().x : ScreenAdaptive.GetResolution().y) / 200;
        // One twentieth of the map rotation value for island 1.
        maxShowUIWuCha = mMap.mMapModel.GetRotation4IslandNO(1) / 20;

        if (mCurrentFishUI == null)
        {
            yield return InitFishiUI();
        }
    }

    void OnDestroy()
    {
        if (request != null)
        {
            request.Unload();
        }
        Destroy(mCurrentFishUI);
        if (mCurrentFishUI != null)
        {
            Destroy(mCurrentFishUI);
        }
        if (colliderGO != null)
        {
            Destroy(colliderGO);
        }
    }

    void Update()
    {
        if (Input.GetMouseButtonUp(0) && !Global.busy && !ShipLevelUp.isBuying && ClickUIFinish && MapShipGuide.canRaycast)
        {
            Ray ray = Global.camera.cameraComponent.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;
            bool isHit = Physics.Raycast(ray, out hit, distance, LayerMask.GetMask("Map Raycast"));

            if (isHit)
            {
                ClickLogic(hit);
            }
        }

        // Recorded on press so ClickLogic can compare it with the release position.
        if (Input.GetMouseButtonDown(0))
        {
            clickPosition = Input.mousePosition;
        }

        // Hides the panel when the current island's rotation exceeds the map's rotation by more
        // than maxShowUIWuCha.
        if (mShipLevelUp != null && mShipLevelUp.Status() && mMap != null && mMap.mMapModel.GetRotation4CurrentIslandNO() - mMap.mMapModel.Rotation > maxShowUIWuCha)
        {
            mShipLevelUp.Status(false);
        }
    }

    void ClickLogic(RaycastHit hit)
    {
        // Treats the input as a drag, or ignores it while the panel is hiding or the game is
        // locked.
        if (Vector3.Distance(clickPosition, Input.mousePosition) > maxClickwucha || ShipLevelUp.isHiding || Global.locked)
            return;

        AudioPlayer.Play("IslandButtonShow.mp3");

        if (hit.collider.name.Contains("Chuan"))
        {
            // While the panel is visible, any of these taps closes it instead of opening another.
            if (mShipLevelUp == null || mShipLevelUp.Status() == false)
            {
                MapManager.Instance.mapModel.canMove = false;
                ClickUIFinish = false;
                // The island number is the name of the hit's third ancestor; int.Parse throws if
                // that name is not numeric.
                islandNO = int.Parse(hit.transform.parent.parent.parent.name);
                StartCoroutine(ShowUI(islandNO, true));
            }
            else
            {
                mShipLevelUp.GoBackToMapByBuy();
            }
        }
        else if (hit.collider.name.Contains("yuchang"))
        {
            if (mShipLevelUp == null || mShipLevelUp.Status() == false)
            {
                MapManager.Instance.mapModel.canMove = false;
                ClickUIFinish = false;
                // Fishing-ground colliders sit one level deeper, so the fourth ancestor carries
                // the island number.
                islandNO = int.Parse(hit.transform.parent.parent.parent.parent.name);
                StartCoroutine(ShowUI(islandNO, false));
            }
            else
            {
                mShipLevelUp.GoBackToMapByBuy();
            }
        }
        else if (hit.collider.name == "Root" && !MapShipGuide.isGuiding)
        {
            if (mShipLevelUp == null || mShipLevelUp.Status() == false)
            {
                islandNO = int.Parse(hit.transform.parent.name);
                // Only islands up to the reached IslandId open the panel.
                if (islandNO <= MapManager.Instance.mapModel.IslandId)
                {
                    MapManager.Instance.mapModel.canMove = false;
                    ClickUIFinish = false;
                    if (mMap.GetShipPositonByNO(islandNO) != null)
                    {
                        StartCoroutine(ShowUI(islandNO, true));
                    }
                    else
                    {
                        // With no ship position the flags are restored at once, since no coroutine
                        // will do it.
                        ClickUIFinish = true;
                        MapManager.Instance.mapModel.canMove = true;
                    }
                }
            }
            else
            {
                mShipLevelUp.GoBackToMapByBuy();
            }
        }
        else if (hit.collider.name == "Lock" && !MapShipGuide.isGuiding)
        {
            if (mShipLevelUp == null || mShipLevelUp.Status() == false)
            {
                islandNO = int.Parse(hit.transform.parent.name);
                // Locked islands up to totalMap are reachable for viewing.
                if (islandNO <= MapManager.Instance.mapModel.totalMap)
                {
                    MapManager.Instance.mapModel.canMove = false;
                    ClickUIFinish = false;
                    StartCoroutine(MoveToLockIsland(islandNO));
                }
            }
            else
            {
                mShipLevelUp.GoBackToMapByBuy();
            }
        }
    }
    /// <summary>
    /// 显示UI界面
    /// </summary>
    /// <param name="islandNO">岛屿ID</param>
    /// <param name="playAnimation"></param>
    /// <returns></returns>
    IEnumerator ShowUI(int islandNO, bool playAnimation = true)
    {
        // While the player is on island 1, this shows an unlock tip with the value 2. It then
        // gives control back without moving.
        if (MapManager.Instance.mapModel.IslandId == 1) // 限制地图解锁
        {
            TopTip.Show(string.Format(Language.GetText("UI.Map.unlock"), 2));
            MapManager.Instance.mapModel.canMove = true;
            ClickUIFinish = true;
            yield break;
        }
        yield return mMap.mapOperate.MoveToIsLandSlowly(islandNO);
        while (mShipLevelUp == null) yield return null;
        // The panel is mirrored when the island's ship lies left of MapModel.CentreLine_X.
        yield return mShipLevelUp.initData(MapManager.Instance.mapModel.IslandInfos[islandNO - 1], islandNO, mMap.GetShipPositonByNO(islandNO).position.x < MapModel.CentreLine_X ? true : false);
        // Level 3 is the highest. The panel is hidden, and its fade-out completion sets
        // ClickUIFinish back.
        if (MapManager.Instance.mapModel.IslandInfos[islandNO - 1].CurrentlLevel == 3)
        {
            mShipLevelUp.Status(false);
            MapManager.Instance.mapModel.canMove = true;
        }
        else
        {
            if (MapManager.Instance.mapshipguide != null && MapManager.Instance.mapshipguide.NeedGuide)
            {
                MapManager.Instance.mapshipguide.CurrentMapShipGuideStatus = MapShipGuideStatus.UIShip;
            }
            mShipLevelUp.Status(true);
        }
    }

    /// <summary>
    /// 解锁下一场景
    /// </summary>
    /// <param name="islandNO">岛屿ID</param>
    /// <returns></returns>
    IEnumerator MoveToLockIsland(int islandNO)
    {
        // Only moves the camera; no panel is opened for a locked island.
        yield return mMap.mapOperate.MoveToIsLandSlowly(islandNO);
        ClickUIFinish = true;
        MapManager.Instance.mapModel.canMove = true;
    }

    IEnumerator InitFishiUI()
    {
        request = GameAssets.LoadAsync<GameObject>("Map/ShipLevelUp");
        yield return request;
        fishUIPrefab = request.asset as GameObject;
        mCurrentFishUI = Instantiate(fishUIPrefab) as GameObject;
        mShipLevelUp = mCurrentFishUI.GetComponent<ShipLevelUp>();
        // Gives the panel this object so its fade completions can set ClickUIFinish.
        mShipLevelUp.SetModel(this);
    }

    public bool ShipLevelUpIsInit()
    {
        return mShipLevelUp != null;
    }

    /// <summary>
    /// Valid only once ShipLevelUpIsInit() returns true; before that mShipLevelUp is null.
    /// </summary>
    public Transform LevelZero
    {
        get
        {
            return mShipLevelUp.LevelZero;
        }
    }
}
