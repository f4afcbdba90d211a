/*
 * Writes one value from a Hashtable into a Text, or into a TextMesh when no Text is present. The
 * attr entry is shown as its string, or, when languageAttr is set, formatted into the localized
 * text for that key. The attr + "_display" entry turns the Text or the MeshRenderer on or off.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UITextManager : MonoBehaviour {

	public string attr;
	public string languageAttr;

	void updateData(Hashtable data)
	{
		Text text = gameObject.GetComponent<Text>();
		// When a Text exists, the TextMesh and MeshRenderer branch is never consulted.
		if (text != null) {

			if (data.ContainsKey(attr)) {
				text.text = string.IsNullOrEmpty(languageAttr) ? data[attr].ToString() : Utils.Format(Language.GetText(languageAttr), data[attr]);
                
			}
			
			if (data.ContainsKey(attr + "_display"))
			{
				text.enabled = (Boolean)data[attr + "_display"];
			}
		} else {
		
			if (data.ContainsKey(attr)) {
				TextMesh textMesh = gameObject.GetComponent<TextMesh>();
                if (textMesh != null)
                {
                    textMesh.text = string.IsNullOrEmpty(languageAttr) ? data[attr].ToString() : string.Format(Language.GetText(languageAttr), data[attr]);
                }
			}
			
			if (data.ContainsKey(attr + "_display"))
			{
				MeshRenderer render = gameObject.GetComponent<MeshRenderer>();
				if(render != null)
                {
					render.enabled = (Boolean)data[attr + "_display"];
                }
			}
		}
	}    
}
