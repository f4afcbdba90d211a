/*
 * Runs the three-island steal sequence. A "StealInitialize" event loads the UI panels and one
 * money widget per island. A "Steal" event waits for that load, moves the camera into steal mode
 * while the three islands load and build, and then offers a choice. Picking an island (event or
 * OnUseOctopus) posts a server request, and the reply fills stealDatas and starts the plain, gold
 * fish or octopus playback; each one ends in a confirm panel whose confirm or share path runs Back
 * and then Deactivate. The status property gates each step and broadcasts changes, and the busy
 * flag makes the three concurrent CreatIsland coroutines take turns.
 */
using UnityEngine;
using System;
using System.Collections;
using LitJson;
using Holoville.HOTween;

public class StealController : MonoBehaviour
{
	private CashKingPanel cashKingPanel;
	private StealUserPanel stealUserPanel;
	private StealIslandLoading islandLoading;
	private GameObjectProxy cashKingCion;

	private GameAssetRequest request;
	private StealMoney[] stealMoneys;
	/// <summary>
	/// Awake reads indexes 0 to 2, so exactly three islands must be assigned; the same array is
	/// published as Global.stealIslands.
	/// </summary>
	[SerializeField] public Island[] islands = new Island[3];
	/// <summary>
	/// One operation per island index, kept so that a failed load can be retried and Deactivate can
	/// unload the bundle by name.
	/// </summary>
	private AssetBundleOperation[] assetBundleOperations = new AssetBundleOperation[3];
	private Vector3[] islandPositions = new Vector3[3];
	private Vector3[] islandDispersePositions = new Vector3[3];
	private StealData[] stealDatas;

	/// <summary>
	/// -1 means no island is chosen; Deactivate resets it to -1.
	/// </summary>
	private int targetIslandIndex = -1;
	private float islandDisperseTime = 0.75f;
	private string targetPlatformUid;
	/// <summary>
	/// Stops overlapping RequestSteal submissions; it is cleared when a reply arrives or in
	/// Deactivate.
	/// </summary>
	private bool requesting = false;
	/// <summary>
	/// A plain flag shared by SetBusy and every CreatIsland; it works as a lock only because all
	/// coroutines run on the main thread.
	/// </summary>
	private bool busy = false;
	private bool isInitialized = false;

	private StealStatus mStatus;
	
	/// <summary>
	/// The "StealStatus" event fires only on a real change, so assigning the same value again
	/// broadcasts nothing.
	/// </summary>
	private StealStatus status
	{
		set
		{
			if(value != mStatus)
			{
				mStatus = value;
				EventCenter.Invoke("StealStatus", mStatus);
			}
		}
		get
		{
			return mStatus;
		}
	}

	/// <summary>
	/// Records each island's rest position and derives its disperse target: island 0 moves 6 units
	/// along -x, island 1 moves 4 along -x and 4 along -z, and island 2 moves 6 along +x. For
	/// example, island 1 resting at (0,0,10) disperses to (-4,0,6).
	/// </summary>
	private void Awake()
	{
		Global.stealController = this;
		Global.stealIslands = islands;
		stealDatas = new StealData[3];

		for(int i=0; i<3; ++i)
		{
			islandPositions[i] = islands[i].transform.localPosition;
		}
		islandDispersePositions[0] = islandPositions[0] +  new Vector3(-6f, 0, 0);
		islandDispersePositions[1] = islandPositions[1] +  new Vector3(-4f, 0, -4f);
		islandDispersePositions[2] = islandPositions[2] +  new Vector3(6f, 0, 0);
	}

	private void Start()
	{
		for(int i=0; i<3; ++i)
		{
			StartCoroutine(islands[i].Hide(false));
		}
	}

	private void Update()
	{
		for(int i=0; i<3; i++)
		{
			// The hide effect is on for every status except Inactive.
			islands[i].hideEffectActive = !(status == StealStatus.Inactive);
		}
	}

	/// <summary>
	/// Listeners are paired with OnDisable, so no handler runs while this component is disabled.
	/// </summary>
	private void OnEnable()
	{
		EventCenter.AddListener("StealInitialize", OnInitialize);
		EventCenter.AddListener("Steal", OnSteal);
		EventCenter.AddListener("IslandButtonClick", OnSelect);
		EventCenter.AddListener("StealCopyHead", OnCopyHead);
	}

	private void OnDisable()
	{
		EventCenter.RemoveListener("StealInitialize", OnInitialize);
		EventCenter.RemoveListener("Steal", OnSteal);
		EventCenter.RemoveListener("IslandButtonClick", OnSelect);
		EventCenter.RemoveListener("StealCopyHead", OnCopyHead);
	}

	/// <summary>
	/// While a steal is in progress and not yet finished, island 0, when it is the target, takes
	/// the camera's current yaw so that it turns with the camera.
	/// </summary>
	private void LateUpdate() 
	{
		if(status != StealStatus.Inactive && Global.camera.stealing && status != StealStatus.Stole)
		{
			if(targetIslandIndex == 0)
			{
				islands[0].transform.eulerAngles = new Vector3(0f, Global.camera.transform.eulerAngles.y, 0f);
			}
		}
	}

	private void OnDestroy()
	{
		Deactivate();
	}

	/// <summary>
	/// Loading starts the moment the event arrives, so the assets are usually ready by the time
	/// "Steal" fires.
	/// </summary>
	private void OnInitialize(object args)
	{
		StartCoroutine(Initialize());
		UISkillSelector.CleanUsing();
	}

	/// <summary>
	/// The non-null request guard makes repeated initialize events a no-op until Deactivate clears
	/// the request. isInitialized is set last because Steal polls it.
	/// </summary>
	private IEnumerator Initialize()
	{
		if(request != null)
		{
			yield break;
		}

		request = GameAssets.LoadAsync<GameObject>("Steal/Steal");
		yield return request;
		GameObject go = Instantiate(request.asset as GameObject) as GameObject;
		StealAssets stealAssets = go.GetComponent<StealAssets>();

		go = Instantiate(stealAssets.cashKingPanel) as GameObject;
		cashKingPanel = go.GetComponent<CashKingPanel>();


		go = Instantiate(stealAssets.userPanel) as GameObject;
		stealUserPanel = go.GetComponent<StealUserPanel>();

		go = Instantiate(stealAssets.islandLoading) as GameObject;
		islandLoading = go.GetComponent<StealIslandLoading>();
		for(int i=0; i<3; ++i)
		{
			// Loading indicators stay hidden until CreatIsland shows one for an island that needs
			// it.
			islandLoading.loadings[i].gameObject.SetActive(false);
		}
		
		stealMoneys = new StealMoney[3];
		for(int i=0; i<3; ++i)
		{
			go = Instantiate(stealAssets.stealMoney) as GameObject;
			// Each money widget is parented to its island and keeps its local transform
			// (worldPositionStays false).
			go.transform.SetParent(islands[i].transform, false);
			stealMoneys[i] = go.GetComponent<StealMoney>();
		}

		// Only the container instance is destroyed; the panels were instantiated separately and
		// survive.
		Destroy(stealAssets.gameObject);

		isInitialized = true;
	}

	/// <summary>
	/// Pet models start loading even when the request is rejected. A steal is accepted only while
	/// inactive and while the camera is in Play.
	/// </summary>
	private void OnSteal(object args)
	{
		StartCoroutine(Pet.LoadModelPrefabs());

		if(status != StealStatus.Inactive || Global.camera.status != CameraStatus.Play)
		{
			Debug.LogError("Steal at error status. StealStatus:" + status + " CameraStatus:" + Global.camera.status);
			return;
		}
		StartCoroutine(Steal(args));
	}

	/// <summary>
	/// Passes 0 as the index. If UISkillSelector.isUsingOctopus is set, RequestSteal later replaces
	/// targetIslandIndex with the island flagged cashKing.
	/// </summary>
	public void OnUseOctopus()
	{
		OnSelect(0);
	}

	/// <summary>
	/// Acts only in Ready and switches to Stealing at once, so a second click is ignored. args must
	/// be a boxed int. An index that is already set is kept.
	/// </summary>
	private void OnSelect(object args)
	{
		if(status != StealStatus.Ready)
		{
			return;
		}

		int index = (int)args;
		status = StealStatus.Stealing;
		if(targetIslandIndex < 0)
		{
			targetIslandIndex = index;
		}

		StealSelect.Hide();
		cashKingPanel.OnSelect();
		StartCoroutine(RequestSteal());
		UISkillSelector.Hide();
	}

	private void OnConfirm()
	{
		// Moving to Backing before Back starts makes repeated confirmations do nothing.
		if(status == StealStatus.Stole)
		{
			status = StealStatus.Backing;
			StartCoroutine(Back());
		}
	}

	/// <summary>
	/// Both share callbacks end in OnConfirm, so sharing also leaves the steal.
	/// </summary>
	private void OnShare()
	{
		if (status != StealStatus.Stole)
			return;

		if(Global.platform == Platform.Tencent)
		{
			FriendsController.GetInstance().TencentFriend.ShareFriend(TencentShareType.Steel, TencentCallBack);
		}
		else
		{
			// Sends the stolen amount for the chosen island and the target's platform uid.
			FacebookDelegate.Share( "steal", FBCallBack, Utils.Hash("money", stealDatas[targetIslandIndex].money.ToString(), "platformUid", targetPlatformUid));
		}
	}

	/// <summary>
	/// Confirms whether or not the share succeeded; only success shows the tip.
	/// </summary>
	private void TencentCallBack(bool isSucc)
	{
		if(isSucc)
		{		
			TopTip.Show(Language.GetText("Tencent.share.Succ"));
		}
		OnConfirm();
	}

	private void FBCallBack()
	{
		OnConfirm();
	}

	private void OnCopyHead(object args)
	{
		StartCoroutine(cashKingPanel.CopyHead(args as GameObject));
	}

	/// <summary>
	/// Waits one frame, then polls every frame until Initialize has finished, logging the warning
	/// once. Input other than exactly three IslandData ends the coroutine with status unchanged.
	/// Prepare and CreatIslands then run in parallel.
	/// </summary>
	private IEnumerator Steal(object args)
	{
		yield return 0;
		if(!isInitialized)
		{
			Debug.LogWarning("Steal initialize is too slow.");
		}
		while(!isInitialized)
		{
			yield return 0;
		}

		IslandData[] islandDatas = args as IslandData[];
		if(islandDatas == null || islandDatas.Length != 3)
		{
			yield break;
		}

		status = StealStatus.Prepare;
		StartCoroutine(Prepare());
		StartCoroutine(CreatIslands(islandDatas));
		cashKingPanel.OnSteal();
	}
	
	/// <summary>
	/// Holds busy for 3.8 seconds; every CreatIsland waits on busy, so no decompression or island
	/// build can start in that window.
	/// </summary>
	private IEnumerator SetBusy()
	{
		busy = true;		
		yield return new WaitForSeconds(3.8f);
		busy = false;
	}

	/// <summary>
	/// Starts all three island builds at once and waits for every one of them. It then waits for
	/// Ready, which Prepare sets, before showing the selection UI, and runs the pet guide only the
	/// first time it is needed.
	/// </summary>
	private IEnumerator CreatIslands(IslandData[] islandDatas)
	{
		StartCoroutine(SetBusy());
		Coroutine[] coroutines = new Coroutine[3];
		for(int i=0; i<3; ++i)
		{
			coroutines[i] = StartCoroutine(CreatIsland(i, islandDatas[i]));
		}
		for(int i=0; i<3; ++i)
		{
			yield return coroutines[i];
		}

		while(status != StealStatus.Ready)
		{
			yield return 0;
		}
		
		StartCoroutine(StealSelect.Show());
		CoroutineProxy.Start(UISkillSelector.Show(Pet.stealShows.ToArray()));
		cashKingPanel.OnStealSelectShow();
		if(PetGuide.needPetGuide)
		{
			PetGuide.needPetGuide = false;
			PetGuide.SetGuideStep(4, 1);
			yield return PetGuide.GuideSteal();
			yield return PetGuide.GuideCheckPet(4);
		}
	}

	/// <summary>
	/// Islands that are not loaded yet load their bundle first. A bundle that needs decompressing
	/// waits for busy to clear, and, unless DecompressBeforeReady is set, also waits for Ready; it
	/// then takes busy so only one decompression runs at a time. The final build is also serialized
	/// through busy before the island is shown.
	/// </summary>
	private IEnumerator CreatIsland(int index, IslandData islandData)
	{
		islands[index].data = islandData;
		int islandId = islandData.islandId;

		if(!Island.IsIslandLoaded(islandId))
		{
			string assetBundleName = AssetBundleManager.islandAssets[islandId].islandAssetBundle;
			bool needDecompress = Island.IsNeedDecompress(islandId);
			bool shouldShowLoading = Island.ShouldShowLoading(islandId);

			if(needDecompress)
			{
				if(Island.DecompressBeforeReady)
				{
					while(busy)
					{
						yield return 0;
					}
				}
				else
				{
					while(busy || status != StealStatus.Ready)
					{
						yield return 0;
					}
				}
				busy = true;
			}

			assetBundleOperations[index] = AssetBundleManager.Load(assetBundleName);
			Island.CacheAssetBundle(islandId);
			// Progress is shown and failures are handled only once status is Ready. A failed load
			// waits 3 seconds, unloads and loads again, repeating with no limit.
			while(!Island.IsIslandLoaded(islandId))
			{
				if(status == StealStatus.Ready)
				{
					if(shouldShowLoading)
					{
						islandLoading.loadings[index].gameObject.SetActive(true);
						islandLoading.loadings[index].progress = assetBundleOperations[index].progress;
					}

					if(assetBundleOperations[index].isDone && !string.IsNullOrEmpty(assetBundleOperations[index].error))
					{
						yield return new WaitForSeconds(3f);
						AssetBundleManager.Unload(assetBundleName, false);
						assetBundleOperations[index] = AssetBundleManager.Load(assetBundleName);
					}
				}
				yield return 0;
			}
			islandLoading.loadings[index].gameObject.SetActive(false);

			
			if(needDecompress)
			{
				busy = false;
			}
		}

		while(busy)
		{
			yield return 0;
		}
		
		busy = true;
		yield return islands[index].CreatIsland();
		busy = false;

		yield return islands[index].Show(true);
	}

	/// <summary>
	/// Tweens every island except the target to its disperse position over islandDisperseTime; with
	/// a target of -1 all three move. IslandBack below reverses this.
	/// </summary>
	private void IslandDisperse()
	{
		for(int i=0; i<3; ++i)
		{
			if(i != targetIslandIndex)
			{
				HOTween.To(islands[i].transform, islandDisperseTime, new TweenParms().Prop("localPosition", islandDispersePositions[i]));
			}
		}
	}

	private void IslandBack()
	{
		for(int i=0; i<3; ++i)
		{
			if(i != targetIslandIndex)
			{
				HOTween.To(islands[i].transform, islandDisperseTime, new TweenParms().Prop("localPosition", islandPositions[i]));
			}
		}
	}

	/// <summary>
	/// Ready is set only after the camera transition to Steal has finished.
	/// </summary>
	private IEnumerator Prepare()
	{
		yield return Global.camera.Play(CameraStatus.Steal, 0f);
		status = StealStatus.Ready;
	}
	
	/// <summary>
	/// The form sends the chosen index plus pid 1 for the gold fish or 4 for the octopus. ret 0
	/// parses the result and starts a playback, and any other ret ends through FatalError. A reply
	/// with no "ret" shows the selection again and returns to Ready so that the player can choose
	/// again.
	/// </summary>
	private IEnumerator RequestSteal()
	{
		if(requesting)
			yield break;
		requesting = true;

		WWWForm form = new WWWForm();
		form.AddField("id", targetIslandIndex);
		if(UISkillSelector.isUsingGoldFish)
		{
			form.AddField("pid", 1);
		}
		if(UISkillSelector.isUsingOctopus)
		{
			form.AddField("pid", 4);
		}
		
		HTTPOperation operation = HTTP.Submit("userweapon/steal/", form);
		yield return operation;
		JsonData json = operation.GetJsonData();
		requesting = false;
		if(json != null && json.Keys.Contains("ret"))
		{
			int ret = JsonUtils.GetInt(json, "ret", int.MinValue);
			if(ret == 0)
			{
				json = json["data"];
				// The reply's stealInfo must hold at least three entries.
				for(int i=0; i<3; ++i)
				{
					stealDatas[i] = new StealData();
					stealDatas[i].Parse(json["stealInfo"][i]);
				}
				targetPlatformUid = JsonUtils.GetString(json, "siteuid", string.Empty);
				
				if(JsonUtils.GetBool(json, "king", false) || JsonUtils.GetInt(json, "isChanged", 0) == 1)
				{
					JsonData nextTarget = JsonUtils.GetJson(json, "nextTarget");
					if(nextTarget != null)
					{
						BasicInfo cashKing = new BasicInfo();
						cashKing.name = Utils.ConvertText(JsonUtils.GetString(nextTarget, "name", string.Empty));
						cashKing.cur_pic = JsonUtils.GetInt(nextTarget, "cur_pic", 0);
						cashKing.fbpic = JsonUtils.GetString(nextTarget, "fbpic", string.Empty);
						cashKing.money = JsonUtils.GetLong(nextTarget, "money", 0L);
						Global.wheelData.cashKing = cashKing;
						EventCenter.Invoke("CashKingChange", false);
					}
				}

				if(UISkillSelector.isUsingGoldFish)
				{
					StartCoroutine(PlayStealWithGoldFish(json));
					Pet.datas[1].UseSkill(JsonUtils.GetJson(json, "pet"));
				}
				else if(UISkillSelector.isUsingOctopus)
				{
					// The last island flagged cashKing wins; if none is flagged, the selected
					// index stays.
					for(int i=0; i<3; ++i)
					{
						if(stealDatas[i].cashKing)
						{
							targetIslandIndex = i;
						}
					}

					StartCoroutine(PlayStealWithOctopus(json));
					Pet.datas[4].UseSkill(JsonUtils.GetJson(json, "pet"));
				}
				else
				{
					StartCoroutine(PlaySteal(json));
				}
				Global.userData.__money = JsonUtils.GetLong(json, "money", 0L);
				EventCenter.Invoke("DailyTaskRecord", Utils.Hash("id", "steal", "record", 1));
			}
			else
			{
				NetUtils.BadNetwork();
				FatalError("Error Callback on Steal. ret:" + ret);
			}
		}
		else
		{
			NetUtils.BadNetwork();
			// Waits until the cash king panel's object is inactive before showing it again.
			while(cashKingPanel.gameObject.activeSelf)
			{
				yield return 0;
			}

			cashKingPanel.Show(0f);
			cashKingPanel.OnStealSelectShow();
			status = StealStatus.Ready;
			StartCoroutine(StealSelect.Show());
			CoroutineProxy.Start(UISkillSelector.Show(null));
		}
	}

	/// <summary>
	/// Reveals the other players, then moves the camera to the chosen island. The money animation
	/// is not awaited; Stole is set right away, and the confirm panel follows 1 second later.
	/// </summary>
	private IEnumerator PlaySteal(JsonData json)
	{
		yield return ShowAndHideUnselectedHead();

		yield return Global.camera.Play(CameraStatus.StealSelected, 0f);
		Global.userData.ResumeMoney();
		StartCoroutine(stealMoneys[targetIslandIndex].Play(true, stealDatas[targetIslandIndex].cashKing));
		status = StealStatus.Stole;
		yield return new WaitForSeconds(1f);

		ConfirmParms parms = new ConfirmParms(json, true);
		parms.OnConfirm = OnConfirm;
		parms.OnShare = OnShare;
		ShowConfirmPanel(parms);
	}

	/// <summary>
	/// Unlike the plain path, this one waits for the money animation and the fish's coin drip
	/// before setting Stole.
	/// </summary>
	private IEnumerator PlayStealWithGoldFish(JsonData json)
	{
		GoldFish fish = Global.camera.GetComponentInChildren<GoldFish>();

		yield return ShowAndHideUnselectedHead();

		fish.PlaySwimMotion();
		yield return Global.camera.Play(CameraStatus.StealSelected, 0f);
		fish.PlayIdleMotion();

		Global.userData.ResumeMoney();

		ConfirmParms parms = new ConfirmParms(json, true);
		parms.OnConfirm = OnConfirm;
		parms.OnShare = OnShare;

		//Get ExtraMoney
		string extra = parms.msgs[ConfirmMsgType.goldFish];
		// Turns the localized template into its fixed text pieces by swapping {0} for "_" and
		// splitting, removes each piece from the message, then strips "," and ".". For example,
		// template "Got {0} more" and message "Got 1,200 more" leave "1200". Convert.ToInt32
		// throws if anything other than digits remains.
		foreach(string str in Language.GetText("UI.Confirm.Pet1").Replace("{0}", "_").Split('_'))
		{
			extra = extra.Replace(str, string.Empty);
		}
		extra = extra.Replace(",", string.Empty);
		extra = extra.Replace(".", string.Empty);
		int extraMoney = Convert.ToInt32(extra);
		stealMoneys[targetIslandIndex].SetExtraMoney(extraMoney);

		yield return stealMoneys[targetIslandIndex].Play(true, stealDatas[targetIslandIndex].cashKing);
		yield return fish.DripCoins();
		status = StealStatus.Stole;
		yield return new WaitForSeconds(1f);

		ShowConfirmPanel(parms, extraMoney);
	}

	/// <summary>
	/// Runs on fixed delays (4.6, 0.3, 2.2 and 1.3 seconds) rather than waiting on the pet's skill.
	/// It shows the confirm panel before setting Stole.
	/// </summary>
	private IEnumerator PlayStealWithOctopus(JsonData json)
	{
		cashKingCion = new GameObjectProxy("Steal/CashKingCoin");
		cashKingCion.Load();

		GameObject pet = Instantiate(Pet.GetModel(4)) as GameObject;
		PetModel petModel = pet.GetComponent<PetModel>();
		StartCoroutine(petModel.UseSkill(Utils.Hash("ret", 0, "index", targetIslandIndex)));
		Global.camera.SetStealIndex(targetIslandIndex);

		yield return new WaitForSeconds(4.6f);
		(petModel as Octopus).MoveAndScaleWithStealCamera();
		IslandDisperse();
		StartCoroutine(Global.camera.Play(CameraStatus.StealSelected, 0f));
		yield return new WaitForSeconds(.3f);
		cashKingCion.SetActive(true);

		yield return PlayCashKingEffect();
		yield return new WaitForSeconds(2.2f);

		ConfirmParms parms = new ConfirmParms(json, true);
		parms.OnConfirm = OnConfirm;
		parms.OnShare = OnShare;
		ShowConfirmPanel(parms);
		status = StealStatus.Stole;

		EventCenter.Invoke("UIMainToggle", true);
		yield return new WaitForSeconds(1.3f);
		Global.userData.ResumeMoney();
		
		// The player may have confirmed during the 1.3 second wait, which moves status to Backing;
		// in that case the reveal is skipped.
		if(status == StealStatus.Stole)
		{
			stealUserPanel.selectedUser.data = stealDatas[targetIslandIndex];
			stealUserPanel.gameObject.SetActive(true);
			stealUserPanel.selectedUser.Show();
			stealMoneys[targetIslandIndex].SetMoney(stealDatas[targetIslandIndex].money);
			StartCoroutine(stealMoneys[targetIslandIndex].Play(true, stealDatas[targetIslandIndex].cashKing));
		}
	}

	/// <summary>
	/// Fills the user panels and the money widgets, then shows the two unselected players 0.2
	/// seconds apart, plays their money and hides them. That is about 3.3 seconds in all before the
	/// islands disperse and the target effects start in parallel.
	/// </summary>
	private IEnumerator ShowAndHideUnselectedHead()
	{
		yield return new WaitForSeconds(0.5f);
				
		status = StealStatus.Stealing;
		stealUserPanel.gameObject.SetActive(true);
		for(int i=0; i<3; ++i)
		{
			if(i != targetIslandIndex)
			{
				stealUserPanel.users[i].data = stealDatas[i];
			}
			else
			{
				stealUserPanel.selectedUser.data = stealDatas[i];
			}
			stealMoneys[i].SetMoney(stealDatas[i].money);
		}
		
		for(int i=0; i<3; ++i)
		{
			if(i != targetIslandIndex)
			{
				stealUserPanel.users[i].Show();
				AudioPlayer.Play("AvatarShow.mp3");
				yield return new WaitForSeconds(0.2f);
			}
		}
		
		yield return new WaitForSeconds(1f);
		for(int i=0; i<3; ++i)
		{
			if(i != targetIslandIndex)
			{
				StartCoroutine(stealMoneys[i].Play(false, false));
				yield return new WaitForSeconds(0.2f);
			}
		}
		
		yield return new WaitForSeconds(1f);
		for(int i=0; i<3; ++i)
		{
			if(i != targetIslandIndex)
			{
				stealUserPanel.users[i].Hide();
			}
		}
		
		IslandDisperse();
		Global.camera.SetStealIndex(targetIslandIndex);
		StartCoroutine(PlayTargetEffects());
		
		EventCenter.Invoke("UIMainToggle", true);
	}

	/// <summary>
	/// Picks the coin prefab by the target's cashKing flag. A cash king also gets the effect and a
	/// 1.5 second wait instead of 0.5 seconds before the selected user is shown.
	/// </summary>
	private IEnumerator PlayTargetEffects()
	{
		if(stealDatas[targetIslandIndex].cashKing)
		{
			cashKingCion = new GameObjectProxy("Steal/CashKingCoin");
		}
		else
		{
			cashKingCion = new GameObjectProxy("Steal/NotCashKingCoin");				
		}
		yield return cashKingCion.WaitforForLoad();
		cashKingCion.SetActive(true);
			
		if(stealDatas[targetIslandIndex].cashKing)
		{
			StartCoroutine(PlayCashKingEffect());
			yield return new WaitForSeconds(1.5f);
		}
		else
		{
			yield return new WaitForSeconds(0.5f);
		}
		stealUserPanel.selectedUser.Show();
	}

	/// <summary>
	/// Fills {MONEY} and {NAME} in the success or fail text. With an extra amount the money reads
	/// "$&lt;money&gt; + $&lt;extra&gt;", otherwise "$&lt;money&gt;". A quiet message goes out only
	/// when the uid is set and not "0", guide is 0 and the platform is Tencent.
	/// </summary>
	private void ShowConfirmPanel(ConfirmParms parms, int extraMoney = 0)
	{
		string sam  = Language.GetText(stealDatas[targetIslandIndex].cashKing ? "Island.stealSucc" : "Island.stealFail");				
		string money = string.Empty;
		money = Utils.FormatNum(stealDatas[targetIslandIndex].money);
		if(extraMoney > 0)
		{
			money = string.Format("${0} + ${1}", money, Utils.FormatNum(extraMoney));
		}
		else
		{
			money = string.Format("${0}", money);
		}
		sam = sam.Replace("{MONEY}", money);
		sam = sam.Replace("{NAME}", stealDatas[targetIslandIndex].name);

		parms.content = sam;
		if(!string.IsNullOrEmpty(targetPlatformUid) && !targetPlatformUid.Equals("0"))
		{
			if(Global.userData.guide == 0 && Global.platform == Platform.Tencent)
			{
				if(stealDatas[targetIslandIndex].cashKing)
				{
					FriendsController.GetInstance().TencentFriend.SendQuietMessage("StealGetCK", targetPlatformUid, "common", null);
				}
				else
				{
					FriendsController.GetInstance().TencentFriend.SendQuietMessage("StealNoGetCK", targetPlatformUid, "common", null);
				}
			}
		}
		
		StartCoroutine(ConfirmPanel.Show(parms));	
	}	

	/// <summary>
	/// Destroys any pet model under the camera, hides the UI, waits 0.3 seconds, then tweens the
	/// islands back and waits for the camera to return to Play. Inactive is set before Deactivate
	/// releases everything.
	/// </summary>
	private IEnumerator Back()
	{
		//Destroy Pet
		PetModel petModel = Global.camera.GetComponentInChildren<PetModel>();
		if(petModel != null)
		{
			Destroy(petModel.gameObject);
		}

		StealSelect.Hide();
		UISkillSelector.Hide();
		stealUserPanel.selectedUser.Hide();
		yield return new WaitForSeconds(0.3f);

		IslandBack();
		yield return Global.camera.Play(CameraStatus.Play, 0f);

		status = StealStatus.Inactive;
		Deactivate();
	}

	/// <summary>
	/// This local request shadows the field and is unloaded once the animation completes.
	/// </summary>
	private IEnumerator PlayCashKingEffect()
	{
		GameAssetRequest request = GameAssets.LoadAsync<GameObject>("Steal/CashKingEffect");
		yield return request;
		GameObject effect = Instantiate(request.asset as GameObject) as GameObject;
		effect.transform.SetParent(transform, false);
		effect.transform.SetParent(islands[targetIslandIndex].transform, false);
		Spine.Unity.SkeletonGraphic skeleton = effect.GetComponentInChildren<Spine.Unity.SkeletonGraphic>();
		// The skeleton stays inactive until the end of the frame and is then enabled to play its
		// animation once.
		skeleton.gameObject.SetActive(false);
		yield return new WaitForEndOfFrame();

		AudioPlayer.Play("BuildEffect.mp3");
		skeleton.gameObject.SetActive(true);
		skeleton.ChangeAnimation("zhengxiangjili", false, 1f);
		yield return skeleton.WaitForCompletion();
		Destroy(effect);
		request.Unload();
	}

	/// <summary>
	/// The null checks let this run from OnDestroy even if Initialize never ran. Clearing
	/// isInitialized and request makes the next steal load its assets again.
	/// </summary>
	private void Deactivate()
	{
		StealSelect.Destroy();
		UISkillSelector.Destroy();

		if(stealUserPanel != null)
		{
			Destroy(stealUserPanel.gameObject);
		}
		if(cashKingPanel != null)
		{
			Destroy(cashKingPanel.gameObject);
		}
		if(islandLoading != null)
		{
			Destroy(islandLoading.gameObject);
		}
		if(cashKingCion != null)
		{
			cashKingCion.Destroy();
		}

		isInitialized = false;
		targetIslandIndex = -1;
		targetPlatformUid = string.Empty;
		requesting = false;
		
		for(int i=0; i<3; ++i)
		{
			// Coroutines cannot start on an inactive object, so the islands are hidden only while
			// this object is active.
			if(gameObject.activeSelf)
			{
				StartCoroutine(islands[i].Hide(false));
			}
			islands[i].data = null;
			stealDatas[i] = null;
			if(stealMoneys != null)
			{
				if(stealMoneys[i] != null)
				{
					Destroy(stealMoneys[i].gameObject);
				}
			}

			if(assetBundleOperations[i] != null)
			{
				// Unloading with true also releases objects loaded from the bundle.
				AssetBundleManager.Unload(assetBundleOperations[i].assetBundleName, true);
				assetBundleOperations[i] = null;
			}
		}

		if(request != null)
		{
			request.Unload();
			request = null;
		}
	}
	
	/// <summary>
	/// Logs the message and returns to play unless a return is already running or done.
	/// </summary>
	private void FatalError(string message = "")
	{
		Debug.LogError(message);
		if(status != StealStatus.Backing && status != StealStatus.Inactive)
			StartCoroutine(Back());
	}
}
