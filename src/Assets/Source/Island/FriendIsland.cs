/*
 * Switches the shared Island between a friend's island, fetched from the server by uid, and one of
 * the player's own islands, built from local data, in response to the ToFriendIsland, ToSelfIsland
 * and HideFriendIsland events. Each switch stops any pending fetch or show, starts a hide of the
 * current island if none is running, and queues ShowIsland, which waits for that hide to clear
 * hideCoroutine before loading the island's asset bundle and building it. The three coroutine
 * fields record which phases are running, and Update reads them with the shared bundle operation
 * to drive the loading overlay.
 */
using UnityEngine;
using System.Collections;

public class FriendIsland : MonoBehaviour {

	private Island island;
	private IslandLoading loading;
	private SelfIslandPanel selfIslandPanel;
	private Coroutine coroutine;
	private Coroutine showCoroutine;
	private Coroutine hideCoroutine;
	private AssetBundleOperation operation;
	private IslandData selfIslandData;

	private void Awake() {
		// Registers this component globally and hides the parent Island as soon as it wakes.
		island = Global.friendIsland = GetComponentInParent<Island>();
		StartCoroutine(island.Hide(false));
	}

	private IEnumerator Start() {
		// Until this load finishes, loading stays null and Update leaves the overlay alone.
		GameAssetRequest request = GameAssets.LoadAsync<GameObject>("Common/IslandLoading");
		yield return request;
		
		GameObject go = Instantiate(request.asset as GameObject) as GameObject;
		loading = go.GetComponent<IslandLoading>();
		loading.gameObject.SetActive(false);
	}

	private void Update() {
		if(loading != null) {
			if(Global.camera.status == CameraStatus.FriendIsland && this.hideCoroutine == null) {
				// The progress bar shows only while a bundle load has started but has no
				// assetBundle yet; the overlay itself also shows while the server fetch in
				// coroutine runs.
				bool progressActive = (operation != null && operation.assetBundle == null);
				loading.gameObject.SetActive(this.coroutine != null || progressActive);
				loading.progressActive = progressActive;
				if(operation != null) {
					loading.progress = operation.progress;
				}
			} else {
				loading.gameObject.SetActive(false);
			}
		}
		island.hideEffectActive = (Global.camera.status == CameraStatus.FriendIsland || Global.camera.status == CameraStatus.ToFriendIsland);
	}

	private void OnEnable() {
		EventCenter.AddListener("ToFriendIsland", ToFriendIsland);
		EventCenter.AddListener("ToSelfIsland", ToSelfIsland);
		EventCenter.AddListener("HideFriendIsland", Hide);
	}

	private void OnDisable() {
		EventCenter.RemoveListener("ToFriendIsland", ToFriendIsland);
		EventCenter.RemoveListener("ToSelfIsland", ToSelfIsland);
		EventCenter.RemoveListener("HideFriendIsland", Hide);
	}

	private void ToFriendIsland(object args) {
		PlayCamera ();
		int uid = (int) args;
		// When the requested uid is already on display, only the camera move happens and nothing
		// is reloaded.
		if(island.data != null && island.data.uid == uid) return;
		Deactive();
		// A hide already in progress is reused, so rapid repeated switches still make the new
		// ShowIsland wait for a single hide.
		if(hideCoroutine == null) {
			hideCoroutine = StartCoroutine(HideIsland());
		}
		this.coroutine = StartCoroutine(GetIslandData(uid));
    }

	private void ToSelfIsland(object args) {
		int islandId = (int) args;
		PlayCamera ();
		// Own islands are matched by islandId, not by uid, because all of them share the player's
		// uid.
		if(island.data != null && island.data.islandId == islandId) return;
		Deactive();
		if(hideCoroutine == null) {
			hideCoroutine = StartCoroutine(HideIsland());
		}
        showCoroutine = StartCoroutine(ShowIsland(GetSelfIslandData(islandId)));
    }

	private void PlayCamera() {
		// The camera transition starts only when the camera is neither at nor heading to the
		// friend island, so repeated events don't restart it.
		if(Global.camera.status != CameraStatus.FriendIsland && Global.camera.status != CameraStatus.ToFriendIsland) {
			CoroutineProxy.Start(Global.camera.Play(CameraStatus.FriendIsland));
		}
	}

	private IEnumerator GetIslandData(int uid) {
		WWWForm form = new WWWForm();
		form.AddField("puid", uid);
		HTTPOperation operation = HTTP.Submit("userplanet/get/", form);
		yield return operation;

		LitJson.JsonData json = operation.GetJsonData();
		// A missing ret reads as int.MinValue and so counts as a failure; only 0 means success.
		if(JsonUtils.GetInt(json, "ret", int.MinValue) == 0) {
			IslandData data = new IslandData();
			data.Parse(json);
			// The uid is set after Parse so that ToFriendIsland's uid check matches the uid that
			// was requested.
			data.uid = uid;
            showCoroutine = StartCoroutine(ShowIsland(data));
        } else {
			NetUtils.BadNetwork();
		}
		// Cleared on both success and failure, so Update can drop the overlay.
		this.coroutine = null;
	}

	private IEnumerator ShowIsland(IslandData islandData) {
		// Waits for HideIsland to finish, so island.data is never replaced while the old island is
		// still hiding.
		while(this.hideCoroutine != null) {
			yield return 0;
		}

		int islandId = islandData.islandId;
        if(!Island.IsIslandLoaded(islandId)) {
			string assetBundleName = AssetBundleManager.islandAssets[islandId].islandAssetBundle;
			// When the bundle needs decompressing, loading waits until the camera has arrived at
			// the friend island.
			if(Island.IsNeedDecompress(islandId)) {
				while(Global.camera.status != CameraStatus.FriendIsland) {
					yield return 0;
				}
			}
			operation = AssetBundleManager.Load(assetBundleName);
			Island.CacheAssetBundle(islandId);
		}
		// Retries with no limit: whenever the load finishes with an error, it waits 3 seconds,
		// unloads the bundle and loads it again under the same name.
		while(!Island.IsIslandLoaded(islandId)) {
			if(operation.isDone && !string.IsNullOrEmpty(operation.error)) {
				yield return new WaitForSeconds(3);
				AssetBundleManager.Unload(operation.assetBundleName);
				operation = AssetBundleManager.Load(operation.assetBundleName);
			}
			yield return 0;
		}

		island.data = islandData;
		yield return island.CreatIsland();
		yield return island.Show(true);
		showCoroutine = null;
	}

	private IEnumerator HideIsland() {
		yield return null;
		yield return island.Hide(true);
		// Clearing hideCoroutine releases ShowIsland on a later frame, so the previous bundle is
		// unloaded here before ShowIsland can start a new load into operation.
		hideCoroutine = null;
		if(operation != null) {
			AssetBundleManager.Unload(operation.assetBundleName);
            operation = null;
		}
	}

	private void Hide(object args) {
		// Acts only while the camera is at the friend island. Clearing island.data afterwards
		// makes the next request for the same uid reload the island.
		if(Global.camera.status == CameraStatus.FriendIsland) {
			CoroutineProxy.Start(Global.camera.Play(CameraStatus.Play));
			Deactive();
			StartCoroutine(HideInternal());
		}
	}

	private IEnumerator HideInternal() {
		yield return island.Hide(true);
		island.data = null;
		if(loading != null) {
			loading.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// One IslandData instance is cached and returned on every call, with five buildings set to 5
	/// and hp 1. Only uid and islandId are refreshed, so island.data can hold the same object
	/// across self-island switches.
	/// </summary>
	private IslandData GetSelfIslandData(int islandId) {
		if(selfIslandData == null) {
			selfIslandData = new IslandData();
			selfIslandData.buildingHps = new float[5];
			selfIslandData.buildings = new int[5];
			for(int i = 0; i < 5; i++) {
				selfIslandData.buildingHps[i] = 1;
				selfIslandData.buildings[i] = 5;
			}
		}
		selfIslandData.uid = Global.islandData.uid;
		selfIslandData.islandId = islandId;
		return selfIslandData;
	}

	/// <summary>
	/// Leaves hideCoroutine running on purpose, because a new ShowIsland depends on that hide
	/// finishing.
	/// </summary>
	private void Deactive() {
		if(coroutine != null) {
			StopCoroutine(coroutine);
			coroutine = null;
		}
		if(showCoroutine != null) {
			StopCoroutine(showCoroutine);
            showCoroutine = null;
		}
	}

}
