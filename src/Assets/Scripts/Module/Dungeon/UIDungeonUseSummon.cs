/*
 * Confirmation popup for summoning the dungeon boss. Awake fills the text with the boss name and
 * summon cost. EnterDungeon sends the create request and loads the battle UI meanwhile. On success
 * it hides this popup and raises "JoinDungeon".
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UIDungeonUseSummon : MonoBehaviour
{
    #region Load Prefab
    private static UIDungeonUseSummon mInstance;
    private static GameAssetRequest request;
    public static IEnumerator Init()
    {
        if (mInstance == null)
        {
            Global.locked = true;
            request = GameAssets.LoadAsync<GameObject>("DungeonUI/UI_DungeonUseSummon");
            yield return request;
            mInstance = Instantiate(request.asset as GameObject).GetComponent<UIDungeonUseSummon>();
            Global.locked = false;
        }
        yield return mInstance.Show();
    }
    #endregion

    public Popup popup;
    public Text detail;

    void Awake()
    {
        detail.text = string.Format(Language.GetText("UI.Dungeon.UseSummon.Detail"), 
            Language.GetText("UI.Dungeon.BossName"),
            DungeonData.dataBase.summonConsume);
        popup.isPopup = false;
    }

    IEnumerator Show()
    {
        yield return popup.Show();
    }

    public void Hide()
    {
        StartCoroutine(popup.Hide());
    }

    public void EnterDungeon()
    {
        StartCoroutine(Enter());
    }

    /// <summary>
    /// The battle UI loads while the create request is in flight, and the flag is polled only after
    /// that load ends. On a nonzero result the loading state is cleared, a network error is shown
    /// and this popup stays open.
    /// </summary>
    IEnumerator Enter()
    {
        Global.loadingActive = true;
        StartCoroutine(DungeonSceneManager.data.Request(DungeonData.Classify.create));
        yield return UIDungeonBattle.Init();
        while (DungeonSceneManager.data.isRequesting[DungeonData.Classify.create])
        {
            yield return null;
        }
        if (DungeonSceneManager.data.requestReturn[DungeonData.Classify.create] != 0)
        {
            Global.loadingActive = false;
            NetUtils.BadNetwork();
            yield break;
        }
        Hide();
        Global.loadingActive = false;
        EventCenter.Invoke("JoinDungeon", DungeonData.Classify.create);
    }

    void OnDestroy()
    {
        mInstance = null;
        request.Unload();
    }
}
