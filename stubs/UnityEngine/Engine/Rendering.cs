// Stands in for Unity's cameras, canvases, renderers, materials, shaders, meshes, fonts and render settings: values stored, nothing drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }
	public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
	public enum FogMode { Linear = 1, Exponential, ExponentialSquared }

	// Screen and world coordinates are taken as the same space: the conversions hand the point back.
	public class Camera : Behaviour
	{
		public Color backgroundColor;
		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
		public float depth, fieldOfView = 60f, farClipPlane = 1000f;
		public RenderTexture targetTexture;
		public Vector3 ScreenToWorldPoint(Vector3 position) { return position; }
		public Vector3 WorldToScreenPoint(Vector3 position) { return position; }
		public Vector3 WorldToViewportPoint(Vector3 position) { return new Vector3(position.x / Screen.width, position.y / Screen.height, position.z); }
		public Ray ScreenPointToRay(Vector3 position) { return new Ray(position, Vector3.forward); }
	}

	[RequireComponent(typeof(RectTransform))]
	public class Canvas : Behaviour
	{
		public RenderMode renderMode;
		public Camera worldCamera;
		public int sortingOrder;
		public string sortingLayerName = "Default";
		public float planeDistance = 100f;
	}

	public class CanvasGroup : Behaviour
	{
		public float alpha = 1f;
		public bool interactable = true, blocksRaycasts = true;
	}

	public static class RectTransformUtility
	{
		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			// The camera is ignored and the result is always true; Unity projects through the
			// camera and returns false when the point misses the rectangle's plane.
			Vector3 p = rect.InverseTransformPoint(new Vector3(screenPoint.x, screenPoint.y, rect.position.z));
			localPoint = new Vector2(p.x, p.y);
			return true;
		}
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		public int lightmapIndex = -1;
		Material[] mMaterials = new Material[] { new Material((Shader)null) };
		/// <summary>
		/// material returns the same shared object as sharedMaterial; Unity's material getter makes
		/// an instance per renderer, so changes here reach every user of the shared material.
		/// </summary>
		public Material material { get { return mMaterials[0]; } set { mMaterials[0] = value; } }
		public Material sharedMaterial { get { return mMaterials[0]; } set { mMaterials[0] = value; } }
		public Material[] materials { get { return mMaterials; } set { mMaterials = value; } }
		public Material[] sharedMaterials { get { return mMaterials; } set { mMaterials = value; } }
		/// <summary>
		/// The bounds have zero size at the transform's position; Unity's bounds enclose the
		/// rendered geometry in world space.
		/// </summary>
		public Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
	}
	public class MeshRenderer : Renderer { }
	public class SkinnedMeshRenderer : Renderer { }
	public class TrailRenderer : Renderer { }
	public class SpriteRenderer : Renderer
	{
		public Sprite sprite;
	}

	public class Shader : Object
	{
		/// <summary>
		/// A new shader is made for any name, so the result is never null; Unity returns null when
		/// no shader has that name.
		/// </summary>
		public static Shader Find(string name) { return new Shader { name = name }; }
	}

	public class Material : Object
	{
		public Shader shader;
		public Color color = Color.white;
		Dictionary<string, object> mValues = new Dictionary<string, object>();
		public Material(Shader shader) { this.shader = shader; }
		T Get<T>(string name, T otherwise) { object v; return mValues.TryGetValue(name, out v) ? (T)v : otherwise; }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public Vector2 mainTextureOffset { get { return Get("_MainTex.offset", Vector2.zero); } set { SetTextureOffset("_MainTex", value); } }
		public Vector2 mainTextureScale { get { return Get("_MainTex.scale", Vector2.one); } set { SetTextureScale("_MainTex", value); } }
		public void SetFloat(string name, float value) { mValues[name] = value; }
		public float GetFloat(string name) { return Get(name, 0f); }
		public void SetTexture(string name, Texture value) { mValues[name] = value; }
		public Texture GetTexture(string name) { return Get<Texture>(name, null); }
		public void SetTextureOffset(string name, Vector2 value) { mValues[name + ".offset"] = value; }
		public void SetTextureScale(string name, Vector2 value) { mValues[name + ".scale"] = value; }
	}

	public class Mesh : Object
	{
		public Vector3[] vertices = new Vector3[0], normals = new Vector3[0];
		public Vector2[] uv = new Vector2[0];
		public int[] triangles = new int[0];
		public int subMeshCount = 1;
		/// <summary>
		/// The submesh index is ignored and the mesh's own triangles array is returned; Unity
		/// returns a copy holding only that submesh's indices.
		/// </summary>
		public int[] GetTriangles(int submesh) { return triangles; }
	}

	public class MeshFilter : Component
	{
		public Mesh mesh = new Mesh();
	}

	public struct CharacterInfo
	{
		public int advance;
	}

	// A dynamic font: its material holds a blank font texture; a CJK character is as wide as the size asked for, any other half that.
	public class Font : Object
	{
		public static event Action<Font> textureRebuilt;
		public int fontSize = 16;
		Material mMaterial;
		public Material material { get { return mMaterial ?? (mMaterial = new Material((Shader)null) { mainTexture = new Texture2D(256, 256) }); } set { mMaterial = value; } }
		public void RequestCharactersInTexture(string characters, int size = 0) { }
		public bool GetCharacterInfo(char ch, out CharacterInfo info, int size = 0)
		{
			if (size <= 0) size = fontSize;
			info = new CharacterInfo { advance = ch >= 0x2E80 ? size : (size + 1) / 2 };
			return true;
		}
	}

	public class TextMesh : Component
	{
		public string text;
	}

	public static class RenderSettings
	{
		public static bool fog;
		public static Color fogColor;
		public static float fogDensity, fogStartDistance, fogEndDistance;
		public static FogMode fogMode;
		static RenderSettings() { Defaults(); EngineHost.Resetting += Defaults; }
		static void Defaults() { fog = false; fogColor = new Color(0.5f, 0.5f, 0.5f, 1f); fogDensity = 0.01f; fogStartDistance = 0f; fogEndDistance = 300f; fogMode = FogMode.ExponentialSquared; }
	}

	public static class QualitySettings
	{
		public static int antiAliasing;
		static QualitySettings() { EngineHost.Resetting += () => antiAliasing = 0; }
	}

	public static class StaticBatchingUtility
	{
		public static void Combine(GameObject staticBatchRoot) { }
	}
}
