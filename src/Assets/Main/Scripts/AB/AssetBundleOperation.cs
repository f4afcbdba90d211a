/*
 * Handles that a coroutine can yield on while AssetBundleLoader fills them in. The base class
 * returns !isDone from MoveNext, so Unity resumes the waiting coroutine once isDone turns true.
 * AssetBundleOperation holds the bundle, progress and error written by the loader's Update and
 * StartLoad, and counts as done only at progress exactly 1.
 */
using UnityEngine;
using System.Collections;

public abstract class AssetBundleBaseOperation : IEnumerator
{
    public abstract bool isDone { get; }
    public object Current { get { return null; } }
    public bool MoveNext() { return !isDone; }
    public void Reset() { }
}
public class AssetBundleOperation : AssetBundleBaseOperation
{
    protected AssetBundle mAssetBundle;
    protected string mAssetBundleName;
    protected float mProgress;
    protected string mError;

    public AssetBundleOperation(string assetBundleName)
    {
        this.mAssetBundleName = assetBundleName;
    }

    public AssetBundle assetBundle
    {
        get { return mAssetBundle; }
        set { mAssetBundle = value; }
    }

    public string assetBundleName
    {
        get { return mAssetBundleName; }
    }

    public override bool isDone
    {
        // A failed load also reaches progress 1, so after waiting a caller has to check error or
        // assetBundle.
        get { return mProgress == 1f; }
    }

    public string error
    {
        get { return mError; }
        set { mError = value; }
    }

    public float progress
    {
        get { return mProgress; }
        set{ mProgress = value; }
    }
}
