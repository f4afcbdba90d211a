/*
 * One row of the daily task list. Init draws the task's first reward icon and amount, its
 * localized description, the progress text and bar, and a button. That button either claims the
 * reward or jumps to where the task can be done. Claiming posts the task id to task/reward/,
 * applies the returned user data, marks the task rewarded and redraws the row through Init. The go
 * path closes the task panel and then opens the screen or camera state that matches the task id.
 */
using System.Collections;
using LitJson;
using UnityEngine;
using UnityEngine.UI;

public class UIDailyTaskItem : MonoBehaviour
{
    [SerializeField]
    private RectTransform schedule;
    [SerializeField]
    private Image icon;
    [SerializeField]
    private Text desc;
    [SerializeField]
    private Text proportion;
    [SerializeField]
    private Text reward;
    [SerializeField]
    private GameObject btn;
    [SerializeField]
    private GameObject done;
    [SerializeField]
    private Sprite btnGreen;
    [SerializeField]
    private Sprite btnYellow;

    private DailyTaskData data;

    public void Init(DailyTaskData data)
    {
        this.data = data;

        // Only the first reward key is shown, because the loop breaks after one. Sprites are
        // grouped three per reward kind, with money 0, tili 1 and diamond 2; any other key also
        // counts as 0. The task type picks the sprite inside a group; for example, diamond with
        // type 1 gives 2*3+1 = 7.
        foreach (string j in data.rewards.Keys)
        {
            int index = 0;
            switch (j)
            {
                case "tili":
                    index = 1;
                    break;
                case "money":
                    index = 0;
                    break;
                case "diamond":
                    index = 2;
                    break;
            }
            index *= 3;
            index += (int)data.type;

            icon.sprite = UIDailyTask.GetItemSprite(index);
            icon.SetNativeSize();
            reward.text = string.Format("X{0}", FormatNum(data.rewards[j]));
            break;
        }
        // The text key is built from the task id, and the target count fills its {0}.
        desc.text = string.Format(Language.GetText(string.Format("UI.DailyTask.desc.{0}", data.id)),
            Utils.FormatNum(data.max));
        proportion.text = string.Format("{0}/{1}", FormatNum(data.cur), FormatNum(data.max));
        if (data.cur > 0)
        {
            // Bar width runs from 13 to 110 with the progress fraction; for example, cur 1 of max
            // 4 gives 13 + 0.25*97 = 37.25. With no progress the bar width is 0.
            schedule.sizeDelta = new Vector2(Mathf.Lerp(13, 110, data.schedule), 13);
        }
        else
        {
            schedule.sizeDelta = new Vector2(0, 13);
        }
        switch (data.id)
        {
            case DailyTaskModule.FRIEND_CALL:
            case DailyTaskModule.VIP:
            case DailyTaskModule.INVITE:
                btn.SetActive(data.cur < data.max);
                break;
        }
        // The button stays while the reward is untaken; otherwise the done mark replaces it and
        // the rest of the row setup is skipped.
        btn.SetActive(!data.hasReward);
        if (btn.activeSelf == false)
        {
            done.SetActive(true);
            return;
        }
        else
        {
            done.SetActive(false);
        }
        // Green claim style once the target is reached, yellow go style before. Any Outline on the
        // label is destroyed before Language.SetEffect restyles it.
        btn.GetComponent<Image>().sprite = data.isDone ? btnGreen : btnYellow;
        Text btn_Text = btn.GetComponentInChildren<Text>();
        Outline outline = btn_Text.GetComponent<Outline>();
        if (outline != null)
        {
            Destroy(outline);
        }
        Language.SetEffect(btn_Text.gameObject, 
            data.isDone ? Language.TextEffectType.bonusClaim : Language.TextEffectType.btnNormal3, 
            btn_Text.fontSize, 1);
        btn_Text.text = data.isDone ?
            Language.GetText("UI.DailyTask.claim") : 
            Language.GetText("UI.DailyTask.btnGo");
    }

    /// <summary>
    /// Integer division truncates; for example, 1500 gives 1k and 2999999 gives 2m.
    /// </summary>
    private string FormatNum(int num)
    {
        if (num >= 1000000)
        {
            return string.Format("{0}m", num / 1000000);
        }
        else if (num >= 1000)
        {
            return string.Format("{0}k", num / 1000);
        }
        else
        {
            return num.ToString();
        }
    }

    /// <summary>
    /// A done task is claimed. Global.loadingActive stays on until the response arrives, and a ret
    /// that is non-zero or missing shows the bad-network prompt instead.
    /// </summary>
    public void OnBtnClick()
    {
        if (data.isDone)
        {
            WWWForm form = new WWWForm();
            form.AddField("id", data.id);
            Global.loadingActive = true;
            HTTP.Submit("task/reward/", form,
                (json) =>
                {
                    Global.loadingActive = false;
                    if (JsonUtils.GetInt(json, "ret", int.MinValue) == 0)
                    {
                        UserProperty.Update(JsonUtils.GetJson(json, "data")).Settings();

                        data.hasReward = true;
                        Init(data);
                    }
                    else
                    {
                        NetUtils.BadNetwork();
                    }
                });
        }
        else
        {
            // Closes the task panel first, which also refreshes the activity notice, and then
            // routes by task id. Ids not listed here only close the panel.
            GetComponentInParent<UIDailyTask>().OnBtnCloseClick();
            switch (data.id)
            {
                case DailyTaskModule.FRIEND_CALL:
                    CoroutineProxy.Start(UIRecallFriends.Show());
                    break;
                case DailyTaskModule.VIP:
                    CoroutineProxy.Start(UIVIP.Show());
                    break;
                case DailyTaskModule.INVITE:
                    CoroutineProxy.Start(Go2Invite());
                    break;
                case DailyTaskModule.FRIEND_GIFT:
                    CoroutineProxy.Start(UIMyFriends.Show(UIMyFriends.showType.freeSpins, false));
                    break;
                case DailyTaskModule.COLLECT_MINE:
                case DailyTaskModule.BUY_SHELL:
                    // Only sets PearlController.goToPearl; nothing is opened here.
                    PearlController.goToPearl = true;
                    break;
                case DailyTaskModule.COLLECT_FISH:
                    CoroutineProxy.Start(Go2Map());
                    break;
                case DailyTaskModule.DUNGEON:
                    CoroutineProxy.Start(DungeonSceneManager.EnterDungeon(0));
                    break;
                case DailyTaskModule.ACT_OLTIME:
                    CoroutineProxy.Start(UIOnline.Show());
                    break;
                case DailyTaskModule.COST_MONEY:
                case DailyTaskModule.BUILDING:
                    CoroutineProxy.Start(Go2Build());
                    break;
                case DailyTaskModule.PET_FEED_EXP:
                case DailyTaskModule.PET_FEED_HEART:
                    CoroutineProxy.Start(UIPet.ShowPets());
                    break;
                case DailyTaskModule.STEAL:
                case DailyTaskModule.ATTACK:
                    // Moves the camera to Play only from Island; in any other state this does
                    // nothing.
                    if (Global.camera.status == CameraStatus.Island)
                    {
                        CoroutineProxy.Start(Global.camera.Play(CameraStatus.Play));
                    }
                    break;
                case DailyTaskModule.HAD_PAY:
                    UIShop.Show(-1);
                    break;
            }
        }
    }

    private IEnumerator Go2Invite()
    {
        // Waits one frame before routing to the friends screen.
        yield return null;
        FriendsController.GetInstance().Route();
    }

    private IEnumerator Go2Map()
    {
        // Builds the map UI on first use before switching to the map.
        if (MapManager.Instance.uiMap == null)
        {
            yield return MapManager.Instance.InitMapUI();
        }
        MapManager.Instance.ToMap();
    }

    /// <summary>
    /// Brings the camera to the island before opening the upgrade UI. From Play or ToPlay it plays
    /// the move; from ToIsland it waits frame by frame until the move ends. The UI opens only if
    /// the camera is at Island afterwards.
    /// </summary>
    private IEnumerator Go2Build()
    {
        if (Global.camera.status == CameraStatus.Play
           || Global.camera.status == CameraStatus.ToPlay)
        {
            yield return Global.camera.Play(CameraStatus.Island);
        }
        else if (Global.camera.status == CameraStatus.ToIsland)
        {
            while (Global.camera.status != CameraStatus.Island)
            {
                yield return 0;
            }
        }
        if(Global.camera.status == CameraStatus.Island)
        {
            UIIslandUpgrade.Show();
        }
    }
}
