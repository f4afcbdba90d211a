/*
 * Holds one daily task built from a server JSON entry: its category, id, progress counter against
 * a target, whether its reward has been taken, and a map of reward names to amounts. The
 * properties turn the counters into a 0–1 progress fraction, a done flag, and a claimable flag,
 * which means done with the reward not yet taken.
 */
using System.Collections.Generic;
using UnityEngine;
using LitJson;

public class DailyTaskData
{
    public DailyTaskType type;
    public string id;
    public Dictionary<string, int> rewards;
    public bool hasReward;
    public int max;
    public int cur;
        
    public DailyTaskData(JsonData json)
    {
        type = (DailyTaskType)JsonUtils.GetInt(json, "class", 0);
        id = JsonUtils.GetString(json, "id", string.Empty);
        max = JsonUtils.GetInt(json, "max", 0);
        cur = JsonUtils.GetInt(json, "done", 0);

        // A vip task for a user without VIP counts as already rewarded, so canClaim stays false
        // for it.
        if (id.Equals("vip") && Global.userData.vipStatus == VIPStatus.NO)
        {
            hasReward = true;
        }
        else
        {
            hasReward = JsonUtils.GetInt(json, "has_reward", 0) == 1;
        }
        json = JsonUtils.GetJson(json, "reward");
        rewards = new Dictionary<string, int>();
        if (json == null)
        {
            Debug.LogError(string.Format("daily task {0} don't have reward", id));
            return;
        }

        foreach (string str in json.Keys)
        {
            rewards[str] = JsonUtils.GetInt(json, str, 0);
        }
    }

    public float schedule
    {
        // Progress as a fraction clamped to 0..1; for example, cur 3 of max 5 gives 0.6.
        get { return Mathf.Clamp01((float)cur / (float)max); }
    }

    public bool isDone
    {
        get { return cur >= max; }
    }

    public bool canClaim
    {
        get { return !hasReward && !(cur < max); }
    }
}
