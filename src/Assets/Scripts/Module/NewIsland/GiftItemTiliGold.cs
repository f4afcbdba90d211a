/*
 * Gives this gift item an OnAnimComplete method with an empty body.
 */
using UnityEngine;

public class GiftItemTiliGold : MonoBehaviour {
    public void OnAnimComplete()
    {
    }
}
