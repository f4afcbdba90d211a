/*
 * Builds the puzzle sprite set once. The prefab "Puzzle/PuzzleAssets" is loaded and parented under
 * Global.assets.container. After UIPuzzle's asset bundle appears, nine coloured and nine
 * uncoloured sprites are copied into the arrays, and the instance is stored in
 * Global.assets.puzzle.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using LitJson;

public class PuzzleAssets:MonoBehaviour
{
	public Sprite[] spNoColor;
	public Sprite[] spColor;
	public static PuzzleAssets mInstance;

	public static bool loading = false;


	private static GameAssetRequest request;
	public static IEnumerator LoadPuzzleAssets(){
		// A caller arriving while another load is running returns at once without waiting for it.
		if(Global.assets.puzzle == null && !loading){
			loading = true;
			
			request = GameAssets.LoadAsync<GameObject>("Puzzle/PuzzleAssets");
			yield return request;
			
			GameObject go = GameObject.Instantiate(request.asset as GameObject) as GameObject;
			go.transform.SetParent(Global.assets.container);
			mInstance = go.GetComponent<PuzzleAssets>();

			// Waits frame by frame until UIPuzzle has loaded its bundle.
			while(UIPuzzle.mPuzzleData.assetbundle == null){
				yield return null;
			}
			
			// Sprites are named "1" to "9" and "1_noclor" to "9_noclor", so both prefab arrays
			// need at least nine slots.
			for(int n=0;n<9;n++){
				mInstance.spColor[n] = UIPuzzle.mPuzzleData.assetbundle.LoadAsset<Sprite>((n+1).ToString());
				mInstance.spNoColor[n] = UIPuzzle.mPuzzleData.assetbundle.LoadAsset<Sprite>((n+1).ToString()+"_noclor");
			}
			
			Global.assets.puzzle = mInstance;
			
			AssetBundleManager.Unload(UIPuzzle.mPuzzleData.assetbundle.name,false);
			
			loading = false;
		}
	}



}
