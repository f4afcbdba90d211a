/*
 * Shows the attack target picker, a lazily loaded singleton with five island buttons placed for
 * each island by Island.GetAttackSelectConfig. On first use Show loads the prefab from
 * "Attack/AttackSelect", then reveals buttons one by one for buildings that exist and are not
 * destroyed, or pops in a tip when none qualify. Hide runs the reverse with a stagger, and the
 * mVisible flag, together with stopping the opposite coroutine, keeps show and hide from
 * overlapping.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Holoville.HOTween;

public class AttackSelect : MonoBehaviour
{
    [SerializeField]
    public IslandButton[] buttons = new IslandButton[5];
    public Transform noBuildingTip;

    private static AttackSelect mInstance;
    private static GameAssetRequest request;

    private bool mVisible;
    private bool noBuilding;
    private Coroutine showRoutine;
    private Coroutine hideRoutine;

    private IslandData islandData;

    void Awake()
    {
        // buttons must hold five entries, and each one learns its index here.
        for (int i = 0; i < 5; i++)
        {
            var btn = buttons[i];
            btn.index = i;
        }
        noBuildingTip.gameObject.SetActive(false);
    }

    void OnDestroy()
    {
        // The request is static and shared; releasing it on destroy lets GameAssets evict the
        // prefab, and the next Show loads it again because mInstance is then null.
        request.Unload();
    }

    public static IEnumerator Show(IslandData islandData = null)
    {
        if (mInstance == null)
        {
            request = GameAssets.LoadAsync<GameObject>("Attack/AttackSelect");
            yield return request;

            GameObject go = Instantiate(request.asset as GameObject);
            go.name = "AttackSelect";
            mInstance = go.GetComponent<AttackSelect>();
        }

        mInstance.ShowInternal(islandData);
    }

    private void ShowInternal(IslandData islandData)
    {
        if (mVisible) return;

        // A null argument reuses the island from the previous Show; if none is stored, there is
        // nothing to lay out.
        if (islandData == null && this.islandData == null)
        {
            Debug.LogError("Island Data is null.");
            return;
        }

        if (islandData != null)
        {
            this.islandData = islandData;
        }

        for (int i = 0; i < 5; i++)
        {
            RectTransform rect = buttons[i].transform as RectTransform;
            rect.anchoredPosition = Island.GetAttackSelectConfig(this.islandData.islandId, i);
        }

        mVisible = true;

        if (hideRoutine != null)
            StopCoroutine(hideRoutine);

        showRoutine = StartCoroutine(ShowCoroutine());
    }

    IEnumerator ShowCoroutine()
    {
        // Hide all
        for (int i = 0; i < 5; i++)
        {
            // Every button is reset with Hide(false) before any is revealed, so only qualifying
            // buildings end up shown.
            buttons[i].Hide(false);
        }

        noBuilding = true;

        int firstIndex = -1;
        noBuildingTip.gameObject.SetActive(false);

        // Show
        for (int i = 0; i < 5; i++)
        {
            // A building counts when its entry is positive and its status is not Destroyed;
            // reveals are staggered by half of IslandButton.showDuration.
            if (islandData.buildings[i] > 0 && islandData.GetBuildingStatus(i) != IslandData.Building.Destroyed)
            {
                if (firstIndex < 0)
                {
                    firstIndex = i;
                }
                noBuilding = false;
                buttons[i].Show();
                yield return new WaitForSeconds(IslandButton.showDuration * 0.5f);
            }
        }

        if (noBuilding)
        {
            noBuildingTip.gameObject.SetActive(true);
            HOTween.Kill(noBuildingTip);
            noBuildingTip.localScale = Vector3.one * 0.1f;
            Tweener t = HOTween.To(noBuildingTip, 0.3f, new TweenParms().Prop("localScale", Vector3.one));
            while (!t.isComplete)
            {
                yield return 0;
            }
        }
        else
        {
            // The first shown button becomes the guide's click target before the show event fires.
            NewbieGuide.SetClickTarget("AttackSelect", buttons[firstIndex].transform);
            NewbieGuide.InvokeEvent(GuideEvent.AttackSelectShow);
        }

        showRoutine = null;
    }

    public static void Hide()
    {
        if (mInstance != null)
        {
            mInstance.HideInternal();
        }
    }

    public static void Destroy()
    {
        if (mInstance != null)
        {
            Destroy(mInstance.gameObject);
        }
    }

    private void HideInternal()
    {
        if (!mVisible) return;

        mVisible = false;

        if (showRoutine != null)
            StopCoroutine(showRoutine);

        // Buttons stop taking clicks at once, before the staggered hide finishes.
        for (int i = 0; i < 5; i++)
        {
            buttons[i].button.interactable = false;
        }

        hideRoutine = StartCoroutine(HideCoroutine());
    }

    IEnumerator HideCoroutine()
    {
        NewbieGuide.InvokeEvent(GuideEvent.AttackSelectHide);

        for (int i = 0; i < 5; i++)
        {
            // Only buttons that are still visible are animated out, so a show that was cut short
            // hides just what it revealed.
            if (buttons[i].visible)
            {
                buttons[i].Hide(true);
                yield return new WaitForSeconds(IslandButton.hideDuration * 0.5f);
            }
        }

        if (noBuilding)
        {
            // Clearing the flag here keeps a later hide from animating the tip again.
            noBuilding = false;
            HOTween.Kill(noBuildingTip);
            noBuildingTip.localScale = Vector3.one;
            Tweener t = HOTween.To(noBuildingTip, 0.3f, new TweenParms().Prop("localScale", Vector3.one * 0.1f));
            while (!t.isComplete)
            {
                yield return 0;
            }
            noBuildingTip.gameObject.SetActive(false);
        }

        hideRoutine = null;
    }
}
