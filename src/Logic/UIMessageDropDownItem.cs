/*
 * Holds editor-assigned references to a dropdown row's head image and sub-message text.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIMessageDropDownItem : MonoBehaviour
{
	public Image Head;

	public Text subMsg;
}
