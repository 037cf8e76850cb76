/*
 * Configures vignetting on lutMat. Classic mode sends center, color and remapped intensity,
 * smoothness and roundness. Masked mode sends a mask texture and opacity instead. SetVignetteParam
 * overwrites all fields at once for code callers, and RenderVignette reads them when it runs.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;

public partial class HDRHelper : MonoBehaviour
{
    public bool vi_rounded;

    public Texture2D vi_mask;

    public VignetteMode vi_mode;

    public Color vi_color = Color.black;
    
    public Vector2 vi_center = new Vector2(0.5f, 0.5f);
    
    [Range(0f, 1f)]
    public float vi_intensity = 0.2f;
    
    [Range(0f, 1f)]
    public float vi_smoothness = 0.6f;
    
    [Range(0f, 1f)]
    public float vi_roundness = 0.55f;
   
    [Range(0f, 1f)]
    public float vi_opacity = 1f;

    void RenderVignette(RenderTargetIdentifier source, RenderTargetIdentifier destination)
    {
        lutMat.EnableKeyword("_VIGNETTE_ON");
        lutMat.SetColor(Vignette_Color, vi_color);
        if (vi_mode == VignetteMode.Classic)
        {
            lutMat.SetFloat(Vignette_Mode, 0);
            lutMat.SetVector(Vignette_Center, vi_center);
            // Maps roundness 0 to 6 and 1 to 1. The default 0.55 gives 0.45 × 6 + 0.55 = 3.25.
            float roundness = (1f - vi_roundness) * 6f + vi_roundness;
            // Intensity is scaled by 3 and smoothness by 5, so the defaults 0.2 and 0.6 become 0.6
            // and 3.0; w flags the rounded shape.
            lutMat.SetVector(Vignette_Settings, new Vector4(vi_intensity * 3f, vi_smoothness * 5f, roundness, vi_rounded ? 1f : 0f));
        }
        else
        {
            lutMat.SetFloat(Vignette_Mode, 1);
            // With no mask, the material keeps whatever mask texture it already had.
            if (vi_mask != null)
            {
                lutMat.SetTexture(Vignette_Mask, vi_mask);
            }
            lutMat.SetFloat(Vignette_Opacity, Mathf.Clamp01(vi_opacity));
        }
    }
   
    /// <summary>
    /// The int mode is cast directly: 0 is Classic and 1 is Masked. Any value other than Classic
    /// takes the masked branch in RenderVignette. Values are not clamped here; Range only limits
    /// the Inspector, and only opacity is clamped at render time.
    /// </summary>
    public void SetVignetteParam(Vector2 center, Color color, int mode = 0, float intensity = 0.1f, float smoothness = 0.2f,  
        float roundness = 1f, float opacity =1f, bool rounded = false,Texture2D mask = null)
    {
        vi_mode = (VignetteMode)mode;
        vi_color = color;
        vi_center = center;
        vi_intensity = intensity;
        vi_smoothness = smoothness;
        vi_roundness = roundness;
        vi_opacity = opacity; 
        vi_rounded = rounded;
        vi_mask = mask;
    }
    public enum VignetteMode
    {
        Classic,
        Masked
    }
}
