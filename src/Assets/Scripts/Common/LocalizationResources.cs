/*
 * Loads Localization/Assets/{folderName}/{assetName} from Resources as T; null when nothing of
 * that type is there.
 */
using UnityEngine;

public class LocalizationResources : MonoBehaviour {

	public string assetName;

	public T GetAsset<T>(string folderName) where T : Object {
		return Resources.Load<T>(string.Format("Localization/Assets/{0}/{1}", folderName, this.assetName));
	}

}
