/*
 * Drives the dungeon battle HUD, a singleton loaded by Init, which shows the damage list, the
 * shell count and a countdown. Enter starts a battle once the join request and any guide finish,
 * setting show and timeOver. Update then slides the list and shell panel in or out and refreshes
 * the countdown. DungeonBattleViewUpdate and ShellChanged events rebuild the rows from
 * DungeonData.
 */
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;
using System.Collections;
using UnityEngine.UI;

public class UIDungeonBattle : MonoBehaviour {
	public static UIDungeonBattle mInstance = null;
	public Transform list;
	public Text timeRemainText;
	public Text shellNum;
	public GameObject inviteBtn;
	public bool inBattle = false;
	public bool show = false;
	private bool visible = false;
	public RectTransform listUI;

	private Vector2 listVisiblePos;
	private Vector2 listHidePos;
	private Vector2 shellUIVisiblePos;
	private Vector2 shellUIHidePos;
	private static GameObject item;

	#region LifeCycle

	/// <summary>
	/// 预加载
	/// </summary>
	static List<GameAssetRequest> request = new List<GameAssetRequest>();
	/// <summary>
	/// Loads the row prefab and then the HUD prefab; request is read by index 0 and 1, so the order
	/// matters. Init does nothing when an instance exists, and Global.locked stays true while it
	/// loads.
	/// </summary>
	public static IEnumerator Init(){
		if(mInstance == null){
			Global.locked = true;

			request.Add(GameAssets.LoadAsync<GameObject>("DungeonUI/UI_DungeonDamageItem"));
			yield return request[0];
			item = request[0].asset as GameObject;
			
			request.Add(GameAssets.LoadAsync<GameObject>("DungeonUI/UI_DungeonBattle"));
			yield return request[1];
			mInstance = (Instantiate((request[1].asset as GameObject))as GameObject).GetComponent<UIDungeonBattle>();

			DungeonSceneManager.MarkAsset(DungeonSceneManager.AssetName.DungeonBattle,request[1],mInstance.gameObject);
			EventCenter.Invoke("DungeonBattleResourceLoad",null);
			Global.locked = false;
		}
	}

	void Awake(){
		// The designed positions become the visible ones. The list hides 350 units up and the
		// shell panel (child 1 of child 0) hides 110 units right, and both start hidden so the
		// first Show slides them in.
		listVisiblePos = listUI.anchoredPosition;
		listHidePos = listUI.anchoredPosition + Vector2.up*350f;

		shellUIVisiblePos = transform.GetChild(0).GetChild(1).GetComponent<RectTransform>().anchoredPosition;
		shellUIHidePos = shellUIVisiblePos + Vector2.right*110f;

		listUI.anchoredPosition = listHidePos;
		transform.GetChild(0).GetChild(1).GetComponent<RectTransform>().anchoredPosition = shellUIHidePos;

		EventCenter.AddListener("DungeonBattleViewUpdate",OnBossBeAttack);
		EventCenter.AddListener("DungeonBattleViewUpdate",ViewUpdate);
		EventCenter.AddListener("ShellChanged",ViewUpdate);
	}

	void OnDestroy(){
		EventCenter.RemoveListener("DungeonBattleViewUpdate",OnBossBeAttack);
		EventCenter.RemoveListener("DungeonBattleViewUpdate",ViewUpdate);
		EventCenter.RemoveListener("ShellChanged",ViewUpdate);
		// request is static, so clearing it lets a later Init, which loads again once mInstance is
		// null, fill indexes 0 and 1 afresh.
		mInstance = null;
		foreach(GameAssetRequest response in request){
			response.Unload();
		}
		request.Clear();
	}

	private void Show(){


		// visible keeps Show and Hide from restarting tweens, since Update calls one of them every
		// frame.
		if(visible){
			return;
		}
		visible = true;

		inviteBtn.SetActive(DungeonData.dataBase.joinId == DungeonData.dataBase.id);
		timeRemainText.gameObject.SetActive(true);

		RectTransform shellUI = transform.GetChild(0).GetChild(1).GetComponent<RectTransform>();
		HOTween.Kill(listUI);
		HOTween.Kill(shellUI);
		HOTween.To(listUI,0.4f,"anchoredPosition",listVisiblePos);
		HOTween.To(shellUI,0.4f,"anchoredPosition",shellUIVisiblePos);

		ViewUpdate();
	}

	private void Hide(){

		if(!visible){
			return;
		}
		visible = false;

		timeRemainText.gameObject.SetActive(false);

		RectTransform shellUI = transform.GetChild(0).GetChild(1).GetComponent<RectTransform>();
		HOTween.Kill(listUI);
		HOTween.Kill(shellUI);
		HOTween.To(listUI,0.4f,"anchoredPosition",listHidePos);
		HOTween.To(shellUI,0.4f,"anchoredPosition",shellUIHidePos);
	}


	/// <summary>
	/// remainTime is seconds left; timeOver is the local stamp when time runs out, and 0 stops the
	/// countdown in Update.
	/// </summary>
	public long remainTime = 0;
	private long timeOver = 0;
	//进入战斗
	public void EnterBattle(DungeonData.Classify type){
		StartCoroutine(Enter(type));
	}
	/// <summary>
	/// A join waits behind the loading page for battle resources and the join request, and a
	/// nonzero result aborts with inBattle cleared. When a guide is needed, show, the countdown and
	/// EnterDungeonBattle start only after the guide is shown.
	/// </summary>
	private IEnumerator Enter(DungeonData.Classify type){
		inBattle = true;
		timeOver = 0;

		if(type == DungeonData.Classify.join){
			yield return Global.camera.loadingPage.Show();
			while(!DungeonSceneManager.mInstance.BattleResourceLoadFinish){
				yield return null;
			}
			while(DungeonSceneManager.data.isRequesting[DungeonData.Classify.join]){
				yield return null;
			}
			if(DungeonSceneManager.data.requestReturn[DungeonData.Classify.join] != 0){
				inBattle = false;
				yield return Global.camera.loadingPage.Hide();
				yield break;
			}
			if(DungeonData.dataBase.NeedGuide == 1){
				yield return DungeonGuide.Init();
			}else{
				// E.g. local stamp 1000 with 300 seconds remaining gives timeOver 1300.
				timeOver = NewDays.LocalTimeStamp + DungeonData.dataBase.remainTime;
				EventCenter.Invoke("EnterDungeonBattle",null);
				show = true;
			}

			yield return Global.camera.loadingPage.Hide();

			if(DungeonData.dataBase.NeedGuide == 1){
				yield return DungeonGuide.guide.Show();
				show = true;
				timeOver = NewDays.LocalTimeStamp + DungeonData.dataBase.remainTime;
				EventCenter.Invoke("EnterDungeonBattle",null);
			}
		}else{
			if(DungeonData.dataBase.NeedGuide == 1){
				yield return DungeonGuide.Init();
				yield return DungeonGuide.guide.Show();
				// 这里要在inBattle = true之后才不会出现invite提示
			}
			show = true;
			timeOver = NewDays.LocalTimeStamp + DungeonData.dataBase.remainTime;
			EventCenter.Invoke("EnterDungeonBattle",null);
		}
	}

	//boss被打
	private void OnBossBeAttack(object obj){
		shellNum.text = DungeonData.dataBase.shellNum + "/" + DungeonData.dataBase.shellNumEveryDay;
	}
	
	/// <summary>
	/// Formats remainTime as hh:mm:ss, e.g. 3725 gives 01:02:05. Read at 0 during battle, it also
	/// raises DungeonTimeout and zeroes timeOver, so Update stops reading it and the event fires
	/// once.
	/// </summary>
	public string timeRemain{
		get{
			if(remainTime == 0 && inBattle){
				timeOver = 0;
				EventCenter.Invoke("DungeonTimeout",null);
			}
			System.TimeSpan ts = new System.TimeSpan(0,0,(int)remainTime);
			string s = ts.Hours.ToString().PadLeft(2,'0') + ":" + ts.Minutes.ToString().PadLeft(2,'0') + ":" + ts.Seconds.ToString().PadLeft(2,'0');
			return s;
		}
	}
	
	void Update(){
		if(show&&!Global.isPopup){
			Show();
		}else{
			Hide();
		}

		// Every tenth frame, while a countdown runs and joinRemainHp is above 0, the remaining
		// seconds are recomputed and clamped at 0.
		if(Time.frameCount%10 == 0){
			if(timeOver > 0 && DungeonData.dataBase.joinRemainHp > 0){
				remainTime = System.Math.Max(0, timeOver - NewDays.LocalTimeStamp);
				timeRemainText.text = timeRemain;
			}			
		}
	}

	#endregion

	/// <summary>
	/// 刷新view
	/// </summary>
	private void ViewUpdate(object obj = null){
		// First matches the row count to damageList, adding item clones or removing the first
		// child. A removed row is unparented because Destroy is deferred, and the row would
		// otherwise stay in the GetChild indexes used below.
		int childCount = list.childCount;
		while(DungeonData.dataBase.damageList.Count != childCount){
			if(DungeonData.dataBase.damageList.Count > childCount){
				GameObject temp = Instantiate(item)as GameObject;
				temp.transform.SetParent(list);
				temp.transform.localScale = Vector3.one;
				temp.transform.localPosition = Vector3.zero;
				childCount ++;
			}else{
				Transform doomed = list.GetChild(0);
				doomed.SetParent(null);
				Destroy(doomed.gameObject);
				childCount --;
			}
		}
		// For each entry i, the row already bound to the same uid moves to index i, and rows with
		// null data are skipped. Entry i is then bound to whatever row sits at i.
		for(int i=0;i<DungeonData.dataBase.damageList.Count;i++){
			for(int j=0;j<childCount;j++){
				UIDungeonDamageItem now = list.GetChild(j).GetComponent<UIDungeonDamageItem>();
				if(now.data == null){
					continue;
				}
				if(list.GetChild(j).GetComponent<UIDungeonDamageItem>().data.uid == DungeonData.dataBase.damageList[i].uid){
					GameObject go = list.GetChild(j).gameObject;
					go.transform.SetSiblingIndex(i);
					break;
				}
			}
			UIDungeonDamageItem uiDD = list.GetChild(i).GetComponent<UIDungeonDamageItem>();
			uiDD.data = DungeonData.dataBase.damageList[i];
			// hasChange plays the cannon icon animation once and is then cleared, so later
			// refreshes don't replay it.
			uiDD.isPlayCannonIconAni = DungeonData.dataBase.damageList[i].hasChange;
			DungeonData.dataBase.damageList[i].hasChange = false;
		}
		shellNum.text = DungeonData.dataBase.shellNum + "/" + DungeonData.dataBase.shellNumEveryDay;
	}
	
	
	/// <summary>
	/// 找人支援
	/// </summary>
	public void InviteFriend(){
		// Inviting works only when joinId equals id, the same rule Show uses for the invite
		// button. When joinRemainHp is at or below 0, a completion tip shows instead.
		if(DungeonData.dataBase.joinId != DungeonData.dataBase.id){
			return;
		}
		if(DungeonData.dataBase.joinRemainHp <= 0){
			TopTip.Show(Language.GetText("UI.Dungeon.Battle.Complete"));
			return;
		}
		StartCoroutine(ShowList());
	}
	/// <summary>
	/// 打开好友列表
	/// </summary>
	IEnumerator ShowList(){
		yield return UIDungeonInvite.Init();
	}
	
	/// <summary>
	/// 充值商店
	/// </summary>
	public void QuickPay(){
		QuickBuyProp.BuyShell();
	}
	/// <summary>
	/// 退出战斗
	/// </summary>
	public void Exit(){
		if(DungeonSceneManager.mInstance.isShooting){
			return;
		}
		CoroutineProxy.Start(_Exit());
	}
	IEnumerator _Exit(){
		yield return CoroutineProxy.Start(DungeonSceneManager.mInstance.ExitBattle());
	}

}
