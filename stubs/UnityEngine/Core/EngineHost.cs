// The stand-in's own host class: the frame loop (lifecycle messages, coroutines, destroys) and the host's registrations.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class EngineHost
	{
		public const float FrameTime = 1f / 30f;
		const int PhaseFixed = 0, PhaseUpdate = 1, PhaseEnd = 2;

		internal static List<GameObject> sObjects = new List<GameObject>();
		internal static List<MonoBehaviour> sBehaviours = new List<MonoBehaviour>();
		internal static List<Coroutine> sCoroutines = new List<Coroutine>();
		internal static List<KeyValuePair<Object, float>> sDestroyQueue = new List<KeyValuePair<Object, float>>();
		internal static Dictionary<int, Action> sScenes = new Dictionary<int, Action>();
		internal static Dictionary<string, Object> sAssets = new Dictionary<string, Object>();
		internal static event Action Resetting;
		static int sPhase = PhaseUpdate;
		static Dictionary<(Type, string), MethodInfo> sMethods = new Dictionary<(Type, string), MethodInfo>();
		static string sDataRoot, sResourcesRoot;

		// Folder under which Application's paths lie (a fresh temp folder unless the host sets one).
		public static string DataRoot
		{
			get { return sDataRoot ?? (sDataRoot = Path.Combine(Path.GetTempPath(), "unity-standin-" + Guid.NewGuid().ToString("N"))); }
			set { sDataRoot = value; }
		}
		// Unity's Resources folder: src/Assets/Resources, found above the program's folder or the working folder unless set.
		public static string ResourcesRoot
		{
			get
			{
				if (sResourcesRoot != null) return sResourcesRoot;
				foreach (string start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
					for (var d = new DirectoryInfo(start); d != null; d = d.Parent)
						foreach (string rel in new[] { "src/Assets/Resources", "Assets/Resources" })
							if (Directory.Exists(Path.Combine(d.FullName, rel))) return sResourcesRoot = Path.Combine(d.FullName, rel);
				return sResourcesRoot = Path.Combine(DataRoot, "Resources");
			}
			set { sResourcesRoot = value; }
		}

		public static void RegisterScene(int buildIndex, Action build) { sScenes[buildIndex] = build; }
		public static void RegisterAsset(string path, Object asset)
		{
			sAssets[path] = asset;
			GameObject go = asset as GameObject ?? (asset as Component)?.gameObject;
			if (go != null) MakeAsset(go);
		}
		internal static void MakeAsset(GameObject go)
		{
			foreach (GameObject g in go.Walk(true).ToArray())
			{
				g.mIsAsset = true;
				sObjects.Remove(g);
				foreach (Component c in g.mComponents) if (c is MonoBehaviour mb) sBehaviours.Remove(mb);
			}
		}

		public static bool RunUntil(Func<bool> cond, int maxFrames = 1000)
		{
			for (int i = 0; i < maxFrames && !cond(); i++) Step();
			return cond();
		}

		public static void Step()
		{
			WWW.WaitForAny(FrameTime);
			// Game time moves by a fixed 1/30 s times timeScale each frame, whatever real time has
			// passed. Unity measures the real length of each frame.
			Time.deltaTime = FrameTime * Time.timeScale;
			Time.time += Time.deltaTime;
			Time.frameCount++;
			SceneManager.LoadPending();
			foreach (MonoBehaviour mb in sBehaviours.ToArray())
				if (Object.Alive(mb) && mb.mAwoken && !mb.mStarted && mb.isActiveAndEnabled) { mb.mStarted = true; Message(mb, "Start"); }
			// FixedUpdate runs exactly once per frame here. Unity runs it zero or more times per
			// frame to follow its fixed time step.
			Phase(PhaseFixed, "FixedUpdate");
			Phase(PhaseUpdate, "Update");
			Phase(PhaseEnd, "LateUpdate");
			sPhase = PhaseUpdate;
			foreach (var d in sDestroyQueue.ToArray())
				if (d.Value <= Time.time + 1e-4f) { sDestroyQueue.Remove(d); DestroyNow(d.Key); }
		}

		static void Phase(int phase, string message)
		{
			sPhase = Math.Min(phase, PhaseUpdate);
			foreach (MonoBehaviour mb in sBehaviours.ToArray())
				if (Object.Alive(mb) && mb.mStarted && mb.isActiveAndEnabled) Message(mb, message);
			sPhase = phase;
			foreach (Coroutine c in sCoroutines.ToArray())
				if (!c.mDone && Ready(c, phase)) Advance(c);
			sCoroutines.RemoveAll(c => c.mDone);
		}

		public static void Reset()
		{
			foreach (Object a in sAssets.Values) if (a is GameObject go) DestroyNow(go);
			for (int pass = 0; pass < 3 && sObjects.Count > 0; pass++)
				foreach (GameObject go in sObjects.ToArray()) if (go.transform.parent == null) DestroyNow(go);
			foreach (GameObject go in sObjects) go.mDestroyed = true;
			sObjects.Clear(); sBehaviours.Clear(); sCoroutines.Clear(); sDestroyQueue.Clear(); sScenes.Clear(); sAssets.Clear();
			Time.time = Time.deltaTime = Time.sLevelLoadTime = 0f; Time.frameCount = 0; Time.timeScale = 1f;
			PlayerPrefs.Reset(); Application.Reset(); SceneManager.Reset(); Resources.Reset(); WWW.Clear();
			Resetting?.Invoke();
		}

		// ---- lifecycle ----
		internal static MethodInfo FindMethod(Type type, string name)
		{
			if (sMethods.TryGetValue((type, name), out MethodInfo found)) return found;
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
				found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).FirstOrDefault(m => m.Name == name && m.GetParameters().Length == 0);
			return sMethods[(type, name)] = found;
		}
		internal static object Call(MonoBehaviour mb, MethodInfo m, object[] args)
		{
			try { return m.Invoke(mb, args); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
		}
		internal static void Message(MonoBehaviour mb, string name)
		{
			MethodInfo m = FindMethod(mb.GetType(), name);
			if (m != null && Call(mb, m, null) is IEnumerator e) mb.StartCoroutine(e);
		}

		internal static void Added(MonoBehaviour mb)
		{
			if (mb.gameObject.mIsAsset) return;
			sBehaviours.Add(mb);
			if (!mb.gameObject.activeInHierarchy) return;
			mb.mAwoken = true;
			Message(mb, "Awake");
			if (mb.enabled && Object.Alive(mb)) Message(mb, "OnEnable");
		}

		// go's activeInHierarchy turned to 'active': Awake/OnEnable or OnDisable through the part of its tree that changed with it.
		internal static void Activation(GameObject go, bool active)
		{
			if (go.mIsAsset) return;
			foreach (GameObject g in Subtree(go).ToArray())
				foreach (MonoBehaviour mb in g.mComponents.OfType<MonoBehaviour>().ToArray())
				{
					if (active)
					{
						if (!mb.mAwoken) { mb.mAwoken = true; Message(mb, "Awake"); }
						if (mb.enabled && Object.Alive(mb) && g.activeInHierarchy) Message(mb, "OnEnable");
					}
					else
					{
						StopCoroutines(c => c.mOwner == mb);
						if (mb.mAwoken && mb.enabled) Message(mb, "OnDisable");
					}
				}
		}
		static IEnumerable<GameObject> Subtree(GameObject go)
		{
			yield return go;
			foreach (Transform c in go.transform.mChildren.ToArray())
				if (c.gameObject.activeSelf) foreach (GameObject g in Subtree(c.gameObject)) yield return g;
		}

		internal static void DestroyNow(Object obj)
		{
			if (!Object.Alive(obj)) return;
			if (obj is GameObject go)
			{
				bool active = go.activeInHierarchy;
				foreach (Transform c in go.transform.mChildren.ToArray()) DestroyNow(c.gameObject);
				foreach (Component c in go.mComponents.ToArray()) Gone(c, active);
				go.transform.mParent?.mChildren.Remove(go.transform);
				go.mDestroyed = true;
				sObjects.Remove(go);
			}
			else if (obj is Transform) Debug.LogError("Destroying the transform component is not allowed.");
			else if (obj is Component c)
			{
				Gone(c, c.gameObject.activeInHierarchy);
				c.gameObject.mComponents.Remove(c);
			}
			else obj.mDestroyed = true;
		}
		static void Gone(Component c, bool active)
		{
			if (c is MonoBehaviour mb)
			{
				StopCoroutines(co => co.mOwner == mb);
				if (active && mb.mAwoken && mb.enabled) Message(mb, "OnDisable");
				if (mb.mAwoken) Message(mb, "OnDestroy");
				sBehaviours.Remove(mb);
			}
			c.mDestroyed = true;
		}

		// ---- coroutines ----
		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (routine == null) return null;
			if (!owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			var c = new Coroutine { mOwner = owner, mRoot = routine, mMethodName = methodName };
			c.mStack.Push(routine);
			sCoroutines.Add(c);
			Advance(c);
			return c;
		}
		internal static void StopCoroutines(Predicate<Coroutine> which)
		{
			foreach (Coroutine c in sCoroutines) if (which(c)) c.mDone = true;
		}

		static bool Ready(Coroutine c, int phase)
		{
			if (!Object.Alive(c.mOwner)) { c.mDone = true; return false; }
			object w = c.mWait;
			if (w is WaitForEndOfFrame) return phase == PhaseEnd && (Time.frameCount > c.mYieldFrame || c.mYieldPhase < PhaseEnd);
			if (w is WaitForFixedUpdate) return phase == PhaseFixed && Time.frameCount > c.mYieldFrame;
			if (phase != PhaseUpdate) return false;
			if (w is WaitForSeconds) return Time.time + 1e-4f >= c.mResumeAt;
			if (w is Coroutine other) return other.mDone;
			if (w is AsyncOperation op) return op.isDone;
			return Time.frameCount > c.mYieldFrame;
		}

		static void Advance(Coroutine c)
		{
			while (!c.mDone)
			{
				IEnumerator top = c.mStack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e); c.mDone = true; return; }
				if (c.mDone) return;
				if (!more)
				{
					c.mStack.Pop();
					if (c.mStack.Count == 0) c.mDone = true;
					continue;
				}
				object y = top.Current;
				if (y is IEnumerator nested) { c.mStack.Push(nested); continue; }
				c.mWait = y;
				c.mYieldFrame = Time.frameCount;
				c.mYieldPhase = sPhase;
				if (y is WaitForSeconds s) c.mResumeAt = Time.time + s.mSeconds;
				return;
			}
		}
	}
}
