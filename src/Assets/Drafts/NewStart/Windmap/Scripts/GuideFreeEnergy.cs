/*
 * Popup that grants free energy. Initialize must run before Show: it loads and instantiates the
 * prefab once and keeps the load request so OnDestroy can unload it. Show returns null until then.
 * ShowInternal enables one of two text groups by Global.isGuest and opens the popup without
 * animation.
 */
using System.Collections;
using UnityEngine;

public class GuideFreeEnergy : MonoBehaviour 
{
	private static GuideFreeEnergy mInstance;
	private static GameAssetRequest request;
	public GameObject guestTexts;
	public GameObject facebookTexts;

	private Popup popup;

	public Spine.Unity.SkeletonGraphic spineAni;

	void Awake()
	{
		popup = this.GetComponent<Popup>();
	}

	void OnDestroy()
	{
		request.Unload();
	}

	public static IEnumerator Initialize()
	{
		if (mInstance == null)
		{
			request = GameAssets.LoadAsync<GameObject>("GuideFreeEnergy/GuideFreeEnergy");

			yield return request;
			
			GameObject prefab = request.asset as GameObject;

			GameObject go = Object.Instantiate(prefab) as GameObject;

			mInstance = go.GetComponent<GuideFreeEnergy>();

		}
	}

	public static GameObject Show()
	{
		if (mInstance != null)
		{
			CoroutineProxy.Start(mInstance.ShowInternal());
			return mInstance.gameObject;
		}

		return null;
	}

	protected IEnumerator ShowInternal()
	{
		guestTexts.SetActive(Global.isGuest);
		facebookTexts.SetActive(!Global.isGuest);

		yield return this.popup.Show(false);
	}

	public void OnGetReward()
	{
		CoroutineProxy.Start(GetReward());
	}

	private IEnumerator GetReward()
	{
		HTTPOperation op = HTTP.Submit("guideLocal/freeEnergy/");
		yield return op;
		
		var data = op.GetJsonData();
		// A missing "ret" reads as int.MinValue, so only an explicit 0 closes the popup and
		// applies the returned "data" to the user's properties.
		int ret = JsonUtils.GetInt(data, "ret", int.MinValue);
		
		if(ret == 0)
		{
			yield return popup.Hide(false);
			UserProperty.Update(JsonUtils.GetJson(data, "data"));
		}

	}
}
