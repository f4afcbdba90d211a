/*
 * Holds the client state of a nine-piece picture puzzle: piece counts per slot, which slots have a
 * piece placed in the frame, reward ranges and the asset bundle with the picture. Request loads
 * the list from the server, restores saved frame flags from PlayerPrefs and, on the first success,
 * subscribes to wheel spins and money spending. Those events earn pieces through ReuqestPiece,
 * which updates counts with PuzzleChange. PuzzleUse and PuzzleChange refresh the UIPuzzle view
 * and, once all nine slots are filled, RequestComplete claims the reward. Piece ids are 1-based,
 * while lists and saved keys use id - 1.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using System;
using System.Text;
public class DPuzzleAsset
{
    public string puzzleFileName;
    public string puzzleAssetBundle;
}

public class PuzzleData
{
    public bool isInited;
    public bool requesting;
    public int minTili;
    public int maxTili;
    public long minMoney;
    public long maxMoney;
    public string propName;
    public int minProp;
 
    public int maxProp;
    public bool isComplete {
        get {
            return mComplete;
        }
        set {
            mComplete = value;
            if (mComplete)
            {
                // Completing the puzzle notifies the activities list and overwrites the saved
                // frame flag of all nine slots with False, since the setter only runs this loop
                // when the value is true.
                EventCenter.Invoke("ActivitiesUpdate", Utils.Hash("id", "pic", "notice", true));
                for (int i = 0; i < 9; i++)
                {
                    PlayerPrefs.SetString(fileName + Global.userData.uid.ToString() + i.ToString(), (isComplete ? (false) : isOnFrame[i]) + "");
                }
            }
            
        }
    }

    public List<bool> isOnFrame = new List<bool>();
    public List<int> totalPuzzleList = new List<int>();
    public AssetBundle assetbundle;

    public long curCostMoney;

    public long moneyCanRequestPuzzle;
    public string starTime = string.Empty;
    public string endTime = string.Empty;
    public string fileName;
    public bool updateReward;
    private bool mComplete;
    private int spinRemainTimes;
    private long lastMoney;
    private long nextRequestMoney;
    private long moneyCost;
    private bool IsFirst = true;
    private void Parse(LitJson.JsonData json)
    {

        // While IsFirst is true, the spend progress and per-piece spend threshold are taken from
        // this response, and the next threshold starts at one step.
        LitJson.JsonData reward = JsonUtils.GetJson(json, "reward");
        LitJson.JsonData pic = JsonUtils.GetJson(json, "pic");
        if (IsFirst)
        {
            curCostMoney = JsonUtils.GetLong(json, "picMoney", 0);
            moneyCanRequestPuzzle = JsonUtils.GetLong(json, "collectMoney", 0);
            nextRequestMoney = moneyCanRequestPuzzle;

        }

        if (reward != null && reward.Count != 0)
        {
            fileName = JsonUtils.GetString(json, "picSource", string.Empty);
            starTime = JsonUtils.GetString(json, "startTime", string.Empty);
            endTime = JsonUtils.GetString(json, "endTime", string.Empty);
            // Each reward entry is a [min, max] array; tili and money are read by position, so
            // both arrays must hold at least two items.
            LitJson.JsonData[] tili = JsonUtils.GetArray(reward, "tili");
            minTili = JsonUtils.ToInt(tili[0]);
            maxTili = JsonUtils.ToInt(tili[1]);

            LitJson.JsonData[] money = JsonUtils.GetArray(reward, "money");
            minMoney = JsonUtils.ToLong(money[0]);
            maxMoney = JsonUtils.ToLong(money[1]);
            foreach (string key in reward.Keys)
            {
                // Any other key is the item reward; if several are present, the last one
                // enumerated sets propName, and maxProp changes only when a second value exists.
                if (key != "money" && key != "tili")
                {
                    LitJson.JsonData[] prop = JsonUtils.GetArray(reward, key);
                    minProp = JsonUtils.ToInt(prop[0]);
                    if (prop.Length > 1)
                    {
                        maxProp = JsonUtils.ToInt(prop[1]);
                    }
                    propName = key;
                }
            }
        }
        // Assigning through the property runs the completion side effects in the setter whenever
        // the server reports true.
        isComplete = JsonUtils.GetBool(json, "isComplete", false);
        
        totalPuzzleList.Clear();
        // Position i of pic holds the count for piece id i + 1.
        for (int i = 0; i < pic.Count; i++)
        {
            totalPuzzleList.Add(JsonUtils.ToInt(pic[i]));
        }
    }


    public void PuzzleChange(int id, int totalNum = int.MinValue)
    {
        if (!isInited)
        {
            return;
        }
        // int.MinValue marks "no new total", so the stored count is kept and only the view is
        // refreshed.
        if (totalNum == int.MinValue)
        {
            totalNum = totalPuzzleList[id - 1] ;

        }
        totalPuzzleList[id - 1] = totalNum ;
        if (UIPuzzle.mInstance != null)
        {
            if (UIPuzzle.mInstance.PuzzleList.Count == 0)
            {
                return;
            }
            // A completed puzzle or a slot with no pieces left can't keep a piece in the frame.
            if (isComplete)
            {
                isOnFrame[id - 1] = false;
            }
            else if(totalPuzzleList[id - 1] == 0)
            {
                isOnFrame[id - 1] = false;
            }
            
            CountOnFrame();
            UIPuzzle.mInstance.PuzzleList[id - 1].GetComponent<UIPuzzleItem>().codeNum = id;
            // The count shown excludes the piece sitting in the frame, e.g. 3 owned with one
            // placed shows 2; after completion all owned pieces are shown.
            UIPuzzle.mInstance.PuzzleList[id - 1].GetComponent<UIPuzzleItem>().puzzleNum  = (totalNum + (isComplete ? 0 : isOnFrame[id - 1] ? -1 : 0));
            if ((totalNum + (isComplete ? 0 : isOnFrame[id - 1] ? -1 : 0)) < 0)
            {
                Debug.LogError("puzzleNum < 0  codeNUm:" + id + "    isOnFrame::" + isOnFrame[id-1] + "    isComplete:" + isComplete);

            }
            // Child 0 of the frame slot is shown while empty and child 1 while a piece is placed.
            UIPuzzle.mInstance.frameContainer.transform.GetChild(id - 1).GetChild(0).gameObject.SetActive(!isOnFrame[id - 1]);
            UIPuzzle.mInstance.frameContainer.transform.GetChild(id - 1).GetChild(1).gameObject.SetActive(isOnFrame[id - 1]);
            

        }
    }



    public void PuzzleUse(int id, bool useOrUnload)
    {
        if (!isInited)
        {
            return;
        }
        // The flag is saved right away, so the placement survives a restart.
        isOnFrame[id - 1] = useOrUnload;
        SetData(id - 1);
        if (UIPuzzle.mInstance != null)
        {
            if (useOrUnload)
            {
                // Only placing a piece can fill the ninth slot, so only that path checks for
                // completion.
                CountOnFrame();
            }
            else
            {
                UIPuzzle.mInstance.frameContainer.transform.GetChild(id - 1).GetChild(0).gameObject.SetActive(!isOnFrame[id - 1]);
                UIPuzzle.mInstance.frameContainer.transform.GetChild(id - 1).GetChild(1).gameObject.SetActive(isOnFrame[id - 1]);
            }
            UIPuzzle.mInstance.PuzzleList[id - 1].GetComponent<UIPuzzleItem>().codeNum = id;
            UIPuzzle.mInstance.PuzzleList[id - 1].GetComponent<UIPuzzleItem>().puzzleNum = totalPuzzleList[id - 1] - (isComplete ? (1) : isOnFrame[id - 1] ? 1 : 0);
        }
    }

    private void CountOnFrame()
    {
        int num = 0;
        for (int i = 0; i < isOnFrame.Count; i++)
        {
            num += isOnFrame[i] ? 1 : 0 ;
        }
        // All nine slots filled claims the reward, with isUsePuzzle set so the completion UI
        // plays.
        if (num == 9)
        {
            CoroutineProxy.Start(RequestComplete(true));
        }
    }
    IEnumerator RequestDelegate()
    {
        // A request already in flight makes the retry unnecessary; otherwise it waits 3 seconds
        // and calls Request again.
        if (requesting)
            yield break;

        yield return new WaitForSeconds(3);
        CoroutineProxy.Start(Request());
    }

    public IEnumerator Request()
    {
        WWWForm form = new WWWForm();
        if (!isInited)
        {
            // The first load asks for the picture data as well.
            form.AddField("pic", "1");
        }
        requesting = true;
        var operation = HTTP.Submit("pic/List/", form);
        yield return operation;
        requesting = false;
        LitJson.JsonData json = operation.GetJsonData();
        if (JsonUtils.GetInt(json, "ret", int.MinValue) != 0)
        {
            if (UIPuzzle.mInstance != null && UIPuzzle.visible)
            {
                NetUtils.BadNetwork();

            }
            // Only the initial load retries on its own; later refreshes just report the network
            // failure.
            if (!isInited)
            {
                CoroutineProxy.Start(RequestDelegate());
            }
            
        }
        else
        {
            Parse(json["data"]);
            if (!isInited)
            {
                // ReadUseData needs fileName from Parse for its keys, and InitStatus runs only on
                // the first success so the listeners are added once.
                ReadUseData();
                InitStatus();
            }
            isInited = true;
            yield return CoroutineProxy.Start(LoadPuzzleFile(fileName));
        }
    }

    void InitStatus()
    {
        EventCenter.AddListener("SpinTheWheel", RequestWheelPuzzlePiece);
        EventCenter.AddListener("MoneyCost", RequestMoneyPuzzlePiece);
    }

    void RequestWheelPuzzlePiece(object obj)
    {
        CoroutineProxy.Start(ReuqestPiece(false));
    }

    void RequestMoneyPuzzlePiece(object obj)
    {
        CoroutineProxy.Start(ReuqestPiece(true));
    }


    IEnumerator ReuqestPiece(bool isMoney)
    {
        if (!isMoney)
        {
            spinRemainTimes--;
            // spinRemainTimes starts at 0, so the first spin after init requests pieces; later
            // requests come after 5 to 8 spins, since Random.Range excludes its integer maximum.
            if (spinRemainTimes > 0 || !isInited)
            {
                yield break;
            }
            spinRemainTimes = UnityEngine.Random.Range(5, 9);
        }
        else
        {
            // The spend since the previous event is the difference in the user's total spent;
            // lastMoney starts at 0, so the first event counts all spending so far.
            moneyCost = Global.userData.MoneyHaveCost - lastMoney;
            lastMoney = Global.userData.MoneyHaveCost;
            curCostMoney += moneyCost;
            if (curCostMoney < (nextRequestMoney)  || !isInited)
            {
                yield break;
            }
        }

        WWWForm form = new WWWForm();
        form.AddField("_checkType", isMoney ? "money" : "play");
        var operation = HTTP.Submit("pic/check/", form);
        yield return operation;
        LitJson.JsonData json = operation.GetJsonData();
        if (JsonUtils.GetInt(json, "ret", int.MinValue) == 0)
        {
            // data is a list of objects mapping piece-id strings to counts; hash sums them per id
            // for the popup and totalAcquire counts every entry.
            LitJson.JsonData[] list = JsonUtils.GetArray(json, "data");

            Hashtable hash = new Hashtable();
            int totalAcquire = 0;
            foreach (LitJson.JsonData data in list)
            {
                foreach (string key in data.Keys)
                {
                    totalAcquire++;
                    int num = int.Parse(key);
                    if (hash.ContainsKey(num))
                    {
                        hash[num] = (int)hash[num] + (int)data[num + ""];
                    }
                    else
                    {
                        hash.Add(num, (int)data[num + ""]);

                    }

                    // Each entry adds its count to the current total of that piece and refreshes
                    // its view.
                    PuzzleChange(num, totalPuzzleList[num - 1] + (int)data[num + ""]);
                }
            }
            if (isMoney)
            {
                // After a very large spend with at least five entries, the threshold steps until
                // it passes the progress, e.g. step 1000, next 1000, progress 5500 gives 6000;
                // otherwise it moves one step per entry, e.g. two entries add 2000.
                if (moneyCost > 10000000 && totalAcquire >= 5)
                {
                    do
                    {
                        nextRequestMoney += moneyCanRequestPuzzle;
                    } while (nextRequestMoney < curCostMoney);

                }
                else
                {
                    nextRequestMoney += moneyCanRequestPuzzle * totalAcquire;
                }
            }
            yield return UIPuzzlePieceGet.Init(hash);
        }
    }

    public IEnumerator RequestComplete(bool isUsePuzzle = false)
    {
        var operation = HTTP.Submit("pic/take");
        requesting = true;
        yield return operation;
        requesting = false;
        LitJson.JsonData json = operation.GetJsonData();
        if (JsonUtils.GetInt(json, "ret", int.MinValue) != 0)
        {
            NetUtils.BadNetwork();
            yield break;
        }
        
        json = JsonUtils.GetJson(json, "data");
        // The server decides completion; assigning it runs the setter, and the completion UI plays
        // only when the call came from a filled frame.
        isComplete = JsonUtils.GetBool(json, "isComplete", false);
        if (isUsePuzzle && isComplete)
        {
            if (UIPuzzle.mInstance != null)
            {
                yield return UIPuzzle.mInstance.CompletePuzzle();
            }
        }

    }

    void SetData(int id)
    {

        // The value is bool.ToString, so it is True or False, matching the comparison in
        // ReadUseData; completion always stores False.
        PlayerPrefs.SetString(fileName + Global.userData.uid.ToString() + id.ToString(), (isComplete ? (false) : isOnFrame[id]) + "");
    }

    IEnumerator LoadPuzzleFile(string fileName)
    {
        var assetbundleName = AssetBundleManager.AddAssetBundle(fileName);
        var assetbundleOperation = AssetBundleManager.Load(assetbundleName);
        // The bundle is polled each frame, and on an error it is unloaded and loaded again, so
        // this loop ends only after a load succeeds.
        while (true)
        {
            if (assetbundleOperation.isDone)
            {
                if (!string.IsNullOrEmpty(assetbundleOperation.error))
                {
                    AssetBundleManager.Unload(assetbundleName, true);
                    assetbundleOperation = AssetBundleManager.Load(assetbundleName);
                }
                else
                {
                    break;
                }
            }
            yield return null;
        }
        assetbundle = assetbundleOperation.assetBundle;
    }
   

  
    void ReadUseData()
    {
        // Nine false flags are appended first, then any saved value for the same file, user and
        // slot replaces its default.
        for (int i = 0; i < 9; i++)
        {
            isOnFrame.Add(false);
        }
        for (int i = 0; i < 9; i++)
        {
            if (PlayerPrefs.HasKey(fileName + Global.userData.uid.ToString() + i.ToString() ))
            {
                isOnFrame[i] = PlayerPrefs.GetString(fileName + Global.userData.uid.ToString() + i.ToString()) == "True" ? (true) : (false);

            }
        }
    }
}
