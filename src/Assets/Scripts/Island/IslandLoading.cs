/*
 * Shows loading progress as localized percentage text, and lets that text be shown or hidden.
 */
using UnityEngine;
using UnityEngine.UI;

public class IslandLoading : MonoBehaviour
{
    public Text text;

    /// <summary>
    /// Starts at -1 so the first assignment in Awake differs and writes the text.
    /// </summary>
    private float mProgress = -1;

    private void Awake()
    {
        progress = 0;
    }

    public float progress
    {
        set
        {
            // Clamped to 0..1 and shown with no decimals: 0.456 becomes "46" in place of
            // {PROGRESS}. The text changes only when the clamped value does.
            value = Mathf.Clamp01(value);
            if (value != mProgress)
            {
                mProgress = value;
                text.text = Language.GetText("Island.progress").Replace("{PROGRESS}", (mProgress * 100).ToString("F0"));
            }
        }
        get
        {
            return mProgress;
        }
    }

    public bool progressActive
    {
        set
        {
            text.gameObject.SetActive(value);
        }
        get
        {
            return text.gameObject.activeSelf;
        }
    }
}
