/*
 * Keeps idle and in-use instances of one prefab in two lists: Retrive takes the last idle instance
 * or instantiates a new one, and Recycle moves an instance back only if this pool handed it out.
 * New instances sit under a root object that is recreated if it was destroyed, for example by a
 * scene change when the pool is not kept across loads. Destroy removes every tracked instance and
 * the root.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// GameObject 对象池。Retrive 取出（激活）一个对象，Recycle 放回（隐藏）。
/// resetParent：放回时移回对象池的根节点；dontDestroyOnLoad：对象池跨场景保留。
/// </summary>
public class ObjectPool
{
	GameObject mPrefab;
	bool mResetParent;
	bool mDontDestroyOnLoad;
	Transform mRoot;
	List<GameObject> mIdles = new List<GameObject>();
	List<GameObject> mUseds = new List<GameObject>();

	public ObjectPool(GameObject prefab, int count = 0, bool resetParent = false, bool dontDestroyOnLoad = false)
	{
		mPrefab = prefab;
		mResetParent = resetParent;
		mDontDestroyOnLoad = dontDestroyOnLoad;
		for (int i = 0; i < count; i++)
		{
			GameObject go = Create();
			go.SetActive(false);
			mIdles.Add(go);
		}
	}

	public GameObject Retrive()
	{
		GameObject go = null;
		// Idle entries destroyed from outside read as null and are skipped.
		while (go == null && mIdles.Count > 0)
		{
			go = mIdles[mIdles.Count - 1];
			mIdles.RemoveAt(mIdles.Count - 1);
		}
		if (go == null)
			go = Create();
		go.SetActive(true);
		mUseds.Add(go);
		return go;
	}

	public void Recycle(GameObject go)
	{
		// Remove fails for an object not taken from this pool or already recycled, so such calls
		// do nothing.
		if (go == null || !mUseds.Remove(go))
			return;
		go.SetActive(false);
		if (mResetParent)
			go.transform.SetParent(root, false);
		mIdles.Add(go);
	}

	/// <summary>
	/// 放回所有取出的对象
	/// </summary>
	public void Recycle()
	{
		mUseds.RemoveAll(go => go == null);
		// Iterates a copy because each Recycle removes from mUseds.
		foreach (GameObject go in mUseds.ToArray())
			Recycle(go);
	}

	/// <summary>
	/// 对象被隐藏时自动放回
	/// </summary>
	public void RecycleOnDeactive(GameObject go)
	{
		CoroutineProxy.StartWithoutStop(WaitForDeactive(go));
	}

	public void Destroy()
	{
		foreach (GameObject go in mIdles)
			Object.Destroy(go);
		foreach (GameObject go in mUseds)
			Object.Destroy(go);
		mIdles.Clear();
		mUseds.Clear();
		if (mRoot != null)
			Object.Destroy(mRoot.gameObject);
	}

	IEnumerator WaitForDeactive(GameObject go)
	{
		while (go != null && go.activeSelf)
			yield return null;
		Recycle(go);
	}

	GameObject Create()
	{
		GameObject go = Object.Instantiate(mPrefab);
		go.transform.SetParent(root, false);
		return go;
	}

	/// <summary>
	/// 对象池的根节点，随场景销毁后再用时重建
	/// </summary>
	Transform root
	{
		get
		{
			if (mRoot == null)
			{
				mRoot = new GameObject("ObjectPool." + mPrefab.name).transform;
				if (mDontDestroyOnLoad)
					Object.DontDestroyOnLoad(mRoot.gameObject);
			}
			return mRoot;
		}
	}
}
