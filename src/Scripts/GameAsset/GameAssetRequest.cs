/*
 * Loads one asset from an asset bundle and exposes the load as an IEnumerator, so a coroutine can
 * yield on it until asset is set. It also keeps a reference count: Reload raises it and Unload
 * lowers it, and releasing the last reference stamps unloadTime, which GameAssets uses to choose
 * requests for Destroy, the step that unloads the bundle.
 */
using UnityEngine;
using System.Collections;

public class GameAssetRequest : IEnumerator
{
    public const string directory = "assets/";
    private const int maxLoadingCount = 1;

    private static int mLoadingCount = 0;
    private static float busyTime = 0f;

    private Object mAsset;
    private System.Type mType;
    private AssetBundleRequest request;

    private string mPath;
    private string mAssetBundleName;
    private string mAssetName;

    private float mUnloadTime = -1f;

    private int referencedCount = 1;

    public GameAssetRequest(string path, System.Type type)
    {
        mPath = path;
        mType = type;

        int index = path.LastIndexOf('/');
        if (index < 0)
        {
            Debug.LogError("[GameAssetRequest] Invild path:" + path);
            return;
        }

        // The folder part becomes the lower-cased bundle name and the last segment becomes the
        // asset name: "Attack/AttackSelect" gives bundle "assets/attack" and asset "AttackSelect".
        mAssetBundleName = (directory + path.Substring(0, index)).ToLower();
        mAssetName = path.Substring(index + 1);

        if (!AssetBundleManager.SimulateAssetBundleInEditor)
        {
            AssetBundleManager.Load(mAssetBundleName);
        }
    }

    public bool MoveNext()
    {
        // A request marked for unload ends a yield at once, even if no asset has loaded.
        if (mAsset != null || mUnloadTime > 0)
        {
            return false;
        }

        if (request != null)
        {
            if (request.isDone)
            {
                mAsset = request.asset;
                request = null;
                return false;
            }

            return true;
        }

        // Until the bundle is loaded, MoveNext returns true and tries again on the next poll; once
        // the async load finishes, the asset is kept and the request is dropped.
        AssetBundle assetBundle = AssetBundleManager.GetLoaded(mAssetBundleName);
        if (assetBundle != null)
            request = assetBundle.LoadAssetAsync(mAssetName, mType);

        return true;
    }

    public Object asset
    {
        get { return mAsset; }
    }

    public string path
    {
        get { return mPath; }
    }

    public void Reload()
    {
        referencedCount++;
        mUnloadTime = -1f;
    }

    public void Unload()
    {
        if (referencedCount == 1)
        {
            referencedCount = 0;
            mUnloadTime = Time.time;
        }
        else if (referencedCount > 1)
        {
            referencedCount--;
        }
    }

    public float unloadTime
    {
        get { return mUnloadTime; }
    }

    public bool isDone
    {
        get { return mAsset != null; }
    }

    public void Destroy()
    {
        mUnloadTime = -1f;
        mAsset = null;
        request = null;

        if (!AssetBundleManager.SimulateAssetBundleInEditor)
        {
            AssetBundleManager.Unload(mAssetBundleName, true);
        }
    }

    // Implement IEnumerator

    public void Reset() { }

    public object Current { get { return null; } }
}
