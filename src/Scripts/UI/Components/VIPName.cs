/*
 * Colors a name Text by VIP status and keeps matching decorations in sync: a lazily created status
 * icon, optional head and level backgrounds, and the outline. Awake records the starting color and
 * width before applying the non-VIP look. Each enable trims the name at word breaks until it fits
 * that width. Clicking the icon or the name opens the VIP screen when allowed.
 */
using System.Collections;
using System.Globalization;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class VIPName : MonoBehaviour , IPointerClickHandler {

	private float width; // 宽度阈值
	private Color color; // 默认颜色

	[SerializeField]
	private Image head; // 头像背景图

	[SerializeField]
	private Image level; // 等级背景图

	// 是否可点击跳转开通 VIP
	[SerializeField]
	private bool canClick;

	private Button icon; // 图标按钮

	// 控制图标显示
	[SerializeField]
	private bool isShowIcon = true;

	[SerializeField]
	private float iconScale = 1;

	/// VIP 色
	private static Color _vipColor = new Color(226 / 255f, 6 / 255f, 6 / 255f);
	public static Color vipColor
	{
		get{ return _vipColor; }
	}


	// 设置 VIP 显示
	public void SetVIPStatus(bool isVIP){
		SetVIPStatus (isVIP ? VIPStatus.vip : VIPStatus.notVIP);
	}
	

	public void SetVIPStatus(VIPStatus status){
		// The non-VIP color is the Text color captured in Awake, so Awake must set color before
		// its first call here.
		GetComponent<Text> ().color = (status == VIPStatus.vip ? vipColor : color);
		// init icon
		if (icon == null) {
			// The icon is made once, by cloning the shared VIP asset object and taking its Button;
			// later calls only reconfigure it.
			icon = GameObject.Instantiate (Global.assets.vip.gameObject).GetComponent<Button> ();
			icon.transform.SetParent (transform, false);
			icon.onClick.AddListener (this.OnClick);
			icon.interactable = canClick;
		}
		// 显示 VIP 小标
		icon.gameObject.SetActive (isShowIcon && (status != VIPStatus.notVIP));	
		if (icon.gameObject.activeSelf) {
			Image img = icon.GetComponent<Image> ();
			img.sprite = Global.assets.vip.GetIcon (status);
			img.raycastTarget = canClick && (status != VIPStatus.notVIP);	
			icon.interactable = canClick && (status != VIPStatus.notVIP);
			icon.transform.localScale = iconScale * Vector3.one;
		}
		// set head
		if (head != null) {
			head.sprite = Global.assets.vip.GetHeadBG (status == VIPStatus.vip);
			head.SetNativeSize ();	
		}
		// set level
		if (level != null) {
			level.sprite = Global.assets.vip.GetLvBG (status == VIPStatus.vip);
			level.SetNativeSize ();	
		}

		Outline outline = GetComponent<Outline> ();	
		// 是否 VIP 添加描边
		if (outline != null) {
			// The outline is turned off for VIP names, which use the VIP color, and on for overdue
			// and non-VIP ones.
			outline.enabled = (status != VIPStatus.vip);	
		}

	}


	void Awake(){
		// Width is read here, before ResetWidth (started from OnEnable) narrows sizeDelta, so it
		// keeps the original layout width.
		width = (transform as RectTransform).sizeDelta.x; // 初始化宽度
		color = GetComponent<Text> ().color;
		SetVIPStatus (false);
	}

	void OnClick() {
		AudioPlayer.Play ("UIClick.mp3");
		SendMessageUpwards ("HideOnVIP", SendMessageOptions.DontRequireReceiver); // 点击竞技场需要处理点击后隐藏头顶头像框，以免遮挡弹出界面
		// 打开vip界面
		CoroutineProxy.Start (UIVIP.Show (null, 0.5f));
	}

	void OnEnable () {
		StartCoroutine (ResetWidth ());	
	}

	IEnumerator ResetWidth() {
		Text txt = GetComponent<Text> ();
		txt.text = txt.text.Trim ();
		RectTransform rect = transform as RectTransform;
		// Waits one frame so preferredWidth reflects the trimmed text.
		yield return null;
		if (txt.preferredWidth <= width) {
			rect.sizeDelta = new Vector2 (txt.preferredWidth, rect.sizeDelta.y);
		} else {
			int index = 0;	
			do {
				// Each pass drops the last space and everything after it, e.g. "Red Fox King"
				// becomes "Red Fox" then "Red", waiting a frame before measuring again; a name
				// with no space after its first character leaves the loop still too wide.
				index = txt.text.LastIndexOf (" ",System.StringComparison.Ordinal); 
				// cut text 
				if (index > 0) {
					StringInfo srcNickname = new StringInfo(txt.text);
					// Counting text elements of the prefix keeps surrogate pairs and combining
					// marks whole.
					txt.text = srcNickname.SubstringByTextElements(0, new StringInfo(txt.text.Substring(0, index)).LengthInTextElements);	
					yield return null;	
				} else {
					break;	
				}
			} while(txt.preferredWidth > width);
			// Caps the width at the threshold, since a name that could not be cut may still be
			// wider.
			rect.sizeDelta = new Vector2 (Mathf.Min(txt.preferredWidth,width), rect.sizeDelta.y);
		}
	}

	/// <summary>
	/// Raises the pointer click event.
	/// </summary>
	/// <param name="eventData">Event data.</param>
	public void OnPointerClick (PointerEventData eventData)
	{
		// Checks the current user's stored VIP status, not the status last shown on this label.
		if (!canClick || Global.userData.vipStatus == VIPStatus.notVIP) {
			return;	
		}
		OnClick ();
	}
}
