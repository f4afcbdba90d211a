/*
 * Shows the popup listing puzzle messages. Initialize loads the item prefab before the panel,
 * since Awake builds the pool from it and connects the VirtualList callbacks. ShowPanel registers
 * the window, starts the popup animation and, at the same time, fetches the message array; the
 * list then builds rows on demand through RequestItem and returns them through ReleaseItem. An
 * empty or missing array shows the no-message view.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIPuzzleMsg : MonoBehaviour 
{
	public GameObject noMsg;//无消息
	public GameObject msgContainer;//有消息
	public Popup pop;					
	public VirtualList list;//消息
	private static GameObject item;
	private static List<GameAssetRequest> request = new List<GameAssetRequest>();
	public static UIPuzzleMsg mInstance;		
    private ObjectPool objPool;
	private LitJson.JsonData[] jsonList;
	
	public static IEnumerator Initialize()
	{
        if (mInstance != null) yield break;

        request.Add(GameAssets.LoadAsync<GameObject>("Puzzle/UI_PuzzleMsgItem"));
        yield return request[0];
        item = request[0].asset as GameObject;

        request.Add(GameAssets.LoadAsync<GameObject>("Puzzle/UI_PuzzleMsg"));
        yield return request[1];

        mInstance = GameObject.Instantiate(request[1].asset as GameObject).GetComponent<UIPuzzleMsg>();
    }

	public static void Show()
	{
		CoroutineProxy.Start(_Show());
	}

	void Awake()
	{
		objPool = new ObjectPool(item,20,false);	
		list.requestItem = RequestItem;
		list.releaseItem = ReleaseItem;
	}

	private static IEnumerator _Show()
	{
		if(mInstance == null)
		{	
			yield return Initialize();
		}

        CoroutineProxy.Start(mInstance.ShowPanel());
	}

	public IEnumerator ShowPanel()
	{
		BackInfo info = new BackInfo(mInstance.name);
		info.close = Hide;
		EventCenter.Invoke("WindowChange",info);

		// The popup animation runs alongside the data request rather than before it.
		CoroutineProxy.Start(ShowDelegate());
		yield return RequestData();

		// A failed request leaves jsonList as it was, which is null when no earlier request
		// succeeded, and that leads to the no-message view.
		if(jsonList==null||jsonList.Length==0)
		{
			noMsg.gameObject.SetActive(true);
			msgContainer.gameObject.SetActive(false);
			yield break;
		}
		else
		{
			list.Rebuild(jsonList.Length);
			noMsg.gameObject.SetActive(false);
			msgContainer.gameObject.SetActive(true);		
		}
	}



	private IEnumerator ShowDelegate()
	{
        yield return pop.Show(true);
	}

	public void Hide()
	{
		// The list is cleared before the hide animation starts, which returns its rows through
		// ReleaseItem.
		list.ClearList();
		CoroutineProxy.Start(hideDelegate());
	}

	private IEnumerator hideDelegate()
	{
		BackInfo info = new BackInfo(mInstance.name);
		EventCenter.Invoke("CloseWindow",info);		
        yield return pop.Hide(true);		
	}	

	private IEnumerator RequestData()//列表请求
	{
        HTTPOperation request = HTTP.Submit("pic/sendMessage");
        // The global loading indicator is shown only while the request is pending.
        Global.loadingActive = true;
        yield return request;
        Global.loadingActive = false;

        LitJson.JsonData json = request.GetJsonData();

        // A missing "ret" defaults to int.MinValue, so it counts as a failure as well.
        if( JsonUtils.GetInt(json, "ret", int.MinValue) != 0 )
        {
            NetUtils.BadNetwork();
            yield break;
        }

        Parse(json);
	}

	private void Parse(LitJson.JsonData json)
	{
      // Replaces the array and rebuilds the list to its length; ShowPanel rebuilds again with the
      // same count.
      jsonList = null;
      jsonList = JsonUtils.GetArray(json, "data");
      list.Rebuild(jsonList.Length);
	}

	private Transform RequestItem(int index)
	{		
		GameObject go = objPool.Retrive();
		// type is set before username and headId before headUrl, because those setters read the
		// earlier values.
		go.GetComponent<UIPuzzleMsgItem>().type = JsonUtils.GetInt(jsonList[index],"type",0);
		// The "time" value is turned into display text by MessageModel.FormatTime before it
		// reaches the item.
		go.GetComponent<UIPuzzleMsgItem>().farFromNow = MessageModel.FormatTime(JsonUtils.GetInt(jsonList[index],"time",0));
		go.GetComponent<UIPuzzleMsgItem>().picId = JsonUtils.GetInt(jsonList[index],"picId",0);
		go.GetComponent<UIPuzzleMsgItem>().username = JsonUtils.GetString(jsonList[index],"name",string.Empty);
		go.GetComponent<UIPuzzleMsgItem>().isVip = JsonUtils.GetInt(jsonList[index],"vip",0)==1;
		go.GetComponent<UIPuzzleMsgItem>().headId = JsonUtils.GetInt(jsonList[index],"cur_pic",0);
		go.GetComponent<UIPuzzleMsgItem>().headUrl = JsonUtils.GetString(jsonList[index],"fbpic",string.Empty);

		return go.transform;
	}

	private void ReleaseItem(Transform item,int index)
	{
		// Rows go back to the pool, not destroyed.
		objPool.Recycle(item.gameObject);
	}

	void OnDestroy()
	{
		objPool.Destroy();
		objPool = null;
		mInstance = null;

        foreach( GameAssetRequest r in request )
        {
            r.Unload();
        }
        request.Clear();
	}

}
