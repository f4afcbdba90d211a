// Stands in for UnityEngine.SceneManagement: a load clears the scene's objects and runs what the host registered for that index.
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	public struct Scene
	{
		public int buildIndex { get; internal set; }
	}

	public static class SceneManager
	{
		static Scene sActive;
		static int sPending = -1;
		static AsyncOperation sOperation;
		public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
		internal static void Reset() { sActive = default(Scene); sPending = -1; sOperation = null; sceneLoaded = null; }

		public static Scene GetActiveScene() { return sActive; }
		// As in Unity, the load happens at the start of the next frame.
		public static void LoadScene(int sceneBuildIndex) { sPending = sceneBuildIndex; sOperation = null; }
		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) { sPending = sceneBuildIndex; return sOperation = new AsyncOperation { mProgress = 0.9f }; }

		internal static void LoadPending()
		{
			if (sPending < 0) return;
			int index = sPending;
			AsyncOperation op = sOperation;
			sPending = -1; sOperation = null;
			foreach (GameObject go in EngineHost.sObjects.ToArray())
				if (go.transform.parent == null && !go.mDontDestroy) EngineHost.DestroyNow(go);
			sActive = new Scene { buildIndex = index };
			Time.sLevelLoadTime = Time.time;
			if (EngineHost.sScenes.TryGetValue(index, out System.Action build)) build();
			if (op != null) op.mDone = true;
			sceneLoaded?.Invoke(sActive, LoadSceneMode.Single);
		}
	}
}
