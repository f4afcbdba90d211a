/*
 * Shows the dungeon exit button as a singleton loaded by Init, which starts it inactive. Update
 * slides the button in or out, hiding it while a popup or the guide is active. Click routes to the
 * active screen: the dungeon main view first, else the battle HUD if a battle is running.
 */
using UnityEngine;
using System.Collections;
using Holoville.HOTween;

public class UIDungeonExit : MonoBehaviour {
	public static UIDungeonExit mInstance = null;
	private bool visible = false;
	private static GameAssetRequest request;
	private Vector2 visiblePos;
	private Vector2 hidePos;
	public static IEnumerator Init(){
		if(mInstance == null){
			request = GameAssets.LoadAsync<GameObject>("DungeonUI/UI_DungeonExit");
			yield return request;
			mInstance = (Instantiate((request.asset as GameObject))as GameObject).GetComponent<UIDungeonExit>();
			DungeonSceneManager.MarkAsset(DungeonSceneManager.AssetName.DungeonExit,request,mInstance.gameObject);
			mInstance.gameObject.SetActive(false);
		}
	}

	void Awake () {
		visiblePos = transform.GetChild(0).GetChild(0).GetComponent<RectTransform>().anchoredPosition;

		// The hidden position is 100 units left of the designed position.
		hidePos = visiblePos + Vector2.left*100f;
	}

	void Update () {
		// Does nothing until the scene manager exists.
		if(DungeonSceneManager.mInstance!=null){
			if(Global.isPopup || (DungeonGuide.guide!=null && DungeonGuide.guide.inGuide)){
				Hide();
			}else{
				Show();
			}			
		}

	}

	private void Show(){

		// visible stops the tween from restarting, since Update calls Show or Hide every frame.
		if(visible){
			return;
		}
		visible = true;

		gameObject.SetActive(true);

		RectTransform btn = transform.GetChild(0).GetChild(0).GetComponent<RectTransform>();
		HOTween.Kill(btn);
		HOTween.To(btn,0.4f,new TweenParms().Prop("anchoredPosition",visiblePos));
	}

	private void Hide(){

		if(!visible){
			return;
		}
		visible = false;

		gameObject.SetActive(true);

		RectTransform btn = transform.GetChild(0).GetChild(0).GetComponent<RectTransform>();
		HOTween.Kill(btn);
		HOTween.To(btn,0.4f,new TweenParms().Prop("anchoredPosition",hidePos));
	}

	public void Click(){
		if(UIDungeonMain.mInstance.visible){
			UIDungeonMain.mInstance.ExitDungeon();
		}else if(UIDungeonBattle.mInstance!=null && UIDungeonBattle.mInstance.inBattle){
			UIDungeonBattle.mInstance.Exit();
		}
	}

	void OnDestroy(){
		mInstance = null;
		request.Unload();
	}
}
