/*
 * Groups the sky rendering settings into serializable parameter blocks and bundles them into one
 * ScriptableObject asset. That asset holds cloud lighting, cloud shape and motion, light-shaft
 * settings, and further sky and time blocks. CloudParam and LightShaftParam are plain data with
 * inspector attributes and no behaviour. SkyParamCollection owns one instance of each block.
 * Nothing here reads the values, so how each one is applied is decided by the code that consumes
 * the asset.
 */
using SKYPARAMSCOLLECTION;
using UnityEngine;

namespace SKYPARAMSCOLLECTION
{
    /// <summary>
    /// Marked Serializable so Unity stores it inline inside the owning asset and draws its fields
    /// in the inspector.
    /// </summary>
    [System.Serializable]
    public class CloudParam
    {


        [Header("Clouds Lighting")] [Tooltip("Sun highlight in near of sun.")]
        public float AlphaSaturation = 2f;
        public float AlphaEPower = 1f;
        public float Attenuation = .6f;
        public float stepSize = 0.004f;
        public float BeepPower = 1f;
        public float NoiseSpeed = 0.01f;
        public float NoiseWeight = 0.1f;
        public float NoiseTilling = 10f;

        /// <summary>
        /// The Range attribute limits only the inspector slider to 0.01–1; a value assigned from
        /// script is not clamped.
        /// </summary>
        [Range(0.01f, 1)] public float hgPhase = 0.5f;
        public float HaloIntensity = 5f;
        public float HgIntensity = 2f;
        public float MinHg = 0.73f;

        public float SunColorIntensity = 4f;
        public float SkyColorIntensity = 1.5f;
        public Texture2D NoiseTex;
        public int skyRTDownScale = 2;

        public Texture customWeatherMap;

        /// <summary>
        /// The inspector limits this to -2000 to 2000, and it starts at 0.
        /// </summary>
        [Tooltip("Change Clouds Height.")]
        [Range(-2000, 2000)]
        public float cloudsHeightMod;


        public float skyboxScale = 1000;
        [Tooltip("Clouds start height.")]
        public float bottomCloudHeight = 3000f;
        [Tooltip("Clouds end height.")]
        public float topCloudHeight = 7000;
        /// <summary>
        /// The inspector range is 10000–486000, and the default of 113081 lies inside it.
        /// </summary>
        [Range(10000, 486000)]
        [Tooltip("Clouds world scale. This settings will influece rendering of clouds at horizon.")]
        public float cloudsWorldScale = 113081f;
        [Tooltip("Global clouds wind direction X axes.")]
        public float cloudsWindDirectionX = 1;
        /// <summary>
        /// Only the Y component has a -1 to 1 inspector range; the X component has none.
        /// </summary>
        [Range(-1, 1)]
        [Tooltip("Global clouds wind direction Y axes.")]
        public float cloudsWindDirectionY = 1;

        [Header("Clouds Wind Animation")]
        public bool useWindZoneDirection = false;

    }

    [System.Serializable]
    public class LightShaftParam
    {


        [Header("Intensity Settings")] [Tooltip("Color gradient for lightshafts based on sun position.")]
        public Gradient lightShaftsColorSun;
        [Tooltip("Color gradient for lightshafts based on moon position.")]
        public Gradient lightShaftsColorMoon;
        [Tooltip("Treshhold gradient for lightshafts based on sun position. This will influence lightshafts intensity!")]
        public Gradient thresholdColorSun;
        [Tooltip("Treshhold gradient for lightshafts based on moon position. This will influence lightshafts intensity!")]
        public Gradient thresholdColorMoon;

        [Header("Quality Settings")] [Tooltip("Lightshafts resolution quality setting.")]
        public SunShaftsResolution resolution = SunShaftsResolution.Normal;
        [Tooltip("Lightshafts blur mode.")]
        public ShaftsScreenBlendMode screenBlendMode;

        [Tooltip("Use cameras depth to hide lightshafts?")]
        public bool useDepthTexture = true;

        [Tooltip("Radius of blurring applied.")]
        public float blurRadius = 6;
        [Tooltip("Global Lightshafts intensity.")]
        public float intensity = .6f;
        [Tooltip("Lightshafts maximum radius.")]
        public float maxRadius = 10;

        /// <summary>
        /// These enums are nested inside LightShaftParam, so other code refers to them as
        /// LightShaftParam.SunShaftsResolution and LightShaftParam.ShaftsScreenBlendMode.
        /// </summary>
        public enum SunShaftsResolution
        {
            Low, Normal, High
        }
        public enum ShaftsScreenBlendMode
        {
            Screen, Add
        }
    }


    /// <summary>
    /// Each block is created by its field initializer, so a newly created asset never holds null
    /// blocks, and the inspector edits them in place.
    /// </summary>
    public class SkyParamCollection : ScriptableObject
    {
        public SkyParam skyParam = new SkyParam();
        public CloudParam cloudParam = new CloudParam();
        public LightShaftParam lightShaftParam = new LightShaftParam();
        public TimeParam timeParam = new TimeParam();

    }
}
