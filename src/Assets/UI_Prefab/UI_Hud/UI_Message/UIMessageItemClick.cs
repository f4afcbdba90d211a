/*
 * Sends ClickEventHandler upward with a Hashtable whose name and target are the grandparent
 * object.
 */
using UnityEngine;
using System.Collections;

public class UIMessageItemClick : MonoBehaviour {
	
	public void clickDelegate () {
        Hashtable arg = new Hashtable();
        arg["name"] = transform.parent.parent.name;
        arg["target"] = transform.parent.parent.gameObject;
        SendMessageUpwards("ClickEventHandler", arg);
    }
}
