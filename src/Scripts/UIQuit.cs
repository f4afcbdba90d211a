/*
 * ShowInternal loads the dialog prefab once, keeps it across scenes and then shows it; the loading
 * flag makes a call that arrives mid-load wait instead of loading a second copy. isForce is never
 * cleared in this class, so once the dialog is forced it stays uncancellable.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

/// <summary>
/// 退出游戏确认框：Show可取消；ShowForce（服务器要求退出）只能退出，返回键也不再响应
/// </summary>
public class UIQuit : MonoBehaviour
{
    private static UIQuit mInstance;
    private static GameAssetRequest request;
    private static bool loading;

    public static bool isForce;

    public Popup popup;
    public Button confirmButton;
    public Button cancelButton;

    void Awake()
    {
        popup.independent = true;
        confirmButton.onClick.AddListener(Application.Quit);
        cancelButton.onClick.AddListener(Hide);
    }

    void OnDestroy()
    {
        request.Unload();
    }

    public static void Show()
    {
        CoroutineProxy.StartWithoutStop(ShowInternal());
    }

    public static void ShowForce()
    {
        isForce = true;
        CoroutineProxy.StartWithoutStop(ShowInternal());
    }

    static IEnumerator ShowInternal()
    {
        while (loading)
        {
            yield return null;
        }
        if (mInstance == null)
        {
            loading = true;
            request = GameAssets.LoadAsync<GameObject>("Confirm/UI_Quit");
            yield return request;
            mInstance = Instantiate(request.asset as GameObject).GetComponent<UIQuit>();
            DontDestroyOnLoad(mInstance.gameObject);
            loading = false;
        }
        // Applied even when the dialog is already open, so ShowForce on an open normal dialog
        // still hides Cancel.
        mInstance.cancelButton.gameObject.SetActive(!isForce);
        // Already visible: no second window registration and no second show.
        if (mInstance.popup.visible)
        {
            yield break;
        }
        // A forced dialog is not registered with back handling, so nothing can close it that way.
        if (!isForce)
        {
            BackInfo info = new BackInfo(mInstance.name);
            info.close = mInstance.Hide;
            EventCenter.Invoke("WindowChange", info);
        }
        yield return mInstance.popup.Show(false);
    }

    void Hide()
    {
        if (isForce)
        {
            return;
        }
        CoroutineProxy.Start(popup.Hide(false));
        EventCenter.Invoke("CloseWindow", new BackInfo(name));
    }
}
