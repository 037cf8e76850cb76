/*
 * Sets up chromatic aberration on lutMat. It builds a three-pixel red, green and blue lookup
 * texture when none is assigned, then enables the shader keyword and passes the amount and the
 * lookup.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;

public partial class HDRHelper : MonoBehaviour
{
    public Texture2D ca_spectralLut;
    [Range(0f, 1f)]
    public float ca_intensity;

    void RenderChromaticAberration(RenderTargetIdentifier source, RenderTargetIdentifier destination)
    {
        if (ca_spectralLut == null)
        {
            // Assigning to the field means the texture is built once and reused; DontSave keeps it
            // out of saved scenes.
            ca_spectralLut = new Texture2D(3, 1, TextureFormat.RGB24, false)
            {
                name = "Chromatic Aberration Spectrum Lookup",
                filterMode = FilterMode.Bilinear,
                wrapMode = TextureWrapMode.Clamp,
                anisoLevel = 0,
                hideFlags = HideFlags.DontSave
            };

            ca_spectralLut.SetPixels(new[] {
                        new Color(1f, 0f, 0f),
                        new Color(0f, 1f, 0f),
                        new Color(0f, 0f, 1f)
                    });

            ca_spectralLut.Apply();
        }

        lutMat.EnableKeyword("CHROMATIC_ABERRATION_ON");
        // The 0–1 slider maps to 0–0.05, so 0.5 gives 0.025.
        lutMat.SetFloat(ChromaticAberration_Amount, ca_intensity * 0.05f);
        lutMat.SetTexture(ChromaticAberration_SpectralLut, ca_spectralLut);
    }
}
