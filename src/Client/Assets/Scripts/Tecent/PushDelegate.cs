/*
 * Decides whether to show a push-permission prompt on iPhone. On "GameStart" the check runs at
 * once, or after "NewbieGuideFinish" while the guide is active. CheckPush requires push to be off
 * on the device but on in the background status, no prompt yet today, and fewer than three prompts
 * in total. The date and the count are kept in PlayerPrefs. Native code feeds both flags through
 * SetBackgroundStatus and SetIsPushOpen.
 */
using UnityEngine;
using UnityEngine.Events;

public class PushDelegate : MonoBehaviour 
{
	/// <summary>
	/// Set only by SetBackgroundStatus; stays false until it is called with 1.
	/// </summary>
	private static bool background_isOpenPush = false;
	/// <summary>
	/// Starts true, so no prompt appears until SetIsPushOpen reports "0".
	/// </summary>
	public static bool _isOpenPush = true;

	public static void AddListeners()
	{
		
		EventCenter.AddListener("GameStart", OnGameStart);
	}

	private static void OnGameStart(object  args)
	{
		if(Global.userData.guide>0){
			EventCenter.AddListener("NewbieGuideFinish",OnGuideFinish);
		}else{
			CheckPush();
		}
	}

	void OnDestroy(){
		EventCenter.RemoveListener("GameStart", OnGameStart);
		EventCenter.RemoveListener("NewbieGuideFinish",OnGuideFinish);
	}

	private static void OnGuideFinish(object args){
		CheckPush();
	}

	/// <summary>
	/// True only when the stored date equals today's Utils.GetDate(); setting false stores an empty
	/// string.
	/// </summary>
	private static bool todayIsOpened{
		get{
			return PlayerPrefs.GetString("Push.todayIsOpen") == Utils.GetDate();
		}
		set{
			PlayerPrefs.SetString("Push.todayIsOpen",value ? Utils.GetDate() : string.Empty);
		}
	}

	private static int openedTimes{
		get{
			return PlayerPrefs.GetInt("Push.openedTimes");
		}
		set{
			PlayerPrefs.SetInt("Push.openedTimes",value);
		}
	}

	/**
	 * states:
	 * 1,iOS已开启推送
	 * 0,iOS未开启推送
	 */
	private static void CheckPush()
	{
		//暂时屏蔽IOS的弹框. 因为会影响苹果的审核
		if(Utils.IsIPhone() && !_isOpenPush && background_isOpenPush && !todayIsOpened && openedTimes < 3)
		{
            // Reached only on iPhone with device push off, background push on, no prompt today and
            // fewer than 3 prompts. The date and the count are then saved.
            OpenPush(Language.GetText("IOS.Push.title"), Language.GetText("IOS.Push.content"), Language.GetText("IOS.Push.yes"), Language.GetText("IOS.Push.no"));
			todayIsOpened = true;
			openedTimes++;
		}
	}
	
	public static void SetBackgroundStatus(int num)
	{
		// Only 1 counts as enabled; any other number clears the flag.
		if (num != 1)
		{
			Debug.Log("[PushDelegate] background iso is not open push!");
			background_isOpenPush = false;
		}
		else
		{
			Debug.Log("[PushDelegate] background iso is open push!");
			background_isOpenPush = true;
		}
	}
	//根据字符串判断是否开启了推送功能
	public void SetIsPushOpen(string str_IsOpenPush)
	{
		// Both checks run, so a string containing both "1" and "0" leaves the flag false.
		if(str_IsOpenPush.Contains("1"))
		{
			Debug.Log("[PushDelegate] iso is open push");
			_isOpenPush = true;
		}
		
		if (str_IsOpenPush.Contains("0"))
		{
			Debug.Log("[PushDelegate] iso is not open push");
			_isOpenPush = false;
		}
	}

	private static void OpenPush(string title,string content,string yes, string no)
	{
	}
}
