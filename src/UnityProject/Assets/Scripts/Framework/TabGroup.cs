/*
 * Turns an array of Buttons into a single-selection tab strip. Start wraps each button in a
 * TabButtonHandler. On click, while interactable is true, the handler writes its position into
 * selectedIndex. The selectedIndex setter disables the chosen button, recolors every button's
 * label and outline, then raises onChanged. OnDestroy unhooks the handlers so the buttons stop
 * calling into this group.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class TabGroup : MonoBehaviour {

    
	public UnityAction<int> onChanged;

	public Button[] buttons;

    public TabButtonHandler[] handlers; 

	[HideInInspector]
	public bool interactable = true;

    public Color selectedColor = new Color32(195, 249, 251, 255);
    public Color noSelectedColor = Color.white;
    public Color selectedOutlineColor = new Color32(11, 132, 111, 255);
    public Color noSelectedOutlineColor = new Color32(36, 169, 154, 255);

    /// <summary>
    /// -1 means no tab is selected; the setter also maps any out-of-range value to -1.
    /// </summary>
    private int mSelectedIndex = -1;

    void Start()
    {
        int length = buttons.Length;
        // Handlers are built from buttons here, so whatever the Inspector put in handlers is
        // replaced.
        handlers = new TabButtonHandler[length];
        for (int i = 0; i < length; i++)
        {
            handlers[i] = new TabButtonHandler(buttons[i], this, i);
        }
    }

    void OnDestroy()
    {
        if(handlers != null)
        {
            int length = handlers.Length;
            for (int i = 0; i < length; i++ )
            {
                handlers[i].OnDestroy();             
            }
        }
    }

    public int selectedIndex
    {
        get
        {
            return mSelectedIndex;
        }
        set
        {          
            int length = buttons.Length;
            // Example: with 3 buttons, setting 5 or -2 both become -1. That clears every tab and,
            // if a tab had been selected, still fires onChanged(-1).
            if (value < 0 || value >= length)
                value = -1;
            if (mSelectedIndex == value)
                return;
            mSelectedIndex = value;
            for (int i = 0; i < length; i++ )
            {                
				var text = (Text)null;
                // The selected tab is made non-interactable, so clicking it again cannot fire.
                buttons[i].interactable = i != mSelectedIndex;
                text = buttons[i].GetComponentInChildren<Text>();
                if(text != null)
                {
                    text.color = i == mSelectedIndex ? selectedColor : noSelectedColor;
                    // The Outline is searched from the label's object downward, so it must sit on
                    // the Text or below it.
                    var outline = text.GetComponentInChildren<Outline>();
                    if(outline != null)
                    {
                        outline.effectColor = i == mSelectedIndex ? selectedOutlineColor : noSelectedOutlineColor;
                    }
                }                
            }
            if (onChanged != null)
                onChanged(mSelectedIndex);
        }
    }

    /// <summary>
    /// Remembers one button's position; its click listener is added in the constructor and removed
    /// in OnDestroy.
    /// </summary>
    public class TabButtonHandler
    {
        private TabGroup group;
        private int index;
        private Button button;

        public TabButtonHandler(Button button, TabGroup group, int index)
        {
            this.button = button;
            this.group = group;
            this.index = index;
			button.onClick.AddListener(OnClick);
        }

        public void OnDestroy()
        {
			button.onClick.RemoveListener(OnClick);
            button = null;
            group = null;
        }

        void OnClick()
        {
			if (group.interactable)
				group.selectedIndex = index;
        }
    }

}
