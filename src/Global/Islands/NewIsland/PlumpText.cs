using UnityEngine.UI;

/// <summary>
/// 加粗描边效果的文字（寻岛标题、奖励数字）
/// </summary>
public class PlumpText : Text
{
}
