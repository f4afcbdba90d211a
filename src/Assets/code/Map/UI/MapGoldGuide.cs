/*
 * Tracks one map gold mine and shows a tap hint while the mine is still unbought. MapGoldData is
 * filled from server JSON by Parse. RequestData either loads the mine (first call) or buys a
 * level. Claim posts the collected gold. The curMoney and levelNow setters push each change to
 * PearlController.pearl when it exists. MapGoldGuide reads the same data through
 * UIMapGold.mapGoldData every frame. It hides its hint while UIMapGold.uiMapGold reports a pending
 * claim or level-up, and destroys itself once levelNow is no longer 0.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using LitJson;

using Holoville.HOTween;

public class MapGoldData
{
    /// <summary>
    /// Shared by every instance: reset to false when a first load starts, and set to true after a
    /// reply with ret 0, before Parse runs.
    /// </summary>
    public static bool requestSuccess;

    float mOutPut;
    /// <summary>
    /// 矿洞的产出值
    /// </summary>
    public float output
    {
        get { return mOutPut; }
        set
        {
            mOutPut = value;
        }
    }
    /// <summary>
    /// 矿洞存储上限
    /// </summary>
    public long maxGold;
    /// <summary>
    /// 升级消耗价格
    /// </summary>
    public long levelupCost;
    /// <summary>
    /// 最大等级
    /// </summary>
    public int levelMax;
    /// <summary>
    /// 升级产出增加值
    /// </summary>
    public long outputAdd;
    /// <summary>
    /// 拥有矿洞的岛
    /// </summary>
    public int openIslandId;

    /// <summary>
    /// 当前矿洞中存储的金币数
    /// </summary>
    float mCurMoney;
    /// <summary>
    /// The setter also sends the fill ratio to the pearl. For example, 300 stored against a maxGold
    /// of 1200 gives 0.25. With maxGold 0, the float division gives Infinity or NaN instead of
    /// throwing.
    /// </summary>
    public float curMoney
    {
        get { return mCurMoney; }
        set
        {
            mCurMoney = value;
            if (PearlController.pearl != null)
            {
                PearlController.pearl.ChangeMinersStatus();
                PearlController.pearl.woodGoldHight = mCurMoney / maxGold;
            }
        }
    }

    int mLevelNow = 0;
    /// <summary>
    /// 矿洞当前等级
    /// </summary>
    public int levelNow
    {
        get { return mLevelNow; }
        set
        {
            mLevelNow = value;
            if (PearlController.pearl != null) PearlController.pearl.ChangeMinersStatus();
        }
    }

    /// <summary>
    /// maxGold is parsed before curMoney, so the curMoney setter computes its ratio against the new
    /// cap. When a key is missing, curMoney, stars and money keep their current values through the
    /// default argument.
    /// </summary>
    public void Parse(JsonData json)
    {
        levelNow = JsonUtils.GetInt(json, "nowGrade");
        levelMax = JsonUtils.GetInt(json, "maxGrade");
        output = JsonUtils.GetFloat(json, "sumProduct");
        maxGold = JsonUtils.GetLong(json, "maxProduct");
        outputAdd = JsonUtils.GetLong(json, "nextProduct");
        levelupCost = JsonUtils.GetLong(json, "nextUpMoney");
        curMoney = JsonUtils.GetFloat(json, "getMoney", curMoney);
        openIslandId = JsonUtils.GetInt(json, "open");
        Global.userData.__stars = JsonUtils.GetInt(json, "star", Global.userData.stars);
        Global.userData.money = JsonUtils.GetLong(json, "totalMoney", Global.userData.money);
    }

    public void Request(object obj)
    {
        CoroutineProxy.Start(RequestData(true));
    }

    /// <summary>
    /// isFirst true calls the list endpoint. false calls the buy (level-up) endpoint and raises
    /// onRequestLevelUp, which keeps MapGoldGuide hidden until the reply is handled.
    /// </summary>
    public IEnumerator RequestData(bool isFirst = false)
    {
        if (isFirst) requestSuccess = false;
        if (!isFirst) UIMapGold.uiMapGold.onRequestLevelUp = true;
        var http = HTTP.Submit(isFirst ? "mineShell/list/" : "mineShell/buy/");
        yield return http;
        var json = http.GetJsonData();
        // A missing "ret" reads as int.MinValue, so it counts as failure.
        if (JsonUtils.GetInt(json, "ret", int.MinValue) != 0)
        {
            if (!isFirst)
            {
                UIMapGold.uiMapGold.onRequestLevelUp = false;
                NetUtils.BadNetwork();
            }
            // Only a null reply on the first load is retried. The retry starts at once with no
            // delay and repeats until a reply arrives.
            if (json == null && isFirst)
            {
                CoroutineProxy.Start(RequestData(true));
            }
            yield break;
        }
        // 在数据更改前增加累计花费的钱数
        if (!isFirst && levelupCost != 0)
        {
            // This must run before Parse, because Parse overwrites levelupCost with the next
            // level's price.
            Global.userData.MoneyHaveCost += levelupCost;
        }
        requestSuccess = true;

        Parse(json);
        if (!isFirst)
        {
            EventCenter.Invoke("StarChanged");
            UIMapGold.uiMapGold.onRequestLevelUp = false;
        }
        else
        {
            CoroutineProxy.Start(PearlController.Init());
        }
        if (isFirst)
        {
            CoroutineProxy.Start(UIMapGold.TimeCount());
        }
        // The guide starts only when the player is on the island that owns the mine, the mine is
        // still at level 0, and no guide exists yet.
        if (openIslandId != 0 && Global.islandData.islandId >= openIslandId && Global.islandData.islandId == openIslandId && levelNow == 0 && UIMapGold.guide == null)
        {
            CoroutineProxy.Start(UIMapGold.MapGuide());
        }
        // Recorded after every successful reply, the first load included.
        EventCenter.Invoke("DailyTaskRecord", Utils.Hash("id", "buyShell", "record", 1));
    }

    public IEnumerator Claim()
    {
        var form = new WWWForm();
        // The stored gold is rounded up before sending, so 12.3 is sent as 13.
        form.AddField("money", Mathf.CeilToInt(curMoney));
        var httpoperation = HTTP.Submit("mineShell/money/", form);
        yield return httpoperation;
        var json = httpoperation.GetJsonData();
        if (JsonUtils.GetInt(json, "ret", int.MinValue) != 0)
        {
            NetUtils.BadNetwork();
            yield break;
        }
        Global.userData.__money = JsonUtils.GetLong(json, "totalMoney", Global.userData.money);
        var remain = JsonUtils.GetLong(json, "retain");
        // The task record is the new server total (__money) minus the money value, cast to Int32.
        EventCenter.Invoke("DailyTaskRecord", Utils.Hash("id", "collectMine", "record", (Int32)(Global.userData.__money - Global.userData.money)));
        // The server's remaining amount drives the claim animation.
        UIMapGold.uiMapGold.ClaimAni(remain);
    }
}

public class MapGoldGuide : MonoBehaviour
{
    public GuideClick click;
    public bool show;
    bool haveShow = false;

    void Awake()
    {
        click.gameObject.SetActive(true);
    }

    /// <summary>
    /// Checks run in priority order: busy or pending states hide the hint; a bought mine removes
    /// the guide; then the camera state picks the target.
    /// </summary>
    void Update()
    {
        if (Global.busy || UIMapGold.uiMapGold == null || UIMapGold.mapGoldData == null
            || UIMapGold.uiMapGold.onRequestClaim || UIMapGold.uiMapGold.onClaim || UIMapGold.uiMapGold.onRequestLevelUp)
        {
            click.Hide();
            return;
        }
        if (UIMapGold.mapGoldData.levelNow != 0)
        {
            Destroy(this.gameObject);
            return;
        }
        if (Global.camera.status == CameraStatus.Island || Global.camera.status == CameraStatus.Play)
        {
            if (PearlController.pearl.woodOnsea.activeSelf && click.hidden)
            {
                click.Show(new GuideClickTarget(PearlController.pearl.woodOnsea.transform, 1.8f), 0.5f);
            }
        }
        else if (Global.camera.status == CameraStatus.Mapgold)
        {
            if (click.hidden)
            {
                // Exact float comparison: with maxGold 1000, only a curMoney of exactly 1000
                // points the hint at the claim button. Any other value points it at the upgrade
                // button.
                if (UIMapGold.mapGoldData.curMoney == (float)UIMapGold.mapGoldData.maxGold)
                {
                    click.Show(new GuideClickTarget(UIMapGold.uiMapGold.claim.transform, 1.6f), 0.5f);
                }
                else
                {
                    click.Show(new GuideClickTarget(UIMapGold.uiMapGold.levelUpgrade.transform, 2.4f), 0.5f);
                }
            }
        }
        else
        {
            click.Hide();
        }
    }

    /// <summary>
    /// Clears the target so the GuideClick keeps no reference to this guide's last target.
    /// </summary>
    void OnDestroy()
    {
        click.target = null;
    }
}
