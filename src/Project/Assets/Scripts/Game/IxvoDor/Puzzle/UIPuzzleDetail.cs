/*
 * Shows the puzzle rules popup. It loads its item and panel prefabs once, in that order, because
 * Awake builds the item pool from the static item prefab. ShowPanel adds one numbered line for
 * each consecutive localized key UI.Puzzle.Detail0, Detail1 and so on, and fills each line with
 * reward ranges and event times from UIPuzzle.mPuzzleData. Hide closes the window and recycles the
 * lines into the pool.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIPuzzleDetail : MonoBehaviour
{
	public Popup pop;
    public static UIPuzzleDetail mInstance;

    public GameObject list;
    private static GameObject item;
    private ObjectPool objPool;
    private static List<GameAssetRequest> request = new List<GameAssetRequest>();

	private static IEnumerator Initialize()
	{
		// When the panel already exists, nothing is loaded again.
		if(mInstance!=null)
			yield break;

        request.Add(GameAssets.LoadAsync<GameObject>("Puzzle/UI_Puzzle_DetailItem"));
        yield return request[0];
        item = request[0].asset as GameObject;

        request.Add(GameAssets.LoadAsync<GameObject>("Puzzle/UI_PuzzleDetail"));
        yield return request[1];

        mInstance = GameObject.Instantiate(request[1].asset as GameObject).GetComponent<UIPuzzleDetail>();
    }


	/// <summary>
	/// Callers need no coroutine; the show sequence is started through CoroutineProxy.
	/// </summary>
	public static void Show()//显示
	{
		CoroutineProxy.Start(_Show());
	}

	void Awake()
	{
		objPool = new ObjectPool(item,4,true);
	}

	private static IEnumerator _Show()
	{
		if(mInstance == null)
		{
			yield return Initialize();
		}

        yield return mInstance.ShowPanel();
	}

	private IEnumerator ShowPanel()
	{	
		BackInfo info = new BackInfo(mInstance.name);
		info.close = Hide;
		EventCenter.Invoke("WindowChange",info);

		int index = 0;

		// Stops at the first missing key, so with Detail0 to Detail2 defined it adds three lines
		// numbered "1." to "3.".
		while(Language.ContainsKey(string.Format("UI.Puzzle.Detail{0}",index)))
		{
			GameObject go = objPool.Retrive();
			go.transform.SetParent(list.transform);
			go.transform.localScale = Vector3.one;
			go.transform.localPosition = Vector3.zero;
			go.transform.GetChild(0).GetComponent<Text>().text = string.Format("{0}.",(index+1));
			// In each text, {0} gets the money range, {1} the tili range and {2} the start and end
			// times.
			go.transform.GetChild(1).GetComponent<Text>().text = string.Format(Language.GetText(string.Format("UI.Puzzle.Detail{0}",index)),
			                                                               Utils.FormatNum(UIPuzzle.mPuzzleData.minMoney)+"-"+Utils.FormatNum(UIPuzzle.mPuzzleData.maxMoney),UIPuzzle.mPuzzleData.minTili+"-"+UIPuzzle.mPuzzleData.maxTili,
			                                                               UIPuzzle.mPuzzleData.starTime+"-"+UIPuzzle.mPuzzleData.endTime);
			index++;	
		}

		yield return pop.Show(true);
	}

	public void Hide()
	{
		CoroutineProxy.Start(hideDelegate());	
	}

	private IEnumerator hideDelegate()
	{
		BackInfo info = new BackInfo(mInstance.name);
		EventCenter.Invoke("CloseWindow",info);
		yield return pop.Hide(true);

		// Lines go back to the pool only after the popup has finished hiding.
		if(objPool!=null)
			objPool.Recycle();

	}
	
	void OnDestroy()
	{
        // Releases the pool and unloads both prefab requests; the cleared list lets a later
        // Initialize index from 0 again.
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
