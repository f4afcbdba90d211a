// Stands in for Tencent's MSDK (QQ/WeChat sign-in, shares, game-friend messages, in-app browser): nobody is signed in; a login answers cancelled, a share or message answers false, on a later frame.
using System;

namespace MSDK
{
	public enum EPlatform { QQ, WeiXin }

	public class LoginRet
	{
		public bool cancelled;
		public string openId;
		public string accessToken;
		public string payToken;
		public string pf;
		public string pfKey;
	}

	public static class WGPlatform
	{
		public static void Login(EPlatform platform, Action<LoginRet> callback)
		{
			PluginLoop.Later(() => callback(new LoginRet { cancelled = true }));
		}

		public static void SendToFriend(EPlatform platform, string openId, string title, string desc, string mediaTag, Action<bool> callback)
		{
			Answer(callback);
		}

		public static void Share(EPlatform platform, string title, string desc, string url, Action<bool> callback)
		{
			Answer(callback);
		}

		public static void SharePhoto(EPlatform platform, string imageUrl, Action<bool> callback)
		{
			Answer(callback);
		}

		public static void OpenUrl(string url) { }

		static void Answer(Action<bool> callback)
		{
			PluginLoop.Later(() => { if (callback != null) callback(false); });
		}
	}
}
