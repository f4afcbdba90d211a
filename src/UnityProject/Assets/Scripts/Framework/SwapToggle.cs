/*
 * Flips a two-state flag on each click of the sibling Button and shows onSprite or notOnSprite on
 * the sibling Image to match. AddListener and RemoveListener pass through to that same Button's
 * click event.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class SwapToggle : MonoBehaviour {

    public Sprite onSprite;
    public Sprite notOnSprite;

	public string onLanguageKey;
	public string notOnLanguageKey;

	public string textKey;

	private Image image;
    private Button button;

    /// <summary>
    /// Starts true, so the first click sets it false and shows notOnSprite.
    /// </summary>
    private bool mIsOn = true;		    

    void Awake()
    {
        button = GetComponent<Button>();
        if (button != null)
        {
            button.onClick.AddListener(OnSwap);
        }
    }
    

    void OnSwap()
    {
        isOn = !isOn;
    }

    public void AddListener(UnityAction action)
    {
        button.onClick.AddListener(action);
    }

    public void RemoveListener(UnityAction action)
    {
        button.onClick.RemoveListener(action);
    }

	public bool isOn { 
		get {
			return mIsOn;
		}
		set {
			// Assigning the current value does nothing, so the sprite is only rewritten on a real
			// change.
			if (mIsOn == value)
				return;
			mIsOn = value;
			if(image == null)
				image = GetComponent<Image>();
			image.sprite = mIsOn ? onSprite : notOnSprite;
		}
    }

   
}
