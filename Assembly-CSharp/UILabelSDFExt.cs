/*
 * Holds shared settings, default values and cached shader property IDs for labels drawn with
 * signed-distance-field font materials. GetShaderPropertyIDs turns property names into integer IDs
 * once, guarded by isInitialized. InitSDFMat calls it before writing the bold weight and face
 * color to a material. IsSDFMat is the gate: a material that is null, has no shader, or whose
 * shader name lacks sdfShaderEtyma is left unchanged.
 */
using UnityEngine;

public static class UILabelSDFExt
{
    /// <summary>
    /// These IDs stay at 0 until GetShaderPropertyIDs runs, so any code that reads them directly
    /// must call it first.
    /// </summary>
    [DoNotToLua] public static int ID_MainTex;
    [DoNotToLua] public static int ID_FaceColor;
    [DoNotToLua] public static int ID_WeightBold;

    [DoNotToLua] public static int ID_TextureWidth;
    [DoNotToLua] public static int ID_TextureHeight;

    [DoNotToLua] public static int ID_StencilID;
    [DoNotToLua] public static int ID_StencilOp;
    [DoNotToLua] public static int ID_StencilComp;
    [DoNotToLua] public static int ID_StencilReadMask;
    [DoNotToLua] public static int ID_StencilWriteMask;
    [DoNotToLua] public static int ID_ColorMask;

    private static Shader _cachedOutlineUnderlayShader = null;

    public static bool enableSDFExtGlobally = true;
    public static bool enableShaderFontStyleGlobally = true;
    public static readonly string sdfFontSuffix = "_sdf";
    public static readonly string sdfFontAssetSuffix = "_sdf_fa";
    public static readonly string sdfTexSuffix = "_t";
    public static readonly string sdfMatSuffix = "_m";

    public static readonly string sdfShaderEtyma = "TMPro/Mobile/SDF";
    public static readonly string sdfOutlinePrefix = "_Outline";
    public static readonly string sdfUnderlayPrefix = "_Underlay";
    /// <summary>
    /// Concatenation gives "TMPro/Mobile/SDF_Outline_Underlay", which still contains
    /// sdfShaderEtyma, so IsSDFMat accepts materials using this shader.
    /// </summary>
    public static readonly string defaultFontShaderName = sdfShaderEtyma + sdfOutlinePrefix + sdfUnderlayPrefix;

    [DoNotToLua] public static float baselineCorrection = 12;
    [DoNotToLua] public static float advanceCorrection = 0.7f;
    [DoNotToLua] public static float sdfSpaceMultiplier = 2;

    [DoNotToLua] public static readonly float OUTLINE = 0.8f;
    [DoNotToLua] public static readonly float OUTLINE8 = 1.2f;
    [DoNotToLua] public static readonly float OUTLINE16 = 1.6f;
    [DoNotToLua] public static readonly float OUTLINE32 = 2f;

    [DoNotToLua] public static readonly float uv2ScaleCorrection = 0.08f;

    /// <summary>
    /// InitSDFMat copies this value into each material it accepts; changing it later leaves
    /// materials that were already initialized unchanged.
    /// </summary>
    [DoNotToLua] public static float runtimeWeightBold = 0f;

    [DoNotToLua] public static float defaultFontSize = 24;
    [DoNotToLua] public static float effect_advance = 1.001f;
    [DoNotToLua] public static float padding = 2f;

    public static readonly Color32 Default_FaceColor = Color.white;
    public static readonly Color32 Default_OutlineColor = Color.clear;
    public static readonly float Default_OutlineWidth = 6f;
    public static readonly float Default_WeightNormal = 0.1f;
    public static readonly float Default_WeightBold = 0.2f;
    public static readonly float Default_UnderlayOffsetX = 1;
    public static readonly float Default_UnderlayOffsetY = -1;
    public static readonly float Default_UnderlayDilate = 1;
    public static readonly float Default_ScaleRatio_A = 1;
    public static readonly float Default_ScaleRatio_C = 1;

    public static readonly int Default_TextureWidth = 2048;
    public static readonly int Default_TextureHeight = 2048;
    public static readonly int Default_StencilID = 0;
    public static readonly int Default_StencilOp = 0;
    /// <summary>
    /// In Unity's CompareFunction enum, 8 is Always, so the stencil test passes by default.
    /// </summary>
    public static readonly int Default_StencilComp = 8;
    public static readonly int Default_StencilReadMask = 255;
    public static readonly int Default_StencilWriteMask = 255;
    /// <summary>
    /// 0xF sets all four RGBA bits of the color write mask.
    /// </summary>
    public static readonly int Default_ColorMask = 0xF;

    static float m_clamp = 1;

    [DoNotToLua] public static bool isInitialized = false;

    [DoNotToLua]
    public static void GetShaderPropertyIDs(bool force = false)
    {
        // Passing force re-resolves the IDs even after the first run; the flag is set before the
        // lookups.
        if (!isInitialized || force)
        {
            isInitialized = true;

            ID_MainTex = Shader.PropertyToID("_MainTex");
            ID_FaceColor = Shader.PropertyToID("_FaceColor");
            ID_WeightBold = Shader.PropertyToID("_WeightBold");

            ID_TextureWidth = Shader.PropertyToID("_TextureWidth");
            ID_TextureHeight = Shader.PropertyToID("_TextureHeight");

            ID_StencilID = Shader.PropertyToID("_Stencil");
            ID_StencilOp = Shader.PropertyToID("_StencilOp");
            ID_StencilComp = Shader.PropertyToID("_StencilComp");
            ID_StencilReadMask = Shader.PropertyToID("_StencilReadMask");
            ID_StencilWriteMask = Shader.PropertyToID("_StencilWriteMask");
            ID_ColorMask = Shader.PropertyToID("_ColorMask");
        }
    }

    public static bool IsSDFMat(Material mat)
    {
        // The null checks run before shader.name is read. Contains is a substring test, so a
        // shader whose name has the fragment anywhere, not only at the start, counts as SDF.
        if (mat == null || mat.shader == null || !mat.shader.name.Contains(sdfShaderEtyma))
            return false;
        return true;
    }

    [DoNotToLua]
    public static void InitSDFMat(Material mat)
    {
        if (!IsSDFMat(mat))
            return;

        // The IDs must be resolved here, or SetFloat and SetColor below would get the unset value
        // 0.
        GetShaderPropertyIDs();

        mat.SetFloat(ID_WeightBold, runtimeWeightBold);
        // The face color is reset to white on every call, so a face color set on the material
        // beforehand is overwritten.
        mat.SetColor(ID_FaceColor, Default_FaceColor);
    }
}
