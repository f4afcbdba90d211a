/*
 * Keeps a list of listeners per event name and calls them in the order they were added. Adding the
 * same listener twice calls it twice, and each remove takes out one copy. A plain
 * UnityAction<object> is called directly; a typed listener goes through DynamicInvoke, so the
 * argument must fit its parameter type. Invoke on a name with no listeners does nothing, and
 * RemoveAll empties the whole table.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Events;

/// <summary>
/// 全局事件中心：按事件名注册监听，Invoke 时同步通知该事件的每个监听者
/// </summary>
public static class EventCenter
{
	static Dictionary<string, List<Delegate>> mListeners = new Dictionary<string, List<Delegate>>();

	public static void AddListener(string name, UnityAction<object> listener)
	{
		Add(name, listener);
	}

	public static void AddListener<T>(string name, UnityAction<T> listener)
	{
		Add(name, listener);
	}

	public static void RemoveListener(string name, UnityAction<object> listener)
	{
		Remove(name, listener);
	}

	public static void RemoveListener<T>(string name, UnityAction<T> listener)
	{
		Remove(name, listener);
	}

	public static void Invoke(string name, object arg = null)
	{
		List<Delegate> list;
		if (!mListeners.TryGetValue(name, out list))
			return;
		// 监听者在回调中增删监听不影响本次通知
		foreach (Delegate listener in list.ToArray())
		{
			UnityAction<object> action = listener as UnityAction<object>;
			if (action != null)
				action(arg);
			else
				listener.DynamicInvoke(arg);
		}
	}

	public static void Invoke<T>(string name, T arg)
	{
		Invoke(name, (object)arg);
	}

	public static void RemoveAll()
	{
		mListeners.Clear();
	}

	static void Add(string name, Delegate listener)
	{
		if (listener == null)
			return;
		List<Delegate> list;
		if (!mListeners.TryGetValue(name, out list))
		{
			list = new List<Delegate>();
			mListeners.Add(name, list);
		}
		list.Add(listener);
	}

	/// <summary>
	/// A list emptied by removes stays in the table, and Invoke then loops over nothing.
	/// </summary>
	static void Remove(string name, Delegate listener)
	{
		List<Delegate> list;
		if (listener != null && mListeners.TryGetValue(name, out list))
			list.Remove(listener);
	}
}
