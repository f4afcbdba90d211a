/*
 * Keeps the player's daily task list in a lazily created singleton that is reached only through
 * static members. LoadDatas fetches task/list/ and rebuilds the list, the DailyTaskRecord event
 * advances one task's progress, and Sort orders the tasks for display. Creating the instance
 * subscribes it to Logout and DailyTaskRecord. On logout it unsubscribes and drops itself, so the
 * next static access builds a fresh, empty instance. The loading flag keeps one list request in
 * flight at a time and lets callers poll until it completes.
 */
using System.Collections.Generic;
using UnityEngine;
using Hashtable = System.Collections.Hashtable;

public class DailyTaskModule
{
    /// <summary>
    /// Task ids as they arrive in each entry's id field; the record handler and the item view
    /// branch on them.
    /// </summary>
    public const string FRIEND_CALL = "friend_call", // 召唤好友
                         VIP        = "vip", // 成为vip
                         INVITE     = "invite", // 成功邀请业务员
                         FRIEND_GIFT = "friend_gift", // 领取1次好友转免费转盘
                         COLLECT_MINE = "collectMine", // 收集2次矿
                         BUY_SHELL = "buyShell", // 购买1次贝类
                         COLLECT_FISH = "collectFish", // 收集1次地图
                         DUNGEON = "dungeon", // 完成1次地下城
                         ACT_OLTIME = "act_oltime", // 使用【在线奖励】领取1次额外奖励
                         COST_MONEY = "cost_money", // 升级2次建筑
                         BUILDING = "building", // 建造1次建筑
                         PET_FEED_EXP = "petFeedExp", // 喂食2次宠物以提升经验
                         PET_FEED_HEART = "petFeedheart", // 喂食1次宠物以产生心
                         STEAL = "steal", // 偷1次好友鱼种
                         ATTACK = "attack", // 攻击1次好友
                         HAD_PAY = "had_pay"; // 首次充值
    /// <summary>
    /// Backing field for the singleton; the constructor sets it and OnLogout clears it.
    /// </summary>
    private static DailyTaskModule taskModule;
    private List<DailyTaskData> _datas;
    /// <summary>
    /// True while a task/list/ request is pending. The response callback clears it before checking
    /// ret, so a failed request also ends loading.
    /// </summary>
    private bool loading;

    private DailyTaskModule()
    {
        taskModule = this;
        _datas = new List<DailyTaskData>();

        EventCenter.AddListener(EventType.Logout, OnLogout);
        EventCenter.AddListener(EventType.DailyTaskRecord, OnDailyTaskRecord);
    }

    private static DailyTaskModule module
    {
        get
        {
            if (taskModule == null)
            {
                taskModule = new DailyTaskModule();
            }
            return taskModule;
        }
    }

    private void OnLogout(object obj)
    {
        EventCenter.RemoveListener(EventType.Logout, OnLogout);
        EventCenter.RemoveListener(EventType.DailyTaskRecord, OnDailyTaskRecord);
        taskModule = null;
    }

    /// <summary>
    /// The payload is a Hashtable with an id and an optional record increment. Only the first task
    /// with that id whose reward is not yet taken is updated. Progress is clamped to 0..max; for
    /// example, cur 1, max 2 and record 3 gives 2.
    /// </summary>
    private void OnDailyTaskRecord(object obj)
    {
        Hashtable hash = (Hashtable)obj;
        string id = null;
        if (hash.ContainsKey("id"))
        {
            id = (string)hash["id"];
        }
        if (string.IsNullOrEmpty(id))
            return;
        for (int i = 0; i < datas.Count; i++)
        {
            var data = datas[i];
            if (data.hasReward || data.id.Equals(id) == false)
                continue;
            if (hash.ContainsKey("record"))
            {
                data.cur = Mathf.Clamp(data.cur + (int)hash["record"], 0, data.max);
            }
            if (data.isDone)
            {
                // For these three ids, reaching the target marks the reward as taken at once, so
                // canClaim is false and no notice is raised.
                if (data.id.Equals(FRIEND_CALL) ||
                    data.id.Equals(VIP) ||
                    data.id.Equals(INVITE))
                {
                    data.hasReward = true;
                }
            }
            
            if (data.canClaim)
            {
                // Raises the notice on the daily task activity entry.
                EventCenter.Invoke(EventType.ActivitiesUpdate, Utils.Hash("id", "dailyTask", "notice", true));
            }

            break;
        }
    }

    public static List<DailyTaskData> datas
    {
        get { return module._datas; }
    }

    public static bool isLoading
    {
        get { return module.loading; }
    }

    /// <summary>
    /// Returns at once if a request is already pending. When ret is non-zero or missing, the
    /// previous list is kept unchanged.
    /// </summary>
    public static void LoadDatas()
    {
        if (module.loading)
            return;
        module.loading = true;
        HTTP.Submit("task/list/", null,
            (json) =>
            {
                module.loading = false;
                if (JsonUtils.GetInt(json, "ret", int.MinValue) != 0)
                    return;
                module.ParseData(json);
            });
    }

    /// <summary>
    /// Replaces the whole list with one entry per element of the data array, in array order.
    /// </summary>
    private void ParseData(LitJson.JsonData json)
    {
        _datas.Clear();
        foreach (LitJson.JsonData item in JsonUtils.GetArray(json, "data"))
        {
            _datas.Add(new DailyTaskData(item));
        }
    }

    /// <summary>
    /// Stable bubble sort in place that ranks tasks as claimable first, then unrewarded, then
    /// rewarded. Neighbours swap only when the later one ranks strictly higher, so tasks of equal
    /// rank keep their order. For example, [rewarded, in progress, claimable] becomes [claimable,
    /// in progress, rewarded].
    /// </summary>
    public static void Sort()
    {
        var size = datas.Count;
        if (size <= 0)
            return;
        for (int i = size - 1; i > 0; i--)
        {
            for (int j = 0; j < i; j++)
            {
                if (((datas[j + 1].canClaim && !datas[j].canClaim) ||
                    (!datas[j + 1].hasReward && datas[j].hasReward)))
                {
                    var tmp = datas[j];
                    datas[j] = datas[j + 1];
                    datas[j + 1] = tmp;
                }
            }
        }
    }
}
