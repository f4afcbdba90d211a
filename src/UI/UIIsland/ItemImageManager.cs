/*
 * On an updateData message, shows the Image normally when the attr flag is true, or with the
 * shared sketch material when the flag is false or missing.
 */
using UnityEngine.UI;
using UnityEngine;
using System.Collections;

public class ItemImageManager : MonoBehaviour
{
	public string attr = "active";

	private void updateData(Hashtable data)
	{
		Image image = gameObject.GetComponent<Image>();
		if (image != null) {
			if(data.ContainsKey(attr)){
				if((bool)data[attr]){
					image.material = null;
				}else{
					image.material = UIIslandUpgrade.buildSketch;
				}
			}else{
				image.material = UIIslandUpgrade.buildSketch;
			}
		}
	}
}
