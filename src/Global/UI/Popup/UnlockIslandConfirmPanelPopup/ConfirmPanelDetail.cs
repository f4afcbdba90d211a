/*
 * Fills one detail row with a sprite at native size and a message; Awake finds the "icon" and
 * "content" children, so Awake must run before Init.
 */
using UnityEngine;
using UnityEngine.UI;

public class ConfirmPanelDetail : MonoBehaviour {
    private Image icon;
    private Text content;

    private void Awake() {
        icon = transform.FindChild("icon").GetComponent<Image>();
        content = transform.FindChild("content").GetComponent<Text>();
    }
	
    public void Init(Sprite sprite,string msg) {
        icon.sprite = sprite;
        icon.SetNativeSize();
        content.text = msg;
    }
}
