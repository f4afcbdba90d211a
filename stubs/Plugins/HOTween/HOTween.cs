// Stands in for HOTween (Holoville.HOTween.HOTween): starts, kills and steps tweens on each frame of the engine's loop.
using System.Collections.Generic;
using Holoville.HOTween.Core;
using UnityEngine;

namespace Holoville.HOTween
{
	public static class HOTween
	{
		static readonly List<ABSTweenComponent> mTweens = new List<ABSTweenComponent>();
		static HOTweenUpdater mUpdater;
		static bool mOverwrite;

		public static void Init(bool permanentInstance, bool renameInstanceToCountTweens, bool allowOverwriteManager)
		{
			mOverwrite = allowOverwriteManager;
			EnsureUpdater();
		}

		public static Tweener To(object target, float duration, string propName, object endVal)
		{
			return To(target, duration, new TweenParms().Prop(propName, endVal));
		}

		public static Tweener To(object target, float duration, TweenParms parms)
		{
			EnsureUpdater();
			Tweener t = new Tweener(target, duration, parms, false);
			mTweens.Add(t);
			return t;
		}

		public static Tweener From(object target, float duration, TweenParms parms)
		{
			EnsureUpdater();
			Tweener t = new Tweener(target, duration, parms, true);
			mTweens.Add(t);
			return t;
		}

		// Kills the given tween, or every tween of the given target; returns how many.
		public static int Kill(object target)
		{
			int n = 0;
			foreach (ABSTweenComponent t in mTweens.ToArray())
				if (target != null && (t == target || t.target == target)) { t.Kill(); n++; }
			return n;
		}

		public static bool IsTweening(object target)
		{
			foreach (ABSTweenComponent t in mTweens)
				if (t.target == target && !t.isComplete) return true;
			return false;
		}

		internal static void Remove(ABSTweenComponent t) { mTweens.Remove(t); }

		// With the overwrite manager on, a tween that starts takes its properties away from older tweens of the same target.
		internal static void Overwrite(Tweener t)
		{
			if (!mOverwrite) return;
			foreach (ABSTweenComponent o in mTweens)
				if (o != t && o.target == t.target && o is Tweener) ((Tweener)o).Drop(t);
		}

		internal static void Update(float dt)
		{
			foreach (ABSTweenComponent t in mTweens.ToArray())
				if (!t.killed) t.Step(dt);
		}

		// The hidden updater object is made on demand; if it was destroyed (the world was reset), old tweens go with it.
		static void EnsureUpdater()
		{
			if (mUpdater != null) return;
			mTweens.Clear();
			GameObject go = new GameObject("HOTween");
			Object.DontDestroyOnLoad(go);
			mUpdater = go.AddComponent<HOTweenUpdater>();
		}
	}

	internal class HOTweenUpdater : MonoBehaviour
	{
		void Update() { HOTween.Update(Time.deltaTime); }
	}
}
