/*
 * Shows a popup that grants a reward for connecting Facebook. Initialize loads and instantiates
 * the prefab into a static instance, and Show opens its Popup. The reward button posts to the
 * server; on success it closes and destroys the popup, whose OnDestroy releases the loaded asset.
 */
using Spine.Unity;
using System.Collections;
using LitJson;
using UnityEngine;

public class ConnectFBReward : MonoBehaviour {

    static GameAssetRequest request;
    static ConnectFBReward mInstance;
    private Popup popup;
    public SkeletonGraphic spineAni;

    void Awake() {
        popup = gameObject.GetComponent<Popup>();
    }

    /// <summary>
    /// Any earlier instance is destroyed first, so mInstance ends up on the copy made by the latest
    /// call.
    /// </summary>
    public static IEnumerator Initialize(bool isNewbie) {
        if (mInstance != null) {
            Destroy(mInstance.gameObject);
        }
        request = GameAssets.LoadAsync<GameObject>("ConnectFB/ConnectFBReward");
        yield return request;

        GameObject prefab = request.asset as GameObject;
        GameObject go = Instantiate(prefab) as GameObject;
        mInstance = go.GetComponent<ConnectFBReward>();
    }

    /// <summary>
    /// Returns null, showing nothing, until Initialize has finished.
    /// </summary>
    public static GameObject Show() {
        if (mInstance != null) {
            mInstance.ShowInternal();
            return mInstance.gameObject;
        }
        return null;
    }

    protected void ShowInternal() {
        CoroutineProxy.Start(_Show());
    }

    private IEnumerator _Show() {
        yield return popup.Show(false);
    }

    public void OnGetReward() {
        CoroutineProxy.Start(GetReward());
    }

    private IEnumerator GetReward() {
        HTTPOperation operation = HTTP.Submit("guideNew/conn/");
        Global.loadingActive = true;
        yield return operation;
        Global.loadingActive = false;
        JsonData json = operation.GetJsonData();
        // A missing ret reads as int.MinValue, so only an explicit 0 counts as success; on failure
        // the popup stays open for another try.
        if (JsonUtils.GetInt(json, "ret", int.MinValue) == 0) {
            yield return popup.Hide(false);
            UserProperty.Update(json);
            Destroy(gameObject);
        } else {
            NetUtils.BadNetwork();
        }
    }

    void OnDestroy() {
        request.Unload();
    }
}
