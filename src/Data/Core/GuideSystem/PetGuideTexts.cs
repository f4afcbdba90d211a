/*
 * Keeps the guide's text panels as children and shows one at a time by fading a shared CanvasGroup
 * with HOTween. Show hides every child, activates the chosen one and, if it has a "Dialog" child,
 * moves the role figure under it. Hide fades out, then deactivates every child and returns the
 * role to this object.
 */
using UnityEngine;
using Holoville.HOTween;

public class PetGuideTexts : MonoBehaviour
{
    /// <summary>
    /// Fade length in seconds for both directions, shared by all instances.
    /// </summary>
    public static float duration = .5f;

    public GameObject getNewPet, skillInfo, toUIPet, introMana, feed, levelUp;

    public GameObject role;

    public CanvasGroup canvasGroup;

    void Awake()
    {
        canvasGroup.alpha = 0f;
        HideAll();
    }

    /// <summary>
    /// Killing tweens first stops a pending Hide's OnComplete from deactivating the panel just
    /// shown. Delay only postpones the fade-in; without animation the alpha jumps to 1.
    /// </summary>
    public void Show(GameObject go, bool animation, float delay = 0)
    {
        HOTween.Kill(canvasGroup);
        HideAll();
        go.SetActive(true);
        if (go.transform.Find("Dialog") != null)
        {
            // With false, the role keeps its local offset inside whichever panel it joins.
            role.transform.SetParent(go.transform, false);
            role.SetActive(true);
        }
        if (animation)
        {
            canvasGroup.alpha = 0f;
            HOTween.To(canvasGroup, duration, new TweenParms().Prop("alpha", 1).Delay(delay));
        }
        else canvasGroup.alpha = 1f;
    }


    /// <summary>
    /// An animated hide leaves the panels active until the fade ends; otherwise they go at once.
    /// </summary>
    public void Hide(bool animation, float delay = 0)
    {
        HOTween.Kill(canvasGroup);
        if (animation)
            HOTween.To(canvasGroup, duration,
                       new TweenParms().Prop("alpha", 0).Delay(delay).OnComplete(HideAll));
        else { canvasGroup.alpha = 0f; HideAll(); }
    }

    /// <summary>
    /// Deactivates every direct child, then reparents the role back here and hides it.
    /// </summary>
    void HideAll()
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            Transform child = transform.GetChild(i);
            child.gameObject.SetActive(false);
        }
        role.transform.SetParent(transform, false);
        role.SetActive(false);
    }

}
