/*
 * Shows a scrolling banner message over the canvas. Show starts a static coroutine that loads and
 * instantiates the "TopTip/Horn" prefab once. Its Awake sets the static horn, and a concurrent
 * call waits on the loading flag. The message is queued in msgs. If the banner is idle or fading
 * out, it fades in, scrolls every queued message, then fades out and destroys itself. A call that
 * arrives while the banner is fading in or showing only queues its message, which the running
 * DesposeMSG loop picks up. Nothing starts while the guide is active.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;

public class Horn : MonoBehaviour {
	/// <summary>
	/// Lifecycle: none, then fadingIn, show, fadingOut and back to none. ShowPanel picks its action
	/// from this value.
	/// </summary>
	enum status {none,fadingIn,show,fadingOut}
	/// <summary>
	/// Assigned in Awake. After FadeOut destroys the object it compares equal to null, so the next
	/// Show loads the prefab again.
	/// </summary>
	private static Horn horn;

	private Text txt;
	private CanvasGroup cg;
	private GameObject root;

	private List<string> msgs;
	private status state;

	/// <summary>
	/// Show returns early while this is true, and DesposeMSG stops scrolling once it becomes true.
	/// </summary>
	private static bool isGuiding{
		get{ return Global.userData.guide > 0;}
	}

	void Awake(){
		horn = this;
		txt = GetComponentInChildren<Text>();
		cg = GetComponent<CanvasGroup>();
		cg.alpha = 0;
		root = gameObject;
		// The object stays inactive and transparent until FadeIn enables it.
		root.SetActive(false);
		
		msgs = new List<string>();
		state = status.none;
	}

	public static bool visible{
		get{
			return horn != null && horn.state != status.none;
		}
	}
	
	public static void Show(string msg){
		if(isGuiding) return;

		CoroutineProxy.StartWithoutStop(ShowPanel(msg));
	}

	/// <summary>
	/// Held statically so OnDestroy can unload the prefab request.
	/// </summary>
	static GameAssetRequest request;
	static bool loading;
	static IEnumerator ShowPanel(string msg){
		#region Create Panel
		if(horn == null && loading){
			while(loading) yield return null;
		}else if(horn == null){
			loading = true;
			request = GameAssets.LoadAsync<GameObject>("TopTip/Horn");
			yield return request;
			loading = false;

			// Instantiating runs Awake, which assigns horn before the queue code below uses it.
			GameObject go = GameObject.Instantiate(request.asset as GameObject) as GameObject;
			go.transform.SetParent(CanvasSingleton.GetCanvas(),false);
		}
		#endregion

		#region Add Message to the Queue
		// An empty message still creates the panel but adds nothing to the queue.
		if(string.IsNullOrEmpty(msg)) yield break;
		horn.msgs.Add(msg);
		#endregion

		#region Show it
		Debug.Log("MSG 1");
		// In the fadingIn and show states, the coroutine already running DesposeMSG drains the new
		// message, so nothing more is done here.
		switch (horn.state) {
		case status.none:
			horn.FadeIn(); 
			yield return horn.StartCoroutine(horn.DesposeMSG());
			horn.FadeOut();
			Debug.Log("horn.FadeOut1");
			break;
		case status.fadingOut:
			// Killing the fade-out tween keeps its OnComplete from destroying the banner while it
			// is reused.
			HOTween.Kill(horn.cg);
			horn.FadeIn();
			yield return horn.StartCoroutine(horn.DesposeMSG ());
			horn.FadeOut();
			Debug.Log("horn.FadeOut2");
			break;
		default:
			break;
		}
		#endregion
	}

	/// <summary>
	/// Each queued message scrolls twice. Duration = (preferredWidth + 2 * parent width) / 160
	/// seconds. For example, text 400 wide in an 800 wide parent scrolls 1200 units to the left in
	/// 2000/160 = 12.5 s.
	/// </summary>
	private IEnumerator DesposeMSG(){
		RectTransform rect = txt.GetComponent<RectTransform>();
		
		float rectLength =0;
		
		/**
		 * Body
		 * Note: the MSG's logic shoule be double.
		 **/
		while(msgs.Count > 0){
			txt.text = msgs[0];
			msgs.RemoveAt(0);
			
			rectLength = (txt.transform.parent.GetComponent<RectTransform>()).sizeDelta.x;

			Reset2RightUp();
			HOTween.To(rect,(txt.preferredWidth + 2 * rectLength) / 160,new TweenParms().Prop("anchoredPosition",new Vector2(-(txt.preferredWidth + rectLength),18)).Ease(EaseType.Linear));
			yield return new WaitForSeconds((txt.preferredWidth + 2 * rectLength) / 160);
			Reset2RightUp();
			HOTween.To(rect,(txt.preferredWidth + 2 * rectLength) / 160,new TweenParms().Prop("anchoredPosition",new Vector2(-(txt.preferredWidth + rectLength),18)).Ease(EaseType.Linear));
			yield return new WaitForSeconds((txt.preferredWidth + 2 * rectLength) / 160);

			// Messages still in msgs are left unshown when the guide starts.
			if(isGuiding) yield break;
		}
	}

	/// <summary>
	/// Duration is Lerp(0.5, 0, alpha): 0.5 s from fully transparent, 0.2 s from alpha 0.6. The
	/// state becomes show only when the tween completes.
	/// </summary>
	private void FadeIn(){
		state = status.fadingIn;

		gameObject.SetActive(true);

		HOTween.To(cg,Mathf.Lerp(0.5f,0,cg.alpha),new TweenParms().Prop("alpha",1).OnComplete(delegate() {
			state = status.show;
		}));
	}
	
	private void FadeOut(){
		state = status.fadingOut;

		// Duration is 0.5 * alpha, and completion destroys the whole banner object.
		HOTween.To(cg,Mathf.Lerp(0,0.5f,cg.alpha), new TweenParms().Prop("alpha",0).OnComplete(delegate() {
			state = status.none;
			Destroy(gameObject);
		}));
	}
	
	void OnDestroy(){
		request.Unload();
	}

	private void Reset2Center(){
		RectTransform rect = txt.GetComponent<RectTransform>();
		rect.anchorMin = new Vector2(0.5f,0.5f);
		rect.anchorMax = rect.anchorMin;
		rect.pivot = rect.anchorMin;
		rect.anchoredPosition = Vector2.zero;
	}
	
	private void Reset2LeftUp(){
		RectTransform rect = txt.GetComponent<RectTransform>();
		rect.anchorMin = Vector2.up;
		rect.anchorMax = Vector2.up;
		rect.pivot = Vector2.up;
		rect.anchoredPosition = Vector2.zero;
	}

	/// <summary>
	/// Anchors the text at the parent's right middle with a top-left pivot and 18 units up, so each
	/// pass starts from the right edge.
	/// </summary>
	private void Reset2RightUp(){
		RectTransform rect = txt.GetComponent<RectTransform>();
		rect.anchorMin = new Vector2(1,0.5f);
		rect.anchorMax = new Vector2(1,0.5f);
		rect.pivot = new Vector2(0,1);
		rect.anchoredPosition = new Vector2(0,18);
	}
}
