/*
 * Gets the already-loaded wheel asset bundle for the island at index and loads the named sprites
 * from it into a Hashtable keyed by wheel part name.
 */
using UnityEngine;
using System.Collections;

public class WheelImgInit
{
    public static void Init(GameObject root, int index)
    {
        // The index has to be in range for AssetBundleManager.islandAssets.
        AssetBundle bundle = AssetBundleManager.GetLoaded(AssetBundleManager.islandAssets[index].wheelAssetBundle);
        Hashtable ht = new Hashtable();
        ht["Crown"] = Utils.Hash("Image", bundle.LoadAsset<Sprite>("Energy"));
        ht["Crown"] = Utils.Hash("Image", bundle.LoadAsset<Sprite>("Energy"));
        ht["Pointer"] = bundle.LoadAsset<Sprite>("Pointer");
        ht["Mask"] = bundle.LoadAsset<Sprite>("Pointer");
        ht["Energy"] = bundle.LoadAsset<Sprite>("Energy");
    }
}
