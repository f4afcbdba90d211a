/*
 * Shows a repair marker for one building, placed above its damage point and turned to face the
 * camera. It grows in or shrinks out by tweening tweenScale. The marker's final size is the tween
 * value divided by the camera pinch, so it stays the same size on screen while the camera zooms.
 * Clicks raise "RequestRepair" with the button's index.
 */
using UnityEngine;
using UnityEngine.UI;
using Holoville.HOTween;

public class RepairButton : MonoBehaviour {

	[HideInInspector]
	public int index;

	private bool mVisible = false;

	private float mPinchScale = 1.0F;

	private Vector3 mTweenScale = Vector3.one;
	/// <summary>
	/// For example, with a tweenScale of 1.5 and a pinchScale of 2, localScale becomes 0.75.
	/// </summary>
	public Vector3 tweenScale{
		get{
			return mTweenScale;
		}
		set{
			if(mTweenScale == value)
				return;
			mTweenScale = value;
			transform.localScale = mTweenScale / mPinchScale;
		}
	}
	public float pinchScale{
		get{
			return mPinchScale;
		}
		set{
			if(mPinchScale == value)
				return;
			mPinchScale = value;
			transform.localScale = mTweenScale / mPinchScale;
		}
	}

	private bool visible{
		get{
			return mVisible;
		}
		set{
			if(value == mVisible)
				return;
			if(value){
				// Before the button becomes visible, the parent panel re-sorts the draw order of
				// its buttons.
				this.GetComponentInParent<RepairPanel>().Sort();
			}
			mVisible = value;
		}
	}

	private void Awake(){
		// The button starts at zero scale and inactive. Start therefore first runs when Show
		// activates it.
		tweenScale = Vector3.zero;
		gameObject.SetActive(false);
	}

	private void Start () {
		Button button = GetComponent<Button>();
		button.onClick.AddListener(OnClick);
	}

	public void Show(){
		if(visible)
			return;
		transform.position = Global.selfIsland.transform.TransformPoint(Island.GetDamageConfig(Global.islandData.islandId, index)) + Vector3.up * 0.3F;
		visible = true;
		gameObject.SetActive(true);
		// Stopping the running tween on this object keeps Show and Hide from animating tweenScale
		// at the same time.
		HOTween.Kill(this);
		HOTween.To(this, 0.3F, new TweenParms().Prop("tweenScale", Vector3.one * 1.5F).Ease(EaseType.EaseOutQuad));
	}

	public void Hide(){
		if(!visible)
			return;
		visible = false;
		HOTween.Kill(this);
		// Deactivation waits for the shrink to finish so the shrink can be seen.
		HOTween.To(this, 0.3F, new TweenParms().Prop("tweenScale", Vector3.zero).Ease(EaseType.EaseOutQuad).OnComplete(OnHideComplete));
	}

	private void OnHideComplete(){
		gameObject.SetActive(false);
	}

	private void LateUpdate () {
		if(transform.eulerAngles != Global.camera.transform.eulerAngles){
			transform.eulerAngles = Global.camera.transform.eulerAngles;
		}
		pinchScale = Global.camera.pinchScale;
	}

	private void OnClick(){
		if(!visible)
			return;
		EventCenter.Invoke("RequestRepair", index);
	}
}
