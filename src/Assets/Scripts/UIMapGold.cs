/*
 * Drives the map gold mine panel. The panel prefab is loaded once, and a static MapGoldData holds
 * curMoney, which TimeCount raises every second. Each frame, Update shows or hides the popup to
 * follow the camera's Mapgold state, sizes the progress bar, and sets button sprites and colors.
 * LevelUp and Claim run server requests through MapGoldData. After a successful level-up,
 * PlayChangeAni tweens the shown numbers from their old values to the new ones.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;

public class UIMapGold : MonoBehaviour {
	public GameObject main;
	public GameObject unlock;
	public RectTransform CoinPos;

	public GameObject loading;
	[HideInInspector]
	public static MapGoldGuide guide;

	public GameObject schedule;
	public Button claim;
	public Button levelUpgrade;
	public Button back;

	public Text nextLevelCost;
	public Text GoldCanClaim;
	public Text curLevel;
	public Text maxLevel;
	public Text nextOutputAdd;
	public Text add;
	public Text outputOneday;
	public Text maxGold;
	public Sprite claimBtnGreen;
	public Sprite claimBtnGray;
	public Sprite levelUpNoClick;
	public Sprite levelUpClick;
	public GameObject StarAni;
	public GameObject SurroundParticle;
	Image claimSp;
	Image levelupSp;
	Outline outline;

	[HideInInspector]
	public bool onClaim;
	[HideInInspector]
	public bool onRequestLevelUp;
	[HideInInspector]
	public bool onRequestClaim;
	[HideInInspector]
	public bool isShow;

	RectTransform scheduleLength;
	/// <summary>
	/// Claiming stays disabled until curMoney is strictly above this amount.
	/// </summary>
	float fewestGoldCanClaim = 100;
	float maxLength;
	/// <summary>
	/// The bar width at curMoney equal to maxGold/2000. Below that point the bar scales from 0.1 up
	/// to this width, and above it from this width to maxLength.
	/// </summary>
	float fewestLength = 11;


	public static UIMapGold uiMapGold;
	static Popup popup;
	public static MapGoldData mapGoldData;
	public static bool popVisible{
		get{ return popup.visible; }
	}
	public static bool opened { get { return true; } }

	/// <summary>
	/// Shared by Initialize and MapGuide. Initialize reads its request at index 0, so the list must
	/// be empty when Initialize loads.
	/// </summary>
	static List<GameAssetRequest> request = new List<GameAssetRequest>();
	public static IEnumerator Initialize(){
		if(uiMapGold == null){
			request.Add(GameAssets.LoadAsync<GameObject>("Mapgold/UI_MapGold"));
			yield return request[0];
			uiMapGold = ((GameObject)Instantiate((request[0].asset as GameObject))).GetComponent<UIMapGold>();
		}
	}
	
	void Awake(){
		loading.SetActive(false);
		claimSp = claim.transform.GetComponent<Image>();
		levelupSp = levelUpgrade.transform.GetComponent<Image>();
		claim.enabled = false;
		scheduleLength = schedule.GetComponent<RectTransform>();
		// The bar's designed width becomes its full-scale length before Update starts resizing it.
		maxLength = scheduleLength.sizeDelta.x;
		StarAni.transform.position = levelUpgrade.transform.position;
		outline = nextLevelCost.GetComponent<Outline>();
	} 

	Color32 yellow = new Color32(255,255,0,255);
	Color32 grey = new Color32(180,180,172,255);
	Color32 blue = new Color32(42,110,138,255);
	Color32 brown = new Color32(185,81,0,255);

	void Start () {
		popup = transform.GetChild(0).GetComponent<Popup>();
		popup.isPopup = false;
		// Reads mapGoldData, so InitData must have run before this panel starts.
		unlock.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<Text>().text = string.Format(Language.GetText("UI.MapGold.unlock"),mapGoldData.openIslandId.ToString());
		Instantiate(Global.assets.loadingPrefab).transform.SetParent(loading.transform, false);
	}

	/// <summary>
	/// The last floored gold value shown; -1 forces the first GoldChange to write the text.
	/// </summary>
	int mNumber = -1;
	void Update() {
		if(popup == null) 
			return;

		// Show and Hide run only on changes of this flag, not every frame.
		bool visible = Global.camera.status == CameraStatus.Mapgold && !Global.isPopup;
		bool Locked = Global.islandData.islandId < mapGoldData.openIslandId;

		if(visible && !popup.visible) 
			Show();
		else if(!visible && popup.visible) 
			Hide();

		bool onRequestShow = Global.camera.status == CameraStatus.Mapgold && onRequestLevelUp;
		loading.SetActive(onRequestShow);
		unlock.SetActive(Locked && visible);
		main.SetActive(!Locked && visible);

		if(guide != null){
			guide.show = visible;
		}

		if(visible){
			// Example: maxGold 200000 gives a threshold of 100. curMoney 50 gives a width of 0.1 +
			// 50*2000/200000*11 = 5.6. curMoney 100000 with maxLength 300 gives 11 + 289*0.5 =
			// 155.5.
			if(mapGoldData.output > 0 || mapGoldData.curMoney <= mapGoldData.maxGold){
				if(MapGoldData.requestSuccess){
					if(mapGoldData.curMoney < mapGoldData.maxGold / 2000f){
						scheduleLength.sizeDelta = new Vector2(0.1f + mapGoldData.curMoney * 2000 / mapGoldData.maxGold * fewestLength, scheduleLength.sizeDelta.y);
					}else{
						scheduleLength.sizeDelta = new Vector2(fewestLength + (maxLength - fewestLength) * mapGoldData.curMoney / mapGoldData.maxGold, scheduleLength.sizeDelta.y);
					}
				}
			}
			
			// Claiming needs curMoney above the minimum and no claim request or claim animation in
			// progress; the sprite uses the same test.
			claim.enabled = mapGoldData.curMoney > fewestGoldCanClaim && !onRequestClaim && !onClaim;
			claimSp.sprite = mapGoldData.curMoney > fewestGoldCanClaim && !onRequestClaim && !onClaim ? claimBtnGreen : claimBtnGray;
			// The text color, outline and surrounding particle all signal that money is strictly
			// above levelupCost.
			nextLevelCost.color = Global.userData.money > mapGoldData.levelupCost? yellow : grey;
			nextLevelCost.gameObject.SetActive(mapGoldData.levelNow != mapGoldData.levelMax);
			SurroundParticle.SetActive(Global.userData.money > mapGoldData.levelupCost && mapGoldData.levelNow != mapGoldData.levelMax && !onRequestLevelUp);
			outline.effectColor = Global.userData.money > mapGoldData.levelupCost? brown : blue;
			nextOutputAdd.transform.parent.gameObject.SetActive(mapGoldData.levelNow != mapGoldData.levelMax);
			levelupSp.sprite = onRequestLevelUp || mapGoldData.levelNow == mapGoldData.levelMax ? levelUpNoClick : levelUpClick;
		}

		if(main.gameObject.activeInHierarchy)
			GoldChange();
	}
	
	void GoldChange(){
		if(uiMapGold == null)
			return;

		// The text and digging sound update only when the whole-coin value changes. The sound is
		// skipped while the claim tween counts down.
		if(mNumber != uiMapGold.flooredCurGold) 
		{
			mNumber = uiMapGold.flooredCurGold;
			if(!onClaim)
				AudioPlayer.Play("Digging.mp3");
			// The c0 format shows currency with no decimals in the current culture.
			uiMapGold.GoldCanClaim.text = mNumber.ToString("c0");
		}
	}

	public static IEnumerator TimeCount(){
		while(MapGoldData.requestSuccess){
			// output is treated as a daily amount, so each one-second tick adds output/86400. For
			// example, output 86400 adds 1 per tick, up to maxGold.
			mapGoldData.curMoney += mapGoldData.output/24f/60/60;
			if(mapGoldData.curMoney >= mapGoldData.maxGold){
				mapGoldData.curMoney = mapGoldData.maxGold;
			}
			yield return new WaitForSeconds(1);
		}
	}
	
	public static void InitData(){
		mapGoldData = new MapGoldData();
		// The NewIsland listener refetches the data on each NewIsland event; OnDestroy removes it.
		CoroutineProxy.Start(mapGoldData.RequestData(true));
		EventCenter.AddListener("NewIsland", mapGoldData.Request);
	}
	
	void Show(){
		ViewUpdate();
		isShow = true;
		BackInfo backInfo = new BackInfo(this.name);
		// Going back sets PearlController.backToIsland, which also makes every Miners object stop
		// facing the camera.
		backInfo.close = backToisland;
		EventCenter.Invoke("WindowChange", backInfo);
		CoroutineProxy.Start(popup.Show(true));
	}
	
	public void Hide(){
		isShow = false;
		BackInfo backInfo = new BackInfo(this.name);
		EventCenter.Invoke("CloseWindow", backInfo);
		CoroutineProxy.Start( popup.Hide(true));
	}
	
	public void LevelUp() {
		StartCoroutine(OnLevelUp());
	}
	private IEnumerator OnLevelUp() {
		if(onRequestLevelUp) yield break;
		if(MapGoldData.requestSuccess && mapGoldData.levelNow == mapGoldData.levelMax){
			TopTip.Show(Language.GetText("UI.MapGold.levelMax"));
			yield break;
		}

		// Short of money: hides the panel, opens the money shop with the needed amount, and clears
		// isShow one frame later.
		if (Global.userData.money < mapGoldData.levelupCost) {
			yield return popup.Hide(true);
			ShortCutManager.quickPayMoeny = mapGoldData.levelupCost;
			ShortCutManager.Show(ShopType.Money);
			yield return null;
			isShow = false;
			yield break;
		}
		
		yield return mapGoldData.RequestData(false);
		// The animation starts only after this pause, and only if the request succeeded and no
		// number tween is already running.
		yield return new WaitForSeconds(0.8f);

		if(MapGoldData.requestSuccess && !isNumberChange){
			StartCoroutine(PlayChangeAni());
			PearlController.pearl.PlayMinersLevelUp();
		}
	}

//////////////////////////----view update of mapgold level
	bool isNumberChange;
	/// <summary>
	/// Copies level and outputs into mLevel, mOutput and mOutputAdd, which become the start values
	/// for the next PlayChangeAni tweens.
	/// </summary>
	void ViewUpdate(){
		nextLevelCost.text = string.Format(mapGoldData.levelupCost == 0? Language.GetText("UI.MapGold.Free"):Language.GetText("UI.MapGold.nextLevelCost"), Utils.FormatNum( mapGoldData.levelupCost));
		curLevel.text = string.Format("{0}",mapGoldData.levelNow);
		maxLevel.text = string.Format("{0}",mapGoldData.levelMax);
		nextOutputAdd.text = string.Format(Language.GetText("UI.MapGold.nextOutputAdd"), Utils.FormatNum( mapGoldData.outputAdd));
		maxGold.text = string.Format(Language.GetText("UI.MapGold.maxGold"), Utils.FormatNum(mapGoldData.maxGold));
		// The (long)(int) cast drops the fraction before formatting.
		outputOneday.text = string.Format(Language.GetText("UI.MapGold.outputOneday"), Utils.FormatNum((long)(int)mapGoldData.output));
		mLevel = mapGoldData.levelNow;
		mOutput = mapGoldData.output;
		mOutputAdd = mapGoldData.outputAdd;
	}

	/// <summary>
	/// HOTween tweens these fields by name from TextEffect, so renaming them breaks the string keys
	/// there and in NumberChange.
	/// </summary>
	[HideInInspector]
	public float mLevel;
	[HideInInspector]
	public float mOutput;
	[HideInInspector]
	public float mOutputAdd;

	/// <summary>
	/// Only the daily output tween is awaited. All three tweens last 0.5 s, so ViewUpdate then
	/// writes the final values.
	/// </summary>
	IEnumerator PlayChangeAni(){
		StartCoroutine(TextEffect(curLevel.gameObject,"mLevel",mapGoldData.levelNow));
		StartCoroutine(TextEffect(nextOutputAdd.gameObject,"mOutputAdd",mapGoldData.outputAdd));
		yield return TextEffect(outputOneday.gameObject,"mOutput",mapGoldData.output);
		ViewUpdate();
	}

	/// <summary>
	/// Clones the label into a floating copy outside the layout. The copy grows to 1.5x and then
	/// 1.9x, fades after 0.5 s, and is destroyed. Meanwhile the named field is tweened to number,
	/// and NumberChange writes it into the copy each frame.
	/// </summary>
	IEnumerator TextEffect(GameObject obj, string name, float number){
		GameObject go = Instantiate(obj) as GameObject;
		go.AddComponent<LayoutElement>().ignoreLayout = true;
		go.transform.SetParent(obj.transform.parent);
		go.transform.position = obj.transform.position;
		go.transform.localScale = Vector3.one;
		go.GetComponent<RectTransform>().sizeDelta = obj.GetComponent<RectTransform>().sizeDelta + Vector2.one * 20;
		go.transform.localEulerAngles = Vector3.zero;
		
		HOTween.To(go.transform, 0.5f, new TweenParms().Prop("localScale",Vector3.one * 1.5f).OnComplete( delegate(){
			HOTween.To(go.transform, 0.5f, new TweenParms().Prop("localScale",Vector3.one * 1.9f).Ease(EaseType.EaseOutCubic).OnComplete( delegate(){
				Destroy(go);
			}));
		}));
		
		Color color = go.transform.GetComponent<Text>().color;
		color.a = 0;
		HOTween.To(go.transform.GetComponent<Text>(), 0.5f, new TweenParms().Prop("color",color).Delay(0.5f).Ease(EaseType.EaseOutQuad));
		isNumberChange = true;
		// Example: mLevel going from 3 to 4 shows 3 until the tween ends, because NumberChange
		// casts the value to int.
		Tweener tween = HOTween.To(this, 0.5f, new TweenParms().Prop(name,number).Ease(EaseType.Linear));
		StartCoroutine(NumberChange(go,name));
		while (!tween.isComplete) {
			yield return null;
		}
		yield return null;
		isNumberChange = false;
	}
	
	IEnumerator NumberChange(GameObject go,string type){
		string mData = string.Empty;
		Color color = new Color();
		while(isNumberChange && go != null){
			if(type == "mLevel"){
				color = curLevel.color;
				color.a = 0;
				curLevel.color = color;
				mData = ((int)mLevel).ToString();
			}else if(type == "mOutput"){
				color = outputOneday.color;
				color.a = 0;
				outputOneday.color = color;
				mData = string.Format(Language.GetText("UI.MapGold.outputOneday"), Utils.FormatNum((long)(int)mOutput));
			}else if(type == "mOutputAdd"){
				color = nextOutputAdd.color;
				color.a = 0;
				nextOutputAdd.color = color;
				mData = string.Format(Language.GetText("UI.MapGold.nextOutputAdd"), Utils.FormatNum((long)(int)mOutputAdd));
			}
			
			go.GetComponent<Text>().text = mData;
			yield return null;
		}
		// Restores the original label's alpha. If the loop never ran, the color stays a default
		// black with alpha 1.
		color.a = 1;
		if(type == "mLevel")
			curLevel.color = color;
		if(type == "mOutput")
			outputOneday.color = color;
		if(type == "mOutputAdd")
			nextOutputAdd.color = color;
	}


//////-----------------claim mapgoldData------
	public void Claim() {
		// Ignores calls while a claim request runs; onRequestClaim also keeps the claim button
		// disabled.
		if(onRequestClaim) return;
		StartCoroutine(OnClaim());
	}
	private IEnumerator OnClaim() {
		onRequestClaim = true;
		yield return mapGoldData.Claim();
		onRequestClaim = false;
	}
 
 	/// <summary>
 	/// Over 2 s, shrinks the bar to zero and tweens curMoney down to remain. onClaim blocks repeat
 	/// calls, the claim button and the digging sound until the tween ends.
 	/// </summary>
 	public void ClaimAni(long remain){
		if(onClaim) return;

 		claim.transform.GetChild(1).GetComponent<ParticleSystem>().Play();
		EventCenter.Invoke("GoldClaim", CoinPos);
		onClaim = true;
		Vector2 RemainLength = scheduleLength.sizeDelta;
		RemainLength.x = 0;

		HOTween.To(scheduleLength, 2, new TweenParms().Prop("sizeDelta",RemainLength).Ease(EaseType.Linear));
		HOTween.To(mapGoldData, 2, new TweenParms().Prop("curMoney",remain).Ease(EaseType.Linear).OnComplete( delegate(){
			onClaim = false;
		}));
	}

	public void backToisland(){
		PearlController.backToIsland = true;
	}

	/// <summary>
	/// Waits for the panel, the pearl, an island or play camera with nothing busy, and the rate
	/// panel condition. It then loads the guide prefab once and shows it, and Update later ties
	/// guide.show to the panel's visibility.
	/// </summary>
	public static IEnumerator MapGuide() {
		if(uiMapGold == null) yield return Initialize();
		while (PearlController.pearl == null) yield return null;
		while ((Global.camera.status != CameraStatus.Island && Global.camera.status != CameraStatus.Play) || Global.busy) {
			yield return null;
		}
		while (UIRatePanel.isActive && Global.userData.guide != 0 && !PearlController.pearl.woodOnsea.activeSelf) yield return null;
		
		if(guide == null) {
			request.Add(GameAssets.LoadAsync<GameObject>("Guide/MapGoldGuide"));
			yield return request[request.Count-1];
			var go = Instantiate(request[request.Count-1].asset as GameObject) as GameObject;
			guide = go.GetComponent<MapGoldGuide>();
		}
		guide.show = true;
	}
	
	/// <summary>
	/// Example: curMoney 123.9 gives 123.
	/// </summary>
	public int flooredCurGold{
		get{ return Mathf.FloorToInt(mapGoldData.curMoney); }
	}

	/// <summary>
	/// Unloads the panel and guide requests and clears the list, so a later Initialize finds its
	/// request at index 0 again.
	/// </summary>
	void OnDestroy () {
		EventCenter.RemoveListener("NewIsland", mapGoldData.Request);
		foreach(GameAssetRequest r in request) r.Unload();
		request.Clear();
	}
}
