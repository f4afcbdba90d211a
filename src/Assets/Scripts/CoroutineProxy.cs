/*
 * Runs coroutines on two hidden host objects that survive scene loads, each created on first use.
 * Start places routines on one host and StartWithoutStop on the other. Stop tries both hosts
 * because a Coroutine doesn't say which one runs it. StopAll clears only the first host.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// 在常驻对象上运行协程，调用者被销毁后协程仍继续。
/// StopAll 停止 Start 开始的协程，StartWithoutStop 开始的不受影响。
/// </summary>
public static class CoroutineProxy
{
	class Host : MonoBehaviour
	{
	}

	static Host mHost;
	static Host mHostWithoutStop;

	public static Coroutine Start(IEnumerator routine)
	{
		return GetHost(ref mHost, "CoroutineProxy").StartCoroutine(routine);
	}

	public static Coroutine StartWithoutStop(IEnumerator routine)
	{
		return GetHost(ref mHostWithoutStop, "CoroutineProxy.WithoutStop").StartCoroutine(routine);
	}

	public static void Stop(Coroutine coroutine)
	{
		if (coroutine == null)
			return;
		if (mHost != null)
			mHost.StopCoroutine(coroutine);
		if (mHostWithoutStop != null)
			mHostWithoutStop.StopCoroutine(coroutine);
	}

	public static void StopAll()
	{
		if (mHost != null)
			mHost.StopAllCoroutines();
	}

	static Host GetHost(ref Host host, string name)
	{
		if (host == null)
		{
			GameObject go = new GameObject(name);
			Object.DontDestroyOnLoad(go);
			host = go.AddComponent<Host>();
		}
		return host;
	}
}
