// Stand-in of UnityEngine.Material: holds its shader, properties, keywords and render queue.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Material : Object
    {
        internal readonly PropertyTable m_Props = new PropertyTable();
        readonly HashSet<string> m_Keywords = new HashSet<string>();
        int m_RenderQueue = -1;

        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            CopyPropertiesFromMaterial(source);
            m_RenderQueue = source.m_RenderQueue;
        }

        protected Material() { }

        public Shader shader { get; set; }
        public int renderQueue { get { return m_RenderQueue >= 0 ? m_RenderQueue : shader != null ? shader.renderQueue : 2000; } set { m_RenderQueue = value; } }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public bool enableInstancing { get; set; }

        public string[] shaderKeywords
        {
            get { return m_Keywords.ToArray(); }
            set { m_Keywords.Clear(); if (value != null) foreach (var k in value) m_Keywords.Add(k); }
        }

        public void EnableKeyword(string keyword) { m_Keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { m_Keywords.Remove(keyword); }
        public bool IsKeywordEnabled(string keyword) { return m_Keywords.Contains(keyword); }

        public void CopyPropertiesFromMaterial(Material mat)
        {
            m_Props.CopyFrom(mat.m_Props);
            shaderKeywords = mat.shaderKeywords;
        }

        /// <summary>
        /// Here any name counts as present whenever a shader is set, and none does when it is null;
        /// Unity answers true only for properties the shader declares.
        /// </summary>
        public bool HasProperty(string name) { return shader != null; }
        public bool HasProperty(int id) { return shader != null; }

        public void SetFloat(string name, float value) { m_Props.Set(name, value); }
        public void SetFloat(int id, float value) { m_Props.Set(Shader.IdToName(id), value); }
        public void SetInt(string name, int value) { m_Props.Set(name, (float)value); }
        public void SetInt(int id, int value) { m_Props.Set(Shader.IdToName(id), (float)value); }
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
        public void SetVectorArray(string name, List<Vector4> values) { m_Props.Set(name, values.ToArray()); }

        public float GetFloat(string name) { return m_Props.Get<float>(name); }
        public float GetFloat(int id) { return m_Props.Get<float>(Shader.IdToName(id)); }
        public Color GetColor(string name) { return m_Props.Get<Color>(name); }
        public Color GetColor(int id) { return m_Props.Get<Color>(Shader.IdToName(id)); }
        public Vector4 GetVector(string name) { return m_Props.Get<Vector4>(name); }
        public Vector4 GetVector(int id) { return m_Props.Get<Vector4>(Shader.IdToName(id)); }
        public Matrix4x4 GetMatrix(string name) { return m_Props.Get<Matrix4x4>(name); }
        public Texture GetTexture(string name) { return m_Props.Get<Texture>(name); }
        public Texture GetTexture(int id) { return m_Props.Get<Texture>(Shader.IdToName(id)); }
        public float[] GetFloatArray(string name) { return m_Props.Get<float[]>(name); }
        public Vector4[] GetVectorArray(string name) { return m_Props.Get<Vector4[]>(name); }
    }
}
