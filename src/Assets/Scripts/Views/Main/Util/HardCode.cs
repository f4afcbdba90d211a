/// <summary>
/// 调试用的硬编码开关，发布版本全部保持服务器/正常逻辑
/// </summary>
public static class HardCode
{
	/// <summary>
	/// 编辑器中在腾讯渠道用游客登录
	/// </summary>
	public static bool Editor_UseGuestOnTencent()
	{
		return false;
	}

	/// <summary>
	/// 自己所在的岛屿，返回服务器的值
	/// </summary>
	public static int SelfIslandId(int serverValue)
	{
		return serverValue;
	}

	public static bool ShowNoticeBoard()
	{
		return true;
	}

	/// <summary>
	/// 攻击时的防御结果，不改动服务器的结果
	/// </summary>
	public static void Shield(ref bool defend, ref bool isTurtleDefend)
	{
	}
}
