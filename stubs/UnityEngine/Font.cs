// Stand-in of UnityEngine.Font: a dynamic font that gives every character a glyph, so text is laid
// out and never vanishes: Latin characters are half the font size wide, others the full size.
using System;

namespace UnityEngine
{
    public enum FontStyle { Normal = 0, Bold = 1, Italic = 2, BoldAndItalic = 3 }

    public struct CharacterInfo
    {
        public int index;
        public int size;
        public FontStyle style;
        public int advance;
        public int glyphWidth;
        public int glyphHeight;
        public int minX, maxX, minY, maxY;
        public float width { get { return advance; } }
    }

    public sealed class Font : Object
    {
        public static event Action<Font> textureRebuilt;

        public Font() { }
        public Font(string name) { this.name = name; }

        public bool dynamic { get { return true; } }
        public int fontSize { get; set; } = 16;
        public Material material { get; set; }

        public void RequestCharactersInTexture(string characters) { RequestCharactersInTexture(characters, fontSize, FontStyle.Normal); }
        public void RequestCharactersInTexture(string characters, int size) { RequestCharactersInTexture(characters, size, FontStyle.Normal); }
        public void RequestCharactersInTexture(string characters, int size, FontStyle style) { }

        public bool GetCharacterInfo(char ch, out CharacterInfo info) { return GetCharacterInfo(ch, out info, fontSize, FontStyle.Normal); }
        public bool GetCharacterInfo(char ch, out CharacterInfo info, int size) { return GetCharacterInfo(ch, out info, size, FontStyle.Normal); }

        public bool GetCharacterInfo(char ch, out CharacterInfo info, int size, FontStyle style)
        {
            if (size <= 0) size = fontSize;
            int w = ch < 128 ? (size + 1) / 2 : size;
            info = new CharacterInfo
            {
                index = ch, size = size, style = style, advance = w, glyphWidth = w, glyphHeight = size,
                minX = 0, maxX = w, minY = -size / 4, maxY = size - size / 4
            };
            return true;
        }

        /// <summary>Stand-in only: the font's texture was rebuilt (as Unity does when glyphs are added).</summary>
        public void RaiseTextureRebuilt()
        {
            var handler = textureRebuilt;
            if (handler != null) handler(this);
        }
    }
}
