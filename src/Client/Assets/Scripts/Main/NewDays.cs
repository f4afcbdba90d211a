/*
 * Counts seconds until the next day boundary in the configured time zone. init records the local
 * start time; that setter also takes the login server time and converts the next boundary into
 * local-clock seconds in timeStampRefresh. UpdateRemainTime recomputes remainTime from it, a
 * coroutine decrements remainTime every second in between, and the "NewDays" event moves the
 * boundary one day forward.
 */
using System.Collections;
using System;
using UnityEngine;


public class NewDays : MonoBehaviour {
	public static long remainTime;
	private static int timeZone;
	private static int days;

	public static void init()
	{
		// long.MaxValue means "unknown" until UpdateRemainTime is called.
		remainTime = long.MaxValue;
		timeZone = Config.TimeZone;
		GameStartLocalTimeStamp = LocalTimeStamp;
		CoroutineProxy.Start(CalculateTime());
		EventCenter.AddListener("NewDays",OnNewDays);
	}

	void OnDestroy(){
		EventCenter.RemoveListener("NewDays",OnNewDays);
	}
    
	public static DateTime ConvertIntDateTime(long stamp)
	{			
		DateTime time=DateTime.MinValue;
		DateTime startTime  = new DateTime(1970, 1, 1);
		
		// Shifts a Unix timestamp by Config.TimeZone hours before converting to a DateTime.
		stamp+=Config.TimeZone*3600;
		time =startTime.AddSeconds(stamp);
		return time;
	}
	
    public static long LocalTimeStamp{
    	get{
			// 621355968000000000 ticks is 1970-01-01; dividing by 10,000,000 ticks per second
			// gives Unix seconds.
			return (DateTime.Now.ToUniversalTime().Ticks -621355968000000000)/10000000;
    	}
    }

	public static long _GameStartTimeStamp = 0;
	public static long GameStartLocalTimeStamp{
		get{
			return _GameStartTimeStamp;
		}
		set{
			// Only the first nonzero value is kept, so the server stamp is captured once.
			if(_GameStartTimeStamp!=0) return;
			_GameStartTimeStamp = value;
			ServerTimeStamp = Global.userData.loginTimeStamp;
		}
	}
	public static long ServerTimeStamp{
		set{
			TimeCanRefresh(value);
		}
	}

	static long timeStampRefresh = 0; 
	static void TimeCanRefresh(long serverStampNow)
	{
			// (server + zone offset) % 86400 is the seconds already past in the local day. For
			// example, 22:00 gives 79200, leaving 7200, which is added to the local clock.
			timeStampRefresh =  86400 - (serverStampNow + timeZone * 3600) % 86400 + LocalTimeStamp;
	}

	public static long UpdateRemainTime(long stamp = 0)
	{  
		// Before init, UpdateRemainTime reports long.MaxValue.
		if(GameStartLocalTimeStamp == 0) return long.MaxValue;
		if(stamp!=0) ServerTimeStamp = stamp;
		remainTime = timeStampRefresh - LocalTimeStamp;
		return remainTime;
	}

	static IEnumerator CalculateTime()
	{
		while (true) {
			remainTime --;
			yield return new WaitForSeconds(1f);
		}
	}
	
	private static void OnNewDays(object obj)
	{
		days ++;
		// Moves the boundary one day later without rereading the server time.
		timeStampRefresh+=86400;
	}
}
