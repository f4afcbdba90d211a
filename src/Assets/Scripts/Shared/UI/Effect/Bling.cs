/*
 * Moves the first child to the position of one vertex of this graphic's mesh.
 */
using UnityEngine;
using UnityEngine.UI;

public class Bling : BaseMeshEffect 
{
	public override void ModifyMesh(VertexHelper vh)
	{
		int count = vh.currentVertCount;
		// At least 8 vertices are needed, because the eighth vertex from the end is read: 8
		// vertices give index 1, and 12 give index 5.
		if (count < 8)
		{
			return;
		}
		
		count -= 7;
		
		UIVertex vertex = new UIVertex();
		
		vh.PopulateUIVertex(ref vertex, count);
		
		RectTransform rectTransform = transform.GetChild(0) as RectTransform;
		rectTransform.anchoredPosition = vertex.position;
	}
}
