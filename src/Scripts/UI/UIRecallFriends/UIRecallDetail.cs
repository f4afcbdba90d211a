/*
 * Loads and shows a single popup that lists the recall rules, one pooled line per localized tip,
 * each filled with a number from RecallFriendsData.data. Show loads the prefabs on first use,
 * registers the window and pops it up. Hide closes it, recycles the lines and calls the caller
 * back once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UIRecallDetail : MonoBehaviour
{

    public Popup pop;
    public static UIRecallDetail mInstance = null;
    private static GameAssetRequest request;
    public GameObject list;
    private static GameObject item = null;
    private ObjectPool objPool;
    private UnityAction<bool> back;


    public static IEnumerator Initialize()
    {

        if (mInstance != null)
        {
            yield break;
        }

        // The line prefab must load before the panel is instantiated, because the panel's Awake
        // builds its pool from item.
        request = GameAssets.LoadAsync<GameObject>("Recall/UI_Recall_DetailItem");
        yield return request;
        item = request.asset as GameObject;

        request = GameAssets.LoadAsync<GameObject>("Recall/UI_RecallDetail");
        yield return request;
        mInstance = Instantiate(request.asset as GameObject).GetComponent<UIRecallDetail>();

    }
    public static IEnumerator Show(UnityAction<bool> ShowGiftEffect)
    {
        if (mInstance == null)
        {
            yield return Initialize();
        }
        mInstance.back = ShowGiftEffect;
        CoroutineProxy.Start(mInstance.ShowPanel());
        UIRecallFriends.SetMaskActive(true);
    }


    void Awake()
    {
        // A pool of four line objects made from the static item, which Initialize set before
        // instantiating this panel.
        objPool = new ObjectPool(item,4,true);
        
	}

    void OnDestroy()
    {
        // request holds the last asset loaded, which is the panel prefab.
        request.Unload();
    }


    private IEnumerator ShowPanel()
    {
        BackInfo info = new BackInfo(mInstance.name);
        info.close = Hide;
        EventCenter.Invoke("WindowChange", info);
        int i = 0;
        int[] tips_num = new int[5];
        if (RecallFriendsData.data != null)
        {
            tips_num[0] = RecallFriendsData.data.callReward;
            tips_num[1] = RecallFriendsData.data.day;
            tips_num[2] = RecallFriendsData.data.len;
            tips_num[3] = RecallFriendsData.data.max;
            tips_num[4] = RecallFriendsData.data.build;
        }
        else
        {
            tips_num[0] = 0;
            tips_num[1] = 0;
            tips_num[2] = 0;
            tips_num[3] = 0;
            tips_num[4] = 0;
        }
        // Lines are added while the keys Detail0, Detail1 and so on exist. Line i shows the number
        // i + 1 and formats its text with tips_num[i], so Detail1 gets the day value.
        while (Language.ContainsKey(string.Format("UI.friends.Recall.Detail{0}", i)))
        {
            GameObject go = objPool.Retrive();
            go.transform.SetParent(list.transform);
            go.transform.localScale = Vector3.one;
            go.transform.localPosition = Vector3.zero;
            go.transform.GetChild(0).GetComponent<Text>().text = string.Format("{0}.", i + 1);
            go.transform.GetChild(1).GetComponent<Text>().text = string.Format(Language.GetText(string.Format("UI.friends.Recall.Detail{0}", i)), tips_num[i]);
            i++;
        }
        yield return CoroutineProxy.Start(pop.Show(true));
    }
    public void Hide()
    {
        CoroutineProxy.Start(hideDelegate());
        UIRecallFriends.SetMaskActive(false);
    }

    private IEnumerator hideDelegate()
    {
        BackInfo info =  new BackInfo(mInstance.name);
        info.isCleanList = true;
        EventCenter.Invoke("CloseWindow", info);
        yield return CoroutineProxy.Start(pop.Hide(true));
        // Lines return to the pool only after the hide animation has finished.
        objPool.Recycle();
        // back is cleared after one call, so each Show reports to its caller only once.
        if(mInstance.back != null){
            mInstance.back.Invoke(true);
            mInstance.back = null;
        }
    }
}
