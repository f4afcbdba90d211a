/*
 * Startup object. Awake sets the frame rate, creates the Native object, keeps this object across
 * scene loads, lowers the resolution when needed and picks how the canvas scales. Start then runs
 * the loading steps one after another and destroys this object once the login scene is loaded.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using LitJson;

public class StartScene : MonoBehaviour{

	private bool reduceResolution;
	public Image splash;
	public CanvasScaler canvasScaler;

	void Awake(){

		Application.targetFrameRate = Config.TargetFrameRate;

		GameObject native = Instantiate(Resources.Load<GameObject>("Prefabs/Common/Native")) as GameObject;
		native.name = "Native";

		DontDestroyOnLoad(gameObject);

		reduceResolution = DeviceQuality.NeedReduceResolution();
		if(reduceResolution){
			// The splash stays hidden while the resolution changes and is shown again in Start
			// after DeviceQuality finishes.
			splash.gameObject.SetActive(false);
			DeviceQuality.ReduceResolution();
		}

		Vector2 resolution = ScreenAdaptive.GetResolution();
		// For example, x = 1080 and y = 1920 gives 1.78, which is over 1.775, so the canvas
		// matches height (1); 1.5 would match width (0).
		canvasScaler.matchWidthOrHeight = resolution.y / resolution.x <= 1.775f ? 0 : 1;
    }

	IEnumerator Start(){
        if(reduceResolution){
			yield return DeviceQuality.WaitForCompletion();
			splash.gameObject.SetActive(true);
		}
        // Each step waits for the previous one, so later loaders can rely on the manifest and
        // earlier assets.
        yield return AssetBundleManager.loader.LoadManifest();
		yield return TopTip.Initialize();
		yield return AudioPlayer.Preload();	
         yield return Global.assets.LoadAssets();
        yield return LoginController.LoadScene();

        Destroy(gameObject);
    }
}
