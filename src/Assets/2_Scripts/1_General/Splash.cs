/*
 * Each PlaySplash call moves the wheel_splash child to an optional position and shows it for two
 * seconds; a new call stops the running one and restarts.
 */
using UnityEngine;
using System.Collections;

public class Splash : MonoBehaviour
{
	private GameObject splash;
	void Awake()
	{
		splash = transform.FindChild("wheel_splash").gameObject;
	}

	void PlaySplash(object o)
	{
		Hashtable ht = (Hashtable)o;
		if(ht.ContainsKey("position"))
		{
			Vector3 position = (Vector3)ht["position"];
			splash.transform.position = position;
		}
		StopAllCoroutines();
		StartCoroutine(Play());
	}

	IEnumerator Play()
	{
		// The one-frame hide lets a splash that is already active be enabled afresh.
		splash.SetActive(false);
		yield return null;
		splash.SetActive(true);

		yield return new WaitForSeconds(2.0f);
		splash.SetActive(false);
	}
}
