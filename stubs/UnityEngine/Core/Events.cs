// Stands in for UnityEngine.Events: UnityAction delegates and UnityEvents whose listeners are really called.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

	[Serializable]
	public abstract class UnityEventBase
	{
		/// <summary>
		/// Keeps only listeners added in code. Unity's UnityEvent also calls the persistent
		/// listeners set in the Inspector.
		/// </summary>
		[NonSerialized] internal List<Delegate> mListeners = new List<Delegate>();
		protected void Add(Delegate call) { mListeners.Add(call); }
		protected void Remove(Delegate call) { mListeners.Remove(call); }
		public void RemoveAllListeners() { mListeners.Clear(); }
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { Add(call); }
		public void RemoveListener(UnityAction call) { Remove(call); }
		public void Invoke() { foreach (UnityAction d in mListeners.ToArray()) d(); }
	}
	[Serializable]
	public abstract class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { Add(call); }
		public void RemoveListener(UnityAction<T0> call) { Remove(call); }
		public void Invoke(T0 arg0) { foreach (UnityAction<T0> d in mListeners.ToArray()) d(arg0); }
	}
}
