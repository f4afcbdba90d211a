/// <summary>
/// 填充方式，Color/Texture 之外的值是 Resources/Prefabs/FillCenter/ 下的预设名
/// </summary>
public enum FillCenterType
{
	Color,
	Texture,
}
