/*
 * Chooses the render target color format. With HDR it uses packed RGB111110Float when alpha isn't
 * needed and that format is supported, else ARGBHalf if supported, else Default. Without HDR it
 * always uses Default.
 */
using UnityEngine;
using UnityEngine.Rendering;

public partial class HDRHelper : MonoBehaviour
{
    RenderTextureFormat GetFormat()
    {
        RenderTextureFormat format;
        if (bUseHDR)
        {
            if (!bNeedAlpha && bSupportR11G11B10)
            {
                format = RenderTextureFormat.RGB111110Float;
            }
            else if (bSupportRGBAHALF)
            {
                format = RenderTextureFormat.ARGBHalf;
            }
            else
            {
                format = RenderTextureFormat.Default;
            }
        }
        else
        {
            format = RenderTextureFormat.Default;
        }
        return format;
    }
}
