// Stand-in of UnityEngine's textures: sizes, settings and pixels held in memory.
using System;

namespace UnityEngine
{
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }

    public enum TextureFormat
    {
        Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12,
        RGBA4444 = 13, BGRA32 = 14, RHalf = 15, RGHalf = 16, RGBAHalf = 17, RFloat = 18, RGFloat = 19, RGBAFloat = 20,
        PVRTC_RGB2 = 30, PVRTC_RGBA2 = 31, PVRTC_RGB4 = 32, PVRTC_RGBA4 = 33, ETC_RGB4 = 34, ATC_RGB4 = 35, ATC_RGBA8 = 36, ETC2_RGB = 45,
        ETC2_RGBA1 = 46, ETC2_RGBA8 = 47, ASTC_RGB_4x4 = 48, ASTC_RGB_6x6 = 50, ASTC_RGB_8x8 = 51, ASTC_RGBA_4x4 = 54,
        ASTC_RGBA_6x6 = 56, ASTC_RGBA_8x8 = 57, R8 = 63
    }

    public class Texture : Object
    {
        protected int m_Width, m_Height;

        public virtual int width { get { return m_Width; } set { m_Width = value; } }
        public virtual int height { get { return m_Height; } set { m_Height = value; } }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
        public int anisoLevel { get; set; } = 1;
    }

    public class Texture2D : Texture
    {
        Color[] m_Pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height, format, mipChain, false) { }

        public Texture2D(int width, int height, TextureFormat format, bool mipChain, bool linear)
        {
            m_Width = width;
            m_Height = height;
            this.format = format;
            m_Pixels = new Color[Math.Max(0, width * height)];
        }

        protected Texture2D() : this(4, 4) { }

        public TextureFormat format { get; private set; }
        public bool isReadable { get; set; } = true;

        static Color[] Fill(int n, Color c) { var a = new Color[n]; for (int i = 0; i < n; i++) a[i] = c; return a; }

        public bool Resize(int width, int height)
        {
            m_Width = width; m_Height = height;
            m_Pixels = new Color[width * height];
            return true;
        }

        public bool Resize(int width, int height, TextureFormat format, bool hasMipMap) { this.format = format; return Resize(width, height); }

        public Color GetPixel(int x, int y)
        {
            // Always clamps, whereas Unity clamps or repeats according to wrapMode.
            x = Mathf.Clamp(x, 0, m_Width - 1); y = Mathf.Clamp(y, 0, m_Height - 1);
            return m_Pixels[y * m_Width + x];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) return;
            m_Pixels[y * m_Width + x] = color;
        }

        public Color[] GetPixels() { return (Color[])m_Pixels.Clone(); }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var r = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++) r[j * blockWidth + i] = GetPixel(x + i, y + j);
            return r;
        }

        public void SetPixels(Color[] colors) { Array.Copy(colors, m_Pixels, Math.Min(colors.Length, m_Pixels.Length)); }

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++) SetPixel(x + i, y + j, colors[j * blockWidth + i]);
        }

        public void SetPixels32(Color32[] colors) { SetPixels(Array.ConvertAll(colors, c => (Color)c)); }

        /// <summary>Reads 8-bit RGBA data (or fewer channels for the smaller formats); other formats keep their bytes unread.</summary>
        public void LoadRawTextureData(byte[] data)
        {
            // Every format other than Alpha8, R8 and RGB24 is read as four bytes per pixel in R,
            // G, B, A order, so ARGB32 and BGRA32 data come out with shifted channels; data that
            // is too short fills only the pixels it covers, where Unity rejects it.
            int channels = format == TextureFormat.Alpha8 || format == TextureFormat.R8 ? 1 : format == TextureFormat.RGB24 ? 3 : 4;
            for (int i = 0; i < m_Pixels.Length && (i + 1) * channels <= data.Length; i++)
            {
                int o = i * channels;
                m_Pixels[i] = channels == 1 ? new Color(data[o] / 255f, data[o] / 255f, data[o] / 255f, data[o] / 255f)
                    : new Color32(data[o], data[o + 1], data[o + 2], channels == 4 ? data[o + 3] : (byte)255);
            }
        }

        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        /// <summary>
        /// Apply uploads nothing here; making a texture unreadable only clears isReadable, and
        /// GetPixel still works, unlike Unity, which then refuses reads.
        /// </summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { if (makeNoLongerReadable) isReadable = false; }
    }
}
