/*
 * Draws each vertex normal of the attached mesh as a green editor gizmo line in world space.
 */
using UnityEngine;

public class TangentSpaceVisualizer : MonoBehaviour {
	
	public float offset;
	public float scale = 0.5f;

	public void OnDrawGizmos () {
		MeshFilter filter = GetComponent<MeshFilter>();
		if (filter) {
			Mesh mesh = filter.sharedMesh;
			if (mesh) {
                ShowTangentSpace(mesh);
			}
		}
	}

	private void ShowTangentSpace(Mesh mesh) {
		Vector3[] vertices = mesh.vertices;
		Vector3[] normals = mesh.normals;
		// Expects one normal per vertex, read at the same index as its vertex.
		for (int i = 0; i < vertices.Length; i++) {
			ShowTangentSpace(
				transform.TransformPoint(vertices[i]),
				transform.TransformDirection(normals[i]));	
		}
	}

	private void ShowTangentSpace(Vector3 vertex, Vector3 normal) {
		// With offset 0.1, scale 0.5 and a unit normal, the line runs from 0.1 to 0.6 units out
		// along the normal.
		vertex += normal * offset;
		Gizmos.color = Color.green;
		Gizmos.DrawLine(vertex, vertex + normal * scale);
	}
}
