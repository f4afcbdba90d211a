// Stands in for UnityEngine.UI's mesh effects (BaseMeshEffect, Shadow, Outline) and VertexHelper/UIVertex: a real vertex list, nothing drawn.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public struct UIVertex
	{
		public Vector3 position;
		public Color32 color;
	}

	public class VertexHelper
	{
		List<UIVertex> mVerts = new List<UIVertex>();

		public int currentVertCount { get { return mVerts.Count; } }
		public void PopulateUIVertex(ref UIVertex vertex, int i) { vertex = mVerts[i]; }
		public void SetUIVertex(UIVertex vertex, int i) { mVerts[i] = vertex; }
	}

	public abstract class BaseMeshEffect : UIBehaviour
	{
		public abstract void ModifyMesh(VertexHelper vh);
	}

	// Unity adds the shadow's copies of the vertices; nothing is drawn here, so the mesh is left as it is.
	public class Shadow : BaseMeshEffect
	{
		[SerializeField] Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);
		[SerializeField] Vector2 m_EffectDistance = new Vector2(1f, -1f);

		public Color effectColor { get { return m_EffectColor; } set { m_EffectColor = value; } }
		public Vector2 effectDistance { get { return m_EffectDistance; } set { m_EffectDistance = value; } }
		public override void ModifyMesh(VertexHelper vh) { }
	}

	public class Outline : Shadow { }
}
