/*
 * Claims the reward for a completed puzzle and shows it in a popup. Initialize loads the prefab
 * once. Show runs RequestReward, which posts to the server and keeps the data object in mJson.
 * Only when that succeeds does Show fill the reward slots, take every piece off the frame, hide
 * the main puzzle panel and open the popup. Claim, called directly or after a Tencent or Facebook
 * share, hides the popup, applies mJson to the user's properties and clears the activity notice.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using LitJson;

public class UIPuzzleReward : MonoBehaviour
{
    public static UIPuzzleReward mInstance;
    public Popup pop;
    public Text[] texts;
    public Image[] imgs;
    public Transform list;

    JsonData mJson;
    static GameAssetRequest request;

    public static IEnumerator Initialize()
    {
        if (mInstance != null)
            yield break;

        request = GameAssets.LoadAsync<GameObject>("Puzzle/UI_PuzzleReward");
        yield return request;
        mInstance = (Instantiate(request.asset as GameObject) as GameObject).GetComponent<UIPuzzleReward>();
    }

    public static IEnumerator Show()
    {
        if (mInstance == null)
            yield break;
        yield return mInstance.RequestReward();

        mInstance.ShowRewardAndHideMainPanel();
    }

    void ShowRewardAndHideMainPanel()
    {
        // mJson is null when the request failed, so nothing is shown.
        if (mInstance == null || mJson == null)
            return;

        Parse(mJson);
        // Set all usd puzzle unpop
        for (int i = 0; i < UIPuzzle.mPuzzleData.isOnFrame.Count; i++)
        {
            // Passes i + 1, so positions 0 to Count-1 map to piece numbers 1 to Count.
            UIPuzzle.mPuzzleData.PuzzleUse(i + 1, false);
        }
        UIPuzzle.mInstance.Hide();
        CoroutineProxy.Start(pop.Show(true));
    }

    IEnumerator RequestReward()
    {
        Global.loadingActive = true;
        mJson = null;
        HTTPOperation operation = HTTP.Submit("pic/reward/");
        yield return operation;
        JsonData json = operation.GetJsonData();
        // A missing ret reads as int.MinValue and counts as a failure, leaving mJson null.
        if (JsonUtils.GetInt(json, "ret", int.MinValue) != 0)
        {
            NetUtils.BadNetwork();
            Global.loadingActive = false;
            yield break;
        }

        if (UIPuzzle.mPuzzleData != null)
            UIPuzzle.mPuzzleData.isComplete = false;

        json = JsonUtils.GetJson(json, "data");
        Global.loadingActive = false;

        mJson = json;
    }

    void Parse(JsonData json)
    {
        JsonData pieceReward = JsonUtils.GetJson(json, "randReward");
        json = JsonUtils.GetJson(json, "reward");

        // i counts reward keys; texts and imgs need at least as many slots as the reward object
        // has keys.
        int i = 0;
        foreach (string key in json.Keys)
        {
            if (key == "money")
            {
                texts[i].text = Utils.FormatNum(JsonUtils.GetInt(json, key));
            }
            else
            {
                texts[i].text = JsonUtils.GetInt(json, key).ToString();
            }
            imgs[i].sprite = PropertyUtils.GetSprite(key);
            imgs[i].SetNativeSize();
            i++;
        }
        for (int j = 0; j < list.transform.childCount; j++)
        {
            // Children past the filled count are hidden: with 2 reward keys, children 0 and 1 show
            // and the rest are hidden.
            if (j >= i)
                list.transform.GetChild(j).gameObject.SetActive(false);
            else
                list.transform.GetChild(j).gameObject.SetActive(true);
        }

        //Update puzzle reward prop
        foreach (string key in pieceReward.Keys)
        {
            if (UIPuzzle.mPuzzleData != null)
            {
                // Keys other than money and tili set the puzzle's prop name and minimum; when
                // there are several such keys, the last one iterated wins.
                if (key != "money" && key != "tili")
                {
                    UIPuzzle.mPuzzleData.propName = key;
                    UIPuzzle.mPuzzleData.minProp = JsonUtils.GetInt(pieceReward, key);
                }
            }
        }
    }

    void TencentCallBack(bool isSucc)
    {
        if (isSucc)
        {
            TopTip.Show(Language.GetText("Tencent.share.Succ"));
            // Claim runs whether or not the share succeeded; only the tip depends on the result.
            Claim();
        }
        else
        {
            Claim();
        }

    }

    public void Claim()
    {
        Hide();
        // Must run before mJson is cleared on the next line.
        UserProperty.Update(mJson);
        mJson = null;
        EventCenter.Invoke("ActivitiesUpdate", Utils.Hash("id", "pic", "notice", false));
    }

    public void Share()
    {
        if (Global.platform == Platform.Tencent)
        {
            FriendsController.GetInstance().TencentFriend.ShareFriend(TencentShareType.Puzzle, TencentCallBack);
        }
        else
        {
            FacebookDelegate.Share("PuzzleSent", () =>
            {
                Claim();
            });
        }

    }

    public void Hide()
    {
        StartCoroutine(pop.Hide(true));
        UIPuzzle.mInstance.Hide();
    }

    void OnDestroy()
    {
        request.Unload();
    }
}
