/*
 * Show loads the panel prefab once, registers it for back handling, plays the popup and then holds
 * the calling coroutine until isActive drops, which happens through Hide or when the panel is
 * destroyed.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// 评分界面
/// </summary>
public class UIRatePanel : MonoBehaviour
{
    private static UIRatePanel mInstance;
    private static GameAssetRequest request;

    /// <summary>
    /// 评分界面是否在显示
    /// </summary>
    public static bool isActive;

    private Popup popup;

    private void Awake()
    {
        popup = GetComponent<Popup>();
    }

    private void OnDestroy()
    {
        // Clears the flag so that a Show still waiting ends instead of looping forever.
        isActive = false;
        request.Unload();
    }

    /// <summary>
    /// 显示评分界面，直到关闭
    /// </summary>
    public static IEnumerator Show(RateType type)
    {
        isActive = true;
        if (mInstance == null)
        {
            request = GameAssets.LoadAsync<GameObject>("Rate/UI_RatePanel");
            // Later calls reuse the instance and skip the load.
            yield return request;
            mInstance = Instantiate(request.asset as GameObject).GetComponent<UIRatePanel>();
        }
        BackInfo info = new BackInfo(mInstance.name);
        info.close = mInstance.Hide;
        EventCenter.Invoke("WindowChange", info);
        yield return mInstance.popup.Show();
        // Rate also ends this wait, since it calls Hide.
        while (isActive)
        {
            yield return null;
        }
    }

    /// <summary>
    /// 去评分（按钮）
    /// </summary>
    public void Rate()
    {
        Utils.ToAppStore();
        Hide();
    }

    /// <summary>
    /// 关闭（按钮）
    /// </summary>
    public void Hide()
    {
        isActive = false;
        BackInfo info = new BackInfo(name);
        info.isCleanList = true;
        EventCenter.Invoke("CloseWindow", info);
        CoroutineProxy.Start(popup.Hide());
    }
}
