/*
 * Captures Unity log messages into a chain of UI Text blocks, filling each block up to 10,000
 * characters before moving on to the next. It shows its panel on a downward swipe when the
 * feedback flag allows it. One instance lives across scenes, and the static instance property
 * loads the prefab on demand. Public button methods clear, hide, close, fade or stop auto-scroll.
 */
using UnityEngine;
using UnityEngine.UI;
using Lean;

public class Logger : MonoBehaviour
{
    public  Text[]      textList;
    public  GameObject  panel;
    public  Image       alphaControll;
    public  CanvasGroup buttonGroup;
    public  CanvasGroup contentGroup;
    public  ScrollRect  contentPanelScrollRect;
    public  Image       holdButtonImage;
    public  float       lowAlpha       = 0.4f;
    public  float       highAlpha      = 0.9f;
    bool                isLowAlpha;

    static  bool        mIsEnabled     = false;

    int     textListIndex;
    bool    isHold;

    static Logger mInstance = null;

    void Awake()
    {
        DontDestroyOnLoad(gameObject);

        // The first Logger to wake claims the static slot. Later copies also persist across
        // scenes, but they never replace it.
        if(mInstance == null)
        {
            mInstance = GetComponent<Logger>();
        }
        alphaControll.color = new Color(1, 1, 1, highAlpha);
        buttonGroup.alpha = highAlpha;
    }

    void OnEnable()
    {
        Application.logMessageReceived += LogText;

        LeanTouch.OnFingerSwipe += OnFingerSwipe;	
    }

    void OnDisable()
    {
        Application.logMessageReceived -= LogText;

        LeanTouch.OnFingerSwipe -= OnFingerSwipe;	
        
    }

    void OnFingerSwipe(LeanFinger finger){
        SwipeDirection direction = finger.Direction;
        
        if(direction == SwipeDirection.Down && FeedbackPanel.Commond.showLogger)
        {
            instance.OnShow();
        }
    }



    public void LogText(string condition, string stacktrace, LogType type)
    {
        if(textListIndex >= textList.Length)
        {
            return;
        }

        int stringMaxLength = 10000;
        // Room left is 10,000 minus what the current block holds. For example, a block with 9,990
        // characters leaves 10, so a 20-character message advances to the next block. Once the
        // index passes the last block, all further messages are dropped.
        int textLength = stringMaxLength - textList[textListIndex].text.Length;

        string log = condition;

        if(log.Contains("rank/get/"))
		{
			return;
		}

        if(log.Length > textLength)
        {
            textListIndex++;
        }
        if(textListIndex >= textList.Length)
        {
            return;
        }
        if(type == LogType.Warning)
        {
            log = "<color=#FFFF00>" + log + "</color>";
        }
        else if(type == LogType.Error)
        {
            log = "<color=#FF0000>" + log + "</color>";
        }
        // Prefixes a blue timestamp in rich-text markup; for example, Time.time 12.5 becomes
        // [0012.500].
        log = "<color=#0000ffff>["+Time.time.ToString ("0000.000")+"]</color>" + (log + "\n");
        textList[textListIndex].text += log;

        // When not held, a normalized position of (0,0) scrolls to the bottom so the newest entry
        // stays visible.
        if(!isHold)
        {
            contentPanelScrollRect.normalizedPosition = new Vector2(0, 0);
        }
    }


    public static Logger instance
    {
        get
        {
            // Instantiate runs the prefab's Awake, which fills mInstance, so the return below sees
            // the new object.
            if(mInstance == null)
            {
                GameObject go = Resources.Load<GameObject>("Prefabs/Common/Logger");
                GameObject.Instantiate(go);
                go = null;
            }
            
            return mInstance;
        }
    }
    
    public static bool isEnabled
    {
        get
        {
            return mIsEnabled;
        }
        set
        {
            mIsEnabled = value;
        }
    }

    public void OnClose()
    {
        GameObject.Destroy(gameObject);
        FeedbackPanel.Commond.showLogger = false;
    }

    public void OnHide()
    {
        panel.SetActive(false);
    }

    public void OnClear()
    {
        for(int i = 0; i < textList.Length; i++)
        {
            textList[i].text = string.Empty;
        }
    }

    public void OnShow()
    {
        panel.SetActive(true);
    }

    public void OnAlphaChange(){
        // raycastTarget takes the value from before the toggle. Switching to low alpha sets it
        // false, so touches pass through the faded panel; switching back to high alpha sets it
        // true.
        alphaControll.raycastTarget = isLowAlpha;
        isLowAlpha = !isLowAlpha;
        alphaControll.color = isLowAlpha ? new Color(1, 1, 1, lowAlpha) : new Color(1, 1, 1, highAlpha);
        buttonGroup.alpha = isLowAlpha ? lowAlpha : highAlpha;
        contentGroup.alpha = isLowAlpha ? lowAlpha : highAlpha;
    }

    public void OnHold(){
        // While held, new messages no longer scroll the view, and the red button marks that state.
        isHold = !isHold;
        if (isHold)
        {
            holdButtonImage.color = Color.red;
            
        }
        else
        {
            holdButtonImage.color = Color.white;
            
        }
    }
}
