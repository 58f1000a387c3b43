using UnityEngine;
using Dalrolin.Unity;

/// <summary>
/// Rebuilds the mesh so it exactly covers the orthographic view of parentCamera, with Y as the flat
/// axis.
/// </summary>
[RequireComponent(typeof(MeshFilter))]
public class MeshOrthoScaler : MonoBehaviourBase {
	[SerializeField] private Camera parentCamera = null;

	private Mesh originalMesh = null;

	public void AdjustMeshScale() {
		if (parentCamera == null) {
			return;
		}

		MeshFilter meshFilter = GetComponent<MeshFilter>();

		if (meshFilter!=null) {
			// Store original mesh
			if (originalMesh == null) {
				// A copy of the first shared mesh is kept, so every rescale starts from the
				// unscaled shape instead of compounding.
				originalMesh = MonoBehaviourBase.Instantiate<Mesh>(meshFilter.sharedMesh, false);
			}

			// Scale lives in the vertices, so the transform is reset to avoid applying it twice.
			transform.localScale = Vector3.one;

			// Acquire a working mesh
			Mesh newMesh = MonoBehaviourBase.Instantiate<Mesh>(originalMesh, false);

			// Destroy the current mesh
			SmartDestroy(meshFilter.sharedMesh, false);

			// Scale it acccording to camera orthographic size and aspect ratios
			float height = parentCamera.orthographicSize * 2.0f;
			// Example: orthographic size 5 at 1920x1080 gives height 10 and width about 17.78.
			float width = height * parentCamera.pixelWidth / parentCamera.pixelHeight;

			Vector3 adjustedScale = new Vector3(width, 1.0f, height);

			MeshUtilities.ScaleMesh(ref newMesh, null, adjustedScale);

			// Overwrite existing mesh filter
			meshFilter.sharedMesh = newMesh;
			newMesh.name = "Scaled mesh";
		}
	}
}
