/*
 * Destination for star fly-in effects. On StarFly it loads the StarFly prefab on first use, spawns
 * a star under the world canvas and waits for the flight from the given world position. It then
 * plays a particle effect at this element and triggers the "rotate" animation. While any star is
 * active, Update converts this UI element's position into world space at depth 5 and stores it in
 * the static worldPosition.
 */
using UnityEngine;
using System.Collections;

public class StarGain : MonoBehaviour {

	[System.NonSerialized]
	public static Vector3 worldPosition;

	public ParticleSystem effect;

	private GameAssetRequest request;
	private GameObject starPrefab;

	[SerializeField] private Animator aniController;

	private bool rotating = false;

	private void Awake() {
		EventCenter.AddListener("StarFly", OnFly);
		// Resets the static active-star count so that Update skips the conversion until a star is
		// active.
		StarFly.activeCount = 0;
	}

	private void Update() {
		if(StarFly.activeCount > 0) {
			// Projects through the UI camera to the screen, then back through the game camera, so
			// the position can be compared with world-space objects.
			Vector3 screenPosition = Global.uiCamera.WorldToScreenPoint(transform.position);
			screenPosition.z = 5;
			worldPosition = Global.camera.cameraComponent.ScreenToWorldPoint(screenPosition);
		}
	}

	private void OnDestroy() {
		EventCenter.RemoveListener("StarFly", OnFly);
		if(request != null) {
			request.Unload();
		}
		starPrefab = null;
	}

	private void OnFly(object args) {
		CoroutineProxy.Start(Fly((Vector3)args));
	}

	private IEnumerator Fly(Vector3 startPosition) {
		if(starPrefab == null) {
			request = GameAssets.LoadAsync<GameObject>("Island/StarFly");
			yield return request;
			starPrefab = request.asset as GameObject;
		}

		GameObject go = Instantiate(starPrefab) as GameObject;
		StarFly star = go.GetComponent<StarFly>();
		star.transform.SetParent(Global.canvas.world.transform, false);
		yield return star.Fly(startPosition);

		// The effect's parent is moved onto this element before it plays.
		effect.transform.parent.position = transform.position;
		effect.Play();
		aniController.SetTrigger("rotate");
	}
}
