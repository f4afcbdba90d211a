// 钻石档位在商店里显示还是隐藏（隐藏的是 other 列表中以钻石购买的档位）
public enum propShowType
{
	show,
	hiden,
}
