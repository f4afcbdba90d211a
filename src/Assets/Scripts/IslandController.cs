/*
 * Drives the player's own island visuals in response to events, and registers its handlers only
 * while the component is enabled. Awake publishes the Island component as Global.selfIsland. On
 * game start the repair panel is loaded once, and Update shows it only while the camera rests on
 * the island. Build and attack events run coroutines that focus the camera, play effects and
 * prefabs, and tween the old and new buildings. Building focus positions are cached in world space
 * per island id.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using Holoville.HOTween;

public class IslandController : MonoBehaviour
{

    /// <summary>
    /// Seconds the camera takes to focus on a building that is being built.
    /// </summary>
    const float focusTime = 1.8f;

    public RectTransform canvas;

    /// <summary>
    /// World-space focus positions keyed by building index; GetBuildPosition rebuilds the
    /// dictionary when the island id changes.
    /// </summary>
    Dictionary<int, Vector3> buildingFocusPositions;
    Island island;
    RepairPanel repairPanel;
    BuildStar buildStar;
    BuildEffect buildEffect;
    ObjectPool pool;

    /// <summary>
    /// Starts at -1 so the first GetBuildPosition call creates the dictionary.
    /// </summary>
    int cachedIslandId = -1;

    void Awake()
    {
        // Setting both lets code elsewhere, such as GameController.UpdateGame, reach this island
        // through Global.selfIsland.
        Global.selfIsland = island = GetComponent<Island>();
    }

    void OnEnable()
    {
        EventCenter.AddListener("GameStart", OnGameStart);
        EventCenter.AddListener("Build", OnBuild);
        EventCenter.AddListener("GetShield", OnGetShield);
        EventCenter.AddListener("CameraStatus", OnCameraChange);
        EventCenter.AddListener("BuildEffect", OnBuildEffect);
        EventCenter.AddListener("SelfBeAttacked", OnSelfBeAttacked);
    }

    void OnDisable()
    {
        EventCenter.RemoveListener("GameStart", OnGameStart);
        EventCenter.RemoveListener("Build", OnBuild);
        EventCenter.RemoveListener("GetShield", OnGetShield);
        EventCenter.RemoveListener("CameraStatus", OnCameraChange);
        EventCenter.RemoveListener("BuildEffect", OnBuildEffect);
        EventCenter.RemoveListener("SelfBeAttacked", OnSelfBeAttacked);
    }

    #region EventHandle
    void OnGameStart(object args)
    {
        // One-shot handler: the panel is loaded once per enable.
        EventCenter.RemoveListener("GameStart", OnGameStart);
        StartCoroutine(LoadRepairPanel());
    }

    void Update()
    {
        if (repairPanel != null)
        {
            // The panel is null until LoadRepairPanel finishes. It is hidden while the camera is
            // off the island or still focusing.
            repairPanel.visible = Global.camera.status == CameraStatus.Island && !Global.camera.focusing;
        }
    }
    #endregion
    IEnumerator LoadRepairPanel()
    {
        GameAssetRequest request = GameAssets.LoadAsync<GameObject>("Island/RepairPanel");
        yield return request;
        GameObject go = Instantiate<GameObject>(request.asset as GameObject);
        // Passing false keeps the prefab's local layout under the canvas instead of its world
        // position.
        go.transform.SetParent(canvas, false);
        repairPanel = go.GetComponent<RepairPanel>();
        repairPanel.visible = Global.camera.status == CameraStatus.Island;
    }

    #region BasicMethod

    void OnBuild(object args)
    {
        // The Hashtable must hold an int "index" and a bool "isShowStar", and may hold a float
        // "delay"; a value of another type makes the cast throw.
        Hashtable ht = (Hashtable)args;
        StartCoroutine(Build(ht));
    }

    IEnumerator Build(Hashtable ht)
    {
        int index = (int)ht["index"];
        // Only indexes 0 to 4 are accepted.
        if (index < 0 || index >= 5) {
            Debug.LogError(string.Format("Build failed.{0}", index));
            yield break;
        }
        Vector3 buildingPosition = GetBuildPosition(island.data.islandId, index);
        Global.camera.Focus(buildingPosition, focusTime);

        float delay = ht.ContainsKey("delay") ? (float)ht["delay"] : 0f;
        if (delay > 0f)
        {
            yield return new WaitForSeconds(delay);
        }

        // The old building is fetched before CreatBuilding, because afterwards the same index
        // returns the new building.
        GameObject oldBuilding = island.GetBuilding(index);
        yield return island.CreatBuilding(index, true);
        GameObject newBuilding = island.GetBuilding(index);
        if (newBuilding == null)
        {
            Debug.LogError("Creat building failed.");
            yield break;
        }

        GameObject effect = Global.assets.buildingLevelUp;
        // Turning the effect off and on again restarts it even if it is still active.
        effect.SetActive(false);
        effect.SetActive(true);
        effect.transform.position = buildingPosition;

        // The new building stays hidden while the old one shrinks for 0.3 s and the 1 s wait
        // passes.
        newBuilding.SetActive(false);


        if ((bool)ht["isShowStar"])
        {
            StartCoroutine(this.StarFly(buildingPosition, 0.5f));
        }
        if (oldBuilding != null)
        {
            // scale效果变化
            HOTween.To(oldBuilding.transform, 0.3f, new TweenParms().Prop("localScale", // 过去的效果消失
                oldBuilding.transform.localScale * 0.3f));
        }
        yield return new WaitForSeconds(1f);
        if (oldBuilding != null)
        {
            Destroy(oldBuilding);
        }

        if (newBuilding != null)
        {
            newBuilding.SetActive(true);
            Vector3 newBuildingScale = newBuilding.transform.localScale;
            // Starts at 30% of its own scale and tweens back with overshoot; a scale of (1,1,1)
            // starts at (0.3,0.3,0.3).
            newBuilding.transform.localScale = newBuildingScale * 0.3f;
            // scale效果变化
            HOTween.To(newBuilding.transform, 0.5f, new TweenParms().Prop("localScale", // 新的效果变化
                        newBuildingScale)
                    .Ease(EaseType.EaseOutBack));

        }
    }

    /// <summary>
    /// Waits Delay seconds, then raises "StarFly" with the building position.
    /// </summary>
    IEnumerator StarFly(Vector3 buildingPosition, float Delay = 0)
    {
        yield return new WaitForSeconds(Delay);
        EventCenter.Invoke("StarFly", buildingPosition);
    }


    void OnGetShield(object args)
    {
        if (island.shield.gameObject.activeSelf)
        {
            island.shield.gameObject.SetActive(false);
        }
        island.shield.TransformScale(null, Vector3.zero);
        island.shield.PlayFlicker(true);
    }

    void OnCameraChange(object args)
    {
        if (Global.camera.status == CameraStatus.Island)
        {
            island.data.TryFindNewIsland();
        }
    }

    void OnBuildEffect(object args)
    {
        // Only one BuildEffect is added; later events do nothing while this field holds it.
        if (buildEffect == null)
        {
            buildEffect = canvas.gameObject.AddComponent<BuildEffect>();
            StartCoroutine(buildEffect.Play());
        }
    }

    void OnSelfBeAttacked(object args)
    {
        StartCoroutine(SelfBeAttacked(args));
    }

    IEnumerator SelfBeAttacked(object args)
    {
        JsonData json = args as JsonData;
        // The "id" field is 1-based, so a missing id gives index -1.
        int index = JsonUtils.GetInt(json, "id", 0) - 1;
        bool defend = JsonUtils.GetBool(json, "defend", false);
        GameObject building = island.GetBuilding(index);
        if (building == null)
        {
            Debug.LogError("User has no building to attack. index:" + index);
            yield break;
        }
        Vector3 buildingPosition = Island.GetBombConfig(island.data.islandId, index);

        if (island.shield.gameObject.activeSelf)
        {
            island.shield.gameObject.SetActive(false);
        }
        if (defend)
        {
            island.shield.TransformScale(building, buildingPosition);
            Vector3 breakPosition;
			// The break offset depends on the shield scale. At scale 1, subtracting (0,-1,-2)
			// moves up 1 and forward 2, so (5,0,3) becomes (5,1,5); otherwise (1,1,1) is added.
			if (island.shield.scale == 1f) {
			    breakPosition = buildingPosition - new Vector3(0f, -1f, -2f);
			}
			else {
			    breakPosition =  buildingPosition + Vector3.one;
			}
            island.shield.breakPosition = breakPosition;
            island.shield.PlayFlicker(true);
            island.shield.PlayBomb();
            AudioPlayer.Play("AttackShieldCrack.mp3");
        }
        else
        {
            // Without a defense, a bomb prefab is placed at the building's position and the
            // building at that index is recreated.
            ResourceRequest reqeust = Resources.LoadAsync<GameObject>("Prefabs/Island/BuildingBomb");
            yield return reqeust;
            GameObject prefab = reqeust.asset as GameObject;
            GameObject buildingBomb = Instantiate<GameObject>(prefab);
            buildingBomb.transform.SetParent(island.transform);
            buildingBomb.transform.localPosition = buildingPosition;
            StartCoroutine(island.CreatBuilding(index, true));
        }
    }
    #endregion


    /// <summary>
    /// The cache is keyed by island.data.islandId, while the islandId argument is used only for the
    /// config lookup.
    /// </summary>
    Vector3 GetBuildPosition(int islandId, int buildingIndex)
    {
        if (cachedIslandId != island.data.islandId)
        {
            buildingFocusPositions = new Dictionary<int, Vector3>();
            cachedIslandId = island.data.islandId;
        }

        if (!buildingFocusPositions.ContainsKey(buildingIndex))
        {
            // TransformPoint treats the config value as a local point of this island and turns it
            // into world space.
            buildingFocusPositions[buildingIndex] = transform.TransformPoint(Island.GetBuildConfig(islandId, buildingIndex));
        }

        return buildingFocusPositions[buildingIndex];
    }
}
