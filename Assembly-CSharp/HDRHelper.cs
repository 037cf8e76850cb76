/*
 * Collects renderers from anywhere into static lists shared by all HDRHelper instances, but only
 * while MainCameraOpenHDR is set. The instance flagged as main camera draws them into mCMB. The
 * scene HUD list is emptied after each draw, so those renderers must be added again for every
 * draw. The correction list persists until a renderer is removed or the list is cleared. The
 * descriptor helpers build temporary render targets that copy the source descriptor, with an
 * optional format and size.
 */
using UnityEngine;
using UnityEngine.Rendering;
using System;
using System.Collections.Generic;

public partial class HDRHelper : MonoBehaviour
{
    private bool bUseBeforeImageEffect = true; // unity report error when false

    /// <summary>
    /// Static, so the gate and both lists below are shared by every HDRHelper, not owned per
    /// camera.
    /// </summary>
    static bool bCanRenderHud = false;
    static List<Renderer> SceneHudRenderList = new List<Renderer>();

    static List<Renderer> NeedCorrectRenderList = new List<Renderer>();
    
    static bool MainCameraOpenHDR = false;
    [DoNotToLua]
    public static bool AddSceneHudRender(Renderer r)
    {
        // Doesn't check for duplicates, so adding the same renderer twice draws it twice.
        if (MainCameraOpenHDR && bCanRenderHud)
        {
            SceneHudRenderList.Add(r);
            return true;
        }
        return false;
    }

    public static bool AddNeedCorrectRenderList(Renderer r)
    {
        // Contains is a linear scan that keeps each renderer in the list only once.
        if(MainCameraOpenHDR && !NeedCorrectRenderList.Contains(r))
        {
            NeedCorrectRenderList.Add(r);
            return true;
        }
        return false;
    }

    public static bool RemoveNeedCorrectRenderList(Renderer r)
    {
        if(NeedCorrectRenderList.Contains(r))
        {
            NeedCorrectRenderList.Remove(r);
            return true;
        }
        return false;
    }

    public static void ClearNeedCorrectRenderList()
    {
        NeedCorrectRenderList.Clear();
    }

    /// <summary>
    /// Draws each material into the submesh with the same index, so a renderer with three shared
    /// materials issues three draws.
    /// </summary>
    private void RenderNeedCorrectObj()
    {
        if (bIsMainCamera)
        {
            for (int i = 0; i < NeedCorrectRenderList.Count; i++)
            {
                Renderer r = NeedCorrectRenderList[i];
                if (r != null)
                {
                    Material[] mats = r.sharedMaterials;
                    if (mats != null)
                    {
                        for (int j = 0; j < mats.Length; j++)
                        {
                            if (mats[j] != null)
                            {
                                mCMB.DrawRenderer(r, mats[j], j);
                            }
                        }
                    }
                }
            }
        }
    }

    private void RenderSceneHud()
    {
        if (bIsMainCamera)
        {
            for (int i = 0; i < SceneHudRenderList.Count; i++)
            {
                // Uses only the first shared material and the default submesh; entries with no
                // material are skipped.
                if (SceneHudRenderList[i].sharedMaterial != null)
                {
                    mCMB.DrawRenderer(SceneHudRenderList[i], SceneHudRenderList[i].sharedMaterial);
                }
            }
            // Clearing after drawing makes HUD registration valid for one draw only.
            SceneHudRenderList.Clear();
        }
    }

    /// <summary>
    /// Temporary targets derive their size and settings from this descriptor, which starts at 0×0.
    /// </summary>
    private RenderTextureDescriptor m_sourceDescriptor = new RenderTextureDescriptor(0, 0);

    private RenderTextureDescriptor GetDescriptor(int depthBufferBits = 0, RenderTextureFormat colorFormat = RenderTextureFormat.Default, RenderTextureReadWrite readWrite = RenderTextureReadWrite.Default)
    {
        // Copies the source size, format, dimension, MSAA and mip settings, while depth bits come
        // from the caller.
        var desc = new RenderTextureDescriptor(m_sourceDescriptor.width, m_sourceDescriptor.height, m_sourceDescriptor.colorFormat, depthBufferBits);
        // ref : PostProcessLayer
        desc.dimension = m_sourceDescriptor.dimension;
        desc.volumeDepth = m_sourceDescriptor.volumeDepth;
        desc.vrUsage = m_sourceDescriptor.vrUsage;
        desc.msaaSamples = m_sourceDescriptor.msaaSamples;
        desc.memoryless = m_sourceDescriptor.memoryless;
        desc.useMipMap = m_sourceDescriptor.useMipMap;
        desc.autoGenerateMips = m_sourceDescriptor.autoGenerateMips;
        desc.enableRandomWrite = m_sourceDescriptor.enableRandomWrite;
        desc.shadowSamplingMode = m_sourceDescriptor.shadowSamplingMode;
        // Default means keep the source format rather than force the platform default.
        if (colorFormat != RenderTextureFormat.Default)
        {
            desc.colorFormat = colorFormat;
        }
        // Only Linear turns sRGB off; both Default and sRGB requests produce an sRGB target.
        desc.sRGB = readWrite != RenderTextureReadWrite.Linear;
        return desc;
    }

    private void GetScreenSpaceTemporaryRT(CommandBuffer cmd,
        int nameID,
        int depthBufferBits = 0,
        RenderTextureFormat colorFormat = RenderTextureFormat.Default,
        RenderTextureReadWrite readWrite = RenderTextureReadWrite.Default,
        FilterMode filter = FilterMode.Bilinear,
        int widthOverride = 0, int heightOverride = 0)
    {
        var desc = GetDescriptor(depthBufferBits, colorFormat, readWrite);
        // Overrides of zero or less are ignored and keep the source size, so 0 means full
        // resolution.
        if(widthOverride > 0 )
        {
            desc.width = widthOverride;
        }
        if(heightOverride > 0)
        {
            desc.height = heightOverride;
        }
        cmd.GetTemporaryRT(nameID, desc, filter);
    }

}
