/*
 * Intro logo that stays still until StartAnim enables its Animator. SplitMeshCo then restores
 * normal time, resets the scales of two guide scene objects and shows the effect. It breaks the
 * mesh into triangles blown apart by an explosion force, and the logo destroys itself half a
 * second later. Each fragment removes itself after one to six seconds.
 */
using System.Collections;
using UnityEngine;

public class NewbieGuideLogo : MonoBehaviour
{
	public GameObject effect;

	private Animator anim;

	private void Awake()
	{
		this.anim = base.GetComponent<Animator>();
		this.anim.enabled = false;
	}

	public void StartAnim()
	{
		this.anim.enabled = true;
	}

	public void SplitMesh()
	{
		base.StartCoroutine(this.SplitMeshCo());
	}

	public IEnumerator SplitMeshCo()
	{
		Time.timeScale = 1f;
		NewbieGuideCGController.Instance.elfIsland.transform.localScale = Vector3.one;
        NewbieGuideCGController.Instance.unicorn.transform.localScale = Vector3.one * 17f;
		this.effect.SetActive(true);
		MeshFilter MF = base.GetComponent<MeshFilter>();
		MeshRenderer MR = base.GetComponent<MeshRenderer>();
		Mesh M = MF.mesh;
		Vector3[] verts = M.vertices;
		Vector3[] normals = M.normals;
		Vector2[] uvs = M.uv;
		for (int submesh = 0; submesh < M.subMeshCount; submesh++)
		{
			int[] indices = M.GetTriangles(submesh);
			for (int i = 0; i < indices.Length; i += 3)
			{
				// Only every sixth triangle becomes a fragment. i steps by 3 indices, so i = 0, 18
				// and 36 are triangles 0, 6 and 12.
				if (i % 18 == 0)
				{
					Vector3[] newVerts = new Vector3[3];
					Vector3[] newNormals = new Vector3[3];
					Vector2[] newUvs = new Vector2[3];
					for (int n = 0; n < 3; n++)
					{
						int index = indices[i + n];
						newVerts[n] = verts[index];
						newUvs[n] = uvs[index];
						newNormals[n] = normals[index];
					}
					Mesh mesh = new Mesh();
					mesh.vertices = newVerts;
					mesh.normals = newNormals;
					mesh.uv = newUvs;
					// The triangle is listed in both windings, so the fragment renders from either
					// side as it tumbles.
					mesh.triangles = new int[]
					{
						0,
						1,
						2,
						2,
						1,
						0
					};
					GameObject GO = new GameObject("Triangle " + i / 3);
					GO.transform.position = base.transform.position;
					GO.transform.rotation = base.transform.rotation;
					GO.AddComponent<MeshRenderer>().material = MR.materials[submesh];
					GO.AddComponent<MeshFilter>().mesh = mesh;
					GO.AddComponent<BoxCollider>();
					GO.AddComponent<Rigidbody>().AddExplosionForce(500f, base.transform.position, 30f);
					// Each fragment lives 1 s plus a random 0 to 5 s.
					Object.Destroy(GO, 1f + Random.Range(0f, 5f));
				}
			}
		}
		// The renderer is hidden at once so only the fragments are seen. The object itself goes
		// after 0.5 s.
		MR.enabled = false;
		yield return new WaitForSeconds(0.5f);
		Object.Destroy(base.gameObject);
		yield break;
	}
}
