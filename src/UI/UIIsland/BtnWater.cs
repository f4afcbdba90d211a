/*
 * Scrolls a second texture on a UI Image's material horizontally over time, then resets its scale
 * and offset when the object is destroyed.
 */
using UnityEngine;
using System;

public class BtnWater : MonoBehaviour
{
	[SerializeField, Range(0, 1)]
	float rate;
	
	const float tiling = 0.76f;
	
	void Start() 
	{
		GetComponent<UnityEngine.UI.Image>().material.SetTextureScale("_MainTex2", new Vector2(tiling, 1));
	}

	void Update()
	{
		// IEEERemainder keeps the offset within [-0.5, 0.5]: rate 0.3 at 4 s gives 0.2, and at 6 s
		// gives -0.2.
		var offset = (float)Math.IEEERemainder(Time.timeSinceLevelLoad * rate, 1f);
		GetComponent<UnityEngine.UI.Image>().material.SetTextureOffset("_MainTex2", new Vector2(offset, 0));
	}
	
	void OnDestroy()
	{
		GetComponent<UnityEngine.UI.Image>().material.SetTextureScale("_MainTex2", Vector2.one);
		GetComponent<UnityEngine.UI.Image>().material.SetTextureOffset("_MainTex2", Vector2.zero);
	}
}
