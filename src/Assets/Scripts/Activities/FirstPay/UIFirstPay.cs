/*
 * Shows the first-purchase offer popup and keeps its countdown on screen. The static Show
 * coroutine loads and instantiates the prefab when there is no instance (Awake then sets
 * mInstance), waits out the rest of the requested delay and starts showPanel. showPanel waits for
 * payment data and fills the offer from the first FirstPay shop item. The countdown lives in the
 * shared static model, and Update redraws it as six digit texts. Closing goes through the
 * WindowChange/CloseWindow events, and OnSuccess or logout reset the static offer state.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// 首充界面
/// </summary>
public class UIFirstPay : MonoBehaviour
{
	[SerializeField] private Text buttonPrice;
	[SerializeField] private Text moneyNum;
	[SerializeField] private Text tiliNum;
	[SerializeField] private Text itemNum;
	[SerializeField] private Image itemImg;
	[SerializeField] private Sprite[] itemSp;
	[SerializeField] private Text detail;
	[SerializeField] private Text[] itemName;
	/// <summary>
	/// Six digit texts that timeDisplay fills in this order: hour tens, hour units, minute tens,
	/// minute units, second tens, second units.
	/// </summary>
	[SerializeField] private Text[] timeUnit = new Text[6];
	private static GameAssetRequest request;

	public static UIFirstPay mInstance = null;
	public static Popup popUp;
	private static UnityAction _onClose;

	public static bool hasOpenFromAct
	{
		get { return mInstance == null ? true : mInstance._hasOpenFormAct; }
	}

	private bool _hasOpenFormAct;

	public static string source = string.Empty;

	public UpdatePayIcon updatePayIcon;

	public GameObject loading;

	ShopListItem shopData;

	private static FirstPayModel mModel;

	public static FirstPayModel model
	{
		get
		{
			// Created on first access; OnLogout clears mModel, so the next access builds a fresh
			// model.
			if (mModel == null)
			{
				mModel = new FirstPayModel();
			}
			return mModel;
		}
	}

	void Awake()
	{
		mInstance = this;
		EventCenter.AddListener("Logout",new UnityAction<object>(OnLogout));
	}

	public static IEnumerator Show(object data,float delay = 0,UnityAction onClose = null)
	{
		if (!mModel.needShow)
			yield break;
		// The start time is kept so that the loading time can be taken off the requested delay
		// below.
		var time = Time.time;
		Global.locked = true;

		if(mInstance == null)
		{
			request = GameAssets.LoadAsync<GameObject>("FirstPay/UI_FirstPay");
			yield return request;
			Instantiate(request.asset as GameObject);
		}

		// The caller must pass a Hashtable; a "hasOpen" key sends the open report and marks the
		// panel as opened from the activity.
		var ht = (Hashtable)data;
		if (ht.ContainsKey("hasOpen"))
		{
			ReportOpen();
			mInstance._hasOpenFormAct = true;
		}

		_onClose = null;
		if (onClose != null)
		{
			_onClose = onClose;
		}

		// Waits only the part of the delay not already spent loading: a delay of 1 with a 0.3 s
		// load waits 0.7 s, and a load longer than the delay waits 0.
		yield return new WaitForSeconds(Mathf.Max(delay - (Time.time - time),0));
		CoroutineProxy.Start(mInstance.showPanel());
		Global.locked = false;
	}

	IEnumerator showPanel()
	{
		if (updatePayIcon == null)
		{
			updatePayIcon = GetComponentInChildren<UpdatePayIcon>();
		}
		updatePayIcon.UpdateIcon();
		
		// A time of 0 means no countdown is set, so it is computed as timeOver minus the local
		// timestamp and the model's TimeCount coroutine is started; OnSuccess sets it back to 0.
		if (model.time == 0)
		{
			model.time = (int)(FirstPayModel.timeOver - NewDays.LocalTimeStamp);
			CoroutineProxy.Start(model.TimeCount());
		}

		popUp = transform.GetComponent<Popup>();
		CoroutineProxy.Start(ShowAni());
		EventCenter.Invoke("ActivitiesUpdate",Utils.Hash(
			"id","firstPay",
			"done",false,
			"notice",!hasOpenFromAct
			));

		// Registers the panel with the back handling, so a back action calls CloseBtnDelegate.
		var info = new BackInfo(mInstance.name);
		info.close = CloseBtnDelegate;
		EventCenter.Invoke("WindowChange",info);
		
		loading.SetActive(true);
		// The spinner stays up until the "official" payment data has arrived, checked once per
		// frame.
		while (!PaymentData.IsDataBack("official"))
		{
			yield return 0;
		}
		loading.SetActive(false);

		var list = PaymentData.GetItemList("other");
		itemName[0].text = PropertyUtils.PropertyName("money");
		itemName[1].text = PropertyUtils.PropertyName("tili");
		itemName[2].text = Language.GetText("Pet.name2");
		// Only the first FirstPay item in the "other" list is shown; if none is found, shopData
		// stays null and BuyDelegate passes that value to PayController.
		foreach (var item in list)
		{
			if(item.buyType == ShopType.FirstPay)
			{
				shopData = item;
				var str = item.price;
				detail.text = string.Format(Language.GetText("UI.FirstPay.Detail"),str,Utils.PriceTimesTen(str));
				buttonPrice.text = str;
				moneyNum.text = Utils.FormatNum(item.buyMoney);
				tiliNum.text = item.buyTili.ToString();
				itemNum.text = "1";
				itemImg.sprite = itemSp[2];

				itemImg.SetNativeSize();
				break;
			}
		}
	}

	IEnumerator ShowAni()
	{
		yield return popUp.Show(true);
	}

	void Update()
	{
		// Redraws the countdown every 19th frame rather than every frame.
		if(Time.frameCount % 19 == 0)
		timeDisplay(model.time);
	}

	/// <summary>
	/// Splits the seconds into hour, minute and second digit pairs: 3725 gives 1 hour and 62 total
	/// minutes, so minute digits 0 and 2 and seconds 3725 - 3720 = 5, shown as 01 02 05. Hours of
	/// 100 or more give a tens digit above 9.
	/// </summary>
	void timeDisplay(int time)
	{
		int miaoS = time;
		int fenS = time/60;
		int xiaoSh = time/3600;
		
		int shiH = xiaoSh/10;
		int geH = xiaoSh%10;
		
		int shiM = (fenS - xiaoSh*60)/10;
		int geM = (fenS - xiaoSh*60)%10;
		
		int shiS = (miaoS - fenS*60)/10;
		int geS = (miaoS - fenS*60)%10;

		var shiHt = timeUnit[0];
		var geHt = timeUnit[1];
		var shiMt = timeUnit[2];
		var geMt = timeUnit[3];
		var shiSt = timeUnit[4];
		var geSt = timeUnit[5];

		xiaoSh = time / 3600;
		fenS = time / 60;
		miaoS = time;
		
		shiH = xiaoSh / 10;
		geH = xiaoSh % 10;
		
		shiM = (fenS - xiaoSh * 60) / 10;
		geM = (fenS - xiaoSh * 60) % 10;
		
		shiS = (miaoS - fenS * 60) / 10;
		geS = (miaoS - fenS * 60) % 10;
		
		shiHt.text = shiH.ToString();
		geHt.text = geH.ToString();
		shiMt.text = shiM.ToString();
		geMt.text = geM.ToString();
		shiSt.text = shiS.ToString();
		geSt.text = geS.ToString();
	}

	public void HidePanel()
	{
		var info = new BackInfo(mInstance.name);
		info.isCleanList = true;
		EventCenter.Invoke("CloseWindow",info);
		StartCoroutine(popUp.Hide(true));
	}

	public void CloseBtnDelegate()
	{
		HidePanel();

		// The close callback runs once and is then cleared, so a later close without a new Show
		// does not call it again.
		if(_onClose != null)
		{
			_onClose();
			_onClose = null;
		}
	}

	void OnLogout(object obj)
	{
		// Clears the static deadline and show permission on logout and drops the model.
		FirstPayModel.timeOver = 0L;
		FirstPayModel.canShow = false;
		mModel = null;
	}

	private static void ReportOpen()
	{
		var wf = new WWWForm();
		wf.AddField("type","firstPay");
		wf.AddField("subType",source);
		HTTP.Submit("report/unity",wf,null);
	}

	public void BuyDelegate()
	{
		PayController.Pay(shopData,source,null);
	}

	public static void OnSuccess()
	{
		// The popup is hidden only when it is visible, but the activity is always marked done and
		// the countdown and show flag are cleared.
		if(popUp != null && popUp.visible)
		{
			CoroutineProxy.Start(popUp.Hide(true));
			var info = new BackInfo(mInstance.name);
			info.isCleanList = true;
			EventCenter.Invoke("CloseWindow",info);
		}
		EventCenter.Invoke("ActivitiesUpdate",Utils.Hash(
			"id","firstPay",
			"done",true,
			"notice",false
			));
		model.time = 0;
		FirstPayModel.canShow = false;
	}

	private Coroutine coroutine;

	/// <summary>
	/// 更多充值信息
	/// </summary>
	public void More()
	{
		// The stored coroutine ignores repeat taps until the panel has hidden and the shop is
		// open.
		if (coroutine == null)
		{
			coroutine = CoroutineProxy.Start(WaitForHidePanel());
		}
	}

	private IEnumerator WaitForHidePanel()
	{
		var info = new BackInfo(mInstance.name);
		info.isCleanList = true;
		EventCenter.Invoke("CloseWindow",info);
		// The shop opens only after the hide animation finishes; coroutine is then cleared so More
		// can run again.
		yield return popUp.Hide(true);
		UIShop.Show(-1);
		coroutine = null;
	}

	void OnDestroy()
	{
		EventCenter.RemoveListener("Logout",new UnityAction<object>(OnLogout));
		mInstance = null;
		// The request is static, shared by every instance of the panel.
		request.Unload();
	}
}
