/// <summary>
/// 船标识的颜色
/// </summary>
public enum ShipStatus
{
    blackandwhite,
    colour
}
