/*
 * Runs the dungeon boss scene. It loads and unloads the scene's prefabs, enters and leaves the
 * scene, and turns cannon shots, friends' shells and server updates into damage numbers, boss
 * animations, weak and rage states and sounds. EnterDungeon is the entry point: it requests
 * entrance data, builds the single static instance through Init, then opens the dungeon UI, while
 * Exit removes the listeners and unloads everything. Events registered in Awake drive the rest:
 * CountDamage scores each own shot into parallel queues, and the matching shell-bomb event
 * consumes them in DungeonBeAttack. Weak and rage timers are kept in whole seconds of Time.time
 * and advanced each frame in Update.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using Holoville.HOTween;
using Spine.Unity;

public class DungeonSceneManager : MonoBehaviour
{
    #region structure
    /// <summary>
    /// The single scene instance. Init assigns it after instantiating the scene prefab and
    /// OnDestroy sets it back to null; most static and instance code reaches the scene through it.
    /// </summary>
    public static DungeonSceneManager mInstance;
    /// <summary>
    /// Each member's name, via ToString, is the key under which MarkAsset records a loaded request;
    /// the trailing comments give the asset path each entry was loaded from.
    /// </summary>
    public enum AssetName
    {
        total,

        DungeonScene,	//Dungeon/Dungeon
        DungeonShuicao,	//Dungeon/ShuicaoEnter
        DungeonBg,	//Dungeon/Bg
        DungeonRole,	//Dungeon/Role
        DungeonPerfectUI,	//Dungeon/Perfect
        DungeonBossWeakEffect,	//Dungeon/BossWeakEffect
        DungeonGuide,

        DungeonMain,
        DungeonExit,
        DungeonBattle,
    }
    /// <summary>
    /// Static so the records outlive any one instance; MarkAsset fills both maps under the same key
    /// and ResourceUnload empties them together.
    /// </summary>
    private static Dictionary<string, GameAssetRequest> assetList = new Dictionary<string, GameAssetRequest>();
    /// <summary>
    /// Holds the instantiated object to destroy for each key, or null when that object is only
    /// reached as a descendant of another one.
    /// </summary>
    private static Dictionary<string, GameObject> objList = new Dictionary<string, GameObject>();
    #endregion

    #region public attribute
    public GameObject container;
    public GameObject damageNumber;
    public GameObject damageDisplay;
    public GameObject cannon;
    public GameObject shell;
    public GameObject selfShell;

    public GameObject shellParent;

    public GameObject shellBombEffect;
    public GameObject shellBombPerfectEffect;
    public GameObject friendShellBoomEffect;
    public GameObject bossWeakEffect;
    public Animator weakAnimator;

    public GameObject bossLoudEffect;
    public GameObject popEffect;
    public Shaker bgShaker;

    /// <summary>
    /// Chosen per own shot by ShowBombText and restarted at the hit position by DungeonBeAttack.
    /// </summary>
    private GameObject boomEffect;
    /// <summary>
    /// Raised by RequestShoot and lowered by ShowBombText or by a failed attack request; Shoot and
    /// DeafeatBoss read it to tell whether the shell has already landed.
    /// </summary>
    public bool isShooting = false;
    public bool isBossAwake = false;
    [SerializeField]
    private GameObject pointerPeferctEffect;
    public DungeonHpManager BossHp;

    public Transform shuicaoEnterContainer;
    public GameObject rageImg;
    public GameObject rageContainer;

    public Transform perfectController;
    public SkeletonGraphic boss;
    public SkeletonGraphic shuicaoEnter;
    #endregion

    #region private attribute
    /// <summary>
    /// FIFO queues filled by FriendAttack and emptied front-first by DungeonBeAttack, so the n-th
    /// friend shell to land takes the n-th damage and position that were added.
    /// </summary>
    public List<int> friendShellAttackDamage = new List<int>();
    public List<Vector3> friendShellBoomPos = new List<Vector3>();
    private int minNormalDamage = 50;
    private int maxNormalDamage = 80;
    private int minPerfectDamage = 95;
    private int maxPerfectDamage = 100;
    /// <summary>
    /// Zones at or above missL count as a miss in CountDamage.
    /// </summary>
    private float missL = 0.966f;
    private float missH = 1f;
    /// <summary>
    /// Centre of the perfect window in zone units; PerfectAngleZone is its half width, so a shot is
    /// perfect when 0.847 &lt; zone &lt; 0.921.
    /// </summary>
    private float maxPerfectDamageValue = 0.884f;
    private float PerfectAngleZone = 0.037f;

    /// <summary>
    /// Parallel queues. CountDamage appends one entry to each per own shot, and DungeonBeAttack
    /// reads and removes index 0 of all five together, so they must stay the same length.
    /// </summary>
    private List<int> hurt = new List<int>();
    private List<bool> beRage = new List<bool>();
    private List<bool> isWeak = new List<bool>();
    private List<bool> bePerfect = new List<bool>();
    private List<bool> beMiss = new List<bool>();

    /// <summary>
    /// Created lazily by the data property; static, and cleared in OnDestroy.
    /// </summary>
    private static DungeonData mData;
    /// <summary>
    /// Holds the Init coroutine so that EnterDungeon starts it only once until OnDestroy clears it.
    /// </summary>
    private static Coroutine coroutine;

    private int chaofengAudio;

    /// <summary>
    /// Counts hit animations still playing; BossBeAttackAni returns the boss to fly only once this
    /// drops to zero.
    /// </summary>
    private int hitCount = 0;
    [HideInInspector]
    public int CountAttackTime;
    [HideInInspector]
    public int CountPerfectTime;
    private int rageAudioId;

    /// <summary>
    /// Local timestamp and free-summon countdown, captured together by RecordRemainTime; timeRemain
    /// derives the time left from them.
    /// </summary>
    private long recordTime;
    private long remainTime2GetFreeSummon;

    /// <summary>
    /// Absolute end times in whole seconds of Time.time. Update recomputes the remaining seconds
    /// from them each frame; zero means no timer is running.
    /// </summary>
    private int WeakOverTime;
    private int WeakRemainTime;
    private int RageOverTime;
    private int RageRemainTime;
    private int weakAudioId;
    #endregion

    #region unity function
    /// <summary>
    /// Clears the friend queues and hides the HP bar before the scene is shown, then registers
    /// every event handler this class reacts to; Exit removes the same set.
    /// </summary>
    void Awake()
    {
        friendShellAttackDamage.Clear();
        friendShellBoomPos.Clear();
        BossHp.gameObject.SetActive(false);
        EventCenter.AddListener("DungeonWebsocket", DealWithWebsocket);
        EventCenter.AddListener("DungeonShellBomb", DungeonBeAttack);
        EventCenter.AddListener("DungeonShoot", RequestShoot);
        EventCenter.AddListener("DungeonTimeout", OnDungeonTimeOut);
        EventCenter.AddListener("DungeonBossWeak", DungeonBossWeak);
        EventCenter.AddListener("JoinDungeon", OnJoinDungeon);
        EventCenter.AddListener("DungeonBattleViewUpdate", BossHpUpdate);
        EventCenter.AddListener("DungeonFriendAttack", FriendAttack);
        EventCenter.AddListener("EnterDungeonBattle", OnEnterBattle);
        EventCenter.AddListener("DungeonBattleResourceLoad", _InitBattleResourc);
    }

    /// <summary>
    /// Removes each listener added in Awake, tells the activities list to drop the dungeon notice
    /// when no reward is left to collect, and starts the teardown coroutine.
    /// </summary>
    public void Exit()
    {
        EventCenter.RemoveListener("DungeonWebsocket", DealWithWebsocket);
        EventCenter.RemoveListener("DungeonShellBomb", DungeonBeAttack);
        EventCenter.RemoveListener("DungeonTimeout", OnDungeonTimeOut);
        EventCenter.RemoveListener("DungeonBossWeak", DungeonBossWeak);
        EventCenter.RemoveListener("JoinDungeon", OnJoinDungeon);
        EventCenter.RemoveListener("DungeonShoot", RequestShoot);
        EventCenter.RemoveListener("DungeonBattleViewUpdate", BossHpUpdate);
        EventCenter.RemoveListener("DungeonFriendAttack", FriendAttack);
        EventCenter.RemoveListener("EnterDungeonBattle", OnEnterBattle);
        EventCenter.RemoveListener("DungeonBattleResourceLoad", _InitBattleResourc);
        if (UIDungeonMain.mInstance.rewardNum <= 0)
        {
            EventCenter.Invoke("ActivitiesUpdate", Utils.Hash("id", "dungeon", "notice", false));
        }

        // Started through CoroutineProxy because ExitDungeon's ResourceUnload destroys this scene
        // object, which would stop a coroutine hosted by this component.
        CoroutineProxy.Start(ExitDungeon());
    }

    /// <summary>
    /// Order matters: the camera moves to the sky view before the scene data is reset and the
    /// assets destroyed, and the main camera and main UI are restored only afterwards.
    /// </summary>
    IEnumerator ExitDungeon()
    {
        RemoveAndroidBtnBackListener();
        yield return Global.camera.Play(CameraStatus.Sky, 0);
        DungeonData.dataBase = new DungeonDataBase();
        ResourceUnload();

        Global.camera.cameraEnabled = true;

        yield return Global.camera.Play(Global.camera.skyBackStatus, 0);
        Utils.SetMainUIActive(true);
    }

    /// <summary>
    /// Sends CloseWindow for this scene's name with isCleanList set, undoing the back-button
    /// registration made by AddAndroidBackBtnListener.
    /// </summary>
    void RemoveAndroidBtnBackListener()
    {
        BackInfo info = new BackInfo(mInstance.name);
        info.isCleanList = true;
        EventCenter.Invoke("CloseWindow", info);
    }

    /// <summary>
    /// Hides the main UI and disables the main camera while the dungeon is up; ExitDungeon turns
    /// both back on.
    /// </summary>
    void PreProcess()
    {
        Utils.SetMainUIActive(false);
        Global.camera.cameraEnabled = false;
    }
    #endregion

    #region load resource
    /// <summary>
    /// Creates the shared DungeonData on first access, so callers never get null.
    /// </summary>
    public static DungeonData data
    {
        get
        {
            if (mData == null)
            {
                mData = new DungeonData();
            }
            return mData;
        }
    }

    /// <summary>
    /// Locks input for the transition, and the entrance request runs alongside the camera move to
    /// the sky view and alongside Init. type selects an extra window that CheckMessage opens at the
    /// end.
    /// </summary>
    public static IEnumerator EnterDungeon(int type = 0)
    {
        Global.locked = true;
        UIDungeonRewardGet.isIniting = false;

        DungeonData.dataBase = new DungeonDataBase();

        CoroutineProxy.Start(data.Request(DungeonData.Classify.entrance, null));
        yield return Global.camera.Play(CameraStatus.Sky, 0);

        // Init is started at most once; later entries reuse the stored coroutine.
        if (coroutine == null)
        {
            coroutine = CoroutineProxy.Start(Init());
        }
        while (data.isRequesting[DungeonData.Classify.entrance])
        {
            yield return null;
        }
        // A nonzero return code means the entrance request failed. The camera returns, input
        // unlocks and the network error is shown before any part of the scene becomes visible.
        if (data.requestReturn[DungeonData.Classify.entrance] != 0)
        {
            yield return Global.camera.Play(Global.camera.skyBackStatus, 0);
            Global.locked = false;
            NetUtils.BadNetwork();
            yield break;
        }
        yield return coroutine;

        mInstance.gameObject.SetActive(true);
        mInstance.PreProcess();
        mInstance.RecordRemainTime();

        // Starts the background slightly shrunk, at 0.91, so the tween below can grow it to full
        // size over 0.7 seconds.
        mInstance.bgShaker.transform.parent.localScale = Vector3.one * 0.91f;
        yield return UIDungeonMain.Init();
        yield return UIDungeonExit.Init();
        yield return Global.camera.Play(CameraStatus.Dungeon, 0);

		mInstance.shuicaoEnterContainer.localScale = SizeAdaptive.Vec3Change(mInstance.shuicaoEnterContainer.localScale, true, false, true, false);

        mInstance.InitBossStatus();
        mInstance.shuicaoEnter.ChangeAnimation("shuizao1", false, 1);
        AudioPlayer.Play("EnterDungeon.mp3");

        // Looked up by name after ChangeAnimation; when it is null, both half-duration waits are
        // skipped.
        Spine.Animation ani = mInstance.shuicaoEnter.SkeletonData.FindAnimation(mInstance.shuicaoEnter.startingAnimation);

        HOTween.To(mInstance.bgShaker.transform.parent, 0.7f, "localScale", Vector3.one);
        // The first half of the entrance animation plays before the HP bar and dungeon UI appear;
        // the second half is waited out after rewards and messages have been handled.
        if (ani != null)
            yield return new WaitForSeconds(ani.Duration * 0.5f);
        // The HP bar is shown only when the player has a boss id and that boss still has HP.
        if (DungeonData.dataBase.id != string.Empty && DungeonData.dataBase.remainHp > 0)
        {
            mInstance.BossHp.gameObject.SetActive(true);
            EventCenter.Invoke("DungeonBattleViewUpdate", null);
        }

        UIDungeonExit.mInstance.gameObject.SetActive(true);
        UIDungeonMain.mInstance.gameObject.SetActive(true);
        UIDungeonMain.mInstance.remainTime = DungeonData.dataBase.remainTime;

        // Unlocked before the reward and message windows so the player can interact with them.
        Global.locked = false;

		yield return mInstance.WaitForReward();
		yield return mInstance.CheckMessage(type);
		
		if (ani != null)
			yield return new WaitForSeconds(ani.Duration * 0.5f);

		if (mInstance != null)
		{
			mInstance.shuicaoEnter.gameObject.SetActive(false);
		}

        // Registered last, so the back button closes the dungeon only after entry has finished.
        mInstance.AddAndroidBackBtnListener();
    }

    /// <summary>
    /// Registers Exit as this scene's close action, so the back button leaves the dungeon.
    /// </summary>
    void AddAndroidBackBtnListener()
    {
        BackInfo info = new BackInfo(mInstance.name);
        info.close = mInstance.Exit;
        EventCenter.Invoke("WindowChange", info);
    }

    /// <summary>
    /// 初始化场景信息
    /// </summary>
    void InitBossStatus()
    {
        // With no own boss id the boss plays the looping sleep animation; otherwise it flies.
        if (DungeonData.dataBase.id == string.Empty)
        {
            mInstance.boss.ChangeAnimation("sleep", true, 1);
        }
        else
        {
            mInstance.boss.ChangeAnimation("fly", true, 1);
        }
    }

    /// <summary>
    /// The reward push Id must contain an underscore, or Substring throws, and the part before it
    /// must equal the user's uid. For example, an Id starting "123_" matches uid 123, so only that
    /// user sees the reward or failure window. After a reward window opens, the coroutine waits
    /// until UIDungeonRewardGet.isClaim turns false.
    /// </summary>
    IEnumerator WaitForReward()
    {
        bool hasReward = false;
        if (DungeonData.dataBase.DungeonRewardPush != null && DungeonData.dataBase.DungeonRewardPush.Id != null)
        {
            int index = DungeonData.dataBase.DungeonRewardPush.Id.IndexOf("_");
            string id = DungeonData.dataBase.DungeonRewardPush.Id.Substring(0, index);
            if (id == Global.userData.uid.ToString())
            {
                if (DungeonData.dataBase.DungeonRewardPush.status == 1) // success
                {
                    hasReward = true;
                    yield return UIDungeonRewardGet.Init();
                }
                else // failed id string.empty
                {
                    DungeonData.dataBase.id = string.Empty;
                    yield return UIDungeonFailed.Init();
                }
            }
        }
        while (hasReward && UIDungeonRewardGet.isClaim)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Types 400 and 401 each fire their list request without waiting, then open the matching
    /// window; any other type opens nothing.
    /// </summary>
    IEnumerator CheckMessage(int type)
    {
        if (type == 400) // my friend dungeon dead need reward get
        {
            mInstance.StartCoroutine(data.Request(DungeonData.Classify.friendsScheduleInfo, null));
            yield return UIDungeonFriendList.Init();
        }
        if (type == 401)
        {
            mInstance.StartCoroutine(data.Request(DungeonData.Classify.rewardList, null));
            yield return UIDungeonRewardList.Init();
        }
    }

    /// <summary>
    /// Builds the scene only when no instance exists. The four prefabs load one after another
    /// because each later one is parented into objects of the scene prefab. The entrance animation
    /// goes into shuicaoEnterContainer, the background under bgShaker, and the role under
    /// bgShaker's parent, where it also replaces the boss reference.
    /// </summary>
    static IEnumerator Init()
    {
        if (mInstance == null)
        {
            GameAssetRequest request = GameAssets.LoadAsync<GameObject>("Dungeon/Dungeon");
            yield return request;
            GameObject go = Object.Instantiate(request.asset as GameObject) as GameObject;
            mInstance = go.transform.GetComponent<DungeonSceneManager>();
            // Only the scene root is recorded as an object to destroy; the other prefabs pass null
            // because they end up as its descendants.
            MarkAsset(AssetName.DungeonScene, request, mInstance.gameObject);
            // Kept inactive until EnterDungeon has finished its checks and activates it.
            mInstance.gameObject.SetActive(false);

            request = GameAssets.LoadAsync<GameObject>("Dungeon/ShuicaoEnter");
            yield return request;
            go = Object.Instantiate(request.asset as GameObject) as GameObject;
            MarkAsset(AssetName.DungeonShuicao, request, null);
            go.transform.SetParent(mInstance.shuicaoEnterContainer, false);
            mInstance.shuicaoEnter = go.GetComponent<SkeletonGraphic>();

            request = GameAssets.LoadAsync<GameObject>("Dungeon/Bg");
            yield return request;
            go = Object.Instantiate(request.asset as GameObject) as GameObject;
            MarkAsset(AssetName.DungeonBg, request, null);
            go.transform.SetParent(mInstance.bgShaker.transform, false);
            request = GameAssets.LoadAsync<GameObject>("Dungeon/Role");
            yield return request;
            go = Object.Instantiate(request.asset as GameObject) as GameObject;
            MarkAsset(AssetName.DungeonRole, request, null);
            go.transform.SetParent(mInstance.bgShaker.transform.parent, false);
            mInstance.boss = go.GetComponent<SkeletonGraphic>();
        }
    }

    /// <summary>
    /// Event handler for DungeonBattleResourceLoad; it only starts the load coroutine.
    /// </summary>
    void _InitBattleResourc(object obj)
    {
        StartCoroutine(InitBattleResource());
    }

    /// <summary>
    /// Loads the battle-only prefabs. The Perfect UI becomes perfectController, whose first four
    /// children BombText toggles, and the weak effect is placed under bossWeakEffect, which Update
    /// shows and hides.
    /// </summary>
    IEnumerator InitBattleResource()
    {
        GameAssetRequest request = GameAssets.LoadAsync<GameObject>("Dungeon/Perfect");
        yield return request;
        GameObject go = Object.Instantiate(request.asset as GameObject) as GameObject;
        go.transform.SetParent(mInstance.container.transform.parent, false);
        MarkAsset(AssetName.DungeonPerfectUI, request, null);
        mInstance.perfectController = go.transform;

        request = GameAssets.LoadAsync<GameObject>("Dungeon/BossWeakEffect");
        yield return request;
        go = Object.Instantiate(request.asset as GameObject) as GameObject;
        MarkAsset(AssetName.DungeonBossWeakEffect, request, null);
        go.transform.SetParent(mInstance.bossWeakEffect.transform, false);
    }

    /// <summary>
    /// True once both battle prefabs are in place: bossWeakEffect has a child and perfectController
    /// is set.
    /// </summary>
    public bool BattleResourceLoadFinish
    {
        get
        {
            return bossWeakEffect.transform.childCount != 0 && perfectController != null;
        }
    }

    /// <summary>
    /// Does nothing when both maps are empty. Objects are destroyed first, with asset destruction
    /// allowed, then each request is unloaded, and both maps are cleared so a second call returns
    /// early.
    /// </summary>
    public void ResourceUnload()
    {
        if (assetList.Count <= 0 && objList.Count <= 0)
            return;
        foreach (GameObject go in objList.Values)
        {
            if (go != null)
                DestroyImmediate(go, true);
        }
        foreach (GameAssetRequest asset in assetList.Values)
        {
            asset.Unload();
        }
        assetList.Clear();
        objList.Clear();
    }

    /// <summary>
    /// Overwrites any earlier entry of the same name in both maps.
    /// </summary>
    public static void MarkAsset(AssetName name, GameAssetRequest asset, GameObject obj)
    {
        assetList[name.ToString()] = asset;
        objList[name.ToString()] = obj;
    }
    #endregion

    #region server data function
    /// <summary>
    /// Handles a shell landing. A Hashtable holding both zone and pos marks the player's own shot
    /// and consumes the front of the own-shot queues; anything else counts as a friend shell and
    /// consumes the friend queues. The flag is also forwarded with DungeonBattleViewUpdate.
    /// </summary>
    void DungeonBeAttack(object obj)
    {
        // Undoes the reparenting that SetBossLayer does on a miss and turns the cannon trail back
        // on.
        boss.transform.SetParent(bgShaker.transform.parent);
        cannon.GetComponentInChildren<TrailRenderer>(true).enabled = true;
        bool needCountdown = obj != null && (obj as System.Collections.Hashtable).ContainsKey("zone") && (obj as System.Collections.Hashtable).ContainsKey("pos");

        EventCenter.Invoke("DungeonBattleViewUpdate", needCountdown);
        Vector3 pos = Vector3.zero;
        int hurt = 0;
        bool miss = false;

        if (needCountdown)
        {
            miss = beMiss[0];
            hurt = this.hurt[0];
            ShowBombText(bePerfect[0], isWeak[0], beRage[0], beMiss[0]);
            this.hurt.RemoveAt(0);
            beRage.RemoveAt(0);
            isWeak.RemoveAt(0);
            bePerfect.RemoveAt(0);
            beMiss.RemoveAt(0);

            pos = (Vector3)(obj as System.Collections.Hashtable)["pos"];
        }
        else if (friendShellAttackDamage.Count != 0)
        {
            hurt = friendShellAttackDamage[0];
            miss = hurt == 0;
            friendShellAttackDamage.RemoveAt(0);
        }


        // Own misses get no floating number, only the miss banner from ShowBombText; friend misses
        // still get a number object, which NumBerAni turns into a miss image.
        if (!miss || !needCountdown)
        {
            GameObject temp = GameObject.Instantiate(damageNumber);
            temp.transform.SetParent(damageDisplay.transform);
            temp.transform.localScale = Vector3.one;
            if (friendShellBoomPos.Count != 0 && !needCountdown)
            {
                pos = friendShellBoomPos[0];
                friendShellBoomPos.RemoveAt(0);
            }

            temp.transform.position = pos;
            if (!miss)
            {
                temp.GetComponent<Text>().text = "-" + hurt;
            }
            NumBerAni(temp, needCountdown, miss);
        }

        // The effect is switched off and on to restart it at the hit point; it is the one
        // ShowBombText picked for this shot.
        if (needCountdown && !miss)
        {
            GameObject boomEffect = this.boomEffect;
            boomEffect.gameObject.SetActive(false);
            boomEffect.gameObject.SetActive(true);
            boomEffect.transform.position = pos;
        }

        // The boss reacts only while the joined boss has HP and is not already in the dead
        // animation.
        if (DungeonData.dataBase.joinRemainHp > 0 && boss.startingAnimation != "dead")
        {
            StartCoroutine(BossBeAttackAni(miss));
        }
    }

    /// <summary>
    /// Reads beMiss[0], so the own-shot queue must not be empty. On a miss it shrinks the shell's
    /// first child to half size over 1.1 seconds, restoring scale 1 afterwards. After 0.5 seconds
    /// in total it moves the boss under the cannon and hides the trail; DungeonBeAttack moves the
    /// boss back.
    /// </summary>
    public IEnumerator SetBossLayer()
    {
        if (beMiss[0])
        {
            yield return new WaitForSeconds(0.2f);
            HOTween.To(selfShell.transform.GetChild(0), 1.1f, new TweenParms().Prop("localScale", Vector3.one * 0.5f).OnComplete(() => { selfShell.transform.GetChild(0).localScale = Vector3.one; }));
            yield return new WaitForSeconds(0.3f);
            boss.transform.SetParent(cannon.transform);
            cannon.GetComponentInChildren<TrailRenderer>(true).enabled = false;
        }
    }

    /// <summary>
    /// Waits for the end of the frame so animation changes made this frame are seen, and leaves a
    /// sleeping boss alone.
    /// </summary>
    IEnumerator BossBeAttackAni(bool miss)
    {
        yield return new WaitForEndOfFrame();
        if (boss.startingAnimation == "sleep")
        {
            yield break;
        }
        if (!miss)
        {
            AudioPlayer.Stop(chaofengAudio);
            chaofengAudio = 0;
            // hitCount counts overlapping hit animations; each one is decremented only after its
            // animation's duration has passed.
            hitCount++;
            // Picks hit1 for multiple 1, hit2 for 2 and hit3 for 4.
            string name = "hit" + (multiple == 1 ? 1 : multiple == 2 ? 2 : 3);
            boss.ChangeAnimation(name, false, 1);

            Spine.Animation ani = boss.SkeletonData.FindAnimation(boss.startingAnimation);
            if (ani == null)
            {
                yield break;
            }
            yield return new WaitForSeconds(ani.Duration);
            hitCount--;
        }
        else
        {
            // A miss while the taunt is already playing does not restart it.
            if (boss.startingAnimation == "chaofeng")
            {
                yield break;
            }
        }
        if (boss.startingAnimation == "sleep")
        {
            yield break;
        }
        // In weak status (bossStatus 1) with weak time still running, the weak animation is
        // requested instead of taunting or flying.
        if (DungeonData.dataBase.bossStatus == 1)
        {
            if (DungeonData.dataBase.remainWeakTime > 0 && WeakRemainTime > 0)
                EventCenter.Invoke("DungeonBossWeak", null);
        }
        else
        {
            // Misses taunt only when no hit animation is showing. The taunt sound starts only when
            // none is playing, and a later hit stops it and clears its id.
            if (miss && boss.startingAnimation != "hit1" && boss.startingAnimation != "hit2" && boss.startingAnimation != "hit3")
            {
                if (chaofengAudio == 0)
                {
                    AudioParms chaofeng = new AudioParms();
                    chaofeng.name = "DungeonBossChaofeng.mp3";
                    chaofengAudio = AudioPlayer.Play(chaofeng);
                }

                boss.startingAnimation = "chaofeng";
                boss.ChangeAnimation("chaofeng", false, 1);
                Spine.Animation ani = boss.SkeletonData.FindAnimation(boss.startingAnimation);
                if (ani == null)
                {
                    yield break;
                }
                yield return new WaitForSeconds(ani.Duration);
                yield return new WaitForEndOfFrame();
                // If a hit, sleep or death animation replaced the taunt while it played, that
                // animation is left running.
                if (boss.startingAnimation == "hit1" || boss.startingAnimation == "hit2" || boss.startingAnimation == "hit3" || boss.startingAnimation == "sleep" || boss.startingAnimation == "dead")
                {
                    yield break;
                }
            }
            // Returns to the looping fly animation only when no other hit is still counting down.
            if (boss.startingAnimation != "fly" && hitCount <= 0)
            {
                yield return new WaitForEndOfFrame();
                boss.ChangeAnimation("fly", true, 1);
                hitCount = 0;
            }
        }
    }

    /// <summary>
    /// Own numbers stay full size and friends' are shown at 0.7. The object rises 100 units over
    /// 1.2 seconds and is destroyed on completion; the fade starts at 0.9 seconds and lasts 0.3, so
    /// it ends together with the rise.
    /// </summary>
    void NumBerAni(GameObject go, bool self, bool isMiss)
    {
        go.transform.localScale = Vector3.one * (self ? 1 : 0.7f);
        Tweener numBerAni = HOTween.To(go.transform, 1.2f, new TweenParms().Prop("localPosition", go.transform.localPosition + Vector3.up * 100).OnComplete(() => { Object.Destroy(go); }));
        if (!self && isMiss)
        {
            go.transform.GetComponent<Text>().enabled = false;
            Image miss = go.transform.GetComponentInChildren<Image>(true);
            miss.gameObject.SetActive(true);
            HOTween.To(miss, 0.3f, new TweenParms().Prop("color", new Color(1, 1, 1, 0)).Delay(0.9f));
        }
        else
        {
            // Own hits use RGB (255, 90, 0) and friend hits (255, 168, 0); the same colour with
            // alpha 0 is the fade target.
            Color text = self ? new Color(255.0f / 255.0f, 90.0f / 255.0f, 0, 1) : new Color(255.0f / 255.0f, 168.0f / 255.0f, 0, 1);
            go.transform.GetComponent<Text>().color = text;
            text.a = 0;
            HOTween.To(go.transform.GetComponent<Text>(), 0.3f, new TweenParms().Prop("color", text).Delay(0.9f));
        }
    }

    /// <summary>
    /// Damage multiplier. It doubles while the boss is weak (bossStatus 1) and doubles again while
    /// rage runs, giving 1, 2 or 4.
    /// </summary>
    private int multiple
    {
        get
        {
            return (DungeonData.dataBase.bossStatus == 1 ? 2 : 1) * (RageRemainTime > 0 ? 2 : 1);
        }
    }

    /// <summary>
    /// Called when an own shell bursts. Perfect shots or active rage use the perfect burst effect.
    /// Outside rage, perfects build a streak that any non-perfect breaks, and every shot adds to
    /// the attack count; reaching either configured limit starts or extends rage.
    /// </summary>
    void ShowBombText(bool isPerfect, bool isWeak, bool isDouble, bool isMiss)
    {
        boomEffect = (isPerfect || RageRemainTime > 0) ? shellBombPerfectEffect : shellBombEffect;
        if (RageRemainTime <= 0)
        {
            if (isPerfect)
            {
                CountPerfectTime++;
            }
            else
            {
                CountPerfectTime = 0;
            }
            CountAttackTime++;
        }
        else
        {
            CountPerfectTime = 0;
            CountAttackTime = 0;
        }
        if (CountPerfectTime >= DungeonData.dataBase.attackInfo.perfectNumToRage ||
            CountAttackTime >= DungeonData.dataBase.attackInfo.attackNumToRage)
        {
            if (rageAudioId == 0)
            {
                AudioParms rage = new AudioParms();
                rage.loop = true;
                rage.name = "CannonRage.mp3";
                rageAudioId = AudioPlayer.Play(rage);
            }
            // The rage end is set in whole seconds of Time.time; for example, Time.time 100.4 and
            // rageTime 10 give RageOverTime 110.
            RageOverTime = Mathf.FloorToInt(Time.time) + DungeonData.dataBase.attackInfo.rageTime;
        }
        // Weak and rage each double the banner index: weak without rage gives 2 and both give 4.
        // BombText maps these values to its banners and sounds.
        int indexBomb = (isWeak ? 2 : 1) * (isDouble ? 2 : 1);
        StartCoroutine(BombText(indexBomb, isPerfect, isMiss));
        // Clearing isShooting here tells Shoot and DeafeatBoss that the shell has landed.
        isShooting = false;
    }

    /// <summary>
    /// Uses the same perfect window as CountDamage and restarts the pointer effect when the zone
    /// falls inside it.
    /// </summary>
    void ShowPointerEffect(float zone)
    {
        bool perfect = zone > maxPerfectDamageValue - PerfectAngleZone && zone < maxPerfectDamageValue + PerfectAngleZone;
        if (perfect)
        {
			pointerPeferctEffect.SetActive(false);
            pointerPeferctEffect.SetActive(true);
        }
    }

    /// <summary>
    /// Scores one own shot from its zone. Inside the perfect window damage falls from 100 at the
    /// centre toward 95 at the edges; zone 0.8655 lies half a window away, giving 95 + 5 × 0.5 =
    /// 97.5, floored to 97. Zones at or above missL give 0, and other zones give 50 + zone × 30, so
    /// zone 0.5 gives 65. The result is then multiplied by multiple, so 65 becomes 260 while the
    /// boss is weak and rage runs.
    /// </summary>
    int CountDamage(float zone)
    {
        int damage;
        bool isPerfect = zone > maxPerfectDamageValue - PerfectAngleZone && zone < maxPerfectDamageValue + PerfectAngleZone;
        bool isMiss = zone >= missL;

        if (isPerfect)
        {
            if (zone <= maxPerfectDamageValue)
            {
                damage = Mathf.FloorToInt(95 + 5 * (1 - (maxPerfectDamageValue - zone) / (PerfectAngleZone)));
            }
            else
            {
                damage = Mathf.FloorToInt(95 + 5 * (1 - (zone - maxPerfectDamageValue) / (PerfectAngleZone)));
            }
        }
        else
        {
            damage = isMiss ? 0 : Mathf.FloorToInt(50 + zone * (maxNormalDamage - minNormalDamage));
        }
        damage = damage * multiple;

        // Each shot's damage and its weak, rage, perfect and miss flags are queued together for
        // DungeonBeAttack and ShootAudio.
        hurt.Add(damage);
        isWeak.Add(WeakRemainTime > 0);
        beRage.Add(RageRemainTime > 0);
        bePerfect.Add(isPerfect);
        beMiss.Add(isMiss);
        return damage;
    }

    /// <summary>
    /// Plays the sound for the oldest shot still queued; nothing plays when the queue is empty.
    /// </summary>
    public void ShootAudio()
    {
        if (beMiss.Count != 0)
            AudioPlayer.Play((beMiss[0] ? "DungeonAttackMiss.mp3" : "AttackBoss.mp3"));
    }

    /// <summary>
    /// obj must be a boxed float zone, because Shoot unboxes it.
    /// </summary>
    void RequestShoot(object obj)
    {
        isShooting = true;

        StartCoroutine(Shoot(obj));
    }

    /// <summary>
    /// Scores the shot locally first, then sends the damage and its multiplier to the server as
    /// hurt and hurtType and waits until the request ends.
    /// </summary>
    IEnumerator Shoot(object obj)
    {
        int damage = CountDamage((float)obj);
        ShowPointerEffect((float)obj);
        Hashtable ht = new Hashtable();
        ht.Add("hurt", damage);
        ht.Add("hurtType", multiple);

        yield return data.Request(DungeonData.Classify.attack, ht);
        while (data.isRequesting[DungeonData.Classify.attack])
        {
            yield return null;
        }
        // On a failed request the shot is treated as finished, so the shooting flag does not hold
        // up DeafeatBoss.
        if (data.requestReturn[DungeonData.Classify.attack] != 0)
        {
            isShooting = false;
            yield break;
        }

        // If the shell already landed while the request was in flight, the view is refreshed now
        // that the server has replied.
        if (!isShooting)
        {
            EventCenter.Invoke("DungeonBattleViewUpdate", null);
        }
    }

    /// <summary>
    /// Uses the player's own boss totals when there is no battle window, or when out of battle with
    /// no joined boss; otherwise it uses the joined boss totals.
    /// </summary>
    void BossHpUpdate(object obj)
    {
        if (UIDungeonBattle.mInstance == null || (!UIDungeonBattle.mInstance.inBattle && DungeonData.dataBase.joinId == string.Empty))
        {
            BossHp.totalHp = DungeonData.dataBase.totalHp;
            BossHp.remainHp = DungeonData.dataBase.remainHp;
        }
        else
        {
            BossHp.totalHp = DungeonData.dataBase.joinTotalHp;
            BossHp.remainHp = DungeonData.dataBase.joinRemainHp;
        }

        BossHp.UpdateLength();

        // At zero HP the defeat sequence starts once. A boss already dead, or one whose bar is
        // hidden, is skipped with a warning, so repeated updates do not replay it.
        if (BossHp.remainHp == 0)
        {
            if (boss.startingAnimation == "dead" || !BossHp.gameObject.activeSelf)
            {
                Debug.LogWarning("boss has dead.");
                return;
            }
            BossHp.gameObject.SetActive(false);
            StartCoroutine(DeafeatBoss());
        }
    }

    void OnEnterBattle(object obj)
    {
        BossHp.gameObject.SetActive(true);
        BossHp.UpdateLength();
    }

    /// <summary>
    /// obj is a boxed int damage, and the call is ignored while the boss wakes up. The shell goes
    /// under one of the first two children of shellParent, picked at random since integer
    /// Random.Range excludes 2, and flies toward that child's first child.
    /// </summary>
    void FriendAttack(object obj)
    {
        if (boss.startingAnimation == "wakeup")
        {
            return;
        }
        GameObject go = GameObject.Instantiate(shell);
        int parentIndex = UnityEngine.Random.Range(0, 2);
        go.transform.SetParent(shellParent.transform.GetChild(parentIndex));
        go.transform.localScale = Vector3.one * 40;
        go.transform.GetComponent<DungeonShellPath>().parentPos = go.transform.parent.GetChild(0).position;
        HOTween.Kill(go.transform);
        go.transform.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
        go.transform.GetComponent<DungeonShellPath>().StartFly();
        // Positive damage gets a burst effect handed to the shell and placed at the target; zero
        // damage gets none, and the shell is moved under bgShaker.
        if ((int)obj > 0)
        {
            GameObject boomEffect = GameObject.Instantiate(friendShellBoomEffect);
            boomEffect.gameObject.SetActive(false);
            go.transform.GetComponent<DungeonShellPath>().boomEffect = boomEffect;
            boomEffect.transform.position = go.transform.GetComponent<DungeonShellPath>().parentPos;
        }
        else
        {
            go.transform.SetParent(bgShaker.transform);
        }
        // Damage and target position are queued for DungeonBeAttack, which shows the number at
        // this position.
        friendShellAttackDamage.Add((int)obj);
        friendShellBoomPos.Add(go.transform.GetComponent<DungeonShellPath>().parentPos);
    }

    /// <summary>
    /// Banner children of perfectController are 0 for multiple 2, 1 for multiple 4, 2 for a perfect
    /// and 3 for a miss, and each stays for one second. Perfect shots choose their sound by
    /// multiple; non-perfect shots play a sound only at 2 or 4.
    /// </summary>
    IEnumerator BombText(int multiple, bool isPerfect, bool isMiss)
    {
        if (!isMiss)
        {
            if (multiple == 2)
            {
                perfectController.GetChild(0).gameObject.SetActive(true);
            }
            if (multiple == 4)
            {
                perfectController.GetChild(1).gameObject.SetActive(true);
            }
            if (isPerfect)
            {
                if (multiple <= 1)
                {
                    AudioPlayer.Play("AttackPerfect.mp3");
                }
                if (multiple == 2)
                {
                    AudioPlayer.Play("DoubleDamagePerfect.mp3");
                }
                if (multiple == 4)
                {
                    AudioPlayer.Play("FouthDamagePerfect.mp3");
                }
                perfectController.GetChild(2).gameObject.SetActive(true);
            }
            else
            {
                if (multiple == 2)
                {
                    AudioPlayer.Play("DoubleDamageNoPerfect.mp3");
                }
                if (multiple == 4)
                {
                    AudioPlayer.Play("FouthDamageNoPerfect.mp3");
                }
            }
            yield return new WaitForSeconds(1f);
            perfectController.GetChild(0).gameObject.SetActive(false);
            perfectController.GetChild(1).gameObject.SetActive(false);
            perfectController.GetChild(2).gameObject.SetActive(false);
        }
        else
        {
            perfectController.GetChild(3).gameObject.SetActive(true);
            yield return new WaitForSeconds(1f);
            perfectController.GetChild(3).gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Zero when the battle window does not exist.
    /// </summary>
    public long BattleRemainTime
    {
        get
        {
            if (UIDungeonBattle.mInstance != null)
            {
                return UIDungeonBattle.mInstance.remainTime;
            }
            return 0;
        }
    }


    /// <summary>
    /// Seconds left until the free summon: the stored countdown minus the local time passed since
    /// RecordRemainTime, clamped at 0 and formatted as hh:mm:ss. For example, 3725 gives 01:02:05.
    /// </summary>
    public string timeRemain
    {
        get
        {
            System.TimeSpan span = new System.TimeSpan(0, 0, Mathf.Max(0, (int)(remainTime2GetFreeSummon - NewDays.LocalTimeStamp + recordTime)));
            string result = span.Hours.ToString().PadLeft(2, '0') + ":" + span.Minutes.ToString().PadLeft(2, '0') + ":" + span.Seconds.ToString().PadLeft(2, '0');
            return result;
        }
    }

    /// <summary>
    /// Captured on entering the dungeon; timeRemain measures from this point.
    /// </summary>
    void RecordRemainTime()
    {
        recordTime = NewDays.LocalTimeStamp;
        remainTime2GetFreeSummon = DungeonData.dataBase.freeSummonGetTimeRemain;
    }

    /// <summary>
    /// Hands the websocket JSON to the shared DungeonData for parsing.
    /// </summary>
    void DealWithWebsocket(object json)
    {
        LitJson.JsonData data = (LitJson.JsonData)json;
        DungeonSceneManager.data.ParseWebsocket(data);
    }

    /// <summary>
    /// When the joined boss is the player's own, its battle HP is copied back first. A living own
    /// boss shows the bar and flies; otherwise the id is cleared and the boss sleeps. The joined id
    /// and damage list are always cleared, and the loading transition runs only while the battle
    /// window is showing.
    /// </summary>
    public IEnumerator ExitBattle()
    {
        if (DungeonData.dataBase.joinId == DungeonData.dataBase.id)
        {
            DungeonData.dataBase.remainHp = DungeonData.dataBase.joinRemainHp;
            DungeonData.dataBase.totalHp = DungeonData.dataBase.joinTotalHp;
        }
        if (DungeonData.dataBase.id != string.Empty && DungeonData.dataBase.remainHp > 0)
        {
            BossHp.gameObject.SetActive(true);
            BossHp.remainHp = DungeonData.dataBase.remainHp;
            BossHp.totalHp = DungeonData.dataBase.totalHp;
            BossHp.UpdateLength();
            boss.ChangeAnimation("fly", true, 1);
        }
        else
        {
            DungeonData.dataBase.id = string.Empty;
            BossHp.gameObject.SetActive(false);
            boss.ChangeAnimation("sleep", true, 1);
        }
        DungeonData.dataBase.joinId = string.Empty;
        DungeonData.dataBase.damageList.Clear();
        if (UIDungeonBattle.mInstance == null || !UIDungeonBattle.mInstance.show)
        {
            yield break;
        }

        if (UIDungeonBattle.mInstance != null)
        {
            UIDungeonBattle.mInstance.show = false;
        }
        yield return Global.camera.loadingPage.Show();
        if (UIDungeonBattle.mInstance != null)
        {
            UIDungeonBattle.mInstance.inBattle = false;
        }
        rageContainer.SetActive(false);
        EventCenter.Invoke("ExitDungeon", null);
        yield return Global.camera.loadingPage.Hide();
    }

    /// <summary>
    /// Resets the rage streaks for the new fight; obj is a boxed int holding a DungeonData.Classify
    /// value.
    /// </summary>
    void OnJoinDungeon(object obj)
    {
        CountAttackTime = 0;
        CountPerfectTime = 0;
        EventCenter.Invoke("DungeonBattleViewUpdate", null);
        StartCoroutine(BossAwake((DungeonData.Classify)(int)obj));
    }

    /// <summary>
    /// Input stays locked during the sequence. Joining waits until the battle window reports
    /// inBattle before showing the flying boss. Creating plays the summon and waits five seconds,
    /// then times effects as fractions of the wakeup animation: shake at 0.47, stop at 0.57, pop
    /// effects at 0.67, 0.74 and 0.79, and fly at 1.0. With a 2-second animation the shake starts
    /// at 0.94 seconds.
    /// </summary>
    IEnumerator BossAwake(DungeonData.Classify classify)
    {
        Global.locked = true;
        if (classify == DungeonData.Classify.join)
        {
            while (!UIDungeonBattle.mInstance.inBattle)
            {
                yield return null;
            }
            yield return new WaitForEndOfFrame();
            boss.ChangeAnimation("fly", true, 1);
        }

        if (classify == DungeonData.Classify.create)
        {
            isBossAwake = true;
            AudioPlayer.Play("SummonBoss.mp3");
            AudioPlayer.Play("BossWakeUp.mp3");
            UIDungeonMain.mInstance.summonSuccessEffect.SetActive(true);
            yield return new WaitForSeconds(5f);
            yield return new WaitForEndOfFrame();
            boss.ChangeAnimation("wakeup", false, 1);
            Spine.Animation ani = boss.SkeletonData.FindAnimation(boss.startingAnimation);
            if (ani == null)
            {
                yield break;
            }
            yield return new WaitForSeconds(ani.Duration * 0.47f);
            bgShaker.Shake();
            if (bossLoudEffect != null)
            {
                bossLoudEffect.SetActive(false);
                bossLoudEffect.SetActive(true);
            }
            yield return new WaitForSeconds(ani.Duration * 0.1f);
            bgShaker.Stop();
            yield return new WaitForSeconds(ani.Duration * 0.1f);
            popEffect.transform.GetChild(0).gameObject.SetActive(false);
            popEffect.transform.GetChild(0).gameObject.SetActive(true);
            yield return new WaitForSeconds(ani.Duration * 0.07f);
            popEffect.transform.GetChild(1).gameObject.SetActive(false);
            popEffect.transform.GetChild(1).gameObject.SetActive(true);
            yield return new WaitForSeconds(ani.Duration * 0.05f);
            popEffect.transform.GetChild(2).gameObject.SetActive(false);
            popEffect.transform.GetChild(2).gameObject.SetActive(true);
            yield return new WaitForSeconds(ani.Duration * 0.21f);
            yield return new WaitForEndOfFrame();
            boss.ChangeAnimation("fly", true, 1);
            isBossAwake = false;
            yield return new WaitForSeconds(0.5f);
            UIDungeonBattle.mInstance.EnterBattle(DungeonData.Classify.create);
        }
        Global.locked = false;
    }

    /// <summary>
    /// While in battle on someone else's boss the timeout is ignored; otherwise the own boss id is
    /// cleared and the failure window opens.
    /// </summary>
    void OnDungeonTimeOut(object obj)
    {
        if (UIDungeonBattle.mInstance != null && UIDungeonBattle.mInstance.inBattle && DungeonData.dataBase.joinId != DungeonData.dataBase.id)
        {
            return;
        }
        DungeonData.dataBase.id = string.Empty;
        StartCoroutine(UIDungeonFailed.Init());
    }

    /// <summary>
    /// Waits while a shot is in flight so its hit finishes before the death animation, keeps input
    /// locked during the death animation, then opens the reward window.
    /// </summary>
    IEnumerator DeafeatBoss()
    {
        Global.locked = true;
        while (isShooting)
        {
            yield return null;
        }
        yield return new WaitForEndOfFrame();
        AudioPlayer.Play("BossDeafeat.mp3");
        boss.ChangeAnimation("dead", false, 1);
        Spine.Animation ani = boss.SkeletonData.FindAnimation(boss.startingAnimation);
        if (ani == null)
        {
            Global.locked = false;
            yield break;
        }
        yield return new WaitForSeconds(ani.Duration);
        Global.locked = false;
        yield return UIDungeonRewardGet.Init();
    }

    /// <summary>
    /// Advances the weak and rage timers each frame and shows or hides their effects and the
    /// cannon.
    /// </summary>
    void Update()
    {
        // The weak timer starts once the joined boss enters weak status, ending remainWeakTime
        // seconds after the current whole second.
        if (DungeonData.dataBase.joinRemainHp > 0 && DungeonData.dataBase.bossStatus == 1 && WeakOverTime == 0)
        {
            WeakOverTime = Mathf.FloorToInt(Time.time) + (int)DungeonData.dataBase.remainWeakTime;
        }
        if (Time.time < WeakOverTime && DungeonData.dataBase.joinRemainHp > 0 && UIDungeonBattle.mInstance.inBattle)
        {
            // The remaining time uses the ceiling of Time.time. With WeakOverTime 110 and
            // Time.time 109.5 it is 0, which ends weak status during the last partial second.
            WeakRemainTime = WeakOverTime - Mathf.CeilToInt(Time.time);
            if (WeakRemainTime == 0 && boss.startingAnimation != "fly")
            {
                DungeonData.dataBase.bossStatus = 0;
                boss.ChangeAnimation("fly", true, 1);
            }
        }
        else
        {
            // Outside an active weak timer both values reset and the looping weak sound stops.
            WeakOverTime = 0;
            WeakRemainTime = 0;
            AudioPlayer.Stop(weakAudioId);
            weakAudioId = 0;
        }
        bossWeakEffect.SetActive(Time.time < WeakOverTime && DungeonData.dataBase.joinRemainHp > 0 && boss.startingAnimation == "weak");
        if (Time.time < RageOverTime && DungeonData.dataBase.joinRemainHp > 0)
        {
            // The rage fill shows the fraction of rage left; RageOverTime 110, rageTime 10 and
            // Time.time 105.2 give 0.48. The streak counters are held at zero while rage runs.
            RageRemainTime = RageOverTime - Mathf.CeilToInt(Time.time);
            CountPerfectTime = 0;
            CountAttackTime = 0;
            rageContainer.SetActive(UIDungeonBattle.mInstance.show);
            rageImg.transform.GetChild(0).GetComponent<Image>().fillAmount = (RageOverTime - Time.time) / DungeonData.dataBase.attackInfo.rageTime;
        }
        else
        {
            rageContainer.SetActive(false);
            RageOverTime = 0;
            RageRemainTime = 0;
            AudioPlayer.Stop(rageAudioId);
            rageAudioId = 0;
        }

        // The cannon is shown only during battle and when no guide is running.
        cannon.SetActive(UIDungeonBattle.mInstance != null && UIDungeonBattle.mInstance.inBattle && (DungeonGuide.guide == null || (DungeonGuide.guide != null && !DungeonGuide.guide.inGuide)));
    }

    /// <summary>
    /// Skipped when the boss is already weak or no boss is joined.
    /// </summary>
    void DungeonBossWeak(object obj)
    {
        if (boss.startingAnimation == "weak" || DungeonData.dataBase.joinId == string.Empty)
            return;
        StartCoroutine(BossBeWeak());
    }

    /// <summary>
    /// Waits for the end of the frame before switching, and starts the looping weak sound only when
    /// none is playing; Update stops it when the weak timer ends.
    /// </summary>
    IEnumerator BossBeWeak()
    {
        yield return new WaitForEndOfFrame();
        if (weakAudioId == 0)
        {
            AudioParms weak = new AudioParms();
            weak.loop = true;
            weak.name = "BossWeak.mp3";
            weakAudioId = AudioPlayer.Play(weak);
        }
        boss.ChangeAnimation("weak", true, 1);
    }
    #endregion
    /// <summary>
    /// Clears the static references, so the next EnterDungeon builds a new scene through Init.
    /// </summary>
    void OnDestroy()
    {
        mData = null;
        bgShaker = null;

        shuicaoEnter = null;
        boss = null;
        mInstance = null;
        coroutine = null;
    }
}
