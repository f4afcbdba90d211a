/*
 * Fetches daily bonus data from dailybonus/get/ and stores the reward count, the rewarded flag and
 * one entry per reward. An overlapping ReqeustData call waits for the running request instead of
 * sending another. canReward is true after a successful load until rewarded is set.
 */
using UnityEngine;
using System.Collections;
using LitJson;

public class DailyBonusModel {

	public Hashtable[] datas;

	public int rewardCount = 0;
	public bool rewarded = false;

    public bool requesting;

	public IEnumerator ReqeustData() {
        if (requesting) {
            while (requesting) {
                yield return 0;
            }
            yield break;
        }

        requesting = true;
		// datas is cleared first, so canReward stays false while the request runs and after it
		// fails.
		datas = null;
		HTTPOperation operation = HTTP.Submit("dailybonus/get/");
		yield return operation;
		JsonData json = operation.GetJsonData();
		// Only ret equal to 0 counts as success. A missing ret reads as int.MinValue and fails.
		if(JsonUtils.GetInt(json, "ret", int.MinValue) == 0){
			json = JsonUtils.GetJson(json, "data");
			
			rewardCount = JsonUtils.GetInt(json, "count", 0);
			rewarded = JsonUtils.GetInt(json, "isReward", 0) > 0;

			JsonData[] rewardList = JsonUtils.GetArray(json, "rewardList");
			datas = new Hashtable[rewardList.Length];
			for(int i = 0; i < datas.Length; i ++){
                // An array entry leaves its slot null. Otherwise only the first key is used, so
                // {"gold":{"num":5,"img":"a"}} becomes gold mapped to num 5 and img a.
                if (rewardList[i].IsArray)
                    continue;

                foreach (string key in rewardList[i].Keys) {
                    datas[i] = Utils.Hash(key, Utils.Hash(
                        "num", JsonUtils.GetLong(rewardList[i][key], "num", 0L),
                        "img", JsonUtils.GetString(rewardList[i][key], "img", string.Empty)
                    ));
                    break;
                }
			}

			UpdateNotice();	
        }
        requesting = false;
    }

	public void UpdateNotice() {
		// UpdateNoticeNum always fires, while ActivitiesUpdate fires only when
		// ActivityCenter.mInstance exists.
		EventCenter.Invoke("UpdateNoticeNum", null);
		if (ActivityCenter.mInstance != null) {
			EventCenter.Invoke("ActivitiesUpdate", Utils.Hash(
				"id", "loginReward",
				"done", !canReward,
				"notice", canReward
			));
		}
	}

	public bool canReward {
		get {
			return datas != null && !rewarded;
		}
	}
}
