/*
 * Keeps the client's state for a shared boss dungeon in step with the server. Request builds a
 * form for each Classify kind, posts it through HTTP.Submit, tracks progress in isRequesting and
 * the server's ret code in requestReturn, and on ret 0 hands the reply to Parse. Parse writes into
 * the single DungeonDataBase reached through the static dataBase property. ParseWebsocket applies
 * pushed attack and over messages to that same store. Callers start Request as a coroutine, then
 * poll IsRequesting and GetRequestReturn to learn when a reply has landed and whether it
 * succeeded.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;

/// <summary>
/// Every instance reads and writes the same static dataBase; only the two request dictionaries
/// belong to each instance.
/// </summary>
public class DungeonData {
    /// <summary>
    /// Each value picks both the endpoint in Request and the branch in Parse, so a new kind needs a
    /// case in both switches.
    /// </summary>
    public enum Classify {
        entrance,
        create,
        join,
        attack,
        friendsScheduleInfo,
        rewardList,
        getreward,
        inviteList,
        inviteFriend,
        detail
    }

    private static DungeonDataBase mDataBase;
    /// <summary>
    /// Created lazily on first read. Assigning null makes the next read build a fresh, empty store,
    /// which drops all parsed state except the two counters kept in Global.userData.
    /// </summary>
    public static DungeonDataBase dataBase
    {
        get
        {
            if (mDataBase == null)
            {
                mDataBase = new DungeonDataBase();
            }
            return mDataBase;
        }
        set
        {
            mDataBase = value;
        }
    }

    /// <summary>
    /// True while a request of that kind is in flight. A kind that was never requested has no
    /// entry, and IsRequesting reports that as false.
    /// </summary>
    public Dictionary<Classify, bool> isRequesting = new Dictionary<Classify, bool>();
    /// <summary>
    /// Holds the server ret code for each kind: 0 on success, int.MinValue while the request is
    /// pending or when the reply had no ret field.
    /// </summary>
    public Dictionary<Classify, int> requestReturn = new Dictionary<Classify, int>();
    
    /// <summary>
    /// Receives the whole reply object and is called by Request only after ret is 0. Most kinds
    /// read their fields from its data member; the list kinds iterate data as an array and rebuild
    /// their list from scratch.
    /// </summary>
    public void Parse(Classify type, JsonData json)
    {
        switch (type)
        {
            case Classify.entrance:               
                json = JsonUtils.GetJson(json, "data");
                // The player's own dungeon id goes into id. It is kept apart from joinId, which
                // names the dungeon being fought and is used by attack, inviteList and the
                // websocket filter.
                dataBase.id = JsonUtils.GetString(json, "my_dungeon", string.Empty);                
                dataBase.totalHp = JsonUtils.GetInt(json, "hp", 0);
                dataBase.remainHp = JsonUtils.GetInt(json, "remain_hp", 0);
                // shellNum and summonNum write through to Global.userData, so these assignments
                // change the player's global counts as well.
                dataBase.shellNum = JsonUtils.GetInt(json, "remain_attack", 0);
                dataBase.summonConsume = JsonUtils.GetInt(json, "summon_num", 0);
                dataBase.summonNum = JsonUtils.GetInt(json, "props_summon", 0);
                dataBase.shellNumEveryDay = JsonUtils.GetInt(json, "attack_num", 0);
                dataBase.expireTime = JsonUtils.GetLong(json, "dungeon_expire", 0);
                dataBase.freeSummonGetTimeRemain = JsonUtils.GetLong(json, "get_call_time", 0);
                dataBase.freeSummonEveryDay = JsonUtils.GetInt(json, "call_limit", 0);
                dataBase.freeSummonNum = JsonUtils.GetInt(json, "call_num", 0);
                dataBase.hasReward = JsonUtils.GetInt(json, "has_reward", 0);
                dataBase.remainTime = JsonUtils.GetLong(json, "downTime", 0);
                // The reward thresholds and the reward item list are replaced on every entrance
                // reply.
                ParseRuleData(JsonUtils.GetJson(json, "reward_tips"));
                JsonData rewardInfoJson = JsonUtils.GetJson(json, "dungeon_info");
                // A result from a finished dungeon can arrive here. When it does, its hp
                // overwrites the totalHp read above, and falls back to 4500 if that key is absent.
                if (rewardInfoJson != null && rewardInfoJson.Count > 0)
                {
                    dataBase.DungeonRewardPush.Id = JsonUtils.GetString(rewardInfoJson, "dungeon_id", string.Empty);
                    dataBase.DungeonRewardPush.myDamage = JsonUtils.GetInt(rewardInfoJson, "damage", 0);
                    dataBase.DungeonRewardPush.myRank = JsonUtils.GetInt(rewardInfoJson, "rank", 0);
                    dataBase.DungeonRewardPush.status = JsonUtils.GetInt(rewardInfoJson, "status", 0);
                    dataBase.totalHp = JsonUtils.GetInt(rewardInfoJson, "hp", 4500);
                    dataBase.DungeonRewardPush.rewardJson = JsonUtils.GetJson(rewardInfoJson, "reward");
                }
                // Attack tuning is read on every entrance, whether or not a dungeon is active.
                JsonData attackInfo = JsonUtils.GetJson(json, "attack_info");
                dataBase.attackInfo.minPerfect = JsonUtils.GetInt(attackInfo, "min_perfect", 0);
                dataBase.attackInfo.maxPerfect = JsonUtils.GetInt(attackInfo, "perfect", 0);
                dataBase.attackInfo.min = JsonUtils.GetInt(attackInfo, "min", 0);
                dataBase.attackInfo.max = JsonUtils.GetInt(attackInfo, "max", 0);
                dataBase.attackInfo.rageTime = JsonUtils.GetInt(attackInfo, "rage_time", 0);
                dataBase.attackInfo.attackNumToRage = JsonUtils.GetInt(attackInfo, "attack_num", 0);
                dataBase.attackInfo.perfectNumToRage = JsonUtils.GetInt(attackInfo, "perfect_num", 0);
                break;
            case Classify.create:
                // Creating a dungeon starts a fresh fight. The damage board is emptied, and the
                // new dungeon becomes both the owned id and the joinId.
                dataBase.damageList.Clear();
                json = JsonUtils.GetJson(json, "data");
                dataBase.id = JsonUtils.GetString(json, "dungeon_id", string.Empty);
                dataBase.joinId = dataBase.id;
                dataBase.summonNum = JsonUtils.GetInt(json, "props_summon", 0);
                dataBase.joinTotalHp = JsonUtils.GetInt(json, "hp", 0);
                dataBase.joinRemainHp = JsonUtils.GetInt(json, "remain_hp", 0);
                dataBase.remainTime = JsonUtils.GetLong(json, "remain_time", 0);
                dataBase.freeSummonNum = JsonUtils.GetInt(json, "call_num", 0);
                // Unlike join and attack, a missing attack count here keeps the current value
                // instead of resetting it to 0.
                dataBase.shellNumEveryDay = JsonUtils.GetInt(json, "attack_num", dataBase.shellNumEveryDay);
                dataBase.shellNum = JsonUtils.GetInt(json, "remain_attack", dataBase.shellNum);
                dataBase.NeedGuide = JsonUtils.GetInt(json, "first", 0);
                break;
            case Classify.join:
                json = JsonUtils.GetJson(json, "data");
                dataBase.joinId = JsonUtils.GetString(json, "dungeon_id", string.Empty);
                dataBase.joinTotalHp = JsonUtils.GetInt(json, "hp", 0);
                dataBase.joinRemainHp = JsonUtils.GetInt(json, "remain_hp", 0);
                dataBase.remainTime = JsonUtils.GetLong(json, "remain_time", 0);
                dataBase.shellNumEveryDay = JsonUtils.GetInt(json, "attack_num", 0);
                dataBase.shellNum = JsonUtils.GetInt(json, "remain_attack", 0);
                dataBase.NeedGuide = JsonUtils.GetInt(json, "first", 0);
                // The damage board is replaced by the server's player_list, in the order the
                // server gives it.
                dataBase.damageList.Clear();
                foreach (JsonData jsonInfo in JsonUtils.GetArray(json, "player_list"))
                {
                    DungeonDamageInfo d = new DungeonDamageInfo();
                    d.uid = JsonUtils.GetString(jsonInfo, "uid", string.Empty);
                    d.name = JsonUtils.GetString(jsonInfo, "name", string.Empty);                    
                    d.damage = JsonUtils.GetInt(jsonInfo, "damage", 0);
                    dataBase.damageList.Add(d);
                }
                break;
            case Classify.attack:
                json = JsonUtils.GetJson(json, "data");
                // Stale-reply guard. If the reply reports more remaining hp than is already known,
                // the whole reply is ignored, so hp never rises mid-fight. Example: a push has
                // lowered joinRemainHp to 300 and this reply says 350, so nothing here is applied.
                if (dataBase.joinRemainHp < JsonUtils.GetInt(json, "remain_hp", 0))
                    break;
                dataBase.joinTotalHp = JsonUtils.GetInt(json, "hp", 0);
                dataBase.joinRemainHp = JsonUtils.GetInt(json, "remain_hp", 0);
                dataBase.shellNumEveryDay = JsonUtils.GetInt(json, "attack_num", 0);
                dataBase.shellNum = JsonUtils.GetInt(json, "remain_attack", 0);
                dataBase.bossStatus = JsonUtils.GetInt(json, "status", 0);
                dataBase.remainWeakTime = JsonUtils.GetInt(json, "weak_time", 0);
                JsonData[] playerInfo = JsonUtils.GetArray(json, "player_list");
                // Resizes damageList to the length of player_list, dropping entries from the front
                // or appending blank ones. The remaining objects are reused and overwritten by
                // index below. Example: 3 local entries and 5 players means two blank entries are
                // added.
                while (dataBase.damageList.Count != playerInfo.Length)
                {
                    if (dataBase.damageList.Count > playerInfo.Length)
                        dataBase.damageList.RemoveAt(0);
                    else
                    {
                        DungeonDamageInfo d = new DungeonDamageInfo();
                        dataBase.damageList.Add(d);
                    }
                }
                for(int i = 0; i < dataBase.damageList.Count; ++i) 
                {
                    dataBase.damageList[i].uid = JsonUtils.GetString(playerInfo[i], "uid", string.Empty);
                    // Only the local player's row is flagged here. Other rows keep whatever flag
                    // the reused entry already had.
                    if (dataBase.damageList[i].uid == Global.userData.uid.ToString())
                        dataBase.damageList[i].hasChange = true;
                    dataBase.damageList[i].name = JsonUtils.GetString(playerInfo[i], "name", string.Empty);
                    dataBase.damageList[i].damage = JsonUtils.GetInt(playerInfo[i], "damage", 0);
                }
				// A dungeon_info block is stored as the dungeon's result. Its Id is taken from
				// joinId, not from the reply.
				JsonData rewardInfo = JsonUtils.GetJson(json, "dungeon_info");
				if (rewardInfo != null && rewardInfo.Count > 0)
				{
					dataBase.DungeonRewardPush.Id = dataBase.joinId;
					dataBase.DungeonRewardPush.myDamage = JsonUtils.GetInt(rewardInfo, "damage", 0);
					dataBase.DungeonRewardPush.myRank = JsonUtils.GetInt(rewardInfo, "rank", 0);
					dataBase.DungeonRewardPush.status = JsonUtils.GetInt(rewardInfo, "status", 0);
					dataBase.DungeonRewardPush.rewardJson = JsonUtils.GetJson(rewardInfo, "reward");
					string siteuid =JsonUtils.GetString(json, "siteuid", string.Empty);
					// Only on that platform, and only when the reply carries a siteuid, a quiet
					// BossDefeat message is sent to that friend.
					if (Global.platform == Platform.Tencent && siteuid != string.Empty)
					{
						FriendsController.GetInstance().TencentFriend.SendQuietMessage("BossDefeat", siteuid, "Dungeon", null);
					}
				}
                break;
            case Classify.friendsScheduleInfo:
                // The friends list is rebuilt on each reply, so old entries never mix with new
                // ones.
                dataBase.friendsInfo.Clear();
                foreach (JsonData jsonInfo in JsonUtils.GetArray(json, "data"))
                {
                    DungeonFriendsInfo info = new DungeonFriendsInfo();
                    info.uid = JsonUtils.GetString(jsonInfo, "uid", string.Empty);
                    info.name = JsonUtils.GetString(jsonInfo, "name", string.Empty);
                    info.id = JsonUtils.GetString(jsonInfo, "dungeon_id", string.Empty);
                    info.fbpic = JsonUtils.GetString(jsonInfo, "fbpic", string.Empty);
                    info.headId = JsonUtils.GetInt(jsonInfo, "cur_pic", 0);
                    info.totalHp = JsonUtils.GetInt(jsonInfo, "hp", 0);
                    info.remainHp = JsonUtils.GetInt(jsonInfo, "remain_hp", 0);
                    info.percent = JsonUtils.GetInt(jsonInfo, "percent", 0);
                    info.status = JsonUtils.GetInt(jsonInfo, "status", 0);
                    info.remainTime = JsonUtils.GetInt(jsonInfo, "remain_time", 0);
                    // The key is read as has_invate exactly as written, and it must match the
                    // reply's spelling.
                    info.hasInvite = JsonUtils.GetInt(jsonInfo, "has_invate", 0);
                    info.hasFight = JsonUtils.GetInt(jsonInfo, "has_fight", 0);
                    dataBase.friendsInfo.Add(info);
                }
                break;
            case Classify.rewardList:
                dataBase.rewardInfo.Clear();
                foreach (JsonData jsonInfo in JsonUtils.GetArray(json, "data"))
                {
                    DungeonRewardInfoItem info = new DungeonRewardInfoItem();
                    info.uid = JsonUtils.GetString(jsonInfo, "uid", string.Empty);
                    info.name = JsonUtils.GetString(jsonInfo, "name", string.Empty);
                    info.damage = JsonUtils.GetInt(jsonInfo, "damage", 0);
                    info.fbpic = JsonUtils.GetString(jsonInfo, "fbpic", string.Empty);
                    info.id = JsonUtils.GetString(jsonInfo, "dungeon_id", string.Empty);
                    info.rewardJson = JsonUtils.GetJson(jsonInfo, "result");
                    dataBase.rewardInfo.Add(info);
                }
				break;
            case Classify.getreward:
                // Stores the raw data block as the claimed rewards, then records one dungeon entry
                // for the daily task counter.
                dataBase.claimReward.rewardJson = JsonUtils.GetJson(json, "data");
				//每日任务
				EventCenter.Invoke("DailyTaskRecord", Utils.Hash("id", "dungeon", "record", 1));
                break;
            case Classify.inviteList:
                dataBase.friendsInviteInfo.Clear();
                foreach (JsonData jsonInfo in JsonUtils.GetArray(json, "data"))
                {
                    DungeonFriendInviteInfoItem info = new DungeonFriendInviteInfoItem();
                    info.uid = JsonUtils.GetString(jsonInfo, "uid", string.Empty);
                    info.name = JsonUtils.GetString(jsonInfo, "name", string.Empty);
                    info.vip = JsonUtils.GetInt(jsonInfo, "vip", 0);
                    info.island = JsonUtils.GetInt(jsonInfo, "planet", 0);
                    info.online = JsonUtils.GetInt(jsonInfo, "online", 0);
                    info.version = JsonUtils.GetInt(jsonInfo, "version", 0);
                    // siteuid is read only on that platform. Elsewhere it stays at its default of
                    // null.
                    if (Global.platform == Platform.Tencent)
                    {
                        info.siteuid = JsonUtils.GetString(jsonInfo, "siteuid", string.Empty);
                    }
                    dataBase.friendsInviteInfo.Add(info);
                }
                break;
            case Classify.inviteFriend:
                // There is no data to parse; callers learn the outcome from requestReturn.
                break;
            case Classify.detail:
                // The damage board is replaced by the list from data.
                dataBase.damageList.Clear();
                foreach (JsonData jsonInfo in JsonUtils.GetArray(json, "data"))
                {
                    DungeonDamageInfo d = new DungeonDamageInfo();
                    d.uid = JsonUtils.GetString(jsonInfo, "uid", string.Empty);
                    d.name = JsonUtils.GetString(jsonInfo, "name", string.Empty);
                    d.damage = JsonUtils.GetInt(jsonInfo, "damage", 0);
                    dataBase.damageList.Add(d);
                }
                break;
        }
    }

    /// <summary>
    /// A coroutine that must be driven by StartCoroutine. join, getreward and detail need
    /// parms["id"] as a string. attack needs parms["hurt"] and parms["hurtType"] as boxed ints.
    /// inviteFriend reads the optional list and all keys but still dereferences parms. Passing null
    /// for any of these kinds throws.
    /// </summary>
    public IEnumerator Request(Classify type, Hashtable parms = null)
    {
        WWWForm form = new WWWForm();
        string urls = string.Empty;
        switch (type)
        {
            case Classify.entrance:
				urls = "dungeon/entrance";
                break;
            case Classify.create:
                urls = "dungeon/create";
                break;
            case Classify.join:
                urls = "dungeon/join";
                form.AddField("dungeon_id", (string)parms["id"]);
                break;
            case Classify.attack:
                urls = "dungeon/attack";
                // The sign field is the MD5 of data, then joinId, then a fixed suffix, in that
                // order. Changing the order of the concatenation changes the signature.
                string data = AttackDataEncryption((int)parms["hurt"], (int)parms["hurtType"]);
                // attack targets joinId, so a create or join must have succeeded before it.
                form.AddField("dungeon_id", dataBase.joinId);
                form.AddField("data", data);
                form.AddField("sign", Utils.StringToMD5(data + dataBase.joinId + "SIGN_SALT_PLACEHOLDER"));
                break;
            case Classify.friendsScheduleInfo:
                urls = "dungeon/friends";
                break;
            case Classify.rewardList:
                urls = "dungeon/rewards";
                break;
            case Classify.getreward:
                urls = "dungeon/reward";
                form.AddField("dungeon_id", (string)parms["id"]);
                break;
            case Classify.inviteList:
                urls = "dungeon/inviteList";
                form.AddField("dungeon_id", dataBase.joinId);
                break;
            case Classify.inviteFriend:
                urls = "dungeon/invite";
                form.AddField("list", parms.ContainsKey("list") ? (string)parms["list"] : string.Empty);
                form.AddField("all", parms.ContainsKey("all") ? (string)parms["all"] : string.Empty);
                break;
            case Classify.detail:
                urls = "dungeon/detail";
                form.AddField("dungeon_id", (string)parms["id"]);
                break;
        }
        // Remove followed by Add resets both entries for this kind. A newer request of the same
        // kind overwrites the state of an earlier one. int.MinValue marks the request as pending.
        isRequesting.Remove(type);
        requestReturn.Remove(type);
        isRequesting.Add(type, true);
        requestReturn.Add(type, int.MinValue);
        HTTPOperation request = HTTP.Submit(urls, form);
        yield return request;
        // Parse runs after this with no yield in between. So once other code sees false, the
        // parsed data for a successful reply is already stored.
        isRequesting[type] = false;
        JsonData json = request.GetJsonData();
        // A missing ret stays int.MinValue, which by value alone looks the same as pending. Only
        // ret 0 leads to parsing.
        int ret = JsonUtils.GetInt(json, "ret", int.MinValue);
        requestReturn.Remove(type);
        requestReturn.Add(type, ret);
        if (ret == 0)
        {
            Parse(type, json);
        }
    }

    public bool IsRequesting(Classify type)
    {
        // Reports false for kinds that were never requested.
        bool v = false;
        if (!isRequesting.TryGetValue(type, out v))
        {
            v = false;
        }
        return v;
    }

    public int GetRequestReturn(Classify type)
    {
        // Returns int.MinValue for kinds never requested, still pending, or answered without a ret
        // field.
        int v;
        if (!requestReturn.TryGetValue(type, out v))
        {
            v = int.MinValue;
        }
        return v;
    }

    /// <summary>
    /// Dispatches server pushes on their type field; unknown types are ignored.
    /// </summary>
    public void ParseWebsocket(JsonData json)
    {
        switch (JsonUtils.GetString(json, "type", string.Empty)) 
        {
            case "attack":
                // Drops pushes for another dungeon, and pushes whose remaining hp (key ramain_hp)
                // is not lower than the known joinRemainHp. This keeps out-of-order pushes from
                // raising hp.
                if (JsonUtils.GetString(json, "dungeon_id", string.Empty) != dataBase.joinId ||
                    JsonUtils.GetInt(json, "ramain_hp", 0) >= dataBase.joinRemainHp) break;
                // Inside an active battle the push updates joinRemainHp; outside one it updates
                // remainHp instead.
                if (UIDungeonBattle.mInstance != null && UIDungeonBattle.mInstance.inBattle)
                {
                    dataBase.joinRemainHp = JsonUtils.GetInt(json, "ramain_hp", 0);
                }
                else
                {
                    dataBase.remainHp = JsonUtils.GetInt(json, "ramain_hp", 0);
                }
                dataBase.bossStatus = JsonUtils.GetInt(json, "status", 0);
                dataBase.remainWeakTime = JsonUtils.GetInt(json, "weak_time", 0);
                int hurt = JsonUtils.GetInt(json, "damage", 0);
                bool needAdd = true;
                // Adds the pushed damage to every row with the sender's uid. needAdd stays true
                // only when no row matched, and then a new row is appended.
                foreach (DungeonDamageInfo damageInfo in dataBase.damageList)
                {
                    if (damageInfo.uid == JsonUtils.GetString(json, "uid", string.Empty))
                    {
                        damageInfo.damage += hurt;
                        damageInfo.hasChange = true;
                        needAdd = false;
                    }
                }
                if (needAdd)
                {
                    DungeonDamageInfo d = new DungeonDamageInfo();
                    d.uid = JsonUtils.GetString(json, "uid", string.Empty);
                    d.damage = JsonUtils.GetInt(json, "damage", 0);
                    d.name = JsonUtils.GetString(json, "name", string.Empty);
                    d.hasChange = true;
                    dataBase.damageList.Add(d);
                }
                // Bubble sort, highest damage first. Each pass swaps out-of-order neighbours and
                // counts the pairs already in order, and the loop stops when all Count-1 pairs are
                // in order. Example: 10, 30, 20 becomes 30, 20, 10 after one pass, and the next
                // pass counts 2 of 2. Ties count as in order. The list holds at least one row
                // here, so a single row ends on the first pass.
                while (true)
                {
                    int times = 0;
                    for (int i = 0; i < dataBase.damageList.Count - 1; ++i)
                    {
                        if (dataBase.damageList[i].damage < dataBase.damageList[i + 1].damage)
                        {
                            DungeonDamageInfo temp = dataBase.damageList[i + 1];
                            dataBase.damageList[i + 1] = dataBase.damageList[i];
                            dataBase.damageList[i] = temp;
                        } else
                            times++;
                    }
                    if (times == dataBase.damageList.Count - 1) break;
                }
                // Listeners receive only the damage amount from this push.
                EventCenter.Invoke("DungeonFriendAttack", hurt);
                break;
            case "over":
                // Fills the result from the push, replacing any result stored earlier by entrance
                // or attack.
                dataBase.DungeonRewardPush.Id = JsonUtils.GetString(json, "dungeon_id", string.Empty);
                dataBase.DungeonRewardPush.myRank = JsonUtils.GetInt(json, "rank", 0);
                dataBase.DungeonRewardPush.status = JsonUtils.GetInt(json, "status", 0);
                dataBase.DungeonRewardPush.myDamage = JsonUtils.GetInt(json, "damage", 0);
                dataBase.DungeonRewardPush.rewardJson = JsonUtils.GetJson(json, "reward");
                break;
        }
    }

    /// <summary>
    /// Builds the attack payload: the digit 1, hurt padded to at least 4 digits, hurtMultiple
    /// padded to at least 2, then NewDays.LocalTimeStamp, all passed through Replace. PadLeft never
    /// truncates, so a hurt of 12345 gives a five-digit field and shifts everything after it.
    /// Example: hurt 25 and multiple 3 give 1002503 before the timestamp, which Replace turns into
    /// 4336239.
    /// </summary>
    private string AttackDataEncryption(int hurt, int hurtMultiple)
    {
        int type = 1;
        string data = type + hurt.ToString().PadLeft(4, '0') + hurtMultiple.ToString().PadLeft(2, '0') + NewDays.LocalTimeStamp;
        data = Replace(data);
        return data;
    }

    /// <summary>
    /// Swaps each digit in place using the fixed table below, so a digit-only string keeps its
    /// length. For example, 0 becomes 3 and 7 becomes 0.
    /// </summary>
    private string Replace(string data)
    {
        string temp = data;
        for (int i = 0; i < data.Length; ++i )
        {
            string s = temp.Substring(i, 1);
            temp = temp.Remove(i, 1);
            switch (s)
            {
                case "0":
                    temp = temp.Insert(i, "3");
                    break;
                case "1":
                    temp = temp.Insert(i, "4");
                    break;
                case "2":
                    temp = temp.Insert(i, "6");
                    break;
                case "3":
                    temp = temp.Insert(i, "9");
                    break;
                case "4":
                    temp = temp.Insert(i, "7");
                    break;
                case "5":
                    temp = temp.Insert(i, "2");
                    break;
                case "6":
                    temp = temp.Insert(i, "1");
                    break;
                case "7":
                    temp = temp.Insert(i, "0");
                    break;
                case "8":
                    temp = temp.Insert(i, "5");
                    break;
                case "9":
                    temp = temp.Insert(i, "8");
                    break;
            }
        }
        return temp;
    }

	/// <summary>
	/// Reads reward_tips: two damage thresholds (minDamage and mDamage) and a list of rewards whose
	/// tili key is stored as energy. The previous item list is cleared first.
	/// </summary>
	private void ParseRuleData(JsonData json)
	{
		JsonData[] rewardItems = JsonUtils.GetArray(json, "reward");
		dataBase.DungeonRewardRules.minDamageCanGetReward = JsonUtils.GetInt(json, "minDamage", 0);
		dataBase.DungeonRewardRules.minDamageCanGetMoreReward = JsonUtils.GetInt(json, "mDamage", 0);
		dataBase.DungeonRewardRules.rewardItemList.Clear();
		for (int i = 0; i < rewardItems.Length; i++)
		{
			DungeonRewardRulesItem item = new DungeonRewardRulesItem();
			item.money = JsonUtils.GetInt(rewardItems[i], "money", 0);
			item.energy = JsonUtils.GetInt(rewardItems[i], "tili", 0);
			dataBase.DungeonRewardRules.rewardItemList.Add(item);
		}
	}
}

/// <summary>
/// Shared store. The join fields describe the dungeon being fought and are set by create, join,
/// attack and pushes. totalHp and remainHp describe the player's own dungeon and come from
/// entrance, with remainHp also set by pushes outside battle. id is set by entrance and create.
/// </summary>
public class DungeonDataBase {
    public int NeedGuide = 0;
    public int totalHp = 0;
    public int remainHp = 0;
    public int joinTotalHp = 0;
    public int joinRemainHp = 0;
    public int shellNumEveryDay = 0;
    public int freeSummonNum = 0;
    public int freeSummonEveryDay = 0;
    public long freeSummonGetTimeRemain = 0;
    public int summonConsume = 0;
    public int bossStatus = 0;
    public int hasReward = 0;
    public bool hasInvite = false;
    public long expireTime = 0;
    public long remainTime = 0;
    public long remainWeakTime = 0;
    public string id = string.Empty;
    public string joinId = string.Empty;
    public DungeonRewardRules DungeonRewardRules = new DungeonRewardRules();
    public DungeonRewardPushInfo DungeonRewardPush = new DungeonRewardPushInfo();
    public DungeonEnterAttackInfo attackInfo = new DungeonEnterAttackInfo();
    public DungeonGetReward claimReward = new DungeonGetReward();
    public List<DungeonDamageInfo> damageList = new List<DungeonDamageInfo>();
    public List<DungeonFriendsInfo> friendsInfo = new List<DungeonFriendsInfo>();
    public List<DungeonRewardInfoItem> rewardInfo = new List<DungeonRewardInfoItem>();
    public List<DungeonFriendInviteInfoItem> friendsInviteInfo = new List<DungeonFriendInviteInfoItem>();

    /// <summary>
    /// Backed by Global.userData rather than by this object, so replacing dataBase does not reset
    /// it.
    /// </summary>
    public int shellNum
    {
        get
        {
            return Global.userData.shell;
        }
        set
        {
            Global.userData.shell = value;
        }
    }

    /// <summary>
    /// Like shellNum, this reads and writes Global.userData.
    /// </summary>
    public int summonNum
    {
        get
        {
            return Global.userData.summon;
        }
        set
        {
            Global.userData.summon = value;
        }
    }
}

/// <summary>
/// Attack tuning read from attack_info on entrance. maxPerfect comes from the key perfect, and
/// attackNumToRage from the key attack_num.
/// </summary>
public class DungeonEnterAttackInfo
{
    public int minPerfect;
    public int maxPerfect;
    public int min;
    public int max;
    public int rageTime;
    public int perfectNumToRage;
    public int attackNumToRage;
}

/// <summary>
/// Result of a finished dungeon, filled by entrance, attack or the over push; whichever writes last
/// wins.
/// </summary>
public class DungeonRewardPushInfo
{
    public string Id;
    public int myDamage;
    public int myRank;
    public int status;
    public JsonData rewardJson;
}

/// <summary>
/// One row of the damage board. hasChange is set for the local player's row in attack replies and
/// for any row touched by a push.
/// </summary>
public class DungeonDamageInfo
{
    public string uid;
    public string name;
    public int damage;
    public bool hasChange;
}

public class DungeonFriendsInfo
{
    public string id;
    public string uid;
    public string name;
    public string fbpic;
    public int headId;
    public int totalHp;
    public int remainHp;
    public int percent;
    public int status;
    public int remainTime;
    public int hasInvite;
    public int hasFight;
}

/// <summary>
/// One entry per past dungeon from the rewards reply; rewardJson comes from the key result.
/// </summary>
public class DungeonRewardInfoItem
{
    public string id;
    public string uid;
    public string name;
    public string fbpic;
    public int damage;
    public JsonData rewardJson;
}

public class DungeonGetReward
{
    public JsonData rewardJson;
}

/// <summary>
/// siteuid is filled only on one platform and stays null elsewhere.
/// </summary>
public class DungeonFriendInviteInfoItem
{
    public string uid;
    public string name;
    public int vip;
    public int online;
    public int version;
    public int island;
    public string siteuid;
}

public class DungeonRewardRules
{
    public int minDamageCanGetReward;
    public int minDamageCanGetMoreReward;
    public List<DungeonRewardRulesItem> rewardItemList = new List<DungeonRewardRulesItem>();
}

public class DungeonRewardRulesItem
{
    public int money;
    public int energy;
}
