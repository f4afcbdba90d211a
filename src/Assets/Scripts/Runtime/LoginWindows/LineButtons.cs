/*
 * Holds the guestButton and lineButton and removes all their click listeners on destroy.
 */
using UnityEngine;
using UnityEngine.UI;

public class LineButtons : MonoBehaviour
{
	public Button guestButton;

	public Button lineButton;

	void OnDestroy()
	{
		guestButton.onClick.RemoveAllListeners();
		lineButton.onClick.RemoveAllListeners();
	}
}
