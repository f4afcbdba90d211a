/*
 * Sets the buy icon to the shop sprite for the running platform: "ios" on iPhone and "android" on
 * Android, while other platforms keep the current sprite. On Tencent the image is turned off, and
 * the image is always resized to its sprite.
 */
using UnityEngine;
using UnityEngine.UI;

//自动选择对应平台的购买按钮图片（IOS或Android）
public class UpdatePayIcon : MonoBehaviour {

    //代表ios Android的Sprite
    private Sprite androidPay;
    private Sprite ios;

    public Image currentIcon;
    
	void Awake () {
        UpdateIcon();
    }

    public void UpdateIcon()
    {
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            currentIcon.sprite = Global.assets.shopAssets.GetSprite("ios");
        }
        else if (Application.platform == RuntimePlatform.Android)
        {
            currentIcon.sprite = Global.assets.shopAssets.GetSprite("android");
        }

        //腾讯版没有充值方法，所以不显示购买按钮，所以这里不用考虑Platoform
        if (Global.platform == Platform.Tencent)
        {
            currentIcon.enabled = false;
        }
        currentIcon.SetNativeSize();
    }
}
