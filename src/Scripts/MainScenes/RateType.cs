/// <summary>
/// 评分界面的类型
/// </summary>
public enum RateType
{
    Rate
}
