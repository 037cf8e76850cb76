// Stand-in of UnityEngine.RenderTexture: a texture a camera or a blit renders into; nothing is drawn.
namespace UnityEngine
{
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Shadowmap = 3, RGB565 = 4, ARGB4444 = 5, ARGB1555 = 6, Default = 7, ARGB2101010 = 8, DefaultHDR = 9, ARGBFloat = 11, RGFloat = 12, RGHalf = 13, RFloat = 14, RHalf = 15, R8 = 16, RG16 = 25, RGB111110Float = 22 }
    public enum RenderTextureReadWrite { Default = 0, Linear = 1, sRGB = 2 }

    /// <summary>A colour or depth buffer of a render texture.</summary>
    public struct RenderBuffer
    {
        internal RenderTexture m_Texture;
        internal bool m_Depth;
        public RenderTexture texture { get { return m_Texture; } }
    }

    public class RenderTexture : Texture
    {
        public RenderBuffer colorBuffer { get { return new RenderBuffer { m_Texture = this }; } }
        public RenderBuffer depthBuffer { get { return new RenderBuffer { m_Texture = this, m_Depth = true }; } }

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            m_Width = width; m_Height = height; this.depth = depth; this.format = format;
        }

        /// <summary>
        /// readWrite is dropped here; in Unity it chooses linear or sRGB conversion.
        /// </summary>
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite) : this(width, height, depth, format) { }

        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public int antiAliasing { get; set; } = 1;
        public bool useMipMap { get; set; }
        public bool autoGenerateMips { get; set; } = true;
        public bool IsCreatedFlag { get; private set; }
        public static RenderTexture active { get; set; }

        public bool Create() { IsCreatedFlag = true; return true; }
        public void Release() { IsCreatedFlag = false; }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default, RenderTextureReadWrite readWrite = RenderTextureReadWrite.Default, int antiAliasing = 1)
        {
            // Each call makes a new texture, and ReleaseTemporary only marks it released, whereas
            // Unity reuses textures from a pool; readWrite is ignored here too.
            return new RenderTexture(width, height, depthBuffer, format) { name = "TempBuffer", antiAliasing = antiAliasing };
        }

        public static void ReleaseTemporary(RenderTexture temp) { if (temp != null) temp.Release(); }
    }
}
