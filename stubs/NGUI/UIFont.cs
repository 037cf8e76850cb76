// Stand-in of the game's NGUI fork: bitmap fonts and the glyph measuring of NGUIText. The SDF fonts
// of the stand-in hold the printable ASCII characters only, half their default size wide; any other
// character is missing (width 0) and falls back to the dynamic font.
using UnityEngine;

public class UIFont : MonoBehaviour
{
    public int defaultSize = 32;
    public Material material;

    public static UIFont CreateSDF(string name)
    {
        var go = new GameObject(name);
        GameObject.DontDestroyOnLoad(go);
        var font = go.AddComponent<UIFont>();
        font.material = new Material(Shader.Find("UI/SDF Font")) { name = name };
        return font;
    }

    public bool HasGlyph(int ch) { return ch >= 32 && ch < 127; }

    /// <summary>The advance of a character at the font's default size, 0 when the font lacks it.</summary>
    public float GetGlyphWidth(int ch) { return HasGlyph(ch) ? defaultSize / 2 : 0f; }
}

public static class NGUIText
{
    public static UIFont bitmapFont;
    public static Font dynamicFont;
    public static float fontScale = 1f;
    public static int fontSize = 16;
    public static FontStyle fontStyle = FontStyle.Normal;
    public static float currentLabelLossyScale = 1f;

    /// <summary>The width a character adds after prev, scaled by fontScale: from the bitmap font when set (0 for a missing glyph), else from the dynamic font.</summary>
    public static float GetGlyphWidth(int ch, int prev)
    {
        if (bitmapFont != null) return bitmapFont.GetGlyphWidth(ch) * fontScale;
        if (dynamicFont != null)
        {
            CharacterInfo info;
            if (dynamicFont.GetCharacterInfo((char)ch, out info, fontSize, fontStyle)) return info.advance * fontScale;
        }
        return 0f;
    }
}
