/*
 * Drives the main HUD: a right panel with shield slots and stars, a left panel with money, the
 * slide of both on and off screen, and the shield-gain, shield-break and coin-collect animations.
 * Initialize creates one instance and stores it in the static uimain. Awake records show and hide
 * positions, and Start loads sprites and prefabs from the ObjectCache and subscribes to
 * EventCenter events, which OnDestroy unsubscribes. Handlers read Global.userData and
 * Global.islandData to refresh the counters. The shield animations tween fields
 * (destX/destY/destZ, flyPercent, beWhitePercent) with HOTween, while a coroutine copies them onto
 * the flying shield each frame.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;
using UnityEngine.UI;

public class UIMain : MonoBehaviour {
	/// <summary>
	/// Static, so it is shared by every instance and replaced each time Start runs.
	/// </summary>
	public static Sprite[] shields;
	/// <summary>
	/// Slot images; initData enables slot i when the island's shield count is greater than i.
	/// </summary>
	public Image[] shieldDisplay;
	public Text moneyDisplay;
	public Text starsDisplay;
	public static UIMain uimain;
	/// <summary>
	/// Prefabs added in Start: index 0 is the coin used by CreateGold and index 1 the trail used by
	/// CreateShieldTale, so the Add order in Start must be kept.
	/// </summary>
	private List<GameObject> objs = new List<GameObject>();
	private GameObject ShieldEffect;
	private GameObject ShieldCrash;
	private GameObject ShieldExpo;
	private GameObject shieldTale;
	private bool shake = false;
	private bool mVisible;
	/// <summary>
	/// Starts true; the interactable setter mirrors every change into Global.interactable.
	/// </summary>
	private bool mInteractable = true;
	private RectTransform shieldTransform;
	private Vector2 rightShowPosition;
	private Vector2 rightHidePosition;
	private Vector2 leftShowPosition;
	private Vector2 leftHidePosition;
	/// <summary>
	/// Instantiates only while uimain is null, so repeated calls keep the first instance; the new
	/// object is moved to the first sibling position.
	/// </summary>
	public static void Initialize() {
		if (uimain == null)
		{
			GameObject obj = Instantiate(Global.assets.uiMainPrefab);
			obj.name = "UI_Main";
            obj.transform.SetAsFirstSibling();
            uimain = obj.GetComponent<UIMain>();
		}
	}

	float mFlyPercent;
	/// <summary>
	/// Per-frame position of the flying shield, copied onto shieldTransform by ShieldAni's loop;
	/// HOTween targets these by their string names, so renaming them breaks the tweens.
	/// </summary>
	public float destX, destY, destZ;
	Vector3 destPosition, mStartPosition;
	/// <summary>
	/// Control points for the curves in flyPercent: the X curve uses markX1 and markX2, the Y curve
	/// markY1 to markY3, each running between zero and one.
	/// </summary>
	static Vector2 markX1 = new Vector2(0.33f, 0.33f);
	static Vector2 markX2 = new Vector2(0.66f, 0.66f);
	static Vector2 markY1 = new Vector2(1f, 0);
	static Vector2 markY2 = new Vector2(1.53f, -0.01f);
	static Vector2 markY3 = new Vector2(0.99f, 0.16f);
	/// <summary>
	/// Tweened from 0 to 1 and pushed into the shield material by ShieldWhite; reset to 0 when the
	/// full-shield path finishes.
	/// </summary>
	public float beWhitePercent;
	/// <summary>
	/// Hide x is set to an absolute value of width plus 15 (right) or minus width minus 15 (left),
	/// not an offset from the shown x; for example, a right panel 200 wide hides at x 215. Only the
	/// left panel is moved here, and Start moves both.
	/// </summary>
	private void Awake()
	{
		shieldTransform = this.transform.FindChild("Right/Shield").GetComponent<RectTransform>();
        this.rightHidePosition = this.rightShowPosition = this.right.anchoredPosition;
        rightHidePosition.x = right.sizeDelta.x + 15f;
		this.leftHidePosition = this.leftShowPosition = this.left.anchoredPosition;
		leftHidePosition.x = -left.sizeDelta.x - 15f;
		left.anchoredPosition = leftHidePosition;
	}
    /// <summary>
    /// Looked up on first use and cached.
    /// </summary>
    RectTransform _right;
	RectTransform right{
		get{ if (_right == null) { _right = this.transform.FindChild("Right").GetComponent<RectTransform>(); } return _right; }
	}

	public Transform _starPosition;
	public Transform starPosition{
		get{ if (_starPosition == null) { _starPosition = this.transform.FindChild("Right/Star").GetComponent<Transform>(); } return _starPosition; }
	}

    /// <summary>
    /// Unlike starPosition, this is looked up again on every access.
    /// </summary>
    public Transform starflyContainer
    {
        get{
            return this.transform.FindChild("Right/StarFly").GetComponent<Transform>();
        }
    }

	RectTransform _left;
	RectTransform left{
		get{ if (_left == null) { _left = this.transform.FindChild("Left").GetComponent<RectTransform>(); } return _left; }
	}
    /// <summary>
    /// Not cached, so CreateGold repeats the lookup on each use.
    /// </summary>
    public Transform coinflyContainer
    {
        get
        {
            return this.transform.FindChild("Left/CoinFly").GetComponent<RectTransform>();
        }
	}
	bool interactable {
		get { return mInteractable; }
		// Returns early when the value is unchanged, so Global.interactable is written only on a
		// real change.
		set
		{
			if (mInteractable == value) return;
			mInteractable = value;
			Global.interactable = value;
		}
	}
	void Start () {
		ObjectCache oc = gameObject.GetComponent<ObjectCache>();
		shields = new Sprite[3];
		shields[0] = oc.GetSprite("dun");
		shields[1] = oc.GetSprite("dundisable1");
        objs.Add(oc.Get("CoinFly") as GameObject);
		objs.Add(oc.Get("ShieldTale") as GameObject);
		ShieldEffect = transform.Find("Right/ShieldEffect").gameObject;
		ShieldExpo = transform.Find("Right/ShieldExpo").gameObject;
        ShieldCrash = transform.Find("Right/ShieldCrash").gameObject;
		right.anchoredPosition = rightHidePosition;
		left.anchoredPosition = leftHidePosition;
        RectTransform goldRect = left.Find("Money") as RectTransform;
        //添加金币引导
        NewbieGuide.SetMaskTarget("Money", goldRect, new Vector2(1.2f,4));

		// initData is bound to both MainPeoperty and GameStart; each listener has a matching
		// RemoveListener in OnDestroy, so a destroyed instance is not called.
		EventCenter.AddListener("UIMainToggle", UIMainToggle);
		EventCenter.AddListener("MainPeoperty", initData);
		EventCenter.AddListener("ShieldFly", ShieldFly);
		EventCenter.AddListener("ShieldAttacked", ShieldAttacked);
		EventCenter.AddListener("GameStart", initData);
		EventCenter.AddListener("CameraStatus", OnCameraChanged);
		EventCenter.AddListener("MainBuyActive", OnBuyActive);
        EventCenter.AddListener("GoldClaim", MapGoldClaimAni);
	}

	void OnDestroy(){
		EventCenter.RemoveListener("UIMainToggle", UIMainToggle);
		EventCenter.RemoveListener("MainPeoperty", initData);
		EventCenter.RemoveListener("ShieldFly", ShieldFly);
		EventCenter.RemoveListener("ShieldAttacked", ShieldAttacked);
		EventCenter.RemoveListener("GameStart", initData);
		EventCenter.RemoveListener("CameraStatus", OnCameraChanged);
		EventCenter.RemoveListener("MainBuyActive", OnBuyActive);
        EventCenter.RemoveListener("GoldClaim", MapGoldClaimAni);
	}

	void Update () {

	}

	/// <summary>
	/// args arrives boxed as an int and is cast through int to the enum. ToAttack and ToSteal hide
	/// the menu buttons and then the HUD, Play shows them in the reverse order, and any other
	/// status changes nothing.
	/// </summary>
	private void OnCameraChanged(object args)
	{
		CameraStatus status = (CameraStatus)(int)args;
		switch (status)
		{
			case CameraStatus.ToAttack:
			case CameraStatus.ToSteal:
				EventCenter.Invoke("UIMenuButtonToggle", false);
				EventCenter.Invoke("UIMainToggle", false);
				break;
			case CameraStatus.Play:
				EventCenter.Invoke("UIMainToggle", true);
				EventCenter.Invoke("UIMenuButtonToggle", true);
				break;
		}
	}
	/// <summary>
	/// 购买按钮
	/// </summary>
	/// <param name="args">Arguments.</param>
	private void OnBuyActive(object args) {
		bool status = (bool)args;
		left.FindChild("BuyArea").gameObject.SetActive(status);
	}
	/// <summary>
	/// o is ignored, so the method can serve both as an EventCenter listener and as a direct call.
	/// A shield count of 2 enables slots 0 and 1 and hides slot 2; counts above 3 show all three,
	/// and 0 or less shows none.
	/// </summary>
	public void initData(object o = null)
	{
        moneyDisplay.text = Utils.FormatNum(Global.userData.money);
        starsDisplay.text = Global.userData.stars.ToString();
        int shield = Global.islandData.shield;
        shieldDisplay[0].enabled = shield > 0 ;
        shieldDisplay[1].enabled = shield > 1 ;
        shieldDisplay[2].enabled = shield > 2 ;
	}

	/// <summary>
	/// Acts only when type is mainUIEvt and targetName exists. A missing or empty param falls back
	/// to targetName, and only the name Buy opens the shop's spin tab.
	/// </summary>
	public void clickDelegate(Hashtable ht)
	{
		if (ht.ContainsKey("type") && ht.ContainsKey("targetName") && (string)ht["type"] == "mainUIEvt") {
			string para = (string)ht["param"];
			if (string.IsNullOrEmpty(para)) {
				para = (string)ht["targetName"];
			}
			switch (para) {
			case "Buy":
				UIShop.ShowSpinTab();
				break;
			}
		}
	}
    

	/// <summary>
	/// Returns early when Global.mainUIVisible already matches. Panels are activated before sliding
	/// in and deactivated only in OnComplete after sliding out. Killing running tweens first lets a
	/// reversal start from the current position. Input stays blocked until only the right panel's
	/// tween completes.
	/// </summary>
	private void UIMainToggle(object args){
		bool isShow = (bool)args;
		if (Global.mainUIVisible == isShow) return;
		Global.mainUIVisible = isShow;
		if (isShow) {
			right.gameObject.SetActive (true);
			// Clears any tilt left by Shake.
			right.transform.localEulerAngles = Vector2.zero;
			left.gameObject.SetActive (true);
		}
		Vector2 destPosition = isShow ? rightShowPosition : rightHidePosition;
		HOTween.Kill (right);
		interactable = false;
		HOTween.To(right, Config.MainUITweenDuration, new TweenParms().Prop("anchoredPosition",destPosition).Ease(EaseType.EaseOutQuad).OnComplete(()=>{
			this.interactable = true;
			if (!isShow) { this.right.gameObject.SetActive(false); }
		}));
		destPosition = isShow ? leftShowPosition : leftHidePosition;
		HOTween.Kill (left);
		HOTween.To(left, Config.MainUITweenDuration, new TweenParms().Prop("anchoredPosition",destPosition).Ease(EaseType.EaseOutQuad).OnComplete(()=>{
			if (!isShow) { this.left.gameObject.SetActive(false); }
		}));
	}

	/// <summary>
	/// o is the Hashtable read by ShieldAni.
	/// </summary>
	private void ShieldFly(object o)
	{
		StartCoroutine(ShieldAni(o));
	}

	/// <summary>
	/// Each set recomputes destX and destY: the start-to-destination distance on an axis is scaled
	/// by the y of a Bezier point at mFlyPercent, along curves whose end points are zero and one; Z
	/// stays at the start.
	/// </summary>
	public float flyPercent{
		get{return mFlyPercent;}
		set{
			mFlyPercent = value;
			destX = mStartPosition.x + (destPosition.x - mStartPosition.x) * Bezier.GetPoint(Vector3.zero,markX1,markX2,Vector3.one, mFlyPercent).y;
			destY = mStartPosition.y + (destPosition.y - mStartPosition.y) * Bezier.GetPoint(Vector3.zero,markY1,markY2,markY3,Vector3.one, mFlyPercent).y;
			destZ = mStartPosition.z;
		}
	}
	/// <summary>
	/// Flies the Right/Shield image from a world position to a slot along one of two paths. Each
	/// path ends by setting aniOver in a final OnComplete, and the loop below copies destX/Y/Z onto
	/// the transform each frame until then.
	/// </summary>
	private IEnumerator ShieldAni(object o)
    {
		bool aniOver = false;
		Hashtable ht = (Hashtable)o;
		Vector3 position = new Vector3(-11.9f, 68.1f, 0);
		if(ht.ContainsKey("position"))
		{
			position = (Vector3)ht["position"];
			position.z -= 0.15f;

		}

		if (Global.islandData.shield == IslandData.maxShield) {
			AudioPlayer.Play ("ShiledGainFail.mp3");        	
		} else {
			AudioPlayer.Play ("ShieldFly.mp3");        	
		}

		Vector3 vec = shieldTransform.position;

		shieldTransform.position = position;
		mStartPosition = position;

		shieldTransform.localScale = Vector3.one * 0.4f;
		shieldTransform.gameObject.SetActive(true);
		// The slot is chosen by the current shield count clamped to 1..3: a count of 0 targets
		// Shield1, and 5 targets Shield3.
		RectTransform shield = this.transform.FindChild("Right/Shield"+Mathf.Clamp(Global.islandData.shield,1,3)).GetComponent<RectTransform>();

		destPosition = shield.position;
		Vector3 localRotation = shieldTransform.localEulerAngles;
		Tweener tweenCol = null;
		// Taken when the island was already at maxShield and still is. The shield shrinks and
		// flies for one second, then 0.25s tweens delayed by 1s carry it to fixed coordinates with
		// a shake and crash particles.
		if (Global.islandData.shield == IslandData.maxShield && Global.islandData.preShield == IslandData.maxShield)
		{
			HOTween.To(shieldTransform, 0.6f, new TweenParms().Prop("localEulerAngles",localRotation + Vector3.up * 360f * 1).Ease(EaseType.Linear));
			Tweener tweenScale = HOTween.To(shieldTransform, 1f, new TweenParms().Prop("localScale",new Vector3(0.08f,0.08f,1f)).Ease(EaseType.EaseOutCirc));
			// Seeds the fields from the current position, so the tweens start there and the loop
			// does not jump.
			destX = shieldTransform.position.x;
			destY = shieldTransform.position.y;
			destZ = shieldTransform.position.z;
			HOTween.To(this, 1f, new TweenParms().Prop("destX",destPosition.x).Ease(EaseType.EaseOutSine));
			HOTween.To(this, 1f, new TweenParms().Prop("destY",destPosition.y - 0.3f).Ease(EaseType.EaseInCirc));
			HOTween.To(this, 1f, new TweenParms().Prop("destZ",destPosition.z).Ease(EaseType.Linear));
			Tweener tweenX = HOTween.To(this, 0.25f, new TweenParms().Prop("destX", 2.35f).Delay(1f).OnComplete(delegate {AudioPlayer.Play ("ShieldToFrame.mp3");}).OnStart(()=>{
				Shake();
                this.ShieldCrash.transform.GetChild(0).GetChild(0).GetComponent<ParticleSystem>().Play();
			}));
			Tweener tweenY = HOTween.To(this, 0.25f, new TweenParms().Prop("destY", 1.8f).Delay(1f).Ease(EaseType.EaseOutCirc));
			Tweener tweenZ = HOTween.To(this, 0.25f, new TweenParms().Prop("destZ", 1f).Delay(1f).OnComplete(()=>{
				ShieldExpo.transform.position = shieldTransform.position;
			}));
			// This tween's completion ends the path: it places the trail at the shield's screen
			// centre projected at depth 5.5, resets beWhitePercent and sets aniOver.
			tweenCol = HOTween.To(this, 0.3f, new TweenParms().Prop("beWhitePercent",1).Delay(1f).OnStart(()=>{
				StartCoroutine(ShieldWhite(shieldTransform));
			}).OnComplete(()=>{
				Rect curRect = UIUtils.UISpaceToScreen(shieldTransform);
				Vector3 targetPos = new Vector3(curRect.center.x, curRect.center.y, 5.5f);
				Transform tale = CreateShieldTale();
				tale.position = Global.camera.cameraComponent.ScreenToWorldPoint(targetPos);
				beWhitePercent = 0;
				aniOver = true;
			}));
		}
		else
		{
			
			HOTween.To (shieldTransform, 0.6f, new TweenParms ().Prop ("localEulerAngles", localRotation + Vector3.up * 360f * 1).Ease (EaseType.Linear));
			HOTween.To (shieldTransform, 1f, new TweenParms ().Prop ("localScale", new Vector3 (0.13f, 0.13f, 1f)).Ease (EaseType.EaseOutCirc));
			// Reset so the curve starts at mStartPosition; every tween step goes through the
			// flyPercent setter.
			flyPercent = 0;
			Tweener tweenPercent = HOTween.To (this, 1f, new TweenParms ().Prop ("flyPercent", 1f).Ease (EaseType.Linear).OnComplete (()=>{
				ShieldEffect.transform.position = destPosition;
				ShieldEffect.transform.GetChild(0).GetComponent<ParticleSystem>().Play();
				AudioPlayer.Play("InsetBoard.mp3");
                Shake();
				aniOver = true;
			}));
		}
		// Writes the fields before checking aniOver, so the final tweened values are applied once
		// before the loop exits.
		while (true) {
			shieldTransform.position = new Vector3(destX, destY, destZ);
			if (aniOver) break;
			yield return null;
		}
		shieldTransform.position = destPosition;
		string audioName = string.Empty;
		// Carries Play=1 in both branches: the full branch sends it to WheelShieldToSpin with type
		// ShieldFail and source Wheel, and the other sends it to ShieldMountEffect.
		Hashtable audioHt = new Hashtable();
		audioHt["Play"] = 1;
		shieldTransform.gameObject.SetActive (false);
		if (Global.islandData.shield == IslandData.maxShield && Global.islandData.preShield == IslandData.maxShield)
		{
			audioHt["type"] = "ShieldFail";
			destPosition = shieldTransform.position;
			destPosition.y -= 0.01f;
			Vector3 screenPoint = Global.camera.cameraComponent.WorldToScreenPoint (destPosition);
			screenPoint.z = 7.8f;
			destPosition = Global.camera.cameraComponent.ScreenToWorldPoint (screenPoint);
			audioHt["source"] = "Wheel";
			audioHt["position"] = destPosition;
			EventCenter.Invoke("WheelShieldToSpin",audioHt);
		}
		else
		{
			audioName = "ShiledGainSucces.mp3";
			// Refreshes the counters and slots for the gained shield before GetShield listeners
			// run.
			initData();
			EventCenter.Invoke("GetShield",null);
			destPosition = shieldTransform.position;
			Vector3 screenPoint = Global.camera.cameraComponent.WorldToScreenPoint(destPosition);
			// Screen z is the distance from the camera, so subtracting 0.1 moves the effect point
			// slightly toward the camera.
			screenPoint.z -= 0.1f;
			destPosition = Global.camera.cameraComponent.ScreenToWorldPoint(screenPoint);

			audioHt["position"] = destPosition;
			EventCenter.Invoke("ShieldMountEffect", audioHt);
			AudioPlayer.Play(audioName);
		}
	}

	/// <summary>
	/// Tilts the right panel 5 degrees about z in 0.1s, then returns over 0.3s to the angle
	/// captured before the tilt.
	/// </summary>
	void Shake()
	{
		Vector3 mAngle = right.transform.localEulerAngles;
		HOTween.To(right, 0.1f, new TweenParms().Prop("localEulerAngles", right.transform.localEulerAngles + Vector3.forward * 5).OnComplete(delegate {
			HOTween.To(right, 0.3f, new TweenParms().Prop("localEulerAngles", mAngle));}));
	}
	/// <summary>
	/// 创建盾牌拖尾
	/// </summary>
	/// <returns>拖尾节点</returns>
	private Transform CreateShieldTale()
	{
		// Instantiated from objs[1] on first use and reused after that.
		if (shieldTale == null)
		{
			GameObject prefab = objs[1];
			shieldTale = Instantiate(prefab) as GameObject;
			shieldTale.transform.localScale = Vector3.one;
		}
		return shieldTale.transform;
	}
	/// <summary>
	/// Sets _FixPercent each frame while the shield is active; once ShieldAni deactivates it, plays
	/// every particle system under ShieldExpo.
	/// </summary>
	private IEnumerator ShieldWhite(RectTransform shieldTransform)
	{
		while (shieldTransform.gameObject.activeInHierarchy)
		{
			shieldTransform.GetComponent<Image>().material.SetFloat("_FixPercent", beWhitePercent);
			yield return null;
		}
		ParticleSystem[] particles = ShieldExpo.GetComponentsInChildren<ParticleSystem>();
		foreach (ParticleSystem particle in particles)
		{
			particle.Play();
		}
	}

	private void ShieldAttacked(object o)
	{
		StartCoroutine(ShieldBroken());

	}

	/// <summary>
	/// Targets the slot one above the current count: with a shield count of 1, Shield2 is animated;
	/// the null check skips names that have no matching child.
	/// </summary>
	private IEnumerator ShieldBroken()
	{
		if(Global.islandData.shield >= 0)
		{
			Transform shield = transform.FindChild("Right/Shield" + (Global.islandData.shield + 1));
			if(shield != null)
			{
				Animator animator = shield.GetComponent<Animator>();
				animator.enabled = true;
				// Status 1 plays for a fixed second; the Animator is then reset and disabled, and
				// scale and rotation are restored, so RefreshShield decides visibility by count
				// alone.
				animator.SetInteger("Status",1);
				yield return new WaitForSeconds(1f);
				animator.SetInteger("Status",0);
				animator.enabled = false;
                shield.localScale = Vector3.one;
				shield.localEulerAngles = Vector3.zero;
				RefreshShield();
				Hashtable ht = new Hashtable();
				Vector3 destPosition = shield.position;
				destPosition.y -= 0.01f;
				Vector3 screenPoint = Global.camera.cameraComponent.WorldToScreenPoint (destPosition);
				// The projection depth depends on camera status: 7.8 in Play, 3 otherwise.
				screenPoint.z = Global.camera.status == CameraStatus.Play ? 7.8f : 3f;
				destPosition = Global.camera.cameraComponent.ScreenToWorldPoint (screenPoint);
				ht["source"] = "attacked";
				ht["position"] = destPosition;
				EventCenter.Invoke("WheelShieldToSpin",ht);
			}
		}	
	}

	/// <summary>
	/// Same rule as initData, but finds the images by name instead of using shieldDisplay.
	/// </summary>
	private void RefreshShield()
	{
		Image image1 = transform.FindChild("Right/Shield" + 1).GetComponent<Image>();
		Image image2 = transform.FindChild("Right/Shield" + 2).GetComponent<Image>();
		Image image3 = transform.FindChild("Right/Shield" + 3).GetComponent<Image>();
		image1.enabled = Global.islandData.shield > 0;
		image2.enabled = Global.islandData.shield > 1;
		image3.enabled = Global.islandData.shield > 2;
	}

    // 地图金币领取动画
    private void MapGoldClaimAni(object obj)
    {
        StartCoroutine(GoldClaim(obj));
    }

    /// <summary>
    /// Waits one frame, then spawns a coin every 0.1s while UIMapGold is both claiming and shown;
    /// ResumeMoney runs once more after the loop, on top of once per arriving coin.
    /// </summary>
    private IEnumerator GoldClaim(object obj)
    {
        // obj must be a RectTransform, or the cast throws InvalidCastException.
        RectTransform rect = (RectTransform)obj;
        yield return null;
        while (UIMapGold.uiMapGold.onClaim && UIMapGold.uiMapGold.isShow)
        {
            CreateGold(rect);
            yield return new WaitForSeconds(0.1f);
        }
        Global.userData.ResumeMoney();
    }
    /// <summary>
    /// Each coin starts at rect's world position and moves linearly for 1.5s to the container; on
    /// arrival it reuses ShieldEffect's particles, refreshes money, plays a sound and destroys
    /// itself.
    /// </summary>
    private void CreateGold(RectTransform rect)
    {
        GameObject prefab = objs[0];
        GameObject go = Instantiate(prefab) as GameObject;
        go.transform.SetParent(coinflyContainer);
        go.transform.localScale = Vector3.one;
        go.transform.position = rect.position;

        Tweener tweener = HOTween.To(go.transform, 1.5f, new TweenParms().Prop("position", coinflyContainer.position).Ease(EaseType.Linear).OnComplete(delegate
        {
            ShieldEffect.transform.position = go.transform.position;
            ShieldEffect.transform.GetChild(0).GetComponent<ParticleSystem>().Play();
            Global.userData.ResumeMoney();
            AudioPlayer.Play("MapGoldCollect.mp3");
            Destroy(go);
        }));
    }
}
