/*
 * Builds and shows the dungeon rules popup from localized text. Init loads the rule-row prefab,
 * the title-row prefab and the window, then Show fills the list. It adds a title, every "tipN"
 * entry, a second title, the "rewardtipN" entries, and one final reward row that FormatRewardRule
 * builds from the reward table. While the popup stays open, Show rewrites once a second the rows
 * whose template uses the remaining-time argument. Hide starts the popup hide and recycles both
 * pools; OnDestroy unloads the assets and clears the static state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIDungeonRules : MonoBehaviour
{
    #region Load Prefab
    private static UIDungeonRules mInstance;
    /// <summary>
    /// Init indexes this list as 0 row, 1 title row and 2 window. Show's refresh loop stops when
    /// the list is empty, so OnDestroy clearing it both resets the indices and ends that loop.
    /// </summary>
    private static List<GameAssetRequest> request = new List<GameAssetRequest>();
    private static GameObject item;
    private static GameObject tittleItem;
    private ObjectPool detailPool;
    private ObjectPool detailTittlePool;
    public Popup popup;

    public static IEnumerator Init()
    {
        if (mInstance == null)
        {
            Global.locked = true;
            request.Add(GameAssets.LoadAsync<GameObject>("DungeonUI/UI_DungeonDetailItem"));
            yield return request[0];
            item = request[0].asset as GameObject;
            request.Add(GameAssets.LoadAsync<GameObject>("DungeonUI/UI_DungeonDetailTittleItem"));
            yield return request[1];
            tittleItem = request[1].asset as GameObject;
            request.Add(GameAssets.LoadAsync<GameObject>("DungeonUI/UI_DungeonRules"));
            yield return request[2];
            mInstance = Instantiate(request[2].asset as GameObject).GetComponent<UIDungeonRules>();
            Global.locked = false;
        }
        yield return mInstance.Show();
    }
    #endregion

    void Awake()
    {
        // Created in Awake, which runs inside Instantiate after Init has stored both static
        // prefabs.
        detailPool = new ObjectPool(item, 7, true);
        detailTittlePool = new ObjectPool(tittleItem, 2, true);
    }

    void OnDestroy()
    {
        detailTittlePool.Destroy();
        detailTittlePool = null;
        detailPool.Destroy();
        detailPool = null;
        mInstance = null;
        foreach (GameAssetRequest loadItem in request)
        {
            loadItem.Unload();
        }
        request.Clear();
    }

    public GameObject list;
    public Coroutine showCoroutine;

    IEnumerator Show()
    {
        int i = 0;
        // Keys and rows whose text contains {4}, the remaining-time argument, are collected in
        // parallel so the refresh loop can pair key x with row x.
        List<string> haveTimeCountItem =new List<string>();
        List<GameObject> haveTimeCountObj =new List<GameObject>();
        GameObject go = detailTittlePool.Retrive();
        go.transform.SetParent(list.transform);
        go.transform.localScale = Vector3.one;
        go.transform.localPosition = Vector3.zero;
        go.transform.GetChild(0).GetComponent<Text>().text = Language.GetText("UI.Dungeon.Rules.tiptittle0");
        // Reads tip0, tip1 and so on until the first missing key, so a gap in the numbering ends
        // the list.
        while (Language.ContainsKey("UI.Dungeon.Rules.tip" + i.ToString()))
        {
            go = detailPool.Retrive();
            if (Language.GetText("UI.Dungeon.Rules.tip" + i.ToString()).Contains("{4}"))
            { 
                haveTimeCountObj.Add(go);
               haveTimeCountItem.Add("UI.Dungeon.Rules.tip" + i);
            }
            go.transform.SetParent(list.transform);
            go.transform.localScale = Vector3.one;
            go.transform.localPosition = Vector3.zero;

            // Index 3 gets no number label; every other tip shows i + 1 followed by a dot, e.g.
            // tip0 as "1.".
            if (i != 3)
            {
                go.transform.GetChild(0).gameObject.SetActive(true);
                go.transform.GetChild(0).GetComponent<Text>().text = (i + 1).ToString() + ".";
            }
            else
            {
                go.transform.GetChild(0).gameObject.SetActive(false);
            }
            // Template arguments: {0} boss name, {1} summonConsume, {2} shellNumEveryDay, {3}
            // expireTime divided by 3600, {4} timeRemain.
            go.transform.GetChild(1).GetComponent<Text>().text = string.Format(Language.GetText("UI.Dungeon.Rules.tip" + i.ToString()),
                Language.GetText("UI.Dungeon.BossName"),
                DungeonData.dataBase.summonConsume,
                DungeonData.dataBase.shellNumEveryDay,
                DungeonData.dataBase.expireTime/3600f, 
                DungeonSceneManager.mInstance.timeRemain);
            i++;
        }

        i = 0;
        go = detailTittlePool.Retrive();
        go.transform.SetParent(list.transform);
        go.transform.localScale = Vector3.one;
        go.transform.localPosition = Vector3.zero;
        go.transform.GetChild(0).GetComponent<Text>().text = Language.GetText("UI.Dungeon.Rules.tiptittle1");
        // Renders only rewardtips whose next key also exists, so the last one is left for
        // FormatRewardRule. With rewardtip0 to rewardtip2 present, rows 0 and 1 are built here and
        // i ends at 2; with only rewardtip0, none are built and i is 0.
        while (Language.ContainsKey("UI.Dungeon.Rules.rewardtip" + i.ToString())) {
            if (!Language.ContainsKey("UI.Dungeon.Rules.rewardtip" + (i + 1).ToString()))
            {
                break;
            }
            go = detailPool.Retrive();
            if (Language.GetText("UI.Dungeon.Rules.rewardtip" + i.ToString()).Contains("{4}"))
            {
                haveTimeCountObj.Add(go);
                haveTimeCountItem.Add("UI.Dungeon.Rules.rewardtip" + i);
            }
            go.transform.SetParent(list.transform);
            go.transform.localScale = Vector3.one;
            go.transform.localPosition = Vector3.zero;

            go.transform.GetChild(0).GetComponent<Text>().text = (i + 1).ToString() + ".";
            go.transform.GetChild(1).GetComponent<Text>().text = string.Format(Language.GetText("UI.Dungeon.Rules.rewardtip" + i.ToString()),
                Language.GetText("UI.Dungeon.BossName"),
                DungeonData.dataBase.summonConsume,
                DungeonData.dataBase.shellNumEveryDay,
                (float)DungeonData.dataBase.expireTime/3600f,
                DungeonSceneManager.mInstance.timeRemain);
            i++;
        }

        FormatRewardRule(i);

        yield return popup.Show();
        // Runs until the popup is destroyed or deactivated, or until OnDestroy empties request.
        // Each pass re-formats the collected rows with the current timeRemain.
        while (popup!=null&& popup.gameObject.activeSelf)
        {
            for (int x = 0; x < haveTimeCountItem.Count; x++) {
                string id = haveTimeCountItem[x];
                haveTimeCountObj[x].transform.GetChild(1).GetComponent<Text>().text = string.Format(Language.GetText(id), 
                    Language.GetText("UI.Dungeon.BossName"),
                    DungeonData.dataBase.summonConsume,
                    DungeonData.dataBase.shellNumEveryDay,
                    DungeonData.dataBase.expireTime/3600f,
                    DungeonSceneManager.mInstance.timeRemain);
            }
            yield return new WaitForSeconds(1.0f);
            if (request.Count == 0)
            {
                break;
            }
        }
    }

    /// <summary>
    /// Builds the last reward row, numbered oreder + 1, from the rewardtip template at index
    /// oreder. Its arguments are {0} boss name, {1} the first reward item's text and {2} all other
    /// items joined; the minimum-damage note is appended after the formatted template.
    /// </summary>
    private void FormatRewardRule(int oreder)
    {
        GameObject go;
        go = detailPool.Retrive();
        go.transform.SetParent(list.transform);
        go.transform.localScale = Vector3.one;
        go.transform.localPosition = Vector3.zero;

        go.transform.GetChild(0).GetComponent<Text>().text = (oreder + 1).ToString() + ".";
        string str1 = FormatRewardItem(0);
        string str2 = string.Empty;
        // Starts at 1 because item 0 already went into str1; FormatRewardItem(0) needs
        // rewardItemList to have at least one element.
        for(int i = 1; i < DungeonData.dataBase.DungeonRewardRules.rewardItemList.Count; i++)
        {
            str2 += FormatRewardItem(i);
        }
        str2 = string.Format(Language.GetText("UI.Dungeon.Rules.rewardtip" + oreder.ToString()),
                Language.GetText("UI.Dungeon.BossName"),
                str1, str2);
         
        str2 += string.Format(Language.GetText("UI.Dungeon.Rules.rewardtip.minDamageDetail"), DungeonData.dataBase.DungeonRewardRules.minDamageCanGetReward);

        go.transform.GetChild(1).GetComponent<Text>().text = str2;
    }

    /// <summary>
    /// Turns one reward-table entry into a line ending in a newline. Entry 0 gets no rank prefix
    /// and adds the random-resource note; entries 1 to Count-3 get "#order : "; later entries share
    /// "#(Count-2)+ : " plus a minimum-damage note. With Count = 5: 1 gives "#1", 2 gives "#2", and
    /// 3 and 4 both give "#3+". Entry 4, the last, uses minDamageCanGetReward and entry 3 uses
    /// minDamageCanGetMoreReward.
    /// </summary>
    string FormatRewardItem(int order)
    {
        string result = string.Empty;
        if(order!= 0)
        {
            if(order> DungeonData.dataBase.DungeonRewardRules.rewardItemList.Count - 3)
            {
                result += "#" + (DungeonData.dataBase.DungeonRewardRules.rewardItemList.Count - 2) + "+ : ";
                result = result + FormatMoney(order) + FormatTili(order) + FormatMinDamageDetail(order);
            }
            else
            {
                result += "#" + (order) + " : ";
                result = result + FormatMoney(order) + FormatTili(order);
            }             
        }
        else
        {
            result = result + FormatMoney(order) + FormatTili(order) + "+" + Language.GetText("UI.Dungeon.Rules.rewardtip.RandomResource");
        }
        result += "\n";
        return result;
       
    }

    /// <summary>
    /// Returns an empty string when money is zero or negative, so an entry with only energy shows
    /// just that.
    /// </summary>
    string FormatMoney(int order)
    {
        string result = string.Empty;
        if (DungeonData.dataBase.DungeonRewardRules.rewardItemList[order].money > 0)
        {
            result = result + DungeonData.dataBase.DungeonRewardRules.rewardItemList[order].money+ Language.GetText("PropName.money");
        }
        return result;
    }

    string FormatTili(int order)
    {
        string result = string.Empty;
        if (DungeonData.dataBase.DungeonRewardRules.rewardItemList[order].energy > 0)
        {
            // The "+" joins the energy text to the money text only when FormatMoney printed money
            // for the same entry.
            result += DungeonData.dataBase.DungeonRewardRules.rewardItemList[order].money>0?"+":string.Empty;
            result = result + DungeonData.dataBase.DungeonRewardRules.rewardItemList[order].energy + Language.GetText("PropName.tili");
        }
        return result;
    }

    string FormatMinDamageDetail(int order)
    {
        if (order == DungeonData.dataBase.DungeonRewardRules.rewardItemList.Count-1)
        {
            return string.Format(Language.GetText("UI.Dungeon.Rules.rewardtip.minDamage"), DungeonData.dataBase.DungeonRewardRules.minDamageCanGetReward);
        }
        else
        {
            return string.Format(Language.GetText("UI.Dungeon.Rules.rewardtip.minDamage"), DungeonData.dataBase.DungeonRewardRules.minDamageCanGetMoreReward);
        }
    }

    public void Hide()
    {
        StartCoroutine(popup.Hide());
        detailPool.Recycle();
        detailTittlePool.Recycle();
    }
}
