// Stand-in of the game's NGUI fork: labels. The text is measured with a fixed glyph width (half the
// font size for ASCII, the full size for other characters), so resizing labels get a real size.
using UnityEngine;

public class UILabel : UIWidget
{
    public enum Overflow { ShrinkContent, ClampContent, ResizeFreely, ResizeHeight }
    public enum Effect { None, Shadow, Outline, Outline8, Outline16, Outline32, OutlineAndShadow }

    /// <summary>The fork's name of the font new labels use.</summary>
    public static string DefaultFontName = "default";

    /// <summary>The fork's font name, resolved by the game's font loader.</summary>
    public string mFontName;

    static readonly System.Collections.Generic.Dictionary<string, Font> mDynamicFonts = new System.Collections.Generic.Dictionary<string, Font>();
    static readonly System.Collections.Generic.Dictionary<string, UIFont> mSDFFonts = new System.Collections.Generic.Dictionary<string, UIFont>();
    static readonly System.Text.RegularExpressions.Regex mSymbols = new System.Text.RegularExpressions.Regex(@"\[(/?[bius]|/?sub|/?sup|-|/?c|[0-9a-fA-F]{6}([0-9a-fA-F]{2})?|/?url(=[^\]]*)?)\]");

    /// <summary>The fork's font look-up: the game's dynamic font of that name.</summary>
    public static Font GetDynamicFont(string name)
    {
        if (string.IsNullOrEmpty(name)) name = DefaultFontName;
        Font font;
        if (!mDynamicFonts.TryGetValue(name, out font) || font == null)
        {
            font = new Font(name);
            mDynamicFonts[name] = font;
        }
        return font;
    }

    /// <summary>The fork's font look-up: the game's SDF bitmap font of that name (null for an empty name).</summary>
    public static UIFont GetSDFFont(string name, bool create)
    {
        if (string.IsNullOrEmpty(name)) return null;
        UIFont font;
        if (!mSDFFonts.TryGetValue(name, out font) || font == null)
        {
            font = UIFont.CreateSDF(name);
            mSDFFonts[name] = font;
        }
        return font;
    }

    public Effect effectStyle = Effect.None;
    public Color effectColor = Color.black;
    /// <summary>The fork's public effect offset.</summary>
    public Vector2 mEffectDistance = Vector2.one;
    public float effectOutlineDilate = 0f;
    public float effectUnderlayDilate = 0f;
    public bool applyGradient = false;
    public Color gradientTop = Color.white;
    public Color gradientBottom = new Color(0.7f, 0.7f, 0.7f);
    public bool useBitmapFont = false;
    public UIFont bitmapFont;

    /// <summary>The fork's font setter: the name of the bitmap (SDF) or dynamic font the label prints with.</summary>
    public string FontName
    {
        get { return mFontName; }
        set
        {
            mFontName = value;
            if (useBitmapFont) bitmapFont = GetSDFFont(value, false);
            else trueTypeFont = GetDynamicFont(value);
            ProcessText();
            MarkAsChanged();
        }
    }

    /// <summary>The text as printed: the markup symbols ([b], [ff0000], ...) removed.</summary>
    public string printedText { get { return mSymbols.Replace(mText, ""); } }

    [SerializeField] string mText = "";
    [SerializeField] int mFontSize = 20;
    [SerializeField] Overflow mOverflow = Overflow.ShrinkContent;

    static readonly BetterList<UILabel> mList = new BetterList<UILabel>();

    /// <summary>The dynamic font the label prints with.</summary>
    public Font trueTypeFont;

    public override WidgetType widgetType { get { return WidgetType.Label; } }

    protected override void OnEnable()
    {
        base.OnEnable();
        mList.Add(this);
    }

    protected override void OnDisable()
    {
        mList.Remove(this);
        base.OnDisable();
    }

    /// <summary>A font's texture was rebuilt: the labels printing with it must be filled again.</summary>
    public static void OnFontChanged(Font font)
    {
        foreach (var label in mList.ToArray())
            if (label != null && label.trueTypeFont == font) label.MarkAsChanged();
    }

    public string text
    {
        get { return mText; }
        set
        {
            value = value ?? "";
            if (mText == value) return;
            mText = value;
            ProcessText();
            MarkAsChanged();
        }
    }

    /// <summary>The fork's setter that changes the text without marking the widget changed.</summary>
    public void SilenceSetText(string value)
    {
        mText = value ?? "";
        ProcessText();
    }

    public int fontSize
    {
        get { return mFontSize; }
        set { if (mFontSize != value) { mFontSize = value; ProcessText(); MarkAsChanged(); } }
    }

    public Overflow overflowMethod
    {
        get { return mOverflow; }
        set { if (mOverflow != value) { mOverflow = value; ProcessText(); MarkAsChanged(); } }
    }

    /// <summary>The width of one printed line, from the font's glyphs.</summary>
    public int MeasureWidth(string line)
    {
        float w = 0f;
        if (useBitmapFont && bitmapFont != null)
        {
            foreach (char c in line) w += bitmapFont.GetGlyphWidth(c) * mFontSize / bitmapFont.defaultSize;
            return Mathf.RoundToInt(w);
        }
        var font = trueTypeFont != null ? trueTypeFont : GetDynamicFont(mFontName);
        CharacterInfo info;
        foreach (char c in line) if (font.GetCharacterInfo(c, out info, mFontSize)) w += info.advance;
        return Mathf.RoundToInt(w);
    }

    public override void MakePixelPerfect()
    {
        base.MakePixelPerfect();
        var size = printedSize;
        mWidth = Mathf.Max(2, (int)size.x);
        mHeight = Mathf.Max(2, (int)size.y);
        MarkAsChanged();
    }

    public Vector2 printedSize
    {
        get
        {
            var lines = printedText.Split('\n');
            int w = 0;
            foreach (var l in lines) w = Mathf.Max(w, MeasureWidth(l));
            return new Vector2(w, lines.Length * mFontSize);
        }
    }

    void ProcessText()
    {
        var size = printedSize;
        if (mOverflow == Overflow.ResizeFreely)
        {
            mWidth = Mathf.Max(2, (int)size.x);
            mHeight = Mathf.Max(2, (int)size.y);
        }
        else if (mOverflow == Overflow.ResizeHeight)
        {
            mHeight = Mathf.Max(2, (int)size.y);
        }
    }

    /// <summary>The fork's factory for labels that size themselves to their text.</summary>
    public static UILabel CreateSilence(GameObject parent)
    {
        var label = Create(parent);
        label.mOverflow = Overflow.ResizeFreely;
        return label;
    }

    public static UILabel Create(GameObject parent)
    {
        var go = NGUITools.AddChild(parent);
        go.name = "Label";
        var label = go.AddComponent<UILabel>();
        label.mFontName = DefaultFontName;
        label.depth = NGUITools.CalculateNextDepth(parent);
        return label;
    }
}
