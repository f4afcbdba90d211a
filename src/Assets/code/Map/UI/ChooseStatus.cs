/// <summary>
/// 船只购买的状态
/// </summary>
public enum ChooseStatus
{
    //已经完成
    gou,
    //可以购买
    canBuy,
    //金币不够
    canNotBuy,
    //等级不够
    lackOfLevel,
    //免费
    freeBuy
}
