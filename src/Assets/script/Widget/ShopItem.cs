/*
 * Sends buyItem with this object's name up the parent hierarchy when buy is called.
 */
using UnityEngine;

public class ShopItem : MonoBehaviour {

	public void buy(){
		SendMessageUpwards("buyItem", gameObject.name);
	}
}
