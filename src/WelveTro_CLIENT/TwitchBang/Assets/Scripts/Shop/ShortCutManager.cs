/// <summary>
/// 快捷充值的入口（钱或体力不够时）
/// </summary>
public class ShortCutManager
{
    /// <summary>
    /// 需要的金币数，快捷充值按它选商品
    /// </summary>
    public static long quickPayMoeny;

    public static void Show(ShopType type)
    {
        // Only the Money shop gets quickPayMoeny as its amount; other shop types pass 0.
        UIQuickPayment.Show(type, null, type == ShopType.Money ? quickPayMoeny : 0);
    }

    /// <summary>
    /// 转盘奖励播完后，没有体力时打开体力的快捷充值
    /// </summary>
    public static void CheckEnergy()
    {
        // Opens only when energy is 0 or below and userData.guide is 0.
        if (Global.wheelData.energy <= 0 && Global.userData.guide == 0)
        {
            Show(ShopType.Energy);
        }
    }
}
