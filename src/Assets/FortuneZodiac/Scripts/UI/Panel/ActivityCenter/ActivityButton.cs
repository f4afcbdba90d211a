/*
 * Toggles a stack of buttons by tweening a VerticalLayoutGroup's spacing between two values. Minus
 * one child's height piles the children on top of each other, and zero lays them out apart.
 */
using Holoville.HOTween;
using UnityEngine;
using UnityEngine.UI;

public class ActivityButton : MonoBehaviour
{
    VerticalLayoutGroup verticalLayout;
    bool btnsActive { set { for (int i = 0, count = verticalLayout.transform.childCount; i < count; i++) verticalLayout.transform.GetChild(i).gameObject.SetActive(value); } }

    bool isOpen;

    float distance;
    void Awake()
    {
        verticalLayout = transform.parent.GetChild(0).GetComponent<VerticalLayoutGroup>();
    }

    void Start()
    {
        var btn = GetComponent<Button>();
        btn.onClick.AddListener(OnClick);
        distance = verticalLayout.transform.GetChild(0).GetComponent<LayoutElement>().preferredHeight;
        // Negative first-child height; for example, 80 gives spacing -80, which collapses
        // equal-height children onto one spot.
        distance = -distance;
        verticalLayout.spacing = distance;
        btnsActive = false;
    }

    void OnClick ()
    {
        // Children are activated before either tween so they show while moving. isOpen is flipped
        // before OnComplete runs, so only a closing tween deactivates them.
        btnsActive = true;
        HOTween.Kill(transform);
        HOTween.To(verticalLayout, 0.3f, new TweenParms().
            Prop("spacing", isOpen ? distance : 0).
            OnComplete(() =>
            {
                if (!isOpen)
                    btnsActive = false;
            }));
        isOpen = !isOpen;
    }
}
