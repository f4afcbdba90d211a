// The frame loop the SDK stand-ins (Facebook answers, BestHTTP's websocket events) share: queued work runs on the engine's frames.
using System;
using System.Collections.Concurrent;
using UnityEngine;

internal class PluginLoop : MonoBehaviour
{
	static readonly ConcurrentQueue<Action> mQueue = new ConcurrentQueue<Action>();
	static PluginLoop mInstance;

	// Main thread only: makes the hidden object on demand; if it was destroyed (the world was reset), old work goes with it.
	internal static void Ensure()
	{
		if (mInstance != null) return;
		Action a;
		while (mQueue.TryDequeue(out a)) { }
		GameObject go = new GameObject("PluginLoop");
		DontDestroyOnLoad(go);
		mInstance = go.AddComponent<PluginLoop>();
	}

	// Any thread: runs the action on the next frame.
	internal static void Post(Action action) { mQueue.Enqueue(action); }
	// Main thread: the same, making the hidden object first if need be.
	internal static void Later(Action action) { Ensure(); Post(action); }

	void Update()
	{
		Action a;
		for (int n = mQueue.Count; n > 0 && mQueue.TryDequeue(out a); n--) a();
	}
}
