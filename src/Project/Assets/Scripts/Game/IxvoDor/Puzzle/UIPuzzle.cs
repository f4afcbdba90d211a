/*
 * Runs the puzzle window: it loads its prefabs once, fills the frame and the scrolling bottom list
 * from the shared static mPuzzleData, and handles taps on pieces, the gift box and the arrows.
 * Show loads assets and builds the single instance, then ShowPanel waits for the data request and
 * asset loading before ViewUpdate fills the view. A piece tap opens the floating box through
 * ShowBox, and UsePuzzle or Unload then act on boxPuzzleCode. The isPlayUseEffect and
 * isPlayFinishEffect flags block new actions while an animation runs, and CompletePuzzle waits on
 * them before the finish effect starts.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Holoville.HOTween;

public class UIPuzzle : MonoBehaviour
{
	public GameObject PuzzleFinishEffect;
	public GameObject puzzleFinishGiftEffect;
	public GameObject Loading;
	public Animator giftBoxAni;
	public Sprite[] boxBtnSp;
	public Image msgRedPoint;
	public GameObject mask;
	public Transform FixedParticle;
	public Image useAniImg;

	/// <summary>
	/// Pool of bottom-list items, built in Awake from puzzleitemPrefab, so that prefab must already
	/// be loaded when the panel is instantiated.
	/// </summary>
	private ObjectPool puzzlePool;				
	public static UIPuzzle mInstance;		
	/// <summary>
	/// Asset requests are read back as request[0] and request[1], which only holds while the list
	/// starts empty; OnDestroy unloads and clears it.
	/// </summary>
	private static List<GameAssetRequest> request = new List<GameAssetRequest>();
	private static GameObject puzzleitemPrefab;

	public static PuzzleData mPuzzleData;
	public Popup popUp;					
	public GameObject bottomList;
	public GameObject frameContainer;
	public GameObject box;
	public GameObject giftContainer;
	public UIGroupAppear uiGroupAppear;
	public List<GameObject> PuzzleList= new List<GameObject>();

    private static bool mMsgRedPointShow = false;

    private static bool mVisible = false;

	private bool isPlayUseEffect;
	private bool isPlayFinishEffect;

	/// <summary>
	/// List position taken when the box opens; Vector3.zero marks it as not yet taken.
	/// </summary>
	private Vector3 mListPosition;
	/// <summary>
	/// 1-based code of the piece the box was last opened for; UsePuzzle reads it.
	/// </summary>
	public int boxPuzzleCode;
	private Transform mItemTrans;

	public static bool MsgRedPointShow
	{
		get
		{
			return mMsgRedPointShow;
		}
		// The value is stored even with no instance, so ShowPanel can apply it to the red point
		// once the window exists.
		set
		{
			mMsgRedPointShow = value;
			if (mInstance != null)
			{
				mInstance.MsgRedPoint(mMsgRedPointShow);
			}
		}
	}
	public static bool visible
	{
		get
		{
			return mVisible;
	}
		set
		{
			mVisible = value;
		}
	}


	void Awake()
	{
		// Nine items are allocated up front, one per bottom-list slot.
		puzzlePool = new ObjectPool(puzzleitemPrefab, 9, true); 
		box.gameObject.SetActive(false);
		useAniImg.transform.parent.gameObject.SetActive(false);
		mask.SetActive(false);
		Loading.SetActive(false);
		puzzleFinishGiftEffect.SetActive(false);
		frameContainer.gameObject.SetActive(false);
		// The listener is removed again in OnDestroy.
		EventCenter.AddListener("Logout", OnLogOut);
	}


	void Start()
	{
        GameObject go = Instantiate(Global.assets.loadingPrefab) as GameObject;
        go.transform.SetParent(Loading.transform, false);
	}

	void Update()
	{
		if(popUp.gameObject.activeSelf)
		{
			if(box.activeSelf)
			{
				// The box floats 1.2 units above the tapped item.
				box.transform.position = mItemTrans.position+Vector3.up*1.2f;
				if(mListPosition == Vector3.zero)
				{
					mListPosition = bottomList.transform.position;
				}

				// Once the list has scrolled more than 0.1 units sideways from where it was when
				// the box opened, the box is hidden so it does not float away from its item.
				if(Mathf.Abs(mListPosition.x-bottomList.transform.position.x)>0.1f)
				{
					box.SetActive(false);		
				}
			}
			else
			{
				mListPosition = Vector3.zero;
			}

			// The gift effect is shown only for a completed puzzle when no use or finish animation
			// is running.
			if(mPuzzleData.isComplete && !isPlayUseEffect && !isPlayFinishEffect)
			{
				puzzleFinishGiftEffect.SetActive(true);	
			}
			else
			{
				puzzleFinishGiftEffect.SetActive(false);
			}
		}
	}

	public static IEnumerator Show()
	{
		// Start time, so the load time can be taken out of the tween wait.
		float time = Time.time;
		if(mInstance == null)
        {
            // The item prefab is loaded before the panel is instantiated, because Awake on the new
            // panel builds the pool from it.
            request.Add(GameAssets.LoadAsync<GameObject>("Puzzle/UI_PuzzleItem"));
            yield return request[0];

            puzzleitemPrefab = request[0].asset as GameObject;

            request.Add(GameAssets.LoadAsync<GameObject>("Puzzle/UI_Puzzle"));
            yield return request[1];

			GameObject go = Instantiate(request[1].asset as GameObject);
			mInstance = go.GetComponent<UIPuzzle>();

		}

		if(Global.assets.puzzle == null)
		{
			CoroutineProxy.Start(PuzzleAssets.LoadPuzzleAssets());

		}

		// Waits out whatever is left of the main UI tween: with a 0.3 s duration and 0.1 s spent
		// loading it waits 0.2 s, and if loading took longer Max clamps the wait to 0.
		yield return new WaitForSeconds(Mathf.Max(0,Config.MainUITweenDuration-(Time.time-time)));
		yield return mInstance.ShowPanel();

        yield return UIPuzzleReward.Initialize();
	}

	private IEnumerator ShowPanel()
	{	
		visible = true;
		// Items from an earlier opening are returned to the pool before new ones are taken.
		if(bottomList.transform.childCount!=0)
		{
			puzzlePool.Recycle();	
		}
		giftContainer.gameObject.SetActive(false);
		CoroutineProxy.Start(popUp.Show(true));
		MsgRedPoint(MsgRedPointShow); 

		if(PuzzleAssets.loading)
		{
			frameContainer.gameObject.SetActive(false);	
		}

		Loading.SetActive(true);
		// Fetches the data first and then waits for puzzle asset loading, so ViewUpdate can read
		// both the data and Global.assets.puzzle.
		yield return mPuzzleData.Request();

		while(PuzzleAssets.loading)
		{
			yield return null;		
		}

		if (gameObject==null)
		{
			yield break;
		}

		Loading.SetActive(false);
		frameContainer.gameObject.SetActive(true);
		BackInfo info = new BackInfo(name);
		// Registers Hide as this window's close action for the WindowChange listeners.
		info.close = Hide;
		EventCenter.Invoke("WindowChange",info);
		ViewUpdate();
	}

	void ViewUpdate()
	{	
		PuzzleList.Clear();
		uiGroupAppear.items = new GameObject[mPuzzleData.totalPuzzleList.Count];

		for(int i = 0;i<bottomList.transform.childCount;++i )
		{
			Destroy(bottomList.transform.GetChild(i));
		}

		// Index i serves frame child i and sprite i; the piece code passed to PuzzleChange is i+1,
		// so codes are 1-based across this class.
		for(int i = 0;i< mPuzzleData.totalPuzzleList.Count;++i)
		{
			frameContainer.transform.GetChild(i).GetChild(0).GetComponent<Image>().sprite = Global.assets.puzzle.spNoColor[i];
			frameContainer.transform.GetChild(i).GetChild(1).GetComponent<Image>().sprite = Global.assets.puzzle.spColor[i];	
		

			GameObject item = puzzlePool.Retrive();
			PuzzleList.Add(item);
			item.transform.SetParent(bottomList.transform);	
			item.transform.localPosition = Vector3.zero;
			mPuzzleData.PuzzleChange(i+1,mPuzzleData.totalPuzzleList[i]);
			uiGroupAppear.items[i] = item;
			uiGroupAppear.gap = 0.06f;
	
		}

		uiGroupAppear.Show();

	}

	public void Hide()
	{

		BackInfo info = new BackInfo(name);
		info.isCleanList = true;
		EventCenter.Invoke("CloseWindow",info);

		// The activity notice is only cleared from this path when the puzzle is not complete.
		if(!mPuzzleData.isComplete)
		{
			EventCenter.Invoke("ActivitiesUpdate",Utils.Hash("id","pic","notice",false));	
		}

		visible = false;
		CoroutineProxy.Start(close());
	}

	private IEnumerator close()
	{
		puzzlePool.Recycle();
        yield return popUp.Hide(true);
		box.SetActive(false);
		// Moves the box back under the popup.
		box.transform.SetParent(popUp.transform);
	}

	void OnDestroy()
	{
		EventCenter.RemoveListener("Logout", OnLogOut);
        puzzlePool.Destroy();
        puzzlePool = null;
        mInstance = null;

        foreach( GameAssetRequest r in request )
        {
            r.Unload();
        }
        request.Clear();

	}

	public void ShowBox(int CodeNum,Transform trans)//功能：点击显示删除使用按钮
    {
		mItemTrans = trans;

		// A tap counts only when the list is scrolling sideways at under 10 units per second, so a
		// drag does not open the box.
		if(Mathf.Abs(bottomList.transform.parent.parent.GetComponent<ScrollRect>().velocity.x)<10)
		{
			// The first two toggles leave the state as it was; the third leaves the box shown when
			// it was hidden or when a different piece is tapped, and hides it when the same piece
			// is tapped again.
			box.SetActive(!box.activeSelf);
			box.SetActive(!box.activeSelf);
			box.SetActive(!box.activeSelf||CodeNum!=boxPuzzleCode);
		}

		if(box.activeInHierarchy)
		{
			// The use button is turned off and given the second sprite when this piece is already
			// on the frame.
			box.transform.GetChild(0).GetChild(0).GetComponent<Button>().enabled = !mPuzzleData.isOnFrame[CodeNum-1];
			box.transform.GetChild(0).GetChild(0).GetComponent<Image>().sprite = boxBtnSp[mPuzzleData.isOnFrame[CodeNum-1]?1:0];	
		}

		boxPuzzleCode = CodeNum;
	}

	public void SendPuzzle()//赠送拼图
	{	
        UIPuzzleSend.Show();		
        box.SetActive(false);
	}

	public void UsePuzzle()//使用拼图
	{
		// Nothing happens while an animation runs, once the puzzle is complete, or while a data
		// request is pending.
		if(isPlayUseEffect||isPlayFinishEffect||mPuzzleData.isComplete||mPuzzleData.requesting)
		{
			return;		
		}

		// Child 1 of a frame slot is its coloured image; when it is active the piece is already
		// placed.
		if(frameContainer.transform.GetChild(boxPuzzleCode - 1).GetChild(1).gameObject.activeSelf)		
		{
			return;		
		}

		box.SetActive(false);
		mPuzzleData.PuzzleUse(boxPuzzleCode,true);
		CoroutineProxy.Start(PlayUsePuzzleEffect(boxPuzzleCode));
	}

	private IEnumerator PlayUsePuzzleEffect(int code)
	{
		// The mask is shown from here until 0.86 s, and the flag stays set until the end, which is
		// 1.56 s after the tween starts.
		isPlayUseEffect = true;
		mask.SetActive(true);
		AudioPlayer.Play("PuzzleUse.mp3");
		useAniImg.sprite = Global.assets.puzzle.spColor[code-1];
		useAniImg.SetNativeSize();
		useAniImg.transform.parent.position = bottomList.transform.GetChild(code-1).position;	
		Vector3 pos = frameContainer.transform.GetChild(code-1).transform.GetChild(0).position;	
		useAniImg.transform.parent.gameObject.SetActive(true);

		// Pieces 1 and 7 move the particle 8 units left, 3 and 9 move it 8 units right, and every
		// other code centres it.
		switch(code)
		{
			case 1:
			{				
				FixedParticle.localPosition = Vector3.left*8;					
				break;
			}
		
			case 3:
			{
				FixedParticle.localPosition = Vector3.right*8;					
				break;
			}

			case 7:
			{
				FixedParticle.localPosition = Vector3.left*8;					
				break;
			}
			
			case 9:
			{
				FixedParticle.localPosition = Vector3.right*8;					
				break;
			}
			
			default:
            {
                FixedParticle.localPosition = Vector3.zero;
                break;
            }
		}

		HOTween.To(useAniImg.transform.parent,0.26f,new TweenParms()
		           .Prop("position",pos)
		           .Ease(EaseType.Linear)
		           .OnComplete(()=>
		            {
					// isOnFrame is read when the 0.26 s flight ends, so the frame shows whatever
					// state mPuzzleData holds at that moment.
					frameContainer.transform.GetChild(code-1).GetChild(0).gameObject.SetActive(!mPuzzleData.isOnFrame[code-1]);	
					frameContainer.transform.GetChild(code-1).GetChild(1).gameObject.SetActive(mPuzzleData.isOnFrame[code-1]);
		          }));
	
		yield return new WaitForSeconds(0.86f);
		mask.SetActive(false);
		yield return new WaitForSeconds(0.7f);
		useAniImg.transform.parent.gameObject.SetActive(false);
		isPlayUseEffect = false;	
	}

	public  void Unload(int index)//卸载
	{
		// Unload is skipped while animations or requests run and does nothing for a completed
		// puzzle.
		if(isPlayUseEffect||isPlayFinishEffect||mPuzzleData.requesting)
		{
			return;	
		}
			
		if(!mPuzzleData.isComplete)	
		{
			box.SetActive(false);
			mPuzzleData.PuzzleUse(index,false);						
		}
	}
		
	public void ShowMsg()//显示消息
	{
		UIPuzzleMsg.Show();
		MsgRedPointShow = false;
	}

	public void MsgRedPoint(bool show)//显示消息红点
	{
		msgRedPoint.enabled = show;
	}

	public void ShowDetail()//显示详情
	{
		UIPuzzleDetail.Show();
	}

	public IEnumerator CompletePuzzle()//完成效果
	{
		// Waits for any use animation to finish, then stops if the window has closed or was never
		// filled.
		while(isPlayUseEffect)
		{
			yield return null;
		}	

		if(mInstance == null||!popUp.gameObject.activeSelf||PuzzleList.Count == 0)
		{
			yield break;	
		}

		CoroutineProxy.Start(PlayGiftBoxAni());//播放可领取礼包动画
	}

	public IEnumerator PlayGiftBoxAni()//播放可领取礼包动画
	{
		isPlayFinishEffect = true;
		// Global.locked stays set from the moment the effect is spawned until the effect object
		// has been destroyed.
		Global.locked = true;
		GameObject go = (GameObject)GameObject.Instantiate(PuzzleFinishEffect);
		go.transform.localScale = SizeAdaptive.Vec3Change(go.transform.localScale,true,true,true,false);
		AudioPlayer.Play("PuzzleFinish.mp3");
		yield return new WaitForSeconds(2.2f);	
		// After 2.2 s every piece is taken off the frame, using codes 1 to isOnFrame.Count.
		for(int i = 0;i<mPuzzleData.isOnFrame.Count;++i)
		{
			mPuzzleData.PuzzleUse(i+1,false);												
		}

		// Waits until the spawned effect has been destroyed before the gift box moves to its claim
		// state.
		while(go!=null)
		{
			yield return null;
		}

		Global.locked = false;
		giftBoxAni.SetBool("claim",true);
		isPlayFinishEffect = false;
	}

	public void ShowGiftDetail()//显示礼包详情
	{
		if(isPlayUseEffect||isPlayFinishEffect)
		{
			return;	
		}

		// A completed puzzle opens the reward window; otherwise the tap toggles the reward
		// preview, and closing the preview returns right away.
		if(mPuzzleData.isComplete)
		{
			giftBoxAni.SetBool("claim",false);
			CoroutineProxy.Start(UIPuzzleReward.Show());		
		}
		else
		{
			giftContainer.SetActive(!giftContainer.gameObject.activeSelf);		
			if(!giftContainer.gameObject.activeSelf)
			{
				return;	
			}		
			giftBoxAni.SetTrigger("click");
			AudioPlayer.Play("ClickPuzzleGiftBox.mp3");			
			// Rows 0, 1 and 2 show money, tili and prop, and each row appears only when its
			// minimum is above zero.
			giftContainer.transform.GetChild(0).gameObject.SetActive(mPuzzleData.minMoney>0);
			giftContainer.transform.GetChild(1).gameObject.SetActive(mPuzzleData.minTili>0);
			giftContainer.transform.GetChild(2).gameObject.SetActive(mPuzzleData.minProp>0);

			if(mPuzzleData.minMoney>0)
			{
				giftContainer.transform.GetChild(0).GetComponentInChildren<Image>().sprite = PropertyUtils.GetSprite("money");	
				giftContainer.transform.GetChild(0).GetComponentInChildren<Image>().SetNativeSize();
				giftContainer.transform.GetChild(0).GetComponentInChildren<Text>().text = FormatNum((int)mPuzzleData.minMoney,(int)mPuzzleData.maxMoney);
			}

			if(mPuzzleData.minTili>0)
			{
				giftContainer.transform.GetChild(1).GetComponentInChildren<Image>().sprite = PropertyUtils.GetSprite("tili");				
				giftContainer.transform.GetChild(1).GetComponentInChildren<Image>().SetNativeSize();
				giftContainer.transform.GetChild(1).GetComponentInChildren<Text>().text = FormatNum(mPuzzleData.minTili,mPuzzleData.maxTili);
			}

			if(mPuzzleData.minProp>0)
			{
				Image img = giftContainer.transform.GetChild(2).GetComponentInChildren<Image>();
				Text num = giftContainer.transform.GetChild(2).GetComponentInChildren<Text>();

				// A single number is shown when the maximum is not above the minimum, for example
				// "3", and a range such as "3-5" when it is.
				if(mPuzzleData.maxProp>mPuzzleData.minProp)
				{
					num.text = mPuzzleData.minProp+"-"+mPuzzleData.maxProp;
				}
				else
				{
					num.text = mPuzzleData.minProp+"";
				}

				img.sprite = PropertyUtils.GetSprite(mPuzzleData.propName);				
				img.SetNativeSize();
			}
		}
	}

	private string FormatNum(int min,int max)
	{
		// Only min decides the unit: 1500000 and 3000000 give "1.5M-3M", while 999999 and 3000000
		// give "999999-3000000".
		if(min>=1000000)
		{
			return (min/1000000.0f)+"M-"+(max/1000000.0f)+"M";		
		}
		else
		{
			return min+"-"+max;		
		}
	}

	public void LeftTurn()//点击左箭头
	{
		RectTransform rtf = bottomList.GetComponent<RectTransform>();
		// Moves the list by 121 units per tap; RightTurn moves it the same distance the other way.
		rtf.localPosition = rtf.localPosition+Vector3.right*121;	
	}

	public void RightTurn()//点击右箭头
	{
		RectTransform rtf = bottomList.GetComponent<RectTransform>();
		rtf.localPosition = rtf.localPosition+Vector3.left*121f;	
	}

	void OnLogOut(object obj)
	{
		MsgRedPointShow = false;
	}

}
