/// <summary>
/// 大地图地块资源结构
/// </summary>
public class ScenesAssets
{
    /// <summary>
    /// Plain public fields with no validation or defaults beyond zero and null.
    /// </summary>
    public int sceneId;
    public string mapSceneAssetBundle;
    public string mainSceneAssetBundle;
}
