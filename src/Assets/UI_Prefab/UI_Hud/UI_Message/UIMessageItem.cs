/*
 * Displays one entry of the message list. SetData fills the row from a Hashtable and chooses the
 * background and buttons from the message type and the wanted flag. For entries that carry
 * sub-messages it also starts AnalysisSubMsg, which builds an expandable drop-down. The buttons
 * lead to OnWantedClick, OnAskClick and OnGetClick; these open the UIWantedBuy or UIWantedUse
 * popups, or post to the server and then call the static hideMessage callback and lower
 * UIMessage.model.SystemRewardCount. The drop-down prefab is loaded once and shared by all items
 * through static fields, its open and close are tweened with HOTween, and UpdateUIMessageSize
 * events let the list relayout; a static field keeps only one drop-down open at a time.
 */
using Holoville.HOTween;
using LitJson;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UIMessageItem : MonoBehaviour {	
	public GameObject NormalBg;
	public GameObject SpecialBg;
	public GameObject Rbg;
	public GameObject RbgBtn;
	/// <summary>
	/// Instantiated by InitDropDownList and null until then, so every spinner method that uses it
	/// relies on a sub-message list having been analysed first.
	/// </summary>
	GameObject SpinnerDropDown;
	public Image WantedImage;
	public Color WantedPressColor;
	public GameObject wantedButton;
	public GameObject askButton;
	public Image Icon;
	public HeadImage Head;
	public Text Name;
	public Text Msg;
	public Text Time;
	public Text Level;
	public Text RbgBtnText;

	/// <summary>
	/// Set from the "wanted" key; a value of 1 makes SetShow prefer the wanted layout over every
	/// type-based layout.
	/// </summary>
	int wanted;
	int id;
	int type;
	string subType = string.Empty;
	/// <summary>
	/// Matched against the uid carried by the OnWantedUse event, and sent as "fuid" when a type 101
	/// reward is claimed.
	/// </summary>
	string uid = string.Empty;
	string wantedName = string.Empty;
	string askUrl = string.Empty;
	public Image[] pets;
	[SerializeField]
	Transform uiMessageDropDownRoot;
	UIMessageDropDownItem[] uiMessageDropDownItems;
	/// <summary>
	/// Shared by every item, so the drop-down prefab is loaded at most once; ResourceUnload
	/// releases the request.
	/// </summary>
	static GameObject uiMessage_DropDownItems_Prefab;
	static GameAssetRequest request;

	/// <summary>
	/// Restores the default look (normal background, Rbg shown, all buttons and pet icons hidden)
	/// so that a reused item does not keep the layout of its previous message.
	/// </summary>
	void init()
	{
		NormalBg.SetActive(true);
		SpecialBg.SetActive(false);
		Rbg.SetActive(true);
		RbgBtn.SetActive(false);
		wantedButton.SetActive(false);
		askButton.SetActive(false);
		for(int i = 0; i < pets.Length; i ++)
		{
			pets[i].gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// The listener is registered only while the item is enabled, so a disabled item misses
	/// OnWantedUse events.
	/// </summary>
	void OnEnable()
	{ 
		EventCenter.AddListener("OnWantedUse", OnWantedUse);
	}

	void OnDisable()
	{
		EventCenter.RemoveListener("OnWantedUse", OnWantedUse);
	}
		
	/// <summary>
	/// Reads icon, type, name, time, msg, wanted, uid and head for every message, plus
	/// type-specific keys; a missing required key throws. It calls init first and SetShow last, so
	/// the layout depends only on the final type and wanted values.
	/// </summary>
	public void SetData (Hashtable ht) {
		init();
		Icon.sprite = ht ["icon"] as Sprite;
		Icon.SetNativeSize ();
		type = Convert.ToInt32(ht ["type"]);
		Name.text = (ht ["name"]).ToString();
		Time.text = (ht ["time"]).ToString();
		wantedName = ht["name"].ToString();
		Msg.text = (ht ["msg"]).ToString();
        wanted = Convert.ToInt32 (ht ["wanted"]);
		uid = ht ["uid"].ToString ();

		// Types 400 and 401 each get their own button label, and every other type gets the generic
		// "get" label.
		if(type == 400 || type == 401) {
			RbgBtnText.text = type == 400 ? Language.GetText("UI.msg.DungeonBtnDsc") : Language.GetText("UI.msg.DungeonBtnDsc.Reward");
		}
		else {
			RbgBtnText.text = Language.GetText("UI.msg.get");
		}

		// For the listed types the level badge's parent is hidden; any other type must supply a
		// "star" value, which is shown as the level.
		if (type != 101 &&
			type != 102 &&
			type != 103 &&
			type != 104 &&
            type != 106 &&
            type != 6 &&
            type != 400 &&
            type != 401 &&
            type != 1001)
		{
			Level.text = Convert.ToInt32(ht ["star"]).ToString();
			Level.transform.parent.gameObject.SetActive(true);
		}
		else
		{
			Level.text = "+∞";
			Level.transform.parent.gameObject.SetActive(false);
		}

		if (type == 101)
		{
			int count = Convert.ToInt32(ht["count"]);
			int tili = Convert.ToInt32(ht["tili"]);
		}
		else if(type == 102)
		{
			id = Convert.ToInt32 (ht ["id"]);
            // Only the head override matters later: SetHead at the end reads ht["head"], while
            // Name.text was already taken from the original name.
            ht["name"] = Language.GetText("UI.FreeSpins.Boom");
            ht["head"] = "head/27";
		}
		else if (type == 103)
		{
			id = Convert.ToInt32(ht ["id"]);
		}
		else if (type == 104)
		{
			id = Convert.ToInt32(ht ["id"]);
		}
		else if (type == 106)
		{
			id = Convert.ToInt32(ht ["id"]);
			Name.text = ht["title"].ToString();
		}
		else if (type == 1)
		{
			int attackCount = Convert.ToInt32 (ht ["attackCount"]);
			int uidCount = Convert.ToInt32 (ht ["uidCount"]);
        }
		else if (type == 2)
		{
			int buidingId = Convert.ToInt32 (ht ["buidingId"]);
			// Types 2 to 5 hand their sub_msg array to AnalysisSubMsg as a coroutine, so the
			// drop-down is filled after SetData returns.
			Hashtable[] hts = (Hashtable[])ht ["sub_msg"];
			if (hts != null)
			{
				StartCoroutine (AnalysisSubMsg (hts));
			}
		}
		else if (type == 3)
		{
			int buidingId = Convert.ToInt32(ht["buidingId"]);
			Hashtable[] hts = (Hashtable[])ht["sub_msg"];
			if (hts != null)
			{
				StartCoroutine(AnalysisSubMsg(hts));
			}
		}
		else if (type == 4)
		{
			int buidingId = Convert.ToInt32(ht["buidingId"]);
			Hashtable[] hts = (Hashtable[])ht["sub_msg"];
			if (hts != null)
			{
				StartCoroutine(AnalysisSubMsg(hts));
			}
		}
		else if (type == 5)
		{
			subType = ht["tjType"].ToString();
			this.Name.text = ht["name"].ToString();
			Hashtable[] sub_msgs = (Hashtable[])ht["sub_msg"];
			if (sub_msgs != null)
			{
				StartCoroutine(AnalysisSubMsg(sub_msgs));
			}
		}
		else if (type == 6)
		{
			this.Name.text = ht["title"].ToString();
		}
		else if (type == 7)
		{
			subType = ht["tjType"].ToString();
		}
		else if (type == 8 || 
			type == 9 ||
			type == 10)
        {
		}
		else if (type == 400 || type == 401) {
			Name.text = (ht ["name"]).ToString();
		}
        else if (type == 1001)
        {
            askUrl = ht["askUrl"].ToString();
            this.id = Convert.ToInt32(ht["id"]);
        }
		SetShow ();
		Head.SetHead (0, (string)ht["head"]);
	}

	/// <summary>
	/// The wanted flag wins over every type. Types 101 to 106 and 400/401 switch to the special
	/// background with RbgBtn, and 1001 shows the ask button. Any other type keeps the defaults set
	/// by init.
	/// </summary>
	void SetShow()
	{
        if (wanted == 1)
		{
			SpecialBg.SetActive(true);
			wantedButton.SetActive(true);
			NormalBg.SetActive(false);
			Rbg.SetActive(false);
			RbgBtn.SetActive(false);
            askButton.SetActive(false);
		}
		else
		{
			if (type == 101 || 
				type == 102 ||
				type == 103 ||
				type == 104 ||
				type == 106 ||
				type == 400 || 
				type == 401)
			{
				Rbg.SetActive (false);
				RbgBtn.SetActive (true);
				SpecialBg.SetActive (true);
				NormalBg.SetActive (false);
				wantedButton.SetActive (false);
                askButton.SetActive(false);
			}
            else if (type == 1001)
            {
                SpecialBg.SetActive(true);
                wantedButton.SetActive(false);
                NormalBg.SetActive(false);
                Rbg.SetActive(false);
                RbgBtn.SetActive(false);
                askButton.SetActive(true);
            }
		}
	}

	/// <summary>
	/// Guests are sent to the connect prompt unless GuestOpenWanted is set. Otherwise a count of
	/// zero or less opens the buy popup with useImmediately, so the purchase is spent at once, and
	/// a positive count opens the use popup.
	/// </summary>
	public void OnWantedClick()
	{
		ReportClick();
		Debug.Log("onwanted click");
		if (Global.isGuest && !Global.GuestOpenWanted)
		{
			CoroutineProxy.Start(UIWantedConnectFB.Show());
			return;
		}
		ReportOpen();
		if (Global.userData.wantedCount <= 0)
		{
			UIWantedBuy.useImmediately = true;
			CoroutineProxy.Start(UIWantedBuy.Show(uid, wantedName, subType));
		}
		else if (Global.userData.wantedCount > 0)
		{
			CoroutineProxy.Start(UIWantedUse.Show(uid, wantedName));
		}
	}

	public void OnAskClick()
	{
		if (!askUrl.Equals(string.Empty))
		{
			CoroutineProxy.Start(Ask());
		}
	}

	/// <summary>
	/// Posts the message id to msgcenter/report. A missing "ret" reads as int.MinValue and counts
	/// as failure. On ret 0 the row is hidden, the reward count drops by one and askUrl is opened.
	/// </summary>
	IEnumerator Ask()
	{
		WWWForm form = new WWWForm();
		form.AddField("id", id);
		Global.loadingActive = true;
		HTTPOperation operation = HTTP.Submit("msgcenter/report", form);
		yield return operation;
		JsonData json = operation.GetJsonData();
		Global.loadingActive = false;
		if (JsonUtils.GetInt(json, "ret", int.MinValue) == 0)
		{
			askButton.SetActive(false);
			hideMessage.Invoke();
			UIMessage.model.SystemRewardCount--;
			EventCenter.Invoke("UpdateNoticeNum", null);
			TencentDelegate.Instance.OpenUrl(askUrl);
		}
		else
		{
			NetUtils.BadNetwork();
		}
	}

	/// <summary>
	/// Fire-and-forget statistics post tagged with the message's subType. ReportOpen below sends
	/// the same form without the subType field.
	/// </summary>
	void ReportClick()
	{
		WWWForm form = new WWWForm();
		form.AddField("type", "tongji");
		form.AddField("subType", "tongji_" + subType);
		HTTP.Submit("report/unity/", form, (HTTPCallback)null);
	}

	void ReportOpen()
	{
		WWWForm form = new WWWForm();
		form.AddField("type", "tongji");
		HTTP.Submit("report/unity/", form, (HTTPCallback)null);
	}

	/// <summary>
	/// Raised with the uid that a wanted item was just used on. Only the row with the same uid
	/// reverts to the normal look and swaps its icon to the "wanted" sprite.
	/// </summary>
	void OnWantedUse(object obj)
	{
		string usedUid = (string)obj;
		if (uid == usedUid)
		{
			NormalBg.SetActive(true);
			SpecialBg.SetActive(false);
			wantedButton.SetActive(false);
			Rbg.SetActive(true);
			RbgBtn.SetActive(false);
			askButton.SetActive(false);
			Icon.sprite = UIMessage.GetSprite("wanted");
			Icon.SetNativeSize();
		}
	}

	public void OnPointerDown()
	{
		WantedImage.color = WantedPressColor;
	}

	public void OnPointerUp()
	{
		WantedImage.color = Color.white;
	}

	public void OnGetClick()
	{
		CoroutineProxy.Start(Reward());
	}

	/// <summary>
	/// Type 101 claims from userinvite/eachReward/, types 102, 103, 104 and 106 claim by id from
	/// msgcenter/reward, and 400/401 make no request but hide the row and enter the dungeon. On
	/// success the returned json, or its "data" part, updates the user properties and the notice
	/// count drops by one.
	/// </summary>
	IEnumerator Reward()
	{
		if (type == 101)
		{
			WWWForm form = new WWWForm();
			form.AddField("fuid", uid);
			Global.loadingActive = true;
			HTTPOperation operation = HTTP.Submit("userinvite/eachReward/", form);
			yield return operation;
			JsonData json = operation.GetJsonData();
			Global.loadingActive = false;
			if (JsonUtils.GetInt(json, "ret", int.MinValue) == 0)
			{
				hideMessage.Invoke();
				UserProperty.Update(json);
				UIMessage.model.SystemRewardCount -= 1;
				EventCenter.Invoke("UpdateNoticeNum", null);
			}
			else
			{
				NetUtils.BadNetwork();
			}
		}
		else if (type == 102 || type == 103 || type == 104 || type == 106)
		{
			WWWForm form = new WWWForm();
			form.AddField("id", id);
			Global.loadingActive = true;
			HTTPOperation operation = HTTP.Submit("msgcenter/reward", form);
			yield return operation;
			JsonData json = operation.GetJsonData();
			Global.loadingActive = false;
			// A ret of 0 without a "data" key is still treated as failure and takes the logging
			// branch.
			if (JsonUtils.GetInt(json, "ret", int.MinValue) == 0 && json.Keys.Contains("data"))
			{
				hideMessage.Invoke();
				json = json["data"];
				UserProperty.Update(json);
				UIMessage.model.SystemRewardCount -= 1;
				EventCenter.Invoke("UpdateNoticeNum", null);
			}
			else
			{
				int ret = JsonUtils.GetInt(json, "ret", int.MinValue);
				switch (ret)
				{
					case -2:
						Debug.LogError("消息中心，已经领过了,服务器错误:" + -2);
						break;
					case -1:
						Debug.LogError("消息中心，没有数据:" + -1);
						break;
					default:
						Debug.LogError("消息中心，未知原因:" + JsonUtils.GetInt(json, "ret", int.MinValue));
						break;
				}
				NetUtils.BadNetwork();
			}
		}
		else if (type == 400 || type == 401)
		{
			hideMessage.Invoke();
			CoroutineProxy.Start(DungeonSceneManager.EnterDungeon(type));
		}
	}

	GameObject ArrowDown;
	GameObject ArrowDown_Jiantou;
	[SerializeField]
	GameObject ArrowUp;


	/// <summary>
	/// These defaults equal the min values, so until InitSnipperSize runs, opening and closing
	/// leave the size unchanged.
	/// </summary>
	float maxHeight = 124;
	float maxSpinnerDropDownPosition_y = 150;

	float minHeight = 124;
	float minSpinnerDropDownPosition_y = 150;
	SpinnerStatus mCurrentSpinnerStatus = SpinnerStatus.SpinnerClose;
	public SpinnerStatus CurrentSpinnerStatus
	{
		// Ignored when there are no sub-messages. Setting Open toggles: it opens a closed spinner
		// and closes an open one. Setting Close always runs the close tween.
		set
		{
			if (Count <= 0)
			{
				return;
			}
			switch (value)
			{
				case SpinnerStatus.SpinnerOpen:			
					if (mCurrentSpinnerStatus != value)
					{
						SpinnerOpen();					
					}
					else
					{
						SpinnerClose();					
					}
					break;
				case SpinnerStatus.SpinnerClose:
					SpinnerClose();
					break;
				default:
					break;
			}
		}
		get
		{
			return mCurrentSpinnerStatus;
		}
	}

	public enum SpinnerStatus
	{
		SpinnerOpen,
		SpinnerClose
	}
	/// <summary>
	/// 当前打开的Spinner
	/// </summary>
	static UIMessageItem mCurrentOpenSpinnerItem;
	/// <summary>
	/// A single static callback shared by all items; reward and ask handlers invoke it without a
	/// null check once the server confirms.
	/// </summary>
	public static UnityAction hideMessage = null;

	public static UIMessageItem CurrentOpenSpinnerItem
	{
		get
		{
			return mCurrentOpenSpinnerItem;
		}
		// Assigning a different item, compared by GameObject name, first closes the previously
		// open one, which keeps at most one drop-down open.
		set
		{
			if (mCurrentOpenSpinnerItem!=null&&mCurrentOpenSpinnerItem.name!=value.name)
			{
				mCurrentOpenSpinnerItem.SpinnerCloseBtn();
			}
			mCurrentOpenSpinnerItem = value;
		}
	}

	public void SpinnerOpenBtn()
	{
		CurrentSpinnerStatus = SpinnerStatus.SpinnerOpen;
		if (Count > 0)
		{
			AudioPlayer.Play("UIClick.mp3");
		}
	}

	/// <summary>
	/// Activates the drop-down, then tweens the row's preferred height to maxHeight and the
	/// drop-down's y to its open position over 0.2 s. Global.locked stays true until the tween
	/// completes, and every tween frame raises UpdateUIMessageSize so the list can relayout.
	/// </summary>
	void SpinnerOpen()
	{
		SpinnerDropDown.gameObject.SetActive(true);
		float time = 0.2f;
		EaseType easeType = EaseType.Linear;
		Vector3 endValueVec = SpinnerDropDown.GetComponent<RectTransform>().anchoredPosition3D;
		endValueVec.y = maxSpinnerDropDownPosition_y;
		Global.locked = true;
		HOTween.To(transform.GetComponent<LayoutElement>(), time, new TweenParms().Prop("preferredHeight", maxHeight).Ease(easeType));
		HOTween.To(SpinnerDropDown.GetComponent<RectTransform>(), time, new TweenParms().Prop("anchoredPosition3D", endValueVec).Ease(easeType)
			.OnComplete(() =>
			{
				Global.locked = false;
			})
			.OnUpdate(()=>
			{
				EventCenter.Invoke("UpdateUIMessageSize",transform);
			})		  
		);

		mCurrentSpinnerStatus = SpinnerStatus.SpinnerOpen;


		ArrowDown.SetActive(true);


		ArrowUp.SetActive(false);
		CurrentOpenSpinnerItem = this;
	}

	public void SpinnerCloseBtn()
	{
		CurrentSpinnerStatus = SpinnerStatus.SpinnerClose;
		if (Count > 0)
		{
			AudioPlayer.Play("UIClick.mp3");
		}
	}

	/// <summary>
	/// Runs the same tweens toward the min values. The drop-down is deactivated and the arrows are
	/// swapped only in OnComplete, so it stays visible while it slides back.
	/// </summary>
	void SpinnerClose()
	{
		Global.locked = true;
		Vector3 endValueVec = SpinnerDropDown.GetComponent<RectTransform>().anchoredPosition3D;
		endValueVec.y = minSpinnerDropDownPosition_y;
		EaseType easeType = EaseType.Linear;
		float time = 0.2f;
		HOTween.To(transform.GetComponent<LayoutElement>(), time, new TweenParms().Prop("preferredHeight", minHeight).Ease(easeType));
		HOTween.To(SpinnerDropDown.GetComponent<RectTransform>(), time, new TweenParms().Prop("anchoredPosition3D", endValueVec).Ease(easeType)
			.OnComplete(() =>
			{
				SpinnerDropDown.gameObject.SetActive(false);				
				ArrowDown.SetActive(false);
				ArrowUp.SetActive(true);
				EventCenter.Invoke("UpdateUIMessageSize", transform);
				Global.locked = false;

			})
			.OnUpdate(() =>
			{
				EventCenter.Invoke("UpdateUIMessageSize", transform);
			})
		);
		mCurrentSpinnerStatus = SpinnerStatus.SpinnerClose;
	}


	/// <summary>
	/// Both tables are indexed by Count, so Count must be 0 to 3. For example, Count 2 gives
	/// maxHeight 326 and an open y of -50. Count 0 gives 124 and 150, the same as the closed
	/// values. ArrowDown is null-checked only in the zero case because it exists only after
	/// InitDropDownList has run.
	/// </summary>
	void InitSnipperSize()
	{
		if (Count > 0)
		{
			ArrowDown.SetActive(true);
			ArrowUp.SetActive(true);
		}
		else
		{
			if (ArrowDown != null)
			{
				ArrowDown.SetActive(false);
			}
			ArrowUp.SetActive(false);
		}
		int[] maxHeights = new int[] { 124, 231, 326, 416 };
		float[] maxPositionYs = new float[] { 150, 42, -50, -145 };
		maxSpinnerDropDownPosition_y = maxPositionYs[Count];
		maxHeight = maxHeights[Count];
	}

	/// <summary>
	/// Count is set before InitDropDownList is awaited, so the spinner guards already see the new
	/// size. The drop-down has three rows, and entries fill the bottom ones: with Count 2, entry 0
	/// goes to row 1 and entry 1 to row 2. The pets array must also hold at least Count images.
	/// </summary>
	IEnumerator AnalysisSubMsg(Hashtable[] hts)
	{
		Count = hts.Length;
		if (Count > 0)
		{
			yield return InitDropDownList();
		}

		InitSnipperSize();
		for (int i = 0; i < Count; i++)
		{
			// This local shadows the subType field and is read as an int that selects the sprite
			// and text.
			int subType = Convert.ToInt32(hts[i]["subType"]);
			int petId = 0;
			switch (subType)
			{
				case 0://求保护 攻击打了求保护的人
					int tj = Convert.ToInt32(hts[i]["tj"]);
					string tName = hts[i]["tName"].ToString();
					pets[i].gameObject.SetActive(true);
					pets[i].sprite = Global.assets.wantedAndPetIcon.sprites[0];
					uiMessageDropDownItems[i + (3 - Count)].Head.sprite = Global.assets.wantedAndPetIcon.sprites[0];
					uiMessageDropDownItems[i + (3 - Count)].subMsg.text = string.Format(Language.GetText("UI.msg.wantedBeAttacked"), tName);
					break;
				case 1://金鱼群
					petId = Convert.ToInt32(hts[i]["petId"]);
					pets[i].gameObject.SetActive(true);
					// petId indexes the shared sprite list directly, so it must be within its
					// bounds. Subtype 0 always uses sprite 0.
					pets[i].sprite = Global.assets.wantedAndPetIcon.sprites[petId];
					uiMessageDropDownItems[i + (3 - Count)].Head.sprite = Global.assets.wantedAndPetIcon.sprites[petId];
					uiMessageDropDownItems[i + (3 - Count)].subMsg.text = string.Format(Language.GetText("UI.msg.GoldFish"), hts[i]["petAddMoney"]);
					break;
				case 2://电鳗电建筑物
					petId = Convert.ToInt32(hts[i]["petId"]);
					int shield = Convert.ToInt32(hts[i]["shield"]);
					pets[i].gameObject.SetActive(true);
					pets[i].sprite = Global.assets.wantedAndPetIcon.sprites[petId];
					uiMessageDropDownItems[i + (3 - Count)].Head.sprite = Global.assets.wantedAndPetIcon.sprites[petId];
					uiMessageDropDownItems[i + (3 - Count)].subMsg.text = Language.GetText("UI.msg.ElectricEelAttack");
					break;
				case 3://乌龟|盾牌
					int dfType = Convert.ToInt32(hts[i]["dfType"]);
					petId = Convert.ToInt32(hts[i]["petId"]);
					pets[i].gameObject.SetActive(true);
					pets[i].sprite = Global.assets.wantedAndPetIcon.sprites[petId];
					uiMessageDropDownItems[i + (3 - Count)].Head.sprite = Global.assets.wantedAndPetIcon.sprites[petId];
					if (dfType == 2)
					{
						uiMessageDropDownItems[i + (3 - Count)].subMsg.text = Language.GetText("UI.msg.TurtleProtect");
					}
					else if (dfType == 1)
					{
						uiMessageDropDownItems[i + (3 - Count)].subMsg.text = Language.GetText("UI.msg.ShieldProtect");
					}
					break;
				case 4://章鱼
					petId = Convert.ToInt32(hts[i]["petId"]);
					pets[i].gameObject.SetActive(true);
					pets[i].sprite = Global.assets.wantedAndPetIcon.sprites[petId];
					uiMessageDropDownItems[i + (3 - Count)].Head.sprite = Global.assets.wantedAndPetIcon.sprites[petId];
					uiMessageDropDownItems[i + (3 - Count)].subMsg.text = string.Format(Language.GetText("UI.msg.Octopus"));
					break;
				case 5://修复建筑
					petId = Convert.ToInt32(hts[i]["petId"]);
					pets[i].gameObject.SetActive(true);
					pets[i].sprite = Global.assets.wantedAndPetIcon.sprites[petId];
					uiMessageDropDownItems[i + (3 - Count)].Head.sprite = Global.assets.wantedAndPetIcon.sprites[petId];
					uiMessageDropDownItems[i + (3 - Count)].subMsg.text = Language.GetText("UI.msg.repairBuilding");
					break;
				case 6://鲨鱼
					petId = Convert.ToInt32(hts[i]["petId"]);
					pets[i].gameObject.SetActive(true);
					pets[i].sprite = Global.assets.wantedAndPetIcon.sprites[petId];
					uiMessageDropDownItems[i + (3 - Count)].Head.sprite = Global.assets.wantedAndPetIcon.sprites[petId];
					uiMessageDropDownItems[i + (3 - Count)].subMsg.text = Language.GetText("UI.msg.SharkAttack");
					break;
			}

		}
	}

	/// <summary>
	/// Snaps the drop-down to its closed position without tweening, destroys its rows and clears
	/// uiMessageDropDownItems, so the next InitDropDownList rebuilds from the prefab. The row
	/// shrinks to 530 by minHeight.
	/// </summary>
	public void Reset()
	{
		Count = 0;
		if (SpinnerDropDown != null)
		{
			Vector3 endValueVec = SpinnerDropDown.GetComponent<RectTransform>().anchoredPosition3D;
			endValueVec.y = minSpinnerDropDownPosition_y;
			SpinnerDropDown.GetComponent<RectTransform>().anchoredPosition3D = endValueVec;
			EventCenter.Invoke("UpdateUIMessageSize", transform);
			int count = SpinnerDropDown.transform.childCount;
			for (int i = 0; i < count; i++)
			{
				Destroy(SpinnerDropDown.transform.GetChild(i).gameObject);
			}
			uiMessageDropDownItems = null;
		}
		ArrowUp.SetActive(false);
		this.transform.GetComponent<LayoutElement>().preferredHeight = minHeight;
		this.transform.GetComponent<RectTransform>().sizeDelta = new Vector2(530, minHeight);
		CurrentSpinnerStatus = SpinnerStatus.SpinnerClose;
		mCurrentOpenSpinnerItem = null;
	}

	void AddPet(Sprite petSprite)
	{
	}

	void AddSubMsg()
	{
	}

	/// <summary>
	/// Rebuilds only when either the drop-down or its row array is missing. It expects the prefab's
	/// first three children to carry UIMessageDropDownItem, the fourth child to be the close arrow,
	/// and that arrow's first child to be ArrowDown_Jiantou. The copy starts inactive until
	/// SpinnerOpen shows it.
	/// </summary>
	IEnumerator InitDropDownList()
	{
		if (SpinnerDropDown == null || uiMessageDropDownItems == null)
		{
			if (uiMessage_DropDownItems_Prefab == null) {
				request = GameAssets.LoadAsync<GameObject> ("Message/UI_Message_DropDowns");
				yield return request;
				uiMessage_DropDownItems_Prefab = request.asset as GameObject;
			}
			if (SpinnerDropDown != null)
			{
				Destroy(SpinnerDropDown);
			}
			if (uiMessageDropDownItems != null)
			{
				for (int i = 0; i < 3; i++)
				{
					if (uiMessageDropDownItems[i] != null)
					{
                        Destroy(uiMessageDropDownItems[i]);
					}
				}
			}
			
            SpinnerDropDown = Instantiate(uiMessage_DropDownItems_Prefab);
			SpinnerDropDown.transform.SetParent(uiMessageDropDownRoot, false);
			uiMessageDropDownItems = new UIMessageDropDownItem[3];
			for (int i = 0; i < 3; i++)
			{
				uiMessageDropDownItems[i] = SpinnerDropDown.transform.GetChild(i).GetComponent<UIMessageDropDownItem>();
			}
			ArrowDown = SpinnerDropDown.transform.GetChild(3).gameObject;		
			// Clicking the down arrow inside the drop-down closes the spinner through the same
			// path as the close button.
			ArrowDown.transform.GetComponent<Button>().onClick.AddListener(SpinnerCloseBtn);
			SpinnerDropDown.SetActive(false);

			ArrowDown_Jiantou = ArrowDown.transform.GetChild(0).gameObject;
			ArrowDown_Jiantou.SetActive(true);
		}			
	}

	/// <summary>
	/// Number of sub-messages from the last AnalysisSubMsg; zero disables the spinner setter and
	/// the click sound.
	/// </summary>
	int Count = 0;

	/// <summary>
	/// Releases the shared drop-down prefab request, if one was made.
	/// </summary>
	public static void ResourceUnload() {
		if (request != null)
			request.Unload ();
	}
}
