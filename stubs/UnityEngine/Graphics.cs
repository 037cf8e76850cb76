// Stand-in of UnityEngine.Graphics: draws are recorded for the frame, nothing is drawn. Also
// MaterialPropertyBlock, ScriptableObject, SystemInfo (values set by the host or a test) and the
// rendering enums ShadowCastingMode and GraphicsDeviceType.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public static class Graphics
    {
        /// <summary>Stand-in only: one recorded draw.</summary>
        public class DrawRecord
        {
            public string kind;
            public Mesh mesh;
            public Material material;
            public Material source;
            public Texture sourceTexture;
            public RenderTexture target;
            public int count;
            public Matrix4x4[] matrices;
            public int pass;
        }

        /// <summary>Stand-in only: the draws recorded in the current frame.</summary>
        public static readonly List<DrawRecord> FrameDraws = new List<DrawRecord>();

        static Graphics()
        {
            EngineHost.FrameStarted += () => FrameDraws.Clear();
        }

        /// <summary>
        /// Nothing is drawn, and submeshIndex, the property block, shadow, layer and camera
        /// arguments are dropped from the record; only the first count matrices are copied.
        /// </summary>
        public static void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, Matrix4x4[] matrices, int count, MaterialPropertyBlock properties = null, ShadowCastingMode castShadows = ShadowCastingMode.On, bool receiveShadows = true, int layer = 0, Camera camera = null)
        {
            var m = new Matrix4x4[count];
            System.Array.Copy(matrices, m, count);
            FrameDraws.Add(new DrawRecord { kind = "DrawMeshInstanced", mesh = mesh, material = material, count = count, matrices = m });
        }

        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer)
        {
            FrameDraws.Add(new DrawRecord { kind = "DrawMesh", mesh = mesh, material = material, count = 1, matrices = new[] { matrix } });
        }

        /// <summary>
        /// The camera is ignored, while Unity draws the mesh only in that camera.
        /// </summary>
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera)
        {
            DrawMesh(mesh, matrix, material, layer);
        }

        public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix)
        {
            FrameDraws.Add(new DrawRecord { kind = "DrawMeshNow", mesh = mesh, count = 1, matrices = new[] { matrix } });
        }

        public static void Blit(Texture source, RenderTexture dest)
        {
            FrameDraws.Add(new DrawRecord { kind = "Blit", sourceTexture = source, target = dest });
        }

        public static void Blit(Texture source, Material mat, int pass = -1)
        {
            FrameDraws.Add(new DrawRecord { kind = "Blit", sourceTexture = source, material = mat, pass = pass });
        }

        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass = -1)
        {
            FrameDraws.Add(new DrawRecord { kind = "Blit", sourceTexture = source, target = dest, material = mat, pass = pass });
        }
    }

    public sealed class MaterialPropertyBlock
    {
        internal readonly PropertyTable m_Props = new PropertyTable();

        public void Clear() { m_Props.Clear(); }
        public void SetFloat(string name, float value) { m_Props.Set(name, value); }
        public void SetFloat(int id, float value) { m_Props.Set(Shader.IdToName(id), value); }
        public void SetColor(string name, Color value) { m_Props.Set(name, value); }
        public void SetColor(int id, Color value) { m_Props.Set(Shader.IdToName(id), value); }
        public void SetVector(string name, Vector4 value) { m_Props.Set(name, value); }
        public void SetVector(int id, Vector4 value) { m_Props.Set(Shader.IdToName(id), value); }
        public void SetMatrix(string name, Matrix4x4 value) { m_Props.Set(name, value); }
        public void SetMatrix(int id, Matrix4x4 value) { m_Props.Set(Shader.IdToName(id), value); }
        public void SetTexture(string name, Texture value) { m_Props.Set(name, value); }
        public void SetTexture(int id, Texture value) { m_Props.Set(Shader.IdToName(id), value); }
        public void SetFloatArray(string name, float[] values) { m_Props.Set(name, values.Clone()); }
        public void SetFloatArray(int id, float[] values) { m_Props.Set(Shader.IdToName(id), values.Clone()); }
        public void SetVectorArray(string name, Vector4[] values) { m_Props.Set(name, values.Clone()); }
        public void SetVectorArray(int id, Vector4[] values) { m_Props.Set(Shader.IdToName(id), values.Clone()); }
        public void SetMatrixArray(string name, Matrix4x4[] values) { m_Props.Set(name, values.Clone()); }
        public void SetMatrixArray(int id, Matrix4x4[] values) { m_Props.Set(Shader.IdToName(id), values.Clone()); }
        public float GetFloat(string name) { return m_Props.Get<float>(name); }
        public Color GetColor(string name) { return m_Props.Get<Color>(name); }
        public Vector4 GetVector(string name) { return m_Props.Get<Vector4>(name); }
        public Matrix4x4 GetMatrix(string name) { return m_Props.Get<Matrix4x4>(name); }
        public Matrix4x4 GetMatrix(int id) { return m_Props.Get<Matrix4x4>(Shader.IdToName(id)); }
        public Texture GetTexture(string name) { return m_Props.Get<Texture>(name); }
        public float[] GetFloatArray(string name) { return m_Props.Get<float[]>(name); }
        public Vector4[] GetVectorArray(string name) { return m_Props.Get<Vector4[]>(name); }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }

        public static ScriptableObject CreateInstance(System.Type type)
        {
            var so = (ScriptableObject)System.Activator.CreateInstance(type, true);
            // The type name becomes the name, where Unity leaves a new instance's name empty;
            // Awake and OnEnable are not called either, as Unity does on creation.
            so.name = type.Name;
            return so;
        }
    }

    public static class SystemInfo
    {
        /// <summary>
        /// These are settable fixed defaults, unlike Unity, where they are read-only and report the
        /// running device; every format check below gives true.
        /// </summary>
        public static bool supportsInstancing { get; set; } = true;
        public static Rendering.GraphicsDeviceType graphicsDeviceType { get; set; } = Rendering.GraphicsDeviceType.OpenGLES3;
        public static int graphicsShaderLevel { get; set; } = 35;
        public static bool SupportsRenderTextureFormat(RenderTextureFormat format) { return true; }
        public static bool SupportsTextureFormat(TextureFormat format) { return true; }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
    public enum GraphicsDeviceType { Direct3D11 = 2, OpenGLES2 = 8, OpenGLES3 = 11, Metal = 16, OpenGLCore = 17, Vulkan = 21 }
}
