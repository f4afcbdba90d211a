/// <summary>
/// 新手引导数据guideInfo的下标（第N步引导的数据在N-1处）
/// </summary>
public enum NewbieGuideType
{
    GuideCashKing = GuideStep.Steal - 1
}
