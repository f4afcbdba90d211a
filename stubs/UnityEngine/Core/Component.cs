// Stands in for Component, Behaviour and MonoBehaviour: access to the owner object, enabled flag, coroutines.
using System;
using System.Collections;

namespace UnityEngine
{
	/// <summary>
	/// Component forwards names, tags, lookups and messages to its owning GameObject. Behaviour
	/// sends OnEnable or OnDisable when the flag changes on an awakened behaviour whose object is
	/// active. MonoBehaviour hands coroutines to EngineHost, which stops them by handle, routine,
	/// method name or owner.
	/// </summary>
	public class Component : Object
	{
		[NonSerialized] internal GameObject mGameObject;
		public GameObject gameObject { get { return mGameObject; } }
		public Transform transform { get { return mGameObject?.transform; } }
		public override string name { get { return mGameObject.name; } set { mGameObject.name = value; } }
		public string tag { get { return mGameObject.tag; } set { mGameObject.tag = value; } }
		public bool CompareTag(string tag) { return mGameObject.tag == tag; }

		public T GetComponent<T>() { return mGameObject.GetComponent<T>(); }
		public Component GetComponent(Type type) { return mGameObject.GetComponent(type); }
		public T[] GetComponents<T>() { return mGameObject.GetComponents<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive = false) { return mGameObject.GetComponentInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return mGameObject.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInParent<T>() { return mGameObject.GetComponentInParent<T>(); }

		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { mGameObject.SendMessage(methodName, value, options); }
		public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { mGameObject.BroadcastMessage(methodName, parameter, options); }
		public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { mGameObject.SendMessageUpwards(methodName, value, options); }
		public void SendMessageUpwards(string methodName, SendMessageOptions options) { mGameObject.SendMessageUpwards(methodName, null, options); }
	}

	public class Behaviour : Component
	{
		internal bool mEnabled = true;
		public bool enabled
		{
			get { return mEnabled; }
			set
			{
				if (mEnabled == value) return;
				mEnabled = value;
				if (this is MonoBehaviour mb && mb.mAwoken && gameObject.activeInHierarchy) EngineHost.Message(mb, value ? "OnEnable" : "OnDisable");
			}
		}
		public bool isActiveAndEnabled { get { return mEnabled && mGameObject != null && mGameObject.activeInHierarchy; } }
	}

	public class MonoBehaviour : Behaviour
	{
		[NonSerialized] internal bool mAwoken, mStarted;

		public Coroutine StartCoroutine(IEnumerator routine) { return EngineHost.Start(this, routine, null); }
		public Coroutine StartCoroutine(string methodName)
		{
			var m = EngineHost.FindMethod(GetType(), methodName);
			if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
			return EngineHost.Start(this, (IEnumerator)m.Invoke(this, null), methodName);
		}
		public void StopCoroutine(Coroutine routine) { EngineHost.StopCoroutines(c => c == routine); }
		public void StopCoroutine(IEnumerator routine) { EngineHost.StopCoroutines(c => c.mOwner == this && c.mRoot == routine); }
		public void StopCoroutine(string methodName) { EngineHost.StopCoroutines(c => c.mOwner == this && c.mMethodName == methodName); }
		public void StopAllCoroutines() { EngineHost.StopCoroutines(c => c.mOwner == this); }
	}
}
