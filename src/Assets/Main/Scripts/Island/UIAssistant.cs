/*
 * Shows the shark assistant's help popup. Init loads and instantiates the prefab only on its first
 * call, holding Global.locked while it loads, and reuses that instance after that. Each call
 * announces the window through WindowChange with OnCloseClick as its close action, then waits for
 * the popup to show. Closing sends CloseWindow and hides the popup.
 */
using System.Collections;
using UnityEngine;

// 鲨鱼助手的说明面板, 由 SharkAssistant 和宠物界面的助手按钮打开
public class UIAssistant : MonoBehaviour
{
    public static UIAssistant mModel;
    private static GameAssetRequest request;
    public Popup popup;

    public static bool visible
    {
        get { return mModel != null && mModel.popup.visible; }
    }

    public static IEnumerator Init()
    {
        if (mModel == null)
        {
            Global.locked = true;
            request = GameAssets.LoadAsync<GameObject>("Main/UIAssistant");
            yield return request;
            mModel = Instantiate(request.asset as GameObject).GetComponent<UIAssistant>();
            Global.locked = false;
        }
        BackInfo info = new BackInfo(mModel.name);
        info.close = mModel.OnCloseClick;
        EventCenter.Invoke("WindowChange", info);
        yield return mModel.popup.Show(false);
    }

    //关闭按钮 (prefab)
    public void OnCloseClick()
    {
        EventCenter.Invoke("CloseWindow", new BackInfo(name));
        StartCoroutine(popup.Hide(false));
    }

    void OnDestroy()
    {
        request.Unload();
    }
}
