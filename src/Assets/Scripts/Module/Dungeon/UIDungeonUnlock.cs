/*
 * Shows the dungeon unlock notice. Init loads and instantiates the window once, then runs Show.
 * Show registers Hide as the close action through the "WindowChange" event, fills the text with
 * the dungeon's open value and shows the popup. It then sets the dungeon notice flag to false via
 * "ActivitiesUpdate". Hide reports the close with isCleanList set and hides the popup.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIDungeonUnlock : MonoBehaviour
{
    #region Load Prefab
    private static UIDungeonUnlock mInstance;
    private static GameAssetRequest request;
    public static IEnumerator Init()
    {
        if (mInstance == null)
        {
            request = GameAssets.LoadAsync<GameObject>("DungeonUnlock/UI_DungeonUnlock");
            yield return request;
            mInstance = Instantiate(request.asset as GameObject).GetComponent<UIDungeonUnlock>();
        }
        yield return mInstance.Show();
    }
    #endregion

    public Popup popup;
    public Text text;
    private float alpha;

    IEnumerator Show()
    {
        // set close callback
        BackInfo info = new BackInfo(mInstance.name);
        info.close = Hide;
        EventCenter.Invoke<BackInfo>("WindowChange", info);

        text.text = string.Format(Language.GetText("UI.Dungeon.Unlock.detail"), ActivityModule.mInstance.extDatas["dungeon"].open);
        yield return popup.Show();

        // Sent only after the popup has finished showing.
        EventCenter.Invoke("ActivitiesUpdate", Utils.Hash("id", "dungeon", "notice", false));
    }

    public void Hide()
    {
        BackInfo closeInfo = new BackInfo(mInstance.name);
        closeInfo.isCleanList = true;
        EventCenter.Invoke<BackInfo>("CloseWindow", closeInfo);
        StartCoroutine(popup.Hide(false));
    }

    void OnDestroy()
    {
        request.Unload();
    }
}
