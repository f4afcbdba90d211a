/*
 * Static access to the pet background popup, found among the children in Awake. Show and Hide
 * start the popup's tween only when its active state differs, so repeated calls are harmless.
 * Awake must run before either call.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIPetBG : MonoBehaviour
{

    static Popup popUp;
    void Awake()
    {
        popUp = GetComponentInChildren<Popup>();
    }

    public static void Show()
    {
        if (!popUp.gameObject.activeInHierarchy)
            CoroutineProxy.Start(popUp.Show(false));
    }

    public static void Hide()
    {
        if (popUp.gameObject.activeInHierarchy)
            CoroutineProxy.Start(popUp.Hide(false));
    }
}
