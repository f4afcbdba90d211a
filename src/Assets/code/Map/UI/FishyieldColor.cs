/// <summary>
/// 渔获量的颜色
/// </summary>
public enum FishyieldColor
{
    buying,
    bought
}
