// Stands in for Resources, TextAsset, ScriptableObject, AssetBundle(+Manifest) and Caching: host-registered assets, else Resources files, else blank placeholders.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		byte[] mBytes = new byte[0];
		public TextAsset() { }
		internal TextAsset(byte[] bytes) { mBytes = bytes; }
		public string text { get { return Encoding.UTF8.GetString(mBytes).TrimStart('\uFEFF'); } }
		public byte[] bytes { get { return mBytes; } }
		public override string ToString() { return text; }
	}


	public class ScriptableObject : Object { }

	public sealed class ResourceRequest : AsyncOperation
	{
		public Object asset { get; internal set; }
	}

	public static class Resources
	{
		static Dictionary<(string, Type), Object> sCache = new Dictionary<(string, Type), Object>();
		internal static void Reset() { sCache.Clear(); }

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
		public static Object Load(string path, Type type)
		{
			if (EngineHost.sAssets.TryGetValue(path, out Object asset) && Object.Alive(asset))
				return type.IsInstanceOfType(asset) ? asset : (Object)(asset as GameObject)?.GetComponent(type) ?? (asset is Component c && type == typeof(GameObject) ? c.gameObject : null);
			if (sCache.TryGetValue((path, type), out asset) && Object.Alive(asset)) return asset;
			if (type.IsAssignableFrom(typeof(TextAsset)))
				foreach (string ext in new[] { ".txt", ".json", ".bytes", ".xml", ".csv" })
				{
					string file = Path.Combine(EngineHost.ResourcesRoot, path + ext);
					if (File.Exists(file)) return sCache[(path, type)] = new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
				}
			// A path with no host asset and no matching file yields a blank placeholder, which is
			// then cached; Unity's Resources.Load returns null for a path it cannot find.
			return sCache[(path, type)] = Placeholder(type, Path.GetFileName(path));
		}
		public static ResourceRequest LoadAsync(string path) { return LoadAsync(path, typeof(Object)); }
		public static ResourceRequest LoadAsync<T>(string path) where T : Object { return LoadAsync(path, typeof(T)); }
		public static ResourceRequest LoadAsync(string path, Type type) { return new ResourceRequest { asset = Load(path, type), mDone = true }; }
		/// <summary>
		/// Empty body: nothing is freed or dropped from the cache, whereas Unity unloads the asset
		/// from memory.
		/// </summary>
		public static void UnloadAsset(Object assetToUnload) { }

		// A blank asset of the type asked for (a prefab is an empty object outside the scene).
		internal static Object Placeholder(Type type, string name)
		{
			if (type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
			{
				var go = new GameObject(name);
				EngineHost.MakeAsset(go);
				if (type == typeof(Object) || type == typeof(GameObject)) return go;
				return go.GetComponent(type) ?? (type.IsAbstract ? null : go.AddComponent(type));
			}
			if (type.IsAbstract) return null;
			var ctor = type.GetConstructors(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).OrderBy(c => c.GetParameters().Length).First();
			var obj = (Object)ctor.Invoke(ctor.GetParameters().Select(p => p.ParameterType == typeof(int) ? (object)2 : p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null).ToArray());
			obj.name = name;
			return obj;
		}
	}

	public class AssetBundleRequest : AsyncOperation
	{
		public Object asset { get; internal set; }
	}

	public class AssetBundle : Object
	{
		public T LoadAsset<T>(string name) where T : Object { return (T)LoadAsset(name, typeof(T)); }
		public Object LoadAsset(string name, Type type)
		{
			string key = EngineHost.sAssets.Keys.FirstOrDefault(k => k == name) ?? EngineHost.sAssets.Keys.FirstOrDefault(k => string.Equals(Path.GetFileNameWithoutExtension(k), Path.GetFileNameWithoutExtension(name), StringComparison.OrdinalIgnoreCase));
			return Resources.Load(key ?? name, type);
		}
		public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object { return LoadAssetAsync(name, typeof(T)); }
		public AssetBundleRequest LoadAssetAsync(string name) { return LoadAssetAsync(name, typeof(Object)); }
		public AssetBundleRequest LoadAssetAsync(string name, Type type) { return new AssetBundleRequest { asset = LoadAsset(name, type), mDone = true }; }
		/// <summary>
		/// Empty body: the argument is ignored and nothing is unloaded, whereas Unity unloads the
		/// bundle and, when the flag is true, the objects loaded from it.
		/// </summary>
		public void Unload(bool unloadAllLoadedObjects) { }
	}

	public class AssetBundleManifest : Object
	{
		public string[] GetAllDependencies(string assetBundleName) { return new string[0]; }
	}

	public static class Caching
	{
		public static long maximumAvailableDiskSpace = 4L << 30;
		public static bool IsVersionCached(string url, int version) { return false; }
		public static bool CleanCache() { return true; }
	}
}
