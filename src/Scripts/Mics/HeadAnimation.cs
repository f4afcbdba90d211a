/*
 * Pops a head in and out with HOTween. Show grows the object from zero to the scale captured in
 * Awake while spinning it back to zero rotation. Hide shrinks it to 10% while spinning it to
 * hideRotation, then deactivates it. Both return early when the object is already in the requested
 * state, and both kill running tweens first, so a Hide's completion cannot deactivate a head that
 * has been shown again.
 */
using UnityEngine;

using Holoville.HOTween;


public class HeadAnimation : MonoBehaviour {
    
    private float mRotation;
    private bool mVisible;
    private Vector3 showScale = Vector3.one;
    /// <summary>
    /// Measured in turns, not degrees: 0.25 becomes 90 degrees through the rotation setter.
    /// </summary>
    private float hideRotation = 0.25f;

    /// <summary>
    /// mVisible starts false, so the object deactivates itself and waits in the hidden pose until
    /// Show is called.
    /// </summary>
    void Awake() {
        this.showScale = this.transform.localScale;
        this.gameObject.SetActive(this.mVisible);
        this.transform.localScale = this.showScale * (this.mVisible ? 1 : 0.1f);
        this.rotation = this.mVisible ? 0 : this.hideRotation;
    }

    public void Show(float delay) {
        if (this.mVisible) {
            return;
        }
        this.mVisible = true;
        this.gameObject.SetActive(true);
        this.transform.localScale = this.showScale * 0.1f;
        this.rotation = this.hideRotation;

        HOTween.Kill(this.transform);
        HOTween.Kill(this);
        // This overrides the 10% scale set above, so the grow tween starts from zero.
        this.transform.localScale = Vector3.zero;
        this.transform.gameObject.SetActive(true);
        HOTween.To(this.transform, 0.5f, new TweenParms().Prop("localScale", this.showScale).Delay(delay));
        HOTween.To(this, 0.5f, new TweenParms().Prop("rotation", 0).Delay(delay));
    }

    public void Hide() {
        if (!this.mVisible) {
            return;
        }
        this.mVisible = false;
        HOTween.Kill(this.transform);
        HOTween.Kill(this);
        HOTween.To(this.transform, 0.3f, new TweenParms().Prop("localScale", this.showScale * 0.1f));
        HOTween.To(this, 0.3f, new TweenParms().Prop("rotation", this.hideRotation).OnComplete(this.OnHideComplete));
    }

    void OnHideComplete() {
        this.gameObject.SetActive(false);
    }

    public float rotation {
        get {
            return this.mRotation;
        }
        set {
            if (this.mRotation == value) {
                return;
            }
            this.mRotation = value;
            // Turns become degrees about Z. For example, 0.25 * 360 gives local angles (0, 0, 90).
            this.transform.localEulerAngles = Vector3.forward * this.mRotation * 360;
        }
    }

}
