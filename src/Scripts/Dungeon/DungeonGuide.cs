/*
 * Runs a two-step tutorial overlay for the dungeon scene, then points at the cannon. Init loads
 * one instance and keeps it in the static guide until the instance is destroyed. Show runs each
 * step as a named coroutine that turns a panel on, allows skipping after 3 seconds, and closes the
 * panel after 2 more. Show loops until the step coroutine clears isCoroutine or the player clicks
 * once clicking is allowed.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class DungeonGuide : MonoBehaviour {
    public GuideClick click;
    public GameObject summonGuide;
    public GameObject shootGuide;
    public GameObject nextBtn;
    public Text summonText;

    /// <summary>
    /// Reset to null in OnDestroy, so the next Init loads the guide again.
    /// </summary>
    public static DungeonGuide guide;
    public bool inGuide = false;
    private bool isCoroutine= false;
    private bool canClick = false;

    /// <summary>
    /// Does nothing when the guide already exists. The new instance is registered through
    /// DungeonSceneManager.MarkAsset together with its load request.
    /// </summary>
    public static IEnumerator Init()
    {
        if (guide == null)
        {
            GameAssetRequest request = GameAssets.LoadAsync<GameObject>("Guide/DungeonGuide");
            yield return request;
            guide = (Instantiate(request.asset) as GameObject).GetComponent<DungeonGuide>();
            DungeonSceneManager.MarkAsset(DungeonSceneManager.AssetName.DungeonGuide, request, guide.gameObject);
            guide.inGuide = true;
        }
    }

    public IEnumerator Show()
    {
        this.inGuide = true;
        canClick = false;
        isCoroutine = true;
        // The coroutine is started by name so that StopCoroutine by name can end it early.
        StartCoroutine("ShowSummonGuide");
        while (isCoroutine)
        {
            if (Input.GetMouseButtonDown(0) && canClick)
            {
                break;
            }
            yield return null;
        }
        // If isCoroutine is still true here, a click broke out of the loop early, so the step is
        // stopped and its panels are hidden by hand.
        if (isCoroutine)
        {
            StopCoroutine("ShowSummonGuide");
            this.summonGuide.gameObject.SetActive(false);
            this.nextBtn.gameObject.SetActive(false);
        }
        isCoroutine = false;
        yield return null;
        // canClick is reset before the second step, so clicks are ignored for its first 3 seconds.
        canClick = false;
        isCoroutine = true;
        StartCoroutine("ShowShootGuide");
        while (isCoroutine)
        {
            if (Input.GetMouseButtonDown(0) && canClick)
            {
                break;
            }
            yield return null;
        }
        if (isCoroutine)
        {
            StopCoroutine("ShowShootGuide");
            this.shootGuide.SetActive(false);
            this.nextBtn.gameObject.SetActive(false);
        }
        isCoroutine = false;
        yield return null;
        this.click.gameObject.SetActive(true);
        click.Show(new GuideClickTarget(DungeonSceneManager.mInstance.cannon.transform, 4.0f, Vector3.up * 0.4f), 0.5f);
		// inGuide is cleared as soon as the pointer appears, before the player clicks.
		// WaitForClick hides the pointer on the next mouse press.
		inGuide = false;
		StartCoroutine (WaitForClick ());
    }
	
	IEnumerator WaitForClick()
	{
		while (!Input.GetMouseButtonDown(0))
		{
			yield return null;
		}
		click.Hide ();
	}

    private IEnumerator ShowSummonGuide()
    {
        this.summonText.text = string.Format(Language.GetText("UI.Dungeon.GuideSummon"), Language.GetText("UI.Dungeon.BossName"));
        this.summonGuide.gameObject.SetActive(true);
        yield return new WaitForSeconds(3.0f);
        canClick = true;
        this.nextBtn.gameObject.SetActive(true);
        yield return new WaitForSeconds(2.0f);
        this.summonGuide.gameObject.SetActive(false);
        this.nextBtn.gameObject.SetActive(false);
        isCoroutine = false;
    }

    private IEnumerator ShowShootGuide()
    {
        this.shootGuide.SetActive(true);
        yield return new WaitForSeconds(3.0f);
        canClick = true;
        this.nextBtn.gameObject.SetActive(true);
        yield return new WaitForSeconds(2.0f);
        this.shootGuide.SetActive(false);
        this.nextBtn.gameObject.SetActive(false);
        isCoroutine = false;
    }

    void OnDestroy()
	{
		guide = null;
	}
}
