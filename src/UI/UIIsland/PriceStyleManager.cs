/*
 * Styles a price label on an updateData message: a true attr flag adds or enables an orange
 * outline, and anything else disables it. The font size is 16 either way.
 */
using UnityEngine.UI;
using UnityEngine;
using System.Collections;

public class PriceStyleManager : MonoBehaviour
{
	public string attr = "buy";
	private void updateData(Hashtable data)
	{
		Outline outline = gameObject.GetComponent<Outline>();
		if (data.ContainsKey(attr) && (bool)data[attr]) {
			if(outline == null){
				// The outline is created only the first time it is needed and is toggled
				// afterward.
				outline = gameObject.AddComponent<Outline>();
				Color32 color = new Color32(185,81,0,255);
				outline.effectColor = color;
				outline.effectDistance = new Vector2(1.5f,-1.5f);
			}else{
				outline.enabled = true;
			}
			GetComponent<Text>().fontSize = 16;
		} else {
			if(outline != null){
				outline.enabled = false;
			}
			GetComponent<Text>().fontSize = 16;
		}
	}
}
