/*
 * Dispatches push registration, system-language lookup and push cleanup by Application.platform to
 * AndroidNative or IOSNative; on any other platform each call does nothing or returns Unknown.
 */
using UnityEngine;

public class NativeInterface
{
    public static void RegisterNotify()
    {
        switch (Application.platform)
        {
            case RuntimePlatform.Android:
                // On the Tencent platform the uid string is the XG account; otherwise
                // AndroidNative ignores it and either registers with GCM or reports its cached id.
                AndroidNative.RegisterNotify(Global.userData.uid.ToString());
                break;
            case RuntimePlatform.IPhonePlayer:
                CoroutineProxy.Start(IOSNative.ReportToken());
                break;
            default:
                break;
        }
    }

    public static SystemLanguage GetSystemLanguage()
    {
        // Only Android can change this, and only to Indonesian.
        SystemLanguage sysLanguage = SystemLanguage.Unknown;
        switch (Application.platform)
        {
            case RuntimePlatform.Android:
                sysLanguage = AndroidNative.GetSystemLanguage();
                break;
            default:
                break;
        }
        return sysLanguage;
    }

    public static void DisposePush()
    {
        switch (Application.platform)
        {
            case RuntimePlatform.Android:
                AndroidNative.DisposePush();
                break;
            default:
                break;
        }
    }

    public static string deviceUniqueIdentifier
    {
        get
        {
            string deviceId = SystemInfo.deviceUniqueIdentifier;
            return deviceId;
        }
    }
}
