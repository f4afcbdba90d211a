/*
 * Places a content object over a target so it follows the target on screen, appearing only after a
 * delay. Show stores the time at which content should appear, and Hide pushes that time to
 * float.MaxValue. Update turns that time into visibility each frame, then calls Reposition.
 * Reposition converts the target's centre plus offset into a screen point, picking the camera from
 * the target's Canvas render mode. It skips work while the target has not moved since the last
 * placement.
 */
using UnityEngine;

public class GuideClick : MonoBehaviour 
{
	public Transform content;
	private bool mVisible;
	private GuideClickTarget mTarget;
	private Vector3 targetPosition;
	private float showTime = float.MaxValue;
	
	void Awake()
	{
		content.gameObject.SetActive(false);
		// Sentinel position that differs from any ordinary target position, so the first
		// Reposition is not skipped.
		targetPosition = -1000f * Vector3.one;
	}
	
	void Update()
	{
		// Strict comparison: Show(0) at time 10 sets showTime to 10, so content appears on a later
		// frame once Time.time exceeds 10.
		visible = Time.time > showTime;

		Reposition();
	}
	
	private void Reposition()
	{
		if (mTarget != null && mTarget.transform != null && content.gameObject.activeSelf && this.targetPosition != mTarget.transform.position)
		{
			bool overlay = false;

			RectTransform canvasTransform = mTarget.transform as RectTransform;
			
			Camera camera = null;

			if (canvasTransform != null)
			{    
				Canvas canvas = canvasTransform.GetComponentInParent<Canvas>();

				if (canvas != null)
				{
					if (canvas.renderMode == RenderMode.ScreenSpaceOverlay)
					{
						overlay = true;
					}
					else if (canvas.renderMode == RenderMode.ScreenSpaceCamera)
					{
						camera = canvas.worldCamera;
					}
					else if (canvas.renderMode == RenderMode.WorldSpace)
					{
						camera = Global.camera.cameraComponent;
					}
				}

				Vector3 point = canvasTransform.TransformPoint((Vector3)canvasTransform.rect.center + mTarget.localOffset);

				// An overlay canvas already works in screen coordinates, so the world point is
				// used unchanged; otherwise it is projected through the chosen camera.
				content.position = overlay || camera == null ? point : camera.WorldToScreenPoint(point);
			}
			else
			{
				Vector3 localPoint = mTarget.transform.localPosition + mTarget.localOffset;

				Vector3 point = mTarget.transform.parent == null ? localPoint : mTarget.transform.parent.TransformPoint(localPoint);

				content.position = Global.camera.cameraComponent.WorldToScreenPoint(point);
			}

			content.localScale = Vector3.one * mTarget.scale;

			targetPosition = mTarget.transform.position;
		} 
	}
	
	public void Show(float delay = 0)
	{
		showTime = Time.time + delay;
	}

	public void Show(GuideClickTarget target, float delay = 0)
	{
		this.target = target;

		showTime = Time.time + delay;
	}
	
	public void Hide()
	{
		showTime = float.MaxValue;
	}

	public bool hidden
	{
		get
		{
			return showTime == float.MaxValue;
		}
	}

	public GuideClickTarget target
	{
		get
		{
			return mTarget;
		}
		
		set
		{
			mTarget = value;
			
			targetPosition = -1000f * Vector3.one;

			Reposition();
		}
	}

	private bool visible
	{
		get 
		{ 
			return mVisible; 
		}
		
		set 
		{
			if (mVisible == value)
			{
				return;
			}
			
			mVisible = value;

			content.gameObject.SetActive(mVisible);

			// Reassigning the same target resets the cached position; content that just became
			// active is then placed at once instead of waiting for the target to move.
			target = mTarget;
		}
	}
}
