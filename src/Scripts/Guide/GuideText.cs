/*
 * Drives guide text panels that are children of this object, faded through one shared CanvasGroup.
 * Each Show first kills any running fade and hides every child, so only one panel shows at a time.
 * Panels with a "Dialog" child take the shared next button and role; HideAll returns both here.
 * One Show fades the whole group in, and the other fades a panel's first two children in
 * separately. Hide can fade out and hide everything once the fade ends.
 */
using UnityEngine;
using Holoville.HOTween;

public class GuideText : MonoBehaviour
{
    public GameObject welcome;//欢迎
    public GameObject introduce;//介绍
    public GameObject buyBuilding;//购买建筑
    public GameObject toPlay;//去玩玩
    public GameObject attack1;//进攻
    public GameObject attack2;//进攻
    public GameObject shield;//防护盾
    public GameObject revenge;//复仇
    public GameObject useSkill;//使用技能
    public GameObject steal;//偷
    public GameObject moneyEnough;//钱数足够
    public GameObject buildSuccess;//成功了
    public GameObject role;

    public GameObject nextButton;
    public CanvasGroup canvasGroup;
    public static float duration = 0.5f;

    void Awake()
    {
        canvasGroup.alpha = 0;
        HideAll();
    }

    public void Show(GameObject go, bool animation, float delay = 0)
    {
        HOTween.Kill(canvasGroup);
        HideAll();
        go.SetActive(true);
        if(go.transform.Find("Dialog") != null)
        {
            nextButton.transform.SetParent(go.transform, false);
            role.transform.SetParent(go.transform, false);
            role.SetActive(true);
        }

        if(animation)
        {
            canvasGroup.alpha = 0;
            // The fade starts from 0 and reaches full alpha over duration seconds after the delay.
            HOTween.To(canvasGroup, duration, new TweenParms().Prop("alpha", 1).Delay(delay));
        }
        else
        {
            canvasGroup.alpha = 1;
        }
    }

    public void Show(GameObject go, float firstLineDelay = 0, float secondLineDelay = 1)
    {
        // A panel with fewer than two children is ignored, leaving the current display unchanged.
        if (go.transform.childCount < 2) return;
        HOTween.Kill(canvasGroup);
        HideAll();

        var cg1 = go.transform.GetChild(0).gameObject.AddComponent<CanvasGroup>();
        cg1.alpha = 0;
        var cg2 = go.transform.GetChild(1).gameObject.AddComponent<CanvasGroup>();
        cg2.alpha = 0;
        go.SetActive(true);
        // The group is shown at once, and only the two lines fade in, each after its own delay.
        canvasGroup.alpha = 1;
        HOTween.To(cg1, duration, new TweenParms().Prop("alpha", 1).Delay(firstLineDelay));
        HOTween.To(cg2, duration, new TweenParms().Prop("alpha", 1).Delay(secondLineDelay));
    }

    public void Hide(bool animation, float delay = 0)
    {
        HOTween.Kill(canvasGroup);
        if(animation)
        {
            // HideAll runs on completion, so the panel stays active until alpha reaches 0.
            HOTween.To(canvasGroup, duration, new TweenParms().Prop("alpha", 0).Delay(delay).OnComplete(HideAll));
        }
        else 
        {
            canvasGroup.alpha = 0;
            HideAll();
        }
    }

    private void HideAll()
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            var child = transform.GetChild(i);
            if (child.gameObject.activeSelf) child.gameObject.SetActive(false);
        }
        // Parenting back without keeping world position restores the button's and role's local
        // layout under this object.
        nextButton.transform.SetParent(transform, false);
        nextButton.SetActive(false);
        role.transform.SetParent(transform, false);
        role.SetActive(false);
    }
}
