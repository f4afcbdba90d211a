/*
 * Shows the sprite for the player's platform, checking QQ first, then WeChat, and falling back to
 * Facebook.
 */
using UnityEngine;
using UnityEngine.UI;

// 平台好友的来源图标：Facebook、QQ或微信，与玩家的登录方式相同
public class FriendSrcIcon : MonoBehaviour {

	public void SetIcon () {
		FriendSrcIconSprite sprites = Global.assets.friendSrcIcon;
		GetComponent<Image>().sprite = Global.isQQ ? sprites.qq : (Global.isWeiXin ? sprites.weixin : sprites.facebook);
	}
}
