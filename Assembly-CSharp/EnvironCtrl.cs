/*
 * Renders a camera's sky, clouds and post-processing through two command buffers attached to the
 * camera. OnEnable attaches the buffers, and Start creates the materials, sizes the render texture
 * descriptor and loads the colour-grading LUT. Each frame, Update advances the time and sky
 * controllers. OnPreCull then rebuilds both buffers. The first draws the sky mesh into a
 * downscaled target and blits it into the camera target before opaque geometry. The second copies
 * the camera image, optionally runs Bloom and RenderLightShaft, and composites everything with
 * uberMaterial. Global shader keywords set here choose which shader variants run.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// ExecuteInEditMode makes OnEnable, Update and OnPreCull run in the editor as well, and
/// RequireComponent guarantees that GetComponent&lt;Camera&gt; finds a camera.
/// </summary>
[ExecuteInEditMode,RequireComponent(typeof(Camera))]
public class EnvironCtrl : MonoBehaviour
{
    /// <summary>
    /// The Inspector slider is limited to the 0–24 range.
    /// </summary>
    [Range(0f, 24f)]
    public float myTime = 10f;
    /// <summary>
    /// Supplies isNight, Sun, Moon and GameTime, and Update advances it once per frame.
    /// </summary>
    public TimeCtrl tCtrl;
    public SkyCtrl sCtrl;
    /// <summary>
    /// Update copies this from tCtrl each frame, and its solarTime is the key for the light-shaft
    /// colour gradients.
    /// </summary>
    public MyTime GameTime;

    /// <summary>
    /// Drawn at the world origin, scaled uniformly by skyboxScale, using skyMat.
    /// </summary>
    public Mesh skyboxMesh;
    private Camera myCam;
    /// <summary>
    /// Supplies the shaft resolution, the threshold and colour gradients, maxRadius, blurRadius and
    /// intensity.
    /// </summary>
    public MyLightShaftsSettings lightShaftsSettings;

    /// <summary>
    /// Update swaps this material's shader depending on whether sky2D is assigned.
    /// </summary>
    public Material skyMat;
    public Material fogMat;

    #region 分割线，GameMain用的Aura 0.65分支的代码
    #region Properties

    /// <summary>
    /// The sun and moon each get their own instance of the same shader, so each keeps its own
    /// _SunPosition and _SunThreshold.
    /// </summary>
    private Material sunShaftsMaterial;

    private Material moonShaftsMaterial;

    private Material simpleSunClearMaterial;

    private Material simpleMoonClearMaterial;




    private Material bloomMaterial;

    
    /// <summary>
    /// The final composite material. It receives _Bloom_Settings, _Bloom_Color, _SunColor and
    /// _LutTex from the passes that run before it.
    /// </summary>
    private Material uberMaterial;



    public bool buildinSky;


    private Material blitMat;
    private Material mat_copy;
    [SerializeField]
    public bool HDR = true;
    public bool useFog = true;

    /// <summary>
    /// RenderLightShaft clamps this to 1–4 and writes it back, and each iteration performs two
    /// radial blur blits.
    /// </summary>
    [HideInInspector]
    public int radialBlurIterations = 2;
    public bool openFog = true;
    public bool openLightShaft = true;
    /// <summary>
    /// Each open* flag enables or disables its matching global shader keyword in OnPreCull.
    /// </summary>
    public bool openBloom = true;
    public bool openColorGradding = true;

    /// <summary>
    /// Bloom maps this through Exp2(intensity / 10) - 1, so a value of 10 gives a strength of 1.
    /// </summary>
    public float intensity = 1f;
    public float threshold = 0.5f;
    public float softKnee = 0.5f;
    /// <summary>
    /// Capped at 10 inside Bloom, where it deepens the downsample pyramid by one level per unit.
    /// </summary>
    public float diffusion = 5f;
    public Color bloomColor = Color.white;


    /// <summary>
    /// Must hold exactly 1024 * 32 pixels * 8 bytes (four half-float channels) = 262144 bytes,
    /// because LoadRawTextureData requires a matching size.
    /// </summary>
    public TextAsset LutAsset;
    public Texture2D LutTexHalf;

    /// <summary>
    /// Clamped to -1..1 in Bloom. Negative values widen the first bloom level and positive values
    /// heighten it.
    /// </summary>
    public float anamorphicRatio = 0f;


    /// <summary>
    /// Holds the shader property IDs for up to k_MaxPyramidSize bloom levels, filled once in
    /// InitLegacy.
    /// </summary>
    Level[] m_Pyramid;
    /// <summary>
    /// Attached at BeforeForwardOpaque for the sky, while m_CmdBuffer2 is attached at
    /// BeforeImageEffects for post-processing.
    /// </summary>
    CommandBuffer m_CmdBuffer1;
    CommandBuffer m_CmdBuffer2;
    private const int k_MaxPyramidSize = 16;

    /// <summary>
    /// Pairs the downsample and upsample texture IDs of one bloom pyramid level.
    /// </summary>
    struct Level
    {
        public int down;
        public int up;
    }
    

    

    #region 光子周期性控制

    /// <summary>
    /// Chooses the bloom pyramid format on its own, whatever the camera's allowHDR setting.
    /// </summary>
    public bool doHdr = true;

    public MeshRenderer waterRender;

    public bool useSky = true;

    public bool useClouds = true;

    public bool useSimpleCloud = true;
    private bool mOpenPerlinCloud = false;
    /// <summary>
    /// The setter toggles the global _FOATCLOUD keyword, so the change reaches every material that
    /// uses it, not only skyMat.
    /// </summary>
    public bool OpenPerlinCloud
    {
        get
        {
            return mOpenPerlinCloud;
        }
        set
        {
            mOpenPerlinCloud = value;
            if (value == true)
            {
                Shader.EnableKeyword("_FOATCLOUD");
            }
            else
            {
                Shader.DisableKeyword("_FOATCLOUD");
            }
        }
    }
    /// <summary>
    /// Divides the camera's pixel size for the sky target, so 1920x1080 with a value of 2 gives
    /// 960x540. Because this is integer division, the value must not be zero.
    /// </summary>
    public int skyRTDownScale = 2;
    /// <summary>
    /// Uniform scale applied to skyboxMesh when it is drawn.
    /// </summary>
    public float skyboxScale = 1000;
    /// <summary>
    /// Starts at 0x0. Start copies the camera's pixel size into it, and GetDescriptor uses it as
    /// the base for every screen-space temporary target.
    /// </summary>
    private RenderTextureDescriptor m_sourceDescriptor = new RenderTextureDescriptor(0, 0);



    #endregion

    #region AnimatedCloud

    /// <summary>
    /// These shaders are assigned in the Inspector, and the materials used by the passes are
    /// created from them.
    /// </summary>
    public Shader shaderSky;
    public Shader shaderBlit;
    public Shader shaderClearLightShafts;
    public Shader shaderLightShafts;
    public Shader shadermyBloomCMB;
    public Shader shadermyUber;
    public Shader shaderCopy;
    #endregion

    #endregion

    /// <summary>
    /// Each enable creates fresh command buffers in InitLegacy, and OnDisable detaches them again.
    /// </summary>
    private void OnEnable()
    {
        myCam = GetComponent<Camera>();
        InitLegacy();
    }

    /// <summary>
    /// Creates new material instances on every call, so the sun and moon shaft materials never
    /// share properties.
    /// </summary>
    private void CreateMaterialsAndTextures()
    {
        //全局使用
        blitMat = new Material(shaderBlit);
        simpleSunClearMaterial = new Material(shaderClearLightShafts);
        simpleMoonClearMaterial = new Material(shaderClearLightShafts);
        sunShaftsMaterial = new Material(shaderLightShafts);
        moonShaftsMaterial = new Material(shaderLightShafts);

        bloomMaterial = new Material(shadermyBloomCMB);
        uberMaterial = new Material(shadermyUber);
    }

    /// <summary>
    /// Runs after OnEnable. It creates the materials that OnPreCull uses and fixes the descriptor
    /// size at the camera's size at this moment.
    /// </summary>
    void Start()
    {
        myCam = GetComponent<Camera>();
        CreateMaterialsAndTextures();
        mat_copy = new Material(shaderCopy);
        m_sourceDescriptor.width = myCam.pixelWidth;
        m_sourceDescriptor.height = myCam.pixelHeight;


        // The final true marks the texture as linear, so it gets no sRGB conversion, and false
        // disables mipmaps.
        LutTexHalf = new Texture2D(1024, 32, TextureFormat.RGBAHalf, false, true);
        LutTexHalf.anisoLevel = 0;
        LutTexHalf.filterMode = FilterMode.Bilinear;
        LutTexHalf.LoadRawTextureData(LutAsset.bytes);
        LutTexHalf.Apply();
    }


    

    #region 分割线，实现Aura0.65分支的MethodReguion

    /// <summary>
    /// These meshes are static, so they are shared by every instance of this component.
    /// </summary>
    static Mesh s_FullscreenTriangle;
    static Mesh s_FullscreenQUAD;
    static Mesh s_BorderQUAD;

    /// <summary>
    /// Returns a mesh that you can use with <see cref="CommandBuffer.DrawMesh(Mesh, Matrix4x4, Material)"/> to render full-screen effects.
    /// </summary>
    public static Mesh fullscreenTriangle
    {
        // Built lazily and then cached. The vertices reach 3 in clip space, so a single triangle
        // covers the whole -1..1 screen square.
        get
        {
            if (s_FullscreenTriangle != null)
                return s_FullscreenTriangle;

            s_FullscreenTriangle = new Mesh { name = "Fullscreen Triangle" };

            // Because we have to support older platforms (GLES2/3, DX9 etc) we can't do all of
            // this directly in the vertex shader using vertex ids :(
            s_FullscreenTriangle.SetVertices(new List<Vector3>
            {
                new Vector3(-1f, -1f, 0f),
                new Vector3(-1f, 3f, 0f),
                new Vector3(3f, -1f, 0f)
            });
            s_FullscreenTriangle.SetIndices(new[] { 0, 1, 2 }, MeshTopology.Triangles, 0, false);
            // Passing false keeps the CPU-side mesh data readable after the upload.
            s_FullscreenTriangle.UploadMeshData(false);

            return s_FullscreenTriangle;
        }
    }

    /// <summary>
    /// Returns a mesh that you can use with <see cref="CommandBuffer.DrawMesh(Mesh, Matrix4x4, Material)"/> to render full-screen effects.
    /// </summary>
    public Mesh fullscreenQUAD
    {
        // Builds a new mesh on each access. UV1 holds the world-space direction to each frustum
        // corner at distance 1 along forward. For example, with fov 60 the half-angle tangent is
        // about 0.577, and with aspect 16/9 the right vector's length is about 1.026.
        get
        {
            s_FullscreenQUAD = new Mesh { name = "Fullscreen QUAD" };

            var temp = s_FullscreenQUAD;
            temp.SetVertices(new List<Vector3>
            {
                new Vector3(-1f, -1f, 0f),
                new Vector3(1f, -1f, 0f),
                new Vector3(1f, 1f, 0f),
                new Vector3(-1f, 1f, 0f)
            });

            s_FullscreenQUAD.SetTriangles(new int[] { 0, 1, 2, 0, 2, 3 }, 0);
            s_FullscreenQUAD.SetUVs(0, new List<Vector2>
            {
                new Vector2(0f, 0f),
                new Vector2(1f, 0f),
                new Vector2(1f, 1f),
                new Vector2(0f, 1f)
            });

            float fov = myCam.fieldOfView;
            float aspect = myCam.aspect;
            float halfFov = fov * 0.5f;
            Vector3 right = myCam.transform.right * Mathf.Tan(halfFov * Mathf.Deg2Rad) * aspect;
            Vector3 up = myCam.transform.up * Mathf.Tan(halfFov * Mathf.Deg2Rad);
            Vector3 topLeft = (myCam.transform.forward - right + up);
            Vector3 topRight = (myCam.transform.forward + right + up);
            Vector3 bottomRight = (myCam.transform.forward + right - up);
            Vector3 bottomLeft = (myCam.transform.forward - right - up);

            // The corner order bottomLeft, bottomRight, topRight, topLeft matches the vertex
            // positions and UV0.
            s_FullscreenQUAD.SetUVs(1, new List<Vector3>
            {
                bottomLeft,bottomRight,topRight,topLeft
            });
            return s_FullscreenQUAD;
        }
    }

    /// <summary>
    /// Builds four thin strips, left, right, top and bottom, along the clip-space edges. Their
    /// thickness is one texel of a quarter-resolution target: for 1920 pixels wide, width / 4 is
    /// 480 and wantInv is 2/480, about 0.0042.
    /// </summary>
    public Mesh borderQUAD
    {
        get
        {
            if (s_BorderQUAD == null)
                s_BorderQUAD = new Mesh { name = "border QUAD" };

            var width = myCam.pixelWidth;
            var height = myCam.pixelHeight;

            // The division width / 4 is integer division, so CeilToInt receives a value that is
            // already truncated.
            float wantInv = 2.0f / Mathf.CeilToInt(width / 4);
            float wantInv2 = 2.0f / Mathf.CeilToInt(height / 4);

            var temp = s_BorderQUAD;
            temp.SetVertices(new List<Vector3>
            {
                new Vector3(-1f, -1f, 0f),
                new Vector3(-1f + wantInv, -1f, 0f),
                new Vector3(-1f + wantInv, 1f, 0f),
                new Vector3(-1f, 1f, 0f),

                new Vector3(1f - wantInv, -1f, 0f),
                new Vector3(1f, -1f, 0f),
                new Vector3(1f, 1f, 0f),
                new Vector3(1f - wantInv, 1f, 0f),

                new Vector3(-1f + wantInv, 1f - wantInv2, 0f),
                new Vector3(1f - wantInv, 1f - wantInv2, 0f),
                new Vector3(1f - wantInv, 1f, 0f),
                new Vector3(-1f + wantInv, 1f, 0f),

                new Vector3(-1f + wantInv, -1f, 0f),
                new Vector3(1f - wantInv, -1f, 0f),
                new Vector3(1f - wantInv, -1f + wantInv2, 0f),
                new Vector3(-1f + wantInv, -1f + wantInv2, 0f)
            });


            // Two triangles per strip, taking indices 0–3, 4–7, 8–11 and 12–15 in turn.
            s_BorderQUAD.SetTriangles(new int[] { 0, 1, 2, 0, 2, 3, 4, 5, 6, 4, 6, 7, 8, 9, 10, 8, 10, 11, 12, 13, 14, 12, 14, 15 }, 0);

            return s_BorderQUAD;
        }
    }
    /// <summary>
    /// Computes 2^x as e^(x·ln2), so Exp2(1) = 2 and Exp2(0.1) ≈ 1.072.
    /// </summary>
    public static float Exp2(float x)
    {
        return Mathf.Exp(x * 0.69314718055994530941723212145818f);
    }
    #endregion
    #region 分割线，使用Aura0.65的Methods
    /// <summary>
    /// Copies the layout of m_sourceDescriptor and replaces the colour format only when a format
    /// other than Default is given. sRGB stays on unless Linear is requested explicitly.
    /// </summary>
    RenderTextureDescriptor GetDescriptor(int depthBufferBits = 0,
        RenderTextureFormat colorFormat = RenderTextureFormat.Default,
        RenderTextureReadWrite readWrite = RenderTextureReadWrite.Default)
    {
        var rtd = new RenderTextureDescriptor(m_sourceDescriptor.width, m_sourceDescriptor.height,
            m_sourceDescriptor.colorFormat, depthBufferBits);
        rtd.dimension = m_sourceDescriptor.dimension;
        rtd.volumeDepth = m_sourceDescriptor.volumeDepth;
        rtd.vrUsage = m_sourceDescriptor.vrUsage;
        rtd.msaaSamples = m_sourceDescriptor.msaaSamples;
        rtd.memoryless = m_sourceDescriptor.memoryless;
        rtd.useMipMap = m_sourceDescriptor.useMipMap;
        rtd.autoGenerateMips = m_sourceDescriptor.autoGenerateMips;
        rtd.enableRandomWrite = m_sourceDescriptor.enableRandomWrite;
        rtd.shadowSamplingMode = m_sourceDescriptor.shadowSamplingMode;
        if (colorFormat != RenderTextureFormat.Default)
        {
            rtd.colorFormat = colorFormat;
        }

        rtd.sRGB = readWrite != RenderTextureReadWrite.Linear;
        return rtd;
    }
    /// <summary>
    /// Forcing the camera into a render texture makes CameraTarget readable, so the buffers can
    /// blit from it and back into it.
    /// </summary>
    void InitLegacy()
    {
        myCam.backgroundColor = new Color(0.0f,0.0f,0.0f,10.0f);

        m_CmdBuffer1 = new CommandBuffer { name = "draw sky and clouds" };
        myCam.forceIntoRenderTexture = true;
        myCam.AddCommandBuffer(CameraEvent.BeforeForwardOpaque, m_CmdBuffer1);

        m_CmdBuffer2 = new CommandBuffer { name = "image effect" };
        myCam.forceIntoRenderTexture = true;
        myCam.AddCommandBuffer(CameraEvent.BeforeImageEffects, m_CmdBuffer2);

        // Registers the property IDs _BloomMipDown0.._BloomMipDown15 and
        // _BloomMipUp0.._BloomMipUp15 once, so Bloom does not rebuild these strings every frame.
        m_Pyramid = new Level[k_MaxPyramidSize];

        for (int i = 0; i < k_MaxPyramidSize; i++)
        {
            m_Pyramid[i] = new Level
            {
                down = Shader.PropertyToID("_BloomMipDown" + i),
                up = Shader.PropertyToID("_BloomMipUp" + i)
            };
        }
    }

    /// <summary>
    /// Detaches the same buffers that InitLegacy attached.
    /// </summary>
    void OnDisable()
    {
        myCam.RemoveCommandBuffer(CameraEvent.BeforeForwardOpaque, m_CmdBuffer1);
        myCam.RemoveCommandBuffer(CameraEvent.BeforeImageEffects, m_CmdBuffer2);
    }
    /// <summary>
    /// Both buffers are cleared and re-recorded each frame; without the Clear, commands would pile
    /// up frame after frame.
    /// </summary>
    void OnPreCull()
    {
        m_CmdBuffer1.Clear();
        m_CmdBuffer2.Clear();

        RenderTargetIdentifier source = new RenderTargetIdentifier(BuiltinRenderTextureType.CameraTarget);


        int temp0 = Shader.PropertyToID("_temp0");
        int temp1 = Shader.PropertyToID("_temp1");
        int temp2 = Shader.PropertyToID("_temp2");
        int temp3 = Shader.PropertyToID("_temp3");

        // A width and height of -1 mean the camera's full pixel size. The format is HDR whenever
        // the camera allows HDR.
        m_CmdBuffer2.GetTemporaryRT(temp0, -1, -1, 0, FilterMode.Bilinear, myCam.allowHDR ? RenderTextureFormat.DefaultHDR : RenderTextureFormat.Default);
        m_CmdBuffer2.GetTemporaryRT(temp1, -1, -1, 0, FilterMode.Bilinear, myCam.allowHDR ? RenderTextureFormat.DefaultHDR : RenderTextureFormat.Default);


        if (useSky || useClouds)
        {
            // Exactly one of _NIGHT_ON, _NIGHT_OFF and _SKY_OFF is left enabled.
            if (useSky)
            {
                if (tCtrl.isNight == true)
                {
                    Shader.EnableKeyword("_NIGHT_ON");
                    Shader.DisableKeyword("_NIGHT_OFF");
                    Shader.DisableKeyword("_SKY_OFF");
                }
                else
                {
                    Shader.EnableKeyword("_NIGHT_OFF");
                    Shader.DisableKeyword("_NIGHT_ON");
                    Shader.DisableKeyword("_SKY_OFF");
                }
            }
            else
            {
                Shader.EnableKeyword("_SKY_OFF");
                Shader.DisableKeyword("_NIGHT_ON");
                Shader.DisableKeyword("_NIGHT_OFF");
            }

            if (useClouds)
            {
                Shader.EnableKeyword("_CLOUD_ON");
                Shader.DisableKeyword("_CLOUD_OFF");
            }
            else
            {
                Shader.EnableKeyword("_CLOUD_OFF");
                Shader.DisableKeyword("_CLOUD_ON");
            }

            m_CmdBuffer1.GetTemporaryRT(temp2, -1, -1, 0, FilterMode.Bilinear, myCam.allowHDR ? RenderTextureFormat.DefaultHDR : RenderTextureFormat.Default);

            // The sky is rendered at reduced resolution, and the blit below scales it back up into
            // the camera target before opaque objects draw over it.
            m_CmdBuffer1.GetTemporaryRT(temp3, myCam.pixelWidth / skyRTDownScale, myCam.pixelHeight / skyRTDownScale, 0, FilterMode.Bilinear, myCam.allowHDR ? RenderTextureFormat.DefaultHDR : RenderTextureFormat.Default);
            m_CmdBuffer1.SetRenderTarget(temp3);

            Matrix4x4 trs = Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(0, 0, 0), new Vector3(skyboxScale, skyboxScale, skyboxScale));
            m_CmdBuffer1.DrawMesh(skyboxMesh, trs, skyMat);

            m_CmdBuffer1.SetRenderTarget(source);
            m_CmdBuffer1.Blit(temp3, source, blitMat);
        }

        
        

        // Copies the frame into temp1. Bloom, the light shafts and the final composite all read
        // temp1 while writing elsewhere, because the camera target cannot be read and written in
        // the same blit.
        m_CmdBuffer2.Blit(source, temp1, mat_copy);


        int bolmTemp = 0;
        if (openBloom == true)
        {
            Shader.EnableKeyword("_BLOOM");
            // Bloom leaves its result texture bound as _BloomTex and returns its ID, which is
            // released only after the composite.
            bolmTemp = Bloom(temp1);
        }
        else
        {
            Shader.DisableKeyword("_BLOOM");
        }
        
        int lightShaftTemp = 0;
        if (openLightShaft == true)
        {
            // The sun is used by day and the moon at night. In both cases the threshold and colour
            // come from gradients sampled at GameTime.solarTime.
            Shader.EnableKeyword("_LIGHT_SHAFT");
            //渲染SunShaft/MoonShaft
            if (tCtrl.isNight == false)
            {
                //太阳的Shaft
                lightShaftTemp = RenderLightShaft(temp1, sunShaftsMaterial, simpleSunClearMaterial, tCtrl.Sun.transform, lightShaftsSettings.thresholdColorSun.Evaluate(GameTime.solarTime), lightShaftsSettings.lightShaftsColorSun.Evaluate(GameTime.solarTime));
            }
            else
            {
                //月亮的Shaft
                lightShaftTemp = RenderLightShaft(temp1, moonShaftsMaterial, simpleMoonClearMaterial, tCtrl.Moon.transform, lightShaftsSettings.thresholdColorMoon.Evaluate(GameTime.solarTime), lightShaftsSettings.lightShaftsColorMoon.Evaluate(GameTime.solarTime));
            }

            
        }
        else
        {
            Shader.DisableKeyword("_LIGHT_SHAFT");
        }
        

        if (openColorGradding == true)
        {
            Shader.EnableKeyword("_COLORGRADING");
            // The LUT is bound only when grading is on, matching the _COLORGRADING keyword.
            uberMaterial.SetTexture("_LutTex", LutTexHalf);
        }
        else
        {
            Shader.DisableKeyword("_COLORGRADING");
        }
        

        m_CmdBuffer2.SetRenderTarget(source);

        // Pass 0 of the uber shader combines temp1 with _BloomTex, _LightShaftTex and the LUT, as
        // chosen by the keywords, and writes the result back to the camera target.
        m_CmdBuffer2.Blit(temp1, source, uberMaterial, 0);

        // These releases mirror the conditional allocations made above.
        if(openBloom == true)
        {
            m_CmdBuffer2.ReleaseTemporaryRT(bolmTemp);
        }
        if(openLightShaft == true)
        {
            m_CmdBuffer2.ReleaseTemporaryRT(lightShaftTemp);
        }
        m_CmdBuffer2.ReleaseTemporaryRT(temp1);
        m_CmdBuffer2.ReleaseTemporaryRT(temp3);

    }

    /// <summary>
    /// When sky2D is assigned, skyMat switches to genSkyTextureShader and is rendered into sky2D
    /// after the controllers update.
    /// </summary>
    private void Update()
    {
        if (sky2D != null)
        {
            skyMat.shader = genSkyTextureShader;
        }
        else
        {
            skyMat.shader = shaderSky;
        }

        tCtrl.UpdateTime();
        // This copy must follow UpdateTime so that OnPreCull samples the gradients with the
        // current solar time.
        GameTime = tCtrl.GameTime;
        sCtrl.UpdateSky();
        if (sky2D != null)
        {
            Graphics.Blit(null, sky2D, skyMat);
        }
    }

    /// <summary>
    /// Returns the ID of the blurred shaft texture and leaves it bound as _LightShaftTex. The
    /// caller must release it after the composite.
    /// </summary>
    int RenderLightShaft(RenderTargetIdentifier source, Material mat, Material clearMat, Transform lightSource,
        Color treshold, Color clr)
    {
        // The divider is 2 for Normal, 1 for High, and 4 for any other setting, so Low at
        // 1920x1080 gives 480x270.
        int divider = 4;
        if (lightShaftsSettings.resolution == MyLightShaftsSettings.SunShaftsResolution.Normal)
            divider = 2;
        else if (lightShaftsSettings.resolution ==
                 MyLightShaftsSettings.SunShaftsResolution.High)
            divider = 1;

        var lightDir = Vector3.one * 0.5f;
        // A destroyed or missing transform is treated as false and falls back to the screen centre
        // at z = 0.
        if (lightSource)
        {
            // Viewport x and y fall in 0..1 across the screen, and z is the depth in world units,
            // which is negative when the light is behind the camera.
            lightDir = myCam.WorldToViewportPoint(lightSource.position);
        }
        else
        {
            lightDir = new Vector3(0.5f,0.5f,0.0f);
        }
        

        int rtW = myCam.pixelWidth / divider;
        int rtH = myCam.pixelHeight / divider;

        int lightShaft1 = Shader.PropertyToID("lightShaft1");
        int lightShaft2 = Shader.PropertyToID("lightShaft2");
        int lightShaft3 = Shader.PropertyToID("lightShaft3");

        GetScreenSpaceTemporaryRT(m_CmdBuffer2, lightShaft1, 0, RenderTextureFormat.Default, RenderTextureReadWrite.Default, FilterMode.Bilinear, rtW, rtH);
        GetScreenSpaceTemporaryRT(m_CmdBuffer2, lightShaft2, 0, RenderTextureFormat.Default, RenderTextureReadWrite.Default, FilterMode.Bilinear, rtW, rtH);
        GetScreenSpaceTemporaryRT(m_CmdBuffer2, lightShaft3, 0, RenderTextureFormat.Default, RenderTextureReadWrite.Default, FilterMode.Bilinear, rtW, rtH);

        mat.SetVector("_SunPosition", new Vector4(lightDir.x, lightDir.y, lightDir.z, lightShaftsSettings.maxRadius));
        mat.SetVector("_SunThreshold", treshold);

        // Pass 2 extracts the pixels above the threshold around _SunPosition into lightShaft1.
        m_CmdBuffer2.Blit(source, lightShaft1, mat, 2);
        m_CmdBuffer2.SetRenderTarget(lightShaft1);
        // 拉伸边缘（stereo : one camera uv）
        if (myCam.stereoActiveEye == Camera.MonoOrStereoscopicEye.Mono)
        {
            // The border strips are drawn only for a mono camera.
            m_CmdBuffer2.DrawMesh(borderQUAD, Matrix4x4.identity, clearMat);
        }

        radialBlurIterations = Mathf.Clamp(radialBlurIterations, 1, 4);

        // 计算模糊
        float blurRadius = lightShaftsSettings.blurRadius;

        float ofs = blurRadius * (1.0f / 768.0f);
        m_CmdBuffer2.SetGlobalVector("_BlurRadius4", new Vector4(20, 20, 0.0f, 0.0f));

        ofs = blurRadius * (1.0f / 768.0f);
        // The starting radial offset is blurRadius / 768, so a blurRadius of 2.5 gives about
        // 0.0033.
        m_CmdBuffer2.SetGlobalVector("_BlurRadius4", new Vector4(ofs, ofs, 0.0f, 0.0f));

        // The three targets rotate as ping-pong buffers. With [1,2,3], iteration 0 blurs 1→2→3 and
        // re-queues [3,1,2], and iteration 1 blurs 3→1→2, so lastkey becomes lightShaft2.
        var queue = new Queue<int>();
        queue.Enqueue(lightShaft1);
        queue.Enqueue(lightShaft2);
        queue.Enqueue(lightShaft3);
        int lastkey = lightShaft1;

        mat.SetVector("_SunPosition", new Vector4(lightDir.x, lightDir.y, lightDir.z, lightShaftsSettings.maxRadius));

        for (int it4 = 0; it4 < radialBlurIterations; it4++)
        {
            // each iteration takes 2 * 6 samples
            // we update _BlurRadius each time to cheaply roll off
            // the light source
            var key1 = queue.Dequeue();
            var key2 = queue.Dequeue();
            m_CmdBuffer2.Blit(key1, key2, mat, 1);
            // The offset set after each blit applies to the next blit, growing by 6·blurRadius/768
            // per step. For a blurRadius of 2.5, that is about 0.0195 and then 0.039 in the first
            // iteration.
            ofs = blurRadius * (((it4 * 2.0f + 1.0f) * 6.0f)) / 768.0f;
            

            m_CmdBuffer2.SetGlobalVector("_BlurRadius4", new Vector4(ofs, ofs, 0.0f, 0.0f));
            var prevKey = key1;

            key1 = queue.Dequeue();
            m_CmdBuffer2.Blit(key2, key1, mat, 1);
            ofs = blurRadius * (((it4 * 2.0f + 2.0f) * 6.0f)) / 768.0f;
            

            m_CmdBuffer2.SetGlobalVector("_BlurRadius4", new Vector4(ofs, ofs, 0.0f, 0.0f));
            queue.Enqueue(key1);
            queue.Enqueue(prevKey);
            queue.Enqueue(key2);

            lastkey = key1;
        }

        // Resets the global blur radius after the loop.
        m_CmdBuffer2.SetGlobalVector("_BlurRadius4", new Vector4(10, 10, 0.0f, 0.0f));


        
        // 修正（sky light shaft intensity em...）
        if (lightDir.z >= 0.0f)
        {
            // Shafts are tinted only when the light is in front of the camera. A light behind the
            // camera gets a zero colour, which removes its shafts.
            uberMaterial.SetVector("_SunColor", new Vector4(clr.r, clr.g, clr.b, clr.a) * lightShaftsSettings.intensity);
        }
        else
        {
            uberMaterial.SetVector("_SunColor", Vector4.zero);
        }

        // Every target except the final one is released here.
        m_CmdBuffer2.SetGlobalTexture("_LightShaftTex", lastkey);
        if (lastkey != lightShaft1)
        {
            m_CmdBuffer2.ReleaseTemporaryRT(lightShaft1);
        }
        if (lastkey != lightShaft2)
        {
            m_CmdBuffer2.ReleaseTemporaryRT(lightShaft2);
        }
        if (lastkey != lightShaft3)
        {
            m_CmdBuffer2.ReleaseTemporaryRT(lightShaft3);
        }
        return lastkey;
    }

    /// <summary>
    /// Allocates a target shaped like the camera descriptor. Only overrides greater than zero
    /// replace the width or height, so the default of 0 keeps the source size.
    /// </summary>
    public void GetScreenSpaceTemporaryRT(CommandBuffer cmd, int nameID, int depthBufferBits = 0,
        RenderTextureFormat colorFormat = RenderTextureFormat.Default,
        RenderTextureReadWrite readWrite = RenderTextureReadWrite.Default,
        FilterMode filter = FilterMode.Bilinear, int widthOverride = 0,
        int heightOverride = 0)
    {
        var tempRTDesc = GetDescriptor(depthBufferBits, colorFormat, readWrite);

        if (widthOverride > 0)
        {
            tempRTDesc.width = widthOverride;
        }
        if (heightOverride > 0)
        {
            tempRTDesc.height = heightOverride;
        }

        cmd.GetTemporaryRT(nameID, tempRTDesc, filter);
    }
    /// <summary>
    /// Returns the property ID of the final bloom texture, which stays allocated and bound as
    /// _BloomTex until the caller releases it.
    /// </summary>
    public int Bloom(RenderTargetIdentifier source)
    {
        int tempLastBoomPyramidID = 0;
        int bloomBottomUpTexture = 0;
        RenderTextureFormat textureFormat = (doHdr) ? RenderTextureFormat.DefaultHDR : RenderTextureFormat.Default;

        float ratio = Mathf.Clamp(anamorphicRatio, -1, 1);
        float rw = ratio < 0 ? -ratio : 0f;
        float rh = ratio > 0 ? ratio : 0f;

        // With a ratio of 0 both sides are halved. A ratio of -0.5 divides the width by 1.5
        // instead.
        int tw = Mathf.FloorToInt(myCam.pixelWidth / (2f - rw));
        int th = Mathf.FloorToInt(myCam.pixelHeight / (2f - rh));

        // 为pyramid和最低的分辨率计算迭代数
        int maxSize = Mathf.Max(tw, th);
        // For 1920x1080, maxSize is 960 and log2 is about 9.91, so with a diffusion of 5 logsize
        // is about 4.91. That gives 4 levels and a sampleScale of about 1.41.
        float logsize = Mathf.Log(maxSize, 2f) + Mathf.Min(diffusion, 10f) - 10f;
        int logs_i = Mathf.FloorToInt(logsize);
        // The clamp guarantees at least one level, which keeps the index tempLastBoomPyramidID - 1
        // valid.
        tempLastBoomPyramidID = Mathf.Clamp(logs_i, 1, k_MaxPyramidSize);
        
        float sampleScale = 0.5f + logsize - logs_i;


        float thresholdLinear = Mathf.GammaToLinearSpace(threshold);
        float knee = thresholdLinear * softKnee + 1e-5f;
        // For a threshold of 0.5 and a softKnee of 0.5, the linear threshold is about 0.214 and
        // the knee is about 0.107, giving a curve of roughly (0.214, 0.107, 0.214, 2.34).
        var curve = new Vector4(thresholdLinear, thresholdLinear - knee, knee * 2.0f, 0.25f / knee);
        bloomMaterial.SetVector("_Threshold", curve);
        bloomMaterial.SetFloat("_SampleScale", sampleScale);


        // 下采样 - down
        RenderTargetIdentifier lastDown = source;
        for (int i = 0; i < tempLastBoomPyramidID; i++)
        {
            int mipDown = m_Pyramid[i].down;
            int mipUp = m_Pyramid[i].up;

            int pass = (i == 0) ? 0 : 1; // use higher precision in the first pass to avoid "stuck" pixels

            // Both textures of a level share that level's size, and the up texture later receives
            // the upsampled result.
            GetScreenSpaceTemporaryRT(m_CmdBuffer2, mipDown, 0, textureFormat, RenderTextureReadWrite.Default, FilterMode.Bilinear, tw, th);
            GetScreenSpaceTemporaryRT(m_CmdBuffer2, mipUp, 0, textureFormat, RenderTextureReadWrite.Default, FilterMode.Bilinear, tw, th);
            m_CmdBuffer2.SetGlobalTexture(Shader.PropertyToID("_MainTex"), lastDown);

            m_CmdBuffer2.SetRenderTarget(mipDown);
            // Downsamples _MainTex, the previous level or the source, into this level's down
            // texture.
            m_CmdBuffer2.DrawMesh(fullscreenTriangle, Matrix4x4.identity, bloomMaterial, 0, pass);

            lastDown = mipDown;
            tw = Mathf.Max(tw / 2, 1); // 每次down都是半分辨率
            th = Mathf.Max(th / 2, 1);
        }

        // Upsampling starts from the deepest down texture.
        bloomBottomUpTexture = m_Pyramid[tempLastBoomPyramidID - 1].down;

        // 上采样 - up
        for (int i = tempLastBoomPyramidID - 2; i >= 0; i--)
        {
            int lowMip = m_Pyramid[i].down;
            int highMip = m_Pyramid[i].up;

            m_CmdBuffer2.SetGlobalTexture(Shader.PropertyToID("_BloomTex"), lowMip);
            m_CmdBuffer2.SetGlobalTexture(Shader.PropertyToID("_MainTex"), bloomBottomUpTexture);

            m_CmdBuffer2.SetRenderTarget(highMip);
            m_CmdBuffer2.DrawMesh(fullscreenTriangle, Matrix4x4.identity, bloomMaterial, 0, 2);

            bloomBottomUpTexture = highMip;
        }



        // 合成主缓冲和bloom缓冲
        var color = bloomColor;

        // An intensity of 1 gives about 0.072, and an intensity of 10 gives exactly 1.
        float _intensity = Exp2(intensity / 10.0f) - 1.0f;


        // The w component carries the number of pyramid levels to the uber shader.
        var Bloom_Settings = new Vector4(sampleScale, _intensity, 0f, tempLastBoomPyramidID);


        uberMaterial.SetVector("_Bloom_Settings", Bloom_Settings);
        uberMaterial.SetColor("_Bloom_Color", color);
        m_CmdBuffer2.SetGlobalTexture(Shader.PropertyToID("_BloomTex"), bloomBottomUpTexture);


        // release
        for (int i = 0; i < tempLastBoomPyramidID; i++)
        {
            // Releases every pyramid texture except the one returned.
            if (m_Pyramid[i].down != bloomBottomUpTexture)
                m_CmdBuffer2.ReleaseTemporaryRT(m_Pyramid[i].down);
            if (m_Pyramid[i].up != bloomBottomUpTexture)
                m_CmdBuffer2.ReleaseTemporaryRT(m_Pyramid[i].up);
        }

        return bloomBottomUpTexture;
    }


    #endregion

    #endregion

    /// <summary>
    /// When assigned, Update renders the sky into this texture each frame with genSkyTextureShader.
    /// </summary>
    public RenderTexture sky2D;
    public Shader  genSkyTextureShader;

}
