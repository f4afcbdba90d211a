/*
 * Makes a set of sparkles spin and twinkle. Each bling gets a random spin speed of 25 to 35
 * degrees per second, then loops fading in and out at random spots within 110 units of the centre.
 */
using UnityEngine;
using Holoville.HOTween;

public class EggBling : MonoBehaviour 
{
	public RectTransform[] blings;
	private CanvasGroup[] groups;
	private float[] speeds;

	void OnEnable()
	{
		// Arrays and speeds are created once; later enables reuse them and only restart the fade
		// loops.
		if (groups == null)
		{
			groups = new CanvasGroup[blings.Length];
			speeds = new float[blings.Length];

			for (int i = 0; i < groups.Length; i++)
			{
				groups[i] = blings[i].GetComponent<CanvasGroup>();
				groups[i].alpha = 0;
				speeds[i] = Random.Range(25f, 35f);
			}
		}

		for (int i = 0; i < blings.Length; i++)
		{
			Show(i);
		}
	}

	void Update()
	{
		for (int i = 0; i < blings.Length; i++)
		{
			RectTransform rect = blings[i];
			rect.localEulerAngles = rect.localEulerAngles + speeds[i] * Vector3.forward * Time.deltaTime;
		}
	}

	private void Show(int index)
	{
		groups[index].alpha = 0;
		blings[index].anchoredPosition = Random.insideUnitCircle * 110;

		HOTween.To(groups[index], Random.Range(1f, 2f), new TweenParms().Prop("alpha", 1).OnComplete(() =>
		{
			HOTween.To(groups[index], Random.Range(1f, 2f), new TweenParms().Prop("alpha", 0).OnComplete(() =>
			{
				// The loop ends once the object is inactive; OnEnable starts a fresh loop for each
				// bling.
				if (gameObject.activeInHierarchy)
				{
					Show(index);
				}
			}));
		}));
	}
}
