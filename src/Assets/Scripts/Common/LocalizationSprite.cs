/*
 * Returns the sprite at the current language's index in the parallel languages array, or null if
 * the language is unlisted.
 */
using UnityEngine;
using UnityEngine.UI;

public class LocalizationSprite : MonoBehaviour {

	public string[] languages;
	public Sprite[] sprites;
	
	
	public Sprite GetSprite() {
		
		int index = System.Array.IndexOf(this.languages, Language.CurrentLanguage);
		if (index >= 0) {
			return this.sprites[index];
		}
		return null;
		
	}
	
}
