/*
 * Shows a reward popup and lets the calling coroutine wait until the reward is claimed. Show loads
 * the prefab once, and Awake stores the instance, the popup and the text. ShowInternal waits while
 * Global.busy is set, fills the text from the reward JSON and shows the popup. It then waits until
 * the popup is inactive and, unless the popup was destroyed, until completed is set. GetRewardBtn
 * starts Reward, which posts reward/action/ and sets completed after UserProperty.Update finishes.
 */
using LitJson;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UIPushReward : MonoBehaviour
{
    private static UIPushReward mInstance;
    static GameAssetRequest request;
    Popup popup;

    Text txt;
    bool completed;
    void Awake()
    {
        // Awake sets mInstance too, so Show reuses any instance that already exists instead of
        // loading the prefab.
        mInstance = this;
        popup = gameObject.GetComponent<Popup>();
        txt = transform.FindChild("Container/Background/Text").GetComponent<Text>();
    }

    public static IEnumerator Show(JsonData json)
    {
        if (mInstance == null)
        {
            request = GameAssets.LoadAsync<GameObject>("QuickBuy/UI_PushReward");
            yield return request;

            GameObject prefab = request.asset as GameObject;
            GameObject go = GameObject.Instantiate(prefab);

            mInstance = go.GetComponent<UIPushReward>();
        }

        yield return mInstance.ShowInternal(json);
    }

    void OnDestroy()
    {
        request.Unload();
    }

    IEnumerator ShowInternal(JsonData json)
    {
        // completed is reset on each show, so every caller waits for a fresh claim.
        completed = false;

        while (Global.busy)
        {
            yield return 0;
        }

        string str = string.Empty;
        str = PropertyUtils.GetText(json);

        // Empty reward text leaves the prefab's existing text unchanged.
        if (!string.IsNullOrEmpty(str))
        {
            txt.text = string.Format(Language.GetText("PushReward.reward"), str);
        }

        yield return mInstance.popup.Show(false);

        while (popup != null && popup.gameObject.activeSelf)
        {
            yield return 0;
        }

        // If the popup was destroyed, the wait ends here without waiting for completed.
        if (popup == null)
        {
            yield break;
        }

        do
        {
            yield return 0;
        }
        while (!completed);
    }

    public void GetRewardBtn()
    {
        CoroutineProxy.Start(Reward());
    }

    IEnumerator Reward()
    {
        HTTPOperation httpOperation = HTTP.Submit("reward/action/");
        yield return httpOperation;

        JsonData jsondata = httpOperation.GetJsonData();

        // A missing ret defaults to 0 and counts as success. Any other value reports a bad network
        // and leaves completed false.
        if (JsonUtils.GetInt(jsondata, "ret", 0) != 0)
        {
            NetUtils.BadNetwork();
            yield break;
        }


        if (popup.visible)
        {
            CoroutineProxy.Start(popup.Hide(false));
        }

        // completed is set only after the user property update has finished.
        yield return UserProperty.Update(jsondata).WaitForCompletion();

        completed = true;
    }
}
