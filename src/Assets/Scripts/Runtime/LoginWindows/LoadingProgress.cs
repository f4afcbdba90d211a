/*
 * Animates a loading bar by resizing a mask and rotates tip texts chosen by the saved island id.
 * SetProgress sets a target and a per-frame step. Update moves progress toward that target, and
 * the progress setter resizes the mask and fires GameStart at 1.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;


public class LoadingProgress : MonoBehaviour
{
	public RectTransform mask;
	public Text tips;

	string[] tipsTexts;
	Rect startRect;
	float mProgress;

	float expectProgress;
	float speed;
	float minSpeed = 0.005f;
	float maxFrameCount = 40;
	float minFrameCount = 5;

	float minMaskWidth = 0.01f;

	void Awake()
	{
		startRect = mask.rect;
		mask.sizeDelta = new Vector2(minMaskWidth, startRect.height);

		int island = PlayerPrefs.GetInt("IslandId", 1);

		// An island id below 1 matches no branch and leaves tipsTexts null, so OnEnable starts no
		// tips.
		if (island >= 1 && island <= 3)
		{
			tipsTexts = Language.GetArray("Login.island0_2tips");
		}
		else if (island >= 4 && island <= 6)
		{
			tipsTexts = Language.GetArray("Login.island3_5tips");
		}
		else if (island >= 7)
		{
			tipsTexts = Language.GetArray("Login.island6_tips");
		}
	}

	void OnEnable()
	{
		if (tipsTexts != null && tips != null)
		{
			StartCoroutine(ShowTips());
		}
	}

	void OnDisable()
	{
		if (tips == null)
		{
			return;
		}

		tips.text = string.Empty;
	}

	IEnumerator ShowTips()
	{
		int index = -1;

		int islandId = 0;

		islandId = PlayerPrefs.GetInt("IslandId", 1);

		// For islands 1 to 3 the first tip is drawn from the first four entries; after the first
		// wait, count widens to the whole array.
		int count = islandId >= 1 && islandId <= 3 ? Mathf.Min(4, tipsTexts.Length) : tipsTexts.Length;
		
		while (true)
		{
			var newIndex = Random.Range(0, count);
			
			// Draws again at once, without yielding, until the index differs from the last one,
			// unless there is only one tip.
			if (newIndex == index && count > 1)
			{
				continue;
			}

			index = newIndex;
			
			tips.text = tipsTexts[index];

			yield return new WaitForSeconds(8f);
			
			count = tipsTexts.Length;
		}
	}

	void Update()
	{
		if (expectProgress > progress)
		{
			progress = Mathf.Min(expectProgress, progress + speed);
		}
	}

	public void SetProgress(float value)
	{
		TweenProgress(value);
	}

	public float progress
	{
		get
		{
			return mProgress;
		}
		set
		{
			mProgress = Mathf.Clamp01(value);

			mask.sizeDelta = new Vector2(Mathf.Max(startRect.width * mProgress, minMaskWidth), startRect.height);

			// Update stops once progress equals the target, so reaching 1 through SetProgress
			// fires GameStart once.
			if (mProgress >= 1)
			{
				EventCenter.Invoke("GameStart", null);
			}
		}
	}

	void TweenProgress(float value)
	{
		expectProgress = Mathf.Clamp01(value);

		// Larger targets move faster. From 0 toward 0.5, frameCount = Lerp(40, 5, 0.5) = 22.5 and
		// speed = 0.5 / 22.5 ≈ 0.022, which is about 23 frames. A smaller step is raised to 0.005.
		var frameCount = Mathf.Lerp(maxFrameCount, minFrameCount, expectProgress);

		speed = Mathf.Max((expectProgress - mProgress) / frameCount, minSpeed);
	}

	void Reset()
	{
		mProgress = 0;
		expectProgress = 0;
	}
}
