/*
 * Builds a name-to-object lookup from the objects array on the first Get and answers all later
 * calls from it, so changes made to the array after that are not seen.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 预设上挂的资源表，按资源名取用
/// </summary>
public class ObjectCache : MonoBehaviour
{
	public Object[] objects;

	Dictionary<string, Object> mDictionary;

	public Object Get(string key)
	{
		if (mDictionary == null)
		{
			mDictionary = new Dictionary<string, Object>();
			if (objects != null)
			{
				foreach (Object obj in objects)
				{
					if (obj != null)
						mDictionary[obj.name] = obj;
				}
			}
		}
		Object value;
		if (key == null || !mDictionary.TryGetValue(key, out value))
		{
			Debug.LogError("ObjectCache has no object named: " + key);
			return null;
		}
		return value;
	}

	public Sprite GetSprite(string key)
	{
		return Get(key) as Sprite;
	}
}
