/*
 * Keeps one WebSocket connection to the URL in Global.userData, logs in as soon as it opens, and
 * turns each pushed JSON message into game-state changes, sounds, popups and EventCenter events.
 * The connection lives in a static field, so every instance shares it. The socket property builds
 * it lazily and wires the callbacks, and a close or an error clears it so the next access builds a
 * fresh one. Heartbeat is a coroutine the owner must start: every 15 seconds it sends a heartbeat
 * if the socket is open, and otherwise drops the socket and reconnects.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using LitJson;
using BestHTTP.WebSocket;

public class WebSocketClient
{

	/// <summary>
	/// Shared by all instances; null means no live connection, and Disconnect, OnClosed and OnError
	/// each reset it to null.
	/// </summary>
	private static WebSocket mSocket;

	/// <summary>
	/// Builds the socket on first use after each reset, so the handlers are attached once per
	/// socket object; a null or malformed socketUrl makes the Uri constructor throw here.
	/// </summary>
	private WebSocket socket
	{
		get		
		{
			if (mSocket == null)
			{
				Uri uri = new Uri(Global.userData.socketUrl);
				mSocket = new WebSocket(uri);
				mSocket.OnClosed += OnClosed;
				mSocket.OnOpen += OnOpen;
				
				mSocket.OnError += OnError;
				mSocket.OnErrorDesc += OnErrorDesc;
				
				mSocket.OnMessage += OnMessage;
			}
			return mSocket;
		}
	}
	
	/// <summary>
	/// Connects at once when a URL is set; otherwise it only warns, and a later Connect, including
	/// the Heartbeat retry, checks the URL again.
	/// </summary>
	public WebSocketClient()
	{
		if (!string.IsNullOrEmpty(Global.userData.socketUrl))
		{
			Connect();
		}
		else
		{
			Debug.LogWarning("socket url is empty!!");
		}
	}

	/// <summary>
	/// Does nothing while socketUrl is empty; otherwise it opens the shared socket, creating it
	/// first if it was cleared.
	/// </summary>
	public void Connect(object o = null)
	{		
		if (!string.IsNullOrEmpty(Global.userData.socketUrl))
		{
			Debug.Log("Open");
			socket.Open();
		}
	}

	/// <summary>
	/// Closes and forgets the shared socket so the next Connect builds a new one; it does nothing
	/// when no socket exists.
	/// </summary>
	public void Disconnect()
	{
		if(mSocket != null)
		{
			mSocket.Close();
			mSocket = null;
		}
	}

	#region Callbacks

	/// <summary>
	/// Doubled braces are format escapes, and uid goes in as a bare number while mtkey is quoted,
	/// e.g. uid 42 and mtkey abc give {"msgType":"login", "uid":42, "mtkey":"abc"}.
	/// </summary>
	void OnOpen(WebSocket socket)
	{		
    	socket.Send(string.Format("{{\"msgType\":\"login\", \"uid\":{0}, \"mtkey\":\"{1}\"}}",Global.userData.uid,Global.userData.mtkey));
	}
	
	/// <summary>
	/// Only drops the reference; the next access to the socket property creates a fresh socket.
	/// </summary>
	void OnError(WebSocket socket, Exception ex)
	{
		mSocket = null;
	}
	
	void OnErrorDesc(WebSocket socket, string reson)
	{
		Debug.LogError(reson);
	}

	void OnClosed(WebSocket socket, UInt16 code, string message)
	{
		Debug.Log("OnClose:" + message);
		mSocket = null;
	}
	
	/// <summary>
	/// Parses every text frame as JSON and dispatches on msgType; a message with no msgType reads
	/// as empty and falls to the default branch, which only logs it.
	/// </summary>
	void OnMessage(WebSocket socket, string message)
	{
		Debug.Log("OnMessage:" + message);

		JsonData msgdata = JsonMapper.ToObject(message);
		string msgType = JsonUtils.GetString(msgdata, "msgType", string.Empty);

		JsonData upNotice;
		string reason, type;

		string text;
		long value;

		switch(msgType)
		{
			case "LoginSucc":
				Debug.Log("Socket LoginSucc");
				break;
			case "hb":
				break;
			case "UserAttack": //攻击自己

				AudioPlayer.Play("UnderAttack.mp3");
				OnSelfBeAttacked(msgdata);
				EventCenter.Invoke("OnlineLoss");

				break;
			case "UserSteal": //偷取自己

				AudioPlayer.Play("UnderStole.mp3");

				// The local balance becomes totalMoney minus stealMoney, e.g. 1000 and 300 leave
				// 700.
				Global.userData.money = JsonUtils.GetLong(msgdata,"totalMoney",0) - JsonUtils.GetLong(msgdata,"stealMoney",0);
			
				Handheld.Vibrate();	
				// The popup gets the sender's converted name, the stolen amount and whether friSrc
				// is positive.
				CoroutineProxy.Start(UIInform.Show(HandleType.Steal,
				                             Utils.ConvertText(JsonUtils.GetString(msgdata,"name", string.Empty)), null, false, null,
				                             JsonUtils.GetInt(msgdata,"stealMoney",0), JsonUtils.GetInt(msgdata,"friSrc",0) > 0));

				EventCenter.Invoke("OnlineLoss");

				break;
			case "NewMessage": //系统奖励通知
				// Incremented once per NewMessage, whatever its type.
				UIMessage.model.SystemRewardCount ++;
				EventCenter.Invoke("UpdateNoticeNum");
				//活动提示处理
				type = JsonUtils.GetString(msgdata,"type", string.Empty);
				switch(type)
				{
					case "dungeon_invite": //副本邀请
						EventCenter.Invoke("ActivitiesUpdate",Utils.Hash("id","dungeon","notice",true));
						break;
				} 
				break;
			case "ServerMsg": //服务器消息推送
				switch(JsonUtils.GetString(msgdata,"type", string.Empty))
				{
					
					case "quit":
						CoroutineProxy.Start(OnServerMsgQuit(Utils.ConvertText(JsonUtils.GetString(msgdata,"message", string.Empty))));
						break;
					case "confirm":
						Horn.Show (Utils.ConvertText (JsonUtils.GetString (msgdata, "message", string.Empty)));
						UIQuit.ShowForce ();
						break;
					default:
						Horn.Show(Utils.ConvertText(JsonUtils.GetString (msgdata, "message", string.Empty)));
						break;
				}
				break;
			case "AddAsset":

				reason = JsonUtils.GetString(msgdata, "reason", string.Empty);
				if(!string.IsNullOrEmpty(reason))
				{
					TopTip.Show(reason);
				}
				type = JsonUtils.GetString (msgdata, "type", string.Empty);

				//提示由获得处自己调用
				if (type != "pay")
				{
					// Every type except pay applies the asset change here; a pay message only
					// shows its reason text.
					UserProperty.Update(msgdata);
				}
				break;
			case "Cashking":

				upNotice = JsonUtils.GetJson(msgdata, "info");
				// The cash king changes only when info exists with isChanged 1 and, below, the
				// name is non-empty and money is positive; cur_pic falls back to 1 and fbpic to
				// empty when stealTarget lacks them.
				if(upNotice != null && JsonUtils.GetInt(upNotice, "isChanged", 0) == 1)
				{
					text = Utils.ConvertText(JsonUtils.GetString (upNotice, "name", string.Empty));
					value = JsonUtils.GetLong (upNotice, "money", 0);
					int cur_pic = JsonUtils.GetInt(JsonUtils.GetJson (msgdata, "stealTarget"), "cur_pic", 1);
					string fbpic = JsonUtils.GetString(JsonUtils.GetJson (msgdata, "stealTarget"), "fbpic", string.Empty);

					if(!string.IsNullOrEmpty(text) && value > 0)
					{
						Global.wheelData.cashKing.name = text;
						Global.wheelData.cashKing.money = value;
						Global.wheelData.cashKing.cur_pic = cur_pic;
						Global.wheelData.cashKing.fbpic = fbpic;
						EventCenter.Invoke("UpdateCashKing",null);
					}	
				}
				break;
			case "Feedback": //意见反馈更新通知
				SettingsPanel.feedbackNoticeVisible = true;
				break;
			case "QuickPay": //快充档数增加通知
				// Only Android builds take tili as the new buyNum, and a missing field keeps the
				// current value.
				if(Application.platform == RuntimePlatform.Android)
					Global.userData.buyNum = JsonUtils.GetInt(msgdata, "tili", Global.userData.buyNum);
				break;
			case "Action": //服务器端动作执行命令
				switch(JsonUtils.GetString(msgdata,"type", string.Empty))
				{
					case "pic":
						EventCenter.Invoke("ActivitiesUpdate",Utils.Hash("id","pic","notice",true));
						UIPuzzle.MsgRedPointShow = true;
						int picId = JsonUtils.GetInt(msgdata, "picId", 0);
						// picId is 1-based, so it must lie between 1 and the list length, and
						// entry picId-1 is raised by one, e.g. picId 3 raises totalPuzzleList[2].
						// The tip below is shown whether or not the id is in range.
						if (picId > 0 && picId <= UIPuzzle.mPuzzleData.totalPuzzleList.Count)
						{
							UIPuzzle.mPuzzleData.PuzzleChange(picId, UIPuzzle.mPuzzleData.totalPuzzleList[picId - 1] + 1);
						}
						TopTip.Show(string.Format(Language.GetText("UI.Puzzle.WebSocketTopTip"), picId));
						break;
					default:
						break;				
				}
				break;
			case "AddFriend": //添加好友成功 
				EventCenter.Invoke("FriendListChanged",msgdata);
				break;
			case "dungeon":
				EventCenter.Invoke("DungeonWebsocket",msgdata);
				// Every dungeon message reaches DungeonWebsocket; an over message also flags the
				// dungeon activity.
				if(JsonUtils.GetString(msgdata,"type", string.Empty) == "over")
				{
					EventCenter.Invoke("ActivitiesUpdate",Utils.Hash("id","dungeon","notice",true));
				}
				break;
			default:
				Debug.Log (message);
				break;
		}
	}
	#endregion
	/// <summary>
	/// The do-while waits at least one frame before it checks Horn.visible, then keeps waiting
	/// until the horn is hidden and only then quits.
	/// </summary>
	private IEnumerator OnServerMsgQuit(string msg)
	{		
		Horn.Show(msg);					
		do
		{
			yield return 0;
		}
		while (Horn.visible);
		Application.Quit ();
	}
	#region Methods
	/// <summary>
	/// Loops until its coroutine is stopped; on a dead link each retry takes about 20 seconds, 15
	/// before the check plus 5 before Connect.
	/// </summary>
	public IEnumerator Heartbeat()
	{
		while(true)
		{
			yield return new WaitForSeconds(15);
			if(mSocket != null && mSocket.IsOpen)
			{
				socket.Send("{\"msgType\":\"hb\", \"time\":" + Utils.ConvertUTCDateTimeInt(DateTime.UtcNow)  + "}"); //心跳
			}
			else
			{
				Disconnect();
				yield return new WaitForSeconds(5);
				Connect();
			}
		}
	}

	/// <summary>
	/// Adds a defend flag to json, refreshes buildings when planet is present and raises
	/// SelfBeAttacked before any tip; a defended attack also fires ShieldAttacked and delays the
	/// popup by half a second.
	/// </summary>
	public static void OnSelfBeAttacked(JsonData json)
	{
		Handheld.Vibrate();

		string result = JsonUtils.GetString (json, "result", string.Empty);
		bool defend = JsonUtils.GetString (json, "result", string.Empty) == "defense";
		json["defend"] = defend;

		bool friSrc = JsonUtils.GetInt(json,"friSrc",0) >0;

		if (json.Keys.Contains("planet"))
		{
			Global.islandData.ParseBuildings(json["planet"]);
		}

		EventCenter.Invoke("SelfBeAttacked", json);

		float delay = 0;
		if (defend)
		{
			EventCenter.Invoke("ShieldAttacked");
			delay = 0.5f;
		}

		//是否通缉犯
		bool Wanted = false;
		if(JsonUtils.GetInt (json,"tName",0) == 1)
		{
			Wanted = true;
		}

		HandleType type = HandleType.Attack;

		List<int> list = new List<int> ();
		foreach (JsonData id in JsonUtils.ToArray(JsonUtils.GetJson (json, "petId")))
		{
			list.Add (JsonUtils.ToInt (id));
		}

		// Any other result keeps the Attack type, the same as damage.
		switch (result)
		{
		case "defense":
			type = HandleType.Shield;
			break;
		case "damage":
			type = HandleType.Attack;
			break;
		case "destroy":
			type = HandleType.Destroy;
			break;
		}

		// Each pet entry updates the Pet.datas entry at its own id.
		foreach (JsonData data in JsonUtils.GetArray(json,"pet"))
		{
			Pet.datas[JsonUtils.GetInt (data, "id", 0)].UpdateMpAndTime(data);
		}
		//自己修复
		CoroutineProxy.Start(Pet.RepairSelfIsland(JsonUtils.GetJson (json,"repair")));

		// The id field is 1-based and is passed on as a 0-based building index, e.g. id 1 becomes
		// 0.
		CoroutineProxy.Start(AttackedTips(
		    JsonUtils.GetString(json,"name", string.Empty), Wanted,
		    JsonUtils.GetInt(json,"id",0) - 1, delay,
			type, list, friSrc));
	}

    /// <summary>
    /// Waits the given delay, 0 or 0.5 seconds, then opens the inform popup with the attacker's
    /// name, pet ids, wanted and friend flags, and an amount of 0.
    /// </summary>
    private static IEnumerator AttackedTips(string name, bool isWanted, int buildingIndex, float delay, HandleType type, List<int> list, bool isFriend)
	{
		yield return new WaitForSeconds(delay);

		string building = string.Empty;

		CoroutineProxy.Start(UIInform.Show(type, name, list, isWanted, building, 0, isFriend));
	}
	#endregion
}
