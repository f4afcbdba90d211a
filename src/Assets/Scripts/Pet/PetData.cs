/// <summary>
/// Holds one pet's state parsed from server JSON and lets mp regenerate on the client between
/// server updates. The constructor treats a record with four or fewer fields as a pet the player
/// does not own. Otherwise it reads level, mp, costs, rates and status. The status setter keeps
/// Pet.carryList in step. Feed, LevelUp, UseSkill, ChangeStatus and UpdateMpAndTime apply server
/// replies, fall back to current values for absent fields and restart the regeneration timer
/// through RecordBackTime.
/// </summary>
public class PetData
{
    private int _id;
    private string _name;
    private PetStatus _status;
    private string _skill;
    private PetSkillType _skillType;
    private PetUseScene _useScene;
    public bool passiveSkillUseable;
    private int _level;
    private int _levelUpConsume;
    private int _mp;
    private int _mpMax;
    private int _mpConsume;
    private int _NextMpConsume;
    private int _rate;
    private int _nextRate;
    private bool _isRare;
    private int _lvMax;

    /// <summary>
    /// The moment of the last server update, set from the local clock. It is the base point for mp
    /// regeneration.
    /// </summary>
    private System.DateTime back;
    /// <summary>
    /// Seconds after back before the first regenerated point is due.
    /// </summary>
    private int _last4Next;
    /// <summary>
    /// Seconds per regenerated point after the first. The default is 720 for a carried pet and 3600
    /// otherwise, chosen from the status at record time.
    /// </summary>
    private int recoverTime;

    //Lobby 用 的pet技能
    private static System.Collections.Generic.Dictionary<string, int> lobbySkillIds;
    /// <summary>
    ///   构造函数 json
    /// {
    ///     "id"    : 宠物ID
    ///     "lv"    : 宠物等级
    ///     "upLv"  : 宠物下次升级所需鱼的数量
    ///     "mp"    : 当前经验值
    ///     "maxMP" : 宠物最大经验值
    ///     "st"    : 当前选中的宠物状态 0 休息 其他 出战
    ///     "rare"  : 宠物是不是稀有宠物 0 普通宠物 1 稀有宠物
    ///     "sp"    : 宠物技能消耗魔力值
    ///     "rate"  : 宠物技能几率
    ///     "nextRate":下一等级的技能几率
    ///     "nextSp":下一级所需的经验值
    ///     "isType"    : 宠物技能类型 0被动 其他主动
    ///     "time"  : 经验恢复时间 单位秒
    ///     "recoverTime"恢复值
    /// }
    /// </summary>
    public PetData(LitJson.JsonData json)
    {
        _id = JsonUtils.GetInt(json, "id", 0);
        _isRare = JsonUtils.GetInt(json, "rare", 0) == 1;
        // "isType" 0 means passive; any other value means initiative. Only initiative pets get a
        // use scene below.
        _skillType = JsonUtils.GetInt(json, "isType", 0) == 0 ? PetSkillType.passive : PetSkillType.initiative;
        if (_skillType == PetSkillType.initiative)
        {
            // Any type string other than these four leaves _useScene at its default value.
            switch (JsonUtils.GetString(json, "type", string.Empty))
            {
                case "fire":
                case "shield":
                    _useScene = PetUseScene.attack;
                    break;
                case "cashKing":
                case "steal":
                    _useScene = PetUseScene.steal;
                    break;
            }
        }
        // The localized name and skill text are looked up by id, which the id property reads from
        // _id set above.
        _name = Language.GetText(string.Format("Pet.name{0}", id));
        _skill = Language.GetText(string.Format("Pet.skill{0}", id));
        // A short record is stored as notOwn. The level, mp and cost fields keep their zero
        // defaults, and no regeneration time is recorded.
        if (json.Count <= 4)
        {
            //简单信息 只有
            status = PetStatus.notOwn;
            return;
        }
        if (skillType == PetSkillType.passive)
        {
            passiveSkillUseable = JsonUtils.GetInt(json, "isOn", 0) == 1;
        }
        _rate = JsonUtils.GetInt(json, "rate", 0);
        _nextRate = JsonUtils.GetInt(json, "nextRate", 0);
        _level = JsonUtils.GetInt(json, "lv", 0);
        _levelUpConsume = JsonUtils.GetInt(json, "upLv", 0);
        _mp = JsonUtils.GetInt(json, "mp", 0);
        _mpMax = JsonUtils.GetInt(json, "maxMP", 0);
        _mpConsume = JsonUtils.GetInt(json, "sp", 0);
        _NextMpConsume = JsonUtils.GetInt(json, "nextSp", 0);
        // Assigned through the setter, so a carried pet is also added to Pet.carryList.
        status = JsonUtils.GetInt(json, "st", 0) == 0 ? PetStatus.rest : PetStatus.carry;
        // The cap defaults to 30 when "petMaxLv" is absent.
        _lvMax = JsonUtils.GetInt(json, "petMaxLv", 30);
        RecordBackTime(json);
    }

    public int id
    {
        get { return _id; }
    }

    public string name
    {
        get { return _name; }
    }

    public PetStatus status
    {
        get { return _status; }
        // Only a change into or out of carry touches the list. Setting the same status again
        // leaves it unchanged.
        set
        {
            //更新出战状态
            if (_status != PetStatus.carry && value == PetStatus.carry)
            {
                Pet.carryList.Add(id);
            }
            else if (_status == PetStatus.carry && value != PetStatus.carry)
            {
                Pet.carryList.Remove(id);
            }
            _status = value;
        }
    }

    public string skill
    {
        get { return _skill; }
    }

    public PetSkillType skillType
    {
        get { return _skillType; }
    }

    public PetUseScene useScene
    {
        get { return _useScene; }
    }

    public int level
    {
        get { return _level; }
    }

    public int levelUpConsume
    {
        get { return _levelUpConsume; }
    }

    public int mp
    {
        get
        {
            // A stored value at or above the maximum is returned as is, with no regeneration
            // applied.
            if (_mp >= mpMax)
            {
                return _mp;
            }
            int time = 0;
            // Example: _mp 3, mpMax 10, _last4Next 100, recoverTime 720, read 900 s after back. s
            // = 800 and 800 / 720 = 1, plus 1 gives 2, so mp reads 5. While s is negative, the
            // stored value is returned.
            int s = (int)(System.DateTime.Now - back).TotalSeconds - _last4Next;
            if (s >= 0)
            {
                time = s / recoverTime;
                time++;
            }
            return UnityEngine.Mathf.Min(_mp + time, mpMax);
        }
    }

    public int mpMax
    {
        get { return _mpMax; }
    }

    /// <summary>
    /// Always false for a pet the player does not own, whatever its mp fields hold.
    /// </summary>
    public bool isMpFull
    {
        get
        {
            if (status == PetStatus.notOwn)
            {
                return false;
            }
            return mp >= mpMax;
        }
    }

    public int mpConsume
    {
        get { return _mpConsume; }
    }

    public int nextMpConsume
    {
        get { return _NextMpConsume; }
    }

    public int rate
    {
        get { return _rate; }
    }

    public int nextRate
    {
        get { return _nextRate; }
    }

    public bool isRare
    {
        get { return _isRare; }
    }

    public int lvMax
    {
        get { return _lvMax; }
    }

    /// <summary>
    /// Uses the regenerated mp, so a skill can become usable without any server update.
    /// </summary>
    public bool canUseSkill
    {
        get { return status != PetStatus.notOwn && mp >= mpConsume; }
    }

    public bool canLevelUp
    {
        get
        {
            if (status == PetStatus.notOwn)
            {
                return false;
            }
            // Compared with the server-wide cap Pet.maxLevel, not with this pet's lvMax.
            if (level >= Pet.maxLevel)
            {
                return false;
            }
            if (levelUpConsume > Global.userData.fishCount)
            {
                return false;
            }
            return true;
        }
    }

    public bool canFeed
    {
        // Depends only on mp. Pet.Feed checks CheckID before it reads this.
        get { return mp < mpMax; }
    }

    /// <summary>
    ///使用技能的时候准备传送的数据
    /// </summary>
    public UnityEngine.WWWForm GetWWWForm4UseSkill(System.Collections.Hashtable ht)
    {
        UnityEngine.WWWForm form = new UnityEngine.WWWForm();
        // Pet 2 also needs ht with an int under "_puid". Other ids send only "_id", and for them
        // ht may be null.
        form.AddField("_id", id);
        switch (id)
        {
            case 2:
                form.AddField("_puid", (int)ht["_puid"]);
                break;
        }
        return form;
    }


    /// <summary>
    /// 使用技能之后
    /// </summary>
    /// <param name="json">
    ///  "id": 宠物ID
    ///  "mp" : 当前经验值
    /// </param>
    public void UseSkill(LitJson.JsonData json)
    {
        if (json == null)
        {
            return;
        }
        // The fallback is the current regenerated mp, so an absent field folds the regenerated
        // points into _mp. For passive pets the timer is not restarted; only "isOn" is updated.
        _mp = JsonUtils.GetInt(json, "mp", mp);
        if (skillType == PetSkillType.passive)
        {
            passiveSkillUseable = JsonUtils.GetInt(json, "isOn", 0) == 1;
        }
        else
        {
            RecordBackTime(json);
        }
    }

    /// <summary>
    ///升级之后
    /// </summary>
    /// <param name="json">
    /// {	res:0;lv:宠物当前值,mp:宠物经验值,"maxMP":宠物最大经验值,
    /// "sp":当前等级技能消耗能量值,	nextSp:下一级技能消耗能量值,
    /// "upLv":升级消耗鱼个数,fish:当前鱼的总数。
    /// }
    /// </param>
    public void LevelUp(LitJson.JsonData json)
    {
        // Feed runs first and applies the new level, mp and regeneration time.
        Feed(json);
        // When "fish" is absent, the cost is subtracted: 50 fish and a cost of 20 leave 30. This
        // uses the cost from before the update on the next line.
        Global.userData.fishCount = JsonUtils.GetInt(json, "fish", Global.userData.fishCount - _levelUpConsume);
        _levelUpConsume = JsonUtils.GetInt(json, "upLv", levelUpConsume);
        _mpMax = JsonUtils.GetInt(json, "maxMP", mpMax);
        _mpConsume = JsonUtils.GetInt(json, "sp", mpConsume);
        _NextMpConsume = JsonUtils.GetInt(json, "nextSp", nextMpConsume);
        _rate = JsonUtils.GetInt(json, "rate", rate);
        _nextRate = JsonUtils.GetInt(json, "nextRate", nextRate);
    }

    //喂养之后
    public void Feed(LitJson.JsonData json)
    {
        // Absent fields keep the current level and the regenerated mp.
        _level = JsonUtils.GetInt(json, "lv", level);
        _mp = JsonUtils.GetInt(json, "mp", mp);
        RecordBackTime(json);
    }

    //更新状态的时候
    public void ChangeStatus(LitJson.JsonData json)
    {
        // The status is set before RecordBackTime so the default recoverTime matches the new
        // status.
        status = JsonUtils.GetInt(json, "st", 0) == 0 ? PetStatus.rest : PetStatus.carry;
        RecordBackTime(json);
    }

    //其他玩家拜访
    public void UpdateMpAndTime(LitJson.JsonData json)
    {
        // Applies another player's visit the same way as a feed, but leaves the level alone.
        _mp = JsonUtils.GetInt(json, "mp", mp);
        RecordBackTime(json);
    }

    private void RecordBackTime(LitJson.JsonData json)
    {
        // Restarts regeneration from now. With "time" absent or 0, mp reads one point higher at
        // once, because s is already 0 and counts as a due point.
        back = System.DateTime.Now;
        _last4Next = JsonUtils.GetInt(json, "time", 0);
        recoverTime = JsonUtils.GetInt(json, "recoverTime", status == PetStatus.carry ? 720 : 3600);
    }

}
