/*
 * Renders one friend's dungeon in the invite list. The list fills the public fields, then sets
 * status, which needs remainHp, totalHp and percent already assigned. It then calls ViewUpdate,
 * which turns time into an end stamp for the countdown that Update shows. JoinOthers requests a
 * join, enters the battle, and closes the list if the request succeeded.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class UIDungeonFriendItem : MonoBehaviour {
	public HeadImage headimg;
	public Sprite[] sp;
	public Text userName;
	public Text msg;
	public Text timeText;
	public Image success;
	public DungeonHpManager hp;
	public GameObject btn;
	public GameObject detailBtn;
	public Image beFight;

	[HideInInspector]
	public string dungeonId;
	[HideInInspector]
	public string fbpic;
	[HideInInspector]
	public int headId;
	[HideInInspector]
	public int totalHp;
	[HideInInspector]
	public int remainHp;
	[HideInInspector]
	public int percent;
	[HideInInspector]
	private int mStatus;
	[HideInInspector]
	public int hasInvite;
	[HideInInspector]
	public int hasFight;

	[HideInInspector]
	public string nick{
		set{
			userName.text = value;
		}
	}

	/// <summary>
	/// Status 0 shows the join button and countdown, and any nonzero value shows the message and
	/// result icon. -1 hides the HP bar and shows the detail button, and -2 uses the fail sprite
	/// and text.
	/// </summary>
	public int status{
		get{
			return mStatus;
		}
		set{
			mStatus = value;
			msg.gameObject.SetActive(mStatus != 0);
			btn.gameObject.SetActive(mStatus == 0);
			hp.gameObject.SetActive(mStatus != -1);
			detailBtn.SetActive(mStatus == -1);
			if(hp.gameObject.activeSelf){
				hp.remainHp = remainHp;
				hp.totalHp = totalHp;
				hp.percent = percent;
				hp.UpdateLength();
			}


			success.gameObject.SetActive(mStatus != 0);
			if(mStatus == -2){
				success.sprite =   ChooseSpriteThroughPlatform(1);
				success.SetNativeSize();
				msg.text = string.Format(Language.GetText("UI.Dungeon.FriendList.Fail"),Language.GetText("UI.Dungeon.BossName"));
			}
			if(mStatus == -1){
				success.sprite = ChooseSpriteThroughPlatform(0);
				
				success.SetNativeSize();
				msg.text = string.Format(Language.GetText("UI.Dungeon.FriendList.Complete"),Language.GetText("UI.Dungeon.BossName"));
			}
			timeText.gameObject.SetActive(mStatus == 0);
		}
	}

	long overStamp = 0;
	public int time;
	public string timeRemain{
		get{
			System.TimeSpan ts = new System.TimeSpan(0,0,(int)(overStamp - NewDays.LocalTimeStamp));
			string s = ts.Hours.ToString().PadLeft(2,'0') + ":" + ts.Minutes.ToString().PadLeft(2,'0') + ":" + ts.Seconds.ToString().PadLeft(2,'0');
			return s;
		}
	}

	/// <summary>
	/// Sprites 0 and 1 are the default set; the Tencent platform uses sp[2] and sp[3], e.g. order 1
	/// gives sp[3].
	/// </summary>
	private Sprite ChooseSpriteThroughPlatform(int order){
		if(Global.platform == Platform.Tencent){
			return sp[order + 2];
		}

		return sp[order];
	}
	void Update(){
		// Refreshes only while time remains and status is 0, so the text keeps its last value once
		// time runs out.
		if(overStamp > NewDays.LocalTimeStamp && status == 0){
			timeText.text = timeRemain;
		} 
	}

	public void ViewUpdate(){
		beFight.gameObject.SetActive(hasFight == 1);
		// time is seconds left, so the end stamp is now plus time, e.g. 600 at stamp 5000 ends at
		// 5600.
		overStamp = time + NewDays.LocalTimeStamp;
		headimg.SetHead(headId,fbpic);

	}

	public void JoinOthers(){
		CoroutineProxy.Start(JoinDungeon());



	}
	/// <summary>
	/// The request starts without waiting, so the HUD loads meanwhile, and EnterBattle waits on the
	/// same request. A -4 result shows the completion tip, and any other nonzero result shows a
	/// bad-network notice.
	/// </summary>
	IEnumerator JoinDungeon(){
		StartCoroutine(DungeonSceneManager.data.Request(DungeonData.Classify.join,Utils.Hash("id",dungeonId)));
		yield return UIDungeonBattle.Init();
		UIDungeonBattle.mInstance.EnterBattle(DungeonData.Classify.join);

		while(DungeonSceneManager.data.isRequesting[DungeonData.Classify.join]){
			yield return null;
		}
		if(DungeonSceneManager.data.requestReturn[DungeonData.Classify.join] != 0){
			if(DungeonSceneManager.data.requestReturn[DungeonData.Classify.join] == -4){
				TopTip.Show(Language.GetText("UI.Dungeon.Battle.Complete"));
				yield break;
			}
			NetUtils.BadNetwork();
			yield break;
		}

		UIDungeonFriendList.mInstance.Hide();
		EventCenter.Invoke("JoinDungeon",DungeonData.Classify.join);

	}

	public void ShowDetail(bool show){
		Vector3 newPos = detailBtn.transform.position + Vector3.up*0.2f;
		UIDungeonFriendList.mInstance.ShowDetail(show,Utils.Hash("id",dungeonId,"pos",newPos));
	}


}
