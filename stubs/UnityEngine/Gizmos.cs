// Stand-in of UnityEngine.Gizmos and Resources. Gizmos are recorded in Drawn (stand-in only), as the
// editor would draw them.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Gizmos
    {
        /// <summary>Stand-in only: one drawn gizmo, its shape, colour and points or size.</summary>
        public struct Record
        {
            public string shape;
            public Color color;
            public Vector3 a, b;
            public float size;
        }

        public static readonly List<Record> Drawn = new List<Record>();

        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        /// <summary>
        /// Points are recorded as given, without Gizmos.matrix, which Unity applies to them.
        /// </summary>
        public static void DrawLine(Vector3 from, Vector3 to) { Drawn.Add(new Record { shape = "Line", color = color, a = from, b = to }); }
        public static void DrawRay(Vector3 from, Vector3 direction) { DrawLine(from, from + direction); }
        public static void DrawSphere(Vector3 center, float radius) { Drawn.Add(new Record { shape = "Sphere", color = color, a = center, size = radius }); }
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            var found = new List<T>();
            foreach (var go in GameObject.s_All)
            {
                if (go is T) found.Add(go as T);
                foreach (var c in go.m_Components) if (c is T && !c.m_Destroyed) found.Add(c as T);
            }
            return found.ToArray();
        }

        /// <summary>
        /// Always null here, unlike Unity, which loads assets placed under Resources folders.
        /// </summary>
        public static T Load<T>(string path) where T : Object { return null; }
        public static Object Load(string path) { return null; }
        public static void UnloadAsset(Object assetToUnload) { }
    }
}
