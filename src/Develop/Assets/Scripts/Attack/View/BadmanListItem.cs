/*
 * List row for one BadGuysData entry. Setting data fills the name, attack count, level and head,
 * and styles the wanted button by status. Clicking reports to the server, then opens the buy or
 * use window. An "OnWantedUse" event with this row's uid sets status 2 and redraws the row.
 */
using UnityEngine.UI;
using UnityEngine;
using LitJson;

public class BadmanListItem : MonoBehaviour {
	
	public Text nick;
	public Text attack;
	public Text text;
	public GameObject btn;
	public GameObject btnIcon;
	public HeadImage head;
	[SerializeField]
	private Text lv;
	public int status;		//判断这条是否可用
	public string uid;
	private BadGuysData mData;
	public Sprite[] sp=new Sprite[2];
	public Sprite[] spImage=new Sprite[2];

	public BadGuysData data{
		get{
			return mData;
		}
		set{
			mData = value;
			if(mData != null){
				EventCenter.AddListener("OnWantedUse",OnWantedUse);
				nick.text = mData.nick;
				// Attack counts above 99 show as "99+".
				if(mData.attack >99)
				{
					attack.text = "99+";
				}else{
					attack.text = mData.attack.ToString();
				}
				status =  mData.status;
				uid = mData.uid;
				// Status 1 turns on the button and its animation; status 2 turns both off. Other
				// values leave the button as it was.
				switch (status) {
				case 1:
					btn.GetComponent<Image> ().sprite = sp [0];
					btn.GetComponent<Animator> ().enabled = true;
					btn.GetComponent<Button> ().enabled = true;
					text.text = Language.GetText ("UI.BadGuys.status1");
					btnIcon.GetComponent<Image>().sprite=spImage[0];
					break;
				case 2:
					btn.GetComponent<Image> ().sprite = sp [1];
					btn.GetComponent<Animator> ().enabled = false;
					btn.GetComponent<Button> ().enabled = false;
					text.text =Language.GetText ("UI.BadGuys.status2");
					btnIcon.GetComponent<Image>().sprite=spImage[1];
					break;
				}
			}
			// The wantedMe text replaces the status text.
			if(mData.wantedMe == true)
			{
				text.text=Language.GetText("UI.BadGuys.wantedMe");
			}
			head.SetHead(mData.head,mData.headUrl);
			nick.GetComponent<VIPName> ().SetVIPStatus (value.isVIP);
			lv.text = value.star.ToString();

		}
	}

	void OnWantedUse(object obj)
	{
		// The event payload is cast to a string and compared with this row's uid.
		if ((string)obj ==uid) {
			mData.status=2;
			data=mData;
		}
	}

	public void OnWantedClick()
	{
		ReportClick ();
		Debug.Log ("onwanted click");

		if(Global.isGuest && !Global.GuestOpenWanted) {
			CoroutineProxy.Start(UIWantedConnectFB.Show());
			return;
		}

		ReportOpen ();
		// With no wanted items, the buy window opens with useImmediately set.
		if (Global.userData.wantedCount <= 0) {
			UIWantedBuy.useImmediately = true;
			CoroutineProxy.Start (UIWantedBuy.Show (uid, mData.nick,string.Empty));

		}else if (Global.userData.wantedCount > 0) {
			CoroutineProxy.Start (UIWantedUse.Show (uid, mData.nick));
		}
	}

	void ReportClick()
	{
		WWWForm form = new WWWForm ();
		form.AddField ("type","tongjiling");
		HTTP.Submit ("report/unity/", form);
	}

	void ReportOpen()
	{
		WWWForm form = new WWWForm ();
		form.AddField ("type","tongji");
		HTTP.Submit ("report/unity/", form);
	}

	void OnDestroy()
	{
		EventCenter.RemoveListener("OnWantedUse",OnWantedUse);
	}
}
