/*
 * Runs the move to the next island. Show fetches the next-island response, creates the panel once
 * from a prefab loaded in the background, and starts preloading the next island's bundles. When
 * the camera is on the island, it also plays a camera path with fireworks. If the current island
 * is not completed it returns to the island; otherwise it shows the popup, whose confirm button
 * hides it and runs Find. Find applies the response, waits for the preload, builds the new island,
 * opens a gift box and unloads the previous island's bundles. The static json and
 * playCameraPathAnimCount carry state from Show to Find.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using LitJson;

public class FindNewIslandPanel : MonoBehaviour {
    /// <summary>
    /// The single panel, created by the first Show and reused by later calls.
    /// </summary>
    private static FindNewIslandPanel mInstance = null;

    /// <summary>
    /// Kept so OnDestroy can unload the panel prefab that Show loaded.
    /// </summary>
    private static GameAssetRequest request;

    public Button confirmButton;
    public GameObject fireworksPrefab;
    /// <summary>
    /// Stays -1 until PlayAudio starts the sound; PlayFireworks uses it to stop that sound.
    /// </summary>
    private int fireworksAudioId = -1;

    public PlumpText title1;
    public PlumpText title2;

    public GameObject islandLoadingPrefab;
    /// <summary>
    /// Average progress (0 to 1) of the four next-island bundles, written by LoadResource and
    /// polled by Find.
    /// </summary>
    private float resourceProgress = 0f;

    private Popup popup;
    private bool mVisible = false;
    private IslandData islandData;
    private IslandLoading loading;

    /// <summary>
    /// 摄像机动画是否是结束位置
    /// </summary>
    public static bool isCameraAtEndPos {
        get {
            // The count goes up after each finished camera path and is reset to 0 by a successful
            // Find, so a second Show before that (such as the retry after a bad network) skips the
            // camera path.
            if (playCameraPathAnimCount > 0) {
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Server response, shared by Show and Find; Find reuses it or fetches again when it is null,
    /// and on success replaces it with its "data" node.
    /// </summary>
    private static JsonData json = null;
    private static int playCameraPathAnimCount = 0;


    private void Awake() {
        popup = GetComponent<Popup>();
        popup.showDuration = popup.hideDuration = 0.3f;
        islandData = Global.islandData;
    }

    private void Start() {
        confirmButton.onClick.AddListener(OnConfirm);
    }

    #region Show
    private void OnDestroy() {
        request.Unload();
    }

    public static IEnumerator Show() {
        // Cleared before the request, so a Find that runs during the wait sees null and fetches on
        // its own.
        json = null;
        HTTPOperation operation = HTTP.Submit("userplanet/next/");
        yield return operation;
        json = operation.GetJsonData();

        // The prefab is only loaded on the first call, with Global.locked held during the load.
        if (mInstance == null) {
            Global.locked = true;
            request = GameAssets.LoadAsync<GameObject>("NewIsland/FindNewIslandPanel");
            yield return request;

            GameObject prefab = request.asset as GameObject;
            GameObject go = Instantiate<GameObject>(prefab);
            mInstance = go.GetComponent<FindNewIslandPanel>();
            Global.locked = false;
        }

        // Preloading starts even when the camera is not on the island, so the bundles may already
        // be ready when Find waits for them.
        CoroutineProxy.Start(mInstance.LoadResource());

        // Outside the island view, Show stops here: the panel is never made visible and no popup
        // appears.
        if (Global.camera.status != CameraStatus.Island) {
            yield break;
        }

        Global.locked = true;
        Global.isFindingNewIsland = true;		//发现新岛屿状态 搜索时不设置等级经验

        while (Global.camera.focusing) {
            yield return 0;
        }

        yield return Global.camera.EnableAnimator(false);
        // PlayFireworks keeps its loop running for as long as this flag stays true.
        mInstance.mVisible = true;

        CameraPathAnimator findNewIslandCameraPath = GameObject.Find("FindNewIslandCameraPath").GetComponent<CameraPathAnimator>();
        // The path plays only once per discovery; see isCameraAtEndPos.
        if (findNewIslandCameraPath != null && !isCameraAtEndPos) {
            EventCenter.Invoke("WheelActive", false);
            Utils.SetMainUIActive(false);
            if (PearlController.pearl != null) {
                PearlController.pearl.ShowPearl(false);
            }
            
            findNewIslandCameraPath.Play();
            CoroutineProxy.Start(mInstance.PlayFireworks());
            CoroutineProxy.Start(mInstance.PlayAudio());
            
            while (findNewIslandCameraPath.isPlaying) {
                yield return 0;
            }

            findNewIslandCameraPath.Stop();
            playCameraPathAnimCount++;
        }

        // Always yields at least one frame, then waits out any camera focus begun during the path.
        do {
            yield return 0;
        } while (Global.camera.focusing);
        yield return 0;
        Global.locked = false;

        // For an incomplete island the UI is restored and the preloaded next-island bundles are
        // unloaded, without showing the popup.
        if (!mInstance.islandData.isCompleted) {
            mInstance.Back2Island();
            yield break;
        }

        yield return mInstance.ShowInternal();
    }

    private IEnumerator ShowInternal() {
        // German and Turkish put the island name on the first line and the title on the second;
        // every other language does the reverse.
        switch (Language.CurrentLanguage) {
            case "German":
            case "Turkish":
                title1.text = AssetBundleManager.islandAssets[Global.islandData.islandId].islandName;
                title2.text = Language.GetText("FindNewIsland.title");
                break;
            default:
                title1.text = Language.GetText("FindNewIsland.title");
                title2.text = AssetBundleManager.islandAssets[Global.islandData.islandId].islandName;
                break;
        }
        yield return popup.Show(false);
    }
    #endregion

    #region Hide
    public static void Hide() {
        if (mInstance != null) {
            mInstance.HideInternal();
        }
    }

    public void HideInternal() {
        // Guards against a second hide, so the popup's hide animation does not start twice.
        if (!mVisible) {
            return;
        }
        mVisible = false;
        CoroutineProxy.Start(popup.Hide(false));
    }
    #endregion

    #region Evnets
    private void OnConfirm() {
        // Hiding clears mVisible, which also lets PlayFireworks leave its loop.
        HideInternal();
        CoroutineProxy.Start(Find());
    }
    #endregion

    #region Find
    private IEnumerator Find() {
        Global.locked = true;

        if (json == null) {
            Global.loadingActive = true;
            HTTPOperation operation = HTTP.Submit("userplanet/next/");
            yield return operation;
            Global.loadingActive = false;
            json = operation.GetJsonData();
        }

        // ret 0 means success; a missing ret gives int.MinValue and goes to the else branch.
        if (JsonUtils.GetInt(json, "ret", int.MinValue) == 0) {
            json = JsonUtils.GetJson(json, "data");
            GiftBox.nextRewardJson = JsonUtils.GetJson(json, "next_reward");
            Global.userData.ParseFromNewIsland(json);
            Global.userData.ParsePayHabbit(json);
            playCameraPathAnimCount = 0;
        } else {
            // Without a usable ret the response is treated as a network failure, and Show runs
            // again to fetch and present the panel anew.
            if (json == null || !json.Keys.Contains("ret")) {
                NetUtils.BadNetwork();
                yield return Show();

                Global.locked = false;
                yield break;
            }

            // A non-zero ret rebuilds the current island from the planet data in the response.
            Back2Island(json);
            Global.locked = false;
            yield break;
        }

        if (loading == null) {
            loading = Instantiate<GameObject>(islandLoadingPrefab).GetComponent<IslandLoading>();
        }
        // The loading screen only appears while preloading is unfinished.
        loading.gameObject.SetActive(resourceProgress != 1f);

        // The exact comparison ends because LoadResource sets the value to exactly 1f when it
        // finishes.
        while (resourceProgress != 1f) {
            loading.progress = resourceProgress;
            yield return 0;
        }

        loading.gameObject.SetActive(false);

        yield return MapManager.Instance.InitMapUI();
        yield return MapManager.Instance.map.C_ToMap(ToMapType.FindNewIsland);

        yield return Global.selfIsland.CreatIsland();
        yield return MapManager.Instance.map.ToMain();
        if (PearlController.pearl != null) {
            PearlController.pearl.ShowPearl(true);
        }

        Global.locked = false;
        Global.maskActive = true;
        yield return GiftBox.Init();
        yield return GiftBox.Instance.OpenGiftBox();

        EventCenter.Invoke("NewIsland", null);
        EventCenter.Invoke("WheelActive", true);
        EventCenter.Invoke("NewIslandEnergy", json);

        yield return Global.camera.Play(CameraStatus.Play, 0.3f);

        Global.maskActive = false;
        Utils.SetMainUIActive(true);

        Destroy(GiftBox.Instance);

        // 释放上次岛上的资源
        IslandAsset lastIslandAsset = AssetBundleManager.islandAssets[Global.islandData.islandId - 1];
        ScenesAssets lastScene = AssetBundleManager.scenesAssets[MapModel.GetSceneNumFromIslandNum(Global.islandData.islandId - 1)];

        AssetBundleManager.Unload(lastIslandAsset.islandAssetBundle, true);
        AssetBundleManager.Unload(lastIslandAsset.wheelAssetBundle, true);
        AssetBundleManager.Unload(lastIslandAsset.uiIslandAssetBundle, true);
        AssetBundleManager.Unload(lastScene.mainSceneAssetBundle, true);

        // Runs at least one frame and keeps isFindingNewIsland set until the wheel stops playing.
        do {
            yield return null;
        } while (Wheel.playing);
        Global.isFindingNewIsland = false;
    }

    /// <summary>
    /// With no json (incomplete island) this only restores the UI and unloads the next island's
    /// bundles. With json, it also parses buildings from data.planet and rebuilds the island.
    /// </summary>
    private void Back2Island(JsonData json = null) {
        Global.camera.animatorEnabled = true;
        mInstance.mVisible = false;
        Global.isFindingNewIsland = false;

        EventCenter.Invoke("UIMainToggle", true);
        EventCenter.Invoke("UIMenuButtonToggle", true);
        Global.buildButtonVisible = true;

        // 释放下一个岛的资源
        AssetBundleManager.Unload(AssetBundleManager.islandAssets[islandData.islandId + 1].islandAssetBundle, true);
        AssetBundleManager.Unload(AssetBundleManager.islandAssets[islandData.islandId + 1].wheelAssetBundle, true);
        AssetBundleManager.Unload(AssetBundleManager.islandAssets[islandData.islandId + 1].uiIslandAssetBundle, true);
        AssetBundleManager.Unload(AssetBundleManager.scenesAssets[MapModel.GetSceneNumFromIslandNum(islandData.islandId + 1)].mainSceneAssetBundle, true);

        if (json == null) {
            return;
        }

        json = JsonUtils.GetJson(json, "data");
        json = JsonUtils.GetJson(json, "planet");

        Global.selfIsland.data.ParseBuildings(json);
        // Started on this component, so the rebuild is tied to this panel's lifetime.
        StartCoroutine(Global.selfIsland.CreatIsland());
    }
    #endregion

    private IEnumerator LoadResource() {
        resourceProgress = 0f;
        int islandId = islandData.islandId;
        // Clamped to maxIslandId, so on the last island (islandId 5, max 5) the bundles of island
        // 5 itself are loaded.
        int nextIslandId = Mathf.Min(islandId + 1, Global.userData.maxIslandId);
        Dictionary<string, AssetBundleOperation> assetBundleOperations = new Dictionary<string, AssetBundleOperation>();
        assetBundleOperations.Add("island", AssetBundleManager.Load(AssetBundleManager.islandAssets[nextIslandId].islandAssetBundle));
        assetBundleOperations.Add("ui_island", AssetBundleManager.Load(AssetBundleManager.islandAssets[nextIslandId].uiIslandAssetBundle));
        assetBundleOperations.Add("wheel", AssetBundleManager.Load(AssetBundleManager.islandAssets[nextIslandId].wheelAssetBundle));
        assetBundleOperations.Add("scene", AssetBundleManager.Load(AssetBundleManager.scenesAssets[MapModel.GetSceneNumFromIslandNum(nextIslandId)].mainSceneAssetBundle));

        // Each frame the progress of the four loads is averaged. For example, 1, 1, 0.5 and 0.5
        // give 0.75.
        while (true) {
            int count = 0;
            float totalProgress = 0f;
            string reloadKey = null;
            foreach (KeyValuePair<string, AssetBundleOperation> keyValue in assetBundleOperations) {
                count++;
                // A finished load with an error ends this pass early, so no progress is published
                // for that frame.
                if (keyValue.Value.isDone && !string.IsNullOrEmpty(keyValue.Value.error)) {
                    reloadKey = keyValue.Key;
                    break;
                }
                totalProgress += keyValue.Value.progress;
            }

            // After a 3 second pause, the failed bundle is unloaded with false and loaded again by
            // the same name, and the pass starts over.
            if (!string.IsNullOrEmpty(reloadKey)) {
                yield return new WaitForSeconds(3);
                AssetBundleManager.Unload(assetBundleOperations[reloadKey].assetBundleName, false);
                assetBundleOperations[reloadKey] = AssetBundleManager.Load(assetBundleOperations[reloadKey].assetBundleName);
                continue;
            }

            resourceProgress = count > 0 ? totalProgress / count : 0f;
            if (resourceProgress >= 1f) {
                break;
            }

            yield return 0;
        }

        // Forces exactly 1f so that the != 1f loop in Find ends.
        resourceProgress = 1f;
    }

    /// <summary>
    /// The instance lives while the panel is visible. Once the panel hides, this waits 1.2 s, stops
    /// the fireworks sound and exits; the instance is destroyed 2 s later.
    /// </summary>
    private IEnumerator PlayFireworks() {
        GameObject firework = (GameObject)Instantiate(fireworksPrefab);
        while (mVisible) {
            yield return 0;
            if (!mVisible) {
                yield return new WaitForSeconds(1.2f);
                AudioPlayer.Stop(fireworksAudioId);
            }
        }
        
        Destroy(firework, 2f);
    }

    private IEnumerator PlayAudio() {
        fireworksAudioId = AudioPlayer.Play("Fireworks.mp3");
        // Nothing follows this wait; PlayFireworks stops the sound instead.
        yield return new WaitForSeconds(9.64f);
    }
}
