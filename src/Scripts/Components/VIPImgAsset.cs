/*
 * Holds the head-frame, level-background and status-icon sprites and picks one by VIP flag or
 * status. GetIcon returns null for any status other than vip and overdue.
 */
using UnityEngine;
using UnityEngine.UI;

/// 头像、等级背景图及VIP图标
public class VIPImgAsset : MonoBehaviour {

    public Sprite vip;
    public Sprite normal;
    public Sprite lvVIP;
    public Sprite lvNormal;
    public Sprite vipIcon;
    public Sprite overdueIcon;

    public Sprite GetHeadBG(bool isVIP) {
        return isVIP ? vip : normal;
    }

    public Sprite GetLvBG(bool isVIP) {
        return isVIP ? lvVIP : lvNormal;
    }

    public Sprite GetIcon(VIPStatus status) {
        switch (status) {
            case VIPStatus.vip:
                return vipIcon;
            case VIPStatus.overdue:
                return overdueIcon;
            default:
                return null;
        }
    }

    /// <summary>
    /// Resizes its own Image to the sprite's native size, so the object needs an Image component.
    /// </summary>
    void Awake() {
        GetComponent<Image>().SetNativeSize();
    }
}
