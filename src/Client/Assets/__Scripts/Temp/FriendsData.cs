/*
 * Holds one user's invitable Facebook friends, split into invited and not-invited lists, and
 * caches them in PlayerPrefs under user-id-prefixed keys for one calendar day. GetFriendsData
 * serves today's cache or pages through the Graph invitable_friends endpoint. After a fetch it
 * stores a random selection of pages, rebuilds the not-invited list and calls back once.
 * UpdateData moves sent invites to the invited list, and isRewarded keeps a per-day reward mark.
 */
using UnityEngine;
using System.Collections;
using Facebook.Unity;
using UnityEngine.Events;
using LitJson;
using System.Collections.Generic;

public class FriendsData
{

    /// <summary>
    /// Only the latest callback is kept; it is called once after a load and then cleared.
    /// </summary>
    UnityAction<ArrayList> getDataCallback;
    public bool requesting;
    public bool rewardTag = false;
    public ArrayList notInvitedList;
    ArrayList invitedList;

    string keyPrefix;
    string invitedKey;
    string rewardKey;
    string dateKey;
    string listPageKeyPrefix;
    string totalPagesKey;

    /// <summary>
    /// Any cache whose stored date is not today is wiped before use, so data and invites last one
    /// day; invited ids are restored from a comma-joined string.
    /// </summary>
    public FriendsData()
    {
        keyPrefix = "User.Invite" + Global.userData.uid + ".";
        listPageKeyPrefix = keyPrefix + "page.";
        dateKey = keyPrefix + "date";
        invitedKey = keyPrefix + "invited";
        rewardKey = keyPrefix + "rewarded";
        totalPagesKey = keyPrefix + "totalPages";
        string date = Utils.GetDate();
        if (PlayerPrefs.GetString(dateKey) != date)
        {
            ResetLocalData();
        }
        notInvitedList = new ArrayList();
        if (PlayerPrefs.HasKey(invitedKey))
        {
            string inviteString = PlayerPrefs.GetString(invitedKey);
            string[] temp = inviteString.Split(',');
            invitedList = new ArrayList(temp);
        }
        else
        {
            invitedList = new ArrayList();
        }
    }

    /// <summary>
    /// Page keys are deleted from index 0 upward until the first missing index, so pages must be
    /// stored without gaps.
    /// </summary>
    void ResetLocalData() {
        PlayerPrefs.DeleteKey(dateKey);
        PlayerPrefs.DeleteKey(invitedKey);
        PlayerPrefs.DeleteKey(rewardKey);
        PlayerPrefs.DeleteKey(totalPagesKey);
        int paging = 0;
        while (PlayerPrefs.HasKey(listPageKeyPrefix + paging)) {
            PlayerPrefs.DeleteKey(listPageKeyPrefix + paging);
            paging++;
        }
    }
    
    /// <summary>
    /// Guests get an empty list at once. The date key exists only after a completed fetch today, so
    /// its presence means the cache is usable. Without it a fetch starts, unless one is already
    /// running, after clearing both lists and all stored pages.
    /// </summary>
    public void GetFriendsData(UnityAction<ArrayList> callback) {
        if (!Global.isGuest) {
            getDataCallback = callback;
            if (PlayerPrefs.HasKey(dateKey)) {
                LoadDataFromLocal();
            } else {
                if (!requesting) {
                    paging = 0;
                    jsons.Clear();
                    notInvitedList = new ArrayList();
                    invitedList = new ArrayList();
                    requesting = true;
                    ResetLocalData();
                    RequestData();
                    Debug.Log("[FriendsData] RequestData");
                }
            }
        } else {
            if (callback != null) {
                callback(new ArrayList());
            }
        }
    }

    /// <summary>
    /// The inner loop advances only when nothing is removed, so every entry matching an id is
    /// moved; the whole invited list is then saved comma-joined.
    /// </summary>
    public void UpdateData(ArrayList ids) {
        Debug.Log("ids:" + ids.Count);
        foreach (string key in ids) {
            int i = 0;
            while (i < notInvitedList.Count) {
                JsonData friends = (JsonData)notInvitedList[i];
                if (JsonUtils.GetString(friends, "id", string.Empty) == key) {
                    notInvitedList.Remove(friends);
                    invitedList.Add(key);
                } else {
                    i++;
                }
            }
        }
        PlayerPrefs.SetString(invitedKey, string.Join(",", (string[])invitedList.ToArray(typeof(string))));
    }

    void RequestData(string next = null) {
        // The first request asks for up to 100 friends with id and name; later ones follow the
        // server's paging.next URL unchanged.
        string url = string.IsNullOrEmpty(next) ? "/me/invitable_friends?fields=id,name&limit=100" : next;
        FB.API(url, HttpMethod.GET, RequestCallback);
    }

    int paging = 0;
    List<string> jsons = new List<string>();

    void RequestCallback(IGraphResult result) {
        if (string.IsNullOrEmpty(result.Error)) {
            JsonData json = JsonMapper.ToObject(result.RawResult);
            if (json.Keys.Contains("data")) {
                // Each page is kept in memory and also stored under its arrival index.
                jsons.Add(result.RawResult);
                PlayerPrefs.SetString(listPageKeyPrefix + paging, result.RawResult);
                paging++;
                if (json.Keys.Contains("paging") && json["paging"].Keys.Contains("next")) {
                    string nextUrl = (string)json["paging"]["next"];
                    RequestData(nextUrl);
                } else {
                    requesting = false;
                    Global.locked = false;
                    EventCenter.Invoke("FriendsDataloadFinish");
                    PlayerPrefs.SetString(dateKey, Utils.GetDate());
                    // Keeps at most InvitableFriendMaxCount / 100 + 1 pages, picked at random
                    // without repeats and rewritten to slots from 0 upward. With 7 fetched pages
                    // and a limit of 250, totalPage = min(7, 3) = 3.
                    int totalPage = Mathf.Min(jsons.Count, Config.InvitableFriendMaxCount / 100 + 1);
                    for (var i = 0; i < totalPage; i++) {
                        var val = Random.Range(0, jsons.Count);
                        PlayerPrefs.SetString(listPageKeyPrefix + i, jsons[val]);
                        jsons.RemoveAt(val);
                    }
                    PlayerPrefs.SetInt(totalPagesKey, totalPage);
                    LoadDataFromLocal();
                    Debug.Log("[LoadComplete] Total Page:" + paging);
                }
            }
        } else {
            Debug.LogError(result.Error);
            requesting = false;
            Global.locked = false;
            EventCenter.Invoke("FriendsDataloadFinish");
        }
    }

    
    void LoadDataFromLocal() {
        int totalPages = PlayerPrefs.GetInt(totalPagesKey);
        notInvitedList = new ArrayList();
        Debug.Log("LoadDataFromLocal:" + totalPages);
        // totalCount includes already-invited ids, so the limit counts invited and uninvited
        // friends together; invited ids are skipped.
        for (int i = 0; i < totalPages && totalCount < Config.InvitableFriendMaxCount; i++) {
            string json = PlayerPrefs.GetString(listPageKeyPrefix + i);
            if (!string.IsNullOrEmpty(json)) {
                JsonData result = JsonMapper.ToObject(json);
                if (result != null && result.Keys.Contains("data")) {
                    JsonData data = result["data"];
                    for (int j = 0; j < data.Count && totalCount < Config.InvitableFriendMaxCount; j++) {
                        string id = (string)data[j]["id"];
                        if (!invitedList.Contains(id)) {
                            notInvitedList.Add(data[j]);
                        }
                    }
                }
            }
        }
        if (getDataCallback != null) {
            getDataCallback(notInvitedList);
            getDataCallback = null;
        }
    }

    public int totalCount {
        get { return notInvitedList.Count + invitedList.Count; }
    }
    public int notInvitedCount {
        get { return notInvitedList.Count; }
    }
    public int invitedCount {
        get { return invitedList.Count; }
    }

    /// <summary>
    /// True only when the stored mark holds today's date; setting false deletes the mark.
    /// </summary>
    public bool isRewarded {
        get {
            return PlayerPrefs.HasKey(rewardKey) && (Utils.GetDate() == PlayerPrefs.GetString(rewardKey));
        }
        set {
            if (value) {
                PlayerPrefs.SetString(rewardKey, Utils.GetDate());
            } else {
                PlayerPrefs.DeleteKey(rewardKey);
            }
        }
    }
}
