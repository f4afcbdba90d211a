/*
 * Mesh effect for a UI Text that recolors its vertices and can curve the text along an arc.
 * ModifyMesh colors each vertex according to direction. Horizontal blends color0 to color1 by the
 * vertex's place in the buffer. Vertical gives the first two corners of each four-vertex quad
 * color0 and the other two color1. None keeps the existing colors. When bend is nonzero, BendText
 * then maps each quad onto a circle whose radius comes from the Text's preferredWidth.
 */
using UnityEngine.UI;
using UnityEngine;

[RequireComponent(typeof(Text))]
public class TextColorGradient : BaseMeshEffect {

    public enum ColorDirection
    {
        horizontal,
        vertical,
        none,
    }
    
    public float bend;

	public ColorDirection direction = ColorDirection.none;

	public Color color0 = Color.white;

	public Color color1 = Color.black;
   
	public override void ModifyMesh(VertexHelper vh)
    {

		UIVertex ave = new UIVertex ();

        int count = vh.currentVertCount;


        for (int i = 0; i < count; i++)
        {
            vh.PopulateUIVertex(ref ave, i);

			switch (direction) {
			case ColorDirection.horizontal:
				// Uses vertex order, not x position. With 8 vertices, vertex 4 gets the blend at
				// 0.5, so the blend follows the order glyphs were emitted.
				ave.color = Color.Lerp (color0, color1, (float)i / (float)count);
				break;
			case ColorDirection.vertical:
				ave.color = i % 4 < 2 ? color0 : color1;
				break;
			}

            vh.SetUIVertex(ave, i);
        }

        if (bend != 0)
        {
            BendText(vh);
        }

    }

    void BendText(VertexHelper vh)
    {
        var text = GetComponent<Text>();
        // A smaller |bend| gives a larger radius. For example, preferredWidth 200 and bend 0.5
        // give a radius of about 127.3. A negative bend flips the arc.
        float radius = text.preferredWidth / Mathf.PI * (1 / bend);
        // Total angle spanned by the text: 0 at bend 0, rising to π at |bend| 1 and staying there
        // beyond, since Lerp clamps.
        float deltaRadius = Mathf.Lerp(0, Mathf.PI, Mathf.Abs(bend));
        Vector3 radiusDelta = new Vector3(0, -radius, 0);

        int count = vh.currentVertCount;

        var vertex = new UIVertex();
        Vector3 vertex0 = Vector3.zero;
        Vector3 vertex1 = Vector3.zero;

        Vector3 dir = Vector3.zero;

        float trueHeight = 0;

        // Walks each quad backward. Corners 3 and 2 are placed on the arc by their x angle and y
        // distance from the centre. Corners 1 and 0 are then set off from them along the edge's
        // perpendicular by the quad's original height, so glyphs keep their height.
        for (var i = count - 1; i >= 0; i--)
        {
            vh.PopulateUIVertex(ref vertex, i);


            switch (i % 4)
            {
                case 3:
                    trueHeight = vertex.position.y;
                    float t = vertex.position.x / text.preferredWidth * deltaRadius;
                    vertex.position = new Vector3(Mathf.Sin(t), Mathf.Cos(t), 0) * (radius + vertex.position.y) + radiusDelta;
                    vertex0 = vertex.position;
                    break;
                case 2:
                    t = vertex.position.x / text.preferredWidth * deltaRadius;
                    vertex.position = new Vector3(Mathf.Sin(t), Mathf.Cos(t), 0) * (radius + vertex.position.y) + radiusDelta;
                    vertex1 = vertex.position;
                    // In-plane perpendicular to the bent edge between corners 3 and 2; the other
                    // two corners are extruded along it.
                    dir = Vector3.Cross(Vector3.back, vertex0 - vertex1).normalized;
                    break;
                case 1:
                    trueHeight = vertex.position.y - trueHeight;
                    vertex.position = vertex1 + dir * trueHeight;
                    break;
                case 0:
                    vertex.position = vertex0 + dir * trueHeight;
                    break;
            }
            vh.SetUIVertex(vertex, i);
        }
    }
}
