// Stand-in of UnityEngine's lights, render settings and the small asset and geometry types the
// lighting code uses (Gradient, Plane, Cubemap, TextAsset).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum LightType { Spot = 0, Directional = 1, Point = 2, Area = 3 }
    public enum LightShadows { None = 0, Hard = 1, Soft = 2 }
    public enum LightRenderMode { Auto = 0, ForcePixel = 1, ForceVertex = 2 }

    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Directional;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public LightShadows shadows { get; set; }
        public LightRenderMode renderMode { get; set; }
        public int cullingMask { get; set; } = -1;
    }

    public static class RenderSettings
    {
        public static Color ambientSkyColor { get; set; } = new Color(0.212f, 0.227f, 0.259f);
        public static float ambientIntensity { get; set; } = 1f;
        public static bool fog { get; set; }
        public static Color fogColor { get; set; } = Color.gray;
        public static Material skybox { get; set; }
        public static Light sun { get; set; }
    }

    public enum GradientMode { Blend = 0, Fixed = 1 }

    public struct GradientColorKey
    {
        public Color color; public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    public struct GradientAlphaKey
    {
        public float alpha; public float time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    /// <summary>Colour and alpha keys, blended (or held) between keys as Unity evaluates them.</summary>
    [Serializable]
    public class Gradient
    {
        GradientColorKey[] m_Colors = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        GradientAlphaKey[] m_Alphas = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public GradientMode mode { get; set; }
        /// <summary>
        /// Any number of keys is kept here, but Unity caps a gradient at eight colour keys and
        /// eight alpha keys.
        /// </summary>
        public GradientColorKey[] colorKeys { get { return (GradientColorKey[])m_Colors.Clone(); } set { m_Colors = Sorted(value, k => k.time); } }
        public GradientAlphaKey[] alphaKeys { get { return (GradientAlphaKey[])m_Alphas.Clone(); } set { m_Alphas = Sorted(value, k => k.time); } }

        static T[] Sorted<T>(T[] keys, Func<T, float> time)
        {
            var a = (T[])keys.Clone();
            Array.Sort(a, (x, y) => time(x).CompareTo(time(y)));
            return a;
        }

        public Color Evaluate(float time)
        {
            var c = Sample(m_Colors, time, k => k.time, k => (Vector4)k.color);
            var a = Sample(m_Alphas, time, k => k.time, k => new Vector4(k.alpha, 0f, 0f, 0f));
            return new Color(c.x, c.y, c.z, a.x);
        }

        Vector4 Sample<T>(T[] keys, float t, Func<T, float> time, Func<T, Vector4> value)
        {
            if (keys.Length == 0) return Vector4.one;
            if (t <= time(keys[0])) return value(keys[0]);
            for (int i = 1; i < keys.Length; i++)
            {
                if (t > time(keys[i])) continue;
                if (mode == GradientMode.Fixed) return value(keys[i]);
                float span = time(keys[i]) - time(keys[i - 1]);
                float f = span > 0f ? (t - time(keys[i - 1])) / span : 1f;
                return Vector4.Lerp(value(keys[i - 1]), value(keys[i]), f);
            }
            return value(keys[keys.Length - 1]);
        }
    }

    public struct Plane
    {
        Vector3 m_Normal;
        float m_Distance;

        public Plane(Vector3 inNormal, Vector3 inPoint) { m_Normal = inNormal.normalized; m_Distance = -Vector3.Dot(m_Normal, inPoint); }
        public Plane(Vector3 inNormal, float d) { m_Normal = inNormal.normalized; m_Distance = d; }

        public Vector3 normal { get { return m_Normal; } set { m_Normal = value; } }
        public float distance { get { return m_Distance; } set { m_Distance = value; } }

        public void SetNormalAndPosition(Vector3 inNormal, Vector3 inPoint) { m_Normal = inNormal.normalized; m_Distance = -Vector3.Dot(m_Normal, inPoint); }
        public float GetDistanceToPoint(Vector3 point) { return Vector3.Dot(m_Normal, point) + m_Distance; }

        public bool Raycast(Ray ray, out float enter)
        {
            float vdot = Vector3.Dot(ray.direction, m_Normal);
            float ndot = -Vector3.Dot(ray.origin, m_Normal) - m_Distance;
            if (Mathf.Approximately(vdot, 0f)) { enter = 0f; return false; }
            enter = ndot / vdot;
            return enter > 0f;
        }
    }

    public sealed class Cubemap : Texture
    {
        /// <summary>
        /// The format and mipmap arguments are ignored here and no texel data is held, while
        /// Unity's Cubemap creates a texture with that format and mip chain.
        /// </summary>
        public Cubemap(int width, TextureFormat format, bool mipmap) { m_Width = width; m_Height = width; }
        Cubemap() { }
    }

    public class TextAsset : Object
    {
        byte[] m_Bytes = new byte[0];

        public TextAsset() { }
        public TextAsset(string text) { m_Bytes = System.Text.Encoding.UTF8.GetBytes(text ?? ""); }

        /// <summary>Stand-in only: the asset's content.</summary>
        public static TextAsset FromBytes(string name, byte[] bytes) { return new TextAsset { name = name, m_Bytes = (byte[])bytes.Clone() }; }

        public byte[] bytes { get { return (byte[])m_Bytes.Clone(); } }
        public string text { get { return System.Text.Encoding.UTF8.GetString(m_Bytes); } }
    }
}
