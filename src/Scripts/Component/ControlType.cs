namespace GameUtil {
    /// <summary>
    /// 地图的操作方式
    /// </summary>
    public enum ControlType {
        mouseControl,
        touchControl
    }
}
