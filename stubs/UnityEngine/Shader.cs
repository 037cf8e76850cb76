// Stand-in of UnityEngine.Shader: shaders are named placeholders; the globals and keywords are
// recorded and read back.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();
        static readonly List<string> s_Names = new List<string>();
        static readonly Dictionary<string, Shader> s_Found = new Dictionary<string, Shader>();
        internal static readonly PropertyTable s_Globals = new PropertyTable();
        internal static readonly HashSet<string> s_Keywords = new HashSet<string>();

        public Shader() { }

        public int maximumLOD { get; set; } = 600;
        public static int globalMaximumLOD { get; set; } = 600;
        /// <summary>
        /// Always true here; in Unity it reports whether the shader can run on the current graphics
        /// device.
        /// </summary>
        public bool isSupported { get { return true; } }
        /// <summary>
        /// Settable here with a fixed default; in Unity it is read-only and comes from the shader
        /// itself.
        /// </summary>
        public int renderQueue { get; set; } = 2000;

        /// <summary>The engine's own shaders are always there; Find hands back one per name.</summary>
        public static Shader Find(string name)
        {
            // Any non-empty name gets a shader here, where Unity returns null for a shader it
            // cannot find; later calls with the same name return the same Shader object.
            if (string.IsNullOrEmpty(name)) return null;
            Shader s;
            if (!s_Found.TryGetValue(name, out s) || s == null)
            {
                s = new Shader { name = name };
                s_Found[name] = s;
            }
            return s;
        }

        public static int PropertyToID(string name)
        {
            int id;
            if (!s_Ids.TryGetValue(name, out id))
            {
                id = s_Names.Count + 1;
                s_Ids[name] = id;
                s_Names.Add(name);
            }
            return id;
        }

        internal static string IdToName(int id) { return id >= 1 && id <= s_Names.Count ? s_Names[id - 1] : "#" + id; }

        public static void EnableKeyword(string keyword) { s_Keywords.Add(keyword); }
        public static void DisableKeyword(string keyword) { s_Keywords.Remove(keyword); }
        public static bool IsKeywordEnabled(string keyword) { return s_Keywords.Contains(keyword); }

        public static void SetGlobalFloat(string name, float value) { s_Globals.Set(name, value); }
        public static void SetGlobalFloat(int id, float value) { s_Globals.Set(IdToName(id), value); }
        public static void SetGlobalInt(string name, int value) { s_Globals.Set(name, (float)value); }
        public static void SetGlobalInt(int id, int value) { s_Globals.Set(IdToName(id), (float)value); }
        public static void SetGlobalColor(string name, Color value) { s_Globals.Set(name, value); }
        public static void SetGlobalColor(int id, Color value) { s_Globals.Set(IdToName(id), value); }
        public static void SetGlobalVector(string name, Vector4 value) { s_Globals.Set(name, value); }
        public static void SetGlobalVector(int id, Vector4 value) { s_Globals.Set(IdToName(id), value); }
        public static void SetGlobalMatrix(string name, Matrix4x4 value) { s_Globals.Set(name, value); }
        public static void SetGlobalMatrix(int id, Matrix4x4 value) { s_Globals.Set(IdToName(id), value); }
        public static void SetGlobalTexture(string name, Texture value) { s_Globals.Set(name, value); }
        public static void SetGlobalTexture(int id, Texture value) { s_Globals.Set(IdToName(id), value); }
        public static void SetGlobalFloatArray(string name, float[] values) { s_Globals.Set(name, values.Clone()); }
        public static void SetGlobalFloatArray(int id, float[] values) { s_Globals.Set(IdToName(id), values.Clone()); }
        public static void SetGlobalVectorArray(string name, Vector4[] values) { s_Globals.Set(name, values.Clone()); }
        public static void SetGlobalVectorArray(int id, Vector4[] values) { s_Globals.Set(IdToName(id), values.Clone()); }
        public static void SetGlobalVectorArray(string name, List<Vector4> values) { s_Globals.Set(name, values.ToArray()); }
        public static float GetGlobalFloat(string name) { return s_Globals.Get<float>(name); }
        public static float GetGlobalFloat(int id) { return s_Globals.Get<float>(IdToName(id)); }
        public static int GetGlobalInt(string name) { return (int)s_Globals.Get<float>(name); }
        public static Color GetGlobalColor(string name) { return s_Globals.Get<Color>(name); }
        public static Color GetGlobalColor(int id) { return s_Globals.Get<Color>(IdToName(id)); }
        public static Vector4 GetGlobalVector(string name) { return s_Globals.Get<Vector4>(name); }
        public static Vector4 GetGlobalVector(int id) { return s_Globals.Get<Vector4>(IdToName(id)); }
        public static Matrix4x4 GetGlobalMatrix(string name) { return s_Globals.Get<Matrix4x4>(name); }
        public static Texture GetGlobalTexture(string name) { return s_Globals.Get<Texture>(name); }
        public static Texture GetGlobalTexture(int id) { return s_Globals.Get<Texture>(IdToName(id)); }
        public static Vector4[] GetGlobalVectorArray(string name) { return s_Globals.Get<Vector4[]>(name); }

        /// <summary>Stand-in only: whether a global has been sent.</summary>
        public static bool HasGlobal(string name) { return s_Globals.Has(name); }

        internal static void ResetGlobals() { s_Globals.Clear(); s_Keywords.Clear(); globalMaximumLOD = 600; }
    }

    /// <summary>Stand-in only: named values of a material, a property block or the shader globals.</summary>
    internal sealed class PropertyTable
    {
        readonly Dictionary<string, object> m_Values = new Dictionary<string, object>();

        public void Set(string name, object value) { m_Values[name] = value; }
        public bool Has(string name) { return m_Values.ContainsKey(name); }
        public bool Any { get { return m_Values.Count > 0; } }
        public void Clear() { m_Values.Clear(); }
        public void CopyFrom(PropertyTable other) { foreach (var kv in other.m_Values) m_Values[kv.Key] = kv.Value; }

        public T Get<T>(string name)
        {
            object v;
            if (m_Values.TryGetValue(name, out v))
            {
                if (v is T) return (T)v;
                if (typeof(T) == typeof(Color) && v is Vector4) return (T)(object)(Color)(Vector4)v;
                if (typeof(T) == typeof(Vector4) && v is Color) return (T)(object)(Vector4)(Color)v;
                if (typeof(T) == typeof(int) && v is float) return (T)(object)(int)(float)v;
            }
            return default(T);
        }
    }
}
