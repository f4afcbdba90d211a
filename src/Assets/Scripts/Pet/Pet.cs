/*
 * Keeps the client's pet roster as static state shared by the whole game. LoadDatas asks the
 * server for the pet list and fills datas and carryList. It then tells the wheel which pets are
 * carried or owned, starts loading model prefabs and may open the entrance UI. Feed, LevelUp,
 * RequestStatusChange, UseInitiativeSkill and SkillSwitcher each post a form. On a zero "ret" they
 * apply the reply to the matching PetData and raise EventCenter events. A failed list load retries
 * after a growing delay, and a failed status change drops all data and reloads it.
 * PetAddEnergyEffect plays one shared effect instance that flies three objects from its own
 * position to a target point.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;

public class Pet
{
    /// <summary>
    /// Pet entries keyed by id. A successful list reply clears this and fills it again, so
    /// references to old PetData objects go stale after a reload.
    /// </summary>
    public static Dictionary<int, PetData> datas = new Dictionary<int, PetData>();
    /// <summary>
    /// Ids of carried pets. The PetData.status setter also adds and removes ids here when a pet
    /// moves into or out of carry.
    /// </summary>
    public static List<int> carryList = new List<int>();
    /// <summary>
    /// Built again on every read: the ids whose status is rest, in dictionary order.
    /// RequestStatusChange sends this as the resting set.
    /// </summary>
    static private List<int> restList
    {
        get
        {
            List<int> list = new List<int>();
            foreach (PetData data in datas.Values)
            {
                if (data.status == PetStatus.rest)
                {
                    list.Add(data.id);
                }
            }

            return list;
        }
    }

    /// <summary>
    /// Initiative pets whose skill type string mapped to the steal scene. The list is computed on
    /// every read, so it follows the current contents of datas.
    /// </summary>
    public static List<int> stealShows
    {
        get
        {
            var list = new List<int>();
            foreach (var id in datas.Keys)
            {
                if (datas[id].skillType == PetSkillType.initiative && datas[id].useScene == PetUseScene.steal)
                {
                    list.Add(id);
                }
            }
            return list;
        }
    }
    /// <summary>
    /// Same filter as stealShows, but for pets mapped to the attack scene.
    /// </summary>
    public static List<int> attackShows
    {
        get
        {
            var list = new List<int>();
            foreach (var id in datas.Keys)
            {
                if (datas[id].skillType == PetSkillType.initiative && datas[id].useScene == PetUseScene.attack)
                {
                    list.Add(id);
                }
            }
            return list;
        }
    }


    /// <summary>
    /// Prefab caches keyed by pet id. A failed Resources load is stored as null and is not retried,
    /// because later lookups only test ContainsKey.
    /// </summary>
    private static Dictionary<int, UnityEngine.GameObject> models = new Dictionary<int, UnityEngine.GameObject>();
    private static Dictionary<int, UnityEngine.GameObject> petEffects =
        new Dictionary<int, UnityEngine.GameObject>();

    /// <summary>
    /// Created on the first read of showTime and reused after that.
    /// </summary>
    private static UnityEngine.GameObject _showTime;

    /// <summary>
    /// Instantiated on first access and put under a root "/Pet" object, which is created at the
    /// origin if it is missing. The world pose is kept on parenting. It is returned inactive, so
    /// callers activate it when they need it.
    /// </summary>
    public static UnityEngine.GameObject showTime
    {
        get
        {
            if (_showTime == null)
            {
                _showTime = UnityEngine.Object.Instantiate(UnityEngine.Resources.Load("Prefabs/Pet/Effect/showTime") as UnityEngine.GameObject);
                UnityEngine.GameObject pet = UnityEngine.GameObject.Find("/Pet");
                if (pet == null)
                {
                    pet = new UnityEngine.GameObject("Pet");
                    pet.transform.position = UnityEngine.Vector3.zero;
                    pet.transform.localScale = UnityEngine.Vector3.one;
                    pet.transform.eulerAngles = UnityEngine.Vector3.zero;
                }
                _showTime.transform.SetParent(pet.transform, true);
                _showTime.SetActive(false);
            }
            return _showTime;
        }
    }

    static private int _socketCount = 0;

    public static int socketCount
    {
        get { return _socketCount; }
    }


    static private bool _isLoadingDatas = false;
    static private bool _isLoadingModels = false;
    static public bool needShowRedPoint = false;

    /// <summary>
    /// True while either the list request or the model loading coroutine is still running. CheckID
    /// and HasPet refuse every id during that time.
    /// </summary>
    public static bool isLoading
    {
        get { return _isLoadingDatas || _isLoadingModels; }
    }

    static private int _maxLevel = 0;

    public static int maxLevel
    {
        get { return _maxLevel; }
    }

    /// <summary>
    /// Puts all static state back to its start: flags, caches, the max level and the retry delay.
    /// Any pending retry is stopped. It also registers LoadDatas on the "NewIsland" event, so the
    /// list is fetched when that event fires.
    /// </summary>
    public static void Reset()
    {
        UnityEngine.Events.UnityAction<object> func = Pet.LoadDatas;
        EventCenter.AddListener("NewIsland", func);
        _isLoadingDatas = false;
        _isLoadingModels = false;
        _isCarring = false;
        _isSwitchingSkill = false;
        needShowRedPoint = false;
        datas.Clear();
        carryList.Clear();
        models.Clear();
        petEffects.Clear();
        _maxLevel = 0;
        reloadGap = 2f;
        if (cWaitAndReloadDatas != null)
        {
            CoroutineProxy.Stop(cWaitAndReloadDatas);
            cWaitAndReloadDatas = null;
        }
    }

    /// <summary>
    /// Loads and instantiates the entrance UI prefab asynchronously. It does nothing when
    /// UIPetEntrance.btn already exists.
    /// </summary>
    private static IEnumerator InitializeEntrance()
    {
        if (UIPetEntrance.btn != null)
        {
            yield break;
        }
        GameAssetRequest request = GameAssets.LoadAsync<UnityEngine.GameObject>("ActCenter/UI_PetEntrance");
        yield return request;
        UnityEngine.Object.Instantiate(request.asset as UnityEngine.GameObject);
    }

    /// <summary>
    /// Seconds to wait before the next retry of the list request. It starts at 2, grows by 1.5
    /// times on each failure and returns to 2 after a success or after giving up.
    /// </summary>
    private static float reloadGap = 2;

    /// <summary>
    /// The busy flag stops a second request from being sent while one is in flight. A call from
    /// outside cancels any pending retry and resets the delay, so the backoff starts again from 2
    /// seconds.
    /// </summary>
    public static void LoadDatas(object obj = null)
    {
        if (_isLoadingDatas)
        {
            return;
        }
        _isLoadingDatas = true;
        if (cWaitAndReloadDatas != null)
        {
            CoroutineProxy.Stop(cWaitAndReloadDatas);
            cWaitAndReloadDatas = null;
            reloadGap = 2;
        }
        HTTP.Submit("petNew/list/", null,
            (LitJson.JsonData json) =>
            {
                // The flag is cleared before "ret" is checked, so the retry coroutine can call
                // LoadDatas again later.
                Pet._isLoadingDatas = false;
                if (JsonUtils.GetInt(json, "ret", int.MinValue) != 0)
                {
                    Pet.cWaitAndReloadDatas = CoroutineProxy.Start(WaitAndReLoadDatas());
                    return;
                }
                reloadGap = 2;
                // Both collections are cleared before they are filled again. Dictionary.Add throws
                // if the reply holds the same id twice.
                datas.Clear();
                carryList.Clear();
                // The list reply also carries the user's heart and fish totals, the level cap and
                // the socket count. These are stored before the pets themselves.
                Global.userData.heart = JsonUtils.GetInt(json, "heart");
                Global.userData.fishCount = JsonUtils.GetInt(json, "fish");
                _maxLevel = JsonUtils.GetInt(json, "pMaxLv");
                _socketCount = JsonUtils.GetInt(json, "tnum");
                JsonData[] petArry = JsonUtils.GetArray(json, "pet");
                foreach (JsonData pet in petArry)
                {
                    int id = JsonUtils.GetInt(pet, "id");
                    Pet.datas.Add(id, new PetData(pet));
                    if (datas[id].status == PetStatus.carry)
                    {
                        Pet.carryList.Add(id);
                        Global.wheelData.NotifyCarryPet(id);
                    }

                    else if (datas[id].status == PetStatus.rest)
                    {
                        Global.wheelData.NotifyOwnPet(id);
                    }
                    //记录是否已经显示过new
                    string j = string.Format("PetNew{0}{1}", Global.userData.uid, id);
                    // One PlayerPrefs key per user and pet, created with 0 the first time an owned
                    // pet is seen. A key that already exists is left unchanged.
                    if (!UnityEngine.PlayerPrefs.HasKey(j) && datas[id].status != PetStatus.notOwn)
                    {
                        UnityEngine.PlayerPrefs.SetInt(j, 0);
                    }
                }
                // Model loading starts after the data. LoadModelPrefabs also waits on
                // _isLoadingDatas itself, so it can be started on its own.
                CoroutineProxy.Start(LoadModelPrefabs());
                // The entrance UI is opened only when the reply held at least one pet.
                if (Pet.datas.Count > 0)
                {
                    CoroutineProxy.Start(Pet.InitializeEntrance());
                }
            }
        );
    }
    /// <summary>
    /// Handle of the pending retry coroutine, or null when no retry is waiting.
    /// </summary>
    static private UnityEngine.Coroutine cWaitAndReloadDatas = null;
    /// <summary>
    /// The delay grows 2, 3, 4.5, 6.75, 10.125, 15.19, 22.78 seconds. After the seventh failed
    /// retry the delay is 34.17, which is 30 or more, so the coroutine gives up and resets the
    /// delay to 2.
    /// </summary>
    private static IEnumerator WaitAndReLoadDatas()
    {
        if (reloadGap >= 30)
        {
            reloadGap = 2;
            cWaitAndReloadDatas = null;
            yield break;
        }
        yield return new UnityEngine.WaitForSeconds(reloadGap);
        reloadGap *= 1.5f;
        // The handle is cleared before LoadDatas runs. Otherwise LoadDatas would stop this
        // coroutine and reset the delay, and the backoff would never grow.
        cWaitAndReloadDatas = null;
        LoadDatas();
    }

    /// <summary>
    /// The busy flag keeps a second start from running. The coroutine waits frame by frame until
    /// the list request finishes, then loads prefabs for every pet whose status is not notOwn.
    /// </summary>
    public static IEnumerator LoadModelPrefabs()
    {
        if (_isLoadingModels)
        {
            yield break;
        }
        _isLoadingModels = true;
        while (_isLoadingDatas)
        {
            yield return 0;
        }
        List<int> owned = new List<int>();
        foreach (int id in datas.Keys)
        {
            if (datas[id].status != PetStatus.notOwn)
            {
                owned.Add(id);
            }
        }
        yield return LoadModelsInList(owned);
        _isLoadingModels = false;
    }

    /// <summary>
    /// Loads the model and then the effect for each id, one after another, one asynchronous request
    /// at a time. An id whose model is already cached is skipped whole, including its effect.
    /// </summary>
    private static IEnumerator LoadModelsInList(List<int> ids)
    {
        foreach (int id in ids)
        {
            if (models.ContainsKey(id))
            {
                continue;
            }
            string path = string.Format("Prefabs/Pet/{0}", id);
            UnityEngine.ResourceRequest request = UnityEngine.Resources.LoadAsync(path);
            yield return request;
            // Checked again after the yield because GetModel or GetEffect may have filled the
            // entry meanwhile. Add would throw on a key that already exists.
            if (!models.ContainsKey(id))
            {
                models.Add(id, request.asset as UnityEngine.GameObject);
            }
            path = string.Format("Prefabs/Pet/Effect/{0}", id);
            request = UnityEngine.Resources.LoadAsync(path);
            yield return request;
            if (!petEffects.ContainsKey(id))
            {
                petEffects.Add(id, request.asset as UnityEngine.GameObject);
            }
        }
    }

    //备用模型获得方法
    public static UnityEngine.GameObject GetModel(int id)
    {
        // A synchronous fallback for when the prefab is needed before LoadModelPrefabs reaches it.
        // The result is cached, even when it is null.
        if (models.ContainsKey(id))
        {
            return models[id];
        }
        string path = string.Format("Prefabs/Pet/{0}", id);
        UnityEngine.GameObject prefab = UnityEngine.Resources.Load(path) as UnityEngine.GameObject;
        models.Add(id, prefab);
        return prefab;
    }

    public static UnityEngine.GameObject GetEffect(int id)
    {
        // The synchronous counterpart of the effect loading in LoadModelsInList, cached the same
        // way.
        if (petEffects.ContainsKey(id))
        {
            return petEffects[id];
        }
        string path = string.Format("Prefabs/Pet/Effect/{0}", id);
        UnityEngine.GameObject prefab = UnityEngine.Resources.Load(path) as UnityEngine.GameObject;
        petEffects.Add(id, prefab);
        return prefab;
    }

    /// <summary>
    /// Returns false while data or models are loading, and false for an id the server did not list.
    /// The request methods below use it as their guard.
    /// </summary>
    public static bool CheckID(int id)
    {
        if (isLoading)
        {
            UnityEngine.Debug.Log("data is not back");
            return false;
        }
        if (!datas.ContainsKey(id))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// True only after loading has finished, for a listed id whose status is not notOwn.
    /// </summary>
    public static bool HasPet(int id)
    {
        if (isLoading)
        {
            return false;
        }
        PetData pet;
        if (datas.TryGetValue(id, out pet))
        {
            return pet.status != PetStatus.notOwn;
        }
        return false;
    }

    //更新自己数据后、显示获得新宠物的界面
    public static void GainPet(int id)
    {
        // Clears the roster and asks for it again. If a list request is already in flight,
        // LoadDatas returns at once and datas stays empty until that reply arrives. The new-pet UI
        // is started without waiting for the data.
        datas.Clear();
        LoadDatas();
        CoroutineProxy.Start(UINewPet.Show(id));
    }

    /// <summary>
    /// Resets the guide step and shows the loading indicator, then posts the pet id. On success it
    /// updates the fish total and the PetData, and raises PetDataChange and DailyTaskRecord. On
    /// failure it reports a bad network and, while a guide is running, marks the level-up guide
    /// step as finished.
    /// </summary>
    public static void LevelUp(int id)
    {
        if (!CheckID(id))
        {
            return;
        }
        PetGuide.SetGuideStep(id, 0);
        Global.loadingActive = true;
        UnityEngine.WWWForm form = new UnityEngine.WWWForm();
        form.AddField("_id", id);
        HTTP.Submit("petNew/upGrade/", form,
            (LitJson.JsonData json) =>
            {
                Global.loadingActive = false;
                if (JsonUtils.GetInt(json, "ret", int.MinValue) == 0)
                {
                    // Falls back to the current total when "fish" is absent. PetData.LevelUp then
                    // reads "fish" again, with its own fallback of the total minus the level-up
                    // cost.
                    Global.userData.fishCount = JsonUtils.GetInt(json, "fish", Global.userData.fishCount);
                    datas[id].LevelUp(json);
                    EventCenter.Invoke("PetDataChange", Utils.Hash("id", id));
                    EventCenter.Invoke("DailyTaskRecord", Utils.Hash("id", "petFeedExp", "record", 1));
                    //宠物等级经验值提升
                }
                else
                {
                    NetUtils.BadNetwork();
                    if (PetGuide.isGuiding)
                    {
                        PetGuide.levelUpFinished = true;
                    }
                }
            }
        );
    }

    /// <summary>
    /// Does nothing for an unknown id or a pet whose mp is already at its maximum. num is sent as
    /// the feed amount alongside the id.
    /// </summary>
    public static void Feed(int id, int num = 1)
    {
        if (!CheckID(id))
        {
            return;
        }
        if (!datas[id].canFeed)
        {
            return;
        }
        PetGuide.SetGuideStep(id, 0);
        Global.loadingActive = true;
        UnityEngine.WWWForm form = new UnityEngine.WWWForm();
        form.AddField("_feed", num);
        form.AddField("_id", id);
        HTTP.Submit("petNew/feed/", form,
           (LitJson.JsonData json) =>
           {
               Global.loadingActive = false;
               if (JsonUtils.GetInt(json, "ret", int.MinValue) == 0)
               {
                   Global.userData.heart = JsonUtils.GetInt(json, "heart", Global.userData.heart);
                   datas[id].Feed(json);
                   // Listeners get the whole server reply under "repair" along with the id.
                   EventCenter.Invoke("PetDataChange", Utils.Hash("id", id, "repair", json));
                   EventCenter.Invoke("DailyTaskRecord", Utils.Hash("id", "petFeedheart", "record", 1));
                   //宠物喂养后血的增加
               }
               else
               {
                   NetUtils.BadNetwork();
                   if (PetGuide.isGuiding)
                   {
                       PetGuide.feedingFinished = true;
                   }
               }
           }
       );
    }

    /// <summary>
    /// True while a status change request is in flight. It is cleared when the reply arrives,
    /// whatever the result.
    /// </summary>
    static private bool _isCarring = false;
    public static bool isCarring
    {
        get { return _isCarring; }
    }

    /// <summary>
    /// Sends the carried ids in "_id" and the resting ids in "_pid", each as a comma-separated
    /// list. With isClean, "_id" is empty and "_pid" holds every owned id. It returns at once when
    /// no pet data is loaded.
    /// </summary>
    public static void RequestStatusChange(bool isClean = false)
    {
        if (datas == null || datas.Count <= 0)
        {
            return;
        }
        _isCarring = true;

        UnityEngine.WWWForm form = new UnityEngine.WWWForm();
        string strIds = string.Empty;
        if (!isClean)
        {
            foreach (int id in carryList)
            {
                // Each step adds a leading comma: carryList [3, 7] builds ",3,7", and the
                // Substring below turns it into "3,7".
                strIds = string.Format("{0},{1}", strIds, id);
            }
            if (!string.IsNullOrEmpty(strIds))
            {
                strIds = strIds.Substring(1, strIds.Length - 1);
            }
        }
        form.AddField("_id", strIds);
        strIds = string.Empty;
        if (!isClean)
        {
            foreach (int id in restList)
            {
                strIds = string.Format("{0},{1}", strIds, id);
            }
        }
        else
        {
            foreach (int id in datas.Keys)
            {
                if (datas[id].status != PetStatus.notOwn)
                {
                    strIds = string.Format("{0},{1}", strIds, id);
                }
            }
        }
        // An empty list stays empty, because the leading comma is stripped only when the string
        // has characters.
        if (!string.IsNullOrEmpty(strIds))
        {
            strIds = strIds.Substring(1, strIds.Length - 1);
        }
        form.AddField("_pid", strIds);
        HTTP.Submit("petNew/status/", form,
                   (LitJson.JsonData json) =>
                   {
                       Pet._isCarring = false;
                       // On failure the local roster is thrown away and loaded again from the
                       // server, in place of any partial update.
                       if (JsonUtils.GetInt(json, "ret", int.MinValue) != 0)
                       {
                           Pet.datas.Clear();
                           Pet.LoadDatas();
                           return;
                       }
                       JsonData[] statusArry = JsonUtils.GetArray(json, "pet");
                       foreach (JsonData status in statusArry)
                       {
                           // Every id in the reply must already be a key in datas. ChangeStatus
                           // goes through the status setter, so carryList follows each change.
                           datas[JsonUtils.GetInt(status, "id")].ChangeStatus(status);
                       }
                   }
        );
    }

    /// <summary>
    /// Ignored for unknown ids, while loading, and for passive pets. ht is handed to
    /// GetWWWForm4UseSkill; for pet 2 it must hold an int "_puid".
    /// </summary>
    public static void UseInitiativeSkill(int id, System.Collections.Hashtable ht = null)
    {
        if (!CheckID(id) || datas[id].skillType == PetSkillType.passive)
        {
            return;
        }
        UnityEngine.WWWForm form = datas[id].GetWWWForm4UseSkill(ht);
        Global.loadingActive = true;
        HTTP.Submit("petNew/skill/", form,
                   (LitJson.JsonData json) =>
                   {
                       Global.loadingActive = false;
                       if (JsonUtils.GetInt(json, "ret", int.MinValue) != 0)
                       {
                           NetUtils.BadNetwork();
                           // The failure is still reported as a PetUseSkill event with ret -1, so
                           // listeners hear back in both cases.
                           EventCenter.Invoke("PetUseSkill", Utils.Hash("ret", -1));
                           return;
                       }
                       datas[id].UseSkill(json);
                       System.Collections.Hashtable p  = Utils.Hash("ret",0);

                       // Only for pet 4, the reply's "discarId" (0 when absent) is forwarded to
                       // listeners as "index".
                       switch (id)
                       {
                           case 4:
                               p.Add("index",JsonUtils.GetInt(json,"discarId",0));
                               break;
                       }

                       EventCenter.Invoke("PetUseSkill",p);
                       EventCenter.Invoke("PetDataChange", Utils.Hash("id", id));
                       //宠物技能消耗后血量的减少
                   }
        );
    }

    /// <summary>
    /// True while a skill switch request is in flight. SkillSwitcher refuses new calls during that
    /// time.
    /// </summary>
    static private bool _isSwitchingSkill = false;
    public static bool isSkillSwitching
    {
        get { return _isSwitchingSkill; }
    }

    /// <summary>
    /// Works only on passive pets, and only one request at a time. The reply's "isOn" is applied
    /// through UseSkill. PetSwitcherChange carries the id on success and 0 on failure.
    /// </summary>
    public static void SkillSwitcher(int id)
    {
        if (!CheckID(id) || datas[id].skillType == PetSkillType.initiative || isSkillSwitching)
        {
            return;
        }
        UnityEngine.WWWForm form = datas[id].GetWWWForm4UseSkill(null);
        _isSwitchingSkill = true;
        HTTP.Submit("petNew/on/", form,
                   (LitJson.JsonData json) =>
                   {
                       _isSwitchingSkill = false;
                       if (JsonUtils.GetInt(json, "ret", int.MinValue) != 0)
                       {
                           EventCenter.Invoke("PetSwitcherChange", 0);

                           return;
                       }
                       datas[id].UseSkill(json);
                       EventCenter.Invoke("PetSwitcherChange", id);
                       //被动切换之后
                   }
        );
    }




    /// <summary>
    /// Builds one StarFishRepair for each key of json, keys read as ints. It spawns the model of
    /// pet 5 at once, loading it synchronously if needed. It then waits until the game is Playing
    /// before running the model's skill on the player's own island. A null json does nothing.
    /// </summary>
    public static IEnumerator RepairSelfIsland(LitJson.JsonData json)
    {
        if (json == null)
        {
            yield break;
        }

        List<StarFishRepair> repairList = new List<StarFishRepair>();
        foreach (string key in json.Keys)
        {
            StarFishRepair newRepair = new StarFishRepair(System.Convert.ToInt32(key), json);
            repairList.Add(newRepair);
        }

        var starFish = UnityEngine.Object.Instantiate(GetModel(5)).GetComponent<PetModel>();
        var ht = Utils.Hash("island", Global.selfIsland, "repairList", repairList);
        while (Global.gameStatus != GameStatus.Playing)
        {
            yield return 0;
        }
        CoroutineProxy.Start(starFish.UseSkill(ht));
    }
}

/// <summary>
/// Show creates one shared instance under the root "/Pet" object on first use and starts PlayEffect
/// on it for each call. isPlaying is true from the start of a play until its end.
/// </summary>
public class PetAddEnergyEffect : UnityEngine.MonoBehaviour
{

    static private PetAddEnergyEffect effect;

    public static bool isPlaying = false;

    public static void Show(UnityEngine.Vector3 endPos, bool isShowMask = true)
    {
        if (effect == null)
        {
            effect = UnityEngine.Object.Instantiate(UnityEngine.Resources.Load<UnityEngine.GameObject>("Prefabs/Pet/Effect/addEnergy")).GetComponent<PetAddEnergyEffect>();
            UnityEngine.GameObject pet = UnityEngine.GameObject.Find("/Pet");
            if (pet == null)
            {
                pet = new UnityEngine.GameObject("Pet");
                pet.transform.position = UnityEngine.Vector3.zero;
                pet.transform.localScale = UnityEngine.Vector3.one;
                pet.transform.eulerAngles = UnityEngine.Vector3.zero;
            }
            effect.transform.SetParent(pet.transform, true);
        }
        CoroutineProxy.Start(effect.PlayEffect(endPos, isShowMask));
    }

    public UnityEngine.GameObject hit;
    public UnityEngine.GameObject mask;
    /// <summary>
    /// Exactly three entries are expected: PlayEffect addresses indices 0 to 2, and Awake hides all
    /// of them.
    /// </summary>
    public UnityEngine.Transform[] movings = new UnityEngine.Transform[3];

    private void Awake()
    {
        foreach (UnityEngine.Transform trans in movings)
        {
            trans.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Timeline: the sound plays and the hit object is placed at endPos. After 1.6 s the three
    /// movers fly to endPos over 0.5 s. The hit is hidden for one frame and then shown again for 1
    /// s. Finally the whole effect is hidden and the feeding guide step is marked finished.
    /// </summary>
    private System.Collections.IEnumerator PlayEffect(UnityEngine.Vector3 endPos, bool isShowMask)
    {
        AudioPlayer.Play("petFeed.mp3");
        isPlaying = true;
        mask.SetActive(isShowMask);
        hit.transform.position = endPos;
        hit.SetActive(true);
        this.gameObject.SetActive(true);
        //等待宠物喂养动画被执行
        yield return new UnityEngine.WaitForSeconds(1.6f);
        foreach (UnityEngine.Transform trans in movings)
        {
            trans.gameObject.SetActive(true);
        }
        // The curve parameter is elapsed time over 0.5 s. At 0.25 s it is 0.5, and it stays below
        // 1 inside the loop.
        float time = UnityEngine.Time.time;
        // All control points are offsets from the midpoint between this object and endPos. They
        // are 5 units above, 1.5 below, 1.5 above and 5 below, so the three paths spread apart
        // vertically.
        UnityEngine.Vector3 v0 = (transform.position + endPos) / 2 + UnityEngine.Vector3.up * 5;
        UnityEngine.Vector3 v10 = (transform.position + endPos) / 2 + UnityEngine.Vector3.down * 1.5f;
        UnityEngine.Vector3 v11 = (transform.position + endPos) / 2 + UnityEngine.Vector3.up * 1.5f;
        UnityEngine.Vector3 v2 = (transform.position + endPos) / 2 + UnityEngine.Vector3.down * 5;
        while (UnityEngine.Time.time - time < 0.5f)
        {
            movings[0].position = Bezier.GetPoint(transform.position, v0, endPos, (UnityEngine.Time.time - time) / 0.5f);
            movings[1].position = Bezier.GetPoint(transform.position, v10, v11, endPos, (UnityEngine.Time.time - time) / 0.5f);
            movings[2].position = Bezier.GetPoint(transform.position, v2, endPos, (UnityEngine.Time.time - time) / 0.5f);
            yield return 0;
        }
        // The last loop frame stops short of the end of the curve, so all three movers are placed
        // exactly on endPos here.
        movings[0].position = movings[1].position = movings[2].position = endPos;
        // The hit is off for a single frame while the movers are hidden, then it is shown again
        // for the final second.
        hit.SetActive(false);
        yield return 0;
        foreach (UnityEngine.Transform trans in movings)
        {
            trans.gameObject.SetActive(false);
        }
        hit.SetActive(true);
        yield return new UnityEngine.WaitForSeconds(1f);
        hit.SetActive(false);
        this.gameObject.SetActive(false);
        isPlaying = false;
        PetGuide.feedingFinished = true;
    }
}
