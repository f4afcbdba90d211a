/*
 * Fetches, holds and updates the client state for recalling inactive friends: who can be recalled,
 * the recall and return rewards, the three milestone steps and the daily limits. GetFriendsData
 * starts the _RequestData coroutine, which parses the server reply into the shared static data and
 * then hands it to the stored callback. ReCall and ReCallReward are coroutines that the caller
 * must start, and both write back into that same static data, so ReCallReward needs a completed
 * GetFriendsData to find recallRewards. SetRecallStatus turns the step states into the red points
 * on the recall entry button.
 */
using System;
using System.Collections;
using UnityEngine;
using LitJson;
using UnityEngine.Events;

public class RecallFriendsData
{
    /// <summary>
    /// Creates the list empty so that notRecallCount and UpdateData work before any reply has
    /// arrived.
    /// </summary>
    public RecallFriendsData()
    {
        notInvitedList = new System.Collections.ArrayList();
    }
    
    public static bool isNoTiliTrigger;

    private static bool _hasOpened;
	public static bool HasOpened{
		get{
			return _hasOpened;
		}
		set{
			 _hasOpened = value;
		}
	}

    /// <summary>
    /// Callback from the latest GetFriendsData call; it is cleared once a successful reply has been
    /// delivered to it.
    /// </summary>
    private UnityAction<RecallData> getDataCallback;

    /// <summary>
    /// Set while _RequestData runs so that repeated GetFriendsData calls do not start a second
    /// request; it is reset when the coroutine ends, whether ret was 0 or not.
    /// </summary>
    private bool requesting;

    /// <summary>
    /// Shared by every instance and read directly by the UI, such as UIRecallDetail; each
    /// GetFriendsData call replaces it with a new object.
    /// </summary>
    public static RecallData data = null;
    //新设置值防止更改源数据
    private System.Collections.ArrayList notInvitedList;

    public void GetFriendsData(UnityAction<RecallData> callback)
    {
        // Replaced even for guests and even while a request is already running.
        data = new RecallData();
        if (!Global.isGuest)
        {
            // Stored before the request check, so a call made while a request runs replaces the
            // callback that will receive the pending reply.
            this.getDataCallback = callback;

            if (!requesting)
            {
                notInvitedList = new System.Collections.ArrayList();
                data.friendsList=new System.Collections.ArrayList();
                requesting = true;
                CoroutineProxy.Start(_RequestData());
                Debug.Log("[CallBackFriendsData] RequestData");
            }  
        }
        else
        {
            // Guests get an empty RecallData at once and no request is sent; this object is
            // separate from the static data.
            callback(new RecallData());
        }
      
    }

    /// <summary>
    /// Runs through CoroutineProxy, and the yield waits for the HTTP reply. A ret of 0 marks
    /// success; any other value, including a missing ret read as int.MinValue, only logs the code,
    /// and the callback is not called.
    /// </summary>
    private IEnumerator _RequestData()
    {
        HTTPOperation operation = HTTP.Submit("callBackAction/getcallBackList", null);
        yield return operation;

        JsonData json = operation.GetJsonData();
        
        //把好友还没有召回的信息保存到friendsList的hashtable
        JsonData jsonTemp = null;

        if (JsonUtils.GetInt(json,"ret", int.MinValue) == 0)
        {
            // Only 1 gives true; any other value, including a missing field read as 0, gives
            // false.
            int isCallJS = JsonUtils.GetInt(json, "isCall", 0);
            if (isCallJS == 1)
            {
                data.isCall = true;
            }else{
                data.isCall = false;
            }

            //可以召回的好友列表
            
            JsonData friendsJS = JsonUtils.GetJson(json, "friend");
            JsonData[] friendsArray = JsonUtils.ToArray(friendsJS);

            data.friendsList.Clear();
            
            if (friendsArray!=null && friendsArray.Length>0)
            {
                int nArray = friendsArray.Length;

                // Walks the array from the end, so both lists hold the friends in reverse server
                // order: with three entries the indices taken are 2, 1 and then 0.
                for (int i = nArray; i > 0; i--)
                {
                    // Each friend becomes a Hashtable of uid, name and siteuid, with empty strings
                    // for missing fields, while the raw JSON goes to notInvitedList for
                    // UpdateData.
                    Hashtable ht = new Hashtable();
                    jsonTemp = friendsArray[i-1];
                    string uid = JsonUtils.GetString(jsonTemp, "uid", System.String.Empty);
                    ht["uid"] = uid;

                    string name = JsonUtils.GetString(jsonTemp, "name", System.String.Empty);
                    ht["name"] = name;

                    string siteuid = JsonUtils.GetString(jsonTemp, "siteuid", System.String.Empty);
                    ht["siteuid"] = siteuid;

                    data.friendsList.Add(ht);
                    this.notInvitedList.Add(jsonTemp);
                }
                
            }

            JsonData rewardJS = JsonUtils.GetJson(json, "reward");
            if(rewardJS!=null)
            {
               
                jsonTemp = JsonUtils.GetJson(rewardJS, "callR");
                // Each reward is 0 when its object is missing but int.MinValue when the object
                // exists without tili; with no reward object at all, both keep RecallData's own
                // values.
                data.callReward = 0;
                if (jsonTemp != null)
                {
                    data.callReward = JsonUtils.GetInt(jsonTemp, "tili", int.MinValue);
                }

                jsonTemp = JsonUtils.GetJson(rewardJS, "backR");
                data.backReward =0;
                if (jsonTemp != null)
                {
                    data.backReward = JsonUtils.GetInt(jsonTemp, "tili", int.MinValue);
                }
            }

            JsonData callRewardJS = JsonUtils.GetJson(json, "callReward");
            if (callRewardJS != null)
            {
                // succCallCount and round feed recalledCount.
                data.succCallCount = JsonUtils.GetInt(callRewardJS, "succCallCount", int.MinValue);

                data.round = JsonUtils.GetInt(callRewardJS, "round", 0);
                // There are always three steps, and step1 to step3 give each one's canReward, 0
                // when missing. The code below treats 1 as a step that can be claimed and 2 as a
                // claimed step.
                data.recallRewards = new RecallReward[3];
                data.recallRewards[0] = new RecallReward();
                data.recallRewards[1] = new RecallReward();
                data.recallRewards[2] = new RecallReward();

                data.recallRewards[0].canReward = JsonUtils.GetInt(callRewardJS, "step1", 0);
                data.recallRewards[1].canReward = JsonUtils.GetInt(callRewardJS, "step2", 0);
                data.recallRewards[2].canReward = JsonUtils.GetInt(callRewardJS, "step3", 0);

                 JsonData rewards = JsonUtils.GetJson(callRewardJS, "rewards");
                JsonData[] rewardArray = JsonUtils.ToArray(rewards);

                // Reward items are built only when exactly three reward objects arrive; otherwise
                // objects is left unset on every step.
                if (rewardArray != null && rewardArray.Length == 3)
                {
                    for (int i = 0; i < 3; i++)
                    {
                        data.recallRewards[i].objects = new System.Collections.ArrayList();
                        
                        // Missing fields read as int.MinValue and only counts above zero become
                        // items, so a step with tili 5 and fish 0 lists a single tili item.
                        int tili = JsonUtils.GetInt(rewardArray[i], "tili", int.MinValue);
                        int fish = JsonUtils.GetInt(rewardArray[i], "fish", int.MinValue);
                        int heart = JsonUtils.GetInt(rewardArray[i], "heart", int.MinValue);
                        int vip = JsonUtils.GetInt(rewardArray[i], "vip", int.MinValue);
                        int money = JsonUtils.GetInt(rewardArray[i], "money", int.MinValue);
                        int tongjiling = JsonUtils.GetInt(rewardArray[i], "tongjiling", int.MinValue);
                        int speaker = JsonUtils.GetInt(rewardArray[i], "speaker", int.MinValue);
                        
                        if (tili > 0)
                        {
                            RecallRewardItem type = new RecallRewardItem();
                            type.type = "tili";
                            type.number = tili;
                            data.recallRewards[i].objects.Add(type);
                            
                        }
                        
                        if (fish > 0)
                        {
                            RecallRewardItem type = new RecallRewardItem();
                            type.type = "fish";
                            type.number = fish;
                            data.recallRewards[i].objects.Add(type);
                            
                        }
                        
                        if (heart > 0)
                        {
                            RecallRewardItem type = new RecallRewardItem();
                            type.type = "heart";
                            type.number = heart;
                            data.recallRewards[i].objects.Add(type);
                        }
                        
                        if (vip > 0)
                        {
                            RecallRewardItem type = new RecallRewardItem();
                            type.type = "vip";
                            type.number = vip;
                            data.recallRewards[i].objects.Add(type);
                        }
                        
                        if (money > 0)
                        {
                            RecallRewardItem type = new RecallRewardItem();
                            type.type = "money";
                            type.number = money;
                            data.recallRewards[i].objects.Add(type);
                        }
                        
                        if (tongjiling > 0)
                        {
                            RecallRewardItem type = new RecallRewardItem();
                            type.type = "tongjiling";
                            type.number = tongjiling;
                            data.recallRewards[i].objects.Add(type);
                        }
                        
                        if (speaker > 0)
                        {
                            RecallRewardItem type = new RecallRewardItem();
                            type.type = "speaker";
                            type.number = speaker;
                            data.recallRewards[i].objects.Add(type);
                        }
                    }
                }
            }

            // These limit numbers fill UIRecallDetail's tip lines; each one is 0 when missing.
            JsonData js_limite = JsonUtils.GetJson(json, "limit");
            if (js_limite != null)
            {
                data.day = JsonUtils.GetInt(js_limite, "day", 0);
                data.len = JsonUtils.GetInt(js_limite, "len", 0);
                data.max = JsonUtils.GetInt(js_limite, "max", 0);
                data.build = JsonUtils.GetInt(js_limite, "build", 0);
            }

           

            // The callback runs before requesting is cleared below.
            getDataCallback(data);
            this.getDataCallback = null;
        }
        else
        {
           int a = JsonUtils.GetInt(json,"ret", int.MinValue);
			Debug.LogError("获取可召回好友数据失败:" + JsonUtils.GetInt(json,"ret", int.MinValue));
        }
        requesting = false;
		
    }

    /// <summary>
    /// Sends the chosen friend uids, and isSendAll 1 marks a recall of everyone. The loading
    /// indicator stays on for the whole round trip. recallBack runs only when ret is 0, with true
    /// for a send-all and the same uid string.
    /// </summary>
    public IEnumerator ReCall(string str_uids, int isSendAll,UnityAction<bool,string> recallBack)
    {
        Global.loadingActive = true;

        WWWForm form = new WWWForm();
        form.AddField("fuid", str_uids);
        form.AddField("isSendAll", isSendAll);

        HTTPOperation operation = HTTP.Submit("callBackAction/callBack", form);
        yield return operation;

        JsonData json = operation.GetJsonData();

        if (JsonUtils.GetInt(json, "ret",int.MinValue) == 0)
        {
            // Only a send-all updates the player's properties, marks clickedRecallBtn, refreshes
            // the red points and records the daily task.
            if (isSendAll == 1)
            {
                JsonData js_data = JsonUtils.GetJson(json, "data");
                if (js_data != null)
                {
                    //获取玩家祖传属性（体力，vip...）
                    UserProperty.Update(js_data);

                    data.clickedRecallBtn = true;
                    SetRecallStatus(data.clickedRecallBtn);
                }
                EventCenter.Invoke("DailyTaskRecord", Utils.Hash("id", "friend_call", "record", 1));
            }
            else
            {
                Debug.Log("[RecallFriendsData] CallBack :不是一键召回");
            }

            recallBack(isSendAll == 1 ? true : false, str_uids);
        }
        else
        {
            int a = JsonUtils.GetInt(json, "ret", int.MinValue);
            // A ret of -2 and any other error both end in NetUtils.BadNetwork; they differ only in
            // the logged text.
            if (a == -2)
            {
                Debug.LogError("召回好友失败: 今天已经领取过了" + JsonUtils.GetInt(json, "ret", int.MinValue));
                NetUtils.BadNetwork();
            }
            else
            {
                Debug.LogError("召回好友失败:" + JsonUtils.GetInt(json, "ret", int.MinValue));
                NetUtils.BadNetwork();
            }
        }
        Global.loadingActive = false;
		yield return 0;
	}

    /// <summary>
    /// num indexes recallRewards, so it must be 0, 1 or 2, and GetFriendsData must have filled the
    /// steps. SetRewardStatus may be null. Back runs after every reply, successful or not.
    /// </summary>
    public IEnumerator ReCallReward(int num, UnityAction<int,int> SetRewardStatus,UnityAction Back)
    {
        WWWForm form = new WWWForm();
        form.AddField("num", num);
        HTTPOperation operation = HTTP.Submit("callBackAction/callReward", form);
        yield return operation;
        JsonData json = operation.GetJsonData();

        if (JsonUtils.GetInt(json, "ret",int.MinValue) == 0)
        {
            
            // A ret of 0 with success false changes nothing and only falls through to Back.
            bool success = JsonUtils.GetBool(json, "success", false);
            if (success)
            {
                //领取召回好友的奖励
                JsonData js_reward = JsonUtils.GetJson(json, "reward");
                int tili = JsonUtils.GetInt(js_reward, "tili", 0);
                int money = JsonUtils.GetInt(js_reward, "money", 0);
                int vip = JsonUtils.GetInt(js_reward, "vip", 0);
                int tongjiling = JsonUtils.GetInt(js_reward, "tongjiling", 0);
                int fish = JsonUtils.GetInt(js_reward, "fish", 0);
                int heart = JsonUtils.GetInt(js_reward, "heart", 0);


                JsonData js_result = JsonUtils.GetJson(json, "result");
                tili = JsonUtils.GetInt(js_result, "tili", 0);
                money = JsonUtils.GetInt(js_result, "money", 0);
                vip = JsonUtils.GetInt(js_result, "vip", 0);
                tongjiling = JsonUtils.GetInt(js_result, "tongjiling", 0);
                fish = JsonUtils.GetInt(js_result, "fish", 0);
                heart = JsonUtils.GetInt(js_result, "heart", 0);

                //领取召回好友的奖励
                UserProperty.Update(js_result);
                
                // The claimed step is set to 2 first so that the check below can see whether any
                // step is still claimable.
                data.recallRewards[num].canReward = 2;
                if(SetRewardStatus!=null)
                {
                    SetRewardStatus(num,2);
                }
                

                // When no step is left at 1, the round is over: the next states come from step, or
                // all become 0 when step is missing, and round is refreshed. Example: states 2, 2,
                // 1 become 2, 2, 2 after claiming index 2, so step is read.
                if (data.recallRewards[0].canReward != 1 && data.recallRewards[1].canReward != 1 && data.recallRewards[2].canReward != 1)
                {
                    //update 是否可以领取的数据显示
                    if (SetRewardStatus == null) SetRewardStatus = (a, b) => { };
                    // SetRewardStatus is now a no-op when none was passed, so the calls below need
                    // no null checks.
                    JsonData js_step = JsonUtils.GetJson(json, "step");
                    if (js_step != null)
                    {
                        data.recallRewards[0].canReward = JsonUtils.GetInt(js_step, "step1", 0);
                        SetRewardStatus(0,data.recallRewards[0].canReward);

                        data.recallRewards[1].canReward = JsonUtils.GetInt(js_step, "step2", 0);
                        SetRewardStatus(1,data.recallRewards[1].canReward);

                        data.recallRewards[2].canReward = JsonUtils.GetInt(js_step, "step3", 0);
                        SetRewardStatus(2,data.recallRewards[2].canReward);

                        // Refreshes the red points with the new step states.
                        SetRecallStatus(data.clickedRecallBtn);
                    }
                    else
                    {
                        data.recallRewards[0].canReward = 0;
                        SetRewardStatus(0, 0);

                        data.recallRewards[1].canReward = 0;
                        SetRewardStatus(1, 0);


                        data.recallRewards[2].canReward = 0;
                        SetRewardStatus(2, 0);

                        SetRecallStatus(data.clickedRecallBtn);
                    }

                    // round changes recalledCount, which subtracts ten per round.
                    int js_round = JsonUtils.GetInt(json, "round", 0);
                    data.round = js_round;
                }
            }
        }
        else
        {
            int a = JsonUtils.GetInt(json,"ret", int.MinValue);
            Debug.LogError("获取可召回好友数据失败:" + JsonUtils.GetInt(json,"ret", int.MinValue));
            NetUtils.BadNetwork();
        }
        if (Back != null)
            Back();
        yield return 0;
	}

    /// <summary>
    /// Removes each given id from notInvitedList by matching the raw JSON's id field, and adds the
    /// id string to data.friendsList. The index advances only when nothing was removed, because
    /// Remove shifts the next entry into the current slot; several entries with the same id are all
    /// removed.
    /// </summary>
    public void UpdateData(ArrayList ids)
    {
        Debug.Log("ids:" + ids.Count);
        foreach (string str in ids)
        {
            for (int i = 0; i < notInvitedList.Count; )
            {
                JsonData data = (JsonData)notInvitedList[i];
                if (JsonUtils.GetString(data, "id",String.Empty) == str)
                {
                    notInvitedList.Remove(data);
                    RecallFriendsData.data.friendsList.Add(str);
                }
                else
                {
                    i++;
                }
            }
        }
    }

    public int recalledCount
    {
        get
        {
            // Counts the successful recalls within the current round: succCallCount 23 and round 2
            // give 23 - 20 = 3. It reads the static data, so it needs a completed GetFriendsData.
            return data.succCallCount - data.round * 10;
        }
    }

    /// <summary>
    /// 设置召回好友入口按钮上的红点
    /// </summary>
    private  void SetRecallStatus(bool getRecallReward = false)
    {
        // Returns without changing any red point until a reply with callReward has built the
        // steps.
        if (data == null || data.recallRewards == null || data.recallRewards.Length == 0)
        {
            return;
        }
        bool showRedPointCanNotGetRecallButton = false;
        bool showRedPointCanNotGetRewardButton = false;

        //召回按钮

        if (data.recallRewards[0].canReward == 1 || data.recallRewards[1].canReward == 1 || data.recallRewards[2].canReward == 1 || !getRecallReward)
        {
            // The recall button gets a red point while any step is claimable or while
            // getRecallReward is false, which is the default. Steps 2, 0, 0 with true give no red
            // point.
            showRedPointCanNotGetRecallButton = true;
        }
        else
        {
            showRedPointCanNotGetRecallButton = false;
        }



        //领取奖励按钮
        if (data.recallRewards[0].canReward != 1 && data.recallRewards[1].canReward != 1 && data.recallRewards[2].canReward != 1 && getRecallReward)
        {
            showRedPointCanNotGetRewardButton = false;
        }
        else
        {
            showRedPointCanNotGetRewardButton = false;
        }

        UIRecallFriends.SetRedPoint(showRedPointCanNotGetRecallButton, showRedPointCanNotGetRewardButton);
        

    }


    //還沒有被召回的（沒有更新数据前即好友列表中的人）數量
    public int notRecallCount
    {
        get
        {
            // Counts the raw entries left in notInvitedList, so it falls as UpdateData removes
            // ids; it is 0 when the list is null.
            return notInvitedList == null ? 0 : notInvitedList.Count;
        }
    }
}
