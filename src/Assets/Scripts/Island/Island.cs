/*
 * Builds and animates one island in the scene from its loaded asset bundle. CreatIsland tears down
 * the current model, loads the island's IslandConfig and lightmap, then instantiates the Land and
 * Shadow prefabs and up to five buildings. Each building loads in its own coroutine, so a newer
 * request for the same slot stops the older one. The data property supplies the building levels
 * and statuses to show, and setting it destroys whatever was built. Show and Hide tween the
 * transform between its starting position and a spot five units lower, while LateUpdate, every
 * eighth frame, toggles the hide effect and the shadow holder from the current height. Static
 * helpers share per-island configs across all instances and keep a bounded, least-recently-used
 * set of island bundles loaded.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Holoville.HOTween;

public class Island : MonoBehaviour
{
    private const string landName = "Land";
    private const string shadowName = "Shadow";
    /// <summary>
    /// Number of building slots per island; every per-slot array here and the five-entry arrays in
    /// IslandConfig are indexed 0 to 4.
    /// </summary>
    private const int buildingCount = 5;
    /// <summary>
    /// LateUpdate only does work on frames whose frameCount is a multiple of this, e.g. frames 8,
    /// 16 and 24.
    /// </summary>
    private const int updateInterval = 8;
    /// <summary>
    /// These thresholds are world-space y values compared with the island's current position in
    /// LateUpdate; they are absolute, not relative to showPosition.
    /// </summary>
    private const float underseaHeight = -3.6f;
    private const float transtionHeight = -4.2f;
    private const float hideEffectHeight = -4.5f;
    private const float effectLimitHeight = -3.2f;
    /// <summary>
    /// Island ids whose bundles CacheAssetBundle keeps loaded, oldest first; shared by all islands.
    /// </summary>
    private static List<int> cachedAssetBundles;
    /// <summary>
    /// One scene-root parent for the hide and show effects of every island, created by the first
    /// Awake that finds it missing.
    /// </summary>
    private static GameObject islandEffects;

    private GameObject[] buildings = new GameObject[buildingCount];
    private GameObject land;
    private GameObject shadow;
    private GameObject[] damageEffects = new GameObject[buildingCount];
    private Shield mShield;
    private Shield mShieldForAttack;
    private IslandEffectLimiter effectLimiter;

    private GameObjectProxy hideEffect;
    private GameObjectProxy showEffect;
    private GameObject waterSplashEffect;

    private Vector3 showPosition;
    private Vector3 hidePosition;

    /// <summary>
    /// One running load per building slot, so CreatBuilding can stop a pending load before starting
    /// another for the same slot.
    /// </summary>
    private Coroutine[] buildingCoroutines = new Coroutine[buildingCount];
    private Coroutine islandCoroutine;
    private Coroutine landCoroutine;
    /// <summary>
    /// The current Show or Hide position tween; each waits for it to finish before starting its own
    /// and resets it to null when done.
    /// </summary>
    private Tweener tweener;

    private IslandData mData;
    private bool mHideEffectActive = false;
    private bool mVisible = true;
    private bool showShadow = true;

    private bool mUndersea = false;
    private bool mTranstion = false;
    private bool mTweening = false;
    /// <summary>
    /// With these read-only flags false, shader swapping, renderer toggling and the undersea layer
    /// switch are skipped, and SetLayer always uses the Island layer.
    /// </summary>
    private static readonly bool changeShader = false;
    private static readonly bool changeLayer = false;
    /// <summary>
    /// Hide lowers the island by this offset: a show position at y 0 gives a hide position at y -5.
    /// </summary>
    public static readonly Vector3 hideOffset = new Vector3(0.0f, 5.0f, 0.0f);

    /// <summary>
    /// IslandConfig per island id, filled by LoadConfig and read by every Island instance and the
    /// static Get*Config lookups.
    /// </summary>
    public static Dictionary<int, IslandConfig> configs = new Dictionary<int, IslandConfig>();


    private void Awake()
    {
        // The position at Awake becomes the shown position that Show always returns to.
        showPosition = transform.position;
        hidePosition = showPosition - hideOffset;

        // Static, so it is overwritten by each island's Awake; all limiters clamp to the height of
        // the island that woke most recently.
        IslandEffectLimiter.positionY = transform.position.y;
        // The limiter object is named Shadow and later parents the loaded shadow prefab, so
        // activating or deactivating it shows or hides the shadow.
        GameObject effectLimiterGo = new GameObject(shadowName);
        effectLimiterGo.transform.SetParent(transform, false);
        effectLimiter = effectLimiterGo.AddComponent<IslandEffectLimiter>();
        effectLimiter.gameObject.SetActive(showShadow);

        if (islandEffects == null)
        {
            islandEffects = new GameObject("IslandEffects");
        }
        // The effects sit under the shared IslandEffects root rather than under the island, so
        // they stay at the island's original position and rotation while the island moves.
        hideEffect = new GameObjectProxy("Island/IslandHideEffect");
        hideEffect.SetParent(islandEffects.transform, false);
        hideEffect.position = transform.position;
        hideEffect.eulerAngles = transform.eulerAngles;
        hideEffect.SetActive(false);

        showEffect = new GameObjectProxy("Island/IslandShowEffect");
        showEffect.SetParent(islandEffects.transform, false);
        showEffect.position = transform.position;
        showEffect.eulerAngles = transform.eulerAngles;
        showEffect.SetActive(false);
    }

    private void LateUpdate()
    {
        // Nothing happens outside the Playing state, and then only on every eighth frame, so
        // height changes are noticed up to seven frames late.
        if (Global.gameStatus != GameStatus.Playing)
        {
            return;
        }
        if (Time.frameCount % Island.updateInterval != 0)
        {
            return;
        }
        if (changeShader)
        {
            undersea = transform.position.y < underseaHeight;
        }
        if (changeLayer)
        {
            transtion = transform.position.y < transtionHeight;
        }
        // The hide effect appears only when hideEffectActive requests it and the island is below
        // -4.5. A hidden island whose show y is 0 (hide y -5) reaches that height near the end of
        // its Hide tween.
        hideEffect.SetActive( mHideEffectActive && transform.position.y < hideEffectHeight);
        if (effectLimiter != null)
        {
            // The shadow holder stays on only while the island is above -3.2, so it goes off early
            // in a Hide tween and comes back as Show raises the island.
            effectLimiter.gameObject.SetActive(transform.position.y > effectLimitHeight);
        }


    }

    private void ChangeAllShader(bool transparent)
    {
        if (!changeShader)
        {
            return;
        }
        // Land is always swapped; a building is swapped only when its slot has a level above zero
        // and is not destroyed.
        this.ChangeShader(land, transparent);
        for (int i = 0; i < buildingCount; i++)
        {
            if (mData != null && mData.buildings[i] > 0 && mData.GetBuildingStatus(i) != IslandData.Building.Destroyed)
            {
                ChangeShader(buildings[i], transparent);
            }
        }
    }

    private void ChangeShader(GameObject go, bool transparent)
    {
        if (!changeShader)
        {
            return;
        }
        Shader shader = transparent ? Global.assets.islandTransparent : Global.assets.islandDefault;
        // toName is the name of the shader not being applied: when going transparent, it is the
        // default shader's name.
        string toName = (transparent ? Global.assets.islandDefault : Global.assets.islandTransparent).name;
        Utils.SetMeshShader(go, shader, toName);
    }

    public IEnumerator Show(bool animation)
    {
        // Returns at once if the island is already shown. mVisible flips before any waiting, so a
        // second Show is ignored and a later Hide can see the change.
        if (mVisible)
        {
            yield break;
        }
        mVisible = true;
        effectLimiter.gameObject.SetActive(showShadow);

        if (animation)
        {
            mTweening = true;
            // Waits for a running tween, such as an unfinished Hide, to complete, and gives up if
            // Hide is called in the meantime.
            while (tweener != null && !tweener.isComplete)
            {
                if (!mVisible)
                {
                    yield break;
                }
                yield return 0;
            }
            AudioPlayer.Play("IslandShow.mp3");
            ChangeAllShader(true);
            // Rises to showPosition over one second with an overshooting EaseOutBack; the island
            // is transparent during the move and opaque again when the tween ends.
            tweener = HOTween.To(transform, 1.0f, new TweenParms().Prop("position", showPosition).Ease(EaseType.EaseOutBack));
            // Turning the effect off before on re-enables it even if it was still active from an
            // earlier Show.
            showEffect.SetActive(false);
            showEffect.SetActive(true);
            while (tweener != null && !tweener.isComplete)
            {
                yield return 0;
            }
            ChangeAllShader(false);
            mTweening = false;
        }
        else
        {
            if (tweener != null)
            {
                // Without animation, any running tween is killed before the snap, so it cannot
                // keep moving the transform afterwards.
                HOTween.Kill(tweener);
            }
            transform.position = showPosition;
            ChangeAllShader(false);
        }
        tweener = null;
    }

    public IEnumerator Hide(bool animation)
    {
        if (!mVisible)
        {
            yield break;
        }
        mVisible = false;

        if (animation)
        {
            mTweening = true;
            while (tweener != null && !tweener.isComplete)
            {
                if (mVisible)
                {
                    yield break;
                }
                yield return 0;
            }
            // mVisible is already false here, so this always switches to the transparent shader
            // before sinking.
            ChangeAllShader(!mVisible);
            // Sinks to hidePosition over one second with EaseInQuad, accelerating downward.
            tweener = HOTween.To(transform, 1.0f, new TweenParms().Ease(EaseType.EaseInQuad).Prop("position", hidePosition));
            while (tweener != null && !tweener.isComplete)
            {
                yield return 0;
            }
            mTweening = false;
        }
        else
        {
            if (tweener != null)
            {
                HOTween.Kill(tweener);
            }
            ChangeAllShader(!mVisible);
            transform.position = hidePosition;
        }
        tweener = null;
        // The shadow holder goes off only after the move completes, though LateUpdate may already
        // have hidden it once the island fell below -3.2.
        effectLimiter.gameObject.SetActive(false);
    }

    public bool visible
    {
        get { return mVisible; }
    }

    public bool tweening
    {
        get { return mTweening; }
    }

    /// <summary>
    /// Setting this toggles renderers, as SetMeshEnabled does, on the land and on every standing
    /// building; assigning the current value again does nothing.
    /// </summary>
    public bool transtion
    {
        get { return mTranstion; }
        set
        {
            if (mTranstion == value)
            {
                return;
            }
            mTranstion = value;
            SetMeshEnabled(land, mTranstion);
            for (int i = 0; i < buildingCount; i++)
            {
                if (mData != null && mData.buildings[i] > 0 && mData.GetBuildingStatus(i) != IslandData.Building.Destroyed)
                {
                    SetMeshEnabled(buildings[i], mTranstion);
                }
            }
        }
    }

    /// <summary>
    /// Disables, when transtion is true, every mesh and skinned mesh renderer under go whose
    /// material uses neither island shader, and re-enables them when it is false; does nothing for
    /// a null object or when changeShader is off.
    /// </summary>
    private static void SetMeshEnabled(GameObject go, bool transtion)
    {
        if (go == null || !changeShader)
        {
            return;
        }
        MeshRenderer[] mrs = go.GetComponentsInChildren<MeshRenderer>();
        SkinnedMeshRenderer[] smrs = go.GetComponentsInChildren<SkinnedMeshRenderer>();
        if (mrs != null)
        {
            foreach (MeshRenderer mr in mrs)
            {
                Material material = Utils.GetSharedMaterial(mr);
                if (material.shader.name != Global.assets.islandTransparent.name && material.shader.name != Global.assets.islandDefault.name)
                {
                    mr.enabled = !transtion;
                }
            }
        }
        if (smrs != null)
        {
            foreach (SkinnedMeshRenderer smr in smrs)
            {
                Material material = Utils.GetSharedMaterial(smr);
                if (material.shader.name != Global.assets.islandTransparent.name && material.shader.name != Global.assets.islandDefault.name)
                {
                    smr.enabled = !transtion;
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds, one after another, only the slots whose current object name differs from the name
    /// derived from data; data must be non-null.
    /// </summary>
    public IEnumerator UpdateBuildings()
    {
        for (int i = 0; i < buildingCount; i++)
        {
            // For slot index 2 at level 3 with status 0, the expected name is "3_3_0", which is
            // also the name given to the container or wreck built for that slot.
            string buildingName = GetBuildingName(i, data.buildings[i], data.GetBuildingStatus(i));
            if (buildings[i] == null || buildings[i].name != buildingName)
            {
                yield return CreatBuilding(i);
            }
        }
    }

    /// <summary>
    /// Returns the slot's current object, either the container or the wreck, or null for an index
    /// outside 0 to 4 or for an empty slot.
    /// </summary>
    public GameObject GetBuilding(int index)
    {
        if (index < 0 || index >= buildings.Length)
        {
            return null;
        }
        return buildings[index];
    }

    //从AssetBundle中取出建筑物 （有打断机制）
    public IEnumerator CreatBuilding(int index, bool destroyOld = true)
    {
        if (data == null || index < 0 || index >= buildings.Length)
        {
            yield break;
        }

        // Stops an in-flight load for the same slot, so only the newest request can fill it.
        if (buildingCoroutines[index] != null)
        {
            StopCoroutine(buildingCoroutines[index]);
            buildingCoroutines[index] = null;
        }
        buildingCoroutines[index] = StartCoroutine(CreatBuildingInternal(index, destroyOld));
        // Yielding the started coroutine makes the caller wait until the load finishes or is
        // stopped.
        yield return buildingCoroutines[index];
    }

    private IEnumerator CreatLand()
    {
        // Stops a pending land load and destroys the current land and shadow before loading them
        // again.
        if (landCoroutine != null)
        {
            StopCoroutine(landCoroutine);
            landCoroutine = null;
        }
        if (land != null)
        {
            Destroy(land);
        }
        if (shadow != null)
        {
            Destroy(shadow);
        }

        landCoroutine = StartCoroutine(CreatLandInternal());
        yield return landCoroutine;
    }


    //从AssetBundle中取出建筑物
    private IEnumerator CreatBuildingInternal(int index, bool destroyOld = true)
    {
        // With destroyOld false, the previous object stays in the scene and only the slot
        // reference is replaced.
        if (destroyOld && buildings[index] != null)
        {
            Destroy(buildings[index]);
        }
        // Any damage effect goes back to the shared pool before a rebuild, since the new state may
        // not need one.
        if (damageEffects[index] != null)
        {
            Global.assets.buildingDamagePool.Recycle(damageEffects[index]);
            damageEffects[index] = null;
        }

        // A slot with level 0 or less that is not destroyed is left empty.
        if (data.buildings[index] <= 0 && data.GetBuildingStatus(index) != IslandData.Building.Destroyed)
        {
            buildings[index] = null;
            yield break;
        }
        string buildingName = GetBuildingName(index, data.buildings[index], data.GetBuildingStatus(index));
        // A destroyed building uses the shared wreck prefab, placed by the island's destroy
        // config, instead of a model from the island bundle. With no usable config (none loaded,
        // or a zero scale), nothing is placed.
        if (mData.GetBuildingStatus(index) == IslandData.Building.Destroyed)
        {
            SerializableTransform destroyConfig = GetDestroyConfig(mData.islandId, index);
            if (destroyConfig != null)
            {

                GameObject building = GameObject.Instantiate(Global.assets.buildingDestoryPrefab);
                building.gameObject.SetActive(true);
                building.name = buildingName;
                building.transform.SetParent(gameObject.transform, false);
                building.transform.localPosition = destroyConfig.position;
                building.transform.localEulerAngles = destroyConfig.eulerAngles;
                building.transform.localScale = destroyConfig.scale;
                buildings[index] = building;
            }
        }
        else
        {
            if (string.IsNullOrEmpty(buildingName))
            {
                Debug.LogError("BuildingName is null.");
                yield break;
            }
            AssetBundle assetBundle = GetLoadedIsland(mData.islandId);
            if (assetBundle == null)
            {
                Debug.LogError("AssetBundle is not loaded (May be unloaded). IslandID:" + mData.islandId);
                yield break;
            }
            // Loads the building prefab asynchronously, by its derived name, from this island's
            // bundle.
            AssetBundleRequest request = assetBundle.LoadAssetAsync(buildingName, typeof(GameObject));
            yield return request;

            GameObject perfab = request.asset as GameObject;
            if (perfab == null)
            {
                Debug.LogError("The AssetBundle has no this GameObject. buildingName:" + buildingName + " IslandID:" + mData.islandId);
                buildingCoroutines[index] = null;
                yield break;
            }

            // The container sits at the configured build point and the model is shifted back by
            // the same amount, so the model keeps its authored position under the island while the
            // container marks the build point. A build point of (2, 0, 3) gives the container (2,
            // 0, 3) and the model an extra local offset of (-2, 0, -3).
            Vector3 buildingPosition = GetBuildConfig(mData.islandId, index);

            GameObject container = new GameObject(buildingName);
            container.transform.SetParent(transform, false);
            container.transform.localPosition = buildingPosition;

            GameObject building = (GameObject)Instantiate(perfab);
            // A new instance takes the island's current look: transparent while hidden, with its
            // renderers set by the transtion flag.
            ChangeShader(building, !mVisible);
            SetMeshEnabled(building, mTranstion);
            building.transform.SetParent(container.transform, false);
            building.transform.localPosition -= buildingPosition;
            // With baked lighting on, the instance is tied to this island's lightmap, which
            // CreatIslandInternal loads before any building.
            if (Config.BackedGI)
            {
                LightmapSetter.SetIslandId(building, mData.islandId);
            }


            // Status 1 on a built slot adds a pooled damage effect at the configured damage
            // offset, parented to the island rather than to the container.
            if (building != null && data.buildings[index] > 0 && data.GetBuildingStatus(index) == 1)
            {
                GameObject effect = Global.assets.buildingDamagePool.Retrive();
                effect.transform.SetParent(transform);
                effect.transform.localPosition = GetDamageConfig(mData.islandId, index);
                damageEffects[index] = effect;
            }

            // The slot holds the container, whose name is the one UpdateBuildings compares.
            buildings[index] = container;
        }
        // Cleared on success, so DestroyIsland and CreatBuilding find no coroutine to stop.
        buildingCoroutines[index] = null;
    }

    private IEnumerator CreatLandInternal()
    {
        AssetBundle assetBundle = GetLoadedIsland(mData.islandId);
        if (assetBundle == null)
        {
            Debug.LogError("AssetBundle is not loaded. IslandID:" + mData.islandId);
            yield break;
        }

        // Loads the asset named Land and then the one named Shadow, each asynchronously; if Land
        // is missing, Shadow is not loaded.
        AssetBundleRequest request = assetBundle.LoadAssetAsync(landName, typeof(GameObject));
        yield return request;
        GameObject perfab = request.asset as GameObject;
        if (perfab == null)
        {
            Debug.LogError("The AssetBundle has no this GameObject. buildingName:Land IslandID:" + mData.islandId);
            landCoroutine = null;
            yield break;
        }
        land = (GameObject)Instantiate(perfab);
        SetLayer(land);
        land.transform.SetParent(transform, false);
        ChangeShader(land, !mVisible);
        SetMeshEnabled(land, mTranstion);
        if (Config.BackedGI)
        {
            LightmapSetter.SetIslandId(land, mData.islandId);
        }

        request = assetBundle.LoadAssetAsync(shadowName, typeof(GameObject));
        yield return request;
        perfab = request.asset as GameObject;
        if (perfab == null)
        {
            Debug.LogError("The AssetBundle has no this GameObject. buildingName: Shoadw  IslandID:" + mData.islandId);
            landCoroutine = null;
            yield break;
        }
        shadow = (GameObject)Instantiate(perfab);
        // The shadow goes under the limiter object, so it follows the limiter's height clamp and
        // is hidden whenever the limiter is deactivated.
        shadow.transform.SetParent(effectLimiter.transform, false);
        landCoroutine = null;
    }


    //创建整个岛
    public IEnumerator CreatIsland()
    {
        // Stops a previous whole-island build before starting a new one, then waits for the new
        // build.
        if (islandCoroutine != null)
        {
            StopCoroutine(islandCoroutine);
        }
        islandCoroutine = StartCoroutine(CreatIslandInternal());
        yield return islandCoroutine;
    }

    private IEnumerator CreatIslandInternal()
    {
        if (data == null)
        {
            yield break;
        }
        // The current build is destroyed before the bundle is checked, so a missing bundle still
        // leaves the island empty.
        DestroyIsland();

        AssetBundle assetBundle = GetLoadedIsland(mData.islandId);
        if (assetBundle == null)
        {
            Debug.LogError("AssetBundle is not loaded. IslandID:" + mData.islandId);
            yield break;
        }

        // Config and lightmap load before any model, because building placement reads the config.
        LoadConfig(mData.islandId);
        LightmapSetter.LoadLightmap(mData.islandId);
        yield return CreatLand();

        // Buildings load one at a time in slot order, after the land.
        for (int i = 0; i < buildingCount; i++)
        {
            yield return CreatBuilding(i);
        }

        islandCoroutine = null;
    }

    //删除整个岛
    public void DestroyIsland()
    {
        // Stops every pending load, destroys the land, shadow and buildings, returns damage
        // effects to the pool and hides the shields, which are kept for reuse by the lazy shield
        // getters.
        if (islandCoroutine != null)
        {
            StopCoroutine(islandCoroutine);
            islandCoroutine = null;
        }
        if (landCoroutine != null)
        {
            StopCoroutine(landCoroutine);
            landCoroutine = null;
        }
        if (land != null)
        {
            Destroy(land);
        }
        if (shadow != null)
        {
            Destroy(shadow);
        }

        for (int i = 0; i < buildingCount; i++)
        {
            if (buildingCoroutines[i] != null)
            {
                StopCoroutine(buildingCoroutines[i]);
                buildingCoroutines[i] = null;
            }
            if (buildings[i] != null)
            {
                Destroy(buildings[i]);
            }
            if (damageEffects[i] != null)
            {
                Global.assets.buildingDamagePool.Recycle(damageEffects[i]);
                damageEffects[i] = null;
            }
        }
        if (mShield != null)
        {
            mShield.gameObject.SetActive(false);
        }
        if (mShieldForAttack != null)
        {
            mShieldForAttack.gameObject.SetActive(false);
        }
    }

    public IslandData data
    {
        get { return mData; }
        set
        {
            // Assigning new data destroys the current island first and does not rebuild it;
            // CreatIsland builds from the new data.
            DestroyIsland();
            mData = value;
        }
    }

    public Shield shield
    {
        get
        {
            // Created on first access and parented to the island; later calls return the same
            // component, which DestroyIsland only deactivates.
            if (mShield == null)
            {
                GameObject go = (GameObject)Instantiate(Global.assets.shiledPrefab);
                go.transform.SetParent(transform, false);
                mShield = go.GetComponent<Shield>();
            }
            return mShield;
        }
    }

    public Shield shieldForAttack
    {
        get
        {
            // Built lazily in the same way as shield, from its own prefab.
            if (mShieldForAttack == null)
            {
                GameObject go = (GameObject)Instantiate(Global.assets.shiledForAttackPrefab);
                go.transform.SetParent(transform, false);
                mShieldForAttack = go.GetComponent<Shield>();
            }
            return mShieldForAttack;
        }
    }

    public bool hideEffectActive
    {
        // Only records the request; LateUpdate applies it at its next check together with the
        // height test.
        set { mHideEffectActive = value; }
        get { return mHideEffectActive; }
    }

    private bool undersea
    {
        set
        {
            if (mUndersea == value)
            {
                return;
            }
            mUndersea = value;
            for (int i = 0; i < buildingCount; i++)
            {
            }
            SetLayer(land);
        }
        get { return mUndersea; }
    }

    private void SetLayer(GameObject go)
    {
        // The undersea state picks the Undersea layer only when changeLayer is on; otherwise every
        // mesh goes on the Island layer.
        if (!changeLayer)
        {
            Utils.SetMeshLayer(go, "Island");
        }
        else
        {
            Utils.SetMeshLayer(go, mUndersea ? "Undersea" : "Island");
        }
    }

    private static void LoadConfig(int islandId)
    {
        // Configs are loaded once per island id and kept in the static map. A missing Config is
        // logged and not stored, so the next call tries again.
        if (configs.ContainsKey(islandId))
        {
            return;
        }
        AssetBundle assetBundle = Island.GetLoadedIsland(islandId);
        // Synchronous load of the asset named Config; the island's bundle must already be loaded.
        IslandConfig config = assetBundle.LoadAsset<IslandConfig>("Config");
        if (config == null)
        {
            Debug.LogError("The AssetBundle doesn't contains Config. IslandID:" + islandId);
        }
        else
        {
            configs[islandId] = config;
        }
    }

    public static SerializableTransform GetDestroyConfig(int islandId, int buildingIndex)
    {
        // Returns null when no config is loaded; a zero scale marks a slot with no destroyed-state
        // placement.
        SerializableTransform value = configs.ContainsKey(islandId) ? configs[islandId].destory[buildingIndex] : null;
        if (value != null && value.scale == Vector3.zero)
            value = null;
        return value;
    }

    public static Vector3 GetDamageConfig(int islandId, int buildingIndex)
    {
        // Without a loaded config these lookups return Vector3.zero; with one, buildingIndex must
        // fall inside the config's array.
        Vector3 value = configs.ContainsKey(islandId) ? configs[islandId].damage[buildingIndex] : Vector3.zero;
        return value;
    }

    public static Vector3 GetBombConfig(int islandId, int buildingIndex)
    {
        Vector3 value = configs.ContainsKey(islandId) ? configs[islandId].bomb[buildingIndex] : Vector3.zero;
        return value;
    }

    public static Vector3 GetBuildConfig(int islandId, int buildingIndex)
    {
        Vector3 value = configs.ContainsKey(islandId) ? configs[islandId].build[buildingIndex] : Vector3.zero;
        return value;
    }

    public static Vector3 GetTreasureConfig(int islandId)
    {
        Vector3 value = configs.ContainsKey(islandId) ? configs[islandId].treasure : Vector3.zero;
        return value;
    }

    public static Vector3 GetAttackSelectConfig(int islandId, int index)
    {
        Vector3 value = configs.ContainsKey(islandId) ? configs[islandId].attackSelect[index] : Vector3.zero;
        return value;
    }



    public static bool IsIslandLoaded(int islandId)
    {
        AssetBundle assetBundle = GetLoadedIsland(islandId);
        return assetBundle != null;
    }

    public static AssetBundle GetLoadedIsland(int islandId)
    {
        // Resolves the island's bundle name through AssetBundleManager.islandAssets; callers treat
        // a null result as not loaded.
        string name = AssetBundleManager.islandAssets[islandId].islandAssetBundle;
        AssetBundle assetBundle = AssetBundleManager.GetLoaded(name);
        return assetBundle;
    }

    public static string GetBuildingName(int buildingIndex, int buildingLevel, float buildingStatus)
    {
        // The name joins the slot number (index + 1), the level and the status with underscores:
        // index 0, level 2 and status 1 give "1_2_1".
        string result = (buildingIndex + 1) + "_" + buildingLevel + "_" + buildingStatus;
        return result;
    }

    /// <summary>
    /// Keeps up to Config.MaxIslandCacheCount island bundles loaded, in least-recently-used order.
    /// With a limit of 3 and a cache of [4, 5, 6], caching 5 moves it to the end, giving [4, 6, 5],
    /// and caching 7 then unloads 4, giving [6, 5, 7].
    /// </summary>
    public static void CacheAssetBundle(int islandId)
    {
        if (cachedAssetBundles == null)
        {
            cachedAssetBundles = new List<int>(Config.MaxIslandCacheCount);
        }
        // Ids of 0 or less or above the player's maxIslandId are ignored, as is any call when the
        // cache limit is zero or less.
        if (Config.MaxIslandCacheCount <= 0 || islandId <= 0 || islandId > Global.userData.maxIslandId)
        {
            return;
        }
        string name = AssetBundleManager.islandAssets[islandId].islandAssetBundle;
        // When OnlyCahcePackedIsland is set, only bundles listed in Config.PackedAssetBundles are
        // cached.
        if (Config.OnlyCahcePackedIsland && !IsPackedAssetBundle(name))
        {
            return;
        }
        // An id already in the cache moves to the end as the most recently used, without a reload.
        if (cachedAssetBundles.Contains(islandId))
        {
            cachedAssetBundles.Remove(islandId);
            cachedAssetBundles.Add(islandId);
            return;
        }
        // At the limit, the oldest entry at index 0 is evicted and its bundle unloaded before the
        // new one loads.
        if (cachedAssetBundles.Count >= Config.MaxIslandCacheCount)
        {
            int oldestId = cachedAssetBundles[0];
            name = AssetBundleManager.islandAssets[oldestId].islandAssetBundle;
            cachedAssetBundles.RemoveAt(0);
            AssetBundleManager.Unload(name, true);
        }
        name = AssetBundleManager.islandAssets[islandId].islandAssetBundle;
        cachedAssetBundles.Add(islandId);
        AssetBundleManager.Load(name);
    }

    public static bool ShouldShowLoading(int islandId)
    {
        string name = AssetBundleManager.islandAssets[islandId].islandAssetBundle;
        // A loading screen is needed when the bundle is not cached, and on iPhone for any packed
        // bundle even if it is cached.
        return !AssetBundleManager.IsCached(name) || (Application.platform == RuntimePlatform.IPhonePlayer && IsPackedAssetBundle(name));
    }

    public static bool IsPackedAssetBundle(string assetBundleName)
    {
        // Exact-name membership test against Config.PackedAssetBundles.
        return Array.IndexOf(Config.PackedAssetBundles, assetBundleName) >= 0;
    }

    public static bool IsNeedDecompress(int islandId)
    {
        string name = AssetBundleManager.islandAssets[islandId].islandAssetBundle;
        // Decompression is needed only for a packed bundle that is not cached yet.
        return !AssetBundleManager.IsCached(name) && IsPackedAssetBundle(name);
    }

    public static bool DecompressBeforeReady
    {
        // True on every platform except iPhone.
        get { return Application.platform != RuntimePlatform.IPhonePlayer; }
    }
}
