/*
 * Moves this shell linearly to parentPos over 0.75 seconds, then activates boomEffect if set,
 * raises DungeonShellBomb and destroys itself.
 */
using UnityEngine;
using Holoville.HOTween;

public class DungeonShellPath : MonoBehaviour {
	public GameObject boomEffect;
	public Vector3 parentPos;
	public void StartFly(){
		HOTween.To(transform,0.75f,new TweenParms().Prop("position",parentPos).Ease(EaseType.Linear).OnComplete(delegate() {
			if(boomEffect!=null){
				boomEffect.gameObject.SetActive(true);
			}
			EventCenter.Invoke("DungeonShellBomb",null);
			Destroy(gameObject);
		}));
	}
}
