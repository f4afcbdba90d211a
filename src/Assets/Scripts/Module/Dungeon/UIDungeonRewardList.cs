/*
 * Shows the dungeon reward list as a popup. Init loads the row prefab and the window prefab once,
 * instantiates the window and runs Show. Show waits for the reward-list request to finish, then
 * shows either a no-reward notice or a VirtualList sized to the reward count. The list pulls rows
 * through RequestItem and hands them back through ReleaseItem, using a pool of the row prefab.
 * OnDestroy unloads the loaded assets and clears the static instance, so the next Init loads
 * everything again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIDungeonRewardList : MonoBehaviour
{
    public Sprite[] shopProp;
    private ObjectPool objPool;

    #region Load Prefab
    public static UIDungeonRewardList mInstance;
    /// <summary>
    /// Init reads the two requests by position, 0 for the row and 1 for the window. OnDestroy must
    /// empty this list, or later loads would land at indices 2 and 3.
    /// </summary>
    private static List<GameAssetRequest> request = new List<GameAssetRequest>();
    private static GameObject item;
    public static IEnumerator Init()
    {
        if (mInstance == null)
        {
            Global.locked = true;
            request.Add(GameAssets.LoadAsync<GameObject>("DungeonUI/UI_DungeonRewardItem"));
            yield return request[0];
            // Stored before Instantiate because Awake, which runs during Instantiate, builds the
            // pool from this prefab.
            item = request[0].asset as GameObject;
            request.Add(GameAssets.LoadAsync<GameObject>("DungeonUI/UI_DungeonRewardList"));
            yield return request[1];
            mInstance = Instantiate(request[1].asset as GameObject).GetComponent<UIDungeonRewardList>();
            Global.locked = false;
        }
        yield return mInstance.Show();
    }
    #endregion

    public Popup popup;
    public GameObject loading;
    public GameObject noReward;
    public Text noRewardText;
    public VirtualList list;

    void Awake()
    {
        objPool = new ObjectPool(item, 20);
        list.requestItem = RequestItem;
        list.releaseItem = ReleaseItem;

        loading.SetActive(false);
        noRewardText.text = string.Format(Language.GetText("UI.Dungeon.RewardList.NoReward"), Language.GetText("UI.Dungeon.BossName"));
    }

    void Start()
    {
        // Done in Start, after Awake, so the spinner is placed under the loading object that Awake
        // has just hidden.
        Instantiate(Global.assets.loadingPrefab).transform.SetParent(loading.transform, false);
    }

    void OnDestroy()
    {
        objPool.Destroy();
        objPool = null;
        mInstance = null;
        foreach (GameAssetRequest loadItem in request)
        {
            loadItem.Unload();
        }
        request.Clear();
    }

    #region Virtual List
    Transform RequestItem(int index)
    {
        GameObject obj = objPool.Retrive();
        // This local item is the row component and hides the static prefab field of the same name.
        UIDungeonRewardItem item = obj.GetComponent<UIDungeonRewardItem>();
        item.nick = DungeonData.dataBase.rewardInfo[index].name;
        item.dungeonId = DungeonData.dataBase.rewardInfo[index].id;
        item.fbpic = DungeonData.dataBase.rewardInfo[index].fbpic;
        item.damage = DungeonData.dataBase.rewardInfo[index].damage;
        item.text.text = string.Format(Language.GetText("UI.Dungeon.RewardList.Reward"), Utils.ShortenNick(item.nick), Language.GetText("UI.Dungeon.BossName"), PropertyUtils.GetText(DungeonData.dataBase.rewardInfo[index].rewardJson));
        return obj.transform;
    }

    void ReleaseItem(Transform item, int index)
    {
        objPool.Recycle(item.gameObject);
    }
    #endregion

    #region Show/Hide
    IEnumerator Show()
    {
        yield return popup.Show();

        // Get rewardList from server
        loading.SetActive(true);
        // Show only waits on this flag; it does not start the reward-list request itself.
        while (DungeonSceneManager.data.isRequesting[DungeonData.Classify.rewardList])
        {
            yield return null;
        }

        loading.SetActive(false);
        // On a nonzero result the popup stays open with the loading indicator hidden and no list
        // built.
        if (DungeonSceneManager.data.requestReturn[DungeonData.Classify.rewardList] != 0)
        {
            NetUtils.BadNetwork();
            yield break;
        }

        int count = DungeonData.dataBase.rewardInfo.Count;
        if (count == 0)
        {
            list.transform.parent.gameObject.SetActive(false);
            noReward.SetActive(true);
        }
        else
        {
            list.transform.parent.gameObject.SetActive(true);
            noReward.SetActive(false);
            list.Rebuild(count);
        }
    }

    public void Hide()
    {
        StartCoroutine(popup.Hide());
        list.ClearList();
    }
    #endregion
}
