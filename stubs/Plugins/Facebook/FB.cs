// Stands in for the Facebook Unity SDK (Facebook.Unity): a sign-in service nobody is signed in to; answers come on a later frame.
using System;
using System.Collections.Generic;

namespace Facebook.Unity
{
	public delegate void InitDelegate();
	public delegate void HideUnityDelegate(bool isUnityShown);
	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public enum HttpMethod { GET }

	public interface IResult
	{
		string Error { get; }
		string RawResult { get; }
		bool Cancelled { get; }
	}
	public interface ILoginResult : IResult { }
	public interface IGraphResult : IResult { }
	public interface IShareResult : IResult { }
	public interface IAppRequestResult : IResult
	{
		IEnumerable<string> To { get; }
		string RequestID { get; }
	}

	class Result : ILoginResult, IGraphResult, IShareResult, IAppRequestResult
	{
		public string Error { get; set; }
		public string RawResult { get; set; }
		public bool Cancelled { get; set; }
		public IEnumerable<string> To { get { return null; } }
		public string RequestID { get { return null; } }
	}

	public class AccessToken
	{
		/// <summary>
		/// Always null in this stub, while the SDK gives the token of the signed-in user.
		/// </summary>
		public static AccessToken CurrentAccessToken { get { return null; } }
		public string TokenString { get { return null; } }
	}

	public static class FB
	{
		const string NotLoggedIn = "Not logged in";

		public static bool IsInitialized { get; private set; }
		/// <summary>
		/// Always false here, while the SDK reports true once a login has succeeded.
		/// </summary>
		public static bool IsLoggedIn { get { return false; } }

		public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity, string authResponse)
		{
			PluginLoop.Later(() => { IsInitialized = true; if (onInitComplete != null) onInitComplete(); });
		}

		public static void ActivateApp() { }
		public static void LogOut() { }

		public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			// Permissions are ignored and no dialog appears, while the SDK opens a login prompt.
			Answer(callback, new Result { Cancelled = true, RawResult = "{\"cancelled\":true}" });
		}

		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback)
		{
			Answer(callback, new Result { Error = NotLoggedIn });
		}

		public static void FeedShare(string toId, Uri link, string linkName, string linkCaption, string linkDescription, Uri picture, FacebookDelegate<IShareResult> callback)
		{
			Answer(callback, new Result { Error = NotLoggedIn });
		}

		public static void ShareLink(Uri contentURL, string contentTitle, string contentDescription, Uri photoURL, FacebookDelegate<IShareResult> callback)
		{
			Answer(callback, new Result { Error = NotLoggedIn });
		}

		public static void AppRequest(string message, IEnumerable<string> to, string title, string data, FacebookDelegate<IAppRequestResult> callback)
		{
			Answer(callback, new Result { Error = NotLoggedIn });
		}

		static void Answer<T>(FacebookDelegate<T> callback, Result result) where T : class, IResult
		{
			PluginLoop.Later(() => { if (callback != null) callback(result as T); });
		}
	}
}
