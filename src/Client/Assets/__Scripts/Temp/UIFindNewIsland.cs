/*
 * Drives a panel whose children are information blocks shown one at a time. Each Show hides every
 * child, activates one, and fades in either the shared canvas group or the child's first two lines
 * with HOTween. Hide fades out and then deactivates all children. Killing the canvas group's
 * tweens first keeps an older fade from finishing over a newer one.
 */
using System.Collections;
using Holoville.HOTween;
using UnityEngine;

public class UIFindNewIsland : MonoBehaviour {

    public GameObject CannonInfo;
    public GameObject IslandInfo;
    public GameObject RewardInfo;
    public CanvasGroup canvasGroup;
    public bool isShowingPet = false;
    public PlumpText rewardMoney;
    public PlumpText rewardEnergy;
    public static float duration = 0.5f;

    void Awake() {
        canvasGroup.alpha = 0.0f;
    }

    public void InitRewardInfo(string money, string tili) {
        rewardMoney.text = "$" + money;
        rewardEnergy.text = string.Format(Language.GetText("UI.shop.spin"), tili);
    }

    public void OnPetInfoClose() {
        StartCoroutine(HidePet());
    }

    /// <summary>
    /// Shows the loading indicator until pets finish loading; with no pet data it reports a network
    /// problem and leaves isShowingPet unchanged.
    /// </summary>
    IEnumerator HidePet() {
        Global.loadingActive = true;
        while (Pet.isLoading)
            yield return null;
        Global.loadingActive = false;

        if (Pet.datas.Count <= 0) {
            NetUtils.BadNetwork();
            yield break;
        }

        isShowingPet = false;
        PetCameraController.ResetCameraState();
    }

    public void Show(GameObject go, bool animation, float delay = 0) {
        HOTween.Kill(canvasGroup);
        HideAll();
        go.SetActive(true);
        if (animation) {
            canvasGroup.alpha = 0.0f;
            HOTween.To(canvasGroup, duration, new TweenParms()
                .Prop("alpha", 1)
                .Delay(delay)
            );
        } else {
            canvasGroup.alpha = 1.0f;
        }
    }

    /// <summary>
    /// Needs at least two children. The first and second fade in separately, by default at once and
    /// one second later, while the panel itself turns fully opaque.
    /// </summary>
    public void Show(GameObject go, float firstLineDelay = 0, float secondLineDelay = 1) {
        if (go.transform.childCount < 2)
            return;

        HOTween.Kill(canvasGroup);
        HideAll();
        CanvasGroup cg1 = go.transform.GetChild(0).gameObject.AddComponent<CanvasGroup>();
        cg1.alpha = 0.0f;
        CanvasGroup cg2 = go.transform.GetChild(1).gameObject.AddComponent<CanvasGroup>();
        cg2.alpha = 0.0f;
        go.SetActive(true);
        canvasGroup.alpha = 1.0f;

        HOTween.To(cg1, duration, new TweenParms()
            .Prop("alpha", 1)
            .Delay(firstLineDelay)
        );
        HOTween.To(cg2, duration, new TweenParms()
            .Prop("alpha", 1)
            .Delay(secondLineDelay)
        );
    }

    /// <summary>
    /// With animation, the children are deactivated only when the fade completes.
    /// </summary>
    public void Hide(bool animation, float delay = 0) {
        HOTween.Kill(canvasGroup);
        if (animation) {
            HOTween.To(canvasGroup, duration, new TweenParms()
                .Prop("alpha", 0)
                .Delay(delay)
                .OnComplete(HideAll)
            );
        } else {
            canvasGroup.alpha = 0;
            HideAll();
        }
    }

    void HideAll() {
        for (int i = 0; i < transform.childCount; i++) {
            Transform child = transform.GetChild(i);
            child.gameObject.SetActive(false);
        }
    }
}
