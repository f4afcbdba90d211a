/*
 * Shows a fish-school particle effect at a preset island spot, at most once per 300 seconds and
 * only from 06:00 to 19:59 local time. init must run first: it asynchronously loads the prefab,
 * makes one instance under /SelfIsland, caches its Container and Area children in statics and
 * hides Container. Camera-status events then pick a spot set, place Container, and show reveals it
 * for one particle lifetime while isAni blocks further events.
 */
using UnityEngine;
using System.Collections;
using System;

public class FishGroup : MonoBehaviour {

	private bool isAni = false;
	public static GameObject fish;
	private static Transform position;
	private static Transform area;
	private static int place;
	private static float x, y, z;
	private float time;

	[SerializeField,Range(0f, 0.2f)] private float radius = 0.2f;

	private static FishGroup mInstance = null;

	void Awake(){
	
		// Starts the cooldown clock, so the first showing needs 300 seconds after Awake.
		time = Time.time;
	}

	public void OnDisable() {
		
		EventCenter.RemoveListener ("CameraStatus", onCameraChange);
	}

	public void OnEnable () {

		EventCenter.AddListener ("CameraStatus",onCameraChange);
	}

	void onCameraChange(object args)
	{
		if(!isAni && Global.camera.status == CameraStatus.Island)
		{
			WhereToShow(0);
		}
		if(!isAni && Global.camera.status == CameraStatus.Play)
		{
			WhereToShow(1);
		}
	}

	void WhereToShow(int code){
	
		DateTime t = DateTime.Now;

		// Hours 6 through 19 inclusive; e.g. 19:30 passes, 20:00 does not.
		if (t.Hour > 5 && t.Hour < 20 && Time.time - time > 300) {
			showPlace (code);
			time = Time.time;
		}
	}

	public static void init()
	{
		CoroutineProxy.Start(_init());
	}

	public static IEnumerator _init()
	{
		if (mInstance == null)
		{
			ResourceRequest request = Resources.LoadAsync<GameObject>("Prefabs/NewIslandEffect/FishGroup/FishGroup");
			yield return request;
			mInstance = (Instantiate(request.asset as GameObject)as GameObject).GetComponent<FishGroup>();
			fish = mInstance.gameObject;
			fish.transform.SetParent(GameObject.Find("/SelfIsland").transform,false);
			position = fish.transform.FindChild("Container");
			area = fish.transform.FindChild("Container/Area");
			position.gameObject.SetActive (false);
		}
	}

	void showPlace(int type) {
		
		if(type == 0)
		{
			// Int Range excludes its upper bound, so island view gets spot 1 or 2 and play view
			// spot 3, 4 or 5.
			place = UnityEngine.Random.Range(1,3);
		}
		if(type == 1)
		{
			place = UnityEngine.Random.Range(3,6);
		}
		switch(place)
		{
		case 1:
			x = -0.61f;
			y = 0;
			z = -3.41f;
			break;
		case 2:
			x = 0.90f;
			y = 0;
			z = -3.0f;
			break;
		case 3:
			x = -4.86f;
			y = 0;
			z =-5.26f;
			break;
		case 4:
			x = -4.21f;
			y = 0;
			z =-6.43f;
			break;
		case 5:
			x = -0.53f;
			y = 0;
			z = -4.94f;
			break;
		case 6:
			x = -1.74f;
			y = 0;
			z = -3.42f;
			break;
		}
		float randNum=0;

		// Random sideways offset of the fish area inside the randomly rotated container, up to
		// radius.
		randNum = UnityEngine.Random.Range(0,radius);
			
		position.localPosition = new Vector3(x,y,z);
		position.localEulerAngles = new Vector3(0,UnityEngine.Random.Range(0,360),0);
		area.localPosition = new Vector3(randNum,-0.5f,0f);
		StartCoroutine (show ());
	}

	IEnumerator show(){
	
		if(!isAni)
		{
			isAni = true;
			yield return new WaitForSeconds(1.5f);
			position.gameObject.SetActive (true);
			// Keeps the effect visible for one lifetime of the Fish particles before hiding it
			// again.
			yield return new WaitForSeconds (transform.FindChild ("Container/Area/Fish").GetComponent<ParticleSystem> ().startLifetime);
			position.gameObject.SetActive (false);
			isAni = false;
		}

	}

}
