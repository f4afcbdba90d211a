/*
 * Lets the user type a code and redeem it with the server for a reward. Show loads the prefab once
 * and keeps the instance in a static field, and ShowInternal re-enables the input each time the
 * popup opens. OnExchange first offers the upper-cased text to
 * FeedbackPanel.Commond.ExcuteCommond. Only text it does not accept is posted to code/reward/ by
 * Submit, which keeps the input disabled while the request runs and turns the returned ret code
 * into a tip.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;

public class BonusExchangePanel : MonoBehaviour
{
    private static BonusExchangePanel mInstance;

    public Popup popup;
    public InputField inputField;
    public Button exchangButton;
    public Button fanPageButton;
    public Button closeButton;

    public GameObject content;

    public SkeletonGraphic spineAni;

    static GameAssetRequest request;

    void Awake()
    {
        closeButton.onClick.AddListener(HideInternal);
        exchangButton.onClick.AddListener(OnExchange);
        fanPageButton.onClick.AddListener(ToFansPage);

        popup.independent = true;

        // On the Tencent platform the fan page button is hidden.
        if (Global.platform == Platform.Tencent)
        {
            fanPageButton.gameObject.SetActive(false);
        }
    }

    void OnDestroy()
    {
        request.Unload();
    }

    public static IEnumerator Show()
    {
        if (mInstance == null)
        {
            Global.locked = true;
            request = GameAssets.LoadAsync<GameObject>("Settings/BonusExchangePanel");
            yield return request;

            GameObject prefab = request.asset as GameObject;
            GameObject go = GameObject.Instantiate(prefab);
            mInstance = go.GetComponent<BonusExchangePanel>();
            Global.locked = false;
        }

        yield return mInstance.ShowInternal();
    }

    public IEnumerator ShowInternal()
    {
        BackInfo info = new BackInfo(name);
        info.close = HideInternal;
        EventCenter.Invoke("WindowChange", info);

        // The input field and the exchange button are enabled on every show, matching the state
        // that Submit restores after a request.
        inputField.interactable = true;
        exchangButton.interactable = true;
        SettingsPanel.OnChildShow(false);
        yield return popup.Show(false);
    }

    void HideInternal()
    {
        BackInfo info = new BackInfo(name);
        EventCenter.Invoke("CloseWindow", info);
        SettingsPanel.OnChildHide(false);
        CoroutineProxy.Start(popup.Hide(false));
    }

    public void OnExchange()
    {
        // Empty text does nothing, and no request is sent.
        if (string.IsNullOrEmpty(inputField.text))
        {
            return;
        }

        // When ExcuteCommond returns true, the field is cleared and no server request is made.
        if (FeedbackPanel.Commond.ExcuteCommond(inputField.text.ToUpper()))
        {
            inputField.text = string.Empty;
            return;
        }

        // Both controls stay disabled until Submit reaches its end, so this panel cannot start a
        // second request in the meantime.
        inputField.interactable = false;
        exchangButton.interactable = false;

        CoroutineProxy.Start(Submit(inputField.text));
    }

    public void ToFansPage()
    {
        Utils.ToFansPage();
    }





    IEnumerator Submit(string text)
    {
        // 请求服务器发奖,关闭面板
        WWWForm form = new WWWForm();
        form.AddField("code", text);

        HTTPOperation httpOperation = HTTP.Submit("code/reward/", form);
        yield return httpOperation;

        LitJson.JsonData json = httpOperation.GetJsonData();
        // If "ret" is missing, it becomes int.MinValue, which falls to the default case below and
        // reports a bad network.
        int ret = JsonUtils.GetInt(json, "ret", int.MinValue);
        string tipText = string.Empty;
        // On success the tip shows the server's rewardDesc, this panel and SettingsPanel are both
        // hidden, and the whole response goes to UserProperty.Update.
        if (ret == 0)
        {
            tipText = JsonUtils.GetString(json, "rewardDesc", string.Empty);
            TopTip.Show(tipText);

            HideInternal();
            SettingsPanel.Hide();

            UserProperty.Update(json);
        }
        else
        {
            // Codes -1 and -3 share the invalid-code text. Any other code calls
            // NetUtils.BadNetwork and leaves tipText empty, so no tip is shown.
            switch (ret)
            {
                case 1:
                    tipText = Language.GetText("BonusExchange.exchanged"); break;
                case -3:
                case -1:
                    tipText = Language.GetText("BonusExchange.invalidCode"); break;
                case -2:
                    tipText = Language.GetText("BonusExchange.errorTime"); break;
                case -4:
                    tipText = Language.GetText("BonusExchange.exchangedFull"); break;
                default:
                    NetUtils.BadNetwork(); break;
            }

            if (!string.IsNullOrEmpty(tipText))
            {
                TopTip.Show(tipText);
            }
        }

        // Runs after both success and failure: the field is cleared and both controls are enabled
        // again.
        inputField.text = string.Empty;

        inputField.interactable = true;
        exchangButton.interactable = true;
    }
}
