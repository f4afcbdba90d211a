/*
 * Writes the controller's invite reward amount into a text label when the component wakes.
 */
using UnityEngine;
using UnityEngine.UI;

public class InviteRewardText : MonoBehaviour
{
    public Text diamondText;
    void Awake()
    {
        diamondText.text = FriendsController.GetInstance().InviteRewardNum.ToString();
    }
}
