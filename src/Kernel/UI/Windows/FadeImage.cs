/*
 * Fades an Image's alpha between 0 and the full alpha captured on first read, over duration
 * seconds, and deactivates the object when a fade out ends. A FadeIn requested while a parent is
 * inactive is remembered in mFadeIn and replayed from OnEnable. The visible setter jumps straight
 * to the end state and cancels any running fade.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 渐显/渐隐的图片（如弹窗的遮罩）。渐隐结束后隐藏对象。
/// </summary>
[RequireComponent(typeof(Image))]
public class FadeImage : MonoBehaviour
{
	public float duration = 0.3f;

	Image mImage;
	float mAlpha = -1;
	bool mFadeIn;

	public void FadeIn()
	{
		gameObject.SetActive(true);
		StopAllCoroutines();
		// 父对象未显示时，等显示（OnEnable）后再渐显
		mFadeIn = !gameObject.activeInHierarchy;
		if (!mFadeIn)
			StartCoroutine(Fade(alpha, false));
	}

	void OnEnable()
	{
		if (mFadeIn)
			FadeIn();
	}

	public void FadeOut()
	{
		if (!gameObject.activeInHierarchy)
		{
			visible = false;
			return;
		}
		StopAllCoroutines();
		StartCoroutine(Fade(0, true));
	}

	public bool visible
	{
		set
		{
			float target = value ? alpha : 0;
			mFadeIn = false;
			if (gameObject.activeInHierarchy)
				StopAllCoroutines();
			SetAlpha(target);
			gameObject.SetActive(value);
		}
	}

	IEnumerator Fade(float to, bool hide)
	{
		float from = image.color.a;
		float time = 0;
		// Lerps from the current alpha, so a fade reversed midway continues from where it stopped;
		// e.g. duration 0.3 with 0.1 s frames takes about three steps.
		while (time < duration)
		{
			time += Time.deltaTime;
			SetAlpha(Mathf.Lerp(from, to, time / duration));
			yield return null;
		}
		SetAlpha(to);
		if (hide)
			gameObject.SetActive(false);
	}

	void SetAlpha(float a)
	{
		Color color = image.color;
		color.a = a;
		image.color = color;
	}

	Image image
	{
		get
		{
			if (mImage == null)
				mImage = GetComponent<Image>();
			return mImage;
		}
	}

	/// <summary>
	/// 完全显示时的透明度（图片原来的透明度）
	/// </summary>
	float alpha
	{
		get
		{
			if (mAlpha < 0)
				mAlpha = image.color.a;
			return mAlpha;
		}
	}
}
