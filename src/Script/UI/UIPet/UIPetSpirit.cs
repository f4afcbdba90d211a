/*
 * Animates a floating spine spirit. Show gives it a random speed, scale, horizontal start just
 * below the parent rect, and alpha, and dims it when UIPet.isMask is set. Update moves it upward
 * and deactivates it once it is more than 50 units above the parent's height.
 */
using System;
using UnityEngine;
using Spine;
using Spine.Unity;
using UnityEngine.UI;

public class UIPetSpirit : MonoBehaviour
{
	/// <summary>
	/// Shared by every instance and overwritten by each instance's Start.
	/// </summary>
	static float heigh;
	static float width;

	SkeletonGraphic spirit;
	float speed;

	public bool active { get { return gameObject.activeSelf; } }
	
	void Awake()
	{
		spirit = GetComponent<SkeletonGraphic> ();
	}

	void Start()
	{
		heigh = (transform.parent as RectTransform).rect.height;
		width = (transform.parent as RectTransform).rect.width;
	}

	Vector2 anchor { 
		get{ return (transform as RectTransform).anchoredPosition; }
		set{ (transform as RectTransform).anchoredPosition = value;}
	}

	public void Show()
	{
        speed = UnityEngine.Random.Range(20f, 50f);
        transform.localScale = Vector3.one * UnityEngine.Random.Range(0.2f, 0.4f);
		// Keeps a 50-unit margin from each side, so a 400-wide parent gives an x between 50 and
		// 350.
		anchor = new Vector2(UnityEngine.Random.Range(50, width - 50),-50);
		gameObject.SetActive(true);
		if (UIPet.isMask)
			spirit.color = new Color (0.2f, 0.2f, 0.2f);
		else
			spirit.color = Color.white;
		Color color = spirit.color;
        color.a = UnityEngine.Random.Range(0.5f, 1f);
		spirit.color = color;
	}
		
	void Update()
	{
        anchor += speed * Vector2.up * Time.deltaTime;
		if (anchor.y - heigh > 50)
		{
			gameObject.SetActive(false);
		}
	}
}
