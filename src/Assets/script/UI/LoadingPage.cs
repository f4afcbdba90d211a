/*
 * Loads and instantiates the LoadingPage prefab on the first Show, holding Global.locked true
 * during the load. Show activates the page and waits for the intro animation, and Hide waits for
 * any running intro before deactivating it. The load request is unloaded when this component is
 * destroyed.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class LoadingPage : MonoBehaviour {
    private GameObject loading;
    private GameAssetRequest request;
    private LoadingAnimation animation;
    private Text txtProgress;

    public float progress {
        set {
            if (txtProgress != null) {
                if (!txtProgress.gameObject.activeSelf) {
                    txtProgress.gameObject.SetActive(true);
                }
                // The value is clamped and truncated, so 0.999 shows "99%".
                value = Mathf.Clamp01(value);
                txtProgress.text = string.Format("{0}%", (int)(value * 100));
            }
        }
    }

    private void OnDestroy() {
        loading = null;
        if (request != null) {
            request.Unload();
        }
    }

    public IEnumerator Show() {
        if (loading == null) {
            Global.locked = true;
            request = GameAssets.LoadAsync<GameObject>("LoadingPage/LoadingPage");
            yield return request;
            GameObject prefab = request.asset as GameObject;
            loading = Instantiate(prefab);
            animation = loading.GetComponentInChildren<LoadingAnimation>();
            txtProgress = loading.transform.FindChild("progress").GetComponent<Text>();
            Global.locked = false;
        }

        // The progress text stays empty and hidden on each Show until progress is next set.
        txtProgress.text = string.Empty;
        txtProgress.gameObject.SetActive(false);
        loading.SetActive(true);

        // The do-while yields at least one frame before polling playing.
        do {
            yield return 0;
        }
        while (animation.playing);
    }

    public IEnumerator Hide() {
        // Calling Hide before the first Show does nothing.
        if (loading != null) {
        	do {
				yield return 0;
			}
			while (animation.playing);

            loading.SetActive(false);
        }
    }
}
