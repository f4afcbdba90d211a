/*
 * Drives the pet detail panel. Show picks a pet from Pet.datas, slides the information block in
 * along a Bezier curve and fills it through RefreshPanel; Hide fades the canvas and slides the
 * block out sideways. While the block is visible, Update copies the pet's mp into the energy bar
 * once a second, and EventCenter handlers for pet data, fish count, trades and logout keep the
 * panel current. The feed and level-up buttons either call Pet or open a quick-buy window, after
 * which Wait4ShowPet brings the pet view back once the covering windows close. A level change
 * plays a staged text animation before the description and buttons are redrawn.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class UIPetDetail : MonoBehaviour
{
	/// <summary>
	/// Stays true from the start of Hide until its slide-out tween completes, so repeated Hide
	/// calls are ignored in that window.
	/// </summary>
	public static bool isHiding;
	/// <summary>
	/// Set by Show and cleared at the end of Hide; OnTradeGoodsSucc only raises waitEffect while
	/// this is true.
	/// </summary>
	public static bool isShowing = false;

	private PetData data;

	/// <summary>
	/// Returns 0 until Show has assigned a pet.
	/// </summary>
	public int id
	{
		get
		{
			if (data == null)
			{
				return 0;
			}

			return data.id;
		}
	}

	/// <summary>
	/// The getter parses the number before the slash in the energy text, so it returns what is
	/// displayed, not data.mp. The setter writes "value/mpMax" and widens the bar from 44 to 345;
	/// value 50 with mpMax 100 gives a width of 44 + 301 * 0.5 = 194.5. SetEnergyWithEffect tweens
	/// this property by name.
	/// </summary>
	public float curEnergy
	{
		get
		{
			return System.Convert.ToInt32 (energyText.text.Split ('/')[0]);
		}
		set
		{
			energyText.text = string.Format ("{0}/{1}" 
			                                 , Mathf.RoundToInt (value)
			                                 , data.mpMax);
			// A zero maximum collapses the bar instead of dividing by zero.
			if (data.mpMax == 0)
			{
				volume.sizeDelta = Vector2.zero;
			}
			else
			{
				volume.sizeDelta = new Vector2 (
					Mathf.Lerp (44, 345, value / data.mpMax)
					, 39);
			}
		}
	}

	[SerializeField]
	private CanvasGroup canvasGroup;
	[SerializeField]
	private CanvasGroup effectMask;
	[SerializeField]
	private Transform information;
	[SerializeField]
	private Text titleLevel;
	[SerializeField]
	private Text titleName;
	[SerializeField]
	private GameObject unknown;
	[SerializeField]
	private RectTransform volume;
	[SerializeField]
	private Text energyText;
	[SerializeField]
	private Button btnFeed;

	// 说明文字
	[SerializeField]
	private Text describe;
	[SerializeField]
	private GameObject descCommon;
	[SerializeField]
	private GameObject descUnlock;
	[SerializeField]
	private Text[] line1;
	[SerializeField]
	private Text[] line2;

	// 升级按钮
	[SerializeField]
	private Button btnLvUp;
	[SerializeField]
	private Text lvUpConsume;
	[SerializeField]
	private Text txtBtnBottom;	// 按鈕文字
	[SerializeField]
	private Color fishNotEnoughColor;
	/// <summary>
	/// Captured from lvUpConsume's inspector colour in Awake so SetBottomBtns can switch back to
	/// it.
	/// </summary>
	private Color fishEnoughColor;

	[SerializeField]
	private RectTransform petEffectPos;
	[SerializeField]
	private RectTransform updateInfo;
	[SerializeField]
	private GameObject goEnergy;

	[SerializeField]
	private LayoutElement[] leTitle;
	[SerializeField]
	private LayoutElement[] leContent;
	[SerializeField]
	private Image shadow;
	[SerializeField]
	private Sprite[] iconGray;

	/// <summary>
	/// Raised when a trade succeeds while the panel is showing; Wait4ShowPet then holds until
	/// GainEffectModel becomes active.
	/// </summary>
	private bool waitEffect;
	/// <summary>
	/// Time of the last energy refresh in Update.
	/// </summary>
	private float time;

	#region 弹出
	/// <summary>
	/// Slide-in progress from 0 to 1, written through showPercent.
	/// </summary>
	private float mShowPercent;
	/// <summary>
	/// Slide distance for both animations, taken from the parent's height.
	/// </summary>
	private float mHeight;
	private Vector3 mLocalPos;	// information本重置时的本地位置
	#endregion

	/// <summary>
	/// Slide-out progress from 0 to 1, written through hidePercent.
	/// </summary>
	private float mHidePercent;

	void Awake()
	{
		effectMask.gameObject.SetActive (false);	
		// The child named "Information" replaces whatever was assigned in the inspector.
		information = transform.FindChild ("Information");
		fishEnoughColor = lvUpConsume.color;
		// If the parent's rect is still zero high here, showPercent substitutes 1200.
		mHeight = (transform.parent as RectTransform).rect.height;
		mLocalPos = (information as RectTransform).localPosition;

		shadow.gameObject.SetActive (false);
		// Registered in Awake rather than Start and removed only in OnDestroy.
		EventCenter.AddListener ("TRADE_GOODS_SUCC", OnTradeGoodsSucc);
	}

	void Start()
	{
		// The panel starts hidden and transparent; Show turns it on.
		canvasGroup.alpha = 0;
		canvasGroup.gameObject.SetActive (false);
		information.gameObject.SetActive (false);
		petEffectPos.gameObject.SetActive (false);
		btnLvUp.onClick.AddListener (OnBtnLvUpClick);

		EventCenter.AddListener ("PetDataChange", OnDataChange);
		EventCenter.AddListener ("FishChanged", SetBottomBtns);
		EventCenter.AddListener ("Logout", OnLogout);
	}

	void OnDestroy()
	{
		EventCenter.RemoveListener ("PetDataChange", OnDataChange);
		EventCenter.RemoveListener ("FishChanged", SetBottomBtns);
		EventCenter.RemoveListener ("Logout", OnLogout);
		EventCenter.RemoveListener ("TRADE_GOODS_SUCC", OnTradeGoodsSucc);
	}

	void Update()
	{
		// Energy polling runs only while the information block is visible.
		if (!information.gameObject.activeInHierarchy)
		{
			return;
		}

		// Limits the refresh to once per second.
		if (Time.time - time > 1)
		{
			curEnergy = data.mp;
			time = Time.time;
		}
	}

	/// <summary>
	/// Removes only the PetDataChange and Logout listeners; FishChanged and TRADE_GOODS_SUCC remain
	/// until OnDestroy.
	/// </summary>
	void OnLogout(object obj)
	{
		EventCenter.RemoveListener ("PetDataChange", OnDataChange);
		EventCenter.RemoveListener ("Logout", OnLogout);
	}

	void OnTradeGoodsSucc(object obj)
	{
		if (!isShowing)
		{
			return;
		}

		waitEffect = true;
	}

	/// <summary>
	/// Runs on CoroutineProxy, so the transition is not tied to this component's coroutines.
	/// </summary>
	public void OnBtnCloseClick()
	{
		CoroutineProxy.Start (UIPet.FromDetailBack2Pets ());
	}

	/// <summary>
	/// Checks in this order: the guide flag, the full-energy tip, a running energy animation, then
	/// hearts. With no hearts it hides the pet render, opens the heart quick-buy and waits to
	/// restore the view; otherwise it feeds one unit.
	/// </summary>
	public void OnBtnFeedClick()
	{
		if (PetGuide.isGuiding)
		{
			PetGuide.onFeedingBtnClick = true;
		}

		if (!data.canFeed)
		{
			TopTip.Show(Language.GetText("UI.Pet.Detail.FullEnergy"));
			return;
		}

		if (PetAddEnergyEffect.isPlaying)
		{
			return;
		}

		if (Global.userData.heart <= 0)
		{
			PetCameraController.HideDraw(false);
			QuickBuy3Props.BuyHeart();
			StartCoroutine (Wait4ShowPet ());
		}
		else
		{
			Pet.Feed (data.id, 1);
		}
	}

	/// <summary>
	/// A pet that is not owned routes to ShowAnother. Otherwise, after the guide flag, it checks
	/// the pet's own level cap, then the global cap (needs the next island), then the fish cost,
	/// and only then levels up.
	/// </summary>
	void OnBtnLvUpClick()
	{
		if (data.status == PetStatus.notOwn)
		{
			CoroutineProxy.Start (ShowAnother (id));
			return;
		}

		if (PetGuide.isGuiding)
		{
			PetGuide.onLevelUpBtnClick = true;
		}

		if (data.level >= data.lvMax)
		{
			TopTip.Show(Language.GetText("UI.Pet.Detail.lvMax"));
		}
		else if (data.level >= Pet.maxLevel)
		{
			TopTip.Show(Language.GetText("UI.Pet.Detail.needNextIsland"));
		}
		else if (data.levelUpConsume > Global.userData.fishCount)
		{
			PetCameraController.HideDraw(false);
			QuickBuy3Props.BuyFish();
			StartCoroutine (Wait4ShowPet ());
		}
		else
		{
			Pet.LevelUp(data.id);
		}
	}

	/// <summary>
	/// After 0.5 s for the purchase window to appear, it loops until the quick-buy, shop, friend
	/// windows and gain effect are all closed. The inner loop holds while waitEffect is set and
	/// clears it once GainEffectModel appears, so the outer loop then waits for that effect to end.
	/// The pet is redrawn only if the panel is still open, but the carry effect is always
	/// re-enabled.
	/// </summary>
	public IEnumerator Wait4ShowPet()
	{
		yield return new WaitForSeconds (0.5f);

		do
		{
			while (waitEffect)
			{
				if (GainEffectModel.active)
				{
					waitEffect = false;
				}

				yield return null;
			}

			yield return new WaitForEndOfFrame ();
		} while (QuickBuy3Props.active || UIShop.active
			|| UIfriendsGetReward.active || UIfriendsInviteAll.active || UIFriendsInviteList.active || UIFriendsTencent.active || GainEffectModel.active);

		if (information.gameObject.activeInHierarchy)
		{
			PetCameraController.DrawPet (id);
			EventCenter.Invoke ("PetRawImg", Utils.Hash ("id", id, "show", true));
		}

		EventCenter.Invoke ("PetCarryEffect", true);
	}

	/// <summary>
	/// Routes the unlock button of a pet that is not owned: id 1 goes to friends, 2 goes to the
	/// shop or daily bonus depending on platform, 5 to daily bonus, 3 to invites; other ids just
	/// return to the pet list. The 0.3 s waits let the pet UI hide first. On other platforms id 2
	/// does nothing.
	/// </summary>
	IEnumerator ShowAnother(int id)
	{
		switch (id)
		{
		case 1:
			CoroutineProxy.Start (UIPet.FromDetailBack2Pets ());
			UIPet.Hide ();
			FriendsController.GetInstance().Route();
			break;

		case 2:
			if (Global.platform == Platform.Oasis)
			{
				CoroutineProxy.Start (UIPet.FromDetailBack2Pets ());
				UIPet.Hide ();
				yield return new WaitForSeconds (0.3f);
				UIShop.Show ();
			}
			else if (Global.platform == Platform.Tencent)
			{
				CoroutineProxy.Start (UIPet.FromDetailBack2Pets ());
				UIPet.Hide ();
				yield return new WaitForSeconds (0.3f);

				CoroutineProxy.Start(UIDailyBonus.Show(false));
			}
			break;

		case 5:
			CoroutineProxy.Start (UIPet.FromDetailBack2Pets ());
			UIPet.Hide ();
			yield return new WaitForSeconds (0.3f);

			CoroutineProxy.Start(UIDailyBonus.Show(false));
			break;

		case 3:
			CoroutineProxy.Start (UIPet.FromDetailBack2Pets ());
			UIPet.Hide ();

			CoroutineProxy.Start (InviteActivities.show (0.5f));
			break;

		default:
			CoroutineProxy.Start (UIPet.FromDetailBack2Pets ());
			break;
		}
	}

	/// <summary>
	/// Ignored while the panel is hidden or still fading in (alpha below 1), and for events about
	/// other pets. The level text still on screen serves as the previous level.
	/// </summary>
	void OnDataChange(object obj)
	{
		if (!gameObject.activeInHierarchy || canvasGroup.alpha < 1) 
		{
			return;
		}
		Hashtable hash = (Hashtable)obj;
		if ((int)hash["id"] != id) 
		{
			return;
		}
		if (data.level != System.Convert.ToInt32 (titleLevel.text))
		{
			PetLvUpEffect.Show (btnLvUp.transform.position, petEffectPos.position, id);
			// Syncing the displayed energy first means the mp check below fires only if mp differs
			// from its rounded display.
			curEnergy = data.mp;
			// The last argument, titleLevel, is animated first; the others are the current and
			// next values of both info lines.
			StartCoroutine (TextEffect (1, line1[1], line1[2], line2[1], line2[2], titleLevel));
		}
		if (data.mp != curEnergy)
		{
			SetEnergyWithEffect ();
			// For pet 5, a change in mp carries a repair payload that is handed to the island.
			if (id == 5)
			{
				CoroutineProxy.Start (Repair ((LitJson.JsonData)hash["repair"]));
			}
		}
	}

	/// <summary>
	/// Locks global input for the whole sequence: it waits for the energy animation, closes the pet
	/// UI, moves the camera to the island, runs the repair, and then unlocks.
	/// </summary>
	IEnumerator Repair(LitJson.JsonData json)
	{
		Global.locked = true;

		while (PetAddEnergyEffect.isPlaying)
		{
			yield return null;
		}

		CoroutineProxy.Start (UIPet.FromDetailBack2Pets ());
		UIPet.Hide ();
		yield return Global.camera.Play (CameraStatus.Island);
		yield return Pet.RepairSelfIsland (JsonUtils.GetJson (json, "repair"));

		Global.locked = false;
	}

	/// <summary>
	/// After the delay it always pops the last text (the level) under this transform. It then pops
	/// each other active text 0.3 s apart under the scroll viewport, skipping any scrolled out of
	/// view, and finally redraws the description and buttons.
	/// </summary>
	IEnumerator TextEffect(float delay, params Text[] txts)
	{
		yield return new WaitForSeconds(delay);

		// 最后一个effect一定会做,若该效果不在视野中,则不能显示特效
		TextEffect (txts[txts.Length - 1], transform);	
		PetLvUpEffect.ShowHit (txts [txts.Length - 1].transform.position);

		yield return new WaitForSeconds (0.3f);

		Transform parent = updateInfo.GetComponentInChildren<ScrollRect>().viewport;
		for (int i = 0; i < txts.Length - 1; i ++)
		{
			if (!txts[i].gameObject.activeSelf)
			{
				continue;
			}

			// Sums anchoredPosition.y up to the RectMask2D and then adds the mask's height.
			// Offsets totalling -300 under a mask 250 high give -50, so that text is skipped as
			// hidden below the view.
			float distance = 0;
			var trans = txts [i].transform as RectTransform;
			while (!trans.GetComponent<RectMask2D> ())
			{
				distance += trans.anchoredPosition.y;
				trans = trans.parent as RectTransform;
			}
			distance += trans.rect.height;

			if (distance < 0)
			{
				continue;
			}

			TextEffect (txts [i], parent);
			PetLvUpEffect.ShowHit (txts [i].transform.position);
			yield return new WaitForSeconds (0.3f);
		}

		SetDescBox ();
		SetBottomBtns ();
		PetLvUpEffect.ShowHit (btnLvUp.transform.position);
	}

	/// <summary>
	/// Clones the text 20 px larger and scales it to 1.4 over 0.5 s. It then copies in the source's
	/// current text and scales to 1.7 over 0.3 s before destroying it. A separate 0.8 s tween fades
	/// its alpha to 0 across both steps.
	/// </summary>
	void TextEffect(Text txt, Transform parent)
	{
		Transform trans = Instantiate (txt.gameObject).transform;
		trans.SetParent (parent);
		trans.position = txt.transform.position;
		trans.localScale = Vector3.one;
		trans.GetComponent<RectTransform>().sizeDelta = txt.GetComponent<RectTransform>().sizeDelta + Vector2.one * 20;
		trans.localEulerAngles = Vector3.zero;

		HOTween.To (trans.transform, 0.5f, new TweenParms ()
		            .Prop ("localScale", Vector3.one * 1.4f)
		            .OnComplete (delegate 
		{
			trans.GetComponent<Text> ().text = txt.text;
			HOTween.To (trans.transform, 0.3f, new TweenParms ()
			            .Prop ("localScale", Vector3.one * 1.7f)
			            .OnComplete (delegate 
			{
				Destroy (trans.gameObject);
			}));
		}));

		Color color = trans.transform.GetComponent<Text> ().color;
		color.a = 0;
		HOTween.To (trans.transform.GetComponent<Text> (), 0.8f, new TweenParms ()
		            .Prop ("color", color)
		            .Ease (EaseType.EaseInQuint));
	}

	void SetDescBox()
	{
		if (data.status == PetStatus.notOwn)
		{
			SetDescUnlock();
		}
		else
		{
			SetDescCommon ();
		}
	}

	void SetDescCommon()
	{
		// Concatenates the skill text with the localized effect text for this pet id.
		describe.text = string.Format ("{0}{1}", data.skill
		                                , Language.GetText (string.Format ("Pet.lvUp.effect{0}", id)));
		descUnlock.SetActive (false);
		descCommon.SetActive (true);
		goEnergy.SetActive (true);

		// Pulls the info area's top edge down 34, where the unlock layout pushes it up 34.
		updateInfo.offsetMax = new Vector2(236, -34);
		lvUpConsume.transform.parent.gameObject.SetActive (true);
		txtBtnBottom.text = Language.GetText ("UI.MapGold.levelup");

		#region 简介
		// Pet 5 shows a money rate; every other id shows energy cost.
		switch (id)
		{
		case 5:	// 海马
			line1[0].text = Language.GetText ("UI.Pet.Detail.AbilityStarFish");
			line1[1].text = string.Format ("${0}", data.rate);
			line1[2].text = string.Format ("${0}", data.nextRate);
			break;

		default:
			line1[0].text = Language.GetText ("UI.Pet.Detail.Cost");
			line1[1].text = data.mpConsume.ToString ();
			line1[2].text = data.nextMpConsume.ToString ();
			break;
		}
		switch (id)
		{
		case 1:	// 红鱼
			line2[0].transform.parent.gameObject.SetActive (true);
			line2[0].text = Language.GetText ("UI.Pet.Detail.AbilityGoldFish");
			break;

		case 3:	// 黑洞鱼
			line2[0].transform.parent.gameObject.SetActive (true);
			line2[0].text = Language.GetText ("UI.Pet.Detail.Possibility");
			break;

		case 6:	// 鲨鱼
			line2[0].transform.parent.gameObject.SetActive (true);
			line2[0].text = Language.GetText ("UI.Pet.Detail.AbilityShark");
			break;

		default:
			line2[0].transform.parent.gameObject.SetActive (false);
			break;
		}
		// For rate 10, pet 1 shows "+10%", pet 3 shows "10%", pet 6 shows "10"; other ids hide the
		// values.
		switch (id)
		{
		case 1:	// 红鱼
			line2[1].gameObject.SetActive (true);
			line2[1].text = string.Format ("+{0}%", data.rate);
			line2[2].gameObject.SetActive (true);
			line2[2].text = string.Format ("+{0}%", data.nextRate);
			break;

		case 3:	// 黑洞鱼
			line2[1].gameObject.SetActive (true);
			line2[1].text = string.Format ("{0}%", data.rate);
			line2[2].gameObject.SetActive (true);
			line2[2].text = string.Format ("{0}%", data.nextRate);
			break;

		case 6:	// 鲨鱼
			line2[1].gameObject.SetActive (true);
			line2[1].text = data.rate.ToString();
			line2[2].gameObject.SetActive (true);
			line2[2].text = data.nextRate.ToString();
			break;

		default:
			line2[1].gameObject.SetActive (false);
			line2[2].gameObject.SetActive (false);
			break;
		}
		#endregion
	}

	void SetDescUnlock()
	{
		describe.text = string.Format ("{0}\n\n{1}", data.skill,
		                               Language.GetText (string.Format ("Pet.Unlock{0}", id)));
		descUnlock.SetActive (true);
		descCommon.SetActive (false);
		goEnergy.SetActive (false);

		updateInfo.offsetMax = new Vector2(236, 34);
		lvUpConsume.transform.parent.gameObject.SetActive (false);
		// Ids up to 3 and id 5 get the unlock label, matching the cases ShowAnother routes; the
		// rest get OK.
		txtBtnBottom.text = id <= 3 || id == 5 ?  Language.GetText ("UI.Pet.UnLock") : Language.GetText ("Common.ok");
		// All title cells take the widest title's preferred width and the contents get the rest of
		// 422; a widest title of 120 leaves 302.
		var width = 0f;
		foreach (var txt in leTitle)
		{
			var u8txt = txt.GetComponent<Text>();
			if (u8txt.preferredWidth > width)
			{
				width = u8txt.preferredWidth;
			}
		}
		foreach (var txt in leTitle)
		{
			txt.preferredWidth = width;
		}
		leContent[0].preferredWidth = 422 - width;
		leContent[0].GetComponent<Text>().text = Language.GetText (string.Format ("Pet.skill{0}", id));
		leContent[1].preferredWidth = 422 - width;
		leContent[1].GetComponent<Text>().text = Language.GetText (string.Format ("Pet.Unlock{0}", id));
	}

	#region HOTween弹出动画
	/// <summary>
	/// Offsets the block above its rest position by (1 - curve y) * mHeight. With the curve running
	/// from 0 to 1, a value of 0 places it one mHeight up and 1 places it at rest.
	/// </summary>
	public float showPercent
	{
		get {return mShowPercent;}
		set 
		{
			mShowPercent = value;

			RectTransform rect = information as RectTransform;

			if (mHeight == 0) mHeight = 1200;

			rect.localPosition = mLocalPos + (Vector3.up - Vector3.up * Bezier.GetPoint(Vector2.zero, Popup.markDrop1, Popup.markDrop2
			                                                                       , Popup.markDrop3, Vector2.one, showPercent).y) * mHeight;
		}
	}

	/// <summary>
	/// Locks global input until the slide-in finishes. An id of 0 keeps the previously shown pet.
	/// Running tweens are killed before restarting, and the canvas fades in after a 0.2 s delay.
	/// </summary>
	public void Show(int id = 0)
	{
		Global.locked = true;
		waitEffect = false;
		AudioPlayer.Play ("petDetailShowTime.mp3");

		isShowing = true;

		if (id != 0)
		{
			data = Pet.datas[id];
		}

		petEffectPos.gameObject.SetActive (true);

		HOTween.Kill (canvasGroup);
		canvasGroup.gameObject.SetActive (true);
		HOTween.To (canvasGroup, 0.3f, new TweenParms ()
		            .Prop ("alpha", 1)
		            .Delay (0.2f));

		information.gameObject.SetActive (true);
		HOTween.Kill (information);
		showPercent = 0;
		HOTween.To (this, 0.45f, new TweenParms ()
		            .Prop ("showPercent", 1f)
		            .Ease (EaseType.Linear)
		            .OnComplete (delegate 
		{
			Global.locked = false;
		}));

		effectMask.alpha = 0;
		effectMask.gameObject.SetActive (false);

		RefreshPanel ();
		EventCenter.Invoke ("PetRawImg", Utils.Hash ("id", this.id, "show", true));

		var info = new BackInfo (name);
		info.close = OnBtnCloseClick;
		EventCenter.Invoke ("WindowChange", info);

		// Marks this pet as seen; UIPetEntrance reads the same key for its new badge.
		string key = string.Format ("PetNew{0}{1}", Global.userData.uid, this.id);
		if (PlayerPrefs.HasKey (key) && PlayerPrefs.GetInt (key) == 0)
		{
			PlayerPrefs.SetInt (key, 1);
		}
	}
	#endregion
	
	#region HOTween收起动画
	/// <summary>
	/// Moves the block to the right by curve y * mHeight.
	/// </summary>
	public float hidePercent
	{
		get {return mHidePercent;}
		set 
		{
			mHidePercent = value;
			
			Vector3 direction = Vector3.right;
			
			RectTransform rect = information as RectTransform;
			
			rect.localPosition = mLocalPos + direction * Bezier.GetPoint(Vector2.zero, Popup.markHide1, Popup.markHide2
			                                                                   , Popup.markHide3, Vector2.one, hidePercent).y * mHeight;
		}
	}


	/// <summary>
	/// isShowing is cleared at once, while isHiding stays true until the slide-out ends.
	/// </summary>
	public void Hide()
	{
		if (isHiding)
		{
			return;
		}
		
		isHiding = true;
		waitEffect = false;

		petEffectPos.gameObject.SetActive (false);
		PetCameraController.ResetCameraState ();

		HOTween.Kill (canvasGroup);
		HOTween.To (canvasGroup, 0.2f, new TweenParms ()
		            .Prop ("alpha", 0)
		            .OnComplete (delegate
		{
			canvasGroup.gameObject.SetActive (false);
		}));
		
		HOTween.Kill (information);
		hidePercent = 0;
		HOTween.To (this, 0.35f, new TweenParms ()
		            .Prop ("hidePercent", 1f)
		            .Ease (EaseType.Linear)
		            .OnComplete (delegate
		{
			information.gameObject.SetActive (false);
			isHiding = false;
		}));

		BackInfo info = new BackInfo (name);
		EventCenter.Invoke ("CloseWindow", info);

		isShowing = false;
	}
	#endregion

	void RefreshPanel()
	{
		// Owned pets are rendered in 3D; others show a grey sprite indexed from zero, so id 1 uses
		// iconGray[0].
		if (Pet.CheckID (id) && Pet.datas [id].status != PetStatus.notOwn)
		{
			PetCameraController.DrawPet (id);
			shadow.gameObject.SetActive (false);
		}
		else
		{
			shadow.gameObject.SetActive (true);
			shadow.sprite = iconGray [id - 1];
			shadow.SetNativeSize ();
		}

		titleName.text = data.name;
		curEnergy = data.mp;
		SetBottomBtns ();
		SetDescBox ();
	}

	/// <summary>
	/// Plays the feed effect, shows the mask for 1.8 s, then tweens the bar to mp over 1 s after a
	/// 2.1 s delay. Killing every tween on this also stops any showPercent or hidePercent slide
	/// still running.
	/// </summary>
	void SetEnergyWithEffect()
	{
		PetAddEnergyEffect.Show (btnFeed.transform.position, false);

		ShowAndHideMask (1.8f);
		HOTween.Kill (this);
		HOTween.To (this, 1f, new TweenParms ()
		            .Prop ("curEnergy", (float)data.mp)
		            .Delay (2.1f)
		            .OnComplete(delegate 
		{
		}));
	}

	/// <summary>
	/// Fades in over 0.3 s, holds for gap, then fades out over 0.3 s; a gap of 1.8 takes 2.4 s in
	/// total.
	/// </summary>
	void ShowAndHideMask(float gap)
	{
		effectMask.gameObject.SetActive (true);
		HOTween.Kill (effectMask);
		HOTween.To (effectMask, 0.3f, new TweenParms ()
			.Prop ("alpha", 1)
			.OnComplete (delegate
		{
			HOTween.To (effectMask, 0.3f, new TweenParms ()
					.Prop ("alpha", 0)
					.Delay (gap)
					.OnComplete (delegate
				{
					effectMask.gameObject.SetActive (false);
				}));
		}));
	}

	/// <summary>
	/// Also serves as the FishChanged handler, and ignores its argument. A pet that is not owned
	/// shows a blank level and the unknown marker. The cost text takes the enough colour and
	/// outline only when fish cover the cost.
	/// </summary>
	void SetBottomBtns(object args = null)
	{
		if (data == null)
		{
			return;
		}

		bool enough = data.levelUpConsume <= Global.userData.fishCount;

		if (data.status == PetStatus.notOwn)
		{
			titleLevel.text = string.Empty;
			unknown.SetActive (true);
		}
		else
		{
			titleLevel.text = data.level.ToString ();
			unknown.SetActive (false);
		}
		lvUpConsume.text = data.levelUpConsume.ToString ();
		lvUpConsume.color = enough ? fishEnoughColor : fishNotEnoughColor;
		lvUpConsume.GetComponent<Outline> ().enabled = enough;
	}
}
