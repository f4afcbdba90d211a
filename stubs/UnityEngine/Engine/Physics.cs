// Stands in for Unity's physics: colliders and rigidbodies store their values, nothing moves or collides, a raycast hits nothing.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled = true;
	}
	public class BoxCollider : Collider { }
	public class SphereCollider : Collider { }

	public class Rigidbody : Component
	{
		public Vector3 velocity, angularVelocity;
		public bool useGravity = true;
		public void AddForce(Vector3 force) { }
		public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius) { }
	}

	public struct Ray
	{
		public Vector3 origin, direction;
		public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction; }
	}

	public struct RaycastHit
	{
		public Collider collider { get { return null; } }
		public Transform transform { get { return null; } }
	}

	public static class Physics
	{
		public static bool queriesHitTriggers = true;
		static Physics() { EngineHost.Resetting += () => queriesHitTriggers = true; }
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask = -1) { hitInfo = default(RaycastHit); return false; }
	}

	// Unity's built-in layers; a project layer gets the next free index the first time it is named.
	public struct LayerMask
	{
		static List<string> sNames = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "" };
		public static int NameToLayer(string layerName)
		{
			if (string.IsNullOrEmpty(layerName)) return -1;
			int i = sNames.IndexOf(layerName);
			// An unknown name takes the next free index here and is kept; Unity returns -1 for a
			// layer not defined.
			if (i < 0 && sNames.Count < 32) { i = sNames.Count; sNames.Add(layerName); }
			return i;
		}
		public static int GetMask(params string[] layerNames)
		{
			int mask = 0;
			foreach (string n in layerNames) { int l = NameToLayer(n); if (l >= 0) mask |= 1 << l; }
			return mask;
		}
	}
}
