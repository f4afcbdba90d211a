// 商品的促销标记，值即服务器下发的 flag（0..2），文字为 UI.shop.flag{值}
public enum saleType
{
	none,
	hot,
	special,
}
