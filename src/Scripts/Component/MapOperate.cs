/*
 * Turns mouse drags or touch swipes into changes of a shared map model's Rotation, so the map
 * scrolls between numbered islands and snaps or flings to an island when input ends. Update calls
 * MapSlide each frame unless Global.busy or a ship guide is running, and the platform check in
 * Start picks which input handler runs. Both handlers share currentSpeed and IsSliding with
 * MoveToIsLandQuikly, which eases Rotation to an island's stored position plus a fixed offset; new
 * drag input stops that coroutine. Other callers get an instant jump, tweened moves (some setting
 * Global.locked), island-unlock and ship level-up sequences.
 */
using UnityEngine;
using System.Collections;
using GameUtil;
using Holoville.HOTween;
public class MapOperate : MonoBehaviour {
    public ControlType controlType;
    private Map mMap;
    /// <summary>
    /// Smoothed vertical drag speed. Its sign picks the fling direction, and it is reset to 0 once
    /// a fling starts.
    /// </summary>
    float currentSpeed = 0f;
    float minSpeed = 10f;
    float rotSpeedScalar = 1;
    /// <summary>
    /// Both limits are speed thresholds, not distances: a magnitude at or below the minimum counts
    /// as no drag, and anything above the maximum is clamped to it.
    /// </summary>
    float minSlideDistance = 10f;
    float maxSlideDistance = 350;
    Coroutine MapSlideCoroutine = null;
    /// <summary>
    /// True while MoveToIsLandQuikly is moving the map; clearing it ends that coroutine's loop and
    /// lets a new snap start.
    /// </summary>
    public bool IsSliding = false;
    void Awake() {
        mMap = MapManager.Instance.map;
    }
    void OnDestroy() {
    }
    // Use this for initialization
    void Start() {
        // On platforms matching neither check, controlType keeps its inspector value.
        if (Utils.IsWebGL() || Utils.IsUnityEditor()) {
            controlType = ControlType.mouseControl;
        } else if (Utils.IsAndroid() || Utils.IsIPhone()) {
            controlType = ControlType.touchControl;
        }
        // maxRotation is static on MapModel, so this limit, based on the user's highest island,
        // applies to every map model.
        MapModel.maxRotation = 0.0178944f + MapManager.Instance.mapModel.GetRotation4IslandNO(Global.userData.maxIslandId);
    }
    void Update() {

        if (Global.busy || MapShipGuide.isGuiding) return;
        MapSlide();
    }
    void MapSlide() {

        if (controlType == ControlType.mouseControl) {
            OnMouseSlide();
        } else if (controlType == ControlType.touchControl) {
            OnTouchSlide();
        }
    }
    /// <summary>
    /// 鼠标滑动操作
    /// </summary>
    void OnMouseSlide() {
        if (Input.GetMouseButton(0)) {
            // Speed is the mouse Y delta per second, lerped halfway from the previous value and
            // then halved. From 0, an axis of 0.5 at deltaTime 0.02 gives 25, lerp 12.5, halved
            // 6.25, which is at most 10 and becomes 0.
            currentSpeed = Mathf.Lerp(currentSpeed, Input.GetAxis("Mouse Y") / Time.deltaTime, 0.5f) * 0.5f;
            if (Mathf.Abs(currentSpeed) <= minSlideDistance)
                currentSpeed = 0;
            if (Mathf.Abs(currentSpeed) > maxSlideDistance)
                currentSpeed = currentSpeed > 0 ? maxSlideDistance : -maxSlideDistance;
            // IsSliding is cleared before stopping, or the next MoveToIsLandQuikly would exit at
            // its guard. MapSlideCoroutine is not nulled, so Stop runs again on every dragging
            // frame.
            if (MapSlideCoroutine != null) {
                IsSliding = false;
                CoroutineProxy.Stop(MapSlideCoroutine);
            }
            // Positive (upward) speed lowers Rotation. At the 350 cap and deltaTime 0.02, one
            // frame moves it by 0.007.
            MapManager.Instance.mapModel.Rotation -= Time.deltaTime * currentSpeed * rotSpeedScalar / 1000;
        } else {
            // On release with no speed left, the map snaps back to the current island unless it is
            // already near or a snap is running.
            if (currentSpeed == 0) {
                if (!mMap.NearDestination(MapManager.Instance.mapModel.CurrentIslandNum) && !IsSliding) {
                    MapSlideCoroutine = CoroutineProxy.Start(MoveToIsLandQuikly(MapManager.Instance.mapModel.CurrentIslandNum));
                }
                return;
            }
            // Fling tiers: magnitude 100 or more moves 3 islands, 70 or more moves 2, and anything
            // above 10 moves 1. Negative speed moves to higher numbers. Zeroing the speed sends
            // later frames into the snap-back branch, which waits while IsSliding is set.
            if (Mathf.Abs(currentSpeed) >= 100) {
                MapSlideCoroutine = CoroutineProxy.Start(MoveToIsLandQuikly(MapManager.Instance.mapModel.CurrentIslandNum + (currentSpeed < 0 ? 3 : -3)));
                currentSpeed = 0;
            } else if (Mathf.Abs(currentSpeed) >= 70) {
                MapSlideCoroutine = CoroutineProxy.Start(MoveToIsLandQuikly(MapManager.Instance.mapModel.CurrentIslandNum + (currentSpeed < 0 ? 2 : -2)));
                currentSpeed = 0;
            } else if (Mathf.Abs(currentSpeed) >= minSlideDistance) {
                MapSlideCoroutine = CoroutineProxy.Start(MoveToIsLandQuikly(MapManager.Instance.mapModel.CurrentIslandNum + (currentSpeed < 0 ? 1 : -1)));
                currentSpeed = 0;
            }

        }
    }
    /// <summary>
    /// 触屏滑动操作
    /// </summary>
    void OnTouchSlide() {
        if (Input.touchCount > 0) {
            if (Input.GetTouch(0).phase == TouchPhase.Moved) {
                // The touch path reads the same "Mouse Y" axis but scales by 0.3. Began and Ended
                // phases change neither speed nor rotation while a finger is down.
                currentSpeed = Mathf.Lerp(currentSpeed, Input.GetAxis("Mouse Y") / Time.deltaTime, 0.5f) * 0.3f;
                if (Mathf.Abs(currentSpeed) <= minSlideDistance)
                    currentSpeed = 0;
                if (Mathf.Abs(currentSpeed) > maxSlideDistance)
                    currentSpeed = currentSpeed > 0 ? maxSlideDistance : -maxSlideDistance;
                if (MapSlideCoroutine != null) {
                    IsSliding = false;
                    CoroutineProxy.Stop(MapSlideCoroutine);
                }
                MapManager.Instance.mapModel.Rotation -= Time.deltaTime * currentSpeed * rotSpeedScalar / 1000;
            } else if (Input.GetTouch(0).phase == TouchPhase.Stationary) {
                currentSpeed = Mathf.Lerp(currentSpeed, Input.GetAxis("Mouse Y") / Time.deltaTime, 0.5f) * 0.3f;
                if (Mathf.Abs(currentSpeed) <= minSlideDistance)
                    currentSpeed = 0;
                if (Mathf.Abs(currentSpeed) > maxSlideDistance)
                    currentSpeed = currentSpeed > 0 ? maxSlideDistance : -maxSlideDistance;
                if (MapSlideCoroutine != null) {
                    IsSliding = false;
                    CoroutineProxy.Stop(MapSlideCoroutine);
                }
                MapManager.Instance.mapModel.Rotation -= Time.deltaTime * currentSpeed * rotSpeedScalar / 1000;
            }
        } else {
            if (currentSpeed == 0) {
                if (!mMap.NearDestination(MapManager.Instance.mapModel.CurrentIslandNum) && !IsSliding) {
                    MapSlideCoroutine = CoroutineProxy.Start(MoveToIsLandQuikly(MapManager.Instance.mapModel.CurrentIslandNum));
                }
                return;
            }
            if (Mathf.Abs(currentSpeed) >= 100) {
                MapSlideCoroutine = CoroutineProxy.Start(MoveToIsLandQuikly(MapManager.Instance.mapModel.CurrentIslandNum + (currentSpeed < 0 ? 3 : -3)));
                currentSpeed = 0;
            } else if (Mathf.Abs(currentSpeed) >= 70) {
                MapSlideCoroutine = CoroutineProxy.Start(MoveToIsLandQuikly(MapManager.Instance.mapModel.CurrentIslandNum + (currentSpeed < 0 ? 2 : -2)));
                currentSpeed = 0;
            } else if (Mathf.Abs(currentSpeed) >= minSlideDistance) {
                MapSlideCoroutine = CoroutineProxy.Start(MoveToIsLandQuikly(MapManager.Instance.mapModel.CurrentIslandNum + (currentSpeed < 0 ? 1 : -1)));
                currentSpeed = 0;
            }
        }
    }
    /// <summary>
    /// 移动到对应编号岛屿
    /// </summary>
    /// <param name="index">岛屿编号  1 ~ length</param>
    public void MoveToIsLand(int index) {
        // Index is 1-based. Bad input is logged and ignored, and an empty islandPosition array is
        // also rejected.
        if (index < 1 || index > mMap.Islands.Length || mMap.islandPosition.Length <= 0) {
            Debug.LogError("岛屿标号不对 : " + index + "MapScene.Instance.isLands.Length = " + mMap.Islands.Length + "MapScene.Instance.islandPosition.Length = " + mMap.islandPosition.Length);
            return;
        }
        // The 0.015 offset matches the other move methods, so every method stops at the same angle
        // for an island.
        MapManager.Instance.mapModel.Rotation = mMap.islandPosition[index - 1] + 0.015f;
    }
    /// <summary>
    /// 移动到第index号岛屿(快速有减速效果)
    /// </summary>
    /// <param name="index"></param>
    public IEnumerator MoveToIsLandQuikly(int index) {
        // The guard lets only one snap run; a second call while one is running ends at once.
        if (IsSliding) yield break;
        IsSliding = true;
        // Clamping makes a fling past either end stop at the first or last island.
        if (index < 1) {
            index = 1;
        } else if (index > mMap.Islands.Length) {
            index = mMap.Islands.Length;
        }
        float Destination = mMap.islandPosition[index - 1] + 0.015f;
        float distance = 0.000047f;
        int Symbol = Destination - MapManager.Instance.mapModel.Rotation > 0 ? 1 : -1;
        float damping = 0.05f;
        while (IsSliding) {
            if (Mathf.Abs(Destination - MapManager.Instance.mapModel.Rotation) <= distance) {
                MapManager.Instance.mapModel.Rotation = Destination;
                IsSliding = false;
                yield break;
            } else {
                // Each step covers a rising fraction of the gap: 0.05, then 0.055, and so on. The
                // lerp factor reaches 1 after 190 steps, so the loop always arrives, usually first
                // by falling within 0.000047. Steps follow fixed updates, not frames.
                MapManager.Instance.mapModel.Rotation = Mathf.Lerp(MapManager.Instance.mapModel.Rotation, Destination, damping);
                damping += 0.005f;
                yield return new WaitForFixedUpdate();
            }
        }
    }
    /// <summary>
    /// 移动到第index号岛屿(缓慢)
    /// </summary>
    public IEnumerator MoveToIsLandSlowly(int index, float speedFactor = 1) {
        if (index < 1 || index > mMap.Islands.Length) {
            Debug.LogWarning("岛屿标号不对");
            yield break;
        }
        float Destination = mMap.islandPosition[index - 1] + 0.015f;
        float time = 0;
        // speedFactor is a mode, not a multiplier. 1 gives an eased tween, 0 gives a linear tween
        // scaled by distance, and any other value gives a fixed 3.5 s tween.
        if (speedFactor == 1) {
            if (!mMap.NearDestination(index)) {
                Global.locked = true;
                // Duration comes from mapModel.IslandId, not from the target: IslandId 5 gives
                // 0.75 × 4 = 3 s.
                time = 0.75f * (MapManager.Instance.mapModel.IslandId - 1);
                HOTween.To(MapManager.Instance.mapModel, time,
                       new TweenParms()
                       .Prop("Rotation", Destination)
                       .Ease(EaseType.EaseInOutQuad));
                yield return new WaitForSeconds(time);
                Global.locked = false;
            }
        } else if (speedFactor == 0) {
            if (!mMap.NearDestination(index)) {
                // This needs at least two positions and takes the first gap as the spacing between
                // islands.
                float LenthBetweenTwoIslands = mMap.islandPosition[1] - mMap.islandPosition[0];
                Global.locked = true;
                // A target two gaps away gives 0.5 × 2 = 1 s.
                time = 0.5f * Mathf.Abs(Destination - MapManager.Instance.mapModel.Rotation) / LenthBetweenTwoIslands;
                HOTween.To(MapManager.Instance.mapModel, time,
                                      new TweenParms()
                                      .Prop("Rotation", Destination)
                                      .Ease(EaseType.Linear));
                yield return new WaitForSeconds(time);
                Global.locked = false;
            }
        } else {
            // This branch skips the NearDestination check and the lock, and resumes after 3 s
            // while the tween runs 3.5 s.
            HOTween.To(MapManager.Instance.mapModel, 3.5f,
                                     new TweenParms()
                                     .Prop("Rotation", Destination)
                                     .Ease(EaseType.EaseInOutQuart));
            yield return new WaitForSeconds(3.0f);
        }
    }
    /// <summary>
    /// 出海地图时 定位岛屿
    /// </summary>
    public int GetIsland_For_IntoMap(ToMapType toMapType= ToMapType.Normal) {
		// Normal and any other type give the lowest island below islandId whose ship-upgrade cost
		// the user's money covers. With islandId 4, if island 1 is unaffordable and island 2 is
		// affordable, the result is 2. If none qualify, islandId itself is returned.
		switch (toMapType)
		{ 
		case ToMapType.Normal:
            default:
            if (MapManager.Instance.mapModel == null) {
                return Global.islandData.islandId;
            }

            int i = 1;
            for (; i < Global.islandData.islandId; i++) {
                if (Global.userData.money >= MapManager.Instance.mapModel.GetMoneyForUpgradeShip(i)) {
                    break;
                }
            }
            return i;
		// A new island was just found, so the map opens one island back.
		case ToMapType.FindNewIsland:
			return Global.islandData.islandId - 1;
        }
    }
    public IEnumerator SetShipModelLevel(int islandNo, int shipLevel, float seconds) {
        // The ship position is looked up by islandNo + 1. If none is found, the coroutine ends
        // without waiting.
        var trans = mMap.GetShipPositonByNO(islandNo + 1);
        if (trans != null) {
            MapGangkou gangKou = trans.GetComponentInChildren<MapGangkou>();
            yield return gangKou.LevelUp(islandNo, shipLevel, seconds);
        }
    }
    public IEnumerator FindNewIslandBuildRoad() {
        // The slow move (0.18 takes the 3.5 s branch) is started without waiting, so it runs
        // alongside road building.
        StartCoroutine(MoveToIsLandSlowly(Global.islandData.islandId, 0.18f));
        yield return mMap.RoadSAndSceneSRoot.BuidRoad(Global.islandData.islandId);
       
        // The real island is hidden while the lock-break animation plays. Afterwards the
        // placeholder and shadow are hidden, the island is shown again, and the lock object is
        // removed one second later.
        mMap.Islands[MapManager.Instance.mapModel.IslandId-1].gameObject.SetActive(false);
        FindNewIslandLock lockAnim = mMap.FindNewIslandLockIsland.GetComponent<FindNewIslandLock>();
        yield return lockAnim.LockBreakAnim();
        yield return new WaitForSeconds(0.1f);
        lockAnim.emptyIslandMode.SetActive(false);
        lockAnim.Shadow.SetActive(false);
        mMap.Islands[MapManager.Instance.mapModel.IslandId - 1].SetActive(true);
        yield return new WaitForSeconds(1);
        mMap.FindNewIslandLockIsland.SetActive(false);

        // Waits one more frame before the sequence ends.
        yield return 0;
    }
    /// <summary>
    /// Replaces the map taken in Awake; every later call uses the new one.
    /// </summary>
    public void SetModel(Map map) {
        this.mMap = map;
    }

}
