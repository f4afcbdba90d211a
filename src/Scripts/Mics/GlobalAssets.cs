/*
 * Loads and holds the game's shared assets and effect objects. LoadAssets is a coroutine that
 * loads a fixed sequence of prefabs through GameAssets.LoadAsync. Some of them (shop, head, pet
 * icon, vip, friend source icon) are instantiated under the persistent container and only one
 * component of each is kept. The others are stored as raw prefabs for callers to instantiate.
 * isInitialized becomes true only after the last step, so fields filled by LoadAssets should not
 * be read before it does. The remaining properties load from Resources on first access and cache
 * the result, and they do not depend on LoadAssets.
 */
using UnityEngine;
using System.Collections;

public class GlobalAssets {
    private readonly bool findShader;

    /// <summary>
    /// The sprite array taken from the HeadAssets object's SpriteAssets component, not the
    /// component itself; the instantiated object stays alive under container.
    /// </summary>
    public Sprite[] heads;
    public SpriteAssets wantedAndPetIcon;
    public PuzzleAssets puzzle;
    public VIPImgAsset vip;
    public FriendSrcIconSprite friendSrcIcon;

    public Shader islandTransparent;
    public Shader islandDefault;
    public ObjectCache activeIcon;
    public ObjectCache shopAssets;
    public GameObject wheelPrefab;
    public GameObject uiMainPrefab;
    public GameObject uiMenuPrefab;
    public GameObject loadingPrefab;
    public GameObject secondBlackMask;
    /// <summary>
    /// False until every step of LoadAssets has completed; it stays false if the coroutine is
    /// stopped early.
    /// </summary>
    public bool isInitialized;

    private Transform mContainer;
    private Transform mEffects;
    private GameObject mShiledForAttack;
    private GameObject mShiled;
    private GameObject mBuildingDestoryPrefab;
    private GameObject mVirtualListItemPrefab;
    private readonly bool recordTime = true;
    private ObjectPool mDefendBombPool;
    private ObjectPool mBuildingDamagePool;
    private GameObject mBuildingLevelUp;
    private ObjectPool mBuildingRepairPool;
    private GameObjectProxy mSplash;

    /// <summary>
    /// Each step yields the load request until it is done, then yields 0 to wait a frame before the
    /// next load, spreading the work over frames. GlobalAssets is not a MonoBehaviour, so something
    /// else must run this enumerator.
    /// </summary>
    public IEnumerator LoadAssets() {
        if (findShader) {
            islandDefault = Shader.Find("Unlit/Texture");
            islandTransparent = Shader.Find("Custom/IslandUp");
        }

        GameAssetRequest request = GameAssets.LoadAsync<GameObject>("Common/ShopAssets");
        yield return request;
        GameObject prefab = request.asset as GameObject;
        // Parenting under container moves the instance under the DontDestroyOnLoad root, so it
        // survives scene changes.
        GameObject go = GameObject.Instantiate(prefab);
        go.transform.SetParent(container);
        shopAssets = go.GetComponent<ObjectCache>();

        yield return 0;
        request = GameAssets.LoadAsync<GameObject>("Common/HeadAssets");
        yield return request;
        prefab = request.asset as GameObject;
        go = GameObject.Instantiate(prefab);
        go.transform.SetParent(container);
        SpriteAssets assets = go.GetComponent<SpriteAssets>();
        this.heads = assets.sprites;

        yield return 0;
        request = GameAssets.LoadAsync<GameObject>("Common/PetIcon");
        yield return request;
        go = GameObject.Instantiate(request.asset as GameObject);
        go.transform.SetParent(container);
        this.wantedAndPetIcon = go.GetComponent<SpriteAssets>();
        
        yield return 0;
        request = GameAssets.LoadAsync<GameObject>("Common/vip");
        yield return request;
        go = GameObject.Instantiate(request.asset as GameObject);
        go.transform.SetParent(container);
        this.vip = go.GetComponent<VIPImgAsset>();
        yield return 0;

        // From here on the prefabs are kept uninstantiated; whoever uses them must instantiate
        // them.
        request = GameAssets.LoadAsync<GameObject>("Common/Loading");
        yield return request;
        loadingPrefab = request.asset as GameObject;
        
        yield return 0;
        request = GameAssets.LoadAsync<GameObject>("Main/UI_Main");
        yield return request;
        uiMainPrefab = request.asset as GameObject;

        yield return 0;
        request = GameAssets.LoadAsync<GameObject>("Main/UI_Menu");
        yield return request;
        uiMenuPrefab = request.asset as GameObject;

        yield return 0;
        request = GameAssets.LoadAsync<GameObject>("Wheel/Wheel");
        yield return request;
        wheelPrefab = request.asset as GameObject;

        yield return 0;
        request = GameAssets.LoadAsync<GameObject>("Common/SecondPopMask");
        yield return request;
        secondBlackMask = request.asset as GameObject;

        yield return 0;
        request = GameAssets.LoadAsync<GameObject>("Common/FriendSrcIcon");
        yield return request;
        prefab = request.asset as GameObject;
        go = GameObject.Instantiate(prefab);
        go.transform.SetParent(container);
        friendSrcIcon = go.GetComponent<FriendSrcIconSprite>();

        yield return 0;
        // Set last, after the frame wait that follows the final load.
        isInitialized = true;
    }

    /// <summary>
    /// Created on first access and marked DontDestroyOnLoad. Unity's null check also rebuilds it if
    /// the object was destroyed.
    /// </summary>
    public Transform container {
        get {
            if (mContainer == null) {
                GameObject go = new GameObject("GlobalAssets");
                mContainer = go.transform;
                GameObject.DontDestroyOnLoad(go);
            }
            return mContainer;
        }
    }

    /// <summary>
    /// Same lazy, persistent pattern as container; it parents the single level-up effect and the
    /// splash proxy.
    /// </summary>
    private Transform effects {
        get {
            if (mEffects == null) {
                GameObject go = new GameObject("Effects");
                mEffects = go.transform;
                GameObject.DontDestroyOnLoad(go);
            }
            return mEffects;
        }
    }

    /// <summary>
    /// Loaded from Resources on first access and cached; if the load returns null, the next access
    /// tries again.
    /// </summary>
    public GameObject shiledForAttackPrefab {
        get {
            if (mShiledForAttack == null) {
                mShiledForAttack = Resources.Load<GameObject>("Prefabs/Island/ShieldForAttack");
            }
            return mShiledForAttack;
        }
    }

    public GameObject shiledPrefab {
        get {
            if (mShiled == null) {
                mShiled = Resources.Load<GameObject>("Prefabs/Island/Shield");
            }
            return mShiled;
        }
    }

    public GameObject buildingDestoryPrefab {
        get {
            if (mBuildingDestoryPrefab == null) {
                mBuildingDestoryPrefab = Resources.Load<GameObject>("Prefabs/Island/BuildingDestory");
            }
            return mBuildingDestoryPrefab;
        }
    }

    public GameObject virtualListItemPrefab {
        get {
            if (mVirtualListItemPrefab == null) {
                mVirtualListItemPrefab = Resources.Load<GameObject>("Prefabs/Common/VirtualListItem");
            }
            return mVirtualListItemPrefab;
        }
    }

    /// <summary>
    /// The pool is built once around the DefendBomb prefab. The three pools below differ only in
    /// the arguments passed to the ObjectPool constructor.
    /// </summary>
    public ObjectPool defendBombPool {
        get {
            if (mDefendBombPool == null) {
                GameObject origin = Resources.Load<GameObject>("Prefabs/Island/DefendBomb");
                mDefendBombPool = new ObjectPool(origin, 1, false, true);
            }
            return mDefendBombPool;
        }
    }

    public ObjectPool buildingDamagePool {
        get {
            if (mBuildingDamagePool == null) {
                GameObject origin = Resources.Load<GameObject>("Prefabs/Island/BuildingDamage");
                mBuildingDamagePool = new ObjectPool(origin, 5, false, true);
            }
            return mBuildingDamagePool;
        }
    }

    /// <summary>
    /// One shared instance, not a pool: it is instantiated once under effects with its local
    /// transform values kept, and starts inactive. Every caller gets the same object.
    /// </summary>
    public GameObject buildingLevelUp {
        get {
            if (mBuildingLevelUp == null) {
                GameObject origin = Resources.Load<GameObject>("Prefabs/Island/BuildingLevelUp");
                mBuildingLevelUp = GameObject.Instantiate(origin);
                mBuildingLevelUp.transform.SetParent(this.effects, false);
                mBuildingLevelUp.SetActive(false);
            }
            return mBuildingLevelUp;
        }
    }

    public ObjectPool buildingRepair {
        get {
            if (mBuildingRepairPool == null) {
                GameObject origin = Resources.Load<GameObject>("Prefabs/Island/BuildingRepair");
                mBuildingRepairPool = new ObjectPool(origin, 3, true, true);
            }
            return mBuildingRepairPool;
        }
    }

    /// <summary>
    /// A proxy built from the "Island/Splash" path, parented under effects and deactivated once, on
    /// first access.
    /// </summary>
    public GameObjectProxy splash {
        get {
            if (mSplash == null) {
                mSplash = new GameObjectProxy("Island/Splash");
                mSplash.SetParent(this.effects, false);
                mSplash.SetActive(false);
            }
            return mSplash;
        }
    }
}
