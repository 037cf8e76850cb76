/*
 * Renders depth of field by recording passes into the shared mCMB command buffer. Turning OpenDOF
 * on creates DOFMat from a looked-up shader and requests camera depth, and RenderDOF expects that
 * material to exist. RenderDOF derives lens parameters from focal length, focus distance, aperture
 * and screen size. It computes circle of confusion into a half-size target, then downsamples and
 * prefilters color into a quarter-size target. It blurs that target there and back through a
 * temporary, then composites over the source. Temporary targets come from
 * GetScreenSpaceTemporaryRT and are released once the Combine pass has been recorded.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;

using Object = UnityEngine.Object;

public partial class HDRHelper : MonoBehaviour
{ 
    /// <summary>
    /// Each member is cast to int and used as a shader pass index, so the order must match the pass
    /// order in the shader.
    /// </summary>
    private enum DOFPass
    {
        CoCCalculation,
        DownsampleAndPrefilter,
        BokehSmallKernel,
        PostFilter,
        Combine,
    }

    static readonly int DOF_DepthOfFieldTemp = Shader.PropertyToID("_DepthOfFieldTemp");
    static readonly int DOF_DepthOfFieldTex = Shader.PropertyToID("_DepthOfFieldTex");
    static readonly int DOF_Distance      = Shader.PropertyToID("_Distance");
    static readonly int DOF_LensCoeff     = Shader.PropertyToID("_LensCoeff");
    static readonly int DOF_MaxCoC        = Shader.PropertyToID("_MaxCoC");
    static readonly int DOF_RcpMaxCoC     = Shader.PropertyToID("_RcpMaxCoC");
    static readonly int DOF_RcpAspect     = Shader.PropertyToID("_RcpAspect");
    static readonly int DOF_CoCTex        = Shader.PropertyToID("_CoCTex");
    static readonly int DOF_Output = Shader.PropertyToID("_DOF_OUPTU");

    /// <summary>
    /// 24 mm film height, in meters.
    /// </summary>
    const float k_FilmHeight          = 0.024f;

    bool openDOF;
    public float focalLength = 50; // mm
    public float focusDistance = 10;
    public float blurStrength = 1f;
    public float aperture = 5.6f;
    Material DOFMat;
    Shader DOFShader;

    static readonly int DOF_Strength = Shader.PropertyToID("_Strength");

    /// <summary>
    /// The setter changes state only when shader level is at least 35 and the shader is found and
    /// supported; otherwise openDOF silently keeps its old value.
    /// </summary>
    public bool OpenDOF
    {
        get { return openDOF; }
        set
        {
            // Returning early on an unchanged value prevents destroying or recreating the material
            // twice.
            if (openDOF == value)
                return;

            if (IsDOFSupport())
            {
                if (!DOFShader)
                {
                    DOFShader = ResCommon.instance.findShader("Q/ScreenEffect/DepthOfField");
                }

                if (DOFShader && DOFShader.isSupported)
                {
                    if(value)
                    {
                        if (!DOFMat)
                        {
                            DOFMat = new Material(DOFShader);
                        }
                        // Camera depth is requested only while depth of field is on, and cleared
                        // again when it is turned off.
                        mCamera.depthTextureMode |= DepthTextureMode.Depth;

                    }
                    else
                    {
                        if (DOFMat != null)
                        {
                            Destroy(DOFMat);
                            DOFMat = null;
                        }
                        mCamera.depthTextureMode &= ~DepthTextureMode.Depth;
                    }
                    openDOF = value;
                }
             }
        }
    }
         
    bool IsDOFSupport()
    {
        // 35 is shader model 3.5.
        return SystemInfo.graphicsShaderLevel >= 35;
    }

    /// <summary>
    /// Uses DOFMat without a null check, so call it only after OpenDOF has been set true
    /// successfully.
    /// </summary>
    private void RenderDOF(RenderTargetIdentifier source, RenderTargetIdentifier destination)
    {
        // A single 8-bit channel holds the CoC; the default format is used where R8 targets are
        // unsupported.
        RenderTextureFormat rtFormat_DepthOfField = RenderTextureFormat.R8;
        if (!SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.R8))
        {
            rtFormat_DepthOfField = RenderTextureFormat.Default;
        }

        // Scales the sensor height by screen height relative to 1080 pixels: 1080 px gives 0.024
        // and 720 px gives 0.016.
        float sensorSize = k_FilmHeight * (mCamera.pixelHeight / 1080f);
        // Millimeters to meters: 50 becomes 0.05.
        float focalL = focalLength / 1000f;
        // Keeps the focus distance at least as large as the focal length, so F - focalL is never
        // negative.
        float F = Mathf.Max(focusDistance, focalL);
        var ratio = (float)mCamera.pixelWidth / (float)mCamera.pixelHeight;
        // With focalL 0.05, aperture 5.6, F 10 and sensor 0.024: 0.0025 / (5.6 × 9.95 × 0.024 × 2)
        // ≈ 0.000935.
        float lensCoeff = (focalL * focalL) / (aperture * (F - focalL) * sensorSize * 2f);

        // At 1080 px this is 6/1080 ≈ 0.0056 of the screen height.
        float MaxCoC = CalculateMaxCoCRadius(mCamera.pixelHeight);

        DOFMat.SetFloat(DOF_Strength, blurStrength);
        DOFMat.SetFloat(DOF_Distance, F);
        DOFMat.SetFloat(DOF_LensCoeff, lensCoeff);
        DOFMat.SetFloat(DOF_MaxCoC, MaxCoC);
        // Passes the reciprocal as well, so the shader can multiply instead of divide.
        DOFMat.SetFloat(DOF_RcpMaxCoC, 1f / MaxCoC);
        DOFMat.SetFloat(DOF_RcpAspect, 1f / ratio);



        // Commands are recorded into the shared buffer. BeginSample and EndSample bracket them as
        // one profiler block.
        var cmd = mCMB;
        cmd.BeginSample("DepthOfField");
        int width = mCamera.pixelWidth;
        int height = mCamera.pixelHeight;

        // Prepare the screen for bokeh execution
        int downsampleScale = 2;
        // The CoC target is half the source descriptor size, while the bokeh targets below are a
        // quarter of the camera pixel size.
        GetScreenSpaceTemporaryRT(cmd, DOF_CoCTex, 0, rtFormat_DepthOfField, RenderTextureReadWrite.Linear, FilterMode.Bilinear, m_sourceDescriptor.width / downsampleScale, m_sourceDescriptor.height / downsampleScale);
        BlitFullscreenTriangle(cmd, BuiltinRenderTextureType.None, DOF_CoCTex, DOFMat, (int)DOFPass.CoCCalculation);

        // Downsample & prefilter color + coc
        // Note: smaller rez makes the bokeh shader more performant and can be
        // used by the Small Bokeh execution path, but it also means that we
        // have to do a custom screen fitting to account of fullscreen effects such
        // as FXAA (hence the _ScreenSize property)
        var bokehDiv = 4;
        // Because GetTemporaryRT binds each name ID as a global texture, later passes can sample
        // _DepthOfFieldTex and _CoCTex by name.
        GetScreenSpaceTemporaryRT(cmd, DOF_DepthOfFieldTex, 0, RenderTextureFormat.Default, RenderTextureReadWrite.Default, FilterMode.Bilinear
            , width/bokehDiv, height/bokehDiv);
        BlitFullscreenTriangle(cmd, source, DOF_DepthOfFieldTex, DOFMat, (int)DOFPass.DownsampleAndPrefilter);

        // Temporary textures
        GetScreenSpaceTemporaryRT(cmd, DOF_DepthOfFieldTemp, 0, RenderTextureFormat.Default, RenderTextureReadWrite.Default, FilterMode.Bilinear
            , width/bokehDiv, height/bokehDiv);

        // Filtering
        BlitFullscreenTriangle(cmd, DOF_DepthOfFieldTex, DOF_DepthOfFieldTemp, DOFMat, (int)DOFPass.BokehSmallKernel);
        // The blur ping-pongs from Tex to Temp and back, so the filtered result ends in
        // _DepthOfFieldTex for the Combine pass.
        BlitFullscreenTriangle(cmd, DOF_DepthOfFieldTemp, DOF_DepthOfFieldTex, DOFMat, (int)DOFPass.PostFilter);

        // Composite
        cmd.ReleaseTemporaryRT(DOF_DepthOfFieldTemp);

        // Combine still reads the CoC and blurred targets, which is why they are released only
        // after this blit.
        BlitFullscreenTriangle(cmd, source, destination, DOFMat, (int)DOFPass.Combine);

        // Cleanup
        cmd.ReleaseTemporaryRT(DOF_DepthOfFieldTex);
        
        // Every temporary obtained in this method is released here, so none stays allocated past
        // the recorded frame.
        cmd.ReleaseTemporaryRT(DOF_CoCTex);

        cmd.EndSample("DepthOfField");
    }

    /// <summary>
    /// Returns the radius as a fraction of screen height, 6 pixels over the height. The 0.05 cap
    /// applies only below 120 pixels.
    /// </summary>
    private float CalculateMaxCoCRadius(int screenHeight)
    {
        // Estimate the allowable maximum radius of CoC from the kernel
        // size (the equation below was empirically derived).
        float radiusInPixels = 6f;

        // Applying a 5% limit to the CoC radius to keep the size of TileMax/NeighborMax small enough.
        return Mathf.Min(0.05f, radiusInPixels / screenHeight);
    }
}
