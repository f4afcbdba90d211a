// Stands in for Unity's Instantiate: a deep copy of an object tree, serialized fields copied as Unity copies them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	internal static class Cloner
	{
		const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		internal static Object Clone(Object original)
		{
			if (!Object.Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject go = original as GameObject ?? (original as Component)?.gameObject;
			if (go == null)
			{
				var copy = (Object)New(original.GetType());
				CopyFields(original, copy, new Dictionary<Object, Object>(), typeof(Object));
				copy.name = original.name + "(Clone)";
				return copy;
			}
			var map = new Dictionary<Object, Object>();
			GameObject root = Shell(go, null, map);
			foreach (var kv in map.ToArray()) if (kv.Key is Component c) CopyFields(c, (Component)kv.Value, map, null);
			root.name = go.name + "(Clone)";
			if (go.transform.parent != null) { root.transform.localPosition = go.transform.position; root.transform.localRotation = go.transform.rotation; }
			foreach (GameObject g in root.Walk(true)) foreach (Component c in g.mComponents) if (c is MonoBehaviour mb) EngineHost.sBehaviours.Add(mb);
			if (root.activeInHierarchy) EngineHost.Activation(root, true);
			return map[original];
		}

		// The copy's objects and components, created bare (no messages yet), in the same tree shape.
		static GameObject Shell(GameObject src, Transform parent, Dictionary<Object, Object> map)
		{
			var g = new GameObject(true) { name = src.name, tag = src.tag, layer = src.layer };
			CopyFields(src, g, map, typeof(Object));
			map[src] = g;
			foreach (Component c in src.mComponents)
			{
				var copy = (Component)New(c.GetType());
				copy.mGameObject = g;
				if (c is Behaviour b) ((Behaviour)copy).mEnabled = b.mEnabled;
				g.mComponents.Add(copy);
				map[c] = copy;
			}
			Transform t = g.transform, st = src.transform;
			t.localPosition = st.localPosition; t.localRotation = st.localRotation; t.localScale = st.localScale;
			t.mParent = parent;
			parent?.mChildren.Add(t);
			EngineHost.sObjects.Add(g);
			foreach (Transform c in st.mChildren) Shell(c.gameObject, t, map);
			return g;
		}

		// A type of the stand-in keeps all its state (its fields play Unity's native serialized properties); a game type
		// keeps what Unity serializes: public or [SerializeField] fields, not [NonSerialized], of a serializable type.
		static void CopyFields(object src, object dst, Dictionary<Object, Object> map, Type stop, int depth = 0)
		{
			for (Type t = src.GetType(); t != null && t != stop && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(Transform); t = t.BaseType)
			{
				bool engine = t.Assembly == typeof(Object).Assembly;
				foreach (FieldInfo f in t.GetFields(Fields))
				{
					if (f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsInitOnly || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
					if (!engine && !((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && Serializable(f.FieldType))) continue;
					f.SetValue(dst, Copy(f.GetValue(src), map, depth));
				}
			}
		}

		static object New(Type t) { return t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null ? Activator.CreateInstance(t, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t); }

		static bool Serializable(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || t.Assembly == typeof(Object).Assembly) return true;
			if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
			return Custom(t);
		}
		// A class or struct of the game's marked [Serializable]: Unity copies it by value.
		static bool Custom(Type t) { return !t.IsAbstract && !t.IsInterface && !t.IsGenericType && !(t.Namespace ?? "").StartsWith("System") && t.IsDefined(typeof(SerializableAttribute), false); }

		static object Copy(object v, Dictionary<Object, Object> map, int depth)
		{
			// A null field stays null in the copy. Unity's serializer keeps no null for a field of
			// a serializable custom class and gives the clone a default-built instance instead.
			if (v == null) return null;
			if (v is Object o) return map.TryGetValue(o, out Object mapped) ? mapped : o;
			Type t = v.GetType();
			if (t.IsPrimitive || t.IsEnum || v is string || depth > 7) return v;
			if (v is Array a)
			{
				Array copy = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) copy.SetValue(Copy(a.GetValue(i), map, depth + 1), i);
				return copy;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				var copy = (IList)Activator.CreateInstance(t);
				foreach (object e in (IList)v) copy.Add(Copy(e, map, depth + 1));
				return copy;
			}
			if (!t.IsValueType && (t.Assembly == typeof(Object).Assembly || Custom(t)))
			{
				object copy = New(t);
				CopyFields(v, copy, map, null, depth + 1);
				return copy;
			}
			return v;
		}
	}
}
