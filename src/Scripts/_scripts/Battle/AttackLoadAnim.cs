/*
 * Switches between an info view with head and nick visible and a loading view; the two methods are
 * exact opposites.
 */
using UnityEngine;
using LitJson;

public class AttackLoadAnim : MonoBehaviour {

	public CanvasGroup head;
	public GameObject nick;
	public GameObject loading;
	

	public void OnShowInfo()
	{
		head.alpha = 1;
		nick.SetActive(true);
		loading.SetActive(false);
	}
	
	public void OnHideInfo()
	{
		head.alpha = 0;
		nick.SetActive(false);
		loading.SetActive(true);
	}
}
