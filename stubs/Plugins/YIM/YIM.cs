// Stands in for the YouMe IM chat SDK's types (YIM): plain data; nobody is logged in to chat.
using System;

namespace YIM
{
	public enum ErrorCode { Success, NotLogin }
	public enum ChatType { Group, PrivateChat }

	public class TextMessage
	{
		public ChatType ChatType;
		public string SenderID;
		public string Content;
	}

	// The chat client: a login (or a room join) answers NotLogin on a later frame, so no message ever arrives; a send fails at once.
	public static class YIMClient
	{
		static ulong mRequestID;

		public static void Login(string userID, Action<ErrorCode> onLogin, Action<TextMessage> onRecvMessage)
		{
			PluginLoop.Later(() => onLogin(ErrorCode.NotLogin));
		}

		public static void JoinChatRoom(string roomID, Action<ErrorCode> onJoin)
		{
			PluginLoop.Later(() => onJoin(ErrorCode.NotLogin));
		}

		public static ErrorCode SendTextMessage(string recvID, ChatType chatType, string text, out ulong requestID)
		{
			requestID = ++mRequestID;
			return ErrorCode.NotLogin;
		}
	}
}
