using UnityEngine;
using System.Linq;

[ExecuteInEditMode]
public class FlipNormals : MonoBehaviour {
	public bool FlipMeshNormals = false;
	/// <summary>
	/// A checkbox used as a one-time button: it is reset so the mesh flips once per tick.
	/// </summary>
	void OnValidate () {
		//To avoid flipping and unflipping everytime OnValidate is called(when something is changed in editor)
		if (!Application.isPlaying) {		//only in edit mode
			if (FlipMeshNormals) {
				FlipMeshNormals = false;
				// A copy is edited so the shared asset and other users of the mesh are left
				// untouched.
				Mesh newMesh = Instantiate(transform.GetComponent<MeshFilter>().sharedMesh) as Mesh;
				// Mirrors U, and reversing the index order flips the winding so the inverted
				// normals face the rendered side.
				newMesh.uv = newMesh.uv.Select(o=>new Vector2(1-o.x,o.y)).ToArray();
				newMesh.triangles = newMesh.triangles.Reverse().ToArray();
				newMesh.normals = newMesh.normals.Select(o=>-o).ToArray();
				newMesh.Optimize();
				transform.GetComponent<MeshFilter>().sharedMesh = newMesh;
			}
		}
	}
}
