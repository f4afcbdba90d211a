/*
 * Pops a list of items in one after another. All items are first hidden at scale zero; after
 * delay, each grows from half to full size, and each tween starts gap seconds after the one
 * before.
 */
using System.Collections;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using UnityEngine;

public class UIGroupAppear : MonoBehaviour
{
	public float delay;
	public GameObject[] items;
	[Range(0, 0.5f)]
	public float gap=0.02f;
	//用于判断是否是一开始就显示的还是后面启动的
	public bool showImmediately=true;

	void OnEnable()
	{
		if (showImmediately) {
		    StartCoroutine (Enable ());
		}
	}

	IEnumerator Enable ()
	{
		foreach (var go in items) {
			if (go != null) {
				var anim = go.GetComponent<Animator> ();
				if (anim != null) {
					// Animators are paused during the pop so they cannot drive the transform;
					// OnTweenComplete turns each one back on.
					anim.enabled = false;
				}
				go.transform.localScale = Vector3.zero;
			}
		}
		yield return new WaitForSeconds (delay);
		foreach (var go in items) {
			if (go == null) {
				continue;
			}
			go.transform.localScale = Vector3.one * 0.5f;
			HOTween.To (go.transform, 0.5f, new TweenParms ().Prop("localScale", Vector3.one).Ease(EaseType.EaseOutBack).OnComplete(OnTweenComplete, go));
			yield return new WaitForSeconds (gap);
		}
	}

    public void Show(){
        if (gameObject != null && gameObject.activeSelf) {
            StartCoroutine (Enable ());
        }
    }
	void OnTweenComplete (TweenEvent tweenEvent)
    {
		// The GameObject passed to OnComplete arrives as the first element of parms.
		var go = (tweenEvent.parms as object[]) [0] as GameObject;
		var anim = go.GetComponent<Animator> ();
		if (anim != null) {
			anim.enabled = true;        
		}
    }
}
