/// <summary>
/// 发行平台（包的渠道），ToString() 用作配置路径。Facebook 的值 1 同时是 "BindAccount" 事件的参数
/// </summary>
public enum Platform
{
	Oasis,
	Facebook,
	Tencent,
	Aladin,
	Funplus,
	TalviTec,
	OneStore,
	Ixnelix,
	Brarolia,
}
