/*
 * Wraps the Facebook Unity SDK for initialization, login with profile fetch, sharing, app requests
 * and signing form data with the profile. All state is static. Start keeps calling FB.Init with
 * growing delays until the SDK reports it is initialized. Login stores one success and one fail
 * callback. It then runs LoginInternal at once, or defers it through initCallback until
 * OnInitComplete. LoginInternal shows the permission dialog or goes straight to the /me Graph
 * query. That query's result fills userData before the success callback fires. Any failure logs
 * out and fires the fail callback. Both login callbacks are cleared after either fires, and
 * OnLogout resets all of this state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Facebook.Unity;

/// <summary>
/// 计划是取消OasisDelegate，把与Facebook平台相关的逻辑放到本类中
/// </summary>
public class FacebookDelegate : MonoBehaviour {
    // 外部读取的一些数据，方便在其它地方直接读取
    public static FacebookUserData userData = new FacebookUserData();

    /// <summary>
    /// Only one pending login or share is held at a time. A new Login or Share overwrites callbacks
    /// that have not fired yet.
    /// </summary>
    static UnityEngine.Events.UnityAction successCallback = null;
    static UnityEngine.Events.UnityAction<bool, string> failCallback = null;
    static UnityEngine.Events.UnityAction initCallback = null;
    static UnityEngine.Events.UnityAction shareCallback = null;

    /// <summary>
    /// Kept after it is invoked, so it stays registered until the next AppRequest replaces it.
    /// </summary>
    static AppRequestCallback appRequestCallback = null;

    /// <summary>
    /// Holds the Time.time of the last Login call. It is set back to 0 once the profile query
    /// answers or the login fails.
    /// </summary>
    static float loginTime = 0;

    #region Private

    /// <summary>
    /// Each pass calls FB.Init again if the SDK is still not initialized. The waits grow from 1s to
    /// 1.5s, 2.25s, 3.375s and so on, capped at 15s.
    /// </summary>
    IEnumerator Start() {
        var retryDelay = 1f;
        while (!FB.IsInitialized) {
            Log(string.Format("FB init. time: {0}", Time.time));
            // 官方示例是在Awake中调用的
            // https://developers.facebook.com/docs/unity/examples#login
            FB.Init(delegate () {
                OnInitComplete();
            }, delegate (bool isUnityShown) {
                OnHideUnity(isUnityShown);
            }, null);

            yield return new WaitForSeconds(retryDelay);
            retryDelay = Mathf.Min(retryDelay * 1.5f, 15f);
        }
    }

    private void OnApplicationPause(bool pause) {
        // Reports an app activation on resume, but only once the SDK is initialized.
        if (!pause && FB.IsInitialized) {
            FB.ActivateApp();
        }
    }

    // 供Oasis退出时调用，清除所有回调
    public void OnLogout() {
        // Resets the login state and all four callbacks, and replaces userData with a new
        // instance. It does not call FB.LogOut itself.
        loginTime = 0;
        successCallback = null;
        failCallback = null;
        initCallback = null;
        shareCallback = null;
        userData = new FacebookUserData();
    }

    #region FB
    /// <summary>
    /// 当sdk初使化完成后会调用Start方法中的回调，进而调用LoginInternal方法
    /// 如果sdk已完成初使化，会直接调用LoginInternal方法
    /// </summary>
    /// <param name="success"></param>
    /// <param name="fail"></param>
    public static void Login(UnityEngine.Events.UnityAction success, UnityEngine.Events.UnityAction<bool, string> fail) {
        successCallback = success;
        failCallback = fail;

        // Overwrites any earlier pending callbacks before choosing between an immediate and a
        // deferred login.
        loginTime = Time.time;

        if (FB.IsInitialized) {
            LoginInternal();
        } else {
            // Picked up and cleared by OnInitComplete, so at most one deferred login runs per
            // initialization.
            initCallback = LoginInternal;
        }
    }

    public static void Logout() {
        FB.LogOut();
    }
    #endregion

    /// <summary>
    /// Facebook的sdk初使化完成后的回调
    /// </summary>
    private static void OnInitComplete() {
        // Activation is reported first, then any login that was waiting for initialization runs.
        FB.ActivateApp();

        if (initCallback != null) {
            initCallback();
            initCallback = null;
        }
        Log("OnInitComplete.");
    }

    private static void OnHideUnity(bool isUnityShown) {
        Log("FB OnHideUnity. isUnityShown:" + isUnityShown);
    }

    /// <summary>
    /// 当Facebook账号在手机中已登录时的回调，接上文LoginCallback
    /// 获取Facebook账号的相关信息
    /// </summary>
    private static void OnLoginSuccess() {
        // Requests the profile fields that userData.Parse reads and that AddFields later sends.
        string query = "/me?fields=name,first_name,gender,email,id";
        FB.API(query, HttpMethod.GET, GetUserDataCallback);
    }

    private static void GetUserDataCallback(IGraphResult result) {
        Log("Get user data callback. " + result.RawResult);
        // 获取成功，清除这个计数
        loginTime = 0;
        if (string.IsNullOrEmpty(result.Error)) {
            // When no success callback is pending, the result is neither parsed nor reported,
            // although loginTime is still reset.
            if (successCallback != null) {
                userData.Parse(result.RawResult);
                // 这个回调会在Pipeline.cs的Start中被赋值
                // 本来只有取得Facebook的个人信息后才会触发登录
                // 现在看来可以不必等这么久才触发下一步
                // 但是如果直接取完数据后，触发下一步的登录
                // 可能因为数据未取得，出现错误
                successCallback();
                // Clearing both callbacks makes each login report exactly once, whichever path
                // fires.
                successCallback = null;
                failCallback = null;
            }
        } else {
            // A Graph error is reported as a non-cancelled failure carrying the error text.
            OnLoginFail(false, result.Error);
        }
    }

    private static void OnLoginFail(bool cancelled, string error) {
        // Logging out first means the next Login starts unauthenticated and shows the permission
        // dialog again.
        FB.LogOut();

        // 取到错误后，清除这个计数
        loginTime = 0;
        // 上一层外理失败时会清空回调，不再重复登录
        // 但是每次调用LogOut都会触发一次
        if (failCallback != null) {
            failCallback(cancelled, error);
            successCallback = null;
            failCallback = null;
        }
    }

    /// <summary>
    /// Facebook的sdk完成初使化后调用
    /// </summary>
    private static void LoginInternal() {
        // An existing session skips the dialog and goes straight to the profile query.
        if (!FB.IsLoggedIn) {
            var permissions = new List<string>()
            {
                "public_profile",
                "email",
                "user_friends"
            };

            // 官方示例调用这个方法，若手机中已登录，则不显示认证页，直接进入回调
            // 官方示例似写错了，当调用/me?fields=name,email,picture时
            // user_friends也提示无权限，但是只有/me时，却与下面的参数无关
            FB.LogInWithReadPermissions(permissions, LoginCallback);
        } else {
            OnLoginSuccess();
        }
    }

    /// <summary>
    /// Facebook账号在手机中未登录时的回调
    /// </summary>
    /// <param name="result"></param>
    private static void LoginCallback(ILoginResult result) {
        Log(result.RawResult);
        // Success is judged by FB.IsLoggedIn rather than by the result fields; result.Cancelled
        // and result.Error are only passed on for failures.
        if (FB.IsLoggedIn) {
            OnLoginSuccess();
        } else {
            OnLoginFail(result.Cancelled, result.Error);
        }
    }
    #endregion

    /// <summary>
    /// Share
    /// </summary>
    /// <param name="type"></param>
    /// <param name="callback"></param>
    /// <param name="hash"></param>
    public static void Share(string type, UnityEngine.Events.UnityAction callback, Hashtable hash = null) {
        // Stored for ShareCallback and not cleared after use.
        shareCallback = callback;

        // Parse
        string caption = Language.GetText(string.Format("Feed.{0}.caption", type));
        string picture = Language.GetText(string.Format("Feed.{0}.picture", type));
        string description = Language.GetText(string.Format("Feed.{0}.description", type));
        string linkName = Language.GetText(string.Format("Feed.{0}.linkName", type));
        string platformUid = string.Empty;
        if (hash != null && hash.ContainsKey("platformUid") && hash["platformUid"] != null) {
            platformUid = (string)hash["platformUid"];
            // An empty uid or "0" counts as no target friend.
            if (string.IsNullOrEmpty(platformUid) || platformUid == "0") {
                platformUid = string.Empty;
            }
        }

        // Replace
        if (hash != null) {
            // Placeholders are filled from the hash only in the description and the link name; the
            // caption and the picture name are used as they are.
            description = StringTemplate.Parse(description, hash);
            linkName = StringTemplate.Parse(linkName, hash);
        }

        // Share
        if (!string.IsNullOrEmpty(platformUid)) {
            // With a target friend, the feed post goes to that uid. Otherwise a plain link share
            // is used. Both build the picture URL as CdnUrl + "img/" + feedTag + picture.
            FB.FeedShare(
                toId: platformUid,
                link: new System.Uri(Global.FeedUrl),
                linkName: linkName,
                linkCaption: caption,
                linkDescription: description,
                picture: new System.Uri(Global.CdnUrl + "img/" + Global.userData.feedTag + picture),
                callback: ShareCallback
            );
        } else {
            FB.ShareLink(
                contentURL: new System.Uri(Global.FeedUrl),
                contentTitle: caption,
                contentDescription: description,
                photoURL: new System.Uri(Global.CdnUrl + "img/" + Global.userData.feedTag + picture),
                callback: ShareCallback
            );
        }

        // 转菊花
        Global.loadingActive = true;
    }

    /// <summary>
    /// ShareCallback
    /// </summary>
    /// <param name="result"></param>
    private static void ShareCallback(IShareResult result)
    {
        // 取消菊花
        Global.loadingActive = false;

        // A cancelled share shows no tip and raises no event. The share callback below still runs
        // for cancel, success and failure alike.
        if (result.Cancelled) {
            // 被取消
        } else if (string.IsNullOrEmpty(result.Error)) {
            // 分享成功
            TopTip.Show(Language.GetText("Feed.success"));
            EventCenter.Invoke("FBShare", "success");
        } else {
            // 分享失败
            TopTip.Show(Language.GetText("Feed.false"));
            EventCenter.Invoke("FBShare", "fail");
        }

        // 都发出cb
        if (shareCallback != null) {
            shareCallback();
        }
    }

    /// <summary>
    /// 对一些发往cdn服务器的请求，附加一些来自Facebook的参数
    /// </summary>
    /// <param name="form"></param>
    public static void AddFields(WWWForm form) {
        // Nothing is added unless the parsed profile is valid.
        if (userData.valid) {
            form.AddField("siteuid", userData.uid);
            form.AddField("name", userData.nick);
            form.AddField("gender", userData.gender);
            form.AddField("email", userData.email);
            // The signature is the MD5 of uid, nick, gender and Config.UserDataKey joined by "|",
            // for example "1|A|male|" followed by the key. The email is sent but not covered by
            // the signature.
            string sig = Utils.StringToMD5(string.Format("{0}|{1}|{2}|{3}",
                userData.uid,
                userData.nick,
                userData.gender,
                Config.UserDataKey
            ));
            form.AddField("sig", sig);
        }
    }

    public static void AppRequest(FBRequestType type, IEnumerable<string> to, AppRequestCallback callback) {
        appRequestCallback = callback;
        string message = string.Empty;
        string title = string.Empty;
        // A type not handled here leaves message and title empty. The sender's uid always travels
        // as the request data.
        switch (type) {
        case FBRequestType.Invite:
            message = Language.GetText("UI.friends.invite.msg");
            title = Language.GetText("UI.friends.invite.title");
            break;
        case FBRequestType.Nudge:
            message = Language.GetText("UI.friends.nudge.msg");
            title = Language.GetText("UI.friends.nudge.title");
            break;
        case FBRequestType.Recall:
            message = Language.GetText("UI.friends.recall.msg");
            title = Language.GetText("UI.friends.recall.title");
            break;
        case FBRequestType.SendSpins:
            message = Language.GetText("Feed.SpinSent.linkName");
            title = Language.GetText("Feed.SpinSent.caption");
            break;
        }
        FB.AppRequest(message: message, to: to, title: title, data: Global.userData.uid.ToString(), callback: OnAppRequestCallback);
    }

    private static void OnAppRequestCallback(IAppRequestResult result) {
        // raw is empty on an error or a cancel. The caller's callback is still invoked with the
        // recipients and the request id.
        string raw = (string.IsNullOrEmpty(result.Error) && !result.Cancelled)
            ? result.RawResult
            : string.Empty;
        if (!string.IsNullOrEmpty(result.Error)) {
            LogError(result.Error);
        } else {
            Log(raw);
        }

        if (appRequestCallback != null) {
            appRequestCallback(raw, result.To, result.RequestID);
        }
    }

    private static void Log(string message) {
        Debug.Log(string.Format("[{0}] {1}", "FacebookDelegate", message));
    }

    private static void LogError(string message) {
        Debug.LogError(string.Format("[{0}] {1}", "FacebookDelegate", message));
    }

    public static string AccessToken{
        get{
            // Reads the token string of the session created by a successful login.
            return Facebook.Unity.AccessToken.CurrentAccessToken.TokenString;
        }
    }
}
