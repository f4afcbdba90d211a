/*
 * Shared behaviour for the activity-center buttons. Awake finds and clears the time and content
 * labels, and a subclass then assigns _data and calls ChangeIconAndContent. Clicks go through
 * OnBtnClick to the BtnClick coroutine, which opens the panel matching _data.id. While that
 * panel's routine runs, Global.activityVisible is false, which blocks further clicks here and
 * makes ActivityCenter hide itself. Update refreshes the countdown label about once a second and
 * raises ActivitiesUpdate when a countdown runs out.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class ActBtnBase : MonoBehaviour
{
    Text time;
    Text content;
    /// <summary>
    /// Time.time of the last countdown refresh, used by Update to throttle UpdateRemainTime to
    /// about once per second.
    /// </summary>
    float updateTime;
    /// <summary>
    /// Set by the subclass. While it is null, UpdateRemainTime does nothing and updateData reports
    /// false.
    /// </summary>
    protected ActivityCenterDataBase _data;
    void Awake ()
    {
        time = transform.FindChild("time").GetComponent<Text>();
        time.text = string.Empty;
        content = transform.FindChild("content").GetComponent<Text>();
        content.text = string.Empty;
        updateTime = 0;
    }
    protected void OnBtnClick ()
    {
        // Ignored while the game is busy, while the camera is outside play or island view, or
        // while a panel opened by an earlier click is still running.
        if (Global.busy || !Global.camera.isPlayOrIsland || !Global.activityVisible)
            return;
        StartCoroutine(BtnClick());
    }

    IEnumerator BtnClick ()
    {
        Global.activityVisible = false;
        switch (_data.id)
        {
            case "loginReward":
                yield return UIDailyBonus.Show(false);
                break;
            case "invite":
                // Stores today's date value so that ActButton.updateData stops forcing the invite
                // red point until the stored value falls behind the current date.
                PlayerPrefs.SetInt("InviteActionData", Convert.ToInt32(Utils.GetDate()));
                yield return InviteActivities.show(0.4f);
                break;
            case "firstPay":
                // If the first-pay model says it need not be shown, nothing opens, but the notice
                // is still cleared below.
                if (UIFirstPay.model.needShow)
                {
                    UIFirstPay.source = "firstPay_click";
                    yield return UIFirstPay.Show(Utils.Hash(
                        "skipType", ShopType.Energy,
                        "hasOpen", true
                        ), Config.MainUITweenDuration, null);
                }
                break;
            case "olTime":
                yield return UIOnline.Show();
                break;
            case "dailyTask":
                yield return UIDailyTask.Show(Config.MainUITweenDuration);
                break;
            case "pic":
                yield return UIPuzzle.Show();
                break;
            case "vip":
                yield return UIVIP.Show(null, Config.MainUITweenDuration);
                break;
            case "callBack":
                if (!Global.isGuest)
                    yield return UIRecallFriends.Show();
                break;
            case "chat":
                yield return UIMyFriends.Show(UIMyFriends.showType.globalChat, true, Config.MainUITweenDuration);
                break;
            case "dungeon":
                // The dungeon opens directly once the current island id reaches the open value of
                // the dungeon ExtData; below it, the unlock panel is shown instead.
                if (Global.islandData.islandId >= ActivityModule.mInstance.extDatas["dungeon"].open)
                {
                    yield return DungeonSceneManager.EnterDungeon(0);
                }
                else
                {
                    yield return UIDungeonUnlock.Init();
                }
                break;
            case "christmas":
                yield return UIPuzzleSanta.Init();
                break;
            case "discount":
                yield return InitializeAndShowShop();
                break;
        }
        // Reached only after the yielded Show routine completes, so the red-point flag clears and
        // clicks re-enable only at that point.
        _data.notice = false;
        Global.activityVisible = true;
    }

    IEnumerator InitializeAndShowShop ()
    {
        Global.locked = true;
        float timeMark = Time.time;
        yield return UIShop.Initialize();
        // Pads the wait so that shop initialization plus this delay lasts
        // Config.MainUITweenDuration. For example, a 0.3 s duration and a 0.1 s initialization
        // give a 0.2 s wait, with Global.locked held throughout.
        yield return new WaitForSeconds(Config.MainUITweenDuration - (Time.time - timeMark));
        UIShop.Show(3);
        Global.locked = false;
    }

    protected void ChangeIconAndContent ()
    {
        SetImgAndContent(Global.assets.activeIcon.GetSprite(_data.id));
    }

    /// <summary>
    /// Base check used by subclasses: false means no data has been assigned yet.
    /// </summary>
    public virtual bool updateData () { return !(_data == null); }

    void SetImgAndContent (Sprite sp)
    {
        // A missing sprite keeps the prefab's current icon. The content text is set either way,
        // and stays null when the JSON had no dis field.
        if (sp != null)
        {
            Image iconSpt = transform.FindChild("Button/Icon").GetComponent<Image>();
            iconSpt.sprite = sp;
            iconSpt.SetNativeSize();
        }
        content.text = _data.content;
    }
    void Update ()
    {
        if (Time.time - updateTime >= 1)
        {
            UpdateRemainTime();
            updateTime = Time.time;
        }
    }

    void UpdateRemainTime()
    {
        // Only activities whose JSON carried remainTime show a countdown.
        if (_data == null || !_data.needShowRemain)
            return;

        if (_data.remainTimeSpan.TotalSeconds <= 0)
        {
            // After expiry is handled, the label reads 00:00:00 and needShowRemain is false, so
            // ActivitiesUpdate is raised once per expiry.
            if (time.text.Equals("00:00:00"))
                return;
            _data.needShowRemain = false;
            bool done = true;
            if (_data.id.Equals("firstPay"))
            {
                done = false;
            }
            // ActivityCenter.OnNumUpdate listens for this and rebroadcasts updateData to every
            // button one frame later.
            EventCenter.Invoke("ActivitiesUpdate", Utils.Hash("id", _data.id, "done", done, "notice", false));
            time.text = "00:00:00";
        }
        else
        {
            time.text = _data.remainTime;
        }
    }
}
