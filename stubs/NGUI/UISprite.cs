// Stand-in of the game's NGUI fork: sprites, textures and atlases. A sprite names its atlas
// (AtlasName) and loads it lazily through the game's ResCommon when it starts.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIBasicSprite : UIWidget
{
    public enum Type { Simple, Sliced, Tiled, Filled, Advanced }
    public enum FillDirection { Horizontal, Vertical, Radial90, Radial180, Radial360 }
    public enum Flip { Nothing, Horizontally, Vertically, Both }

    [SerializeField] protected Type mType = Type.Simple;
    [SerializeField] protected FillDirection mFillDirection = FillDirection.Radial360;
    [SerializeField] protected float mFillAmount = 1f;
    [SerializeField] protected Flip mFlip = Flip.Nothing;

    public virtual Type type { get { return mType; } set { if (mType != value) { mType = value; MarkAsChanged(); } } }
    public FillDirection fillDirection { get { return mFillDirection; } set { if (mFillDirection != value) { mFillDirection = value; MarkAsChanged(); } } }
    public float fillAmount { get { return mFillAmount; } set { float v = Mathf.Clamp01(value); if (mFillAmount != v) { mFillAmount = v; MarkAsChanged(); } } }
    public Flip flip { get { return mFlip; } set { if (mFlip != value) { mFlip = value; MarkAsChanged(); } } }
}

public class UISprite : UIBasicSprite
{
    [SerializeField] UIAtlas mAtlas;
    [SerializeField] string mSpriteName;
    [SerializeField] protected string mAtlasName;

    [NonSerialized] protected UISpriteData mSprite;
    [NonSerialized] protected Rect mOuterUV = new Rect(0f, 0f, 1f, 1f);
    [NonSerialized] protected Rect mInnerUV = new Rect(0f, 0f, 1f, 1f);
    /// <summary>The fork's grey mode.</summary>
    [NonSerialized] public bool mGray = false;

    /// <summary>The outer UV rectangle as the geometry uses it (x min, y min, x max, y max), flipped as the fork draws it.</summary>
    public Vector4 drawingUVs
    {
        get
        {
            switch (mFlip)
            {
                case Flip.Horizontally: return new Vector4(mOuterUV.xMax, mOuterUV.yMin, mOuterUV.xMin, mOuterUV.yMax);
                case Flip.Vertically: return new Vector4(mOuterUV.xMin, mOuterUV.yMax, mOuterUV.xMax, mOuterUV.yMin);
                case Flip.Both: return new Vector4(mOuterUV.xMax, mOuterUV.yMax, mOuterUV.xMin, mOuterUV.yMin);
                default: return new Vector4(mOuterUV.xMin, mOuterUV.yMin, mOuterUV.xMax, mOuterUV.yMax);
            }
        }
    }

    /// <summary>The colour the geometry is drawn with: the widget's colour with its alpha.</summary>
    public Color32 drawingColor { get { var c = color; c.a = alpha; return c; } }

    /// <summary>The fork's flag: the atlas name changed and the atlas must be loaded again.</summary>
    [NonSerialized] public bool dirty = false;
    /// <summary>The fork's flag: size the sprite to its atlas sprite once the atlas is loaded.</summary>
    [NonSerialized] public bool PerfectAfterLoad = false;
    /// <summary>The fork's tag for the game's logic.</summary>
    [NonSerialized] public int LogicTag = 0;

    public override WidgetType widgetType { get { return WidgetType.Sprite; } }

    public UIAtlas atlas
    {
        get { return mAtlas; }
        set { if (mAtlas != value) { mAtlas = value; MarkAsChanged(); } }
    }

    public string spriteName
    {
        get { return mSpriteName; }
        set { if (mSpriteName != value) { mSpriteName = value; MarkAsChanged(); } }
    }

    public string AtlasName
    {
        get { return mAtlasName; }
        set
        {
            if (mAtlasName == value) return;
            mAtlasName = value;
            dirty = true;
            if (mStarted) InitAtlas();
        }
    }

    public override Material material { get { return mAtlas != null ? mAtlas.spriteMaterial : null; } set { } }

    public override Vector4 border
    {
        get
        {
            var sp = GetAtlasSprite();
            return sp == null ? Vector4.zero : new Vector4(sp.borderLeft, sp.borderBottom, sp.borderRight, sp.borderTop);
        }
        set { }
    }

    public bool isValid { get { return GetAtlasSprite() != null; } }

    public UISpriteData GetAtlasSprite()
    {
        return mAtlas != null && !string.IsNullOrEmpty(mSpriteName) ? mAtlas.GetSprite(mSpriteName) : null;
    }

    /// <summary>Loads the named atlas through ResCommon when the sprite has none or its name changed.</summary>
    public virtual void InitAtlas()
    {
        if (!string.IsNullOrEmpty(mAtlasName) && (atlas == null || dirty))
        {
            var loaded = ResCommon.instance.getAtlas(gameObject, mAtlasName, null, false);
            if (loaded != null)
            {
                atlas = loaded;
                InitAfterLoadAtlas();
                return;
            }
        }
        CheckNeedOpenWindow();
    }

    public void InitAfterLoadAtlas()
    {
        dirty = false;
        if (PerfectAfterLoad) MakePixelPerfect();
        MarkAsChanged();
        CheckNeedOpenWindow();
    }

    public void OnInit()
    {
        InitAtlas();
    }

    /// <summary>Empties the sprite so that it can be used again.</summary>
    public void Clear()
    {
        mSpriteName = null;
        mAtlas = null;
        MarkAsChanged();
    }

    public override void MakePixelPerfect()
    {
        base.MakePixelPerfect();
        var sp = GetAtlasSprite();
        if (sp == null) return;
        mWidth = Mathf.Max(2, sp.width + sp.paddingLeft + sp.paddingRight);
        mHeight = Mathf.Max(2, sp.height + sp.paddingTop + sp.paddingBottom);
        MarkAsChanged();
    }

    protected override void OnStart()
    {
        base.OnStart();
        if (Application.isPlaying && !string.IsNullOrEmpty(mAtlasName))
            ResCommon.instance.pushSpriteIntoCreateContentList(this);
    }

    public static UISprite Create(string name, GameObject parent)
    {
        var go = NGUITools.AddChild(parent);
        go.name = name;
        var sp = go.AddComponent<UISprite>();
        sp.depth = NGUITools.CalculateNextDepth(parent);
        return sp;
    }
}

[Serializable]
public class UISpriteData
{
    public string name = "Sprite";
    public int x = 0, y = 0, width = 0, height = 0;
    public int borderLeft = 0, borderRight = 0, borderTop = 0, borderBottom = 0;
    public int paddingLeft = 0, paddingRight = 0, paddingTop = 0, paddingBottom = 0;
}

public class UIAtlas : MonoBehaviour
{
    [SerializeField] Material material;
    [SerializeField] List<UISpriteData> mSprites = new List<UISpriteData>();

    public float pixelSize = 1f;

    public Material spriteMaterial { get { return material; } set { material = value; } }
    public Texture texture { get { return material != null ? material.mainTexture : null; } }
    public List<UISpriteData> spriteList { get { return mSprites; } set { mSprites = value; } }

    public UISpriteData GetSprite(string name)
    {
        if (string.IsNullOrEmpty(name)) return null;
        foreach (var s in mSprites) if (s.name == name) return s;
        return null;
    }
}

public class UITexture : UIBasicSprite
{
    [SerializeField] Texture mTexture;
    [SerializeField] Material mMat;
    [SerializeField] Shader mShader;
    [SerializeField] Rect mRect = new Rect(0f, 0f, 1f, 1f);

    public override WidgetType widgetType { get { return WidgetType.Texture; } }

    /// <summary>The fork's dynamic-atlas members: whether the texture shows a region of the atlas, and which atlas.</summary>
    [NonSerialized] public bool useDynamicAtlas = false;
    [NonSerialized] public UIDynamicAtlas dynamicAtlas;
    bool mGrayTex;

    /// <summary>The fork's grey mode.</summary>
    public bool Gray { get { return mGrayTex; } set { if (mGrayTex != value) { mGrayTex = value; MarkAsChanged(); } } }

    /// <summary>Takes the widget out of its panel and puts it back, so the panel draws it anew.</summary>
    public void RebindPanel()
    {
        panel = null;
        CreatePanel();
    }

    public override Texture mainTexture
    {
        get { return mTexture != null ? mTexture : mMat != null ? mMat.mainTexture : null; }
        set { if (mTexture != value) { mTexture = value; MarkAsChanged(); } }
    }

    Material mShaderMat;

    /// <summary>The texture's material; with a shader only, one made with that shader, as NGUI's draw call does.</summary>
    public override Material material
    {
        get
        {
            if (mMat != null || mShader == null) return mMat;
            if (mShaderMat == null || mShaderMat.shader != mShader) mShaderMat = new Material(mShader) { name = mShader.name };
            return mShaderMat;
        }
        set { if (mMat != value) { mMat = value; MarkAsChanged(); } }
    }

    /// <summary>The fork's border fade (top, down, left, right), sent to the texture's draw-call material as _BorderTransparent.</summary>
    public Vector4 borderTransparent { get; private set; }

    public void InitBorderTransparent(float top, float down, float left, float right)
    {
        borderTransparent = new Vector4(top, down, left, right);
        var mat = drawCall != null ? drawCall.dynamicMaterial : material;
        if (mat != null) mat.SetVector("_BorderTransparent", borderTransparent);
        MarkAsChanged();
    }

    public override Shader shader
    {
        get { return mMat != null ? mMat.shader : mShader; }
        set { if (mShader != value) { mShader = value; MarkAsChanged(); } }
    }

    public Rect uvRect
    {
        get { return mRect; }
        set { if (mRect != value) { mRect = value; MarkAsChanged(); } }
    }

    public void SetTexture(Texture tex) { mainTexture = tex; }

    /// <summary>The fork's loader hook: the texture the widget shows.</summary>
    public Texture GetTexture() { return mainTexture; }

    public override void MakePixelPerfect()
    {
        base.MakePixelPerfect();
        var tex = mainTexture;
        if (tex == null) return;
        width = Mathf.RoundToInt(tex.width * mRect.width);
        height = Mathf.RoundToInt(tex.height * mRect.height);
    }

    protected override void OnStart()
    {
        base.OnStart();
        if (Application.isPlaying && mTexture == null && mMat == null)
            ResCommon.instance.pushTextureIntoCreateContentList(this);
    }

    public static UITexture Create(GameObject parent)
    {
        var go = NGUITools.AddChild(parent);
        go.name = "Texture";
        var tex = go.AddComponent<UITexture>();
        tex.depth = NGUITools.CalculateNextDepth(parent);
        return tex;
    }
}
