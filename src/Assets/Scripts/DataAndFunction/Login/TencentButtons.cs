/*
 * Holds the QQ and WX buttons and removes their click listeners on destroy.
 */
using UnityEngine;
using UnityEngine.UI;

public class TencentButtons : MonoBehaviour
{
	public Button QQButton;

	public Button WXButton;

	private void OnDestroy()
	{
		QQButton.onClick.RemoveAllListeners();
		WXButton.onClick.RemoveAllListeners();
	}
}
