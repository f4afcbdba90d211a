/*
 * Plays the post-login sequence as one coroutine, each step awaited before the next: a steal or
 * attack sequence when the login data names targets, then the notice board, Facebook reward,
 * system reward, VIP reward and message check. The public running flag is true from the first step
 * until the message check finishes. It stays untouched when the user is still in the guide (guide
 * not 0), since the coroutine exits at once.
 */
using LitJson;
using System.Collections;
using UnityEngine;

public static class LoginTaskQueue
{
    public static bool running = false;
    public static IEnumerator Run(JsonData data)
    {
        if (Global.userData.guide != 0)
            yield break;

        running = true;

        if (data.Keys.Contains("stealTarget"))
        {
            // Set before Steal so the pet guide flag is ready when the steal sequence starts;
            // guideTag 1 means true, and a missing key reads as 0.
            PetGuide.needPetGuide = JsonUtils.GetInt(data, "guideTag", 0) == 1;
            yield return Steal(data);
        }
        if (data.Keys.Contains("fireTarget"))
        {
            yield return Attack(data);
        }

        yield return UINoticeBoard.RequestData();
        if (Global.userData.connectFbReward == 1)
        {
            yield return FBReward();
        }
        if (JsonUtils.GetJson(JsonUtils.GetJson(data, "system_reward"), "reward") != null)
        {
            yield return UIPushReward.Show(JsonUtils.GetJson(JsonUtils.GetJson(data, "system_reward"), "reward"));
        }

        if (JsonUtils.GetInt(data, "vipReward", 0) == 1)
        {
            yield return VIPReward();
        }

        yield return UIMessage.LoginCheck();

        running = false;
    }

    private static IEnumerator Steal(JsonData data)
    {
        // Expects at least three entries under stealTarget; each is parsed into its own
        // IslandData.
        IslandData[] islandDatas = new IslandData[3];
        for (var i = 0; i < 3; i++)
        {
            islandDatas[i] = new IslandData();
            islandDatas[i].Parse(data["stealTarget"][i]);
        }

        // Wheel.playing stays true from initialization until the camera has gone to the steal view
        // and come back to Play; the three waits below mark those stages.
        Wheel.playing = true;
        EventCenter.Invoke("StealInitialize", null);
        while (Global.gameStatus != GameStatus.Playing)
            yield return 0;

        EventCenter.Invoke("Steal", islandDatas);
        while (Global.camera.status != CameraStatus.ToSteal)
            yield return 0;
        while (Global.camera.status != CameraStatus.Play)
            yield return 0;
        Wheel.playing = false;
    }

    private static IEnumerator Attack(JsonData data)
    {
        JsonData fireData = new JsonData();
        // Only fireTarget is copied into a fresh JsonData, so Attack listeners receive just that
        // key.
        fireData["fireTarget"] = data["fireTarget"];

        Wheel.playing = true;
        EventCenter.Invoke("AttackInitialize", null);
        while (Global.gameStatus != GameStatus.Playing)
            yield return 0;
        EventCenter.Invoke("Attack", fireData);
        while (Global.camera.status != CameraStatus.ToAttack)
            yield return 0;
        while (Global.camera.status != CameraStatus.Play)
            yield return 0;
        Wheel.playing = false;
    }
    private static IEnumerator FBReward()
    {
        yield return ConnectFBReward.Initialize(false);
        // Waits until nothing else is busy and the camera is back in Play before showing the
        // panel.
        while (Global.busy || Global.camera.status != CameraStatus.Play)
            yield return 0;
        GameObject go = ConnectFBReward.Show();
        // The wait ends when the returned object compares equal to null, as Unity objects do once
        // destroyed; a fixed 4-second pause follows.
        while (go != null)
            yield return 0;
        yield return new WaitForSeconds(4);
    }

    private static IEnumerator VIPReward()
    {
        int retryTimes = 5;
        JsonData data = null;
        // Up to five attempts: retryTimes is tested before it is decremented, giving 5, 4, 3, 2,
        // 1; each failure waits 3 seconds, the last one included.
        while (retryTimes-- > 0)
        {
            HTTPOperation vipOperation = HTTP.Submit("props/reward/");
            yield return vipOperation;
            var json = vipOperation.GetJsonData();

            data = JsonUtils.GetJson(json, "data");

            if (JsonUtils.GetInt(json, "ret", int.MinValue) == 0 && data != null)
                break;

            yield return new WaitForSeconds(3);
        }

        // data holds the last attempt's result; when it is null the VIP effect and property update
        // are skipped.
        if (data != null)
        {
            while (Global.busy || Global.camera.status != CameraStatus.Play)
                yield return 0;

            yield return UserProperty.PlayVIPEffect();
            yield return UserProperty.WaitForOtherAnimation();
            yield return UserProperty.Update(data).WaitForCompletion();
        }
    }

    private static IEnumerator DailyBonus()
    {
        while (!ActivityModule.isDataBack)
            yield return 0;

        if (ActivityModule.mInstance.actDatas != null && ActivityModule.mInstance.actDatas.ContainsKey("loginReward"))
        {
            var actData = ActivityModule.mInstance.actDatas["loginReward"];
            if (actData.notice)
            {
                while (Global.busy || !Global.camera.isPlayOrIsland)
                    yield return 0;

                yield return UIDailyBonus.Show(true);
                actData.notice = false;
            }
        }
    }

}
