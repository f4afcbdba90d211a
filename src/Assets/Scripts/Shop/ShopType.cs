/// <summary>
/// 商品类型，值即服务器下发的 buyType
/// </summary>
public enum ShopType
{
	Money,
	Energy,
	Diamond,
	Wanted,
	FirstPay,
	Prop,
	Package,
}
