/*
 * Checks the server's game/version/ reply against the running version and shows an update popup
 * when the server's version is newer. A ret other than 0, a missing ret, or an empty version
 * counts as a failed check. A failed check and an equal or older version are reported only when
 * showResult is set. The panel prefab is loaded once, instantiated and kept across scene loads in
 * mInstance. A non-zero force hides the close button and sends no WindowChange. Otherwise closing
 * hides the popup through CoroutineProxy and sends CloseWindow.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using LitJson;

/// <summary>
/// 版本更新：向服务器查询最新版本，比当前版本新时提示去商店更新，强制更新时不能关闭
/// </summary>
public class UpdatePanel : MonoBehaviour
{
    private static UpdatePanel mInstance;

    public Popup popup;
    public Text content;
    public Button updateButton;
    public Button closeButton;

    static GameAssetRequest request;

    void Awake()
    {
        popup.independent = true;
        updateButton.onClick.AddListener(Utils.ToAppStore);
        closeButton.onClick.AddListener(HideInternal);
    }

    void OnDestroy()
    {
        request.Unload();
    }

    /// <summary>
    /// showLoading：检查时转菊花（手动检查）；showResult：已是最新版本或检查失败时提示
    /// </summary>
    public static IEnumerator CheckUpdate(bool showLoading, bool showResult)
    {
        // The spinner flag is cleared once the reply arrives, whatever its outcome, before ret is
        // checked.
        if (showLoading) Global.loadingActive = true;
        HTTPOperation operation = HTTP.Submit("game/version/");
        yield return operation;
        if (showLoading) Global.loadingActive = false;

        JsonData json = operation.GetJsonData();
        string version = JsonUtils.GetString(json, "version", string.Empty);
        if (JsonUtils.GetInt(json, "ret", int.MinValue) != 0 || string.IsNullOrEmpty(version))
        {
            if (showResult) NetUtils.BadNetwork();
            yield break;
        }
        if (Utils.GetVersionCode(version) <= Utils.GetVersionCode(Utils.GetVersion()))
        {
            if (showResult) TopTip.Show(Language.GetText("About.latestVersion"));
            yield break;
        }

        if (mInstance == null)
        {
            request = GameAssets.LoadAsync<GameObject>("Settings/UpdatePanel");
            yield return request;
            mInstance = Instantiate(request.asset as GameObject).GetComponent<UpdatePanel>();
            DontDestroyOnLoad(mInstance.gameObject);
        }
        bool force = JsonUtils.GetInt(json, "force", 0) != 0;
        yield return mInstance.ShowInternal(version, force);
    }

    IEnumerator ShowInternal(string version, bool force)
    {
        content.text = Language.GetText(force ? "About.forceUpdate" : "About.newVersion").Replace("{VERSION}", version);
        closeButton.gameObject.SetActive(!force);
        if (!force)
        {
            BackInfo info = new BackInfo(name);
            info.close = HideInternal;
            EventCenter.Invoke("WindowChange", info);
        }
        yield return popup.Show(false);
    }

    void HideInternal()
    {
        CoroutineProxy.Start(popup.Hide(false));
        EventCenter.Invoke("CloseWindow", new BackInfo(name));
    }
}
