/*
 * Entry popup created the first time it is needed. Show loads and instantiates the prefab, holding
 * Global.locked during the load, then opens the popup and registers with the back stack. Hide asks
 * for the whole back list to be cleared and closes the popup. Go hides the popup and, during
 * island view, moves the camera back to play.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 入场界面
/// </summary>
public class UIToPlay : MonoBehaviour
{
    private static UIToPlay mInstance;
    private static GameAssetRequest request;

    private Popup popup;


    private void Awake()
    {
        popup = GetComponent<Popup>();
    }
    private void OnDestroy()
    {
        request.Unload();
    }
    static public void Show()
    {
        CoroutineProxy.Start(ShowAsync());
    }
    //加载入场界面
    static IEnumerator ShowAsync()
    {
        if (mInstance == null)
        {
            // Input stays locked only during the first load; later calls show the existing
            // instance at once.
            Global.locked = true;
            request = GameAssets.LoadAsync<GameObject>("ToPlay/UI_ToPlay");
            yield return request;
            GameObject go = Instantiate(request.asset as GameObject) as GameObject;
            mInstance = go.GetComponent<UIToPlay>();
            Global.locked = false;
        }
        mInstance.ShowInternal();
    }

    //加载完毕并显示入场界面
    void ShowInternal()
    {
        CoroutineProxy.Start(popup.Show());

        BackInfo info = new BackInfo(name);
        info.close = Hide;
        EventCenter.Invoke("WindowChange", info);
    }
    public void Hide()
    {
        //如果点击的是关闭按钮，需要把所有返回栈里存储的界面关了
        BackInfo info = new BackInfo(name);
        // Tells the back-stack handler to close every stored window, not only this one.
        info.isCleanList = true;
        EventCenter.Invoke("CloseWindow", info);

        CoroutineProxy.Start(popup.Hide());
    }
    public void Go()
    {
        //隐藏自己
        Hide();

        //岛游中可能出现点击前进按钮或者重玩按钮，退回
        if (Global.camera.status == CameraStatus.Island)
        {
            // Moves the camera from island view to play with a duration of 0.
            CoroutineProxy.Start(Global.camera.Play(CameraStatus.Play, 0f));
        }
    }
}
