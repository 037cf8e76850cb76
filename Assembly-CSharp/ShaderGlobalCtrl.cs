/*
 * Keeps a scene's lighting, fog, shadow, flow and skybox settings in serialized fields and mirrors
 * them into Unity global shader properties and keywords, so every material reads the same values.
 * Most property setters store the value and push it at once through Shader.SetGlobal*, sometimes
 * combined with a partner field, such as a colour times its intensity. AllSet re-pushes the whole
 * set in one pass. Awake runs Init, which pads empty per-level fog arrays, takes the quality level
 * from the static HardWareLevel and calls AllSet, then publishes the component through Instance.
 * Quality changes go through Level, which updates HardWareLevel and calls SetLevel to swap fog
 * values, the shader LOD cap and level-gated objects.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ShaderGlobalCtrl : MonoBehaviour
{
    /// <summary>
    /// Quality index shared by every instance, used as a ProfilerLevel (0 Low to 3 Movie) and as
    /// the index into the per-level fog arrays; the default 2 selects High. Init copies it into
    /// mLevel and AllSet indexes with it, so it has to be set before Awake to affect startup.
    /// </summary>
    public static int HardWareLevel = 2;

    /// <summary>
    /// Seven spherical-harmonics vectors that only UpdateGradientAmbient fills, from the sky,
    /// equator and ground colours; they are hidden from the inspector and this class never pushes
    /// them to shaders itself.
    /// </summary>
    [UnityEngine.HideInInspector]
    public Vector4 modelUnitySHAr;
    [UnityEngine.HideInInspector]
    public Vector4 modelUnitySHAg;
    [UnityEngine.HideInInspector]
    public Vector4 modelUnitySHAb;
    [UnityEngine.HideInInspector]
    public Vector4 modelUnitySHBr;
    [UnityEngine.HideInInspector]
    public Vector4 modelUnitySHBg;
    [UnityEngine.HideInInspector]
    public Vector4 modelUnitySHBb;
    [UnityEngine.HideInInspector]
    public Vector4 modelUnitySHC;
    /// <summary>
    /// Assigned at the end of Awake, so Instance stays null until some ShaderGlobalCtrl has awoken;
    /// with several instances the last one to wake replaces the earlier ones.
    /// </summary>
    static ShaderGlobalCtrl _instance = null;
    public static ShaderGlobalCtrl Instance
    {
        get 
        {
            return _instance;
        }
    }
    /// <summary>
    /// Pushed as _GlobalSHWeight by the SHWeight setter and again by AllSet.
    /// </summary>
    [SerializeField]
    private float gSHWeight = 0f;
    /// <summary>
    /// Per-level fog tables with one entry per ProfilerLevel; AllSet and SetLevel read them by
    /// level index, so a non-empty array needs an entry for every level in use. Init replaces a
    /// null or empty array with four zeros.
    /// </summary>
    [SerializeField]
    public float[] fogStarts = null;
    [SerializeField]
    public float[] fogEnds = null;
    [SerializeField]
    public float[] fogHeights = null;
    [SerializeField]
    public float[] fogHeightWeights = null;
    [SerializeField]
    public float[] fogDistanceWeights = null;

    [SerializeField]
    public float[] sunIntensitys;
    [SerializeField]
    public Color[] sunColors;
    [SerializeField]
    public Color[] fogColors;
    [SerializeField]
    public float[] skyboxBlends;



    /// <summary>
    /// Skybox object whose MeshRenderer's shared material is cached by Init and by the Skybox
    /// setter so SkyboxBlend can drive it.
    /// </summary>
    [SerializeField]
    private GameObject mSkybox;

    /// <summary>
    /// Backs ShadowHeight; AllSet doesn't push it, so _SceneShadowOffsetY changes only when that
    /// setter sees a new value.
    /// </summary>
    [SerializeField]
    private float gShadowHeight;

    /// <summary>
    /// Switches colour grading through global keywords: on enables COLORGRADING and
    /// _COLORGRADING_ON and disables _COLORGRADING_OFF; off disables COLORGRADING and swaps the
    /// _ON/_OFF pair, leaving one of the pair enabled. The keywords change only when this setter
    /// runs, not when mOpenLut is deserialized, and AllSet doesn't call it.
    /// </summary>
    public bool OpenLut
    {
        set
        {
            mOpenLut = value;
            if (mOpenLut)
            {
                Shader.EnableKeyword("COLORGRADING");
                Shader.EnableKeyword("_COLORGRADING_ON");
                Shader.DisableKeyword("_COLORGRADING_OFF");
            }
            else
            {
                Shader.DisableKeyword("COLORGRADING");
                Shader.EnableKeyword("_COLORGRADING_OFF");
                Shader.DisableKeyword("_COLORGRADING_ON");
            }
        }
        get 
        {
            return mOpenLut;
        }
    }

    /// <summary>
    /// Swaps the _GAMMACORRECT_ON/_OFF pair and also decides how the main and specular light
    /// setters encode their colours. Those globals are computed when their own setters run, so set
    /// this first or re-assign the light colours afterwards.
    /// </summary>
    public bool OpenLinear
    {
        set
        {
            mOpenLinear = value;
            if (mOpenLinear)
            {
                Shader.EnableKeyword("_GAMMACORRECT_ON");
                Shader.DisableKeyword("_GAMMACORRECT_OFF");
            }
            else
            {
                Shader.EnableKeyword("_GAMMACORRECT_OFF");
                Shader.DisableKeyword("_GAMMACORRECT_ON");
            }
        }
        get
        {
            return mOpenLinear;
        }
    }

    /// <summary>
    /// Only stores the flag; no keyword or global is written here.
    /// </summary>
    public bool OpenLightShaft
    {
        set
        {
            mOpenLightShaft = value;
        }
        get
        {
            return mOpenLightShaft;
        }
    }

    /// <summary>
    /// Only stores the flag; no keyword or global is written here.
    /// </summary>
    public bool OpenDynamicSky
    {
        set
        {
            mOpenDynamicSky = value;
        }
        get
        {
            return mOpenDynamicSky;
        }
    }

    /// <summary>
    /// Toggles the single _QFOG keyword; AllSet applies the same rule from mOpenFog, which defaults
    /// to true.
    /// </summary>
    public bool OpenFog
    {
        set
        {
            mOpenFog = value;
            if (mOpenFog)
            {
                Shader.EnableKeyword("_QFOG");
            }
            else
            {
                Shader.DisableKeyword("_QFOG");
            }

        }
        get
        {
            return mOpenFog;
        }
    }

    /// <summary>
    /// Pushes the colour as it is, with no gamma conversion and no intensity factor, unlike the
    /// light colours.
    /// </summary>
    public Color FogColor
    {
        set
        {
            gFogColor = value;
            Shader.SetGlobalColor("_GlobalFogColor", gFogColor);
        }
        get
        {
            return gFogColor;
        }
    }

    /// <summary>
    /// Pushes the start distance, then recomputes the reciprocal range with the current gFogEnd.
    /// When both ends change, the reciprocal is right only after the second setter has run.
    /// </summary>
    public float FogStart
    {
        set
        {
            gFogStart = value;
            Shader.SetGlobalFloat("_GlobalFogStart", gFogStart);
            SetFogEnd_Start_T();
        }
        get
        {
            return gFogStart;
        }
    }


    /// <summary>
    /// Only the reciprocal range is pushed here; no separate end-distance global is written.
    /// </summary>
    public float FogEnd
    {
        set
        {
            gFogEnd = value;
            SetFogEnd_Start_T();
        }
        get
        {
            return gFogEnd;
        }
    }


    /// <summary>
    /// Skips the shader write when the new value equals the stored one under exact float
    /// comparison.
    /// </summary>
    public float ShadowHeight
    {
        set
        {
            if (value != gShadowHeight)
            {
                gShadowHeight = value;
                Shader.SetGlobalFloat("_SceneShadowOffsetY", value);
            }
        }
        get
        {
            return gShadowHeight;
        }
    }

    /// <summary>
    /// Pushes 1 / (end - start) so shaders can multiply instead of divide; with the defaults 30 and
    /// 250 it sends 1/220 ≈ 0.004545. End has to differ from start: float division by zero yields
    /// infinity rather than throwing, and an end below the start yields a negative factor.
    /// </summary>
    public void SetFogEnd_Start_T()
    {
        Shader.SetGlobalFloat("_GlobalFogEnd_Start_T", 1 / (gFogEnd - gFogStart));
    }

    /// <summary>
    /// Sends the reciprocal of the height, e.g. 100 gives 0.01, and a height of 0 sends infinity.
    /// AllSet separately pushes the raw height as _GlobalFogHeight.
    /// </summary>
    public float FogHeight
    {
        set
        {
            gFogHeight = value;
            Shader.SetGlobalFloat("_GlobalFogHeight_T", 1 / gFogHeight);
        }
        get
        {
            return gFogHeight;
        }
    }

    /// <summary>
    /// Backed by gFogHeighWeight as it is spelled; the value is pushed unchanged.
    /// </summary>
    public float FogHeightWeight
    {
        set
        {
            gFogHeighWeight = value;
            Shader.SetGlobalFloat("_GlobalFogHeightWeight", gFogHeighWeight);
        }
        get
        {
            return gFogHeighWeight;
        }
    }

    public float FogDistanceWeight
    {
        set
        {
            gFogDistanceWeight = value;
            Shader.SetGlobalFloat("_GlobalFogDistanceWeight", gFogDistanceWeight);
        }
        get
        {
            return gFogDistanceWeight;
        }
    }

    /// <summary>
    /// Both setters for this light rebuild one vector, direction in xyz and intensity in w, so
    /// setting only the intensity keeps the stored direction: direction (0.3, 0.8, -0.6) with
    /// intensity 2 sends (0.3, 0.8, -0.6, 2). The direction is not normalized here, unlike
    /// MainLightDir.
    /// </summary>
    public float SceneSpecularLightIntensity
    {
        set
        {
            gSceneSpecularLightIntensity = value;
            Shader.SetGlobalVector("_GlobalSceneSpecularLight", new Vector4(gSceneSpecularLightDir.x, gSceneSpecularLightDir.y, gSceneSpecularLightDir.z, gSceneSpecularLightIntensity));
        }
        get
        {
            return gSceneSpecularLightIntensity;
        }
    }

    public Vector3 SceneSpecularLightDir
    {
        set
        {
            gSceneSpecularLightDir = value;
            Shader.SetGlobalVector("_GlobalSceneSpecularLight", new Vector4(gSceneSpecularLightDir.x, gSceneSpecularLightDir.y, gSceneSpecularLightDir.z, gSceneSpecularLightIntensity));
        }
        get
        {
            return gSceneSpecularLightDir;
        }
    }

    /// <summary>
    /// Same packing for the second light, built from gSceneSpecularLightDir2 and
    /// gSceneSpecularLight2Intensity by both of its setters.
    /// </summary>
    public float SceneSpecularLight2Intensity
    {
        set
        {
            gSceneSpecularLight2Intensity = value;
            Shader.SetGlobalVector("_GlobalSceneSpecularLight2", new Vector4(gSceneSpecularLightDir2.x, gSceneSpecularLightDir2.y, gSceneSpecularLightDir2.z, gSceneSpecularLight2Intensity));
        }
        get
        {
            return gSceneSpecularLight2Intensity;
        }
    }

    public Vector3 SceneSpecularLight2Dir
    {
        set
        {
            gSceneSpecularLightDir2 = value;
            Shader.SetGlobalVector("_GlobalSceneSpecularLight2", new Vector4(gSceneSpecularLightDir2.x, gSceneSpecularLightDir2.y, gSceneSpecularLightDir2.z, gSceneSpecularLight2Intensity));
        }
        get
        {
            return gSceneSpecularLightDir2;
        }
    }

    /// <summary>
    /// Pushes colour times intensity, so changing either ModelAmbientColor or ModelAmbientIntensity
    /// re-sends the product. The multiply scales alpha too: (0.3, 0.3, 0.3, 1) at intensity 2 sends
    /// (0.6, 0.6, 0.6, 2).
    /// </summary>
    public Color ModelAmbientColor
    {
        set
        {
            gModelAmbientColor = value;
            Shader.SetGlobalVector("_GlobalModelAmbientColor", gModelAmbientColor * gModelAmbientIntensity );
        }
        get
        {
            return gModelAmbientColor;
        }
    }

    public float ModelAmbientIntensity
    {
        set
        {
            gModelAmbientIntensity = value;
            Shader.SetGlobalColor("_GlobalModelAmbientColor", gModelAmbientColor * gModelAmbientIntensity);
        }
        get
        {
            return gModelAmbientIntensity;
        }
    }

    /// <summary>
    /// Reads and writes the same gModelAmbientColor field and the same global as ModelAmbientColor,
    /// so the two properties always report the same value.
    /// </summary>
    public Color ModelEnvColorLow
    {
        set
        {
            gModelAmbientColor = value;
            Shader.SetGlobalVector("_GlobalModelAmbientColor", gModelAmbientColor * gModelAmbientIntensity);
        }
        get
        {
            return gModelAmbientColor;
        }
    }

    public float SHWeight
    {
        set
        {
            gSHWeight = value;
            Shader.SetGlobalFloat("_GlobalSHWeight", gSHWeight);
        }
        get
        {
            return gSHWeight;
        }
    }

    /// <summary>
    /// This setter and the five colour and intensity setters after it only store values. Shaders
    /// see the result only after UpdateGradientAmbient runs, which AllSet does.
    /// </summary>
    public Color ModelSkyColor
    {
        set
        {
            gModelSkyColor = value;
        }
        get
        {
            return gModelSkyColor;
        }
    }
    public Color ModelEquatorColor
    {
        set
        {
            gModelEquatorColor = value;
        }
        get
        {
            return gModelEquatorColor;
        }
    }
    public Color ModelGroundColor
    {
        set 
        {
            gModelGroundColor = value;
        }
        get
        {
            return gModelGroundColor;
        }
    }

    public float ModelSkyColorIntensity
    {
        set
        {
            gModelSkyColorIntensity = value;
        }
        get
        {
            return gModelSkyColorIntensity;
        }
    }

    public float ModelEquatorColorIntensity
    {
        set
        {
            gModelEquatorColorIntensity = value;
        }
        get
        {
            return gModelEquatorColorIntensity;
        }
    }

    public float ModelGroundColorIntensity
    {
        set
        {
            gModelGroundColorIntensity = value;
        }
        get
        {
            return gModelGroundColorIntensity;
        }
    }

    /// <summary>
    /// Passes the three stored colours and three intensities to
    /// LightProbeUtility.SetGradientAmbientSHCoefficients and writes its seven out vectors into the
    /// modelUnitySH fields, replacing whatever they held.
    /// </summary>
    public void UpdateGradientAmbient()
    {
        LightProbeUtility.SetGradientAmbientSHCoefficients(gModelSkyColor, gModelEquatorColor, gModelGroundColor, gModelSkyColorIntensity, gModelEquatorColorIntensity, gModelGroundColorIntensity,
            out modelUnitySHAr, out modelUnitySHAg, out modelUnitySHAb, out modelUnitySHBr, out modelUnitySHBg, out modelUnitySHBb, out modelUnitySHC);
    }

    public float SceneLightColorIntensity
    {
        set
        {
            gSceneLightColorIntensity = value;
            Shader.SetGlobalFloat("_SceneLightColorIntensity", gSceneLightColorIntensity);
        }
        get
        {
            return gSceneLightColorIntensity;
        }
    }

    /// <summary>
    /// Back SceneRampThreshold and SceneRampSmooth; AllSet pushes both through their getters.
    /// </summary>
    [SerializeField]
    private float gSceneRampThreshold;
    [SerializeField]
    private float gSceneRampSmooth;
    /// <summary>
    /// Per-level layer cull distance arrays: GetLayerCullDistanceByLevel picks one and
    /// SetLayerCullDistanceByLevel replaces one.
    /// </summary>
    [SerializeField]
    public float[] layerCullDistance0;
    [SerializeField]
    public float[] layerCullDistance1;
    [SerializeField]
    public float[] layerCullDistance2;
    [SerializeField]
    public float[] layerCullDistance3;
    /// <summary>
    /// Stores the raw direction but pushes the normalized vector. The default (0.3, 0.8, -0.6) has
    /// length about 1.044 and is sent as about (0.287, 0.766, -0.575); a zero vector normalizes to
    /// zero.
    /// </summary>
    public Vector3 MainLightDir
    {
        set
        {
            gMainLightDir = value;
            Shader.SetGlobalVector("_GlobalMainLightDir", gMainLightDir.normalized);
        }
        get
        {
            return gMainLightDir;
        }
    }

    /// <summary>
    /// Pushes two globals. _GlobalMainLightColorLinear is always the gamma-to-linear conversion of
    /// colour times intensity. _GlobalMainLightColor is (colour times intensity) squared under
    /// OpenLinear and the plain product otherwise, so white at the default 1.4 sends 1.96 or 1.4
    /// per channel. Alpha goes through the same maths.
    /// </summary>
    public Color MainLightColor
    {
        set
        {
            gMainLightColor = value;
            Shader.SetGlobalVector("_GlobalMainLightColorLinear", GammaToLinearSpace(gMainLightColor * gMainLightIntensity));
            if (mOpenLinear)
            {
                Shader.SetGlobalVector("_GlobalMainLightColor", gMainLightColor * gMainLightColor * gMainLightIntensity * gMainLightIntensity);
            }
            else
            {
                Shader.SetGlobalVector("_GlobalMainLightColor", gMainLightColor * gMainLightIntensity);
            }
        }
        get
        {
            return gMainLightColor;
        }
    }

    /// <summary>
    /// Runs the same computation as MainLightColor when the intensity changes; both read
    /// mOpenLinear at call time.
    /// </summary>
    public float MainLightIntensity
    {
        set
        {
            gMainLightIntensity = value;
            Shader.SetGlobalVector("_GlobalMainLightColorLinear", GammaToLinearSpace(gMainLightColor * gMainLightIntensity));
            if (mOpenLinear)
            {
                Shader.SetGlobalVector("_GlobalMainLightColor", gMainLightColor * gMainLightColor * gMainLightIntensity * gMainLightIntensity);
            }
            else
            {
                Shader.SetGlobalVector("_GlobalMainLightColor", gMainLightColor * gMainLightIntensity);
            }
        }
        get
        {
            return gMainLightIntensity;
        }
    }
    /// <summary>
    /// Like the main light but with a single global: the squared product under OpenLinear and the
    /// plain product otherwise. White at the default intensity 3 sends 9 or 3 per channel.
    /// </summary>
    public Color SpecularLightColor
    {
        set
        {
            gSpecularLightColor = value;
            if (mOpenLinear)
            {
                Shader.SetGlobalVector("_GlobalSpecularLightColor", gSpecularLightColor * gSpecularLightColor * gSpecualrLightIntensity * gSpecualrLightIntensity);
            }
            else
            {
                Shader.SetGlobalVector("_GlobalSpecularLightColor", gSpecularLightColor * gSpecualrLightIntensity);
            }
        }
        get
        {
            return gSpecularLightColor;
        }
    }

    /// <summary>
    /// Shares its computation with SpecularLightColor; backed by gSpecualrLightIntensity as it is
    /// spelled.
    /// </summary>
    public float SpecularLightIntensity
    {
        set
        {
            gSpecualrLightIntensity = value;
            if (mOpenLinear)
            {
                Shader.SetGlobalVector("_GlobalSpecularLightColor", gSpecularLightColor * gSpecularLightColor * gSpecualrLightIntensity * gSpecualrLightIntensity);
            }
            else
            {
                Shader.SetGlobalVector("_GlobalSpecularLightColor", gSpecularLightColor * gSpecualrLightIntensity);
            }
        }
        get
        {
            return gSpecualrLightIntensity;
        }
    }

    /// <summary>
    /// Only the gamma-to-linear converted colour is pushed, with no intensity factor and no
    /// dependence on OpenLinear.
    /// </summary>
    public Color CameraLightColor
    {
        set
        {
            gCameraLightColor = value;
            Shader.SetGlobalColor("_GlobalCameraLightColorLinear", GammaToLinearSpace(gCameraLightColor));
        }
        get
        {
            return gCameraLightColor;
        }
    }

    /// <summary>
    /// Pushes colour times intensity with w included, because the colour is stored as a Vector4:
    /// (1, 1, 1, 1) at 0.5 sends (0.5, 0.5, 0.5, 0.5).
    /// </summary>
    public Color TimeLightColor
    {
        set
        {
            gTimeLightColor = value;
            Shader.SetGlobalVector("_GlobalTimeLightColor", gTimeLightColor * gTimeLightIntensity);
        }
        get
        {
            return gTimeLightColor;
        }
    }
    public float TimeLightIntensity
    {
        set
        {
            gTimeLightIntensity = value;
            Shader.SetGlobalVector("_GlobalTimeLightColor", gTimeLightColor * gTimeLightIntensity);
        }
        get
        {
            return gTimeLightIntensity;
        }
    }

    /// <summary>
    /// Model copy of the time light with its own global. AllSet overwrites its colour and intensity
    /// with the time light values before pushing, so at startup the two globals match.
    /// </summary>
    public Color ModelTimeLightColor
    {
        set
        {
            gModelTimeLightColor = value;
            Shader.SetGlobalVector("_GlobalModelTimeLightColor", gModelTimeLightColor * gModelTimeLightIntensity);
        }
        get
        {
            return gModelTimeLightColor;
        }
    }

    public float ModelTimeLightIntensity
    {
        set
        {
            gModelTimeLightIntensity = value;
            Shader.SetGlobalVector("_GlobalModelTimeLightColor", gModelTimeLightColor * gModelTimeLightIntensity);
        }
        get
        {
            return gModelTimeLightIntensity;
        }
    }

    [SerializeField]
    private bool mOpenFlow;

    /// <summary>
    /// Swaps the _FLOW_ON/_FLOW_OFF pair and, for either value, re-pushes every flow global from
    /// the stored fields, so assigning OpenFlow refreshes all flow settings at once. Awake sets it
    /// to false after Init, which starts with flow off but still sends the serialized flow values.
    /// </summary>
    public bool OpenFlow
    {
        set
        {
            mOpenFlow = value;
            if (mOpenFlow)
            {
                Shader.EnableKeyword("_FLOW_ON");
                Shader.DisableKeyword("_FLOW_OFF");
            }
            else
            {
                Shader.DisableKeyword("_FLOW_ON");
                Shader.EnableKeyword("_FLOW_OFF");
            }
            Shader.SetGlobalTexture("_GlobalFlowNormal", gFlowNormal);
            Shader.SetGlobalVector("_GlobalFlow1DirectAndSpeed", gFlow1DirectAndSpeed);
            Shader.SetGlobalVector("_GlobalFlow2DirectAndSpeed", gFlow2DirectAndSpeed);
            Shader.SetGlobalFloat("_GlobalFlowNormalStength", gFlowNormalStength);
            Shader.SetGlobalFloat("_GlobalFlowGloss", gFlowGloss);
            Shader.SetGlobalFloat("_GlobalFlowShininess", gFlowShininess);
        }
        get
        {
            return mOpenFlow;
        }
    }

    /// <summary>
    /// Each individual flow setter pushes only its own global, while OpenFlow pushes all six.
    /// </summary>
    public Texture2D FlowNormal
    {
        set
        {
            gFlowNormal = value;
            Shader.SetGlobalTexture("_GlobalFlowNormal", gFlowNormal);
        }
        get
        {
            return gFlowNormal;
        }
    }

    /// <summary>
    /// Pushed as one vector; this class doesn't split it into separate direction and speed parts.
    /// </summary>
    public Vector4 Flow1DirectAndSpeed
    {
        set
        {
            gFlow1DirectAndSpeed = value;
            Shader.SetGlobalVector("_GlobalFlow1DirectAndSpeed", gFlow1DirectAndSpeed);
        }
        get
        {
            return gFlow1DirectAndSpeed;
        }
    }

    public Vector4 Flow2DirectAndSpeed
    {
        set
        {
            gFlow2DirectAndSpeed = value;
            Shader.SetGlobalVector("_GlobalFlow2DirectAndSpeed", gFlow2DirectAndSpeed);
        }
        get
        {
            return gFlow2DirectAndSpeed;
        }
    }

    public float FlowNormalStength
    {
        set
        {
            gFlowNormalStength = value;
            Shader.SetGlobalFloat("_GlobalFlowNormalStength", gFlowNormalStength);
        }
        get
        {
            return gFlowNormalStength;
        }
    }

    public float FlowGloss
    {
        set
        {
            gFlowGloss = value;
            Shader.SetGlobalFloat("_GlobalFlowGloss", gFlowGloss);
        }
        get
        {
            return gFlowGloss;
        }
    }

    public float FlowShininess
    {
        set
        {
            gFlowShininess = value;
            Shader.SetGlobalFloat("_GlobalFlowShininess", gFlowShininess);
        }
        get
        {
            return gFlowShininess;
        }
    }

    /// <summary>
    /// gTerrainHeight isn't serialized and AllSet doesn't push it, so this global is written only
    /// through this setter.
    /// </summary>
    public float TerrainHeight
    {
        set
        {
            gTerrainHeight = value;
            Shader.SetGlobalFloat("_GlobalTerrainHeight", gTerrainHeight);
        }
        get
        {
            return gTerrainHeight;
        }
    }

    /// <summary>
    /// An equal colour skips the write, which is why AllSet pushes _SceneShadowColor directly at
    /// its end. gShadowColor isn't serialized, so each run starts from its field initializer.
    /// </summary>
    public Color ShadowColor
    {
        set
        {
            if (value != gShadowColor)
            {
                gShadowColor = value;
                Shader.SetGlobalColor("_SceneShadowColor", gShadowColor);
            }
        }
        get
        {
            return gShadowColor;
        }
    }

    [SerializeField]
    private Color mBakedShadowColor = Color.black;

    /// <summary>
    /// Pushes on every assignment with no change check; AllSet re-sends it at startup.
    /// </summary>
    public Color BakedShadowColor
    {
        set
        {
            mBakedShadowColor = value;
            Shader.SetGlobalColor("_QBakedShadowColor", mBakedShadowColor);
        }
        get
        {
            return mBakedShadowColor;
        }
    }

    /// <summary>
    /// Writes _Duration on the skybox's shared material rather than a global, so every renderer
    /// using that material sees the change, and in the editor the material asset itself is
    /// modified. Nothing is written while mSkyboxMat is null.
    /// </summary>
    public float SkyboxBlend
    {
        set
        {
            mSkyboxBlend = value;
            if (mSkyboxMat != null)
            {
                mSkyboxMat.SetFloat("_Duration", mSkyboxBlend);
            }
        }
        get
        {
            return mSkyboxBlend;
        }
    }

    /// <summary>
    /// Assigning null or an object without a MeshRenderer leaves the previously cached mSkyboxMat
    /// in place.
    /// </summary>
    public GameObject Skybox
    {
        set
        {
            mSkybox = value;
            if (mSkybox != null)
            {
                UnityEngine.Renderer mo = mSkybox.GetComponent<MeshRenderer>();
                if (mo != null)
                {
                    mSkyboxMat = mo.sharedMaterial;
                }
            }
        }
        get
        {
            return mSkybox;
        }
    }

    /// <summary>
    /// Cached skybox material; it isn't serialized, so Init rebuilds it from mSkybox.
    /// </summary>
    private Material mSkyboxMat;

    [SerializeField]
    public float mSkyboxBlend = 0;

    [SerializeField]
    public GameObject mSkyDynamic = null;

    [SerializeField]
    public SkyMgr mSkyMgr;

    [SerializeField]
    public GameObject mSkyStatic = null;

    /// <summary>
    /// Only stored; this class writes no global for it.
    /// </summary>
    public Color BackGroundColor
    {
        set
        {
            backgroundColor = value;
        }
        get
        {
            return backgroundColor;
        }
    }
    /// <summary>
    /// This and the scene colour and float setters that follow write their global only when the new
    /// value differs from the stored one, so re-assigning the current value never re-sends it.
    /// </summary>
    public Color EnvRimColor
    {
        set
        {
            if (value != envRimColor)
            {
                envRimColor = value;
                Shader.SetGlobalColor("_EnvRimColor", value);
            }
        }
        get
        {
            return envRimColor;
        }
    }
    public Color SceneHighLightColor
    {
        set
        {
            if (value != sceneHighLightColor)
            {
                sceneHighLightColor = value;
                Shader.SetGlobalColor("_O1SceneHighLightColor", value);
            }
        }
        get
        {
            return sceneHighLightColor;
        }
    }

    /// <summary>
    /// Float form of the same change check: exact inequality decides whether _O1SceneRampThreshold
    /// is sent.
    /// </summary>
    public float SceneRampThreshold
    {
        set
        {
            if (value != gSceneRampThreshold)
            {
                gSceneRampThreshold = value;
                Shader.SetGlobalFloat("_O1SceneRampThreshold", value);
            }
        }
        get
        {
            return gSceneRampThreshold;
        }
    }

    public float SceneRampSmooth
    {
        set
        {
            if (value != gSceneRampSmooth)
            {
                gSceneRampSmooth = value;
                Shader.SetGlobalFloat("_O1SceneRampSmooth", value);
            }
        }
        get
        {
            return gSceneRampSmooth;
        }
    }

    public float SceneOutline
    {
        set
        {
            if (value != gOutline)
            {
                gOutline = value;
                Shader.SetGlobalFloat("_SceneOutline", value);
            }
        }
        get
        {
            return gOutline;
        }
    }

    public Color SceneOutlineColor
    {
        set
        {
            if (value != gOutlineColor)
            {
                gOutlineColor = value;
                Shader.SetGlobalColor("_SceneOutlineColor", value);
            }
        }
        get
        {
            return gOutlineColor;
        }
    }

    public Color SceneShadowColor
    {
        set
        {
            if (value != sceneShadowColor)
            {
                sceneShadowColor = value;
                Shader.SetGlobalColor("_O1SceneShadowColor", value);
            }
        }
        get
        {
            return sceneShadowColor;
        }
    }
    public Color SceneAmbientColor
    {
        set
        {
            if (value != gSceneAmbientColor)
            {
                gSceneAmbientColor = value;
                Shader.SetGlobalColor("_O1SceneAmbientColor", value);
            }
        }
        get
        {
            return gSceneAmbientColor;
        }
    }

    /// <summary>
    /// No change check here; every assignment pushes _GlobalLightAmbientColor.
    /// </summary>
    public Color LightAmbientColor
    {
        set
        {
            glightAmbientColor = value;
            Shader.SetGlobalColor("_GlobalLightAmbientColor", glightAmbientColor);
        }
        get
        {
            return glightAmbientColor;
        }
    }
    /// <summary>
    /// Quality tiers whose integer values 0 to 3 index the per-level fog arrays, shaderLod and the
    /// four layer cull arrays, so their order has to stay in step with those tables.
    /// </summary>
    public enum ProfilerLevel
    {
        Low,
        Mid,
        High,
        Movie,
    }

    /// <summary>
    /// Overwritten in Init from HardWareLevel, so the serialized value doesn't survive startup.
    /// </summary>
    [SerializeField]
    private ProfilerLevel mLevel = ProfilerLevel.High;

    [SerializeField]
    private Color backgroundColor = new Color(0.3f, 0.3f, 0.3f, 1);

    [SerializeField]
    private Color envRimColor = Color.white;

    [SerializeField]
    private Color sceneHighLightColor = Color.white;

    [SerializeField]
    private Color sceneShadowColor = Color.black;

    [SerializeField]
    private Color gSceneAmbientColor = Color.black;

    [SerializeField]
    private float gOutline = 0.1f;

    [SerializeField]
    private Color gOutlineColor = Color.black;
    
    [SerializeField]
    private Color glightAmbientColor = new Color(0.3f, 0.3f, 0.3f, 1);

    /// <summary>
    /// Cleared by CloseHDRandLinear; nothing else in this class reads it.
    /// </summary>
    [SerializeField]
    public bool HDROpen;

    /// <summary>
    /// Returns true unconditionally.
    /// </summary>
    public bool ProjectNeedHDRandLinear()
    {
        return true;
    }

    /// <summary>
    /// Turns off HDR, bloom, colour grading and linear mode. The OpenLut and OpenLinear setters
    /// flip their keywords immediately, but light colours already pushed keep the encoding chosen
    /// when they were set until they are re-assigned.
    /// </summary>
    public void CloseHDRandLinear()
    {
        HDROpen = false;
        OpenLut = false;
        OpenLinear = false;
        openPPSBloom = false;
    }

    [SerializeField]
    private bool mOpenFog = true;

    [SerializeField]
    public bool openPPSBloom;
    [SerializeField]
    public float anamorphicRatio;

    /// <summary>
    /// Has to run before AllSet, because AllSet indexes the fog arrays. Each null or empty array
    /// becomes four zeros, but an array shorter than the level index is left as it is.
    /// </summary>
    private void Init()
    {
        if (fogStarts == null || fogStarts.Length == 0)
        {
            fogStarts = new float[4];
        }
        if (fogEnds == null || fogEnds.Length == 0)
        {
            fogEnds = new float[4];
        }
        if (fogHeights == null || fogHeights.Length == 0)
        {
            fogHeights = new float[4];
        }
        if (fogHeightWeights == null || fogHeightWeights.Length == 0)
        {
            fogHeightWeights = new float[4];
        }
        if (fogDistanceWeights == null || fogDistanceWeights.Length == 0)
        {
            fogDistanceWeights = new float[4];
        }

        // Replaces the field default of 10 so the shader timer starts from the time since startup.
        time = Time.realtimeSinceStartup;

        // Copies the shared static level into this instance so AllSet and SetLevel agree with
        // HardWareLevel.
        mLevel = (ProfilerLevel)HardWareLevel;
        AllSet();
        if (mSkybox != null)
        {
            UnityEngine.Renderer mo = mSkybox.GetComponent<MeshRenderer>();
            if (mo != null)
            {
                mSkyboxMat = mo.sharedMaterial;
            }
        }
    }

    /// <summary>
    /// Order matters: Init pushes every global first, then the instance is published, then OpenFlow
    /// = false switches the flow keywords off and sends the serialized flow values.
    /// </summary>
    private void Awake()
    {
        Init();
        _instance = this;
        OpenFlow = false;
    }

    private Color gShadowColor = new Color(0.6196f, 0.6196f, 0.6196f);

    [SerializeField]
    public float intensity = 1.0f;

    [SerializeField]
    public float threshold = 0.5f;

    [SerializeField]
    public float softKnee = 0.5f;

    [SerializeField]
    public float diffusion = 5.0f;

    [SerializeField]
    private bool mOpenLut = true;

    [SerializeField]
    private bool mOpenLinear = true;

    [SerializeField]
    private bool mOpenLightShaft = false;

    [SerializeField]
    private bool mOpenDynamicSky = false;

    [SerializeField]
    private bool mOpenSpecular = true;

    [SerializeField]
    public GameObject sceneSpecularLight;
    [SerializeField]
    public GameObject sceneSpecularLight2;
    [SerializeField]
    public GameObject mainLight;

    private float time = 10f;

    /// <summary>
    /// Re-pushes the whole state, mostly by assigning each property its own backing field so that
    /// setter's push logic runs. Fog values come from the per-level arrays at HardWareLevel, e.g.
    /// level 2 uses fogStarts[2], which overwrites gFogStart and the related fields.
    /// </summary>
    public void AllSet()
    {
        if (mOpenFog)
        {
            Shader.EnableKeyword("_QFOG");
        }
        else
        {
            Shader.DisableKeyword("_QFOG");
        }

        // Copies the time light into the model time light before the setters below push both.
        gModelTimeLightColor = gTimeLightColor;
        gModelTimeLightIntensity = gTimeLightIntensity;
        LightAmbientColor = glightAmbientColor;
        FogColor = gFogColor;
        // FogStart computes the reciprocal with the old end, and FogEnd right after recomputes it
        // with both new values.
        FogStart = fogStarts[HardWareLevel];
        FogEnd = fogEnds[HardWareLevel];
        FogHeight = fogHeights[HardWareLevel];
        FogHeightWeight = fogHeightWeights[HardWareLevel];
        FogDistanceWeight = fogDistanceWeights[HardWareLevel];
        SceneSpecularLightDir = gSceneSpecularLightDir;
        SceneSpecularLight2Dir = gSceneSpecularLightDir2;
        ModelAmbientColor = gModelAmbientColor;
        MainLightDir = gMainLightDir;
        MainLightColor = gMainLightColor;
        TimeLightColor = gTimeLightColor;
        ModelTimeLightColor = gModelTimeLightColor;
        // This setter and the change-checked ones skip unchanged values, so the block at the end
        // pushes their globals directly.
        ShadowColor = gShadowColor;
        SceneLightColorIntensity = gSceneLightColorIntensity;
        SpecularLightColor = gSpecularLightColor;
        BakedShadowColor = mBakedShadowColor;

        UpdateGradientAmbient();

        // mLowNoShow is hidden only at Low; mLowAndMiddleNoShow is hidden at Low and Mid and shown
        // at High and Movie. Either object may be null and is then skipped.
        if (mLowNoShow != null)
        {
            if (mLevel == ProfilerLevel.Low)
            {
                mLowNoShow.SetActive(false);
            }
            else
            {
                mLowNoShow.SetActive(true);
            }
        }
        if (mLowAndMiddleNoShow != null)
        {
            if (mLevel == ProfilerLevel.Low || mLevel == ProfilerLevel.Mid)
            {
                mLowAndMiddleNoShow.SetActive(false);
            }
            else
            {
                mLowAndMiddleNoShow.SetActive(true);
            }
        }

        // Raw fog height, sent alongside the reciprocal that FogHeight pushes.
        Shader.SetGlobalFloat("_GlobalFogHeight", gFogHeight);
        Shader.SetGlobalVector("_GlobalSceneSpecularLight", new Vector4(gSceneSpecularLightDir.x, gSceneSpecularLightDir.y, gSceneSpecularLightDir.z, gSceneSpecularLightIntensity));
        Shader.SetGlobalVector("_GlobalSceneSpecularLight2", new Vector4(gSceneSpecularLightDir2.x, gSceneSpecularLightDir2.y, gSceneSpecularLightDir2.z, gSceneSpecularLight2Intensity));
        Shader.SetGlobalFloat("_GlobalSHWeight", gSHWeight);

        // gCameraLightDir has no setter, so this line is its only push.
        Shader.SetGlobalVector("_GlobalCameraLightDir", gCameraLightDir);
        Shader.SetGlobalColor("_GlobalCameraLightColorLinear", GammaToLinearSpace(gCameraLightColor));
        // Direct pushes for the change-checked properties, whose setters would skip if assigned
        // their own current value.
        Shader.SetGlobalColor("_EnvRimColor", EnvRimColor);
        Shader.SetGlobalFloat("_O1SceneRampThreshold", SceneRampThreshold);
        Shader.SetGlobalFloat("_O1SceneRampSmooth",SceneRampSmooth);
        Shader.SetGlobalFloat("_SceneOutline", SceneOutline);
        Shader.SetGlobalColor("_SceneOutlineColor", SceneOutlineColor);
        Shader.SetGlobalColor("_O1SceneHighLightColor", sceneHighLightColor);
        Shader.SetGlobalColor("_O1SceneShadowColor", SceneShadowColor);
        Shader.SetGlobalColor("_O1SceneAmbientColor", gSceneAmbientColor);
        Shader.SetGlobalColor("_SceneShadowColor", gShadowColor);
    }

    /// <summary>
    /// Casts without a range check; any int outside 0 to 3 falls to the default branch, so 7
    /// returns the Low array.
    /// </summary>
    public float[] GetLayerCullDistanceByLevel(int level)
    {
        return GetLayerCullDistanceByLevel((ProfilerLevel)level);
    }

    /// <summary>
    /// Returns the stored array reference, so editing the result edits the per-level data; the
    /// result is null if that level's array was never assigned.
    /// </summary>
    public float[] GetLayerCullDistanceByLevel(ProfilerLevel level)
    {
        switch (level)
        {
            case ProfilerLevel.Low:
                return layerCullDistance0;
            case ProfilerLevel.Mid:
                return layerCullDistance1;
            case ProfilerLevel.High:
                return layerCullDistance2;
            case ProfilerLevel.Movie:
                return layerCullDistance3;
            default:
                return layerCullDistance0;
        }
    }

    [SerializeField]
    private float mCubemapIntensity = 1;

    /// <summary>
    /// mCubemapIntensity is not pushed by AllSet, so _GlobalModelCubemapIntensity is set only
    /// through this setter.
    /// </summary>
    public float cubemapIntensity
    {
        set
        {
            mCubemapIntensity = value;
            Shader.SetGlobalFloat("_GlobalModelCubemapIntensity", mCubemapIntensity);
        }
        get
        {
            return mCubemapIntensity;
        }
    }

    [SerializeField]
    private UnityEngine.Cubemap mCubemap = null;
    /// <summary>
    /// Stores the caller's array reference without copying it; a level outside the four named
    /// values changes nothing.
    /// </summary>
    public void SetLayerCullDistanceByLevel(ProfilerLevel level, float[] layerCullDistance)
    {
        switch (level)
        {
            case ProfilerLevel.Low:
                layerCullDistance0 = layerCullDistance;
                break;
            case ProfilerLevel.Mid:
                layerCullDistance1 = layerCullDistance;
                break;
            case ProfilerLevel.High:
                layerCullDistance2 = layerCullDistance;
                break;
            case ProfilerLevel.Movie:
                layerCullDistance3 = layerCullDistance;
                break;
        }
    }

    /// <summary>
    /// Maximum shader LOD per level index: Low 200, Mid 300, High 400, Movie 500. SetLevel indexes
    /// it directly, so a level outside 0 to 3 throws IndexOutOfRangeException.
    /// </summary>
    public static int[] shaderLod = { 200, 300, 400, 500};
    /// <summary>
    /// Applies mLevel: passes the index to QLightManager.SetLevel, swaps in that level's fog
    /// values, caps Shader.globalMaximumLOD and toggles the level-gated objects. It doesn't update
    /// HardWareLevel, so go through Level when the static value must follow.
    /// </summary>
    public void SetLevel()
    {
        int level = (int)mLevel;
        QLightManager.SetLevel(level);
        // FogStart comes before FogEnd because the reciprocal range is correct only after FogEnd
        // runs.
        FogStart = fogStarts[level];
        FogEnd = fogEnds[level];
        FogHeight = fogHeights[level];
        FogHeightWeight = fogHeightWeights[level];
        FogDistanceWeight = fogDistanceWeights[level];

        // Mid, for example, sets the cap to 300, and shader subshaders with a LOD above the cap
        // are skipped.
        Shader.globalMaximumLOD = shaderLod[level];
        if (mLowNoShow != null)
        {
            if (mLevel == ProfilerLevel.Low)
            {
                mLowNoShow.SetActive(false);
            }
            else
            {
                mLowNoShow.SetActive(true);
            }
        }
        if (mLowAndMiddleNoShow != null)
        {
            if (mLevel == ProfilerLevel.Low || mLevel == ProfilerLevel.Mid)
            {
                mLowAndMiddleNoShow.SetActive(false);
            }
            else
            {
                mLowAndMiddleNoShow.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Updates this instance and the static HardWareLevel together before applying, so later Init
    /// or AllSet calls on any instance use the same level.
    /// </summary>
    public ProfilerLevel Level
    {
        set
        {
            mLevel = value;
            HardWareLevel = (int)value;
            SetLevel();
        }
        get
        {
            return mLevel;
        }
    }

    /// <summary>
    /// mCubemap isn't pushed by AllSet, so _GlobalModelCubemap is set only when this property is
    /// assigned.
    /// </summary>
    public UnityEngine.Cubemap cubemap
    {
        set
        {
            mCubemap = value;
            SetGlobalCubeMap(mCubemap);
        }
        get
        {
            return mCubemap;
        }
    }

    /// <summary>
    /// Keeps _GlobalTime within about 0 to 1000: each frame adds deltaTime, and once the total
    /// passes 1000 it subtracts 1000, so 1000.02 becomes 0.02. Because of ExecuteInEditMode, this
    /// also runs in the editor.
    /// </summary>
    private void Update()
    {
        time += Time.deltaTime;
        time = time > 1000 ? time - 1000 : time;
        Shader.SetGlobalFloat("_GlobalTime", time);
    }

    //将一个颜色从伽马空间转换成线性空间
    public Color GammaToLinearSpace(Color color)
    {
        // Cubic polynomial applied to r, g and b, with alpha untouched. For 0.5:
        // 0.5*0.305306+0.682171 = 0.834824, times 0.5 plus 0.012523 = 0.429935, times 0.5 ≈ 0.215,
        // while 1.0 maps to about 1.0. Color is a struct, so the caller's value isn't changed.
        color.r = color.r * (color.r * (color.r * 0.305306011f + 0.682171112f) + 0.012522878f);
        color.g = color.g * (color.g * (color.g * 0.305306011f + 0.682171112f) + 0.012522878f);
        color.b = color.b * (color.b * (color.b * 0.305306011f + 0.682171112f) + 0.012522878f);
        return color;
    }

    //设置全局环境反射Cubemap
    public void SetGlobalCubeMap(Cubemap cubemap)
    {
        // Called by the cubemap setter; calling it directly sets the global without updating
        // mCubemap.
        Shader.SetGlobalTexture("_GlobalModelCubemap", cubemap);
    }

    /// <summary>
    /// Static, so it needs no instance. It feeds fixed gradient colours to LightProbeUtility and
    /// discards the seven out vectors, then writes fixed values into globals that AllSet also
    /// manages, overwriting whatever an instance pushed last.
    /// </summary>
    public static void InitEditorEnv()
    {
        Color topColor = new Color(0.1f, 0.1f, 0.1f, 1f);
        Color middleColor = Color.black;
        Color bottomColor = Color.black;
        Vector4 unused;
        LightProbeUtility.SetGradientAmbientSHCoefficients(topColor, middleColor, bottomColor, 0.2f, 0.2f, 0.2f,
            out unused, out unused, out unused, out unused, out unused, out unused, out unused);
        Shader.SetGlobalColor("_GlobalLightAmbientColor", Color.gray);
        Shader.SetGlobalColor("_GlobalFogColor", Color.black);
        Shader.SetGlobalVector("_GlobalSceneSpecularLight", Vector4.one);
        Shader.SetGlobalVector("_GlobalSceneSpecularLight2", Vector4.one);
        Shader.SetGlobalColor("_GlobalModelAmbientColor", Color.gray);
        // Sent without normalization, unlike the MainLightDir setter.
        Shader.SetGlobalVector("_GlobalMainLightDir", new Vector3(1, 1, 1));
        Shader.SetGlobalVector("_GlobalMainLightColorLinear", Color.white);
        Shader.SetGlobalVector("_GlobalMainLightColor", new Color(0.01f, 0.01f, 0.01f, 1f));
        Shader.SetGlobalColor("_GlobalCameraLightColorLinear", new Color(0.5f, 0.5f, 0.5f, 1f));
        Shader.SetGlobalVector("_GlobalTimeLightColor", Color.white);
        Shader.SetGlobalVector("_GlobalModelTimeLightColor", Color.white);
        Shader.SetGlobalColor("_SceneShadowColor", Color.black);
        Shader.SetGlobalFloat("_SceneLightColorIntensity", 1f);
        Shader.SetGlobalVector("_GlobalSpecularLightColor", Color.gray);
        Shader.SetGlobalColor("_QBakedShadowColor", Color.black);
    }

    /// <summary>
    /// Stored as a Vector4, so multiplying by the intensity scales w as well.
    /// </summary>
    [SerializeField]
    private UnityEngine.Vector4 gTimeLightColor = UnityEngine.Vector4.one;
    [SerializeField]
    private float gTimeLightIntensity = 1;

    [SerializeField]
    private UnityEngine.Vector4 gModelTimeLightColor = UnityEngine.Vector4.one;
    [SerializeField]
    private float gModelTimeLightIntensity = 1;
    
    [SerializeField]
    private Color gModelAmbientColor = new Color(0.3f, 0.3f, 0.3f, 1);
    [SerializeField]
    private float gModelAmbientIntensity = 1;

    [SerializeField]
    private Color gModelSkyColor = Color.blue;

    [SerializeField]
    private Color gModelEquatorColor = Color.white;

    [SerializeField]
    private Color gModelGroundColor = Color.red;

    [SerializeField]
    private float gModelSkyColorIntensity = 1;

    [SerializeField]
    private float gModelEquatorColorIntensity = 1;

    [SerializeField]
    private float gModelGroundColorIntensity = 1;
    /// <summary>
    /// 场景中雾的颜色
    /// </summary>
    [SerializeField]
    private Color gFogColor = Color.white;

    /// <summary>
    /// Startup values are replaced by AllSet with the per-level array entries at HardWareLevel.
    /// </summary>
    [SerializeField]
    private float gFogStart = 30;
    [SerializeField]
    private float gFogEnd = 250;
    [SerializeField]
    private float gFogHeight = 100;

    [SerializeField]
    private float gFogHeighWeight = 0.5f;

    [SerializeField]
    private float gFogDistanceWeight = 0.5f;

    /// <summary>
    /// The direction that both SceneSpecularLight setters and AllSet place in the xyz of
    /// _GlobalSceneSpecularLight.
    /// </summary>
    [SerializeField]
    private UnityEngine.Vector3 gSceneSpecularLightDir = new UnityEngine.Vector3(0.3f, 0.8f, -0.6f);
    [SerializeField]
    private float gSceneSpecularLightIntensity = 1f;

    /// <summary>
    /// 场景高光2
    /// </summary>
    [SerializeField]
    private UnityEngine.Vector3 gSceneSpecularLightDir2 = new UnityEngine.Vector3(0.5f, 0.5f, -0.5f);
    [SerializeField]
    private float gSceneSpecularLight2Intensity = 0.5f;

    [SerializeField]
    private float gSceneLightColorIntensity = 1;

    /// <summary>
    /// Kept raw; the MainLightDir setter normalizes only the pushed copy.
    /// </summary>
    [SerializeField]
    private UnityEngine.Vector3 gMainLightDir = new UnityEngine.Vector3(0.3f, 0.8f, -0.6f);

    [SerializeField]
    private UnityEngine.Color gMainLightColor = new UnityEngine.Color(1, 1, 1, 1);

    [SerializeField]
    private float gMainLightIntensity = 1.4f;

    [SerializeField]
    private UnityEngine.Color gSpecularLightColor = new UnityEngine.Color(1, 1, 1, 1);

    [SerializeField]
    private float gSpecualrLightIntensity = 3;

    [SerializeField]
    private UnityEngine.Vector3 gCameraLightDir = new UnityEngine.Vector3(0.3f, 0.8f, -0.6f);

    [SerializeField]
    private UnityEngine.Color gCameraLightColor = new UnityEngine.Color(0.3f, 0.3f, 0.3f, 1);

    private UnityEngine.Color gCameraLightColorLow = new UnityEngine.Color(0.3f, 0.3f, 0.3f, 1);

    [SerializeField]
    private Texture2D gFlowNormal;

    [SerializeField]
    private Vector4 gFlow1DirectAndSpeed;

    [SerializeField]
    private Vector4 gFlow2DirectAndSpeed;

    [SerializeField]
    private float gFlowNormalStength;

    [SerializeField]
    private float gFlowGloss;

    [SerializeField]
    private float gFlowShininess;

    /// <summary>
    /// Not serialized, so each run starts at 0 until TerrainHeight is assigned.
    /// </summary>
    private float gTerrainHeight;

    /// <summary>
    /// Shown or hidden by level in AllSet and SetLevel; either one may be left null.
    /// </summary>
    [SerializeField]
    public GameObject mLowAndMiddleNoShow;

    [SerializeField]
    public GameObject mLowNoShow;
}
