/*
 * Turns a polyline into the arrays of a triangle-strip mesh. It builds one pair of vertices per
 * point and one quad per segment, and hands back the first and last vertex pairs separately.
 */
using System.Collections.Generic;
using UnityEngine;

namespace WeatherSystem
{
    /// <summary>
    /// Builds the ribbon mesh of a lightning bolt: two vertices a point, segWidth apart across the
    /// line, joined by two triangles a segment. The colour's alpha and uv3.x carry how far along
    /// the bolt a vertex lies, uv.y which edge it is on.
    /// </summary>
    public static class LightningMeshBuilder
    {
        public static void CreateMesh(List<Vector3> points, float segWidth,
            out Vector3 v20, out Vector3 v21, out Vector3 v0, out Vector3 v1, out Vector3 v2, out Vector3 v3,
            out Vector3[] verts, out Vector2[] uvs, out Color[] colors, out Vector4[] tangents, out Vector3[] normals, out int[] tris, out Vector2[] uv3s)
        {
            // Works on a copy, so padding a one-point line leaves the caller's list unchanged; the
            // single point gains a second point segWidth above it.
            List<Vector3> line = new List<Vector3>(points);
            if (line.Count == 1)
            {
                line.Add(line[0] + Vector3.up * segWidth);
            }
            int n = line.Count;
            verts = new Vector3[n * 2];
            uvs = new Vector2[n * 2];
            colors = new Color[n * 2];
            tangents = new Vector4[n * 2];
            normals = new Vector3[n * 2];
            uv3s = new Vector2[n * 2];
            tris = new int[(n - 1) * 6];
            float half = segWidth * 0.5f;
            for (int i = 0; i < n; i++)
            {
                // The last point has no next point, so it reuses the direction of the segment
                // before it.
                Vector3 dir = i < n - 1 ? line[i + 1] - line[i] : line[i] - line[i - 1];
                // The side vector is perpendicular to dir and the z axis. For a segment along z
                // that cross product is zero, so the x axis is used instead.
                Vector3 side = Vector3.Cross(dir, Vector3.forward);
                if (side.sqrMagnitude < 1e-8f)
                {
                    side = Vector3.Cross(dir, Vector3.right);
                }
                side = side.normalized * half;
                // along runs from 0 at the first point to 1 at the last. With 3 points it is 0,
                // 0.5 and 1, so alpha is 1, 0.5 and 0.
                float along = (float)i / (n - 1);
                Vector3 normal = Vector3.Cross(side, dir).normalized;
                for (int e = 0; e < 2; e++)
                {
                    int k = i * 2 + e;
                    // Vertex k = 2i + e; e = 0 is the point minus side and e = 1 the point plus
                    // side.
                    verts[k] = e == 0 ? line[i] - side : line[i] + side;
                    uvs[k] = new Vector2(along, e);
                    colors[k] = new Color(1f, 1f, 1f, 1f - along);
                    Vector3 t = dir.normalized;
                    tangents[k] = new Vector4(t.x, t.y, t.z, 1f);
                    normals[k] = normal;
                    // uv3.y carries the ribbon width itself, the same for every vertex.
                    uv3s[k] = new Vector2(along, segWidth);
                }
                if (i < n - 1)
                {
                    // Segment i joins vertices 2i to 2i+3 as triangles (a, a+1, a+2) and (a+2,
                    // a+1, a+3). Segment 1, for example, gives 2, 3, 4 and 4, 3, 5.
                    int o = i * 6, a = i * 2;
                    tris[o] = a;
                    tris[o + 1] = a + 1;
                    tris[o + 2] = a + 2;
                    tris[o + 3] = a + 2;
                    tris[o + 4] = a + 1;
                    tris[o + 5] = a + 3;
                }
            }
            // v20 and v21 are the first pair, and v0 to v3 are the last two pairs; with two points
            // those four are the whole mesh.
            v20 = verts[0];
            v21 = verts[1];
            v0 = verts[n * 2 - 4];
            v1 = verts[n * 2 - 3];
            v2 = verts[n * 2 - 2];
            v3 = verts[n * 2 - 1];
        }
    }
}
