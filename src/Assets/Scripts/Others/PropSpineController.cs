/*
 * Plays a Spine prop animation on a SkeletonGraphic: the intro animation "chuxian" once, then
 * "loop" repeating. Loaded materials and skeleton data are cached by type name in a static list
 * that all instances share, so a later play of a cached type skips loading. Play marks the
 * controller busy until the intro finishes, and callers can poll isCompleted or yield on
 * WaitForCompletion.
 */
using System.Collections;
using System.Collections.Generic;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;

public class PropSpineController : MonoBehaviour {
    public SkeletonGraphic spine;

    public string type = string.Empty;
    /// <summary>
    /// The type last played; an empty argument to Play replays it.
    /// </summary>
    private string mType = string.Empty;

    static public List<SpineItem> mItems = new List<SpineItem>();

    private bool mIsCompleted = true; 

	void OnEnable () {
        // Stays hidden until Ani has assigned the new assets.
        spine.enabled = false;
        if (type != string.Empty)
        {
            Play(type);
        }
    }

    public void Play(string itemName)
    {
        mIsCompleted = false;
        if (itemName != string.Empty)
        {
            mType = itemName;
        }

        if (mType != string.Empty)
        {
            foreach (var item in mItems)
            {
                if (item.name == mType)
                {
                    PlayAni(item);
                    return;
                }
            }
        }

        // Reached on a cache miss: loads the assets from GameAssets, then plays.
        StartCoroutine(Load());
    }

    IEnumerator Load()
    {
        var matRequest = GameAssets.LoadAsync<Material>("SpineAssets/Spine_"+mType+"/"+mType+"_Material");
        yield return matRequest;
        var dataRequet = GameAssets.LoadAsync<SkeletonDataAsset>("SpineAssets/Spine_"+mType+"/"+mType+"_SkeletonData");
        yield return dataRequet;

        var item = new SpineItem();
        // On a failed load mIsCompleted stays false, so WaitForCompletion keeps waiting.
        if (matRequest.asset == null || dataRequet.asset == null)
        {
            Debug.LogError("the thing you want to load is null:" 
                + (matRequest.asset == null ? "SpineAssets/Spine_"+mType+"/"+mType+"_Material" : string.Empty) + "\n"
                + (dataRequet.asset == null ? "SpineAssets/Spine_"+mType+"/"+mType+"_SkeletonData" : string.Empty));
            yield break ;
        }
        item.name = mType;
        item.material = matRequest.asset as Material;
        item.data = dataRequet.asset as SkeletonDataAsset;

        // Another instance may have cached the same type while this one was loading, so the list
        // is rechecked to avoid a duplicate entry.
        bool needAdd = true;
        foreach (var _item in mItems)
        {
            if (_item.name == item.name)
            {
                needAdd = false;
                break;
            }
        }

        if (needAdd)
        {
            mItems.Add(item);
        }

        yield return Ani(item);
    }

    void PlayAni(SpineItem item)
    {
        StartCoroutine(Ani(item));
    }

    IEnumerator Ani(SpineItem item)
    {

        yield return new WaitForEndOfFrame();
        spine.skeletonDataAsset = item.data;
        spine.material = item.material;
        spine.enabled = true;
        spine.startingLoop = false;
        spine.startingAnimation = "chuxian";
        // Initialize(true) rebuilds the skeleton from the newly assigned data asset, so the
        // starting animation set above takes effect.
        spine.Initialize(true);

        yield return spine.WaitForCompletion();
        spine.ChangeAnimation("loop",true);
        mIsCompleted = true;
    }

    public IEnumerator WaitForCompletion()
    {
        while (!mIsCompleted)
        {
            yield return 0;
        }
    }

    public bool isCompleted
    {
        get { return mIsCompleted; }
    }

    public class SpineItem
    {
        public string name;
        public Material material;
        public SkeletonDataAsset data;
    }
}
