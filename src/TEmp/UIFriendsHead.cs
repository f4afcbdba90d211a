/*
 * Switches the header between a Facebook title and a spins title, keeping exactly one of the two
 * active.
 */
using UnityEngine;

public class UIFriendsHead : MonoBehaviour {
    public GameObject TitleFb;
    public GameObject TitleSpins;

    public void ShowFB()
    {
        TitleFb.SetActive(true);
        TitleSpins.SetActive(false);
    }

    public void ShowSpins()
    {
        TitleFb.SetActive(false);
        TitleSpins.SetActive(true);
    }
}
