/*
 * Data-only component that stores inspector-set light-shaft options: blend mode, colour and
 * threshold gradients for sun and moon, resolution, depth use, blur radius, intensity and maximum
 * radius. It has no logic of its own, so any effect comes from other code reading these public
 * fields.
 */
using UnityEngine;
using System;
/// <summary>
/// Configures Sun shaft scattering.
/// </summary>
[System.Serializable]
public class MyLightShaftsSettings : MonoBehaviour
{
	[Tooltip("Lightshafts blur mode.")]
	public ShaftsScreenBlendMode screenBlendMode;
	/// <summary>
	/// There are separate sun and moon gradients for both colour and threshold, so shafts can be
	/// tuned apart for day and night light sources.
	/// </summary>
	[Header("Intensity Settings")]
	[Tooltip("Color gradient for lightshafts based on sun position.")]
	public Gradient lightShaftsColorSun;
	[Tooltip("Color gradient for lightshafts based on moon position.")]
	public Gradient lightShaftsColorMoon;
	[Tooltip("Treshhold gradient for lightshafts based on sun position. This will influence lightshafts intensity!")]
	public Gradient thresholdColorSun;
	[Tooltip("Treshhold gradient for lightshafts based on moon position. This will influence lightshafts intensity!")]
	public Gradient thresholdColorMoon;
	
	[Header("Quality Settings")]
	[Tooltip("Lightshafts resolution quality setting.")]
	public SunShaftsResolution resolution = SunShaftsResolution.Normal;
	[Tooltip("Use cameras depth to hide lightshafts?")]
	public bool useDepthTexture = true;
	[Tooltip("Radius of blurring applied.")]
	public float blurRadius = 6.0f;
	[Tooltip("Global Lightshafts intensity.")]
	public float intensity = 0.6f;
	[Tooltip("Lightshafts maximum radius.")]
	public float maxRadius = 10.0f;

	/// <summary>
	/// Values are fixed explicitly, so reordering the members keeps their stored numbers.
	/// </summary>
	public enum ShaftsScreenBlendMode
	{
		Screen = 0,
		Add = 1,
	}

	/// <summary>
	/// Low, Normal and High are stored as 0, 1 and 2; the field defaults to Normal.
	/// </summary>
	public enum SunShaftsResolution
	{
		Low = 0,
		Normal = 1,
		High = 2,
	}	
}
