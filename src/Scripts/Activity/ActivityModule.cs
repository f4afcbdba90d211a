/*
 * Holds the server's activity list ("ACT_LIST") and extension list ("EXT_LIST") keyed by id in a
 * lazily created singleton. `LoadDatas` retries the fetch each second until it succeeds, then
 * `SetDatas` parses both lists and runs id-specific setup for known entries. "ActivitiesUpdate"
 * events, raised by models such as `InviteModel` and `FirstPayModel`, are routed by id to update
 * done, notice and show state. "Logout" removes the listeners and clears the singleton.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;

public class ActivityModule {
	private static ActivityModule instance;

	public Dictionary<string, ActData> actDatas;
	public Dictionary<string, ExtData> extDatas;


	static Dictionary<string, int> ajc;
	static Dictionary<string, int> ajd;
	

	private ActivityModule(){
		instance = this;
		EventCenter.AddListener("Logout", OnLogout);
		EventCenter.AddListener("ActivitiesUpdate", OnNumUpdate);
	}

	public static ActivityModule mInstance{
		get{
			if(instance == null){
				new ActivityModule();
			}
			return instance;
		}
	}

	~ActivityModule () {
		EventCenter.RemoveListener("Logout", OnLogout);
		EventCenter.RemoveListener("ActivitiesUpdate", OnNumUpdate);
	}

	private void OnLogout (object obj) {
		EventCenter.RemoveListener("Logout", OnLogout);
		EventCenter.RemoveListener("ActivitiesUpdate", OnNumUpdate);
		EventCenter.RemoveListener("NewIsland", OnNewIslandEvnt);
		instance = null;
	}


    /// <summary>
    /// True once either dictionary has been parsed, even if the other list was empty.
    /// </summary>
    public static bool isDataBack
    {
        get
        {
            if (mInstance.actDatas==null && mInstance.extDatas ==null)
            {
                return false;
            }
            return true;
        }
    }

    /// <summary>
    /// Loops until a reply with "ret" 0 arrives, waiting one second after each null or failed
    /// reply.
    /// </summary>
    public static IEnumerator LoadDatas(){
        JsonData json;

        while (true) {
            HTTPOperation operation = HTTP.Submit("action/get/");
            yield return operation;

            json = operation.GetJsonData();

            if(json != null) {
                if( JsonUtils.GetInt(json, "ret", int.MinValue) == 0){
                    break;
                }
            }
            yield return new WaitForSeconds(1f);
        }

        mInstance.SetDatas(json);
    }

    public static bool HaveActivity(string id)
    {
        if (!isDataBack)
        {
            return false;
        }

        if (mInstance.actDatas != null && mInstance.actDatas.ContainsKey(id))
        {
            return true;
        }

        if (mInstance.extDatas != null && mInstance.extDatas.ContainsKey(id))
        {
            return true;
        }

        return false;
    }

	private void SetDatas(JsonData json){
		ParseAct(JsonUtils.GetArray(json, "ACT_LIST"));
		if(actDatas != null){
			foreach(ActData data in actDatas.Values){
				PreProcessAct(data);
			}
		}
		ParseExt(JsonUtils.GetArray(json, "EXT_LIST"));
	}

	/// <summary>
	/// An empty or missing list leaves `actDatas` untouched. A repeated id keeps the last entry.
	/// </summary>
	private void ParseAct(JsonData[] actList){
		if(actList == null || actList.Length == 0){
			Debug.LogError("No activity.");
			return;
		}
		int n = actList.Length;

		actDatas = new Dictionary<string, ActData>();
		ActData data;
		for(int i=0; i<n; i++){
			data = new ActData(actList[i]);
			actDatas[data.id] = data;
		}
	}

	/// <summary>
	/// Runs only over parsed activities, so these setups happen only for ids the server sent.
	/// </summary>
	private void PreProcessAct(ActData data){
		switch(data.id){
		case "firstPay":
			FirstPayModel.canShow = true;
			data.isShow = false;
			// "firstPay" stays hidden unless a stored first-pay record exists and `needShow`
			// passes. Its countdown then starts from `timeOver` minus the current local timestamp.
			if (UIFirstPay.model.HaveKey() &&  UIFirstPay.model.needShow)
			{
				data.isShow = true;
				data.notice = true;
				
				UIFirstPay.model.time = (int)(FirstPayModel.timeOver - NewDays.LocalTimeStamp);
				CoroutineProxy.Start(UIFirstPay.model.TimeCount());
			}
			break;
		case "pic":
			
			UIPuzzle.mPuzzleData = new PuzzleData();
			CoroutineProxy.Start(UIPuzzle.mPuzzleData.Request());
			break;
		case "callBack"://onBackBonus
			// The "callBack" entry is shown only to non-guest players.
			if(Global.isGuest == false){
				data.isShow = true;
			}else{
				data.isShow = false;
			}
			break;
		case "dailyTask"://DailyTask
			DailyTaskModule.LoadDatas();
			break;

		case "olTime": //Online
			OnlineData.Init();
			break;
		default:
			break;
		}
	}

	private void ParseExt(JsonData[] extList){
		if(extList == null || extList.Length == 0){
			Debug.LogError("No Ext.");
			return;
		}
		int n = extList.Length;
		
		extDatas = new Dictionary<string, ExtData>();
		ExtData data;
		for(int i=0; i<n; i++){
			data = new ExtData(extList[i]);
			extDatas[data.id] = data;
			PreProcessExt(data);
		}
	}

	private void PreProcessExt(ExtData data){
		switch(data.id){
		case "chat":
			CoroutineProxy.Start(UIChatTip.Initialize());
			MyChatMgr.instance.YIMLogin();
			break;
		case "dungeon":
			break;
		case "christmas":
			UIPuzzleSanta.beClaim = !data.notice;
			break;
		}
		// Added for each parsed extension, not once per load.
		EventCenter.AddListener("NewIsland", OnNewIslandEvnt);
	}

	/// <summary>
	/// Expects a `Hashtable` with an "id"; other keys are optional. The same id may update both an
	/// activity and an extension.
	/// </summary>
	private void OnNumUpdate(object obj){
		Hashtable hash = (Hashtable)obj;
		if(!hash.ContainsKey("id")){
			return;
		}
		string id = (string)hash["id"];
		if(actDatas != null && actDatas.ContainsKey(id)){
			UpdateActData(actDatas[id], hash);
		}
		if(extDatas != null && extDatas.ContainsKey(id)){
			UpdateExtData(extDatas[id], hash);
		}
	}

	private void UpdateActData(ActData data, Hashtable ht){
		if(ht.ContainsKey("done")){
			data.isDone = (bool)ht["done"];
		}
		if(ht.ContainsKey("notice")){
			data.notice = (bool)ht["notice"];
		}
		// A "show" of "firstPay" makes the button visible with a remaining time of `timeOver`
		// minus now. It then refreshes every `ActButton` under the activity center, inactive ones
		// included.
		if(ht.ContainsKey("show") && ((string)ht["show"]).Equals("firstPay") ){
			data.isShow = true;
			data.needShowRemain = true;
			data.remain = (int)(FirstPayModel.timeOver - NewDays.LocalTimeStamp);
			data.backTime = DateTime.Now;
			var btnArr= ActivityCenter.mInstance.GetComponentsInChildren<ActButton>(true);
			foreach(ActButton btn in btnArr){
				btn.updateData();
			}
		}
	}

	private void UpdateExtData(ExtData data, Hashtable ht){
		if(ht.ContainsKey("notice")){
			data.notice = (bool)ht["notice"];
		}
	}

	/// <summary>
	/// Raises a notice for each extension whose "open" matches the current island and whose "flick"
	/// is 1; the event comes back through `OnNumUpdate`.
	/// </summary>
	private void OnNewIslandEvnt(object obj)
	{
		foreach (string key in extDatas.Keys)
		{
			if ((extDatas[key].open == Global.islandData.islandId)&& (extDatas[key].flick == 1))
			{
				EventCenter.Invoke("ActivitiesUpdate", Utils.Hash("id", extDatas[key].id,"notice", true));
			}
		}
	}
}
