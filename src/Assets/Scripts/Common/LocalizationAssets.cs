/*
 * Returns objects[i] cast to T where languages[i] is the current language; null if the language is
 * unlisted or the object is another type.
 */
using UnityEngine;

public class LocalizationAssets : MonoBehaviour {

	public string[] languages;
	public Object[] objects;

	public T GetAsset<T>() where T : Object {
		int index = System.Array.IndexOf(this.languages, Language.CurrentLanguage);

		if (index >= 0) {
			return this.objects[index] as T;
		}
		return null;
	}

}
