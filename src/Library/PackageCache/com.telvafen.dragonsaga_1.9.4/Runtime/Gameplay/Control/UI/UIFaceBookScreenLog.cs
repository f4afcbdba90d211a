// 连接Facebook的界面
public class UIFaceBookScreenLog
{
	// 从哪里发起的绑定（BindAccount事件的参数）
	public enum BindType
	{
		/// <summary>
		/// Sole member, so its underlying value is 0.
		/// </summary>
		TopMain
	}
}
