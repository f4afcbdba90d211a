/*
 * Runs a scripted tutorial as one scene object that lays masks, click hints, swipe hints and
 * dialog text over the game UI. Initialize creates that object only while the player has a guide
 * step above 0 or is on island 1. Start waits for GameStart, after which the Guide coroutine runs
 * the step coroutine matching the current guide number, then waits for that number to change.
 * Other UI feeds state in through the static InvokeEvent, SetClickTarget and SetMaskTarget,
 * filling the shared target dictionaries and flags that the coroutines poll each frame. Update
 * separately shows idle hints for guide 0 and 3 to 10 on island 1.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Lean;

public class NewbieGuide : MonoBehaviour
{
	/// <summary>
	/// Seconds WaitForDialog waits before it shows the next button.
	/// </summary>
	public const float wheelAnimationPauseTime = 1.5f;
	public static bool clickAndSwipeEnabled = true;
	public static bool wheelButtonEnabled = true;
	public static bool buildButtonEnabled = true;
	public static bool skipGuideEnabled = false;
	/// <summary>
	/// Keyed by names such as "Wheel", "BuildButton", "BuyBuilding" and "ConfirmButton". Indexing
	/// with [] throws KeyNotFoundException for a key not yet registered, so steps that depend on
	/// late-built UI poll ContainsKey or TryGetValue first.
	/// </summary>
	static Dictionary<string, GuideClickTarget> clickTargets = new Dictionary<string, GuideClickTarget>();
	static Dictionary<string, GuideMaskTarget> maskTargets = new Dictionary<string, GuideMaskTarget>();
	static float fadeDuration = 0.5f;
	/// <summary>
	/// The Guide loop keeps running only while this is above 0.
	/// </summary>
	static int guide { get { return Global.userData.guide; } }
	static int islandId { get { return Global.islandData.islandId; } }
	static CameraStatus cameraStatus { get { return Global.camera.status; } }
	
	static bool mWheelAnimationPaused = false;
	/// <summary>
	/// Pausing also disables the wheel button and pushes the world canvas to its far plane;
	/// resuming restores both. GuideShield and GuideSteal wait for this flag to turn on and then
	/// off.
	/// </summary>
	public static bool wheelAnimationPaused
	{
		get
		{
			return mWheelAnimationPaused;
		}

		set
		{
			mWheelAnimationPaused = value;
			wheelButtonEnabled = !value;
			if (mInstance != null) mInstance.SetWorldCanvasDistance(value);
		}
	}
	
	/// <summary>
	/// Tri-state cache: -1 means not yet read from PlayerPrefs, 0 or 1 is the stored value. While
	/// uid is 0 the cache stays -1, the getter returns false and reads again on a later call, and
	/// the setter does nothing.
	/// </summary>
	static int mIsGuidedToBuild = -1;
	static bool isGuidedToBuild
	{ 
		get 
		{ 
			if (mIsGuidedToBuild == -1 && Global.userData.uid != 0)
			{
				string key = "Guide.ToBuild" + Global.userData.uid;
				mIsGuidedToBuild = PlayerPrefs.GetInt(key, 0);
			}
			return mIsGuidedToBuild == 1;	
		}
		set
		{
			if (Global.userData.uid == 0) return;
			mIsGuidedToBuild = value ? 1 : 0;
			string key = "Guide.ToBuild" + Global.userData.uid;
			PlayerPrefs.SetInt(key, mIsGuidedToBuild);
			PlayerPrefs.Save();
		}
	}
	
	/// <summary>
	/// Same caching and uid rules as isGuidedToBuild, under its own PlayerPrefs key.
	/// </summary>
	static int mIsGuidedAttackFriends = -1;
	static bool isGuidedAttackFriends
	{ 
		get 
		{
			if (mIsGuidedAttackFriends == -1 && Global.userData.uid != 0)
			{
				string key = "Guide.AttackFriend." + Global.userData.uid;
				mIsGuidedAttackFriends = PlayerPrefs.GetInt(key, 0);
			}
			return mIsGuidedAttackFriends == 1; 
		}
		set
		{
			if (Global.userData.uid == 0) return;
			mIsGuidedAttackFriends = value ? 1 : 0;
			string key = "Guide.AttackFriend." + Global.userData.uid;
			PlayerPrefs.SetInt(key, mIsGuidedAttackFriends);
			PlayerPrefs.Save();
		}
	}
	
	/// <summary>
	/// Guide is wanted while a step is pending or the player is still on island 1.
	/// </summary>
	static bool needGuide { get { return (guide != 0 || islandId == 1); } }
	
	static bool mLocked = false; 
	/// <summary>
	/// Coroutine that loads and instantiates the guide prefab once; it does nothing if an instance
	/// exists or no guide is needed. The request stays in a static field so OnDestroy can unload
	/// it.
	/// </summary>
	public static System.Collections.IEnumerator Initialize()
	{
		if (mInstance == null && needGuide)
		{
			request = GameAssets.LoadAsync<GameObject>("Guide/NewbieGuide");
			yield return request;
			GameObject prefab = request.asset as GameObject;
			GameObject go = Instantiate(prefab) as GameObject;
			go.name = typeof(NewbieGuide).ToString();
			mInstance = go.GetComponent<NewbieGuide>();
		}
	}

	/// <summary>
	/// Writes Global.locked only when the value changes, so repeated sets cost nothing.
	/// </summary>
	static bool locked
	{
		get 
		{
			return mLocked;
		}
		set
		{
			if (mLocked != value)
			{
				mLocked = value;
				Global.locked = value;
			}
		}
	}
	
	static NewbieGuide mInstance;
	static GameAssetRequest request;

	public Canvas canvas;
	public GuideMask mask;
	public GuideText texts;
	public GuideClick click;
	public GuideSwipe swipe;
	public WheelMask wheelMask;
	public GuideMask topMask;
	public RectTransform maskNormalTop;
	
	public Coroutine guideCoroutine;
	public GuideSpine spine;
	
	bool wheelRotating = false;
	
	bool buildActive = false;
	bool buildTweening = false;
	
	int attackTabIndex = -1;
	bool attackTabChanging = false;
	bool attackSelectActive = false;
	
	AttackStatus attackStatus;
	StealStatus stealStatus;
	
	bool needGuideClickWheel = false;
	bool isGuidingBackToBuild = false;
	/// <summary>
	/// -1 means the world canvas's own plane distance hasn't been captured yet.
	/// </summary>
	float canvasNearPlane = -1;
	float canvasFarPlane = 3.8f;

	/// <summary>
	/// Puts the guide canvas on the UI camera with hints active and masks hidden. wheelMask is
	/// moved under the global underUI canvas, so it is drawn there instead of on the guide canvas.
	/// Only GameStart is subscribed here; the other listeners wait until OnGameStart.
	/// </summary>
	void Start()
	{
		canvas.worldCamera = Global.uiCamera;
		canvas.planeDistance = 0.5f;
		canvas.sortingLayerName = "Guide";
		canvas.gameObject.SetActive(true);
		
		click.gameObject.SetActive(true);
		swipe.gameObject.SetActive(true);
		texts.gameObject.SetActive(true);
		
		mask.gameObject.SetActive(false);
		topMask.gameObject.SetActive(false);
		wheelMask.gameObject.SetActive(false);
		
		wheelMask.transform.SetParent(Global.canvas.underUI.transform, false);
		EventCenter.AddListener("GameStart", OnGameStart);
	}

	void AddListeners()
	{
		EventCenter.AddListener("CameraStatus", OnCameraStatus);
		EventCenter.AddListener("AttackStatus", OnAttackStatus);
		EventCenter.AddListener("StealStatus", OnStealStatus);
		EventCenter.AddListener("NoEnergy", OnNoEnergy);
	}
	
	void RemoveListeners()
	{
		EventCenter.RemoveListener("CameraStatus", OnCameraStatus);
		EventCenter.RemoveListener("AttackStatus", OnAttackStatus);
		EventCenter.RemoveListener("StealStatus", OnStealStatus);
		EventCenter.RemoveListener("NoEnergy", OnNoEnergy);
	}
	
	/// <summary>
	/// Reset clears the static dictionaries, flags and caches, which outlive this instance, so a
	/// later Initialize starts fresh.
	/// </summary>
	void OnDestroy()
	{
		RemoveListeners();
		Reset();
		request.Unload();
	}

	void Reset()
	{
		clickAndSwipeEnabled = true;
		wheelButtonEnabled = true;
		buildButtonEnabled = true;
		skipGuideEnabled = true;
		needGuideClickWheel = false;
		clickTargets = new Dictionary<string, GuideClickTarget>();
		maskTargets = new Dictionary<string, GuideMaskTarget>();
		if (wheelMask != null)
		{
			Destroy(wheelMask);
		}
		mInstance = null;
		mIsGuidedAttackFriends = -1;
		mIsGuidedToBuild = -1;
	}
	
	/// <summary>
	/// Idle hints run only during play; the early returns below set priority, so in the Play view a
	/// wheel click hint wins over a build swipe hint.
	/// </summary>
	void Update()
	{
		if (Global.gameStatus != GameStatus.Playing) return;
		
		// Any of these states hides both hints, including every island other than 1 and guide 11.
		if (UIMenu.isShow || !clickAndSwipeEnabled || 
			cameraStatus == CameraStatus.ToIsland || cameraStatus == CameraStatus.ToPlay || 
			cameraStatus == CameraStatus.ToMapgold || islandId != 1 || Global.islandData.isCompleted || guide == 11)
		{
			click.Hide();
			swipe.Hide();
			return;
		}
		
		if ((guide > 2 && guide < 11) || guide == 0)
		{
			if (cameraStatus == CameraStatus.Play)
			{
				// While GuideBackToBuild drives the Play view, hints are left to it.
				if (isGuidingBackToBuild)
				{
					return;
				}
				if (Global.busy)
				{
					swipe.Hide();
					click.Hide();
					return;
				}
                // Example: energy 5 and the wheel button enabled means the wheel gets the click
                // hint and the swipe hides.
                if (Global.wheelData.energy > 0 && (guide > 0 || islandId == 1) && wheelButtonEnabled)
                {
                    // Checking hidden first keeps the hint from being shown again every frame.
                    if (click.hidden)
                    {
                        click.Show(clickTargets["Wheel"], 3f);
                    }
                    swipe.Hide();
                    return;
                }
                // The swipe-to-build hint only appears once the guide sequence is finished (guide
                // 0).
                if (guide == 0 && UIIslandUpgrade.canBuildNum > 0 && !Global.wheelData.needPetGuide)
				{
					if (swipe.hidden)
					{
						swipe.Show(true, 3f);
					}
					click.Hide();
					return;
				}

				swipe.Hide();
				click.Hide();
			}
			else if (cameraStatus == CameraStatus.Island)
			{
				// With nothing to build, the player is hinted to swipe back to play.
				if (UIIslandUpgrade.canBuildNum <= 0 && !Global.busy)
				{
					if (swipe.hidden)
					{
						swipe.Show(false, 3f);
					}
				}
				else
				{
					swipe.Hide();
				}
				
				// The hint points at BuyBuilding if the build panel is open, else at BuildButton;
				// nothing shows until "BuyBuilding" is registered, and "BuildButton" must also be
				// registered or the lookup throws.
				if (UIIslandUpgrade.canBuildNum > 0 && !buildTweening && (buildActive || !Global.busy))
				{
					GuideClickTarget target;
					if (clickTargets.TryGetValue("BuyBuilding", out target))
					{
						if (click.hidden)
						{
							if (buildActive)
							{
								click.Show(target, isGuidingBackToBuild ? 1 : 3f);
							}
							else
							{
								click.Show(clickTargets["BuildButton"], isGuidingBackToBuild ? 1 : 3f);
							}
						}
					}
					else
					{
						click.Hide();
					}
				}
				else
				{
					click.Hide();
				}
			}
		}
	}
	
	/// <summary>
	/// One-shot: unsubscribes itself. Step 1 resets the camera and hides the island so GuideBuild
	/// can reveal it.
	/// </summary>
	void OnGameStart(object args)
	{
		EventCenter.RemoveListener("GameStart", OnGameStart);
		AddListeners();
		if (guide > 0)
		{
			if (guide == 1)
			{
				StartCoroutine(Global.camera.InitCameraForNewbieGuide());
				Global.buildButtonVisible = false;
				StartCoroutine(Global.selfIsland.Hide(false));
			}
			guideCoroutine = StartCoroutine(Guide());
		}
	}
	
	/// <summary>
	/// Guide numbers without a case (such as 2, 5, 7, 10) run nothing and just wait. After each
	/// step the loop waits until guide differs from the value read at the top, so the same step
	/// never restarts until the number changes.
	/// </summary>
	IEnumerator Guide()
	{
		while (guide > 0)
		{
			int mGuide = guide;
			switch (guide)
			{
				case 1:
					yield return GuideBuild();
					break;
				case 3:
					yield return GuideAttack();
					yield return GuideBackToBuild();
					break;
				case 4:
					yield return GuideShield();
					break;
				case 6:
					yield return GuideBeAttacked();
					break;
				case 8:
					yield return GuideRevenge();
					break;
				case 9:
					yield return GuideSteal();
					break;
				case 11:
					yield return FreeEnergy();
					break;
			}
			while (mGuide == guide)
			{
				yield return 0;
			}
		}
		
		EventCenter.Invoke("UIMenuButtonToggle", true);
		EventCenter.Invoke("MainBuyActive", true);
		guideCoroutine = null;
	}
	
	/// <summary>
	/// Waits 1.5 s, shows the next button, then ends on a mouse press or after 4 s, so a dialog
	/// holds for at most about 5.5 s.
	/// </summary>
	IEnumerator WaitForDialog()
	{
		yield return new WaitForSeconds(wheelAnimationPauseTime);
		texts.nextButton.SetActive(true);
		
		float time = 0;
		while (true)
		{
			time += Time.deltaTime;
			if (Input.GetMouseButtonDown(0)) break;
			if (time >= 4) break;
			yield return 0;
		}
		
		texts.nextButton.SetActive(false);
	}
	
	/// <summary>
	/// Starts the attack-friends hint when attack view opens after the guide sequence, for
	/// non-guest players with friends enabled, until it has been recorded as done.
	/// </summary>
	void OnCameraStatus(object args)
	{
		swipe.Hide();
		if (guide == 0 && cameraStatus == CameraStatus.ToAttack && !isGuidedAttackFriends && !Global.isGuest && Config.FriendEnabled)
		{
			StartCoroutine(GuideAttackFriends());
		}
	}
	
	void OnAttackStatus(object args)
	{
		// The event argument arrives as a boxed int.
		attackStatus = (AttackStatus)(int)args;
	}
	
	void OnStealStatus(object args)
	{
		stealStatus = (StealStatus)(int)args;
	}

	/// <summary>
	/// Out of energy while buildings are affordable: hint the swipe toward building.
	/// </summary>
	void OnNoEnergy(object args)
	{
		if (UIIslandUpgrade.canBuildNum > 0 && cameraStatus == CameraStatus.Play)
		{
			swipe.Show(true);
		}
	}

	/// <summary>
	/// Captures the world canvas's plane distance on the first call and then switches between it
	/// and 3.8; e.g. a captured 2 gives 3.8 when far and 2 when near.
	/// </summary>
	void SetWorldCanvasDistance(bool far)
	{
		Canvas worldCanvas = Global.canvas.GetComponent<Canvas>();
		if (canvasNearPlane < 0)
		{
			canvasNearPlane = worldCanvas.planeDistance;
		}
		worldCanvas.planeDistance = far ? canvasFarPlane : canvasNearPlane;
	}

	// Build
	IEnumerator GuideBuild()
	{
		// Step 1: blocks wheel and build buttons and the camera, reveals the island with dialogs,
		// walks the player through opening the build panel and buying, then shows the wheel and
		// ends with the wheel click hint.
		wheelButtonEnabled = false;
		buildButtonEnabled = false;
		Global.camera.locked = true;

		if (Global.platform == Platform.Tencent)
		{
			yield return spine.ShowCG();
		}

		texts.Show(texts.welcome, true, 0.5f);
		yield return new WaitForSeconds(2);

		Global.selfIsland.hideEffectActive = true;
		yield return new WaitForSeconds(1);

		texts.Hide(true);
		yield return Global.selfIsland.Show(true);
		Global.selfIsland.hideEffectActive = false;
		
		yield return new WaitForSeconds(0.5f);
		texts.Show(texts.introduce);
		yield return WaitForDialog();

		texts.Hide(true);
		EventCenter.Invoke("WheelButtonAnimation", false);
		buildButtonEnabled = true;
		Global.buildButtonVisible = true;
		yield return new WaitForSeconds(0.5f);
		
		// Proceeds once the BuildActive event reports the panel opening.
		click.Show(clickTargets["BuildButton"]);
		while (!buildActive) yield return 0;	
		
		// Input stays locked while the panel tween runs.
		locked = true;
		GuideServer.StepChanged(4);
		click.Hide();
		
		while (buildTweening) yield return 0;
		
		buildButtonEnabled = false;
		
		yield return new WaitForSeconds(0.2f);
		// Full mask with the money display raised through the top mask.
		mask.Show(null, true);
		topMask.target = maskTargets["Money"];
		SetTopMaskActive(true);
		
		texts.Show(texts.buyBuilding);
		yield return WaitForDialog();

		texts.Hide(true);
		locked = false;
		// The step stays here until guide leaves 1 after the purchase.
		mask.target = maskTargets["BuyBuilding"];
		click.Show(clickTargets["BuyBuilding"], 0.5f);
		while (guide == 1) yield return 0;

		mask.Hide(false);
		click.Hide();
		locked = true;

		while (buildActive || Global.camera.focusing) yield return 0;
		// Fires only after the panel has closed and the camera has stopped focusing.
		EventCenter.Invoke("BuildEffect", null);

		yield return new WaitForSeconds(2.5f);
		Global.buildButtonVisible = false;
		locked = false;
		Global.camera.locked = false;
		texts.Show(texts.toPlay, true);
		
		swipe.Show(false);
		while (cameraStatus != CameraStatus.ToPlay) yield return 0;
		GuideServer.StepChanged(1);
		
		EventCenter.Invoke("WheelActive", false);
		
		texts.Hide(true);
		
		yield return new WaitForSeconds(1);
		// Locks input for the 4 s wheel entrance.
		locked = true;
		EventCenter.Invoke("ActiveNewbieGuideWheel", true);
		EventCenter.Invoke("WheelActive", true);
		AudioPlayer.Play("WheelShow.mp3");
		yield return new WaitForSeconds(4);

		EventCenter.Invoke("WheelButtonAnimation", true);
		yield return new WaitForSeconds(1);
		wheelButtonEnabled = true;
		EventCenter.Invoke("ActiveNewbieGuideWheel", false);
		locked = false;
		
		click.Show(clickTargets["Wheel"], 2f);
		Global.buildButtonVisible = true;
		buildButtonEnabled = true;
		
		SetTopMaskActive(false);
	}
	
	/// <summary>
	/// Step 3: waits for attack readiness reported through OnAttackStatus, explains, hints the
	/// target choice, then hints the confirm button after the shot, reporting sub-steps 2 and 0.
	/// </summary>
	IEnumerator GuideAttack() // Attack
	{
		while (attackStatus != AttackStatus.Ready) yield return 0;
		EventCenter.Invoke("ChangeWheelForNewBieGuide", true);
		locked = true;

		yield return new WaitForSeconds(1);
		texts.Show(texts.attack1, true);
		mask.Show(true);
		yield return WaitForDialog();
		
		mask.Hide(true);
		texts.Show(texts.attack2, true);
		while (!attackSelectActive) yield return 0;
		locked = false;
		
		click.Show(clickTargets["AttackSelect"]);
		while (attackStatus == AttackStatus.Ready) yield return 0;
		texts.Hide(false);
		click.Hide();
		GuideServer.StepChanged(2);

		while (attackStatus != AttackStatus.Shooted) yield return 0;
		while (!clickTargets.ContainsKey("ConfirmButton")) yield return 0;

		// The confirm button is registered late, so its key is polled above before indexing.
		click.Show(clickTargets["ConfirmButton"], 2);
		while (attackStatus != AttackStatus.Backing) yield return 0; // Attack Back
		click.Hide();
		GuideServer.StepChanged(0); // Attack Over
	}
	
	/// <summary>
	/// Runs its walkthrough once per uid and only when something can be built; otherwise it just
	/// blocks and restores the wheel button. Sub-steps 1 to 4 are reported as the player returns,
	/// opens and closes the build panel.
	/// </summary>
	IEnumerator GuideBackToBuild() // Attack -> Build
	{
		wheelButtonEnabled = false;
		if (UIIslandUpgrade.canBuildNum > 0 && !isGuidedToBuild)
		{
			isGuidingBackToBuild = true;
			while (cameraStatus != CameraStatus.Play) yield return 0; // Attack Completed
			
			GuideServer.StepChanged(1); // Attack Completed
			yield return new WaitForSeconds(1);
			texts.Show(texts.moneyEnough, true);
			mask.Show(null, true);
			yield return WaitForDialog();
			
			texts.Hide(true);
			mask.Hide(true);

			// Back to Build
			swipe.Show(true);
			while (cameraStatus != CameraStatus.Island) yield return 0;
			GuideServer.StepChanged(2);
			
			// BuildCloseActive is sent false before the panel opens and true after it closes.
			EventCenter.Invoke("BuildCloseActive", false);
			
			while (!buildActive) yield return 0;
			GuideServer.StepChanged(3);
			while (buildActive) yield return 0;
			GuideServer.StepChanged(4);
			
			EventCenter.Invoke("BuildCloseActive", true);

			Global.locked = true;
			while (Global.camera.focusing) yield return 0;
			
			yield return new WaitForSeconds(1);
			texts.Show(texts.buildSuccess, true);
			mask.Show(null, true);
			yield return WaitForDialog();
			
			texts.Hide(true);
			mask.Hide(true);

			Global.locked = false;
			isGuidedToBuild = true;
			isGuidingBackToBuild = false;
		}
		
		wheelButtonEnabled = true;
	}
	
	/// <summary>
	/// Step 4: explains the shield while the wheel animation is paused, with wheelMask shown.
	/// </summary>
	IEnumerator GuideShield() // Shield
	{
		while (!wheelAnimationPaused) yield return 0;
		
		locked = true;
		texts.Show(texts.shield, true);
		wheelMask.Show(true);
		while (wheelAnimationPaused) yield return 0;
		
		yield return new WaitForSeconds(1);
		texts.Hide(true);
		wheelMask.Hide(false);
		locked = false;
	}

	/// <summary>
	/// The do-while always yields one frame before checking wheelRotating.
	/// </summary>
	IEnumerator GuideBeAttacked() // Be Attacked
	{
		do { yield return 0; } while (wheelRotating);
		
		locked = true;
		while (cameraStatus != CameraStatus.Play && Wheel.playing) yield return 0;
		yield return new WaitForSeconds(0.5f);
		locked = false;
		GuideServer.SelfBeAttacked();
	}
	
	/// <summary>
	/// Runs GuideRevengeClick alongside, stops it once the attack leaves Ready, then handles
	/// confirm and completion like GuideAttack.
	/// </summary>
	IEnumerator GuideRevenge() // Revenge
	{
		while (attackStatus != AttackStatus.Ready) yield return 0;
		
		// 1
		Coroutine attackCoroutine = StartCoroutine(GuideRevengeClick());
		while (attackStatus == AttackStatus.Ready) yield return 0;
		// GuideRevengeClick ends in an endless loop, so stopping it here is what ends it; the lock
		// it last set is left as it is.
		StopCoroutine(attackCoroutine);
		
		// 2
		yield return 0;
		texts.Hide(false);
		click.Hide();
		GuideServer.StepChanged(5); // Attack
		
		// 3
		while (attackStatus != AttackStatus.Shooted) yield return 0;
		while (!clickTargets.ContainsKey("ConfirmButton")) yield return 0;
		click.Show(clickTargets["ConfirmButton"], 2);
		
		// 4
		while (attackStatus != AttackStatus.Backing) yield return 0; // Attack Back
		click.Hide();
		GuideServer.StepChanged(0); // Attack Over
		while (attackStatus != AttackStatus.None) yield return 0;
	}
	
	IEnumerator GuideSteal() // Steal
	{
		while (!wheelAnimationPaused) yield return 0;
		
		locked = true;
		texts.Show(texts.steal, true);
		wheelMask.Show(true);
		while (wheelAnimationPaused) yield return 0;
		
		texts.Hide(true, 1);
		wheelMask.Hide(false);
		locked = false;
		
		while (stealStatus == StealStatus.Ready) yield return 0;
		GuideServer.StepChanged(2);
		while (stealStatus != StealStatus.Stole || !clickTargets.ContainsKey("ConfirmButton")) yield return 0;
		click.Show(clickTargets["ConfirmButton"], 2);
		while (stealStatus != StealStatus.Backing) yield return 0; // Attack Back
		click.Hide();
		GuideServer.StepChanged(0); // Attack Over
	}
	
	/// <summary>
	/// Step 11: after the wheel stops, loads and shows the free energy panel and waits until it is
	/// destroyed; Unity's null comparison treats a destroyed object as null.
	/// </summary>
	IEnumerator FreeEnergy()
	{
		do { yield return 0; } while (wheelRotating);

		locked = true;
		while (Wheel.playing) yield return 0;
		yield return GuideFreeEnergy.Initialize();

		yield return new WaitForSeconds(0.5f);
		locked = false;
		GameObject go = GuideFreeEnergy.Show();
		while (go != null)
		{
			yield return 0;
		}
	}
	
	/// <summary>
	/// Walks through the revenge tab, revenge button and skill 6, then loops forever re-showing the
	/// target-choice hint. It ends only through StopCoroutine, or early via yield break if skill 6
	/// is missing.
	/// </summary>
	IEnumerator GuideRevengeClick()
	{
		locked = true;
		yield return new WaitForSeconds(1);
		texts.Show(texts.revenge, true);
		mask.Show(true);
		yield return WaitForDialog();

		mask.Hide(true);
		texts.Hide(true);
		
		// 1
		yield return new WaitForSeconds(0.5f);
		click.Show(clickTargets["RevengeTab"]);
		mask.Show(maskTargets["AttackFriendsTab"], true);
		locked = false;
		while (attackTabIndex < 0) yield return 0;
		GuideServer.StepChanged(2);
		
		// 2
		locked = true;
		click.Hide();
		mask.Hide(true);
		
		GuideClickTarget clickTarget;
		GuideMaskTarget maskTarget;
		// Waits until a tab is chosen, the tab change has settled and both revenge targets are
		// registered.
		while (attackTabIndex < 0 || attackTabChanging || !clickTargets.TryGetValue("RevengeButton", out clickTarget) || !maskTargets.TryGetValue("RevengeButton", out maskTarget))
		{
			yield return 0;
		}
		
		click.Show(clickTarget);
		mask.Show(maskTarget, true);
		locked = false;
		
		// 3
		while (!attackTabChanging) yield return 0;
		GuideServer.StepChanged(3);
		
		// 4
		click.Hide();
		mask.Hide(true);
		locked = true;
		while (!UISkillSelector.active) yield return 0;
		yield return new WaitForSeconds(0.5f);
		
		Transform option = UISkillSelector.GetOptionByID(6);
		if (option == null) yield break;
		
		mask.Show(null, true);
		texts.Show(texts.useSkill, true);
		yield return WaitForDialog();

		texts.Hide(true);
		locked = false;

		// The option's first child is the click target; its mask is scaled 1.8 times.
		option = option.GetChild(0);
		clickTarget = new GuideClickTarget(option);
		click.Show(clickTarget);
		mask.target = new GuideMaskTarget(option as RectTransform, Vector2.one * 1.8f);
		
		while (!UISkillSelector.isUsingShark) yield return 0;
		GuideServer.StepChanged(4);
		click.Hide();
		mask.Hide(true);

		// Hides the hint while a tab is chosen, a tab is changing or the selector is closed;
		// otherwise shows it again if hidden.
		while (true)
		{
			if (attackTabIndex >= 0 || attackTabChanging || !attackSelectActive)
			{
				click.Hide();
			}
			else if (click.hidden)
			{
				click.Show(clickTargets["AttackSelect"], 2);
			}
			yield return 0;
		}
	}
	
	/// <summary>
	/// Records done only if tab 1 was picked while Ready; leaving Ready without it records false,
	/// so the hint runs again on the next attack.
	/// </summary>
	IEnumerator GuideAttackFriends()
	{
		while (attackStatus != AttackStatus.Ready) yield return 0;
		click.Show(clickTargets["AttackFriendsTab"]);
		while (attackTabIndex != 1 && attackStatus == AttackStatus.Ready) yield return 0;
		click.Hide();
		isGuidedAttackFriends = attackTabIndex == 1;
	}

	/// <summary>
	/// args[0] is cast without checks, so a wrong type throws InvalidCastException and a missing
	/// argument throws IndexOutOfRangeException.
	/// </summary>
	void InvokeEventInternal(GuideEvent type, params object[] args)
	{
		switch (type)
		{
			case GuideEvent.WheelRotating:
				wheelRotating = (bool)args[0];
				if (UIIslandUpgrade.canBuildNum <= 0 && guide == 0) needGuideClickWheel = false;
				break;
			
			// Opening sets buildActive at once; closing leaves it true until BuildActiveComplete
			// with false. buildTweening covers the tween in both directions.
			case GuideEvent.BuildActive:
				bool active = (bool)args[0];
				if (active) buildActive = true;
				buildTweening = true;
				break;
			
			case GuideEvent.BuildActiveComplete:
				active = (bool)args[0];
				if (!active) buildActive = false;
				buildTweening = false;
				break;
			
			case GuideEvent.AttackTabChanged:
				attackTabIndex = (int)args[0];
				break;

			case GuideEvent.AttackTabChanging:
				attackTabChanging = (bool)args[0];
				break;
			
			case GuideEvent.AttackSelectShow:
				attackSelectActive = true;
				break;
			
			case GuideEvent.AttackSelectHide:
				attackSelectActive = false;
				break;
			
			// Stops the current step, restores every control and hint to its open state, and
			// restarts Guide from the current guide number.
			case GuideEvent.SkipGuide:
				if (guideCoroutine != null)
				{
					StopCoroutine(guideCoroutine);
					locked = false;
					clickAndSwipeEnabled = true;
					wheelButtonEnabled = true;
					buildButtonEnabled = true;
					needGuideClickWheel = true;
					texts.Hide(true);
					click.Hide();
					swipe.Hide();
					guideCoroutine = StartCoroutine(Guide());
				}
				break;
		}
	}
	
	/// <summary>
	/// Kills any running tween on the group, then fades alpha from 0 to 1 over fadeDuration after
	/// delay.
	/// </summary>
	void FadeIn(GameObject go, float delay = 0)
	{
		CanvasGroup group = go.GetComponent<CanvasGroup>();
		if (group == null) group = go.AddComponent<CanvasGroup>();
		Holoville.HOTween.HOTween.Kill(group);
		go.SetActive(true);
		group.alpha = 0;
		Holoville.HOTween.HOTween.To(group, fadeDuration, new Holoville.HOTween.TweenParms().Prop("alpha", 1).Delay(delay));
	}
	
	/// <summary>
	/// Passes the object as the tween's parameter so FadeOutComplete can deactivate it at the end.
	/// </summary>
	void FadeOut(GameObject go, float delay = 0)
	{
		CanvasGroup group = go.GetComponent<CanvasGroup>();
		if (group == null) group = go.AddComponent<CanvasGroup>();
		Holoville.HOTween.HOTween.Kill(group);
		Holoville.HOTween.HOTween.To(group, fadeDuration, new Holoville.HOTween.TweenParms()
		                             .Prop("alpha", 0).Delay(delay).OnComplete(FadeOutComplete, go));
	}
	
	void FadeOutComplete(Holoville.HOTween.TweenEvent tEvent)
	{
		GameObject go = (tEvent.parms as object[])[0] as GameObject;
		if (go != null) go.SetActive(false);
	}
	
	/// <summary>
	/// Switches mask.top between the raised top mask and the normal top.
	/// </summary>
	void SetTopMaskActive(bool value)
	{
		mask.top = value ? topMask.transform as RectTransform: maskNormalTop;
		topMask.gameObject.SetActive(value);
		maskNormalTop.gameObject.SetActive(!value);
	}
	
	/// <summary>
	/// Events are dropped when no guide instance exists.
	/// </summary>
	public static void InvokeEvent(GuideEvent type, params object[] args)
	{
		if (mInstance == null) return;
		mInstance.InvokeEventInternal(type, args);
	}

	public static void SetMaskTarget(string key, RectTransform rectTransform, Vector2 scale)
	{
		SetMaskTarget(key, rectTransform, scale, Vector3.zero);
	}

	/// <summary>
	/// A second call with the same key replaces the earlier target.
	/// </summary>
	public static void SetMaskTarget(string key, RectTransform rectTransform, Vector2 scale, Vector3 screenOffset)
	{
		maskTargets[key] = new GuideMaskTarget(rectTransform, scale, screenOffset);
	}

	/// <summary>
	/// A null transform removes the key, so lookups for that target fail until it is registered
	/// again.
	/// </summary>
	public static void SetClickTarget(string key, Transform transform, float scale = 1, Vector3 localOffset = default(Vector3))
	{
		if (transform != null)
		{
			clickTargets[key] = new GuideClickTarget(transform, scale, localOffset);
		}
		else
		{
			if (clickTargets.ContainsKey(key)) clickTargets.Remove(key);
		}
	}
	
	/// <summary>
	/// During the guide only a right swipe on the island view is allowed (except at guide 4 before
	/// the build walkthrough is done), or a left swipe in play. Afterwards every swipe passes
	/// except a left swipe on the island while the gold map is closed; e.g. guide 4, island, right,
	/// not yet guided gives false.
	/// </summary>
	public static bool SwipeValidTest(LeanFinger finger)
	{
		bool valid = false;
		if (guide > 0)
		{
			if (cameraStatus == CameraStatus.Island && finger.Direction == SwipeDirection.Right)
			{
				valid = guide >= 1 && !(guide == 4 && !isGuidedToBuild);
			}
			else if (cameraStatus == CameraStatus.Play && finger.Direction == SwipeDirection.Left)
			{
				valid = guide >= 1;
			}
		}
		else
		{
			valid = !(!UIMapGold.opened && cameraStatus == CameraStatus.Island && finger.Direction == SwipeDirection.Left);
		}
		return valid;
	}
}
