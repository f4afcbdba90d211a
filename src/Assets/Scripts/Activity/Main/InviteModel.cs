/*
 * Lazily created, static-access model for the invite activity. `RequestDatas` fetches the steps
 * from "action/detail/", and `Parse` turns each entry into an `InviteInfo` with a 1-based step. It
 * counts rewarded steps and broadcasts "ActivitiesUpdate" with done and notice flags for
 * `ActivityModule`. A "Logout" event drops the instance, so the next access starts with empty
 * data.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using LitJson;

public class InviteModel{
	public const string id = "invite";
	private static InviteModel mModel;

    private List<InviteInfo> mDatas;
    private int mRewarded;
    private bool mIsRequesting ;

    private InviteModel () {
		mModel = this;
        mDatas = new List<InviteInfo>();
        mRewarded = 0;
        mIsRequesting = false;
        
        EventCenter.AddListener("Logout", OnLogout);
    }

    private static InviteModel model {
        get {
            if (mModel == null) {
                new InviteModel();
            }
            return mModel;
        }
    }

    /// <summary>
    /// Unsubscribes and forgets the instance; the `model` getter then builds a fresh one on demand.
    /// </summary>
    private void OnLogout (object obj) {
        EventCenter.RemoveListener("Logout", OnLogout);
        mModel = null;
    }

    public static List<InviteInfo> datas{
        get {
            return model.mDatas;
        }
    }

    public static int rewarded{
        get {
            return model.mRewarded;
        }
    }

    public static bool isRequesting{
        get {
            return model.mIsRequesting;
        }
    }

    /// <summary>
    /// Only one request runs at a time; a second call returns at once. The list is cleared up
    /// front, so a failed request leaves it empty.
    /// </summary>
    public static IEnumerator RequestDatas () {
        if(model.mIsRequesting) yield break;

        model.mIsRequesting = true;
        model.mDatas.Clear();

        WWWForm form = new WWWForm();
        form.AddField("id", id);
		HTTPOperation operation = HTTP.Submit("action/detail/", form);
        yield return operation;

        JsonData json = operation.GetJsonData();

        if(JsonUtils.GetInt(json,"ret", int.MinValue) == 0){
			// Stops if a logout dropped the model while the request was in flight, so the reply is
			// not parsed into a new session's model.
			if(mModel == null) yield break;
			json = json["data"];
            model.Parse(JsonUtils.ToArray(json));
        }

        model.mIsRequesting = false;
    }

    /// <summary>
    /// Any "props" object inside a reward is also stored under "buyItem" on the same reward. A
    /// "status" of 2 marks a step as rewarded.
    /// </summary>
    private void Parse (JsonData[] json) {
        datas.Clear();
        mRewarded = 0;
        bool notice = false;
        bool done = true;
        JsonData info;
        JsonData props;
        for(int i = 0; i < json.Length; i++){
            InviteInfo data = new InviteInfo();

            info = JsonUtils.GetJson(json[i], "reward");
            data.reward = info;
            props = JsonUtils.GetJson(info, "props");
            if (props != null)
            {
                data.reward["buyItem"] = props;
            }
            data.step = i+1;
            
            info = JsonUtils.GetJson(json[i], "info");
            data.uid = JsonUtils.GetString(info, "uid", string.Empty);
            data.name = JsonUtils.GetString(info, "name", string.Empty);
            data.fbpic = JsonUtils.GetString(info, "fbpic", string.Empty);
            data.isRewarded = JsonUtils.GetInt(info, "status", 0) == 2;

            datas.Add(data);

            if(data.isRewarded){
                mRewarded ++;
            }
            // `notice` is set when any step has a friend uid but is unclaimed; `done` stays true
            // only when every step is claimed, and is also true for an empty list.
            if(!notice && !string.IsNullOrEmpty(data.uid) && !data.isRewarded){
                notice = true;
            }
            if(done && !data.isRewarded){
                done = false;
            }
        }
        EventCenter.Invoke("ActivitiesUpdate", Utils.Hash("id", id, "done", done, "notice", notice));
    }
}
