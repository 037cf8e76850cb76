// Stand-in of the game's NGUI fork: labels. The text is measured with a fixed glyph width (half the
// font size for ASCII, the full size for other characters), so resizing labels get a real size.
using UnityEngine;

public class UILabel : UIWidget
{
    public enum Overflow { ShrinkContent, ClampContent, ResizeFreely, ResizeHeight }
    public enum Effect { None, Shadow, Outline, Outline8 }

    /// <summary>The fork's name of the font new labels use.</summary>
    public static string DefaultFontName = "default";

    /// <summary>The fork's font name, resolved by the game's font loader.</summary>
    public string mFontName;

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

    /// <summary>The width of one line of text.</summary>
    public int MeasureWidth(string line)
    {
        int w = 0;
        foreach (char c in line) w += c < 128 ? (mFontSize + 1) / 2 : mFontSize;
        return w;
    }

    public Vector2 printedSize
    {
        get
        {
            var lines = mText.Split('\n');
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
