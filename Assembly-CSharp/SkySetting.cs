/*
 * Inspector-tuned inputs for the sky: gradients and curves that SkyCtrl samples by solar time,
 * lunar time or hour, plus plain colours and factors it turns into shader values. Nothing here
 * computes anything; every effect depends on how SkyCtrl reads these fields.
 */
using System;
using UnityEngine;

[SerializeField]
public class SkySetting : MonoBehaviour 
{
    public Gradient ambientSkyColor;
    /// <summary>
    /// Multiplies ambientSkyColor, and both are keyed by solar time.
    /// </summary>
    public AnimationCurve ambientIntensity;
    public Gradient LightColor;
    public AnimationCurve directLightSunIntensity;
    /// <summary>
    /// Only used at night and keyed by lunar time; the sun curve is used by day.
    /// </summary>
    public AnimationCurve directLightMoonIntensity;
    /// <summary>
    /// Both curves are sampled with the hour from 0 to 24, so their keys are in hours.
    /// </summary>
    public AnimationCurve ExposureCurve;
    public AnimationCurve RayleighScatteringCurve;
    [Tooltip("It is a moon texture")]
    public Texture2D moonTex;
    [Range(-90, 90)]
    public float MoonPositionOffset;
    /// <summary>
    /// SkyCtrl checks its own LinearSpace field, not this one.
    /// </summary>
    public bool LinearSpace = false;
    [Tooltip("Toggle it if the Main Camera is using HDR mode and Tonemapping image effect.")]
    public bool SkyboxHDR = false;
    public float MieScattering = 1f;
    [Range(0f, 0.9995f)]
    [Tooltip("The anisotropy factor controls the sun's appearance in the sky.The closer this value gets to 1.0, the sharper and smaller the sun spot will be. Higher values cause more fuzzy and bigger sun spots.")]
    public float SunAnisotropyFactor = 0.76f;
    [Range(0.001f, 10f)]
    [Tooltip("Size of the sun spot in the sky")]
    public float SunSize = 1f;
    [Tooltip("It is visible spectrum light waves. Tweaking these values will shift the colors of the resulting gradients and produce different kinds of atmospheres.")]
    public Vector3 Wavelengths = new Vector3(680.0f, 550.0f, 440.0f);
    [Tooltip("It is wavelength dependent. Tweaking these values will shift the colors of sky color.")]
    public Color SkyTint = new Color(0.5f, 0.5f, 0.5f, 1f);
    [Tooltip("It is the bottom half color of the skybox")]
    public Color GroundColor = new Color(0.369f, 0.349f, 0.341f, 1f);

    [Space(10)]
    public NightModes NightSky = NightModes.Static;

    [Tooltip("The zenith color of the night sky gradient. (Top of the night sky)")]
    public Gradient NightZenithColor = new Gradient
    {
        colorKeys = new GradientColorKey[]
		{
            new GradientColorKey(new Color32(50, 71, 99, 255), 0.225f),
            new GradientColorKey(new Color32(74, 107, 148, 255), 0.25f),
            new GradientColorKey(new Color32(74, 107, 148, 255), 0.75f),
            new GradientColorKey(new Color32(50, 71, 99, 255), 0.775f)
		},
        alphaKeys = new GradientAlphaKey[]
		{
			new GradientAlphaKey(1f, 0f),
			new GradientAlphaKey(1f, 1f)
		},
    };
    [Tooltip("The horizon color of the night sky gradient.")]
    public Color NightHorizonColor = new Color(0.43f, 0.47f, 0.5f, 1f);

    [Range(0f, 5f)]
    [Tooltip("This controls the intensity of the Stars field in night sky.")]
    public float StarIntensity = 1f;

    [Range(0f, 2f)]
    [Tooltip("This controls the intensity of the Outer Space Cubemap in night sky.")]
    public float OuterSpaceIntensity = 0.25f;

    [Tooltip("The color of the moon's inner corona. This Alpha value controls the size and blurriness corona.")]
    public Color MoonInnerCorona = new Color(1f, 1f, 1f, 0.5f);
    [Tooltip("The color of the moon's outer corona. This Alpha value controls the size and blurriness corona.")]
    public Color MoonOuterCorona = new Color(0.25f, 0.39f, 0.5f, 0.5f);

    [Range(0f, 1f)]
    [Tooltip("This controls the moon texture size in the night sky.")]
    public float MoonSize = 0.15f;

    /// <summary>
    /// Numbering starts at 1; only Rotation is tested by SkyCtrl, so Off and Static act the same
    /// there.
    /// </summary>
    public enum NightModes { Off = 1, Static = 2, Rotation = 3 };
}
