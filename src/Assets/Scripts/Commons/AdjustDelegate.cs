/*
 * Sets up Adjust install and event tracking once per process, then turns game events into Adjust
 * events. Start picks an app token and a table of event tokens from the platform, the device and
 * OasisDelegate.isSpam. If no token is chosen, the component removes itself. Otherwise Start
 * instantiates the Adjust prefab, builds the config from that prefab's settings and starts the
 * SDK. The static handlers registered by AddListener, and SetRevenue, look up their token in the
 * shared table. Until Start has filled the table, every lookup fails and nothing is tracked.
 */
using System.Collections.Generic;
using UnityEngine;
using com.adjust.sdk;

public class AdjustDelegate : MonoBehaviour
{
    /// <summary>
    /// Assigned only after the prefab is instantiated, so a non-null value means the SDK was
    /// already set up and any later AddListener instance skips Start's work. Start also reads this
    /// component's inspector fields to build the config.
    /// </summary>
    private static Adjust adjust;

    /// <summary>
    /// Sent as the currency of every revenue event in SetRevenue; callers set it before reporting
    /// revenue.
    /// </summary>
    public static string currency = string.Empty;

    // 为什么需要自已维护个eventToken？
    // 官方的是预定义好的若干个Event和Revenue，对应Editor的结构都是List类型
    // 但是要求传参时，要直接传入eventToken
    // 当然也可以直接传入Adjust event名称，但是等正式发布时，这些名称都会被替换，非常麻烦
    // 因此建立个独立的eventTokens，添加或修改时，在客户端修改一处即可
    static Dictionary<string, string> eventTokens = new Dictionary<string, string>();

    void Start() {
        Log("Start");
        // Returning here keeps the token table and the SDK start from running twice when a second
        // instance exists.
        if (adjust != null) {
            // 表示正常的单例模式，如果不是单例，可以注释掉这一句
            return;
        }

        // Get app tokem
        var appToken = string.Empty;
        // Tokens exist only for the Oasis platform on Android or iPhone. Any other combination
        // leaves appToken empty and eventTokens empty, so the component destroys itself below and
        // every tracking method does nothing.
        if (Global.platform == Platform.Oasis) {
            if (Utils.IsAndroid()) {
                appToken = "ANDROID_ADJUST_APP_TOKEN";
                // The "lv" keys must match the key OnStarChanged builds from the star count. Only
                // the counts 1, 3, 5, 10, 15, 20 and 25 have an entry.
                eventTokens["login"] = "ANDROID_LOGIN_EVENT_TOKEN";
                eventTokens["revenue"] = "ANDROID_REVENUE_EVENT_TOKEN";
                eventTokens["lv1"] = "ANDROID_LV1_EVENT_TOKEN";
                eventTokens["lv3"] = "ANDROID_LV3_EVENT_TOKEN";
                eventTokens["lv5"] = "ANDROID_LV5_EVENT_TOKEN";
                eventTokens["lv10"] = "ANDROID_LV10_EVENT_TOKEN";
                eventTokens["lv15"] = "ANDROID_LV15_EVENT_TOKEN";
                eventTokens["lv20"] = "ANDROID_LV20_EVENT_TOKEN";
                eventTokens["lv25"] = "ANDROID_LV25_EVENT_TOKEN";
            } else if (Utils.IsIPhone()) {
				if(!OasisDelegate.isSpam){
					// 正式环境
					appToken = "IOS_ADJUST_APP_TOKEN";
					eventTokens["login"] = "IOS_LOGIN_EVENT_TOKEN";
					eventTokens["revenue"] = "IOS_REVENUE_EVENT_TOKEN";
					eventTokens["lv1"] = "IOS_LV1_EVENT_TOKEN";
					eventTokens["lv3"] = "IOS_LV3_EVENT_TOKEN";
					eventTokens["lv5"] = "IOS_LV5_EVENT_TOKEN";
					eventTokens["lv10"] = "IOS_LV10_EVENT_TOKEN";
					eventTokens["lv15"] = "IOS_LV15_EVENT_TOKEN";
					eventTokens["lv20"] = "IOS_LV20_EVENT_TOKEN";
					eventTokens["lv25"] = "IOS_LV25_EVENT_TOKEN";						
				}else{
					// 广告环境
					appToken = "IOS_AD_ADJUST_APP_TOKEN";
					eventTokens["login"] = "IOS_AD_LOGIN_EVENT_TOKEN";
					eventTokens["revenue"] = "IOS_AD_REVENUE_EVENT_TOKEN";
					eventTokens["lv1"] = "IOS_AD_LV1_EVENT_TOKEN";
					eventTokens["lv3"] = "IOS_AD_LV3_EVENT_TOKEN";
					eventTokens["lv5"] = "IOS_AD_LV5_EVENT_TOKEN";
					eventTokens["lv10"] = "IOS_AD_LV10_EVENT_TOKEN";
					eventTokens["lv15"] = "IOS_AD_LV15_EVENT_TOKEN";
					eventTokens["lv20"] = "IOS_AD_LV20_EVENT_TOKEN";
					eventTokens["lv25"] = "IOS_AD_LV25_EVENT_TOKEN";
				}
            }
        }

        // Destroy(this) removes only this component, not its GameObject. Because adjust stays
        // null, another instance would try again.
        if (string.IsNullOrEmpty(appToken)) {
            Destroy(this);
            return;
        }

        // 初使化Adjust
        // Create gameobject and component
        var gameObject = Resources.Load<GameObject>("Prefabs/Common/Adjust");
        var gameObjectInstantiate = GameObject.Instantiate(gameObject);
        // The same "Adjust" name is passed with the success and failure delegates below, so the
        // two must stay in step.
        gameObjectInstantiate.name = "Adjust";
        adjust = gameObjectInstantiate.GetComponent<Adjust>();

        // Mandatory - set your app token. This is mandatory.
        // Mandatory - set your environment (either sandbox for testing or production for live builds).
        var logLevel = Debug.enabled ? AdjustLogLevel.Verbose : AdjustLogLevel.Warn;
        var environment = Debug.enabled ? AdjustEnvironment.Sandbox : AdjustEnvironment.Production;
        AdjustConfig adjustConfig;
        if (logLevel != AdjustLogLevel.Suppress) {
            adjustConfig = new AdjustConfig(appToken, environment);
        } else {
            // Please refer to the SDK 4.12.1 or higher
            adjustConfig = new AdjustConfig(appToken, environment, true);
        }

        // Change the log level.
        adjustConfig.setLogLevel(logLevel);

        // The background-sending, buffering and deferred-deeplink settings all come from the
        // instantiated prefab's Adjust component, not from code.
        adjustConfig.setSendInBackground(adjust.sendInBackground);

        // Enable event buffering.
        // If set, event tracking requests will not be sent immediately to the backend.
        // Instead, they will be stored and sent in one batch every minute.
        // Sending events in a batch can help save bandwidth.
        // If not set, default value will be used.
        adjustConfig.setEventBufferingEnabled(adjust.eventBuffering);

        adjustConfig.setLaunchDeferredDeeplink(adjust.launchDeferredDeeplink);

        // Create event success/failure delegates
        // The success and failure delegates only get called as the result of calling
        // trackEvent on an AdjustEvent object.
        adjustConfig.setEventSuccessDelegate(EventSuccessCallback, "Adjust");
        adjustConfig.setEventFailureDelegate(EventFailureCallback, "Adjust");

        // Events passed to Adjust.trackEvent are only sent once this call has run.
        Adjust.start(adjustConfig);

        Log("Started");
    }

    /// <summary>
    /// Called by the SDK after a tracked event is accepted. Each field is logged only when it is
    /// present.
    /// </summary>
    private void EventSuccessCallback(AdjustEventSuccess eventSuccessData)
    {
        Log("Event tracked successfully!");

        if (eventSuccessData.Message != null)
        {
            Log("Message: " + eventSuccessData.Message);
        }

        if (eventSuccessData.Timestamp != null)
        {
            Log("Timestamp: " + eventSuccessData.Timestamp);
        }

        if (eventSuccessData.Adid != null)
        {
            Log("Adid: " + eventSuccessData.Adid);
        }

        if (eventSuccessData.EventToken != null)
        {
            Log("EventToken: " + eventSuccessData.EventToken);
        }

        if (eventSuccessData != null && ((Dictionary<string, object>)eventSuccessData.JsonResponse) != null)
        {
            Log("JsonResponse: " + eventSuccessData.GetJsonResponse());
        }
    }

    private void EventFailureCallback(AdjustEventFailure eventFailureData)
    {
        Log("Event tracking failed!");

        if (eventFailureData.Message != null)
        {
            Log("Message: " + eventFailureData.Message);
        }

        if (eventFailureData.Timestamp != null)
        {
            Log("Timestamp: " + eventFailureData.Timestamp);
        }

        if (eventFailureData.Adid != null)
        {
            Log("Adid: " + eventFailureData.Adid);
        }

        if (eventFailureData.EventToken != null)
        {
            Log("EventToken: " + eventFailureData.EventToken);
        }

        // WillRetry is a plain bool, so it is logged without a null check.
        Log("WillRetry: " + eventFailureData.WillRetry.ToString());

        if (eventFailureData != null && ((Dictionary<string, object>)eventFailureData.JsonResponse) != null)
        {
            Log("JsonResponse: " + eventFailureData.GetJsonResponse());
        }
    }

    /// <summary>
    /// Must be called by other code; the handlers are static and rely on the token table filled by
    /// Start.
    /// </summary>
    public static void AddListener() {
        EventCenter.AddListener("GameStart", OnGameStart);
        EventCenter.AddListener("StarChanged", OnStarChanged);
    }

    private static void OnGameStart(object args) {
        string eventToken = string.Empty;
        // The event args are ignored; a login event is sent only when a "login" token was
        // configured.
        if (eventTokens.TryGetValue("login", out eventToken)) {
            AdjustEvent adjustEvent = new AdjustEvent(eventToken);
            Adjust.trackEvent(adjustEvent);
            Log(string.Format("Track Star. {0} {1}", eventToken, Global.userData.uid));
        }
    }

    private static void OnStarChanged(object args) {
        string eventToken = string.Empty;
        // The key is "lv" plus the current star count. For example, 5 stars gives "lv5" and is
        // tracked, while 4 stars gives "lv4", which has no entry, so nothing is sent.
        if (eventTokens.TryGetValue("lv" + Global.userData.stars, out eventToken)) {
            AdjustEvent adjustEvent = new AdjustEvent(eventToken);
            Adjust.trackEvent(adjustEvent);
            Log(string.Format("Track Star. {0} {1}", eventToken, Global.userData.stars));
        }
    }

    public static void SetRevenue(double amount) {
        string eventToken = string.Empty;
        if (eventTokens.TryGetValue("revenue", out eventToken)) {
            AdjustEvent adjustEvent = new AdjustEvent(eventToken);
            // Attaches the amount together with the static currency field to this one event.
            adjustEvent.setRevenue(amount, currency);
            Adjust.trackEvent(adjustEvent);
            Log(string.Format("Track Revenue. {0} {1} {2}", eventToken, amount, currency));
        }
    }

    private static void Log(string message){
        // Every message is prefixed with "[AdjustDelegate]" so these logs can be filtered.
        Debug.Log(string.Format("[{0}] {1}", "AdjustDelegate", message));
    }

    private static void LogError(string message){
        Debug.LogError(string.Format("[{0}] {1}", "AdjustDelegate", message));
    }
}
