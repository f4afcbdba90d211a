/*
 * Reward popup for a friend the player has caught up with. Show holds Global.locked while the
 * prefab loads once and the popup opens. Its texts depend on canReward at the time it opens. The
 * button either claims the reward through "userfriend/beyond/" or just closes; a successful claim
 * updates user properties and removes BeyondFriendButton.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using LitJson;

public class BeyondFriendReward : MonoBehaviour 
{
	private static BeyondFriendReward mInstance;
	private static GameAssetRequest request;
	
	public Popup popup;
	public HeadImage head;
	public Text title;
	public Text level;
	public Text content;
	public Text energy;
	public Text money;
	public Text buttonText;

	private BeyondFriendData mData;

	private void OnDestroy()
	{
		request.Unload();
	}

	private static IEnumerator Initialize()
	{
		if(mInstance == null)
		{
			request = GameAssets.LoadAsync<GameObject>("BeyondFriend/BeyondFriendReward");
			yield return request;
			GameObject prefab = request.asset as GameObject;
			GameObject go = Instantiate(prefab) as GameObject;
			mInstance = go.GetComponent<BeyondFriendReward>();
			// The data is set once when the instance is created, so later opens reuse it.
			mInstance.SetData(Global.userData.beyondFriend);
		}
	}

	public static IEnumerator Show()
	{
		// The lock covers both the load and the popup animation, and is released after the popup
		// has shown.
		Global.locked = true;
		yield return Initialize();
		yield return mInstance.ShowInternal();
		Global.locked = false;
	}

	private IEnumerator ShowInternal()
	{
		// One text set claims the reward and the other only informs; OnClick makes the same
		// canReward check.
		if(mData.canReward)
		{
			title.text = Language.GetText("BeyondFriend.title_beyond");
			content.text = string.Format(Language.GetText("BeyondFriend.conent_beyond"), mData.nick);
			buttonText.text = Language.GetText("Common.claim");
		}
		else
		{
			title.text = Language.GetText("BeyondFriend.title");
			content.text = string.Format(Language.GetText("BeyondFriend.conent"), mData.nick);
			buttonText.text = Language.GetText("Common.ok");
		}
		BackInfo info = new BackInfo(mInstance.name);
		info.close = Hide;
		EventCenter.Invoke("WindowChange", info);
		yield return popup.Show(false);
	}

	private void SetData(BeyondFriendData data)
	{
		mData = data;
		head.SetHead(data.head, data.headUrl);
		level.text = data.level.ToString();
		energy.text = data.energy.ToString();
		// Money goes through Utils.FormatNum, while energy is shown as a plain number.
		money.text= Utils.FormatNum(data.money);
	}

	public void OnClick()
	{
		if(mData.canReward)
		{
			StartCoroutine(Reward());
		}
		else
		{
			Hide();
		}
	}

	private IEnumerator Reward()
	{
		// The loading indicator stays on for the request and is turned off on success and on
		// failure.
		Global.loadingActive = true;
		HTTPOperation operation = HTTP.Submit("userfriend/beyond/");
		yield return operation;
		JsonData json = operation.GetJsonData();

		// A "ret" of 0 means success; any other value, or a missing one, shows the bad network
		// message.
		if(JsonUtils.GetInt(json, "ret", int.MinValue) == 0)
		{
			Hide();
			UserProperty.Update(json);

			//领取之后不再显示这个界面
			BeyondFriendButton.OnRewarded();
		}
		else
		{
			NetUtils.BadNetwork();
		}
		Global.loadingActive = false;
	}

	public void Hide()
	{
		BackInfo info = new BackInfo(name);
		// isCleanList is set on the close event, which the show path does not set.
		info.isCleanList = true;
		EventCenter.Invoke("CloseWindow", info);
		StartCoroutine(popup.Hide(false));
	}
}
