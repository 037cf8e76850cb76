// Stand-in of UnityEngine.Mesh: holds its arrays and computes its bounds.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }

    public sealed class Mesh : Object
    {
        Vector3[] m_Vertices = new Vector3[0];
        readonly List<int[]> m_SubMeshes = new List<int[]> { new int[0] };

        public Vector3[] vertices { get { return (Vector3[])m_Vertices.Clone(); } set { m_Vertices = value == null ? new Vector3[0] : (Vector3[])value.Clone(); RecalculateBounds(); } }
        public Vector3[] normals { get; set; }
        public Vector4[] tangents { get; set; }
        public Vector2[] uv { get; set; }
        public Vector2[] uv2 { get; set; }
        public Vector2[] uv3 { get; set; }
        public Color[] colors { get; set; }
        public Color32[] colors32 { get; set; }
        public int vertexCount { get { return m_Vertices.Length; } }
        public Bounds bounds { get; set; }
        /// <summary>
        /// Always true in this stub, even after UploadMeshData(true); in Unity, that call frees the
        /// CPU copy and makes the mesh unreadable.
        /// </summary>
        public bool isReadable { get { return true; } }

        public int subMeshCount
        {
            get { return m_SubMeshes.Count; }
            set { while (m_SubMeshes.Count < value) m_SubMeshes.Add(new int[0]); while (m_SubMeshes.Count > value && value > 0) m_SubMeshes.RemoveAt(m_SubMeshes.Count - 1); }
        }

        public int[] triangles { get { return (int[])m_SubMeshes[0].Clone(); } set { m_SubMeshes[0] = value == null ? new int[0] : (int[])value.Clone(); } }

        public void SetTriangles(int[] tris, int submesh) { subMeshCount = System.Math.Max(subMeshCount, submesh + 1); m_SubMeshes[submesh] = (int[])tris.Clone(); }
        public void SetTriangles(List<int> tris, int submesh) { SetTriangles(tris.ToArray(), submesh); }
        /// <summary>
        /// The topology argument is ignored and not stored in this stub; Unity records the topology
        /// for each submesh.
        /// </summary>
        public void SetIndices(int[] indices, MeshTopology topology, int submesh) { SetTriangles(indices, submesh); }
        public void SetIndices(int[] indices, MeshTopology topology, int submesh, bool calculateBounds) { SetTriangles(indices, submesh); }
        public void SetVertices(List<Vector3> inVertices) { vertices = inVertices.ToArray(); }
        public void SetColors(List<Color> inColors) { colors = inColors.ToArray(); }
        public void SetColors(List<Color32> inColors) { colors32 = inColors.ToArray(); }
        public void SetUVs(int channel, List<Vector2> uvs) { if (channel == 0) uv = uvs.ToArray(); else if (channel == 1) uv2 = uvs.ToArray(); else uv3 = uvs.ToArray(); }
        /// <summary>
        /// The z of each coordinate is dropped here, while Unity keeps all three components.
        /// </summary>
        public void SetUVs(int channel, List<Vector3> uvs) { SetUVs(channel, uvs.ConvertAll(v => (Vector2)v)); }
        public void UploadMeshData(bool markNoLongerReadable) { }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { bounds = new Bounds(); return; }
            var b = new Bounds(m_Vertices[0], Vector3.zero);
            foreach (var v in m_Vertices) b.Encapsulate(v);
            bounds = b;
        }

        public void Clear() { Clear(true); }

        public void Clear(bool keepVertexLayout)
        {
            m_Vertices = new Vector3[0];
            normals = null; tangents = null; uv = null; uv2 = null; uv3 = null; colors = null; colors32 = null;
            m_SubMeshes.Clear(); m_SubMeshes.Add(new int[0]);
            bounds = new Bounds();
        }
    }
}
