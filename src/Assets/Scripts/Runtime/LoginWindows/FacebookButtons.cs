/*
 * Holds the guest and Facebook login buttons, and on destroy it strips all their click listeners
 * and drops both references.
 */
using UnityEngine;
using UnityEngine.UI;

public class FacebookButtons : MonoBehaviour
{
	public Button guestButton;

	public Button facebookButton;

	void OnDestroy()
	{
		guestButton.onClick.RemoveAllListeners();
		facebookButton.onClick.RemoveAllListeners();
		guestButton = null;
		facebookButton = null;
	}
}
