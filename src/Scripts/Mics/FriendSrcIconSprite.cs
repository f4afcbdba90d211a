/*
 * Supplies the QQ, WeChat and Facebook sprites that FriendSrcIcon chooses between.
 */
using UnityEngine;

/// <summary>
/// 好友来源（平台）图标，Common/FriendSrcIcon预设上的组件，由Global.assets.friendSrcIcon持有
/// </summary>
public class FriendSrcIconSprite : MonoBehaviour {
    public Sprite facebook;
    public Sprite qq;
    public Sprite weixin;
}
