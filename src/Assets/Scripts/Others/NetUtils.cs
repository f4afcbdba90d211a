/*
 * Helpers for outgoing web requests. They stamp a form with the current user data's session fields
 * and the current language, prefix relative CGI paths, and show a random bad-network tip.
 */
using System;
using UnityEngine;
using LitJson;

public class NetUtils {
	public static WWWForm AddDefaultFields(WWWForm www = null)
	{
		if (www == null) {
			www = new WWWForm ();
		}

	    if (Global.userData != null)
        {
            www.AddField("_mtkey", Global.userData.mtkey);
            www.AddField("_skey", Global.userData.skey);
            www.AddField("_uid", Global.userData.uid);
            www.AddField("_version", Global.userData.version);
            www.AddField("_device", Global.userData.device);
			www.AddField("_channel", Global.userData.channel);
        }
        // The language field is added even when there is no user data.
        www.AddField("language", SupportedLanguages.ServerMap[Language.CurrentLanguage]);
        return www;
	}

    public static string AddCGIBaseURL(string url)
    {
        if (Global.userData != null)
        {
            // Without user data the path is returned unchanged.
            url = Global.CgiBaseUrl + url;
        }
        return url;
    }

    public static void BadNetwork()
    {
        // Random.Range with int bounds excludes the upper bound, so the key suffix is 0, 1 or 2.
        TopTip.Show(Language.GetText("Common.badNetworks" + UnityEngine.Random.Range(0, 3).ToString()));
    }
}
