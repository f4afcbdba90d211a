/*
 * Stands in for a prefab instance that is loaded on demand: position, rotation, parent and active
 * state set before the load are cached and applied once LoadAsync instantiates the asset from a
 * GameAssets request. Destroy removes the instance and releases that request, and a load started
 * before a Destroy or a newer Load is abandoned after its yield.
 */
using UnityEngine;
using System.Collections;

public class GameObjectProxy
{
    /// <summary>
    /// Sentinel for a value that has not been set; a value equal to it is treated as unset.
    /// </summary>
    private static Vector3 Unassigned = new Vector3(-10000, -10000, -10000);

    public GameObjectProxy(string path)
    {
        this.path = path;
    }

    public void Load()
    {
        // While a load is in flight both references are null and request is set, so repeated calls
        // start no second load.
        if (mGameObject == null && (request == null || (object)mGameObject != null)) // not loaded, or destroyed with its parent
        {
            Destroy();
            CoroutineProxy.Start(LoadAsync());
        }
    }

    public IEnumerator WaitforForLoad()
    {
        Load();
        while (gameObject == null)
            yield return 0;
    }

    private Vector3 mPosition = Unassigned;

    private Vector3 mEulerAngles = Unassigned;

    private GameAssetRequest request;

    private Transform mParent;

    private bool mWorldPositionStays;

    private GameObject mGameObject;

    private IEnumerator LoadAsync()
    {
        GameAssetRequest current = GameAssets.LoadAsync<GameObject>(path);
        request = current;

        yield return current;

        // Destroy clears request and a later Load replaces it, so a mismatch means this result is
        // stale and nothing is instantiated.
        if (request != current)
            yield break;

        mGameObject = (GameObject) Object.Instantiate(current.asset as GameObject);

        // active starts false, so the instance stays inactive unless SetActive(true) was called.
        mGameObject.SetActive(active);

        if (mParent != null)
        {
            mGameObject.transform.SetParent(mParent, mWorldPositionStays);
        }

        if (mPosition != Unassigned)
        {
            mGameObject.transform.position = mPosition;
        }

        if (mEulerAngles != Unassigned)
        {
            mGameObject.transform.eulerAngles = mEulerAngles;
        }
    }

    public GameObject gameObject
    {
        get { return mGameObject; }
    }

    public Vector3 position
    {
        set
        {
            mPosition = value;
            if (gameObject != null)
            {
                gameObject.transform.position = mPosition;
            }
        }
    }

    public Vector3 eulerAngles
    {
        set
        {
            mEulerAngles = value;
            if (gameObject != null)
            {
                gameObject.transform.eulerAngles = mEulerAngles;
            }
        }
    }

    private string path;

    private bool active;

    public void SetActive(bool value)
    {
        active = value;
        if (mGameObject != null)
        {
            mGameObject.SetActive(value);
        }
        else if (active == true)
        {
            // Activating an unloaded proxy starts the load; deactivating one only records the
            // state.
            Load();
        }
    }

    public bool activeSelf
    {
        // Before instantiation this reports the requested state rather than the object's own.
        get { return mGameObject == null ? active : mGameObject.activeSelf; }
    }

    public void SetParent(Transform parent)
    {
        SetParent(parent, true);
    }

    public void SetParent(Transform parent, bool worldPositionStays)
    {
        if (gameObject != null)
        {
            gameObject.transform.SetParent(parent, worldPositionStays);
        }
        else
        {
            mParent = parent;
            mWorldPositionStays = worldPositionStays;

            // The cached pose is later applied as world-space position and eulerAngles, so the
            // values are first converted through the new parent.
            if (!worldPositionStays)
            {
                if (mPosition != Unassigned)
                    mPosition = mParent.TransformPoint(mPosition);
                if (mEulerAngles != Unassigned)
                    mEulerAngles = mParent.TransformVector(mEulerAngles);
            }
        }
    }

    public void Destroy()
    {
        if (mGameObject != null)
        {
            Object.Destroy(mGameObject);
        }
        mGameObject = null;

        if (request != null)
        {
            request.Unload();
            request = null;
        }
    }
}
