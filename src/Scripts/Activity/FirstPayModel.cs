/*
 * Decides whether the first-pay offer is shown and for how long. A per-user PlayerPrefs string
 * holds "<island> <expiry timestamp>". `needShow` opens a 24-hour (86400 s) window either when
 * building levels first total 20 or more, or when a stored window has expired and the player has
 * reached a higher island. `TimeCount` counts `time` down each second and then broadcasts the
 * offer as done.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class FirstPayModel {
	private bool haveCount = false;
	private int islandId = 0;
	private long timeOutstamp = 0;


	public static bool canShow = false;

    private int _time = 0;
    public static long timeOver = 0;
	public bool needShow{
		get{

			// Players below island 2 never see the offer.
			if (Global.islandData.islandId < 2)
				return false;
			bool haveOut = false;
			if(HaveKey())
			{
				string str = PlayerPrefs.GetString("FirstPay" +Global.userData.uid);
				islandId = int.Parse(str.Substring(0,str.IndexOf(" ")));
				int haveBuy = PlayerPrefs.GetInt("FirstPay" +Global.userData.uid);
				timeOutstamp = long.Parse(str.Substring(str.IndexOf(" ")));
				haveOut = NewDays.LocalTimeStamp > timeOutstamp;
				// `timeOver` is set only on the first evaluation after it is 0. An expired window
				// on a higher island is renewed; otherwise the stored expiry is reused.
				if (timeOver ==0)
				{
					if (haveOut &&(Global.islandData.islandId > islandId))
					{
						haveOut = false;
						timeOver = NewDays.LocalTimeStamp + 86400;
						PlayerPrefs.SetString("FirstPay" +Global.userData.uid, Global.islandData.islandId.ToString()+" "+ timeOver.ToString());
					}
					else    
					{

						timeOver = timeOutstamp;
					}
					if (canShow &&  !haveOut)
					{
						EventCenter.Invoke("ActivitiesUpdate", Utils.Hash("id", "firstPay","done", false, "notice", true , "show","firstPay"));
					}
				}
			}
			else
			{
				// With no stored record, the window starts once building levels sum to at least
				// 20; for example, four buildings at level 5 qualify.
				int buildings = 0;
				foreach(int lv in Global.islandData.buildings){
					buildings += lv;
				}
				if(buildings >= 20){
					timeOver = NewDays.LocalTimeStamp + 86400;
					PlayerPrefs.SetString("FirstPay" +Global.userData.uid, Global.islandData.islandId.ToString()+" "+ timeOver.ToString());
					
					if (canShow &&  !haveOut)
					{
						EventCenter.Invoke("ActivitiesUpdate", Utils.Hash("id", "firstPay","done", false, "notice", true, "show","firstPay"));
					}
				}
				else{
					return false;
				}
			}

			bool result = canShow && !haveOut ;
			return result;
        }
    }
    public int time
    {
        get { return _time; }
        set { _time = value; }
    }

    /// <summary>
    /// Parsing also refreshes the cached island id and expiry. `long.Parse` accepts the leading
    /// space left in the expiry substring.
    /// </summary>
    public bool HaveKey ()
    {
        if (PlayerPrefs.HasKey("FirstPay" + Global.userData.uid))
        {
            string str = PlayerPrefs.GetString("FirstPay" + Global.userData.uid);
            islandId = int.Parse(str.Substring(0, str.IndexOf(" ")));
            int haveBuy = PlayerPrefs.GetInt("FirstPay" + Global.userData.uid);
            timeOutstamp = long.Parse(str.Substring(str.IndexOf(" ")));
            return true;
        }
        return false;
    }

    /// <summary>
    /// Ignores a second start while a countdown is already running with time left.
    /// </summary>
    public IEnumerator TimeCount()
    {
		if (haveCount && time != 0)
			yield break;
		
		haveCount = true;

		// Each pass decrements `time` before waiting, so a start value of 3 waits 2 seconds before
		// the offer is closed.
		while (--time>0) 
		{
			yield return new WaitForSeconds(1);
		}
		if (time <= 1)
		{
			canShow = false;
            EventCenter.Invoke("ActivitiesUpdate", Utils.Hash("id", "firstPay", "done", true, "notice", false));
        }
	}
}
