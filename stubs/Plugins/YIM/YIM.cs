// Stands in for the YouMe IM chat SDK's types (YIM): plain data; nobody is logged in to chat.
namespace YIM
{
	public enum ErrorCode { Success }
	public enum ChatType { Group }

	public class TextMessage
	{
		public ChatType ChatType;
		public string Content;
	}
}
