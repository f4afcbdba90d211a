// 召回奖励宝箱的状态，依次对应服务器的 0、1、2
public enum RecallGiftBoxStatus
{
    /// <summary>
    /// Members take 0, 1 and 2 from their order, so reordering them breaks the server mapping.
    /// </summary>
    CannotGet,
    CanGet,
    Got
}
