/*
 * Scales the attached object uniformly once at startup so a background still fills screens that
 * are taller or wider than the supported aspect range.
 */
using UnityEngine;

/// <summary>
/// Adaptive：登录背景缩放以适应不同格式的屏幕.
/// iPhone4S作为参考格式 - 4:3
/// </summary>
public class AdaptiveLoginBackground : MonoBehaviour
{
    void Awake()
    {
        Adaptive();
    }

    void Adaptive()
    {
        Vector3 s = Vector3.one;
        Vector2 resolution = ScreenAdaptive.GetResolution();
        // Ratios between 4:3 and 16:9 keep scale 1. For example, 1080×2340 gives 2.17 / 1.78 ≈
        // 1.22, and a square 1:1 screen gives 1.33.
        if (resolution.y / resolution.x > 16 / 9f)
        {
            s = Vector3.one * (resolution.y / resolution.x / (16 / 9f));
        }
        if (resolution.y / resolution.x < 4 / 3f)
        {
            s = Vector3.one * ((4 / 3f) / (resolution.y / resolution.x));
        }
        transform.localScale = s;
    }
}
