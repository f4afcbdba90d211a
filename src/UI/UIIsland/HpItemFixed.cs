/*
 * A world-space health bar that always faces the camera. It fades in above a damage point on the
 * attacked island, then fades out and destroys itself. mVisible turns repeated Show or HideHp
 * calls into no-ops.
 */
using UnityEngine;
using System.Collections;
using Holoville.HOTween;

public class HpItemFixed : MonoBehaviour
{
	private bool mVisible;
	
	private Popup popUp;
	private CanvasGroup canvasGroup;
	
	void Awake()
	{
		canvasGroup = transform.GetComponent<CanvasGroup>();
		canvasGroup.alpha = 0;
		transform.localScale = Vector3.one * 0.003f;
	}
	
	void LateUpdate()
	{
		if (transform.eulerAngles != Global.camera.transform.eulerAngles)
				transform.eulerAngles = Global.camera.transform.eulerAngles;
	}
	
	public void Show(int islandId,int index)
	{
		if (mVisible)
			return;
		
		mVisible = true;
		transform.GetComponent<RectTransform>().pivot = new Vector2(0.5f,1);
		Vector3 face = Global.camera.transform.TransformDirection(Vector3.back);
		// The bar sits 0.7 units above the configured damage point and 0.2 units toward the
		// camera.
		transform.position = Global.attackIsland.transform.TransformPoint(Island.GetDamageConfig(islandId,index))+Vector3.up*0.7f + face*0.2f;
		gameObject.SetActive(true);
		
		HOTween.Kill(canvasGroup);
		HOTween.To(canvasGroup,0.3f,new TweenParms().Prop("alpha",1));
	}
	
	public void HideHp(Hashtable ht)
	{
		if (!mVisible)
			return;
		
		mVisible = false;
		float delay = 0;
		HOTween.Kill(this);
		if (ht != null  && ht.ContainsKey("delay"))
			delay = (float)ht["delay"];
		HOTween.To(canvasGroup,0.3f,new TweenParms().Prop("alpha",0).Delay(delay).OnComplete(()=>{
			Destroy(gameObject);
		}));
	}
}
