/*
 * Drives one cannon attack on another player's island, from loading the target island to firing,
 * the damage or shield result and the return to normal play. Work is passed between event handlers
 * and coroutines through EventCenter: "Attack" prepares the cannon and raises "AttackShowIsland",
 * "IslandButtonClick" picks a building, then aiming and the server request run side by side, and
 * Shoot fires only once both have finished. Progress is tracked in the status property, which
 * later handlers check before acting. Deactivate clears the shared per-attack fields, so every
 * attack starts from the same state.
 */
using UnityEngine;
using System.Collections;

public partial class AttackController : MonoBehaviour {
    /// <summary>
    /// Spin speed around the shell's left axis while it is dropped into the cannon in LoadingShell.
    /// </summary>
    [SerializeField] [Range(0, 50)] private float rotate1 = 25;
    /// <summary>
    /// Spin speed around the shell's left axis while it is flying, set in
    /// LaunchShellAndPlayBombEffect.
    /// </summary>
    [SerializeField] [Range(0, 50)] private float rotate2 = 8;

    /// <summary>
    /// Name of the bool parameter on the shield's Animator that Defend sets to true when the shell
    /// hits the shield.
    /// </summary>
    private const string collision = "collision";

    private Island island;
    /// <summary>
    /// Created anew for each attack in Attack, and destroyed in Deactivate.
    /// </summary>
    private GameObjectProxy islandLoading;
    /// <summary>
    /// Asset bundle load for the current target island. ShowIsland reuses it when the bundle name
    /// matches, and Deactivate unloads it.
    /// </summary>
    private AssetBundleOperation assetBundleOperation;

    /// <summary>
    /// Root object created in Initialize and parented to the camera. The cannon, shells and muzzle
    /// effect hang under it. It is detached while the shell flies and reattached in Back.
    /// </summary>
    private Transform attack;
    private GameObject attackFlame;

    private Canvas canvas;
    private GameObject hpContainer;
    private GameObject hpItem;

    private GameObject cannonBomb;
    private GameObject cannonBombShark;
    private Transform cannon;
    private Transform cannonBody;
    private GameObject sharkEffect;
    private GameObject electricEffect;
    private Animation cannonAnimation;
    /// <summary>
    /// Cannon is lowered to this point in Initialize (y = -2.6). Prepare raises it from here, and
    /// Back lowers it back here.
    /// </summary>
    private Vector3 cannonInitialPosition;//跳上站位
    private Vector3 cannonLoadPosition;
    private Vector3 cannonAttackPosition;
    /// <summary>
    /// Set to the same value as cannonAttackPosition in Initialize. LoadingShell tweens to it as
    /// the last step.
    /// </summary>
    private Vector3 cannonAttackPositionMoveUp;
    private Vector3 cannonInitialEulerAngles;
    private Vector3 cannonAttackEulerAngles;

    /// <summary>
    /// Default shell. Deactivate restores it as the active shell.
    /// </summary>
    private Shell normalShell;
    private Shell electricShell;
    /// <summary>
    /// The shell currently in use. It is either normalShell, electricShell, or a pet model set by
    /// ReplaceShell2Pet.
    /// </summary>
    private Shell shell;
    private Vector3 shellInitialPosition;
    private Vector3 shellInitialEulerAngles;
    private Vector3 shellLoadPosition;
    private Vector3 shellLoadedPosition;
    private Vector3 shellShootPosition;
    private Vector3 shellScale;
    /// <summary>
    /// Handle of the whistle sound, kept so the sound can be stopped on impact or on a shield hit.
    /// </summary>
    private int shellFlyAudioId;

    /// <summary>
    /// Kept so Back can wait for the camera to finish returning before it goes on.
    /// </summary>
    private Coroutine cameraBackCoroutine;
    private Coroutine showIslandCoroutine;
    private Coroutine hideIslandCoroutine;

    private IslandData currentIslandData;
    /// <summary>
    /// Server reply of the last successful shoot request. Share, confirm and text code read reward
    /// and shield values from it.
    /// </summary>
    private LitJson.JsonData result;
    /// <summary>
    /// Building HP before the hit, saved so the HP bar can start at the old value and animate down
    /// to the new one.
    /// </summary>
    private float previousHp;
    /// <summary>
    /// Zero-based index of the targeted building. It is sent and shown as index + 1, and set to -1
    /// by Deactivate.
    /// </summary>
    private int goalBuildingIndex;
    private bool defend;
    private bool isTurtleDefend;
    private bool isStarFishRepair;
    /// <summary>
    /// True while the shoot request is in flight. Shoot will not fire until it is false again.
    /// </summary>
    private bool requesting;
    /// <summary>
    /// Set by TakeAim when the aim animation has finished. Shoot needs it as well as a finished
    /// request.
    /// </summary>
    private bool isAimCompleted;
    private bool isInitialized;
    /// <summary>
    /// True for 2.5 seconds after an attack starts (see SetBusy). ShowIsland waits for it to clear
    /// before it shows the island.
    /// </summary>
    private bool busy;

    private AttackStatus mStatus;

    private Holoville.HOTween.Tweener btnTweener;
    private Vector3 btnPosition;
    private Transform _btnWheel;
    /// <summary>
    /// Found lazily on first use. btnPosition is recorded at that moment as the rest position the
    /// button tweens back to.
    /// </summary>
    private Transform btnWheel
    {
        get {
            if (_btnWheel == null)
            {
                _btnWheel = GameObject.Find("Wheel/Button/Container").transform;
                btnPosition = _btnWheel.localPosition;
            }
            return _btnWheel;
        }
    }
    void Awake()
    {
        // The island component is also published through Global.attackIsland.
        Global.attackIsland = island = GetComponent<Island>();
        HpInit();
    }

    void HpInit()
    {
        CreateCanvas4Hp(island);
    }

    /// <summary>
    /// Builds a world-space canvas with zero size under the island. HP bar instances from ShowHp
    /// are parented under it, and ChangeHp and HideHP look for them there.
    /// </summary>
    private void CreateCanvas4Hp(Island island)
    {
        hpContainer = new GameObject();
        hpContainer.transform.SetParent(island.transform);
        canvas = hpContainer.AddComponent<Canvas>();
        hpContainer.name = "Canvas";
        hpContainer.transform.localPosition = Vector3.zero;
        hpContainer.GetComponent<RectTransform>().sizeDelta = Vector3.zero;
        canvas.renderMode = RenderMode.WorldSpace;
        canvas.sortingLayerName = "Default";
    }

    /// <summary>
    /// 显示血量条
    /// </summary>
    public IEnumerator ShowHp()
    {
        // The HP prefab is loaded once, then cached in hpItem. The request is kept in a static
        // field.
        if (hpItem == null)
        {
            hpitemRequest = GameAssets.LoadAsync<GameObject>("Hp/HP");
            yield return hpitemRequest;
            hpItem = hpitemRequest.asset as GameObject;
        }

        GameObject mObj = Instantiate(hpItem) as GameObject;
        // Named with the 1-based building number, which matches the id sent to the server.
        mObj.name = (goalBuildingIndex + 1).ToString();
        mObj.transform.SetParent(hpContainer.transform);
        mObj.AddComponent<HpItemFixed>();
        mObj.GetComponent<HpItemFixed>().Show(currentIslandData.islandId, goalBuildingIndex);
        // Starts the bar at previousHp. ChangeHp then moves it to the new value from island.data.
        mObj.BroadcastMessage("UpdateData", Utils.Hash("hpValue", previousHp));
    }

    /// <summary>
    /// Changes the hp.
    /// </summary>
    /// <param name="delay">Delay.</param>
    public void ChangeHp(float delay = 0)
    {
        // Uses the first HpManager found under the HP canvas, so ShowHp must have finished before
        // this is called.
        HpManager mGetGirdHpManager = hpContainer.GetComponentInChildren<HpManager>();
        mGetGirdHpManager.ChangeHp(island.data.buildingHps[goalBuildingIndex], delay);
    }

    /// <summary>
    /// Hide hp.
    /// </summary>
    /// <param name="delay">Delay.</param>
    public void HideHP(float delay = 0)
    {
        // Nothing to hide when the canvas was never built or holds no HP bars.
        if (hpContainer == null || hpContainer.transform.childCount == 0)
            return;
        for (int i = 0; i < hpContainer.transform.childCount; i++)
        {
            hpContainer.transform.GetChild(i).GetComponent<HpItemFixed>().HideHp(Utils.Hash("delay", delay));
        }
    }

    void Start()
    {
        // Starts with the island hidden, using the same Hide(false) call that Deactivate uses.
        StartCoroutine(island.Hide(false));
    }

    void Update()
    {
        // Keeps the island's hide effect running throughout any attack phase, and turns it off
        // only when the status is Inactive.
        island.hideEffectActive = !(status == AttackStatus.Inactive);
    }

    void OnEnable()
    {
        // The listeners are paired one for one with the removals in OnDisable, so a disabled
        // controller does not react to attack events.
        EventCenter.AddListener("AttackInitialize", OnInitialize);
        EventCenter.AddListener("Attack", OnAttack);
        EventCenter.AddListener("AttackShowIsland", OnShowIsland);
        EventCenter.AddListener("AttackHideIsland", OnHideIsland);
        EventCenter.AddListener("AttackDefend", OnDefend);
        EventCenter.AddListener("IslandButtonClick", OnSelect);
    }

    void OnDisable()
    {
        EventCenter.RemoveListener("AttackInitialize", OnInitialize);
        EventCenter.RemoveListener("Attack", OnAttack);
        EventCenter.RemoveListener("AttackShowIsland", OnShowIsland);
        EventCenter.RemoveListener("AttackHideIsland", OnHideIsland);
        EventCenter.RemoveListener("AttackDefend", OnDefend);
        EventCenter.RemoveListener("IslandButtonClick", OnSelect);
    }

    void OnDestroy()
    {
        Deactivate();
    }

    void OnInitialize(object args)
    {
        // Prefabs are built once. A second AttackInitialize only clears the skill selection.
        if (!isInitialized)
        {
            StartCoroutine(Initialize());
        }
        UISkillSelector.CleanUsing();
    }

    IEnumerator Initialize()
    {
        attack = new GameObject("Attack").transform;
        // Parented to the camera without keeping world position, so the cannon is placed relative
        // to the view. The object stays inactive until Attack turns it on.
        attack.SetParent(Global.camera.transform, false);
        attack.gameObject.SetActive(false);

        var request = Resources.LoadAsync<GameObject>("Prefabs/Island/AttackCannon");
        yield return request;

        GameObject prefab = request.asset as GameObject;
        cannon = Instantiate(prefab).transform;
        cannon.transform.SetParent(attack, false);
        cannonAnimation = cannon.GetComponentInChildren<Animation>(true);
        // Both clips play slower than normal. TakeAim waits on the clip length, and the reversed
        // aim in RequestShoot uses -0.5 to play the aim clip back.
        cannonAnimation["TakeAim"].speed = 0.5f;
        cannonAnimation["Shoot"].speed = 0.8f;

        cannonBody = cannon.FindChild("AttackCannon/Dummy01/Bone01/Bone006");
        sharkEffect = cannon.FindChild("AttackCannon/sharkEffect").gameObject;
        sharkEffect.SetActive(false);
        electricEffect = cannon.FindChild("AttackCannon/electricEffect").gameObject;
        electricEffect.SetActive(false);

        // The prefab's own local position becomes the load pose. The lowered and firing poses keep
        // its x and z and only change the height.
        cannonLoadPosition = cannon.localPosition;
        cannonInitialPosition = new Vector3(cannonLoadPosition.x, -2.6f, cannonLoadPosition.z);
        cannonAttackPosition = new Vector3(cannonLoadPosition.x, -1.3f, cannonLoadPosition.z);
        cannonAttackPositionMoveUp = new Vector3(cannonAttackPosition.x, cannonAttackPosition.y, cannonAttackPosition.z);
        cannonInitialEulerAngles = cannon.localEulerAngles;
        // Firing pose keeps the prefab's x and y rotation with z set to 340. TakeAim adds its yaw
        // on top of this.
        cannonAttackEulerAngles = new Vector3(cannonInitialEulerAngles.x, cannonInitialEulerAngles.y, 340);

        request = Resources.LoadAsync<GameObject>("Prefabs/Island/AttackEffect");
        yield return request;

        prefab = request.asset as GameObject;
        cannonBomb = Instantiate(prefab);
        cannonBomb.SetActive(false);
        cannonBomb.transform.SetParent(attack);

        request = Resources.LoadAsync<GameObject>("Prefabs/Island/AttackFlame");
        yield return request;

        prefab = request.asset as GameObject;
        attackFlame = Instantiate(prefab);
        attackFlame.SetActive(false);
        attackFlame.transform.SetParent(cannonBody, false);

        request = Resources.LoadAsync<GameObject>("Prefabs/Island/AttackShell");
        yield return request;

        // Shell poses are taken from the shell prefab: it starts at z = 2.4, drops to y = -0.144
        // when loaded, and sits at a fixed shoot point inside the cannon.
        GameObject go = Instantiate(request.asset as GameObject) as GameObject;
        go.SetActive(false);
        normalShell = go.GetComponent<Shell>();
        shellLoadPosition = go.transform.localPosition;
        shellInitialEulerAngles = go.transform.localEulerAngles;
        shellInitialPosition = new Vector3(shellLoadPosition.x, shellLoadPosition.y, 2.4f);
        shellLoadedPosition = new Vector3(shellLoadPosition.x, -0.144f, shellLoadPosition.z);
        shellShootPosition = new Vector3(0, -0.41f, 1.885f);
        shellScale = go.transform.localScale;

        normalShell.transform.SetParent(attack, false);
        shell = normalShell;

        request = Resources.LoadAsync<GameObject>("Prefabs/Island/AttackElecShell");
        yield return request;

        // The electric shell is left unparented here. ResetShell moves it under the attack root
        // when SetShellAsElectric selects it.
        go = Instantiate(request.asset as GameObject) as GameObject;
        go.SetActive(false);
        electricShell = go.GetComponent<Shell>();

        // Attack waits on this flag, so it must be set only after every prefab above exists.
        isInitialized = true;
    }

    void ResetShell()
    {
        // Local values are set before parenting with worldPositionStays false, so they stay
        // relative to the attack root after the move.
        shell.Reset();
        shell.transform.localPosition = shellInitialPosition;
        shell.transform.localScale = shellScale;
        shell.transform.localEulerAngles = shellInitialEulerAngles;
        shell.transform.SetParent(attack, false);
        shell.gameObject.SetActive(true);
    }

    void OnAttack(object args)
    {
        // An attack can only start from Inactive while the camera is in normal play. Any other
        // case is logged and ignored.
        if (status != AttackStatus.Inactive || Global.camera.status != CameraStatus.Play)
        {
            Debug.LogError("Attack at error status. AttackStatus:" + status + " CameraStatus:" + Global.camera.status);
            return;
        }
        StartCoroutine(Attack(args));
        // Pet model prefabs load alongside the attack, because later steps create pet models from
        // them.
        StartCoroutine(Pet.LoadModelPrefabs());
    }

    void OnSelect(object args)
    {
        if (status != AttackStatus.Ready)
        {
            return;
        }
        // The event argument is the zero-based building index.
        int index = (int)args;
        status = AttackStatus.Shooting;
        goalBuildingIndex = index;
        AttackSelect.Hide();
        UISkillSelector.Hide();
        AttackTargetPanel.Hide();
        // Aim and request run at the same time. Each calls Shoot when it ends, and Shoot only
        // fires once both are done, so the later of the two launches the shell.
        StartCoroutine(TakeAim());
        StartCoroutine(RequestShoot());

        sharkEffect.SetActive(false);
        electricEffect.SetActive(false);
    }

    void OnConfirm()
    {
        // Accepted only after CameraBack has shown the result (status Shooted), so a repeated
        // confirm does not start Back twice.
        if (status != AttackStatus.Shooted)
        {
            return;
        }
        status = AttackStatus.Backing;
        StartCoroutine(Back());
    }

    void OnShare()
    {
        if (status != AttackStatus.Shooted)
        {
            return;
        }
        // Share key precedence: the Tencent platform first, then a wanted reward above zero, then
        // a shield defence, then a damaged building (status 1), and otherwise destroyed.
        try
        {
            if (Global.platform == Platform.Tencent)
            {
                FriendsController.GetInstance().TencentFriend.ShareFriend(TencentShareType.Attack, TencentCallBack);
            } 
            else if (JsonUtils.GetLong(result, "tongjiReward") > 0)
            {
                FacebookDelegate.Share("wantedShare", FBCallBack, Utils.Hash("platformUid", currentIslandData.platformUid));
            }
            else if (defend)
            {
                FacebookDelegate.Share("defensed", FBCallBack, Utils.Hash("platformUid", currentIslandData.platformUid));
            }
            else if (island.data.GetBuildingStatus(goalBuildingIndex) == 1)
            {
                FacebookDelegate.Share("damaged", FBCallBack, Utils.Hash("buildid", goalBuildingIndex, "platformUid", currentIslandData.platformUid));
            }
            else
            {
                FacebookDelegate.Share("destroyed", FBCallBack, Utils.Hash("buildid", goalBuildingIndex, "platformUid", currentIslandData.platformUid));
            }
        }
        catch(System.Exception e)
        {
            // If sharing throws, the attack is confirmed anyway, so the result screen never blocks
            // the return.
            OnConfirm();
            Debug.LogError(e.StackTrace);
        }
    }
    void TencentCallBack(bool isSucc)
    {
        if (isSucc)
        {
            TopTip.Show(Language.GetText("Tencent.share.Succ"));
        }
        // Both share callbacks end the result screen whether the share worked or not.
        OnConfirm();
    }
    void FBCallBack()
    {
        OnConfirm();
    }

    void OnShowIsland(object args)
    {
        // A call with no IslandData argument re-shows the last target. With no target at all it
        // does nothing.
        var data = args as IslandData;
        if (data == null)
        {
            data = currentIslandData;
        }
        if (data == null)
        {
            return;
        }

        currentIslandData = data;
        // A newer show request replaces any show still running.
        if (showIslandCoroutine != null)
        {
            StopCoroutine(showIslandCoroutine);
            showIslandCoroutine = null;
        }
        showIslandCoroutine = StartCoroutine(ShowIsland());
    }

    void OnHideIsland(object args)
    {
        // Ignored while a hide is already running. HideIsland clears the field itself when it
        // ends.
        if (hideIslandCoroutine != null)
        {
            return;
        }
        hideIslandCoroutine = StartCoroutine(HideIsland());
    }

    IEnumerator ShowIsland()
    {
        if (currentIslandData != null)
        {
            int islandId = currentIslandData.islandId;
            string assetBundleName = AssetBundleManager.islandAssets[islandId].islandAssetBundle;

            // Lets a running hide finish before the island is rebuilt.
            if (hideIslandCoroutine != null)
                yield return hideIslandCoroutine;

            if (!Island.IsIslandLoaded(islandId))
            {
                // A bundle for a different island is unloaded before the new one is loaded.
                if (assetBundleOperation != null && assetBundleOperation.assetBundleName != assetBundleName)
                {
                    AssetBundleManager.Unload(assetBundleOperation.assetBundleName, true);
                    assetBundleOperation = null;
                }
                if (assetBundleOperation == null)
                {
                    // Islands that need decompressing wait before their bundle load starts: either
                    // until the 2.5-second busy window ends or until the cannon is Ready,
                    // depending on Island.DecompressBeforeReady.
                    if (Island.IsNeedDecompress(islandId))
                    {
                        if (Island.DecompressBeforeReady)
                        {
                            while (busy)
                                yield return 0;
                        }
                        else
                        {
                            while (status != AttackStatus.Ready)
                                yield return 0;
                        }
                    }
                    assetBundleOperation = AssetBundleManager.Load(assetBundleName);
                    Island.CacheAssetBundle(islandId);
                }
            }

            // Loading progress and error retries only happen once the cannon is Ready. Before that
            // the loop just waits.
            bool shouldShowLoading = Island.ShouldShowLoading(islandId);
            while (!Island.IsIslandLoaded(islandId))
            {
                if (status == AttackStatus.Ready)
                {
                    if (shouldShowLoading)
                    {
                        islandLoading.SetActive(true);
                        if (islandLoading.gameObject != null)
                        {
                            IslandLoading loading = islandLoading.gameObject.GetComponent<IslandLoading>();
                            loading.progress = assetBundleOperation.progress;
                        }
                    }
                    // A failed bundle load is retried after 3 seconds, by unloading and loading
                    // the bundle again.
                    if (assetBundleOperation.isDone && !string.IsNullOrEmpty(assetBundleOperation.error))
                    {
                        yield return new WaitForSeconds(3f);
                        AssetBundleManager.Unload(assetBundleName, false);
                        assetBundleOperation = AssetBundleManager.Load(assetBundleName);
                    }
                }
                yield return 0;
            }

            islandLoading.SetActive(false);

            while (busy)
                yield return 0;

            AttackTargetPanel.ShowPlayerInfo();

            // The island is rebuilt only when the target differs from the data it already shows.
            if (currentIslandData != island.data)
            {
                island.data = currentIslandData;
                yield return island.CreatIsland();
            }

            AudioPlayer.Play("IslandShow.mp3");
            yield return island.Show(true);
            // Building selection and skills are offered only once the cannon is loaded, so
            // OnSelect sees Ready.
            while (status != AttackStatus.Ready)
            {
                yield return 0;
            }
            StartCoroutine(AttackSelect.Show(island.data));
            CoroutineProxy.Start(UISkillSelector.Show(Pet.attackShows.ToArray()));
        }
        else
        {
            FatalError("currentIslandData is null.");
        }
    }

    IEnumerator HideIsland()
    {
        islandLoading.SetActive(false);
        AttackSelect.Hide();
        UISkillSelector.Hide();
        AudioPlayer.Play("IslandHide.mp3");

        yield return island.Hide(true);

        hideIslandCoroutine = null;
    }

    /// <summary>
    /// Marks the first 2.5 seconds of an attack as busy. During that time ShowIsland does not
    /// reveal the island, and islands that need decompressing can hold off loading.
    /// </summary>
    IEnumerator SetBusy()
    {
        busy = true;
        yield return new WaitForSeconds(2.5f);
        busy = false;
    }

    IEnumerator Attack(object args)
    {
        // Global.locked stays true while the attack waits for Initialize to finish.
        Global.locked = true;
        if (!isInitialized)
        {
            Debug.LogWarning("Attack initialize is too slow.");
            while (!isInitialized)
            {
                yield return 0;
            }
        }
        Global.locked = false;

        LitJson.JsonData json = args as LitJson.JsonData;
        islandLoading = new GameObjectProxy("Attack/AttackIslandLoading");
        attack.gameObject.SetActive(true);
        status = AttackStatus.Prepare;
        // Cannon preparation and island loading run side by side. The island is shown by raising
        // the event, which routes back to OnShowIsland.
        StartCoroutine(Prepare(json));
        StartCoroutine(SetBusy());

        IslandData data = new IslandData();
        data.Parse(json["fireTarget"]);
        EventCenter.Invoke("AttackShowIsland", data);
    }
    private void MoveDownWheelBtn()
    {

        if (btnWheel == null)
        {
            return;
        }

        // Tweens the button 3 units down over 0.5 seconds, then back to its rest position after a
        // 2-second delay. A running tween is killed first.
        Vector3 downPos = btnPosition;
        downPos.y -= 3;
        if (btnTweener != null)
        {
            Holoville.HOTween.HOTween.Kill(btnTweener);
        }
        btnTweener = Holoville.HOTween.HOTween.To(btnWheel, 0.5f
            , new Holoville.HOTween.TweenParms().Prop("localPosition", downPos).Ease(Holoville.HOTween.EaseType.Linear).OnComplete(p_callbackData =>
            {
                Holoville.HOTween.HOTween.To(btnWheel, 0.5f
                , new Holoville.HOTween.TweenParms().Prop("localPosition", btnPosition).Ease(Holoville.HOTween.EaseType.Linear).Delay(2f));
            }));
    }

    System.Collections.IEnumerator TakeAim(bool aimAtPet = false)
    {
        Vector3 goalPosition;
        Vector3 goalLocalPosition;
        // When aiming at a pet, the target is a fixed world point. Otherwise it is the building's
        // bomb point in island space, turned into world space.
        if (aimAtPet)
        {
            goalPosition = new Vector3(17.59f, -0.5f, -17.58f);
            goalLocalPosition = transform.InverseTransformPoint(goalPosition);
        }
        else
        {
            goalLocalPosition = Island.GetBombConfig(currentIslandData.islandId, goalBuildingIndex);
            goalPosition = transform.TransformPoint(goalLocalPosition);
        }

        Vector3 cannonEulerAngles = cannonAttackEulerAngles;
        Vector3 direction = goalPosition - cannon.position;
        // The direction is put into the cannon parent's space. Its yaw in degrees (57.29578 per
        // radian) is added to the firing pose. For example, x = 1 and z = 1 gives atan(1) = 45
        // degrees.
        direction = cannon.parent.InverseTransformVector(direction);
        cannonEulerAngles.y += 57.29578f * Mathf.Atan(direction.x / direction.z);

        Holoville.HOTween.HOTween.To(cannon, 0.15f, new Holoville.HOTween.TweenParms().Prop("localEulerAngles", cannonEulerAngles));
        cannonAnimation["TakeAim"].speed = 0.5f;
        cannonAnimation.Play("TakeAim");
        // The aim is marked complete only after the full TakeAim clip plus 0.2 seconds.
        yield return new WaitForSeconds(cannonAnimation["TakeAim"].length);
        yield return new WaitForSeconds(0.2f);
        isAimCompleted = true;
        StartCoroutine(Shoot());
    }

    void OnDefend(object args)
    {
        // A shield or turtle hit only counts while the shell is in flight.
        if (status != AttackStatus.Flying)
        {
            return;
        }
        Defend();
    }

    IEnumerator Prepare(LitJson.JsonData json)
    {
        StartCoroutine(AttackTargetPanel.Show(json["fireTarget"], 2f));
        EventCenter.Invoke("WheelButtonAnimation", false);
        // The cannon jumps to the lowered pose, then rises to the load pose over 0.5 seconds.
        cannon.transform.localPosition = cannonInitialPosition;
        Holoville.HOTween.HOTween.To(cannon, 0.5f, new Holoville.HOTween.TweenParms().Prop("localPosition", cannonLoadPosition));

        yield return new WaitForSeconds(0.3f);
        ResetShell();
        yield return LoadingShell();
        // Ready is what allows OnSelect and the island loading progress, so it is set only after
        // the shell is seated.
        status = AttackStatus.Ready;
        EventCenter.Invoke("WheelButtonAnimation", true);
    }

    IEnumerator LoadingShell(bool isMoveCamera = true)
    {
        // The shell spins while it slides to the load point and the Load animation plays.
        // Global.locked is held during the first wait.
        shell.eulerAnglesVelocity = Vector3.left * rotate1;
        Holoville.HOTween.HOTween.To(shell.transform, 0.3f, new Holoville.HOTween.TweenParms().Prop("localPosition", shellLoadPosition));

        cannonAnimation.Play("Load");

        Global.locked = true;
        // The wait is shorter when the electric eel skill is in use.
        yield return new WaitForSeconds(UISkillSelector.isUsingElectricEel ? 0.2f : 0.6f);

        Coroutine cameraCoroutine = null;
        if (isMoveCamera)
        {
            cameraCoroutine = StartCoroutine(Global.camera.Play(CameraStatus.Attack, 0));
        }

        Global.locked = false;
        yield return new WaitForSeconds(0.3f);
        Holoville.HOTween.HOTween.To(shell, 0.1f, new Holoville.HOTween.TweenParms().Prop("eulerAnglesVelocity", Vector3.left * 5));
        // Squashes the shell for the drop by stretching y 30 percent. For example, a scale of (1,
        // 1, 1) becomes (1, 1.3, 1).
        Holoville.HOTween.HOTween.To(shell.transform, 0.2f, new Holoville.HOTween.TweenParms().Prop("localScale", shellScale + Vector3.up * shellScale.y * 0.3f));
        yield return new WaitForSeconds(0.15f);

        // The drop time comes from d = g·t²/2 with g = 20. For example, a drop of 0.5 takes sqrt(2
        // × 0.5 / 20), which is about 0.22 seconds.
        float distance = shellLoadedPosition.y - shell.transform.localPosition.y;
        Vector3 force = Vector3.down * 20f;
        float dropTime = Mathf.Sqrt(Mathf.Abs(2 * distance / force.y));
        shell.force = force;
        yield return new WaitForSeconds(dropTime);
        shell.eulerAnglesVelocity = Vector3.zero;
        cannonAnimation.Play("LoadBack");

        AudioPlayer.Play("AttackSparkBlowOut.mp3");
        // After 5 frames of LoadBack the shell is hidden and parked in the cannon. For example, at
        // 30 fps that is about 0.17 seconds.
        float animationTime = 5f / cannonAnimation["LoadBack"].clip.frameRate;
        yield return new WaitForSeconds(animationTime);
        shell.force = Vector3.zero;
        shell.transform.localPosition = shellShootPosition;
        shell.transform.localScale = shellScale;
        shell.transform.localEulerAngles = Vector3.zero;
        shell.transform.SetParent(cannon);
        shell.gameObject.SetActive(false);

        // The cannon tilts to its firing pose over 2 seconds while LoadBack finishes.
        Holoville.HOTween.HOTween.To(cannon, 2f, new Holoville.HOTween.TweenParms().Prop("localPosition", cannonAttackPosition).Prop("localEulerAngles", cannonAttackEulerAngles));

        yield return new WaitForSeconds(cannonAnimation["LoadBack"].length - animationTime);
        if (UISkillSelector.isUsingShark)
        {
            sharkEffect.SetActive(true);
        }
        if (UISkillSelector.isUsingElectricEel)
        {
            electricEffect.SetActive(true);
        }
        attackFlame.SetActive(true);
        // When the camera was not moved, cameraCoroutine is null and this waits one frame.
        yield return cameraCoroutine;
        Holoville.HOTween.HOTween.To(cannon, 0.45f, new Holoville.HOTween.TweenParms()
            .Prop("localPosition", cannonAttackPositionMoveUp)
            .Ease(Holoville.HOTween.EaseType.Linear));
    }

    IEnumerator RequestShoot()
    {
        if (requesting || currentIslandData == null)
        {
            Debug.LogError(string.Format("Can not request shoot. requesting: {0}  currentIslandData: {1}", 
                requesting, currentIslandData == null));
            yield break;
        }

        WWWForm form = new WWWForm();
        form.AddField("puid", currentIslandData.uid);
        form.AddField("tab", currentIslandData.attackTargetTab);
        // The server takes the building id as 1-based.
        form.AddField("id", goalBuildingIndex + 1);
        form.AddField("type", currentIslandData.attackTargetType);
        if (UISkillSelector.isUsingShark)
        {
            // The pid value sent here is the same index used into Pet.datas when the skill is
            // applied below.
            form.AddField("pid", 6);
        }
        else if (UISkillSelector.isUsingElectricEel)
        {
            form.AddField("pid", 2);
        }

        HTTPOperation operation = HTTP.Submit("userweapon/attack/", form);
        requesting = true;
        // requesting brackets the request, so a Shoot started by TakeAim during this time returns
        // without firing.
        yield return operation;
        requesting = false;

        LitJson.JsonData json = operation.GetJsonData();
        if (json != null && json.Keys.Contains("ret"))
        {
            if (JsonUtils.GetInt(json, "ret", int.MinValue) == 0)
            {
                result = json;
                int shieldType = JsonUtils.GetInt(json, "shield", 0);//0:无护盾 1:防秃鹰 2:防乌龟
                bool isdefend = shieldType == 1 || shieldType == 2;
                defend = isdefend;
                isTurtleDefend = shieldType == 2;
                isStarFishRepair = json.Keys.Contains("repair");

                currentIslandData.platformUid = JsonUtils.GetString(json, "siteuid", string.Empty);
                // The old HP is saved before it is overwritten, so the HP bar can animate from it.
                // The building is zeroed when the new HP is 0.
                previousHp = island.data.buildingHps[goalBuildingIndex];
                island.data.buildingHps[goalBuildingIndex] = JsonUtils.GetFloat(json, "hp", 0);
                island.data.buildings[goalBuildingIndex] = JsonUtils.GetFloat(json, "hp", 0) == 0 ? 0 : island.data.buildings[goalBuildingIndex];
                // The shield flags are passed by reference to HardCode.Shield, which can change
                // them before Shoot and LaunchShell read them.
                HardCode.Shield(ref defend, ref isTurtleDefend);
                StartCoroutine(Shoot());

                Global.userData.__money = JsonUtils.GetLong(json, "money");
                EventCenter.Invoke("UIMainToggle", true);

                if (UISkillSelector.isUsingShark)
                {
                    Pet.datas[6].UseSkill(JsonUtils.GetJson(json, "pet"));
                }
                if (UISkillSelector.isUsingElectricEel)
                {
                    Pet.datas[2].UseSkill(JsonUtils.GetJson(json, "pet"));
                }
                EventCenter.Invoke("DailyTaskRecord", Utils.Hash("id", "attack", "record", 1));                
            }
            else
            {
                // A server error moves status off Shooting, so the aim's Shoot does nothing, and
                // FatalError starts Back.
                status = AttackStatus.Ready;
                FatalError("Request failed.");
            }
        }
        else
        {
            // Aim back
            status = AttackStatus.Ready;
            // Without a usable reply, the cannon waits for the aim to finish, plays TakeAim
            // backwards from its end, turns back to the firing pose and restores the selection UI.
            // Ready lets the player pick again.
            NetUtils.BadNetwork();
            while (!isAimCompleted)
            {
                yield return 0;
            }
            isAimCompleted = false;
            cannonAnimation["TakeAim"].time = cannonAnimation["TakeAim"].length;
            cannonAnimation["TakeAim"].speed = -0.5f;
            cannonAnimation.Play("TakeAim");
            Holoville.HOTween.Tweener tweener = Holoville.HOTween.HOTween.To(cannon, 0.3f, new Holoville.HOTween.TweenParms().Prop("localEulerAngles", cannonAttackEulerAngles));

            if (cannonAnimation["TakeAim"].normalizedTime < 1 || !tweener.isComplete)
            {
                yield return 0;
            }
            EventCenter.Invoke("UIMainToggle", false);
            StartCoroutine(AttackTargetPanel.Show(null, Config.MainUITweenDuration));
            StartCoroutine(AttackSelect.Show(island.data));
            if (!UISkillSelector.isUsingPet)
                CoroutineProxy.Start(UISkillSelector.Show(null));
        }
    }

    IEnumerator Shoot()
    {
        // Runs twice per attack, from TakeAim and from RequestShoot. It proceeds only when the aim
        // is done, no request is pending and the status is still Shooting.
        if (!isAimCompleted || requesting || status != AttackStatus.Shooting)
        {
            yield break;
        }
        attackFlame.SetActive(false);
        // With a turtle defence the Shoot clip is played in InstanceDefendTurtle instead.
        // Otherwise the launch waits 10 frames of it, for example about 0.33 seconds at 30 fps.
        if (!isTurtleDefend)
        {
            cannonAnimation.Play("Shoot");
            float frameRate = cannonAnimation["Shoot"].clip.frameRate;
            yield return new WaitForSeconds(10 / frameRate);
        }
        StartCoroutine(LaunchShell());
    }

    IEnumerator LaunchShell()
    {
        status = AttackStatus.Flying;

        Vector3 goalLocalPosition;
        Vector3 shellForce;
        Vector3 velocity;
        float riseTime;
        float flyTime;

        // Fills the goal point, gravity force, launch velocity, rise time and total flight time
        // used by the branches below.
        CalculateTrajactory(out goalLocalPosition, out shellForce, out velocity, out riseTime, out flyTime);

        if (isTurtleDefend)
        {
            yield return InstanceDefendTurtle();
        }

        LaunchShellAndPlayBombEffect(shellForce, velocity);

        shellFlyAudioId = AudioPlayer.Play("AttackCannonWhistle.mp3");

        // The attack root is detached from the camera, so the shell and muzzle effect stay in
        // world space while the camera follows the shell.
        attack.SetParent(null);
        // Three outcomes. A turtle defence is followed briefly with the collider on. A shield
        // defence without the electric eel shows the shield at the top of the arc. Everything else
        // plays the building hit, and a shield can still appear when the eel is used.
        if (isTurtleDefend)
        {
            StartCoroutine(CameraFollowShell(0.15f));
            shell.colliderEnabled = true;
            yield return new WaitForSeconds(0.6f);
            Global.camera.StopFollow();
        }
        else if (!UISkillSelector.isUsingElectricEel && defend)
        {
            StartCoroutine(CameraFollowShell(0.15f));
            shell.colliderEnabled = true;
            island.shieldForAttack.TransformScale(island.GetBuilding(goalBuildingIndex), goalLocalPosition);
            yield return new WaitForSeconds(riseTime);
            island.shieldForAttack.gameObject.SetActive(true);
        }
        else
        {
            shell.colliderEnabled = false;
            StartCoroutine(CameraFollowShell(0.1f));
            StartCoroutine(PlayShellHitBuilding(flyTime));

            if (defend)
            {
                island.shieldForAttack.TransformScale(island.GetBuilding(goalBuildingIndex), goalLocalPosition);
                yield return new WaitForSeconds(riseTime);
                island.shieldForAttack.gameObject.SetActive(true);
            }
        }
    }

    IEnumerator InstanceDefendTurtle()
    {
        StartCoroutine(TakeAim(true));
        // The pet is taken from result's petId, with 3 as the default. The cannon aims at the
        // fixed pet point while the pet uses its skill.
        GameObject pet = Instantiate(Pet.GetModel(JsonUtils.GetInt(result, "petId", 3))) as GameObject;
        PetModel model = pet.GetComponent<PetModel>();
        StartCoroutine(model.UseSkill(null));
        cannonAnimation.Play("Shoot");
        float frameRate = cannonAnimation["Shoot"].clip.frameRate;
        yield return new WaitForSeconds(10 / frameRate);
    }

    void LaunchShellAndPlayBombEffect(Vector3 shellForce, Vector3 velocity)
    {
        shell.transform.SetParent(attack);
        shell.gameObject.SetActive(true);
        shell.transform.localScale = shellScale;
        shell.force = shellForce;
        shell.eulerAnglesVelocity = Vector3.left * rotate2;
        shell.lookAtFactor = new Vector3(0.08f, 0.08f, 1f);
        shell.velocity = velocity;

        cannonBomb.SetActive(true);
        // The muzzle blast is placed at the shell's launch pose.
        cannonBomb.transform.position = shell.transform.position;
        cannonBomb.transform.eulerAngles = shell.transform.eulerAngles;
    }

    IEnumerator PlayShellHitBuilding(float flyTime)
    {
        ResourceRequest request;
        if (UISkillSelector.isUsingShark)
        {
            // The prefab load starts now but is only waited on after impact, so it loads during
            // the flight.
            request = Resources.LoadAsync<GameObject>("Prefabs/Island/BuildingSharkBomb");
        }
        else if (UISkillSelector.isUsingElectricEel)
        {
            request = Resources.LoadAsync<GameObject>("Prefabs/Island/BuildingElectricBomb");
        }
        else
        {
            request = Resources.LoadAsync<GameObject>("Prefabs/Island/BuildingBomb");
        }

        float stopAheadTime = 0.15f;
        Coroutine coroutine = StartCoroutine(ShowHp());
        // The camera stops following 0.15 seconds before impact.
        yield return new WaitForSeconds(flyTime - stopAheadTime);
        Global.camera.StopFollow();
        yield return new WaitForSeconds(stopAheadTime);
        // ChangeHp needs the HP bar from ShowHp to exist, so the hit waits for it.
        yield return coroutine;//显示血条完才执行下面的
        ChangeHp();

        yield return request;
        GameObject buildingBomb = Instantiate(request.asset as GameObject) as GameObject;
        buildingBomb.SetActive(true);
        buildingBomb.transform.SetParent(island.transform);
        buildingBomb.transform.localPosition = Island.GetBombConfig(currentIslandData.islandId, goalBuildingIndex);
        shell.gameObject.SetActive(false);

        // Rebuilds the struck building from the updated island data.
        StartCoroutine(island.CreatBuilding(goalBuildingIndex, true));
        Global.userData.ResumeMoney();
        StartCoroutine(Global.camera.Shake(0.4f));
        AudioPlayer.Stop(shellFlyAudioId);
        FlyComplete();

        // The bomb effect deactivates itself when done, and only then is it destroyed.
        while (buildingBomb.activeSelf)
        {
            yield return 0;
        }
        Destroy(buildingBomb);
    }
    IEnumerator CameraFollowShell(float delay)
    {
        yield return new WaitForSeconds(delay);
        Global.camera.Follow(shell.follower);
    }

    void Defend()
    {
        if (isTurtleDefend)
        {
            // A turtle block spawns pet effect 3 for 2 seconds and shakes the camera. Otherwise
            // the shield cracks at the shell's position in island space.
            GameObject go = Instantiate(Pet.GetEffect(3)) as GameObject;
            if (go != null)
            {
                Destroy(go, 2);
            }
            StartCoroutine(Global.camera.Shake(0.4f));
        }
        else
        {
            island.shieldForAttack.breakPosition = island.transform.InverseTransformPoint(shell.transform.position);
            Animator animator = island.shieldForAttack.GetComponentInChildren<Animator>();
            animator.SetBool(collision, true);
            island.shieldForAttack.PlayBomb();
            AudioPlayer.Play("AttackShieldCrack.mp3");
        }
        AudioPlayer.Stop(shellFlyAudioId);
        Global.userData.ResumeMoney();

        // The bounce points away from the island centre, with the elevation capped at 70 degrees
        // (tan ≈ 2.75). For example, a horizontal distance of 2 and a height of 10 clamps the
        // height to about 5.49.
        Vector3 vector3 = (shell.transform.position - island.transform.position);
        float angle = 70;
        float tan = Mathf.Tan(angle * Mathf.Deg2Rad);
        float xzDistance = Mathf.Sqrt(Mathf.Pow(vector3.x, 2) + Mathf.Pow(vector3.z, 2));
        if (vector3.y > xzDistance * tan)
        {
            vector3.y = xzDistance * tan;
        }
        // The new velocity is 60 percent of the old speed along that direction, minus 10 percent
        // of the old velocity.
        vector3 = vector3.normalized * shell.velocity.magnitude * 0.6f - shell.velocity * 0.1f;
        shell.velocity = vector3;
        shell.eulerAnglesVelocity = Vector3.zero;

        // A shield block passes true to CameraBack and on to AttackTargetUser. A turtle block
        // passes false.
        FlyComplete(!isTurtleDefend);
    }

    void FlyComplete(bool isDefend = false)
    {
        Global.camera.StopFollow();
        Holoville.HOTween.HOTween.To(cannon, 0.3f, new Holoville.HOTween.TweenParms().Prop("localEulerAngles", cannonAttackEulerAngles));

        // Kept so Back can wait for the camera return.
        cameraBackCoroutine = StartCoroutine(CameraBack(isDefend));
    }

    string GetAttackText(LitJson.JsonData json)
    {
        // Plain reward text when there is no srcname, and wanted text with tongjiReward otherwise.
        // The reward amounts are always read from result.
        string srcname = JsonUtils.GetString(json, "srcname");
        string reward;
        if (string.IsNullOrEmpty(srcname))
        {
            reward = string.Format(Language.GetText("Island.money"), Utils.FormatNum(JsonUtils.GetInt(result, "reward", 0)));
        }
        else
        {
            reward = string.Format(Language.GetText("Island.wantedMoney"), Utils.FormatNum(JsonUtils.GetInt(result, "reward", 0)), Utils.FormatNum(JsonUtils.GetLong(result, "tongjiReward")));
        }
        string text;
        // Uses the same defended test as the LaunchShell branch: a turtle, or a shield without the
        // electric eel.
        if (isTurtleDefend || (defend && !UISkillSelector.isUsingElectricEel))
        {
            text = "Island.defend";
        }
        else
        {
            text = island.data.GetBuildingStatus(goalBuildingIndex) == 1 ? "Island.damage" : "Island.destory";
        }
        text = Language.GetText(text).Replace("{MONEY}", reward);
        return text;
    }

    IEnumerator CameraBack(bool isDefend = false)
    {
        yield return new WaitForSeconds(2f);
        yield return Global.camera.FollowBack();

        cameraBackCoroutine = null;
        StartCoroutine(AttackTargetUser.Show(currentIslandData, isDefend));
        yield return new WaitForSeconds(0.3f);
        StartCoroutine(ShowConfirm());
        // Shooted is set last, so confirm and share only work once the result panel is up.
        status = AttackStatus.Shooted;
    }

    IEnumerator ShowConfirm()
    {
        // The second argument is true only for shield type 1.
        ConfirmParms parms = new ConfirmParms(result, JsonUtils.GetInt(result, "shield", 0) == 1);
        parms.content = GetAttackText(result);
        parms.OnConfirm = OnConfirm;
        parms.OnShare = OnShare;
        // Quiet friend messages are sent only on the Tencent platform, when the guide value is 0
        // and the target has a platformUid that is neither empty nor "0".
        if (!string.IsNullOrEmpty(currentIslandData.platformUid) && !currentIslandData.platformUid.Equals("0") &&
            Global.userData.guide == 0 && Global.platform == Platform.Tencent)
        {
            if (defend)
            {
                //防御成功
                FriendsController.GetInstance().TencentFriend.SendQuietMessage("AttackShield", currentIslandData.platformUid, "defensed");
            }
            else
            {
                //通缉
                if (JsonUtils.GetLong(result, "tongjiReward") > 0)
                {
                    FriendsController.GetInstance().TencentFriend.SendQuietMessage("WantedJoin", JsonUtils.GetString(result, "srcSiteuid"), "wanted");
                }
                //破坏
                if (JsonUtils.GetFloat(result, "hp", 0) > 0)
                {
                    FriendsController.GetInstance().TencentFriend.SendQuietMessage("AttackDamage", currentIslandData.platformUid, "damaged");
                }
                else
                {
                    FriendsController.GetInstance().TencentFriend.SendQuietMessage("AttackDestroy", currentIslandData.platformUid, "destroyed");
                }
            }
        }
        StartCoroutine(ConfirmPanel.Show(parms));

        //修复显示
        if (isStarFishRepair)
        {
            // The repair data is keyed by the 1-based building number and needs at least two
            // values, read as from and to. Any missing part skips the repair display.
            LitJson.JsonData jsonData = JsonUtils.GetJson(result, "repair");
            if (jsonData == null)
                yield break;

            string indexKey = (goalBuildingIndex + 1).ToString();
            LitJson.JsonData[] arrDatas = JsonUtils.GetArray(jsonData, indexKey);
            if (arrDatas == null || arrDatas.Length < 2)
                yield break;

            yield return null;
            GameObject go = Instantiate(Pet.GetModel(5)) as GameObject;
            Starfish starFish = go.GetComponent<Starfish>();
            StarFishRepair repair = new StarFishRepair(goalBuildingIndex, JsonUtils.ToFloat(arrDatas[0]), JsonUtils.ToFloat(arrDatas[1]));
            Hashtable ht = Utils.Hash("modelPos", new Vector3(15.16f, -1.12f, -15.16f), "repairList", new System.Collections.Generic.List<StarFishRepair>() { repair }, "island", island);
            StartCoroutine(starFish.UseSkill(ht));

            // HP is set to the repaired value. The bar animates to it after 5.8 seconds and hides
            // at 8 seconds.
            island.data.buildingHps[goalBuildingIndex] = repair.to;
            //修复血量条
            ChangeHp(5.8f);
            HideHP(8);
        }
    }

    IEnumerator Back()
    {
        if (cameraBackCoroutine != null)
        {
            yield return cameraBackCoroutine;
        }
        // With a starfish repair, the HP bar is hidden by the repair's own delayed HideHP instead.
        if (!isStarFishRepair)
        {
            HideHP(0f);
        }
        yield return new WaitForSeconds(0.3f);
        // The attack root returns under the camera before the cannon is lowered back.
        attack.SetParent(Global.camera.transform);

        yield return new WaitForSeconds(0.3f);
        Holoville.HOTween.HOTween.To(cannon, 0.5f, new Holoville.HOTween.TweenParms()
            .Prop("localPosition", cannonInitialPosition)
            .Prop("localEulerAngles", cannonInitialEulerAngles)
            .Delay(0.25f));
        AttackTargetUser.Hide();
        AudioPlayer.Play("AttackReturn.mp3");
        yield return Global.camera.Play(CameraStatus.Play, 0);
        // Inactive is set before Deactivate, so a later "Attack" event passes the OnAttack check
        // again.
        status = AttackStatus.Inactive;
        Deactivate();
    }

    /// <summary>
    /// Also called from OnDestroy, so every reference is null-checked in case Initialize never ran.
    /// Island loading, bundle loads and UI are torn down, and the island is hidden.
    /// </summary>
    void Deactivate()
    {
        if (attack != null)
        {
            attack.gameObject.SetActive(false);
        }
        result = null;
        requesting = false;
        isAimCompleted = false;
        goalBuildingIndex = -1;
        island.data = null;

        UISkillSelector.Destroy();
        AttackSelect.Destroy();
        AttackTargetPanel.Destroy();

        if (islandLoading != null)
        {
            islandLoading.Destroy();
        }
        if (attackFlame != null)
        {
            attackFlame.SetActive(false);
        }

        if (assetBundleOperation != null)
        {
            AssetBundleManager.Unload(assetBundleOperation.assetBundleName, true);
            assetBundleOperation = null;
        }

        if (hideIslandCoroutine != null)
        {
            StopCoroutine(hideIslandCoroutine);
            hideIslandCoroutine = null;
        }
        if (showIslandCoroutine != null)
        {
            StopCoroutine(showIslandCoroutine);
            showIslandCoroutine = null;
        }

        // The hide coroutine is only started while the object is active, because Unity cannot
        // start coroutines on an inactive object.
        if (gameObject.activeSelf)
        {
            StartCoroutine(island.Hide(false));
        }

        currentIslandData = null;
        if (sharkEffect != null)
        {
            sharkEffect.SetActive(false);
        }
        if (electricEffect != null)
        {
            electricEffect.SetActive(false);
        }
        // The shell scale resets to one rather than to the prefab scale read in Initialize.
        shellScale = Vector3.one;
        shell = normalShell;
    }

    void FatalError(string message)
    {
        Debug.LogError(message);
        // Starts Back unless the attack is already returning or inactive.
        if (status != AttackStatus.Backing && status != AttackStatus.Inactive)
        {
            StartCoroutine(Back());
        }
        // A pet model swapped in as the shell is destroyed.
        if (shell.GetComponent<PetModel>() != null)
        {
            Destroy(shell.gameObject);
        }
    }

    AttackStatus status
    {
        get
        {
            return mStatus;
        }
        set
        {
            // Listeners hear "AttackStatus" only when the value actually changes.
            if (value != mStatus)
            {
                mStatus = value;
                EventCenter.Invoke("AttackStatus", mStatus);
            }
        }
    }

    public void ReplaceShell2Pet(Shell newShell, float scale)
    {
        // Swaps in a new projectile with a uniform scale and reloads it without moving the camera,
        // which is already in attack view.
        shell = newShell;
        shellScale = Vector3.one * scale;
        ResetShell();
        StartCoroutine(LoadingShell(false));
    }

    public void SetShellAsElectric()
    {
        // Uses the electric shell at 1.38 times uniform scale.
        ReplaceShell2Pet(electricShell, 1.38f);
    }

    /// <summary>
    /// Static, so the last HP prefab request is shared by every instance.
    /// </summary>
    private static GameAssetRequest hpitemRequest;
}
