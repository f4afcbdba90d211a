/*
 * Shows the pet unlock popup. Init loads and instantiates the prefab once and keeps its component.
 * Show plays the popup in and registers Hide as the close action through WindowChange. Hide plays
 * it out and sends CloseWindow with the list cleared.
 */
using UnityEngine;
using System.Collections;

public class UIPetUnlock : MonoBehaviour
{
    static GameAssetRequest request;

    public Popup popUp;
    static UIPetUnlock mInstance;

    public static IEnumerator Init()
    {
        if (mInstance == null)
        {
            request = GameAssets.LoadAsync<GameObject>("PetUnlock/UI_PetUnlock");
            yield return request;
            mInstance = ((GameObject)Instantiate(
                                             (GameObject)request.asset
                                         )).GetComponent<UIPetUnlock>();
        }
        mInstance.Show();
    }

    public void Show()
    {
        CoroutineProxy.Start(popUp.Show(true));

        BackInfo info = new BackInfo(name);
        info.close = Hide;
        EventCenter.Invoke("WindowChange", info);
    }

    public void Hide()
    {
        CoroutineProxy.Start(popUp.Hide(true));

        BackInfo info = new BackInfo(name);
        info.isCleanList = true;
        EventCenter.Invoke("CloseWindow", info);
    }

    void OnDestroy()
    {
        request.Unload();
    }
}
