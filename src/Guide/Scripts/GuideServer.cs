/*
 * Stands in for the game server while the newbie guide is running, that is, while the guide step
 * is nonzero. Requests whose URL matches are answered locally from scripted per-step JSON in
 * datas, indexed by guide - 1. Player state (money, tili, star, shield, buildings and the step) is
 * mirrored in localData and saved to PlayerPrefs under a per-uid key. Initialize must run first to
 * load datas and to restore or seed localData. IsGuideRequest tells callers whether Respond
 * handles a URL, and StepChanged reports progress through Report and advances the step. At the
 * final step Report retries until the server accepts it, and GuideFinish then clears all saved
 * guide state.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;

public static class GuideServer
{
    /// <summary>
    /// Scripted responses per step: Respond and IsGuideRequest read datas[guide - 1], while some
    /// methods read fixed entries regardless of the step.
    /// </summary>
    static JsonData[] datas;
    static string[] urls;
    static int[] initBuildingsLevel;
    /// <summary>
    /// Mirror of the player's guide-time state that SaveToLocal writes to PlayerPrefs; it is null
    /// before Initialize and after GuideFinish.
    /// </summary>
    static JsonData localData = null;
    /// <summary>
    /// The step SkipGuide was called from, sent with the final report; it stays 0 when the guide
    /// was not skipped.
    /// </summary>
    static int skipStep = 0;
    /// <summary>
    /// Comma-separated "index_level" pairs with 1-based indices, such as "2_3,5_1"; an empty
    /// argument to Initialize keeps the previous value.
    /// </summary>
    static string initBuildings = string.Empty;
    /// <summary>
    /// Generated planets cached by puid, so repeated lookups of the same puid return the same
    /// island; used only when multiRevenge is true.
    /// </summary>
    static Dictionary<int, JsonData> revengeIslands = new Dictionary<int, JsonData>();
    static readonly bool multiRevenge = false; // 多次复仇

    public static void Initialize(JsonData json, string buildings)
    {
        // A finished guide (step 0) sets nothing up, so urls stays null and IsGuideRequest returns
        // false.
        if (guide == 0) return;

        // Paths are compared after FormatURL strips the base URL, so entries here are relative and
        // keep their trailing slash.
        urls = new string[] {
            "zhuanpan/play/",
            "zhuanpan/reward/",
            "petNew/list/",
            "userplanet/buy/",
            "userweapon/attack/",
            "userweapon/steal/",
            "userplanet/get/",
            "guideNew/conn/",
            "guideLocal/freeEnergy/",
        };
        datas = JsonUtils.ToArray(json);
        localData = null;
        skipStep = 0;
        if (!string.IsNullOrEmpty(buildings)) initBuildings = buildings;
        initBuildingsLevel = new int[5];
        // A saved blob that fails to parse is only logged, and the code falls through to seeding
        // fresh state below.
        if (PlayerPrefs.HasKey(prefsKey))
        {
            try
            {
                localData = JsonMapper.ToObject(PlayerPrefs.GetString(prefsKey));
            }
            catch(Exception e) 
            {
                Debug.LogError(e.StackTrace);
            }
        }
        // Fresh defaults are used when nothing was saved or the saved data lacks a step.
        if (localData == null || !localData.Keys.Contains("guide"))
        {
            localData = new JsonData();
            localData["money"] = 50000;
            localData["tili"] = 8;
            localData["star"] = 0;
            localData["shield"] = 0;
            localData["guide"] = 1;
            int random = 0;
            // Worked example: "2_3,5_1" gives initBuildingsLevel [0,3,0,0,1] and star = 3 + 1 = 4,
            // so the starting star count is the sum of the initial levels.
            if (!string.IsNullOrEmpty(initBuildings))
            {
                var values = initBuildings.Split(',');
                foreach (var value in values)
                {
                    var data = value.Trim().Split('_');
                    int index = 1;
                    int level = 0;
                    int.TryParse(data[0].Trim(), out index);
                    int.TryParse(data[1].Trim(), out level);
                    initBuildingsLevel[index - 1] = level;
                    random += level;
                }
                localData["star"] = random;
            }
            // Five building entries are always built, each with level lv, st 0 and hp 1;
            // ParseBuildings reads this array below.
            var jd = new JsonData();
            jd.SetJsonType(JsonType.Array);
            for (int i = 0; i < 5; i++)
            {
                var buildData = new JsonData();
                buildData["lv"] = initBuildingsLevel[i];
                buildData["st"] = 0;
                buildData["hp"] = 1;
                jd.Add(buildData);
            }
            localData["building"] = jd;
        }

        // The step is taken from localData, so a restored save resumes at its stored step rather
        // than the incoming one.
        guide = JsonUtils.GetInt(localData, "guide");
        Global.userData.money = JsonUtils.GetLong(localData, "money"); ;
        Global.userData.stars = JsonUtils.GetInt(localData, "star");
        Global.wheelData.energy = JsonUtils.GetInt(localData, "tili");
        islandData.ParseBuildings(localData);
        islandData.islandId = 1;
    }
    
    /// <summary>
    /// Builds a reply from the current step's script and updates localData. The callback runs
    /// before StepChanged, so the caller handles the reply before the step advances.
    /// </summary>
    public static void Respond(string url, WWWForm form, HTTPCallback callback)
    {
        if (guide == 0) return;

        url = FormatURL(url);
        string str = GetModAct(url);
        JsonData result = null;
        // petNew/list always answers from entry 6, whatever the current step.
        var data = datas[guide - 1];
        if(url == "petNew/list/") data = datas[6];
        
        switch (url)
        {
            // The reward id from the script is matched against the wheel items. A money reward is
            // added to current money. Steal or fire passes subStep 1, so the step is reported
            // without advancing. No match leaves stepInfo at -1, and nothing is reported.
            case "zhuanpan/play/":
                result = new JsonData();
                result["ret"] = 0;
                result["data"] = data["d"];
                int reward = JsonUtils.GetInt(data["d"], "rewardId");
                int stepInfo = -1;
                for (int i = 0, len = Global.wheelData.items.Length; i < len; i++)
                {
                    var item = Global.wheelData.items[i];
                    if (item.id == reward)
                    {
                        switch (item.type)
                        {
                            case "money":
                                result["data"]["money"] = localData["money"] = (long)(Global.userData.__money + item.value);
                                stepInfo = 0;
                                break;
                            case "steal":
                            case "fire":
                                stepInfo = 1;
                                break;
                            default:
                                stepInfo = 0;
                                break;
                        }
                        break;
                    }
                }
                // Scripted tili and shield, when present, overwrite the local values rather than
                // adding to them.
                if (data["d"].Keys.Contains("tili")) result["data"]["tili"] = localData["tili"] = (int)data["d"]["tili"];
                if (data["d"].Keys.Contains("shield")) localData["shield"] = (int)data["d"]["shield"];
                callback(result);
                if (stepInfo >= 0) StepChanged(stepInfo);
                break;
            case "zhuanpan/reward/":
                result = new JsonData();
                result["ret"] = 0;
                result["tili"] = localData["tili"] = (int)data["d"]["tili"];
                result["petId"] = (int)data["d"]["petId"];
                callback(result);
                StepChanged();
                break;
            case "petNew/list/":
                // The reply is the script entry keyed by GetModAct, here "petNew_list".
                result = data[str];
                callback(result);
                break;
            // Snapshots the island's current levels, hp and status into both the reply and
            // localData. Only at step 1 does this advance the step, which also saves; at other
            // steps it only saves.
            case "userplanet/buy/":
                result = new JsonData();
                var planet = new JsonData();
                
                var buildings = new JsonData();
                buildings.SetJsonType(JsonType.Array);
                int bid = Convert.ToInt32(GetFormField(form, "id"));
                for (int i = 0; i < islandData.buildings.Length; i++)
                {
                    var building = new JsonData();
                    building["lv"] = islandData.buildings[i];
                    building["hp"] = islandData.buildingHps[i];
                    building["st"] = islandData.GetBuildingStatus(i);
                    buildings.Add(building);
                }

                planet["cur_planet"] = islandData.islandId;
                planet["star"] = localData["star"] = Global.userData.__stars;
                planet["building"] = localData["building"] = buildings;
                result["planet"] = planet;
                result["money"] = localData["money"] = Global.userData.__money;
                result["ret"] = 0;
                callback(result);
                if (guide == 1) StepChanged();
                else SaveToLocal();
                break;
            case "userweapon/attack/":
                // The scripted reply is returned with money raised by its "reward" value.
                JsonData at = data[str];
                result = at;
                result["money"] = localData["money"] = (long)(Global.userData.__money + JsonUtils.ToLong(at["reward"]));
                callback(result);
                break;
            // The first three stealInfo entries are reordered so the entry originally at index 1
            // lands at the chosen id. For id 0, slots 0 and 1 swap; for id 2, slots 1 and 2 swap.
            // The player therefore always gains that entry's money. The reorder is done on the
            // stored step data itself.
            case "userweapon/steal/":
                var sl = data[str];
                
                int id = Convert.ToInt32(GetFormField(form, "id"));
                var s = sl["data"]["stealInfo"];   
                if(id != 1)
                {
                    var s1 = s[0];
                    var s2 = s[1];
                    var s3 = s[2];
                    if(id == 0)
                    {
                        s[0] = s2;
                        s[1] = s1;
                        s[2] = s3;
                    }
                    else if(id == 2)
                    {
                        s[0] = s1;
                        s[1] = s3;
                        s[2] = s2;
                    }
                }
                sl["money"] = localData["money"] = (long)(Global.userData.__money + JsonUtils.ToLong(s[id]["money"]));
                sl["data"]["money"] = sl["money"];
                // The cash king is set from the guide's preset value, and listeners are told
                // through "CashKingChange".
                Global.wheelData.cashKing = Global.wheelData.mGuideCashking;
                EventCenter.Invoke("CashKingChange", false);
                result = sl;
                callback(result);
                break;
            case "userplanet/get/":
                result = data[str];
                // multiRevenge is a readonly false, so by default every puid gets the scripted
                // planet.
                if (multiRevenge)
                {
                    int puid = Convert.ToInt32(GetFormField(form, "puid"));
                    if (revengeIslands.ContainsKey(puid))
                    {
                        result = revengeIslands[puid];
                    }
                    else
                    {
                        result = new JsonData();
                        var revengePlanet = new JsonData();
                        var revengeBuildings = new JsonData();
                        revengeBuildings.SetJsonType(JsonType.Array);
                        // Range with ints excludes the maximum, so planetId is 1 or 2 and levels
                        // are 1 to 4. Example: planet 2 with levels 1,2,3,4,1 gives star = 25 + 11
                        // = 36.
                        int planetId = UnityEngine.Random.Range(1, 3);
                        int star = (planetId - 1) * 25;
                        for (int i = 0; i < islandData.buildings.Length; i++)
                        {
                            int level = UnityEngine.Random.Range(1, 5);
                            star += level;
                            var building = new JsonData();
                            building["lv"] = level;
                            building["st"] = 0;
                            building["hp"] = 1;
                            revengeBuildings.Add(building);
                        }
                        revengePlanet["cur_planet"] = planetId;
                        revengePlanet["star"] = star;
                        revengePlanet["building"] = revengeBuildings;
                        result["planet"] = revengePlanet;
                        result["ret"] = 0;
                        revengeIslands[puid] = result;
                    }
                }
                callback(result);
                break;
            case "guideLocal/freeEnergy/":
                result = new JsonData();
                result["ret"] = 0;
                result["data"] = data["d"];
                localData["tili"] = data["d"]["tili"];
                // Guests read the "vis" reward and others read "fb". The tili stored just above is
                // then replaced by that reward's tili, and its money is added.
                string freeKey = Global.isGuest ? "vis" : "fb";
                long freeMoney = JsonUtils.GetLong(JsonUtils.GetJson(Global.userData.guideReward, freeKey), "money");
                int freeEnergy = JsonUtils.GetInt(JsonUtils.GetJson(Global.userData.guideReward, freeKey), "tili");
                result["data"]["money"] = localData["money"] = (long)(Global.userData.__money + freeMoney);
                result["data"]["tili"] = localData["tili"] = freeEnergy;
                callback(result);
                StepChanged();
                break;
            default:
                // An unknown URL still invokes the callback, with a null result.
                Debug.LogError("Invalid guide reqeust: " + url);
                callback(result);
                break;
                
        }
    }

    public static bool IsGuideRequest(string url)
    {
        if (guide == 0 || urls == null)
            return false;

        url = FormatURL(url);

        // These three paths are local only when the current step's script has a key for them, such
        // as "userweapon_attack". Other paths just need to be in urls.
        if(url == "userweapon/attack/" || url == "userweapon/steal/" || url == "userplanet/get/")
        {
            string str = GetModAct(url);
            var data = datas[guide - 1];
            return data.Keys.Contains(str);
        }

        return Array.IndexOf(urls, url) >= 0;
    }

    public static bool IsAttacker(string nick)
    {
        if (guide == 0 || datas == null)
            return false;
        
        // Compares the nick with the "name" under "d" in entry 5.
        var json = datas[5];
        return JsonUtils.GetString(JsonUtils.GetJson(json, "d"), "name") == nick;
    }

    #region Report
    /// <summary>
    /// Jumps to the final step. It first waits until the wheel stops and the BeAttacked step is
    /// over, holding Global.locked throughout. Money becomes entry 9's scripted money (or local
    /// money if that is absent), minus the price of the buildings added since the start and minus
    /// prices[2,0]. Energy is zeroed, and a shield, if present, loses one charge.
    /// </summary>
    public static IEnumerator SkipGuide()
    {
        Global.locked = true;
        while (Wheel.playing || guide == GuideStep.BeAttacked) yield return 0;
        var json = datas[9]["d"];
        long money = JsonUtils.GetLong(json, "money", JsonUtils.GetLong(localData, "money"));
        long spentMoney = islandData.GetTotalPrice() - islandData.GetTotalPrice(initBuildingsLevel, new float[] { 1f, 1f, 1f, 1f, 1f }) - islandData.prices[2, 0];
        money -= spentMoney;
        Global.userData.money = money;
        localData["money"] = money;
        localData["tili"] = 0;
        EventCenter.Invoke("AddEnergy", Utils.Hash("energy", 0));

        if(guide <= GuideStep.Steal)
        {
            Global.wheelData.cashKing = Global.wheelData.mGuideCashking;
            EventCenter.Invoke("CashKingChange", true);
        }

        if (Global.islandData.shield > 0)
        {
            localData["shield"] = Mathf.Max(JsonUtils.GetInt(localData, "shield", 0) - 1, 0);
            EventCenter.Invoke("ShieldAttacked");
        }

        yield return new WaitForSeconds(1f);
        
        Global.locked = false;
        // skipStep is recorded before guide changes, so the final report carries the step the skip
        // came from.
        skipStep = guide;
        guide = GuideStep.FreeEnergy;
        SaveToLocal();
        NewbieGuide.InvokeEvent(GuideEvent.SkipGuide);
    }

    /// <summary>
    /// subStep 0 reports the step as finished, then advances and saves. A nonzero subStep only
    /// reports partial progress. At the final step the step is not advanced; Report completes the
    /// guide instead.
    /// </summary>
    public static void StepChanged(int subStep = 0)
    {
        if (datas == null)  return;
        CoroutineProxy.Start(Report(guide, subStep, isFinalStep));
        if (!isFinalStep && subStep == 0)
        {
            guide++;
            SaveToLocal();
        }
    }

    public static void ReportForLogin(int subStep)
    {
        // Login reporting applies only while the player is on the Build step.
        if (datas == null || guide != GuideStep.Build) return;
        CoroutineProxy.Start(Report(guide, subStep, isFinalStep));
    }

    /// <summary>
    /// A non-final report is sent once and its result is ignored. The final report sends profile,
    /// money, tili, skipStep, the initial planet and the current buildings, then retries until ret
    /// is 0.
    /// </summary>
    static IEnumerator Report(int step, int subStep, bool isFinalStep)
    {
        var form = new WWWForm();
        form.AddField("step", guide);
        form.AddField("subStep", subStep);
        form.AddField("finish", subStep == 0 ? 1 : 0);

        if (isFinalStep)
        {
            form.AddField("name", Global.userData.mNick);
            form.AddField("cur_pic", Global.userData.head);
            form.AddField("money", JsonUtils.GetString(localData, "money"));
            form.AddField("tili", JsonUtils.GetString(localData, "tili"));
            form.AddField("skipStep", skipStep);
            if (!string.IsNullOrEmpty(initBuildings)) form.AddField("guidePlanet", initBuildings);
            string buildData = string.Empty;
            // Only built slots are listed, as "0_slot_level" with 1-based slots. Levels
            // [2,0,1,0,0] give "0_1_2,0_3_1".
            for (int i = 0, len = islandData.buildings.Length; i < len; i++)
            {
                if (islandData.buildings[i] > 0)
                {
                    if (!string.IsNullOrEmpty(buildData)) buildData += ",";
                    buildData = buildData + "0_" + (i + 1) + "_" + islandData.buildings[i];
                }
            }
            form.AddField("build", buildData);
            
            Global.locked = true;
            float retryDelay = 1f;
            int retryTimes = 0;
            while (true)
            {
                var operation = HTTP.Submit("guideNew/process/", form);
                yield return operation;

                var json = operation.GetJsonData();
                // int.MinValue is the default, so a reply with no ret counts as a failure and is
                // retried.
                if (JsonUtils.GetInt(json, "ret", int.MinValue) == 0)
                {
                    json = JsonUtils.GetJson(json, "data");
                    if (json != null)
                    {
                        Global.userData.stars = JsonUtils.GetInt(json, "star", Global.userData.stars);
                        Global.islandData.ParseBuildings(JsonUtils.GetJson(json, "planet"));
                    }
                    GuideFinish();
                    break;
                }
                // The loading view appears on the third failure, and BadNetwork is called on every
                // retry after the fifth. The delay grows 1, 1.25, 1.5625 seconds and so on, capped
                // at 10.
                retryTimes++;
                if(retryTimes > 5) NetUtils.BadNetwork();
                if (retryTimes == 3) Global.loadingActive = true;
                yield return new WaitForSeconds(retryDelay);
                retryDelay = Mathf.Min(retryDelay * 1.25f, 10f);
            }
            if (retryTimes >= 3) Global.loadingActive = false;
            Global.locked = false;
        }
        else
        {
            var operation = HTTP.Submit("guideNew/process/", form);
            yield return operation;
        }
    }

    /// <summary>
    /// Setting the step to 0 turns off Respond and IsGuideRequest; the saved blob is deleted so the
    /// guide cannot resume.
    /// </summary>
    static void GuideFinish()
    {
        guide = 0;
        localData = null;
        PlayerPrefs.DeleteKey(prefsKey);
        EventCenter.Invoke("NewbieGuideFinish");
    }
    #endregion

    #region Utils
    static string FormatURL(string url)
    {
        return url.Replace(Global.CgiBaseUrl, string.Empty);
    }

    /// <summary>
    /// "userweapon/attack/" gives "userweapon_attack", the key used in the step scripts; a path
    /// with no slash is returned unchanged.
    /// </summary>
    static string GetModAct(string url)
    {
        var fields = url.Split('/');
        return fields.Length >= 2 ? (fields[0] + "_" + fields[1]) : url;
    }

    /// <summary>
    /// Reads form.data as "key=value" pairs joined by '&amp;', with no decoding. A missing field
    /// gives an empty string, and the first match wins.
    /// </summary>
    static string GetFormField(WWWForm form, string fieldName)
    {
        string s = string.Empty;
        string t = System.Text.Encoding.Default.GetString(form.data);
        string[] c = t.Split('&');
        foreach (string i in c)
        {
            string[] items = i.Split('=');
            if (items[0] == fieldName)
            {
                if (items.Length > 1) s = items[1];
                break;
            }
        }
        return s;
    }

    public static void SelfBeAttacked()
    {
        // Acts only during the BeAttacked step, then raises a defended attack on the first built
        // slot.
        if (guide != GuideStep.BeAttacked) return;

        var step = datas[guide - 1]["d"];

        // Uses a 1-based slot id and falls back to 1 when nothing is built. Levels [0,2,0,0,0]
        // give id 2.
        int icell = 1;
        for (int x = 0; x < 5; x++)
        {
            if (Global.islandData.buildings[x] > 0)
            {
                icell = x + 1;
                break;
            }
        }

        var json = new JsonData();
        json["result"] = "defense";
        json["id"] = icell;
        json["name"] = step["name"];
        // The shield loses one charge, never going below 0, in both localData and the island.
        localData["shield"] = Global.islandData.shield = Mathf.Max(JsonUtils.GetInt(localData, "shield", 0) - 1, 0);
        WebSocketClient.OnSelfBeAttacked(json);
        StepChanged();
    }

    /// <summary>
    /// localData must be non-null here, so this can only run after Initialize and before
    /// GuideFinish.
    /// </summary>
    static void SaveToLocal()
    {
        PlayerPrefs.SetString(prefsKey, localData.ToJson());
        PlayerPrefs.Save();
    }
    #endregion

    #region Properties
    public static int guide
    {
        get
        {
            return Global.userData.guide;
        }
        // The step lives in Global.userData. Positive values are mirrored into localData so the
        // next save keeps them; 0 is never written there.
        set
        {
            Global.userData.guide = value;
            Debug.Log("Set Guide:" + value);
            if (guide > 0 && localData != null)
                localData["guide"] = guide;
        }
    }

    static IslandData islandData { get { return Global.islandData; } }
    /// <summary>
    /// Keyed by uid, so each account keeps its own saved guide state.
    /// </summary>
    static string prefsKey { get { return "NewbieGuide.data_" + Global.userData.uid; } }
    public static bool isFinalStep { get { return guide == GuideStep.FreeEnergy; } }
    #endregion
}
