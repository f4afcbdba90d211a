/*
 * Handles first-run screens on TalviTec and OneStore. Start hides the age notice on other
 * platforms. It then checks the saved TheFirstPlay flag for a first run. Each toggle on a terms
 * panel feeds ToggleIsClicked. Once all toggles are on, that method saves NotFirstPlay, then
 * shrinks the panel and destroys it.
 */
using Holoville.HOTween;
using Holoville.HOTween.Core;
using UnityEngine;
using UnityEngine.UI;

public class TalviTecControl : MonoBehaviour
{
	private GameObject provisions;

	private Toggle[] toggles;

	private enum TalviTecFirstPlayr
	{
		FirstPlay = 0,
		NotFirstPlay = 1
	}

	public GameObject ageNotice;
	
	void Start()
	{
		AgeNoticeControl();
		IsTheFirstPlay();
	}

	private void AgeNoticeControl()
	{
		if (Global.platform != Platform.TalviTec &&
		    Global.platform != Platform.OneStore)
		{
			ageNotice.gameObject.SetActive(false);
		}
	}

	private bool IsTheFirstPlay()
	{
		bool returnValue = true;

		if (Global.platform != Platform.TalviTec &&
		    Global.platform != Platform.OneStore)
		{
			return false;
		}

		// GetInt returns 0 for a missing key, and 0 equals FirstPlay, so a fresh install counts as
		// a first play.
		if (PlayerPrefs.GetInt("TheFirstPlay") == (int)TalviTecFirstPlayr.FirstPlay)
		{
			GameObject copies = null;
			if (copies != null)
			{
				provisions = GameObject.Instantiate(copies);
				provisions.transform.SetParent(transform, false);
				UIFromSmallToBig(provisions.transform);

				toggles = provisions.GetComponentsInChildren<Toggle>();
				foreach (var toggle in toggles)
				{
					toggle.onValueChanged.AddListener(ToggleIsClicked);
				}
			}
			else
			{
				Debug.LogError("找不到预设");
			}
		}
		else
		{
			returnValue = false;
		}

		return returnValue;
	}

	private void ToggleIsClicked(bool value)
	{
		bool allIsOn = true;
		// Every toggle is checked on each change, so any single toggle that is off keeps the flag
		// unsaved and the panel open.
		foreach (var toggle in toggles)
		{
			if (!toggle.isOn)
			{
				allIsOn = false;
			}
		}

		if (allIsOn && provisions != null)
		{
			PlayerPrefs.SetInt("TheFirstPlay", (int)TalviTecFirstPlayr.NotFirstPlay);
			UIFromBigToSmall(provisions.transform);
		}
		else if (provisions == null)
		{
			Debug.LogError("条款UI找不到");
		}
	}

	void UIFromSmallToBig(Transform target)
	{
		var parms = new TweenParms();
		parms.Prop("localScale", Vector3.one * 0.7f);
		parms.Ease(EaseType.EaseOutBack);
		// From animates from a scale of 0.7 up to the transform's current scale.
		HOTween.From(target, 0.4f, parms);
	}

	void UIFromBigToSmall(Transform target)
	{
		var parms = new TweenParms();
		parms.Prop("localScale", Vector3.one * 0.7f);
		parms.Ease(EaseType.EaseInBack);
		// The shrink starts after 0.25 s, and HideComplete destroys the panel when the tween ends.
		parms.Delay(0.25f);
		parms.OnComplete(HideComplete);
		HOTween.To(target, 0.4f, parms);
	}

	void HideComplete()
	{
		if (provisions != null)
		{
			GameObject.Destroy(provisions);
		}
	}
}
