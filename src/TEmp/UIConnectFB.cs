/*
 * Shows a popup asking a guest to connect Facebook. The prefab is loaded once into a static
 * instance, and Awake builds a list of reason items under the title. Show registers a back
 * handler, records today's date and opens the popup. Hiding fires CloseWindow and then the onClose
 * callback from the latest Show; the Facebook button raises BindAccount.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Facebook.Unity;
using LitJson;
using UnityEngine.Events;

public class UIConnectFB : MonoBehaviour
{
    #region Character

    [SerializeField]
    private GameObject itemPrefab;
    public GameObject title;
    [SerializeField]
    private Sprite[] sprite = new Sprite[2];
    
    static GameAssetRequest requestMain;
    static UIConnectFB mInstance;
 
    private Popup popup;
    /// <summary>
    /// Static, so each Show replaces the callback of the previous one.
    /// </summary>
    static UnityAction _onClose = null;

    void Awake()
    {
        popup = gameObject.GetComponent<Popup>();
        ShowConnectDescList();
        EventCenter.AddListener("NewIsland", ChangeText);
    }

    public static IEnumerator Initialize()
    {
        if (mInstance == null)
        {
            requestMain = GameAssets.LoadAsync<GameObject>("InviteFriend/UI_Friends_ConnectFB");
            yield return requestMain;

            GameObject go = Instantiate(requestMain.asset as GameObject) as GameObject;
            go.name = "UI_Friends_ConnectFB";
            mInstance = go.GetComponent<UIConnectFB>();
        }
    }

    public static void Show(UnityAction onClose = null, bool inviteImmediate = false)
    {
        CoroutineProxy.Start(ShowCoroutine(onClose, inviteImmediate));
    }

    /// <summary>
    /// Input stays locked only while the first load runs; later calls reuse the existing instance.
    /// </summary>
    public static IEnumerator ShowCoroutine(UnityAction onClose = null, bool inviteImmediate = false)
    {
        if (mInstance == null)
        {
            Global.locked = true;
            yield return Initialize();
            Global.locked = false;
        }
        mInstance.ShowInternal(onClose, inviteImmediate);
    }
    private void ShowConnectDescList()
    {
        string[] descList = Language.GetArray("UI.friends.connectFB");
        Hashtable ht = new Hashtable();
        GameObject temp = null;
        UIGroupAppear uiGroupAppear = GetComponent<UIGroupAppear>();
        // Each description gets an item with sprite[0], then one bottom item with sprite[1]. With
        // 3 descriptions, items 0 to 2 show the descriptions and item 3 the bottom text.
        uiGroupAppear.items = new GameObject[descList.Length + 2];
        // The first island gets its own title text; the NewIsland event later switches it to the
        // general text.
        if (Global.islandData.islandId == 1)
        {
            title.GetComponent<Text>().text = Language.GetText("UI.friends.connect.firstIsland");
        }
        else
        {
            title.GetComponent<Text>().text = Language.GetText("UI.friends.connect.text");
        }
       
        for (int i = 0, c = descList.Length + 1; i < c; i++)
        {
            temp = Instantiate(itemPrefab) as GameObject;
            temp.name = i.ToString();
            if (i == descList.Length)
            {
                ht["text"] = Language.GetText("UI.friends.connect.bottom");
                ht["pic"] =  sprite[1];
            }
            else
            {
                ht["text"] = descList[i];
                ht["pic"] = sprite[0];
            }
            // The Hashtable is reused for every item, so each receiver must read its values during
            // updateData.
            temp.BroadcastMessage("updateData", ht);
            temp.transform.SetParent(title.transform, false);
            uiGroupAppear.items[i] = temp;
        }
    }
    private void ShowInternal(UnityAction onClose = null, bool inviteImmediate = false)
    {
        _onClose = onClose;
        CoroutineProxy.Start(popup.Show(false));

        BackInfo info = new BackInfo(name);
        info.close = OnBtnBackHide;
        EventCenter.Invoke<BackInfo>("WindowChange", info);//WindowChange
        // Stores today's date as an integer, so Utils.GetDate must return digits only for
        // Convert.ToInt32 to succeed.
        UserPrefs.SetInt("InviteData", System.Convert.ToInt32(Utils.GetDate()));
        EventCenter.Invoke("UpdateNoticeNum");
    }

    public IEnumerator HideInternal()
    {
        // A popup that is already hidden fires neither CloseWindow nor onClose.
        if (popup == null || !popup.visible) yield break;
        BackInfo info = new BackInfo(name);
        EventCenter.Invoke<BackInfo>("CloseWindow", info);
        yield return popup.Hide(false);
        if (_onClose != null) { _onClose(); }
    }

    public void OnBtnBackHide()
    {
        if (mInstance != null)
        {
            CoroutineProxy.Start(HideInternal());
        }
    }

    private  void ChangeText(object obj)
    {
        title.GetComponent<Text>().text = Language.GetText("UI.friends.connect.text");
    }
    public void FBLogin()
    {
        Debug.Log("Connect Facebook.");
        EventCenter.Invoke("BindAccount",1);
    }

    void OnDestroy()
    {
        EventCenter.RemoveListener("NewIsland", ChangeText);
        requestMain.Unload();
    }
    #endregion
}
