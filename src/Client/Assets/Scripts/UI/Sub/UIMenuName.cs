/*
 * Shows the player's name badge in the side menu and styles it by VIP status. UpdateStatus is
 * called from UIMenu.UpdateData each time the menu opens. It swaps the VIP icon and head
 * background, recolours the name, then shortens the name word by word until it fits a width
 * budget. That budget is narrower whenever the VIP or overdue icon is showing. OnVIPClick sends a
 * message up the hierarchy to hide the menu, then opens the VIP panel.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Globalization;

public class UIMenuName : MonoBehaviour
{
    /// <summary>
    /// The name Text's starting colour, captured in Awake so the overdue and non-VIP states can
    /// restore it after VIP colouring.
    /// </summary>
    Color nameColor;
    void Awake()
    {
        nameColor = GetComponentInChildren<Text>().color;
    }

    [SerializeField] GameObject vip, pencil;
    [SerializeField] Image headBG;
    [SerializeField] Sprite vipIcon, overdueIcon;
    [SerializeField] Sprite headBGNormal, headBGVIP;

    public void UpdateStatus()
    {
        switch (Global.userData.vipStatus)
        {
            case VIPStatus.vip:
                vip.SetActive(true);
                vip.GetComponent<Image>().sprite = vipIcon;
                headBG.sprite = headBGVIP;
                break;
            case VIPStatus.overdue:
                vip.SetActive(true);
                vip.GetComponent<Image>().sprite = overdueIcon;
                headBG.sprite = headBGNormal;
                break;
            case VIPStatus.notVIP:
                vip.SetActive(false);
                headBG.sprite = headBGNormal;
                break;
        }

        // With no icon the name may use 171 units; with the VIP or overdue icon shown it gets 121.
        float maxWidth = Global.userData.vipStatus == VIPStatus.notVIP ? 
						171 : 121;
        Text nameText = GetComponentInChildren<Text>();
        nameText.text = nameText.text.Trim();
        nameText.color = Global.userData.vipStatus == VIPStatus.vip ? VIPName.vipColor : nameColor;
        LayoutElement elt = GetComponentInChildren<LayoutElement>();

        if (nameText.preferredWidth <= maxWidth)
        {
            elt.preferredWidth = nameText.preferredWidth;
        }
        else
        {
            int index = 0;
            do
            {
                // Each pass drops the last space-separated word, so "Big Blue Fish" becomes "Big
                // Blue" and then "Big" until it fits. A space at position 0 or no space at all
                // stops the loop, leaving one long word that the clamp below limits.
                index = nameText.text.LastIndexOf(" ", System.StringComparison.Ordinal);
                if(index <= 0)
                    break;
                StringInfo info = new StringInfo(nameText.text);
                // Converts the prefix to a count of text elements so the cut never splits a
                // surrogate pair or combining sequence.
                nameText.text = info.SubstringByTextElements(0, new StringInfo(nameText.text.Substring(0, index)).LengthInTextElements);
            } while (nameText.preferredWidth > maxWidth);
            elt.preferredWidth = Mathf.Min(nameText.preferredWidth, maxWidth);
        }
    }

    public void OnVIPClick()
    {
        SendMessageUpwards("HideOnVIP");
        CoroutineProxy.Start(UIVIP.Show(null, Config.MainUITweenDuration));
    }
}
