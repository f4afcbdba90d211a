/*
 * Holds a player's attack, steal and defence counters and money totals, filled by Parse from a
 * JSON object whose keys differ from the field names. For example, attack_total goes to fireTimes
 * and stealed_total goes to StoledTimes.
 */
using UnityEngine;

public struct StatisticsData {

	public int damageTimes;
	public int destroyTimes;
	public int fireTimes;
	public long fireGet;
	public int stealSucTimes;
	public int stealFailTimes;
	public int stealTimes;

	public long stealGet;

	public int damagedTimes;
	public int destroyedTimes;
	public int defensedTimes;

	public int StoledTimes;

	public void Parse(LitJson.JsonData json)
	{
		// On null JSON the fields keep their previous values; being a struct, Parse only changes
		// the copy it is called on.
		if (json == null) {
			Debug.Log("[StatisticsData] Json is null");
			return;
		}
		fireTimes = JsonUtils.GetInt (json, "attack_total");
		damageTimes = JsonUtils.GetInt (json, "attack_damage");
		destroyTimes = JsonUtils.GetInt (json, "attack_destroy");
		fireGet = JsonUtils.GetLong (json, "attack_money");
		stealTimes = JsonUtils.GetInt (json, "steal_total");
		stealSucTimes = JsonUtils.GetInt (json, "steal_succ");
		stealFailTimes = JsonUtils.GetInt (json, "steal_fail");
		stealGet = JsonUtils.GetLong (json, "steal_money");
		defensedTimes = JsonUtils.GetInt (json, "attacked_defense");
		damagedTimes = JsonUtils.GetInt (json, "attacked_damage");
		destroyedTimes = JsonUtils.GetInt (json, "attacked_destroy");
		StoledTimes = JsonUtils.GetInt (json, "stealed_total");
	}
}
