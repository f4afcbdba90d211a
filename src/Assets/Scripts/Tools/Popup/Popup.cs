/*
 * Animates UI panels in and out in one of four styles (Slider, Fade, Scale, Drop) and keeps static
 * state about which popups are open. Show and Hide are coroutines that block input during the
 * animation, toggle the mask, and count visible popups and main-UI hiders. Unless a popup is
 * independent, it first waits for the current popup to auto-hide and finish hiding. Slider and
 * Fade use HOTween, Scale and Drop show through showPercent stepped from Update, and hidden
 * auto-destroy popups stay cached, three at most.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using UnityEngine.UI;
using UnityEngine.Events;

public class Popup : MonoBehaviour
{
	/// <summary>
	/// Last non-independent popup shown; the next non-independent Show calls its autoHide first.
	/// </summary>
	private static Popup currentPopup;
	/// <summary>
	/// Set while a non-independent popup hides; Show and ShowPanel wait on it.
	/// </summary>
	private static bool popupHiding;
    /// <summary>
    /// Hidden autoDestory popups waiting to be destroyed, oldest first; showing one again takes it
    /// back out.
    /// </summary>
    private static List<Popup> toDestroyPopups = new List<Popup>();
    private static int maxCacheCount = 3;
	
	public PopupType type;
	public float showDuration;
	public float hideDuration;
	
	public bool isPopup = true;
	public bool autoDestory = true;
	public bool showMask = true;
	public bool hideMainUI = true;
	
	public Vector2 showAnchoredPosition;
	public Vector2 hideAnchoredPosition;
	public Vector3 showScale;
	public Vector3 hideScale;
	
	public float showAlpha;
	public float hideAlpha;
	
	public EaseType showEasyType;
	public EaseType hideEasyType;
	/// <summary>
	/// Control points handed to Bezier.GetPoint between Vector2.zero and Vector2.one; the y of the
	/// result drives scale (markScale), drop-in offset (markDrop) or hide offset (markHide).
	/// </summary>
	public static Vector2 markScale1 = new Vector2(0.17f, 2.15f);
	public static Vector2 markScale2 = new Vector2(1.23f, 0.74f);
	public static Vector2 markScale3 = new Vector2(0.63f, 1f);
	public static Vector2 markDrop1 = new Vector2(0.01f, 1.5f);
	public static Vector2 markDrop2 = new Vector2(1.07f, 1.34f);
	public static Vector2 markDrop3 = new Vector2(0.64f, 1f);
	public static Vector2 markHide1 = new Vector2(0f, -0.02f);
	public static Vector2 markHide2 = new Vector2(0.82f, -0.15f);
	public static Vector2 markHide3 = new Vector2(0.9f, -0.08f);
	
	public string showAudioName;
	public string hideAudioName;
	
	private Vector3 mLocalPos;
	private float mHeight;
	private float mWidth;
	
	private float mShowPercent;
	/// <summary>
	/// Setting this moves the target at once. Scale multiplies showScale by 0.7 + 0.3 * y, so y = 0
	/// gives 0.7 of full size. Other types sit (1 - y) * mHeight above mLocalPos, so y = 0 is one
	/// height up and y = 1 is at rest.
	/// </summary>
	public float showPercent
	{
		get { return mShowPercent; }
		set {
			mShowPercent = value;
			RectTransform trans;
			if(type == PopupType.Slider && panel != null)
				trans = panel;
			else
				trans = rectTransform;
			
			if(type == PopupType.Scale)
			{
                trans.localScale = showScale * (0.7f + 0.3f * Bezier.GetPoint(Vector2.zero, markScale1, markScale2, markScale3, Vector2.one, showPercent).y);
			}
			else
			{
				// Falls back to 1200 when no height was measured.
				if(mHeight == 0)
					mHeight = 1200;
				trans.localPosition = mLocalPos + (Vector3.up - Vector3.up * Bezier.GetPoint(Vector2.zero, markDrop1, markDrop2, markDrop3, Vector2.one, showPercent).y) * mHeight;
			}
		}
	}
	
	private float mHidePercent;
	/// <summary>
	/// Drop moves rectTransform right and a Slider with a panel moves the panel up, each by y *
	/// mHeight from mLocalPos; other types only store the value.
	/// </summary>
	public float hidePercent
	{
		get { return mHidePercent; }
		set {
			mHidePercent = value;
			Vector3 direction;
			RectTransform trans;
			if(type == PopupType.Drop)
			{
				direction = Vector3.right;
				trans = rectTransform;
			}
			else if(type == PopupType.Slider && panel != null)
			{
				direction = Vector3.up;
				trans = panel;
			}
			else
				return;
			
			trans.localPosition = mLocalPos + direction * Bezier.GetPoint(Vector2.zero, markHide1, markHide2, markHide3, Vector2.one, hidePercent).y * mHeight;
		}
	}
	
	private GameObject maskObj;
	
	public bool tabbed;
	public RectTransform panel;
	public float panelShowDuration;
	public float panelHideDuration;
	public EaseType panelShowEasyType;
	public EaseType panelHideEasyType;
	public string showPanelAudioName;
	public string hidePanelAudioName;
	public UnityAction autoHide;
	public bool independent;
	public bool panelAutoActive;

	public bool showBlackMask;
	public bool showSecondBlackMask;

	private RectTransform rectTransform;
	private Image secondBlackMask;
	private CanvasGroup canvasGroup;
	
	private bool panelTweening;
	private bool mVisibible;
	private bool mPanelVisible;
	private bool isAwaked;

	/// <summary>
	/// start, startTime and mDelay time the showPercent animation that Update runs.
	/// </summary>
	private bool start;
	private float time;
	private float startTime;
	private float mDelay;
	
	void Awake()
	{
		OnAwake();
	}
	
	/// <summary>
	/// The isAwaked guard lets Show call this before Unity's Awake on an inactive object. Each type
	/// branch replaces the inspector durations, eases and audio names with fixed values.
	/// </summary>
	void OnAwake()
	{
		if(isAwaked)
			return;
		
		isAwaked = true;
		
		showAudioName = hideAudioName = string.Empty;
		showPanelAudioName = hidePanelAudioName = string.Empty;

		rectTransform = transform as RectTransform;
		
		if(type == PopupType.Slider)
		{
			showDuration = panel == null ? 0.4f : 0.2f;
			hideDuration = panel == null ? 0.4f : 0.2f;;
			showEasyType = EaseType.EaseOutSine;
			hideEasyType = EaseType.EaseOutSine;
			
			panelShowDuration = 0.4f;
			panelHideDuration = 0.4f;
		
			showAnchoredPosition = rectTransform.anchoredPosition;
		
			if(panel != null)
			{
				// A Slider with a panel starts with the panel one parent height above its resting
				// place, out of view until ShowPanel.
				mHeight = (transform.parent as RectTransform).rect.height;
				mLocalPos = panel.localPosition;
				panel.localPosition = mLocalPos + Vector3.up * mHeight;
				
				showPanelAudioName = "PanelShow.mp3";
				hidePanelAudioName = "PanelHide.mp3";
			}
			else
			{
				showAudioName = "PanelShow.mp3";
				hideAudioName = "PanelHide.mp3";
			}
			
		}
		else if(type == PopupType.Fade)
		{
			showAlpha = 1;
			hideAlpha = 0;
			showDuration = 0.3f;
			hideDuration = 0.3f;
			showEasyType = EaseType.EaseOutSine;
			hideEasyType = EaseType.EaseOutSine;
			showAudioName = string.Empty;
			hideAudioName = string.Empty;
			
			canvasGroup = GetComponent<CanvasGroup>();
            if (canvasGroup == null)
				canvasGroup = gameObject.AddComponent<CanvasGroup>();
			canvasGroup.alpha = 0;
		}
		else if(type == PopupType.Scale)
		{
			showScale = Vector3.one;
			hideScale = Vector3.one * 0.7f;
			showDuration = 0.45f;
			hideDuration = 0.35f;
			hideEasyType = EaseType.EaseInBack;
			
			showAudioName = "PanelShow.mp3";
			hideAudioName = "PanelHide.mp3";
		}
		else if(type == PopupType.Drop)
		{
			showDuration = 0.5f;
			hideDuration = 0.35f;
			
			showAudioName = "PanelShow.mp3";
			hideAudioName = "PanelHide.mp3";
			
			Rect parentRect = (transform.parent as RectTransform).rect;
			mHeight = parentRect.height;
			mWidth = parentRect.width;
			mLocalPos = rectTransform.localPosition;
			// Drop starts one parent width to the right of its resting place.
			rectTransform.localPosition = mLocalPos + Vector3.right * mWidth;
		}
	}
	
	void Start()
	{
		// A popup that was never shown is deactivated; one shown before Start gets the starting
		// pose for its type.
		if(!mVisibible)
		{
			gameObject.SetActive(false);
		}
		else
		{
			switch(type)
			{
			case PopupType.Slider:
				if(panel != null)
					showPercent = 0;

				rectTransform.anchoredPosition = hideAnchoredPosition;
				break;
			case PopupType.Fade:
				canvasGroup.alpha = 0;
				break;
			case PopupType.Scale:
				rectTransform.localScale = Vector3.zero;
				break;
			case PopupType.Drop:
				showPercent = 0;
				break;
			}
		}
		
		if(panel != null && panelAutoActive)
		{
			panel.gameObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// showPercent grows linearly once mDelay has passed and is set to 1 after showDuration. For
	/// example, Drop with a 0.1 delay and a 0.5 duration is at 0.5 after 0.35 seconds and finishes
	/// at 0.6.
	/// </summary>
	void Update()
	{
		if(start)
		{
			time = Time.time;
		}
		else
		{
			time = 0;
		}
		
		if(start && (time >= (startTime + mDelay)))
		{
			showPercent = (time - (startTime + mDelay)) / showDuration;
		}
		
		if(start && (time >= (startTime + mDelay + showDuration)))
		{
			showPercent = 1;
			start = false;
		}	
	}

	void AniTransitionDelegate(float delay = 0)
	{
		mDelay = delay;
		
		start = true;
		startTime = Time.time;
	}
	
	private static int mVisibleCount = 0;
	
	public bool visible
	{
		get {
			return mVisibible;
		}
	}
	
    /// <summary>
    /// Clears only the static bookkeeping; no popup object or main UI is touched.
    /// </summary>
    public static void Reset()
    {
        currentPopup = null;
        popupHiding = false;
        mVisibleCount = 0;
        mMainUIHideTimes = 0;
    }

	public static bool popupActive
	{
		get {
			return mVisibleCount > 0 || (currentPopup != null && currentPopup.isPopup); 
		}
	}

	public static bool popupVisible
	{
		get {
			return mVisibleCount > 0;
		}
	}
	
	private static int mMainUIHideTimes = 0;
	/// <summary>
	/// Acts as a reference count. Going from 0 to 1 records whether the main UI was visible and
	/// hides it; going from 1 to 0 shows it again only if it had been visible.
	/// </summary>
	private static int mainUIHideTimes
	{
		get { return mMainUIHideTimes; }
		set {
			if(value == 1 && mMainUIHideTimes == 0)
			{
				needShowMainUI = Global.mainUIVisible;
				if(Global.mainUIVisible)
					EventCenter.Invoke("UIMainToggle", false);
			}
			else if(mMainUIHideTimes == 1 && value == 0 && needShowMainUI)
			{
				EventCenter.Invoke("UIMainToggle", true);
			}
			mMainUIHideTimes = value;
		}
	}

	private static bool needShowMainUI = false;
	
	/// <summary>
	/// The visible flag and counters are set before any waiting, so a second Show during the wait
	/// returns at once. Scale and Drop create no tween, so input comes back as soon as their Update
	/// animation starts.
	/// </summary>
	public IEnumerator Show(bool showPanel = false)
	{
		if(mVisibible)
			yield break;

      
        if (toDestroyPopups.Contains(this))
        {
            toDestroyPopups.Remove(this);
        }

		OnAwake();
		
		mVisibible = true;
		Global.interactable = false;
		
		if(isPopup)
			mVisibleCount ++;
		if(hideMainUI)
			mainUIHideTimes ++;
			
		// Waits until the current popup is no longer visible before taking its place.
		if(!independent && currentPopup != null && currentPopup.autoHide != null)
		{
			currentPopup.autoHide();
			while(currentPopup != null && currentPopup.visible)
				yield return 0;
		}

		if(!independent)
			currentPopup = this;

		if(showMask)
			Global.maskActive = true;
		
		while(popupHiding)
			yield return 0;
		
		gameObject.SetActive(true);

		if(showPanel)
			CoroutineProxy.Start(ShowPanel());
		
		if(!string.IsNullOrEmpty(showAudioName))
			AudioPlayer.Play(showAudioName);
		
		Tweener tween = null;
		
		switch(type)
		{
		case PopupType.Slider:
			rectTransform.anchoredPosition = hideAnchoredPosition;
			tween = HOTween.To(rectTransform, showDuration, new TweenParms().Prop("anchoredPosition", showAnchoredPosition).Ease(showEasyType));
			break;
		case PopupType.Fade:
			canvasGroup.alpha = hideAlpha;
			tween = HOTween.To(canvasGroup, showDuration, new TweenParms().Prop("alpha", showAlpha).Ease(showEasyType));
			break;
		case PopupType.Scale:
			showPercent = 0;
			AniTransitionDelegate();
			break;
		case PopupType.Drop:
			showPercent = 0;
			AniTransitionDelegate(0.1f);
			break;
		}

		if (showBlackMask)
		{
			EventCenter.Invoke("BlackMaskActive", true);
		}

		if (showSecondBlackMask)
		{
			SecondBlackMaskVisible(true);
        }
			
		while(tween != null && !tween.isComplete)
			yield return 0;
		
		Global.interactable = true;
	}
	
	/// <summary>
	/// Marks the popup hidden at once. The mask, currentPopup, counters and main UI are only
	/// restored after the tween finishes and, for non-independent popups, after any panel tween.
	/// </summary>
	public IEnumerator Hide(bool hidePanel = false)
	{
		if(!mVisibible)
			yield break;
		
		mVisibible = false;
		Global.interactable = false;
		
		if(!independent)
			popupHiding = true;

		if(hidePanel)
			CoroutineProxy.Start(HidePanel());
		
		if (showBlackMask)
		{
			EventCenter.Invoke("BlackMaskActive", false);
		}

		if (showSecondBlackMask)
		{
			SecondBlackMaskVisible(false);
        }
		
		if(!string.IsNullOrEmpty(hideAudioName))
			AudioPlayer.Play(hideAudioName);
		
		Tweener tween = null;
		
		switch(type)
		{
		case PopupType.Slider:
			float delay = panel == null ? 0 : 0.2f;
			tween = HOTween.To(rectTransform, hideDuration, new TweenParms().Prop("anchoredPosition", hideAnchoredPosition).Delay(delay).Ease(hideEasyType));
			break;
		case PopupType.Fade:
			tween = HOTween.To(canvasGroup, hideDuration, new TweenParms().Prop("alpha", 0).Ease(showEasyType));
			break;
		case PopupType.Scale:
			tween = HOTween.To(rectTransform, hideDuration, new TweenParms().Prop("localScale", hideScale).Ease(hideEasyType));
			break;
		case PopupType.Drop:
			hidePercent = 0;
			tween = HOTween.To(this, hideDuration, new TweenParms().Prop("hidePercent", 1f).Ease(EaseType.Linear));
			break;
		}
		
		while((tween != null && !tween.isComplete) || (!independent && panelTweening))
			yield return 0;
		
		if(showMask)
			Global.maskActive = false;
		
		if(!independent)
			popupHiding = false;

		if(currentPopup == this)
			currentPopup = null;

		Global.interactable = true;
		
		if(isPopup)
			mVisibleCount --;
		if(hideMainUI)
			mainUIHideTimes --;

        // Once three popups are cached, hiding another destroys the oldest before this one joins
        // the list; the null check skips entries whose objects are already gone.
        if (autoDestory)
        {
            if (toDestroyPopups.Count >= maxCacheCount)
            {
                Popup toDestroy = toDestroyPopups[0];
                toDestroyPopups.RemoveAt(0);
                if (toDestroy != null)
                {
                    Destroy(toDestroy.gameObject);
                }
            }
            toDestroyPopups.Add(this);
            gameObject.SetActive(false);
        }
        else
        {
            gameObject.SetActive(false);
        } 
	}
	
	public IEnumerator ShowPanel()
	{
		while(popupHiding)
			yield return 0;
		
		yield return SetPanelVisible(true, true);
	}
	
	public IEnumerator HidePanel()
	{
		yield return SetPanelVisible(false, true);
	}
	
	/// <summary>
	/// Does nothing without a panel or when the panel already has the requested state. Otherwise it
	/// waits for any running panel tween, blocks input and tweens showPercent or hidePercent from 0
	/// to 1; with animation off, it jumps straight to the end position.
	/// </summary>
	private IEnumerator SetPanelVisible(bool visible, bool animation)
	{
		if(panel == null || mPanelVisible == visible)
			yield break;
		
		while(panelTweening)
			yield return 0;
		
		mPanelVisible = visible;
		Vector2 position = mPanelVisible ? mLocalPos : (mLocalPos + Vector3.up * mHeight);
		
		// With panelAutoActive, the panel is active only while shown or animating.
		if(panelAutoActive)
			panel.gameObject.SetActive(true);
		
		Global.interactable = false;
		panelTweening = true;
		
		if(animation)
		{
			float duration = visible ? panelShowDuration : panelHideDuration;
			EaseType easeType = mPanelVisible ? panelShowEasyType : panelHideEasyType;
			AudioPlayer.Play(visible ? showPanelAudioName : hidePanelAudioName);
			
			Tweener tween;
			if(visible)
			{
				showPercent = 0;
				tween = HOTween.To(this, panelShowDuration, new TweenParms().Prop("showPercent", 1f).Ease(EaseType.Linear));
			}
			else
			{
				hidePercent = 0;
				tween = HOTween.To(this, panelHideDuration, new TweenParms().Prop("hidePercent", 1f).Ease(EaseType.Linear));
			}			
			
			yield return tween.WaitForCompletion();
		}
		else
		{
			panel.localPosition = position;
		}	
		
		panelTweening = false;
		Global.interactable = true;
		
		if(panelAutoActive)
			panel.gameObject.SetActive(mPanelVisible);
	}

	/// <summary>
	/// Showing puts a mask instance at this popup's sibling index so that it draws just behind the
	/// popup, sizes it to the parent and fades its alpha to 0.6 over 0.4 seconds. Hiding fades it
	/// to 0 and then destroys it; Kill first stops any fade still running.
	/// </summary>
	private void SecondBlackMaskVisible(bool show)
	{
		if(transform.parent == null)
		{
			Debug.LogError("parent == null:" + transform.name);
			return;
		}

		if(show)
		{
			int index = transform.GetSiblingIndex();
            GameObject temp = Instantiate(Global.assets.secondBlackMask) as GameObject;
            secondBlackMask = temp.GetComponent<Image>();
			secondBlackMask.transform.SetParent(transform.parent);
			secondBlackMask.transform.SetSiblingIndex(index);
			secondBlackMask.transform.localScale = Vector3.one;
			secondBlackMask.transform.localPosition = Vector3.zero;
			secondBlackMask.GetComponent<RectTransform>().sizeDelta = (transform.parent as RectTransform).rect.size;
			
			Color color = secondBlackMask.color;
			color.a = 0.6f;
			HOTween.Kill(secondBlackMask);
			HOTween.To(secondBlackMask, 0.4f, "color", color);
		}
		else
		{
			Color color = secondBlackMask.color;
			color.a = 0;
			HOTween.Kill(secondBlackMask);
			HOTween.To(secondBlackMask, 0.4f, new TweenParms().Prop("color", color).OnComplete(()=>{
				Destroy(secondBlackMask.gameObject);
			}));
		}
	}
}
