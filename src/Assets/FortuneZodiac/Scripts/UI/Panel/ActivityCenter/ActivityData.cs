/*
 * Parses one activity entry from JSON into common fields plus ActData or ExtData specifics, and
 * computes a live countdown from the server's remaining seconds.
 */
using System;
using LitJson;
using UnityEngine;

public class ActivityCenterDataBase
{
    public string id;
    public bool notice;
    public bool needShowRemain;
    public DateTime backTime;
    public int remain;
    /// <summary>
    /// Remaining seconds minus the whole seconds since parsing; for example, remain 3700 read 100 s
    /// ago gives 3600 s.
    /// </summary>
    public TimeSpan remainTimeSpan { get { return TimeSpan.FromSeconds(remain - (int)(DateTime.Now - backTime).TotalSeconds); } }
    public string remainTime
    {
        get
        {
            var time = remainTimeSpan;
            // Hours come from TotalHours, so they can pass 24: 90000 s shows as 25:00:00.
            return string.Format("{0:00}:{1:00}:{2:00}", (int)time.TotalHours, time.Minutes, time.Seconds);
        }
    }
    public string content;

    public ActivityCenterDataBase (JsonData json)
    {
        id = JsonUtils.GetString(json, "id", string.Empty);
        notice = JsonUtils.GetInt(json, "redStatus", 0) == 1;
        needShowRemain = json.Keys.Contains("remainTime");
        if (needShowRemain)
        {
            // backTime marks when remain was read, anchoring the countdown to the local clock.
            backTime = DateTime.Now;
            remain = JsonUtils.GetInt(json, "remainTime", 0);
        }
        if (json.Keys.Contains("dis"))
        {
            // dis is shown as a percentage, so 20 becomes +20%.
            this.content = string.Format("+{0}%", JsonUtils.GetString(json, "dis", string.Empty));
        }
    }
}


public class ActData : ActivityCenterDataBase
{
    public string name;
    public string action;
    public bool permanent;
    public bool isDone;
    public bool isShow = true;
    public ActData (JsonData json) : base(json)
    {
        name = JsonUtils.GetString(json, "name", string.Empty);
        action = JsonUtils.GetString(json, "go", string.Empty);
        permanent = JsonUtils.GetInt(json, "stay", 0) == 1;
        // Any non-zero done counts, whereas stay must be exactly 1.
        isDone = JsonUtils.GetInt(json, "done", 0) != 0;
        if (id.Equals("olTime"))
            CoroutineProxy.Start(OnlineData.SetContent(json));
    }
}
public class ExtData : ActivityCenterDataBase
{
    /// <summary>
    /// For the dungeon, this is the island id at which BtnClick enters the dungeon rather than
    /// showing the unlock panel.
    /// </summary>
    public int open;
    public string start;
    public string end;
    public int flick;
    public ExtData (JsonData json) : base(json)
    {
        open = JsonUtils.GetInt(json, "open", 0);
        start = JsonUtils.GetString(json, "start", string.Empty);
        end = JsonUtils.GetString(json, "end", string.Empty);
        flick = JsonUtils.GetInt(json, "flick", 0);
    }
}
