/*
 * Bundles type, param, this object and its name into a Hashtable and sends it up the hierarchy as
 * a clickDelegate message.
 */
using UnityEngine;
using System.Collections;

public class ClickDelegate : MonoBehaviour {
	public string type;
	public string param = string.Empty;
	
	public void click(){
		Hashtable table = new Hashtable();
		table["type"] = type;
		table["targetName"] = this.gameObject.name;
		table["target"] = this.gameObject;
		table["param"] = param;
		this.SendMessageUpwards("clickDelegate",table);
	}
}
