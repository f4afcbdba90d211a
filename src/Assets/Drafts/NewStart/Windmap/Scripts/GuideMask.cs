/*
 * Covers the screen around a rectangular hole over a target, using four panels laid out around
 * clickArea. LateUpdate tracks the target's position, lossy scale and rect, and resizes and moves
 * clickArea when any of them changes. It then calls Reposition whenever the mask size or the
 * clickArea geometry differs from the cached values. Reposition rounds clickArea, sizes
 * clickAreaChild and derives each panel's size and centre offset. Show and Hide fade the
 * CanvasGroup with HOTween, and Hide deactivates the object when the fade ends.
 */
using UnityEngine;
using UnityEngine.UI;
using Holoville.HOTween;
using Holoville.HOTween.Core;

[ExecuteInEditMode]
public class GuideMask : MonoBehaviour 
{
	public RectTransform top;
	public RectTransform bottom;
	public RectTransform right;
	public RectTransform left;
	public RectTransform clickArea;
	public RectTransform clickAreaChild;

	private Vector2 totalSize;
	private Vector2 clickSize;
	private Vector2 clickAnchoredPosition;
	/// <summary>
	/// Height at which the clickAreaChild image is drawn when it is shrunk into a short, wide hole;
	/// see Reposition.
	/// </summary>
	private float clickAreaChildImageHeight = 190;

	private GuideMaskTarget mTarget;
	private Vector3 targetPosition;
	private Vector3 targetLossyScale;
	private Rect targetRect;
	
	private static float duration = 0.5f;
	
	void Start()
	{
		Reposition();
	}
	
	void OnDisable()
	{
		target = null;
	}
	
	void LateUpdate()
	{
		if (mTarget != null && mTarget.rectTransform != null && mTarget.canvas != null)
		{
			Vector3 position = mTarget.rectTransform.position;
			
			Vector3 lossyScale = mTarget.rectTransform.lossyScale;
			
			Rect rect = mTarget.rectTransform.rect;

			// Recomputes only when the target moved, rescaled or changed its rect; the target
			// setter zeroes these caches so that a new target is measured on the next frame.
			if (this.targetPosition != position || this.targetLossyScale != lossyScale || this.targetRect != rect)
			{
				this.targetPosition = position;
				this.targetLossyScale = lossyScale;
				this.targetRect = rect;

				Vector2 size = new Vector2();

				Vector3 point = mTarget.rectTransform.TransformPoint(targetRect.center + mTarget.screenOffset);

				if (mTarget.canvas.renderMode == RenderMode.ScreenSpaceOverlay)
				{
					// The rect size times the target's lossy scale gives world units, which match
					// screen pixels on an overlay canvas. Dividing by clickArea's lossy scale
					// converts that to clickArea's local units before target.scale is applied.
					size.x = (targetRect.width * targetLossyScale.x) / clickArea.lossyScale.x;
					size.y = (targetRect.height * targetLossyScale.y) / clickArea.lossyScale.y;
					clickArea.sizeDelta = Vector2.Scale(size, mTarget.scale);
					clickArea.position = point;
				}
				else
				{
					Rect screenRect;

					if (UIUtils.IsUILayer(mTarget.canvas.gameObject))
					{
						screenRect = UIUtils.UISpaceToScreen(mTarget.rectTransform);
					}
					else
					{
						screenRect = UIUtils.WorldSpaceToScreen(mTarget.rectTransform);
					}
					
					// UIUtils returns the target's rect already in screen coordinates, so only the
					// division by clickArea's lossy scale is needed.
					size.x = screenRect.width / clickArea.lossyScale.x;
					size.y = screenRect.height / clickArea.lossyScale.y;
					clickArea.sizeDelta = Vector2.Scale(size, mTarget.scale);
					clickArea.position = screenRect.center + mTarget.screenOffset;
				}
			}
		}
		
		RectTransform t = transform as RectTransform;

		// Re-layout also runs when the mask itself is resized or clickArea is changed from
		// elsewhere, not only after the target moves.
		if (totalSize != t.sizeDelta || clickSize != clickArea.sizeDelta || clickAnchoredPosition != clickArea.anchoredPosition)
		{
			Reposition();
		}
	}
	
	public void Show(GuideMaskTarget target, bool animation)
	{
		this.target = target;
		
		Show(animation);
	}
	
	public void Show(bool animation)
	{
		gameObject.SetActive(true);
		
		if (canvasGroup == null)
		{
			canvasGroup = GetComponent<CanvasGroup>();
		}
		
		if (canvasGroup != null)
		{
			if (animation)
			{
				// Killing running tweens first stops an earlier fade from continuing against this
				// one.
				HOTween.Kill(canvasGroup);
				HOTween.To(canvasGroup, duration, new TweenParms()
				    .Prop("alpha", 0.8f)
				);
			}
			else
			{
				canvasGroup.alpha = 1;
			}
		}
	}
	
	public void Hide(bool animation)
	{

		// canvasGroup is only fetched in Show, so calling Hide before any Show deactivates the
		// object immediately.
		if (canvasGroup != null)
		{
			if (animation)
			{
				HOTween.Kill(canvasGroup);
				HOTween.To(canvasGroup, duration, new TweenParms()
				    .Prop("alpha", 0)
				    .OnComplete(Deactive)
				);
			}
			else
			{
				canvasGroup.alpha = 0;
				Deactive();
			}

		}
		else
		{
			Deactive();
		}
	}
	
	private void Deactive()
	{
		gameObject.SetActive(false);
	}
	
	public bool sliced
	{
		set 
		{
			Image image = clickAreaChild.GetComponent<Image>();
			image.type = value ? Image.Type.Sliced :  Image.Type.Simple;
		}
	}

	private CanvasGroup canvasGroup;

	public GuideMaskTarget target
	{
        get { return mTarget; }
		
        set
        {
			// Assigning the current target is ignored, so the cached geometry is not reset.
			if (mTarget == value)
			{
				return;
			}

			// Zeroed caches make the next LateUpdate normally see a change and measure the new
			// target.
			targetPosition = Vector3.zero;
			targetLossyScale = Vector3.zero;
			targetRect = new Rect();
			clickArea.anchoredPosition = Vector2.zero;
			clickArea.sizeDelta = Vector2.zero;

			mTarget = value;

			if (mTarget != null && mTarget.rectTransform != null)
			{
				// The canvas is looked up once per assignment; LateUpdate ignores a target whose
				// canvas was not found.
				mTarget.canvas = mTarget.rectTransform.GetComponentInParent<Canvas>();
			}
		}
	}
	
	protected void Reposition()
	{
		RectTransform rectTransform = transform as RectTransform;
		rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, rectTransform.sizeDelta.y);
		
		// Size and position are rounded to whole units before caching, so the comparisons in
		// LateUpdate use these rounded values.
		clickArea.sizeDelta = new Vector2(Mathf.Round(clickArea.sizeDelta.x), Mathf.Round(clickArea.sizeDelta.y));
		clickArea.anchoredPosition = new Vector2(Mathf.Round(clickArea.anchoredPosition.x), Mathf.Round(clickArea.anchoredPosition.y));

		clickAreaChild.anchoredPosition = Vector2.zero;
		float scale = 1;
		// A hole shorter than 190 and wider than it is tall uses a sliced image drawn 190 high and
		// scaled down. For example, a 380x95 hole gives scale 0.5 and a 760x190 child at local
		// scale 0.5, so the child shows at 380x95.
		if (clickArea.sizeDelta.y < clickAreaChildImageHeight && clickArea.sizeDelta.x > clickArea.sizeDelta.y)
		{
			sliced = true;
			scale = clickArea.sizeDelta.y / clickAreaChildImageHeight;
			clickAreaChild.sizeDelta = new Vector2(clickArea.sizeDelta.x / scale, clickAreaChildImageHeight);

		}
		else
		{
			sliced = false;
			clickAreaChild.sizeDelta = new Vector2(clickArea.sizeDelta.x, clickArea.sizeDelta.y);
		}

		clickAreaChild.localScale = scale * Vector3.one;

		totalSize = rectTransform.sizeDelta;
		clickSize = clickArea.sizeDelta;
		clickAnchoredPosition = clickArea.anchoredPosition;
		
		// Sizes are measured from the mask's centre. With a 1000x2000 mask and a 200x100 hole at
		// (100, 200), top is 750 high and bottom is 1150 high, while right is 300 wide and left is
		// 500 wide, each as tall as the hole.
		Vector2 topSizeDelta = new Vector2(totalSize.x, totalSize.y / 2 - clickAnchoredPosition.y - clickSize.y / 2);
		Vector2 bottomSizeDelta = new Vector2(totalSize.x, totalSize.y / 2 + clickAnchoredPosition.y - clickSize.y / 2);
		Vector2 rightSizeDelta = new Vector2(totalSize.x / 2 - clickAnchoredPosition.x - clickSize.x / 2, clickSize.y);
		Vector2 leftSizeDelta = new Vector2(totalSize.x / 2 + clickAnchoredPosition.x - clickSize.x / 2, clickSize.y);
		
		// Each offset puts the panel against the mask edge. Top at y 625 spans 250 to 1000,
		// meeting the hole's top edge at 200 + 50; right at x 350 spans 200 to 500.
		Vector2 topPosition = new Vector2(0, (totalSize.y - topSizeDelta.y) / 2);
		Vector2 bottomPosition = new Vector2(0, -(totalSize.y - bottomSizeDelta.y) / 2);
		Vector2 rightPosition = new Vector2((totalSize.x - rightSizeDelta.x) / 2, clickAnchoredPosition.y);
		Vector2 leftPosition = new Vector2(-(totalSize.x - leftSizeDelta.x) / 2, clickAnchoredPosition.y);

		RepositionChild(top, 	topSizeDelta, 		topPosition);
		RepositionChild(bottom, bottomSizeDelta, 	bottomPosition);
		RepositionChild(right, 	rightSizeDelta, 	rightPosition);
		RepositionChild(left, 	leftSizeDelta, 		leftPosition);
	}
	
	private void RepositionChild(RectTransform child, Vector2 sizeDelta, Vector2 anchoredPosition)
	{
		// A panel that is itself a GuideMask keeps its hole fixed on screen: its clickArea world
		// position is saved, restored after the resize, and then laid out again.
		GuideMask mask = child.GetComponent<GuideMask>();
		
		if (mask != null)
		{
			Vector3 position = mask.clickArea.position;

			child.sizeDelta = sizeDelta;
			child.anchoredPosition = anchoredPosition;
			
			mask.clickArea.position = position;
			
			mask.Reposition();
		}
		else
		{
			child.sizeDelta = sizeDelta;
			child.anchoredPosition = anchoredPosition;
		}
	}
}
