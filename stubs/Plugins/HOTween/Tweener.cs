// Stands in for HOTween's tweens (Core.ABSTweenComponent, Tweener, Sequence): values set by reflection each frame, eased.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Holoville.HOTween.Core;
using UnityEngine;

namespace Holoville.HOTween.Core
{
	public abstract class ABSTweenComponent
	{
		internal object target;
		internal bool killed;

		public bool isComplete { get; internal set; }

		public void Kill()
		{
			killed = true;
			HOTween.Remove(this);
		}

		// A yield instruction for coroutines: ends when the tween completes or is killed.
		public IEnumerator WaitForCompletion()
		{
			while (!isComplete && !killed) yield return null;
		}

		internal virtual void Step(float dt) { }
	}
}

namespace Holoville.HOTween
{
	/// <summary>
	/// This stub's Sequence has no members of its own and its Step does nothing, so it never
	/// completes. HOTween's Sequence chains tweens and intervals and plays them in order.
	/// </summary>
	public class Sequence : ABSTweenComponent { }

	public class Tweener : ABSTweenComponent
	{
		class PropTween
		{
			public string name;
			public PropertyInfo propInfo;
			public FieldInfo fieldInfo;
			public object from, to;
			public Type Type { get { return propInfo != null ? propInfo.PropertyType : fieldInfo.FieldType; } }
			public object Get(object o) { return propInfo != null ? propInfo.GetValue(o, null) : fieldInfo.GetValue(o); }
			public void Set(object o, object v) { if (propInfo != null) propInfo.SetValue(o, v, null); else fieldInfo.SetValue(o, v); }
		}

		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		readonly List<PropTween> mProps = new List<PropTween>();
		readonly TweenParms mParms;
		readonly float mDuration;
		readonly bool mFrom;
		float mElapsed;
		bool mStarted;

		internal Tweener(object target, float duration, TweenParms parms, bool from)
		{
			this.target = target;
			mDuration = duration;
			mParms = parms;
			mFrom = from;
			foreach (KeyValuePair<string, object> kv in parms.props)
			{
				PropTween p = Find(target, kv.Key);
				if (p == null)
				{
					Debug.LogWarning("HOTween: " + (target == null ? "null" : target.GetType().Name) + " has no property or field " + kv.Key);
					continue;
				}
				p.to = ConvertTo(kv.Value, p.Type);
				if (from)
				{
					p.from = p.to;
					p.to = p.Get(target);
					p.Set(target, p.from);
				}
				mProps.Add(p);
			}
		}

		static PropTween Find(object target, string name)
		{
			for (Type t = target == null ? null : target.GetType(); t != null; t = t.BaseType)
			{
				PropertyInfo pi = t.GetProperty(name, Flags);
				if (pi != null && pi.CanWrite && pi.CanRead) return new PropTween { name = name, propInfo = pi };
				FieldInfo fi = t.GetField(name, Flags);
				if (fi != null) return new PropTween { name = name, fieldInfo = fi };
			}
			return null;
		}

		internal void Drop(Tweener newer)
		{
			mProps.RemoveAll(p => newer.mProps.Exists(q => q.name == p.name));
		}

		internal override void Step(float dt)
		{
			UnityEngine.Object uo = target as UnityEngine.Object;
			if (target is UnityEngine.Object && uo == null) { Kill(); return; }
			mElapsed += dt;
			if (mElapsed < mParms.delay) return;
			if (!mStarted)
			{
				mStarted = true;
				if (!mFrom) foreach (PropTween p in mProps) p.from = p.Get(target);
				HOTween.Overwrite(this);
				if (mParms.onStart != null) mParms.onStart();
				if (killed) return;
			}
			float t = mDuration <= 0f ? 1f : Math.Min(1f, (mElapsed - mParms.delay) / mDuration);
			float e = t >= 1f ? 1f : Curve(mParms.ease, t);
			foreach (PropTween p in mProps.ToArray()) p.Set(target, Lerp(p.from, p.to, e));
			if (mParms.onUpdate != null) mParms.onUpdate();
			if (t < 1f || killed) return;
			isComplete = true;
			HOTween.Remove(this);
			if (mParms.onComplete != null) mParms.onComplete();
			if (mParms.onCompleteWParms != null) mParms.onCompleteWParms(new TweenEvent(mParms.onCompleteParms));
		}

		static object ConvertTo(object v, Type type)
		{
			if (v == null || type.IsInstanceOfType(v)) return v;
			if (v is IConvertible && typeof(IConvertible).IsAssignableFrom(type)) return Convert.ChangeType(v, type);
			foreach (Type h in new Type[] { type, v.GetType() })
				foreach (MethodInfo m in h.GetMethods(BindingFlags.Public | BindingFlags.Static))
					if ((m.Name == "op_Implicit" || m.Name == "op_Explicit") && m.ReturnType == type && m.GetParameters()[0].ParameterType == v.GetType())
						return m.Invoke(null, new object[] { v });
			return v;
		}

		static object Lerp(object a, object b, float f)
		{
			if (a is float) return (float)a + ((float)b - (float)a) * f;
			if (a is int) return (int)Math.Round((int)a + ((int)b - (int)a) * (double)f);
			if (a is long) return (long)Math.Round((long)a + ((long)b - (long)a) * (double)f);
			if (a is double) return (double)a + ((double)b - (double)a) * f;
			if (a is Vector3) return (Vector3)a + ((Vector3)b - (Vector3)a) * f;
			if (a is Vector2) return (Vector2)a + ((Vector2)b - (Vector2)a) * f;
			if (a is Color) return (Color)a + ((Color)b - (Color)a) * f;
			// Any type not listed above jumps to its end value on the last step. HOTween has
			// plugins that tween further types, such as Quaternion, Vector4 and Rect.
			return f >= 1f ? b : a;
		}

		// EaseType curves: each family's ease-in, with ease-out and in-out made from it.
		static float Curve(EaseType ease, float t)
		{
			if (ease == EaseType.Linear) return t;
			string n = ease.ToString();
			if (n.StartsWith("EaseInOut"))
			{
				string f = n.Substring(9);
				return t < 0.5f ? In(f, 2f * t) / 2f : 1f - In(f, 2f - 2f * t) / 2f;
			}
			if (n.StartsWith("EaseIn")) return In(n.Substring(6), t);
			return 1f - In(n.Substring(7), 1f - t);
		}

		static float In(string family, float t)
		{
			double x = t;
			switch (family)
			{
				case "Sine": return (float)(1 - Math.Cos(x * Math.PI / 2));
				case "Quad": return (float)(x * x);
				case "Cubic": return (float)(x * x * x);
				case "Quart": return (float)(x * x * x * x);
				case "Quint": return (float)(x * x * x * x * x);
				case "Expo": return x <= 0 ? 0f : (float)Math.Pow(2, 10 * (x - 1));
				case "Circ": return (float)(1 - Math.Sqrt(Math.Max(0, 1 - x * x)));
				case "Back": return (float)(x * x * (2.70158 * x - 1.70158));
				case "Elastic": return x <= 0 || x >= 1 ? t : (float)(-Math.Pow(2, 10 * (x - 1)) * Math.Sin((x - 1.075) * 2 * Math.PI / 0.3));
				case "Bounce": return 1f - BounceOut(1f - t);
			}
			return t;
		}

		static float BounceOut(float t)
		{
			if (t < 1f / 2.75f) return 7.5625f * t * t;
			if (t < 2f / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
			if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
			t -= 2.625f / 2.75f;
			return 7.5625f * t * t + 0.984375f;
		}
	}
}
