/*
 * Each frame, OnPreCull rebuilds a command buffer that is attached at the camera's before- or
 * after-image-effects event. An optional in-place Gaussian blur of the camera target comes first,
 * then a copy of the target to a temporary. The enabled effects (chromatic aberration, bloom,
 * light shafts, vignette, depth of field) read that copy and set up textures and material values.
 * A final fullscreen draw of the uber material lutMat then writes back to the camera target. Most
 * Open* setters mark bChange so that UpdateData re-syncs lutMat's keywords once on the next frame.
 * A second buffer, rebuilt each frame, draws a downsampled sky before opaque geometry when the
 * dynamic sky is on.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

// 后处理
// ref : https://github.com/Unity-Technologies/Graphics/blob/2019.3/com.unity.postprocessing/PostProcessing/Runtime/
// ref : https://github.com/Unity-Technologies/Graphics/blob/2019.3/com.unity.render-pipelines.lightweight/Runtime/

[DisallowMultipleComponent, ExecuteInEditMode, ImageEffectAllowedInSceneView, RequireComponent(typeof(Camera))]
public partial class HDRHelper : MonoBehaviour
{
    /// <summary>
    /// GetLutTexture loads from this bytes path when the device supports RGBAHalf textures, and
    /// from the PNG bundle path otherwise.
    /// </summary>
    public string lutTexBytesPath = "/model/auxTexture/commonBytes/lut_bytes.unity3d";
    public string lutTexPngPath = "/model/auxTexture/commonTexture/hdr_lut_png.unity3d";  // 备用方案

    /// <summary>
    /// OpenRenderHud, OnEnable and OnDisable mirror this into bCanRenderHud.
    /// </summary>
    private bool openRenderHud;
    /// <summary>
    /// Makes OnPreCull copy the camera target with pass 1 of mMatCopy instead of pass 0.
    /// </summary>
    public bool openNanCheck=false;

    /// <summary>
    /// IDs are resolved once per type, so the per-frame calls below avoid string lookups.
    /// </summary>
    private static readonly int Vignette_Color = Shader.PropertyToID("_Vignette_Color");
    private static readonly int Vignette_Center = Shader.PropertyToID("_Vignette_Center");
    private static readonly int Vignette_Settings = Shader.PropertyToID("_Vignette_Settings");
    private static readonly int Vignette_Mask = Shader.PropertyToID("_Vignette_Mask");
    private static readonly int Vignette_Opacity = Shader.PropertyToID("_Vignette_Opacity");
    private static readonly int Vignette_Mode = Shader.PropertyToID("_Vignette_Mode");
    private static readonly int MainTex = Shader.PropertyToID("_MainTex");
    private static readonly int BloomTex = Shader.PropertyToID("_BloomTex");
    private static readonly int ChromaticAberration_Amount =
        Shader.PropertyToID("_ChromaticAberration_Amount");
    private static readonly int ChromaticAberration_SpectralLut =
        Shader.PropertyToID("_ChromaticAberration_SpectralLut");
    private static readonly int Threshold = Shader.PropertyToID("_Threshold");
    private static readonly int SampleScale = Shader.PropertyToID("_SampleScale");
    private static readonly int Bloom_Settings = Shader.PropertyToID("_Bloom_Settings");
    private static readonly int Bloom_Color = Shader.PropertyToID("_Bloom_Color");

    /// <summary>
    /// IDs of the two temporary textures that RenderGaussianBlur ping-pongs between.
    /// </summary>
    private static readonly int Gaussian_Buffer1 = Shader.PropertyToID("Gaussian_Buffer1");
    private static readonly int Gaussian_Buffer2 = Shader.PropertyToID("Gaussian_Buffer2");

    private static readonly int Fading_Progress = Shader.PropertyToID("_Fading_Progress");
    private static readonly int Fading_Color = Shader.PropertyToID("_Fading_Color");

    public Texture2D lutTexture;
    public Material lutMat;
    public Material bloomMat;
    public Material blurMat;
    /// <summary>
    /// Created in InitData, used for the per-frame copy into tempID, and destroyed in OnDestroy.
    /// </summary>
    private Material mMatCopy;

    private bool openDepth=false;
    bool openChromaticAberration;
    bool openVignette;
    bool openGaussianBlur;
    bool openColorFading;
    /// <summary>
    /// bNeedAlpha and bUseHDR are passed through GetFormat, and mFormat is recomputed whenever
    /// either of them changes.
    /// </summary>
    bool bNeedAlpha;
    bool bSupportDefaultHDR;
    bool bSupportR11G11B10;
    bool bSupportRGBAHALF;
    RenderTextureFormat mFormat;
    bool bIsMainCamera;
    /// <summary>
    /// Refreshed every OnPreCull from the target texture if the camera has one, otherwise from the
    /// camera's pixel size.
    /// </summary>
    int mWidth;
    int mHeight;
    /// <summary>
    /// Temporary that holds this frame's copy of cameraTarget, so the effects read the copy while
    /// the final draw writes the target.
    /// </summary>
    int tempID;
    Camera mCamera;
    CommandBuffer mCMB;
    CommandBuffer mCMBSky;
    /// <summary>
    /// Set each OnPreCull: DepthHelper's colour buffer for game cameras with depth on, otherwise
    /// sceneViewCameraTarget.
    /// </summary>
    RenderTargetIdentifier cameraTarget;
    /// <summary>
    /// Always the built-in camera target; it is the fallback for cameraTarget.
    /// </summary>
    RenderTargetIdentifier sceneViewCameraTarget;
    /// <summary>
    /// True when the sky buffer is not attached and OnEnable should attach it.
    /// </summary>
    bool mFailToAddSkyCMB;
    DepthHelper depthHelper;

    public float anamorphicRatio;

    Level[] m_Pyramid;
    /// <summary>
    /// Set by RenderBloom to the one pyramid temporary it keeps; OnPreCull releases it when bloom
    /// is on.
    /// </summary>
    int bloomBufferNameID;

    /// <summary>
    /// Starts true so that the first UpdateData writes every keyword.
    /// </summary>
    bool bChange = true;

	/// <summary>
	/// Returning early on an unchanged value avoids marking bChange and re-syncing keywords for
	/// nothing.
	/// </summary>
	public bool OpenBloom
    {
        get { return openBloom; }
        set
        {
            if (openBloom == value)
                return;
            openBloom = value;
            bChange = true;
        }
    }
    /// <summary>
    /// These defaults are overridden: HDRPreConfig in Awake turns linear, LUT and bloom off.
    /// </summary>
    bool openBloom = true;
    bool openLut = true;
    public bool OpenLut
    {
        get { return openLut; }
        set 
        {
		    if (openLut == value)
                return;
			    
            openLut = value;
            bChange = true;

            // The LUT is loaded lazily, only when the effect is turned on and the material has no
            // _LutTex yet.
            if (openLut && lutMat != null && lutMat.GetTexture("_LutTex") == null)
            {
                Texture2D tex = GetLutTexture();
                lutMat.SetTexture("_LutTex", tex);
            }
        }
    }
    bool openLinear=true;
    /// <summary>
    /// While mCamera is null, before InitData has run, the change is ignored. On the first enable a
    /// DepthHelper is added; if it reports invalid it is destroyed and openDepth stays false.
    /// </summary>
    public bool OpenDepth
    {
        get { return openDepth; }
        set 
        { 
			if (openDepth == value)
                return;
            
            if (mCamera == null)
                return;
            if (value)
            {
                if (depthHelper == null)
                {
                    var helper = this.gameObject.AddComponent<DepthHelper>();
                    // valid is read right after AddComponent, so DepthHelper.Awake must already
                    // have set it.
                    if (!helper.valid)
                    {
                        Destroy(helper);
                        return;
                    }
                    depthHelper = helper;
                }
                // OnPreCull re-derives cameraTarget each frame anyway, so this only matters until
                // the next cull.
                cameraTarget = depthHelper.colorRT.colorBuffer;
                depthHelper.enabled = true;
            }
            else
            {
                if (depthHelper != null)
                {
                    // Disabling the helper resets the camera's target buffers and clears the
                    // global _CameraDepthTexture in DepthHelper.OnDisable.
                    depthHelper.enabled = false;
                    cameraTarget = BuiltinRenderTextureType.CameraTarget;
                }
            }
            
            openDepth = value;
        }
    }
    /// <summary>
    /// Unlike the other toggles, this applies the keywords at once and needs lutMat to be non-null.
    /// UpdateData also writes the same pair whenever bChange is set.
    /// </summary>
    public bool OpenLinear
    {
        get { return openLinear; }
        set
        {
            if (openLinear == value)
                return;
            openLinear = value;
            if (openLinear)
            {
                lutMat.EnableKeyword("_GAMMACORRECT_ON");
                lutMat.DisableKeyword("_GAMMACORRECT_OFF");
            }
            else
            {
                lutMat.EnableKeyword("_GAMMACORRECT_OFF");
                lutMat.DisableKeyword("_GAMMACORRECT_ON");
            }
            
        }
        
    }
    /// <summary>
    /// Set-only; changing it recomputes mFormat, which the next OnPreCull uses for tempID.
    /// </summary>
    public bool OpenAlpha
    {
        set { 
            if(bNeedAlpha != value)
            {
                bNeedAlpha = value;
                mFormat = GetFormat();
            }
        }
    }
    bool bUseHDR = true;
    public bool UseHDR
    { 
        set 
        { 
            if(bUseHDR != value)
            {
                bUseHDR = value;
                mFormat = GetFormat();
            }
        }
    }
    public bool OpenChromaticAberration
    {
        get { return openChromaticAberration; }
        set
        {
            if (openChromaticAberration == value)
                return;
            openChromaticAberration = value;
            bChange = true;
        }
    }

    public bool OpenVignette
    {
        get { return openVignette; }
        set
        {
            if (openVignette == value)
                return;
            openVignette = value;
            bChange = true;
        }
    }

    /// <summary>
    /// blurMat is created on the first enable only. bChange is not set because the blur uses no
    /// lutMat keyword and runs directly in OnPreCull.
    /// </summary>
    public bool OpenGaussianBlur
    {
        get { return openGaussianBlur; }
        set
        {
            if (openGaussianBlur == value)
                return;

            if(!blurMat && value)
            {
                blurMat = new Material(ResCommon.instance.findShader("Q/ScreenEffect/GaussianBlur"));
            }

            openGaussianBlur = value;
        }
    }

    public bool OpenColorFading
    {
        get { return openColorFading; }
        set
        {
            if (openColorFading == value)
                return;
            openColorFading = value;
            bChange = true;
        }
    }

    public bool OpenRenderHud
    {
        get { return openRenderHud; }
        set
        {
            if (openRenderHud == value)
                return;

            openRenderHud = value;
            bCanRenderHud = value;
        }
    }

    bool openDynamicSky;
    /// <summary>
    /// When turned on, the sky buffer is created if needed and attached before forward opaques.
    /// With no camera yet, mFailToAddSkyCMB lets OnEnable attach it later. When turned off, the
    /// buffer is removed and disposed only if a camera exists.
    /// </summary>
    public bool OpenDynamicSky
    {
        get { return openDynamicSky; }
        set
        {
            if (openDynamicSky == value)
                return;
            openDynamicSky = value;
            if (value)
            {
                if(mCMBSky == null)
                {
                    mCMBSky = new CommandBuffer();
                    mCMBSky.name = "draw skybox";
                }
                if (mCamera)
                {
                    mCamera.AddCommandBuffer(CameraEvent.BeforeForwardOpaque, mCMBSky);
                }
                else
                {
                    mFailToAddSkyCMB = true;
                    QLog.LogWarning("[KeyPath] Camera is invalid, can't add sky commanBuffer");
                }
            }
            else
            {
                if (mCMBSky != null)
                {
                    if (mCamera)
                    {
                        mCamera.RemoveCommandBuffer(CameraEvent.BeforeForwardOpaque, mCMBSky);
                        mCMBSky.Dispose();
                        mCMBSky = null;
                    }
                    mFailToAddSkyCMB = false;
                }
            }
        }
    }

    bool openLightShaft = false;
    public bool OpenLightShaft
    {
        get { return openLightShaft; }
        set
        {
            if (openLightShaft == value)
                return;
            openLightShaft = value;
            if (openLightShaft)
            {           
                // This is a global keyword, so it affects every shader that reads _LIGHT_SHAFT,
                // not just lutMat.
                Shader.EnableKeyword("_LIGHT_SHAFT");
            }
            else
            {
                Shader.DisableKeyword("_LIGHT_SHAFT");
            }
        }
    }
    

    public SkyMgr skyMgr;
    private int lightShaftNameID;
    /// <summary>
    /// skyRTDownScale divides the camera size for the sky texture. RenderLightShaft clamps
    /// radialBlurIterations to 1..4 and writes the clamped value back.
    /// </summary>
    public int skyRTDownScale = 2;
    public int radialBlurIterations = 2;

    /// <summary>
    /// Re-attaches the buffers that OnDisable removed. Awake runs before this, so mCMB normally
    /// exists on the first enable.
    /// </summary>
    void OnEnable()
    {
        if (OpenRenderHud)
            bCanRenderHud = true;
        if (mCamera != null && mCMB != null)
        {
            // OnDisable and OnDestroy remove the buffer using the same expression, so
            // bUseBeforeImageEffect must hold the value it had when the buffer was added.
            mCamera.AddCommandBuffer(bUseBeforeImageEffect ? CameraEvent.BeforeImageEffects : CameraEvent.AfterImageEffects, mCMB);
        }
        if (openDynamicSky && mFailToAddSkyCMB && mCamera != null && mCMBSky != null)
        {
            mCamera.AddCommandBuffer(CameraEvent.BeforeForwardOpaque, mCMBSky);
        }
    }

    void OnDisable()
    {
        if (OpenRenderHud)
            bCanRenderHud = false;
        if (mCamera != null && mCMB != null)
        {
            mCamera.RemoveCommandBuffer(bUseBeforeImageEffect ? CameraEvent.BeforeImageEffects : CameraEvent.AfterImageEffects, mCMB);
        }
        // Flagging the sky buffer as unattached makes the next OnEnable add it again.
        if (openDynamicSky && mCamera != null && mCMBSky != null)
        {
            mCamera.RemoveCommandBuffer(CameraEvent.BeforeForwardOpaque, mCMBSky);
            mFailToAddSkyCMB = true;
        }
    }

    /// <summary>
    /// Releases the spectral LUT, the copy material, both command buffers, and the objects held in
    /// lutMat and bloomMat.
    /// </summary>
    void OnDestroy()
    {      
        if (ca_spectralLut != null)
        {
            DestroyImmediate(ca_spectralLut);
            ca_spectralLut = null;
        }
        if (mMatCopy != null)
        {
            DestroyImmediate(mMatCopy);
            mMatCopy = null;
        }
        if (mCamera != null && mCMB != null)
        {
            mCamera.RemoveCommandBuffer(bUseBeforeImageEffect ? CameraEvent.BeforeImageEffects : CameraEvent.AfterImageEffects, mCMB);
        }
        if (mCMB != null)
        {
            mCMB.Dispose();
            mCMB = null;
        }
        if (mCMBSky != null)
        {
            mCMBSky.Dispose();
            mCMBSky = null;
        }
        if (lutMat != null)
        {
            DestroyImmediate(lutMat);
            lutMat = null;
        }
        if (bloomMat != null)
        {
            DestroyImmediate(bloomMat);
            bloomMat = null;
        }
    }

    /// <summary>
    /// Called from Awake, and again from OnPreCull if the camera or buffer is missing. It caches
    /// pyramid IDs, the camera, the command buffer, targets and format support.
    /// </summary>
    private void InitData()
    {
        m_Pyramid = new Level[maxPyramidSize];
        for (int i = 0; i < maxPyramidSize; i++)
        {
            m_Pyramid[i] = new Level
            {
                down = Shader.PropertyToID("_BloomMipDown" + i),
                up = Shader.PropertyToID("_BloomMipUp" + i)
            };
        }
        if (mMatCopy == null)
        {
            mMatCopy = new Material(ResCommon.instance.findShader("Hidden/PostProcessing/CopyStd"));
        }

        tempID = Shader.PropertyToID("_temp");
        mCamera = gameObject.GetComponent<Camera>();
        // Forces the camera to render into a texture, so its target can be read and copied by the
        // command buffer.
        mCamera.forceIntoRenderTexture = true;

        // avoid RT is destroyed when resolution changed ( height is influenced by bloomScale)
        // will recv OnPreCull before OnPreRender, so init camera data here
        if (mCamera.CompareTag("MainCamera") || mCamera == Camera.main)
        {
            // Only cameras tagged MainCamera, or the current Camera.main, set these flags.
            bIsMainCamera = true;
            MainCameraOpenHDR = true;
        }
        if (mCMB == null)
        {
            mCMB = new CommandBuffer();
            mCMB.name = "HDRHelper";
        }
        // Both targets start as the built-in camera target; OpenDepth or OnPreCull may repoint
        // cameraTarget later.
        cameraTarget = new RenderTargetIdentifier(BuiltinRenderTextureType.CameraTarget);
        sceneViewCameraTarget = new RenderTargetIdentifier(BuiltinRenderTextureType.CameraTarget);

        bSupportDefaultHDR = SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.DefaultHDR);
        bSupportR11G11B10 = SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.RGB111110Float);
        bSupportRGBAHALF = SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.ARGBHalf);
        mFormat = GetFormat();
        
    }

    /// <summary>
    /// Runs first in Awake. Because openLut is false here, Awake's LUT load is skipped and the
    /// OpenLut setter loads it later.
    /// </summary>
    void HDRPreConfig()
    {
        openLinear = false;
        openLut = false;
        openBloom = false;
    }

    /// <summary>
    /// The materials come first so that InitData and the first OnPreCull find them set.
    /// </summary>
    void Awake()
    {
        HDRPreConfig();
        if (lutMat == null)
        {
            lutMat = new Material(ResCommon.instance.findShader("Q/ScreenEffect/Uber"));
            if(openLut)
            {
                Texture2D t = GetLutTexture();
                lutMat.SetTexture("_LutTex", t);
            }                
        }

        if (bloomMat == null)
        {
            bloomMat = new Material(ResCommon.instance.findShader("Q/ScreenEffect/Bloom"));
        }
        InitData();
    }

    /// <summary>
    /// Returns the cached texture if one exists. Loading is tried only in play mode with both
    /// loaders present; on failure an error is logged and null is returned, and the next call
    /// retries.
    /// </summary>
    Texture2D GetLutTexture()
    {
        if (lutTexture == null)
        {        
            bool useBytes = SystemInfo.SupportsTextureFormat(TextureFormat.RGBAHalf);
            if(ResCommon.instance.loadTextureFromBytes != null && ResCommon.instance.loadTextureFromBundle != null 
                && UnityEngine.Application.isPlaying)
            {
                // bundle 加载
                if (useBytes)
                {
                    lutTexture = ResCommon.instance.loadTextureFromBytes(lutTexBytesPath, 1024, 32, TextureFormat.RGBAHalf);
                }
                else
                {
                    lutTexture = ResCommon.instance.loadTextureFromBundle(lutTexPngPath);
                }

                if (lutTexture == null)
                {
                    QLog.LogError("[Key-Path] Failed to load lut Texture, useBytes : {0}, bytesPath : {1}, pngPath : {2}",
                        useBytes, lutTexBytesPath, lutTexPngPath);
                }
            }
            
            if(lutTexture == null)
            {
                QLog.LogError("[Key-Path] Failed to load lut Texture");
            }
        }
        return lutTexture;
    }

	/// <summary>
	/// Rebuilds the whole frame's command buffer before the camera renders, and initialises lazily
	/// if Awake's data is missing.
	/// </summary>
	void OnPreCull()
    {
        if (mCamera == null || mCMB == null)
            InitData();

        if (mCamera.targetTexture != null)
        {
            mWidth = mCamera.targetTexture.width;
            mHeight = mCamera.targetTexture.height;
        }
        else
        {
            mWidth = mCamera.pixelWidth;
            mHeight = mCamera.pixelHeight;
        }

        m_sourceDescriptor.width = mWidth;
        m_sourceDescriptor.height = mHeight;

		// Only game cameras use the depth target; scene view cameras always go through the
		// built-in target.
		if (mCamera.cameraType == CameraType.Game && OpenDepth && depthHelper != null)
        {
            cameraTarget = depthHelper.TargetBuffer;
        }
        else
        {
            cameraTarget = sceneViewCameraTarget;
        }
        // The same buffer is reused every frame, so last frame's commands are cleared before new
        // ones are recorded.
        mCMB.Clear();

        // The blur writes back into cameraTarget, so the copy below and every later effect see the
        // blurred image.
        if (openGaussianBlur)
        {
            RenderGaussianBlur(cameraTarget);
        }
        RenderNeedCorrectObj();
        // The copy lets the effects read tempID while the final draw in Render writes
        // cameraTarget.
        mCMB.GetTemporaryRT(tempID, mWidth, mHeight, 0, FilterMode.Bilinear, mFormat);
        if (openNanCheck)
        {
            mCMB.Blit(cameraTarget, tempID, mMatCopy, 1);
        }
        else
        {
            mCMB.Blit(cameraTarget, tempID, mMatCopy, 0);
        }
        
        //  update parameters
        UpdateData();

        // The sky buffer is also cleared and re-recorded each frame.
        if (openDynamicSky && mCMBSky != null)
        {
            mCMBSky.Clear();
            RenderSkyBox();
        }

        // The final draw reads tempID and writes cameraTarget.
        Render(tempID, cameraTarget);
        RenderSceneHud();

        // Releases are recorded after every use, so the temporaries live for the whole execution
        // of the buffer.
        mCMB.ReleaseTemporaryRT(tempID);
        if (openBloom)
            mCMB.ReleaseTemporaryRT(bloomBufferNameID);
    }

    /// <summary>
    /// Does work only after a toggle has set bChange. Each effect maps to one lutMat keyword, and
    /// linear/gamma maps to an ON/OFF pair.
    /// </summary>
    void UpdateData()
    {
        if (bChange && lutMat != null)
        {
            if (openBloom)
                lutMat.EnableKeyword("BLOOM");
            else
                lutMat.DisableKeyword("BLOOM");

            if (openVignette)
                lutMat.EnableKeyword("VIGNETTE");
            else
                lutMat.DisableKeyword("VIGNETTE");

            if (openChromaticAberration)
                lutMat.EnableKeyword("CHROMATIC_ABERRATION");
            else
                lutMat.DisableKeyword("CHROMATIC_ABERRATION");

            if (openLut)
                lutMat.EnableKeyword("COLORGRADING");
            else
                lutMat.DisableKeyword("COLORGRADING");

            if (openLinear)
            {
                lutMat.EnableKeyword("_GAMMACORRECT_ON");
                lutMat.DisableKeyword("_GAMMACORRECT_OFF");
            }
            else
            {
                lutMat.DisableKeyword("_GAMMACORRECT_ON");
                lutMat.EnableKeyword("_GAMMACORRECT_OFF");
            }

            if (openColorFading)
                lutMat.EnableKeyword("COLOR_FADING");
            else
                lutMat.DisableKeyword("COLOR_FADING");

            bChange = false;
        }
    }

    /// <summary>
    /// The earlier stages only prepare textures and values for lutMat. Depth of field is the one
    /// stage that replaces source, so the final draw reads its output.
    /// </summary>
    private void Render(RenderTargetIdentifier source, RenderTargetIdentifier destination)
    {
        if (openChromaticAberration)
        {
            RenderChromaticAberration(source, destination);
        }

        if (openBloom)
        {
            RenderBloom(source, destination);
        }
        if(openLightShaft && skyMgr != null)
        {
            
            // The threshold and sun colour are both evaluated at the sky's current solar time.
            lightShaftNameID = RenderLightShaft(source, skyMgr.lightshaftMat, skyMgr.clearlightshaftMat, skyMgr.sun, skyMgr.skyParamCollection.lightShaftParam.thresholdColorSun.Evaluate(skyMgr.skyParamCollection.timeParam.solarTime), skyMgr.skyParamCollection.lightShaftParam.lightShaftsColorSun.Evaluate(skyMgr.skyParamCollection.timeParam.solarTime));       
        }
        if (openVignette)
        {
            RenderVignette(source, destination);
        }

        // DOF
        if(openDOF)
        {
            // The DOF output is released after the final draw has read it.
            mCMB.GetTemporaryRT(DOF_Output, mWidth, mHeight, 0, FilterMode.Bilinear, mFormat);
            RenderDOF(source, DOF_Output);
            source = DOF_Output;
        }
        

        if (openColorFading)
        {
			// Fading values are set on the material directly rather than recorded in the buffer.
			lutMat.SetFloat(Fading_Progress, cf_fadingprogress);
			lutMat.SetColor(Fading_Color, cf_fadingColor);
        }

        // Draws the fullscreen triangle with lutMat from source into destination, combining
        // whatever the enabled stages set up.
        mCMB.SetGlobalTexture(MainTex, source);
        mCMB.SetRenderTarget(destination);
        mCMB.DrawMesh(fullscreenTriangle, Matrix4x4.identity, lutMat, 0, 0);

        if (openDOF)
            mCMB.ReleaseTemporaryRT(DOF_Output);
    }



    /// <summary>
    /// Draws the sky mesh, scaled by skyboxScale, into a downscaled texture, then blits it to
    /// cameraTarget with blitMat. At 1920x1080 with skyRTDownScale 2, the sky is drawn at 960x540.
    /// </summary>
    public void RenderSkyBox()
    {
        if (skyMgr)
        {
            int temp1 = Shader.PropertyToID("_skyboxTemp1");
            int temp2 = Shader.PropertyToID("_skyboxTemp2");
            mCMBSky.GetTemporaryRT(temp1, -1, -1, 0, FilterMode.Bilinear, mCamera.allowHDR ? RenderTextureFormat.DefaultHDR : RenderTextureFormat.Default);//HDR
            mCMBSky.GetTemporaryRT(temp2, mCamera.pixelWidth / skyRTDownScale, mCamera.pixelHeight / skyRTDownScale, 0, FilterMode.Bilinear, mCamera.allowHDR ? RenderTextureFormat.DefaultHDR : RenderTextureFormat.Default);


            mCMBSky.SetRenderTarget(temp2);
            Matrix4x4 drawMat = Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(0, 0, 0), Vector3.one * skyMgr.skyParamCollection.cloudParam.skyboxScale);
            mCMBSky.DrawMesh(skyMgr.skyMesh, drawMat, skyMgr.skyMat);

			mCMBSky.SetRenderTarget(cameraTarget);
            mCMBSky.Blit(temp2, cameraTarget, skyMgr.blitMat);          
        }
    }


    /// <summary>
    /// divider is 2 for Normal resolution, 1 for High, and 4 otherwise; the three shaft textures
    /// are the camera size divided by it.
    /// </summary>
    int RenderLightShaft(RenderTargetIdentifier source, Material mat, Material clearMat, Transform lightSource, Color treshold, Color clr)
    {       
        int divider = 4;
        if (skyMgr.skyParamCollection.lightShaftParam.resolution == SKYPARAMSCOLLECTION.LightShaftParam.SunShaftsResolution.Normal)
            divider = 2;
        else if (skyMgr.skyParamCollection.lightShaftParam.resolution == SKYPARAMSCOLLECTION.LightShaftParam.SunShaftsResolution.High)
            divider = 1;

        Vector3 v = Vector3.one * 0.5f;
        if (lightSource)
        {
            // A viewport z below zero means the light is behind the camera, and the sun colour is
            // then zeroed below.
            v = mCamera.WorldToViewportPoint(lightSource.position);
        }
        else
        {
            v = new Vector3(0.5f, 0.5f, 0.0f);
        }
        int lightShaftMapWidth = mCamera.pixelWidth / divider;
        int lightShaftMapHeight = mCamera.pixelHeight / divider;
        
        int lightShaft1 = Shader.PropertyToID("lightShaft1");
        int lightShaft2 = Shader.PropertyToID("lightShaft2");
        int lightShaft3 = Shader.PropertyToID("lightShaft3");

        GetScreenSpaceTemporaryRT(mCMB, lightShaft1, 0, RenderTextureFormat.Default, RenderTextureReadWrite.Default, FilterMode.Bilinear, lightShaftMapWidth, lightShaftMapHeight);
        GetScreenSpaceTemporaryRT(mCMB, lightShaft2, 0, RenderTextureFormat.Default, RenderTextureReadWrite.Default, FilterMode.Bilinear, lightShaftMapWidth, lightShaftMapHeight);
        GetScreenSpaceTemporaryRT(mCMB, lightShaft3, 0, RenderTextureFormat.Default, RenderTextureReadWrite.Default, FilterMode.Bilinear, lightShaftMapWidth, lightShaftMapHeight);

        mat.SetVector("_SunPosition", new Vector4(v.x, v.y, v.z, skyMgr.skyParamCollection.lightShaftParam.maxRadius));
        mat.SetVector("_SunThreshold", treshold);

        // Pass 2 builds the first shaft texture from source, and the border quad then overwrites
        // its edges for mono cameras.
        mCMB.Blit(source, lightShaft1, mat, 2);

        mCMB.SetRenderTarget(lightShaft1);
        if (mCamera.stereoActiveEye == Camera.MonoOrStereoscopicEye.Mono)
        {
            mCMB.DrawMesh(borderQUAD, Matrix4x4.identity, clearMat);
        }


        radialBlurIterations = Mathf.Clamp(radialBlurIterations, 1, 4);
        float radialBlurWidth = ((skyMgr.skyParamCollection.lightShaftParam.blurRadius) * (1.0f / 768.0f));
        mCMB.SetGlobalVector("_BlurRadius4", new Vector4(20, 20, 0, 0));
        mCMB.SetGlobalVector("_BlurRadius4", new Vector4(radialBlurWidth, radialBlurWidth, 0, 0));
        mat.SetVector("_SunPosition", new Vector4(v.x, v.y, v.z, skyMgr.skyParamCollection.lightShaftParam.maxRadius));

        // Three IDs rotate through the queue, and each iteration runs two radial blur passes. From
        // [1,2,3]: the first iteration blits 1→2→3 and requeues 3,1,2; the second blits 3→1→2.
        // With the default 2 iterations the result is lightShaft2.
        var queue = new Queue<int>();
        queue.Enqueue(lightShaft1);
        queue.Enqueue(lightShaft2);
        queue.Enqueue(lightShaft3);
        int finalNameID = lightShaft1;
        for (int i = 0; i < radialBlurIterations; i++)
        {
            int current, next ;
            var rt1 = queue.Dequeue();
            var rt2 = queue.Dequeue();
            mCMB.Blit(rt1, rt2, mat, 1);

            // The radius set after each pass grows in steps of blurRadius·6/768. With blurRadius 1
            // it is 6/768 and then 12/768 in the first iteration.
            radialBlurWidth = ((skyMgr.skyParamCollection.lightShaftParam.blurRadius) * ((i*2+1) * 6.0f) / 768.0f);
            mCMB.SetGlobalVector("_BlurRadius4", new Vector4(radialBlurWidth, radialBlurWidth, 0, 0));

            current = rt1;
            next = rt2;
            rt1 = queue.Dequeue();
            mCMB.Blit(rt2, rt1, mat, 1);

            radialBlurWidth = ((skyMgr.skyParamCollection.lightShaftParam.blurRadius) * ((i*2+2) * 6.0f) / 768.0f);
            mCMB.SetGlobalVector("_BlurRadius4", new Vector4(radialBlurWidth, radialBlurWidth, 0, 0));
            queue.Enqueue(rt1);
            queue.Enqueue(current);
            queue.Enqueue(next);
            finalNameID = rt1;
        }

        mCMB.SetGlobalVector("_BlurRadius4", new Vector4(10, 10, 0, 0));
        // The colour is scaled by intensity only when the light is in front of the camera.
        if (v.z >= 0.0f)
        {
            lutMat.SetVector("_SunColor", new Vector4(clr.r, clr.g, clr.b, clr.a) * skyMgr.skyParamCollection.lightShaftParam.intensity);
        }
        else
        {
            lutMat.SetVector("_SunColor", Vector4.zero);
        }            

        // The result is bound as _LightShaftTex and its ID is returned; the two other shaft
        // textures are released.
        mCMB.SetGlobalTexture("_LightShaftTex", finalNameID);
        if (finalNameID != lightShaft1)
        {
            mCMB.ReleaseTemporaryRT(lightShaft1);
        }
        if (finalNameID != lightShaft2)
        {
            mCMB.ReleaseTemporaryRT(lightShaft2);
        }
        if (finalNameID != lightShaft3)
        {
            mCMB.ReleaseTemporaryRT(lightShaft3);
        }
        return finalNameID;
    }


    #region Gaussian Blur

    /// <summary>
    /// gb_downSample divides the frame size for both blur buffers, gb_iterations sets the number of
    /// two-pass rounds, and gb_blurSpread raises _BlurSpread by that much per round.
    /// </summary>
    public int gb_downSample = 4;
	public int gb_iterations = 3;
	public float gb_blurSpread = 0.6f;

    /// <summary>
    /// Downsamples the target into buffer 1, ping-pongs it through passes 0 and 1, and then blits
    /// buffer 1 back over the target at full size.
    /// </summary>
    private void RenderGaussianBlur(RenderTargetIdentifier target)
	{
        mCMB.GetTemporaryRT(Gaussian_Buffer1, mWidth / gb_downSample, mHeight / gb_downSample, 0, FilterMode.Bilinear, RenderTextureFormat.Default);
        mCMB.GetTemporaryRT(Gaussian_Buffer2, mWidth / gb_downSample, mHeight / gb_downSample, 0, FilterMode.Bilinear, RenderTextureFormat.Default);

        mCMB.Blit(target, Gaussian_Buffer1);
		
		for (int i = 0; i < gb_iterations; i++) 
		{
			blurMat.SetFloat("_BlurSpread", 1.0f + i * gb_blurSpread);
            mCMB.Blit(Gaussian_Buffer1, Gaussian_Buffer2, blurMat, 0);
            mCMB.Blit(Gaussian_Buffer2, Gaussian_Buffer1, blurMat, 1);

        }
        mCMB.Blit(Gaussian_Buffer1, target);

        mCMB.ReleaseTemporaryRT(Gaussian_Buffer1);
        mCMB.ReleaseTemporaryRT(Gaussian_Buffer2);
    }


    #endregion
}
