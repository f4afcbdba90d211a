/*
 * Drives one island's pop-up button. Show scales it up from zero, makes it clickable only when the
 * grow tween ends, and starts its shaker after a short random delay. Hide either shrinks and spins
 * it away or snaps it off at once. A click broadcasts IslandButtonClick with the button's index,
 * plays a shared disappear effect at the button and hides the button without animation.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.Events;
using Holoville.HOTween;

public class IslandButton : MonoBehaviour
{
    /// <summary>
    /// One disappear effect shared by every button, created on the first click and moved to
    /// whichever button was clicked.
    /// </summary>
    private static GameObjectProxy buttonDisappear;

    [HideInInspector]
    public int index;
    public UnityAction<int> OnClick;
    public Button button;
    private ButtonShaker shaker;

    public static float showDuration = 0.3f;
    public static float hideDuration = 0.4f;
    private bool mVisible = false;

    private void Awake()
    {
        // The button starts inactive, at zero scale and not interactable, so Show is what first
        // reveals it.
        button = GetComponent<Button>();
        gameObject.SetActive(false);
        button.interactable = false;
        transform.localScale = Vector3.zero;
        transform.localEulerAngles = Vector3.zero;
        shaker = GetComponent<ButtonShaker>();
        if (shaker != null)
        {
            shaker.enabled = false;
        }
        button.onClick.AddListener(OnClickInternal);
    }

    public void OnClickInternal()
    {
        // Clicks are ignored while the skill selector is playing its effect.
        if (UISkillSelector.isPlayingEffect)
        {
            return;
        }
        EventCenter.Invoke("IslandButtonClick", index);
        ClickEffect();
        AudioPlayer.Play("IslandButtonShow.mp3");
        Hide(false);
    }

    private void ClickEffect()
    {
        if (buttonDisappear == null)
        {
            buttonDisappear = new GameObjectProxy("Island/IslandButtonDisappear");
        }
        buttonDisappear.position = transform.position;
        buttonDisappear.SetParent(Global.camera.cameraComponent.transform);
        buttonDisappear.SetActive(true);
    }

    public void Show()
    {
        if( mVisible )
        {
            return;
        }
        mVisible = true;
        gameObject.SetActive(true);
        AudioPlayer.Play("IslandButtonShow.mp3");
        // Kills any running hide tween so its completion cannot deactivate the button after it is
        // shown.
        HOTween.Kill(transform);
        HOTween.To(transform, showDuration, new TweenParms().Prop("localScale", Vector3.one).OnComplete(OnShowComplete));
    }

    private void OnShowComplete()
    {
        button.interactable = true;
        StartCoroutine(ShowShaker());
    }

    private IEnumerator ShowShaker()
    {
        // Integer Random.Range excludes the upper bound, so the delay is 0.1 to 1.9 seconds in 0.1
        // steps, and different buttons start shaking at different moments.
        int index = Random.Range(1, 20);
        yield return new WaitForSeconds(index * 0.1f);
        if (null != shaker)
        {
            shaker.enabled = true;
        }
    }

    public void Hide(bool animation)
    {
        if (!mVisible)
        {
            return;
        }
        ButtonShaker shaker = GetComponent<ButtonShaker>();
        if (null != shaker)
        {
            shaker.enabled = false;
        }
        mVisible = false;
        button.interactable = false;
        // Stops a running show tween so OnShowComplete cannot make the button interactable again.
        HOTween.Kill(transform);
        if (animation)
        {
            // Shrinks to zero while spinning a full turn around z over hideDuration;
            // OnHideComplete then deactivates the button and resets its rotation.
            HOTween.To(transform, hideDuration, new TweenParms().Prop("localScale", Vector3.zero).Prop("localEulerAngles", Vector3.forward * 360).OnComplete(OnHideComplete));
            AudioPlayer.Play("IslandButtonHide.mp3");
        }
        else
        {
            transform.localScale = Vector3.zero;
            transform.localEulerAngles = Vector3.zero;
            gameObject.SetActive(false);
        }
    }

    private void OnHideComplete()
    {
        gameObject.SetActive(false);
        transform.localEulerAngles = Vector3.zero;
    }

    public bool visible
    {
        get { return mVisible; }
    }
}
