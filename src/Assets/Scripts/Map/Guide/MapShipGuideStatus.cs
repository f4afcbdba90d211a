/// <summary>
/// 大地图新手引导的步骤。
/// </summary>
public enum MapShipGuideStatus
{
    /// <summary>
    /// Hide is 0, the default, and Destroy, 6, is the last step.
    /// </summary>
    Hide,
    UIMenu,
    ToMap,
    SeaArea,
    UIShip,
    FishCollect,
    Destroy
}
