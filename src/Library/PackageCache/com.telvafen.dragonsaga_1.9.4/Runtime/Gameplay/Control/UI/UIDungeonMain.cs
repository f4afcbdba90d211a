/*
 * Drives the dungeon main screen. Each frame it slides its bottom bar and rules panel in or out,
 * depending on whether a popup or battle is up. It redraws the summon, shell, reward and timer
 * displays when dungeon events fire. Init loads and registers one instance and leaves it inactive.
 * Data comes from DungeonData.dataBase. Buttons lead to joining an existing dungeon, summoning,
 * buying, or opening the reward, friend and rules panels. Each server call's result is read from
 * the scene manager's requestReturn table, where 0 is the success value.
 */
using UnityEngine;
using System.Collections;
using Holoville.HOTween;
using UnityEngine.UI;

public class UIDungeonMain : MonoBehaviour
{
	public static UIDungeonMain mInstance;
	
	public RectTransform rules;
	public RectTransform bottom;

	public Text summonStatus;
	public Text summonNum;
	public Text shellNum;
	public Text summonDesc;

	public GameObject dialog;
	
	public Animator rewardAni;
	public bool hasClaim;
	public GameObject summonBtnEffect;
	public GameObject summonSuccessEffect;

	

	static GameAssetRequest request;


	public bool visible;
	Vector2 bottomVisiblePos;
	Vector2 bottomHidePos;
	Vector2 rulesVisiblePos;
	Vector2 rulesHidePos;

	/// <summary>
	/// Count shown by the gift icon: the assist reward flag plus the reward list size, minus one
	/// while hasClaim is set. For example, hasReward 1, two list entries and hasClaim false give 3.
	/// </summary>
	public int rewardNum { get { return DungeonData.dataBase.hasReward + DungeonData.dataBase.rewardInfo.Count - (hasClaim ? 1 : 0); } }
	public static IEnumerator Init()
	{
		if (mInstance == null)
		{
			request = GameAssets.LoadAsync<GameObject>("Dungeon/UI_DungeonMain");
			yield return request;
			mInstance = (Instantiate(request.asset as GameObject) as GameObject).GetComponent<UIDungeonMain>();
			DungeonSceneManager.MarkAsset(DungeonSceneManager.AssetName.DungeonMain, request, mInstance.gameObject);
			mInstance.gameObject.SetActive(false);
		}
	}


	Vector3 giftIconInitPos;
	long mStartTime;
	long mOverTime;
	void Awake()
	{
		// hasClaim starts as the inverse of the assist reward flag, so with hasReward 0 rewardNum
		// subtracts one.
		hasClaim = !(DungeonData.dataBase.hasReward == 1);
		rewardAni.enabled = DungeonData.dataBase.hasReward == 1;
		rewardAni.transform.GetChild(0).gameObject.SetActive(DungeonData.dataBase.hasReward == 1);
		giftIconInitPos = rewardAni.transform.localPosition;
		summonSuccessEffect.gameObject.SetActive(false);
		bottomVisiblePos = transform.GetChild(0).GetChild(0).GetComponent<RectTransform>().anchoredPosition;
		// Hidden spots are 250 units below the bottom bar's designed position and 70 units right
		// of the rules panel's. Both panels start hidden, and ShowAni tweens them back.
		bottomHidePos = bottomVisiblePos + Vector2.down * 250f;
		rulesVisiblePos = transform.GetChild(0).GetChild(1).GetComponent<RectTransform>().anchoredPosition;
		rulesHidePos = rulesVisiblePos + Vector2.right * 70f;
		transform.GetChild(0).GetChild(0).GetComponent<RectTransform>().anchoredPosition = bottomHidePos;
		transform.GetChild(0).GetChild(1).GetComponent<RectTransform>().anchoredPosition = rulesHidePos;
		// Each listener added here is removed in OnDestroy, so the two lists must stay in step.
		EventCenter.AddListener("ExitDungeon", UpdateView);
		EventCenter.AddListener("JoinDungeon", OnJoin);
		EventCenter.AddListener("DungeonGetAssistReward", OnGetAssistReward);
		EventCenter.AddListener("SummonChanged", UpdateView);
		EventCenter.AddListener("ShellChanged", UpdateView);
	}

	void OnDestroy()
	{
		EventCenter.RemoveListener("ExitDungeon", UpdateView);
		EventCenter.RemoveListener("JoinDungeon", OnJoin);
		EventCenter.RemoveListener("DungeonGetAssistReward", OnGetAssistReward);
		EventCenter.RemoveListener("SummonChanged", UpdateView);
		EventCenter.RemoveListener("ShellChanged", UpdateView);
		mInstance = null;
	}

	void OnGetAssistReward(object obj)
	{
		hasClaim = true;
		DungeonData.dataBase.hasReward = 0;
		ViewUpdate();
	}

	void UpdateView(object obj)
	{
		ViewUpdate();
	}

	void Update()
	{
		// Runs every frame. Show and Hide act only when visible changes, so calling them each
		// frame does not restart the tweens. The panels hide whenever a popup is open or the
		// battle screen reports inBattle.
		if (Global.isPopup || (UIDungeonBattle.mInstance != null && UIDungeonBattle.mInstance.inBattle))
		{
			Hide();
			return;
		}
		Show();
		// The timer text is refreshed when no battle screen exists, or outside battle while a
		// dungeon id is set.
		if (UIDungeonBattle.mInstance == null || (UIDungeonBattle.mInstance != null && !UIDungeonBattle.mInstance.inBattle && DungeonData.dataBase.id != string.Empty))
		{
			//时间
			dialog.transform.GetChild(0).GetChild(0).GetComponent<Text>().text = timeRemain;
		}
	}
	
	/// <summary>
	/// Setting stores an end time as now plus the value. Reading gives what is left, which goes
	/// negative once the end has passed.
	/// </summary>
	public long remainTime
	{
		get
		{
			return mOverTime - NewDays.LocalTimeStamp;
		}
		set
		{
			mStartTime = NewDays.LocalTimeStamp;
			mOverTime = mStartTime + value;
		}
	}

	/// <summary>
	/// Formats remainTime, read as seconds, as HH:MM:SS, so 3725 gives 01:02:05. The TimeSpan Hours
	/// field leaves out whole days.
	/// </summary>
	public string timeRemain
	{
		get
		{
			System.TimeSpan ts = new System.TimeSpan(0,0,(int)remainTime);
			string strRemain = ts.Hours.ToString().PadLeft(2,'0') + ":" + ts.Minutes.ToString().PadLeft(2,'0') + ":" + ts.Seconds.ToString().PadLeft(2,'0');
			return strRemain;
		}
	}

	public void Show()
	{
		if (visible) return;
		visible = true;
		StartCoroutine(ShowAni());
	}
	
	/// <summary>
	/// Waits for the entrance request and stops with the network notice on failure. Then it kills
	/// running tweens on both panels, tweens them to their visible spots over 0.4 s, and redraws.
	/// </summary>
	public IEnumerator ShowAni()
	{
		while (DungeonSceneManager.data.isRequesting[DungeonData.Classify.entrance])
		{
			yield return null;
		}
		if (DungeonSceneManager.data.requestReturn[DungeonData.Classify.entrance] != 0)
		{
			NetUtils.BadNetwork();
			yield break;
		}
		RectTransform bottomRect = transform.GetChild(0).GetChild(0).GetComponent<RectTransform>();
		RectTransform rulesRect = transform.GetChild(0).GetChild(1).GetComponent<RectTransform>();
		HOTween.Kill(bottomRect);
		HOTween.Kill(rulesRect);
		HOTween.To(bottomRect, 0.4f, "anchoredPosition", bottomVisiblePos);
		HOTween.To(rulesRect, 0.4f, "anchoredPosition", rulesVisiblePos);
		ViewUpdate(false);
	}
	/// <summary>
	/// A JoinDungeon payload of 1 marks a freshly created dungeon. The timer restarts from the
	/// server's remaining time either way.
	/// </summary>
	public void OnJoin(object obj)
	{
		bool isCreate = (int)obj == 1;
		remainTime = DungeonData.dataBase.remainTime;
		ViewUpdate(isCreate);
	}

	public void ViewUpdate(bool isCreate = false)
	{
		// True when a dungeon id exists and the boss is not awake.
		bool InBattle = DungeonData.dataBase.id != string.Empty && DungeonSceneManager.mInstance.isBossAwake == false;
		// Dialog child 0 is the countdown and shows only in that state, unless a dungeon was just
		// created; children 1 to 3 show otherwise.
		dialog.transform.GetChild(0).GetChild(1).gameObject.SetActive(!InBattle || isCreate);
		dialog.transform.GetChild(0).GetChild(2).gameObject.SetActive(!InBattle || isCreate);
		dialog.transform.GetChild(0).GetChild(3).gameObject.SetActive(!InBattle || isCreate);
		dialog.transform.GetChild(0).GetChild(0).gameObject.SetActive(InBattle && !isCreate);
		summonBtnEffect.gameObject.SetActive(!InBattle);
		
		// The gift icon animates only while rewards remain. When it stops, its scale is reset to 1
		// so it does not keep an animated scale.
		rewardAni.enabled = rewardNum > 0;
		if(!rewardAni.enabled)
		{
			rewardAni.GetComponent<RectTransform>().localScale = new Vector3(1,1,1);
		}
		rewardAni.transform.GetChild(0).gameObject.SetActive(rewardNum > 0);
		rewardAni.transform.localPosition = giftIconInitPos;

		// A normal refresh rewrites all texts from data, and the cost count is left blank while
		// free summons exist.
		if (!isCreate)
		{
			//是否召唤暗影兽
			if (InBattle == false)
			{
				//召唤按钮
				summonStatus.text = Language.GetText("UI.Dungeon.Main.Summon");
				//消耗魔晶
				if (DungeonData.dataBase.freeSummonNum == 0)
				{
					// Shows owned over cost, for example "3/5".
					summonNum.text = DungeonData.dataBase.summonNum + "/" + DungeonData.dataBase.summonConsume;
				}
				else
				{
					summonNum.text = string.Empty;
				}
			}
			else
			{
				summonStatus.text = Language.GetText("UI.Dungeon.Main.Attack");
			}
			summonDesc.text = Language.GetText(DungeonData.dataBase.freeSummonNum == 0 ? "UI.Dungeon.Main.Cost" : "UI.Dungeon.Main.FreeSummon");
			shellNum.text = DungeonData.dataBase.shellNum.ToString();
		}
		else if(summonNum.text.Length > 0)
		{
			// Right after a create, the displayed count is decremented locally by parsing the
			// owned/cost text, so "3/5" becomes "2/5". A blank text (free summon) skips this
			// branch.
			int startPos = summonNum.text.IndexOf("/");
			int summonNumDisplay = int.Parse(summonNum.text.Substring(0, startPos));
			summonNumDisplay--;
			summonNum.text = summonNumDisplay + "/" + DungeonData.dataBase.summonConsume;
		}
	}
	
	/// <summary>
	/// Counterpart of ShowAni without the request wait. It kills running tweens, slides both panels
	/// to their hidden spots and turns off the summon success effect.
	/// </summary>
	public void Hide()
	{
		if (visible == false) return;
		visible = false;
		RectTransform bottomRect = transform.GetChild(0).GetChild(0).GetComponent<RectTransform>();
		RectTransform rulesRect = transform.GetChild(0).GetChild(1).GetComponent<RectTransform>();
		HOTween.Kill(bottomRect);
		HOTween.Kill(rulesRect);
		HOTween.To(bottomRect, 0.4f, "anchoredPosition", bottomHidePos);
		HOTween.To(rulesRect, 0.4f, "anchoredPosition", rulesHidePos);
		summonSuccessEffect.SetActive(false);
	}
	
	public void ExitDungeon()
	{
		DungeonSceneManager.mInstance.Exit();
	}

	/// <summary>
	/// With a dungeon already open it joins that dungeon. Otherwise it opens the summon dialog when
	/// paid or free summons remain, and the summon quick-buy if none do.
	/// </summary>
	public void Create()
	{
		if (DungeonData.dataBase.id != string.Empty)
		{
			EnterDungeon();
		}
		else if (DungeonData.dataBase.summonNum > 0 || DungeonData.dataBase.freeSummonNum > 0)
		{
			StartCoroutine(UIDungeonUseSummon.Init());
		}
		else
		{
			QuickBuyProp.BuySummon();
		}
	}
	
	public void ShowQuickBuy()
	{
		QuickBuyProp.BuyShell();
	}
	
	void EnterDungeon(object obj = null)
	{
		StartCoroutine(EnterBattle(obj));
	}

	/// <summary>
	/// Starts the join request without waiting, loads and opens the battle screen meanwhile, then
	/// polls the request flag. Result -4 shows the already-complete tip, and other failures show
	/// the network notice. On success JoinDungeon is raised with the join value, which OnJoin
	/// reads.
	/// </summary>
	IEnumerator EnterBattle(object obj)
	{
		StartCoroutine(DungeonSceneManager.data.Request(DungeonData.Classify.join, Utils.Hash("id", DungeonData.dataBase.id)));
		yield return UIDungeonBattle.Init();
		UIDungeonBattle.mInstance.EnterBattle(DungeonData.Classify.join);
		while (DungeonSceneManager.data.isRequesting[DungeonData.Classify.join])
		{
			yield return null;
		}
		if (DungeonSceneManager.data.requestReturn[DungeonData.Classify.join] != 0)
		{
			if (DungeonSceneManager.data.requestReturn[DungeonData.Classify.join] == -4)
			{
				TopTip.Show(Language.GetText("UI.Dungeon.Battle.Complete"));
			}
			else
			{
				NetUtils.BadNetwork();
			}
			yield break;
		}
		EventCenter.Invoke("JoinDungeon", DungeonData.Classify.join);
	}

	public void RewardList()
	{
		StartCoroutine(ShowRewardList());
	}

	/// <summary>
	/// The reward list panel loads alongside the request. On success hasClaim is cleared, so
	/// rewardNum no longer subtracts one.
	/// </summary>
	IEnumerator ShowRewardList()
	{
		StartCoroutine(UIDungeonRewardList.Init());
		yield return DungeonSceneManager.data.Request(DungeonData.Classify.rewardList);
		if (DungeonSceneManager.data.requestReturn[DungeonData.Classify.rewardList] == 0)
		{
			hasClaim = false;
		}
	}
	public void ShowFriend()
	{
		StartCoroutine(ShowFriendList());
	}
	/// <summary>
	/// The friend panel load and the schedule request run together; the coroutine ends when the
	/// request does.
	/// </summary>
	IEnumerator ShowFriendList()
	{
		StartCoroutine(UIDungeonFriendList.Init());
		yield return DungeonSceneManager.data.Request(DungeonData.Classify.friendsScheduleInfo);
	}

	public void ShowRules()
	{
		StartCoroutine(ShowRule());
	}

	IEnumerator ShowRule()
	{
		yield return UIDungeonRules.Init();
	}
}
