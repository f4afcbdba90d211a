/*
 * Dims the screen with a reference count: each "BlackMaskActive" true adds one and each false
 * removes one, never going below 0. The mask is visible while the count is above 0, and its alpha
 * fades to 0.6 or to 0 over 0.3 seconds, with a fade-out delay of 0.4 seconds.
 */
using UnityEngine;
using UnityEngine.UI;

public class BlackMask : MonoBehaviour 
{
	private Image image;
	private Color color;

	private float mAlpha;
	private bool mVisible;

	public static int activeTimes = 0;
	
	private void Awake()
	{
		activeTimes = 0;
		image = GetComponent<Image>();
		color = image.color;
		color.a = 0;
		image.color = color;
		gameObject.SetActive(false);

		EventCenter.AddListener("BlackMaskActive", OnBlackMaskActive);
    }
    
    private void OnDestroy()
	{
		EventCenter.RemoveListener("BlackMaskActive", OnBlackMaskActive);
    }

	private void OnBlackMaskActive(object args)
	{
		bool active = (bool)args;
		// This checks whether the Unity object has already been destroyed.
		if(!this) return;
		if(active)
		{
			activeTimes ++;
		}
		else
		{
			activeTimes --;
			// Example: two true events followed by three false events leave the count at 0, not
			// -1.
			if(activeTimes <= 0) 
			{
				activeTimes = 0;
			}			
		}	
		visible = (activeTimes > 0);
	}

	private void OnTweenComplete()
	{
		if(!mVisible)
		{
			gameObject.SetActive(false);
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
			if(mVisible == value) return;
			
			mVisible = value;

			// The object is turned on for both fades, and OnTweenComplete turns it off after a
			// fade-out.
			gameObject.SetActive(true);
			Holoville.HOTween.HOTween.Kill(image);
			color.a = mVisible ? 0.6f : 0;
			float delay = mVisible ? 0 : 0.4f;
			Holoville.HOTween.HOTween.To(image, 0.3f, new Holoville.HOTween.TweenParms()
			                             .Prop("color", color)
			                             .OnComplete(OnTweenComplete)
			                             .Delay(delay));
		}
	}
}
