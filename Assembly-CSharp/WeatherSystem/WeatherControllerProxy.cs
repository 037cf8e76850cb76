/*
 * Holds weather presets for rain, splashes, snow and lightning in serializable config objects and
 * pushes them into the WeatherController singleton. Each Load...Preset method builds a config from
 * fixed values and stores it on the proxy. The matching Apply...Config method forwards that stored
 * config to the controller only when the controller exists and the effect tests true. So a preset
 * must be loaded before Apply does anything, and Start must have run first. Start checks the
 * loaded assemblies to decide whether lightning tests go through a Lua string run by LuaScriptMgr
 * or straight to the controller.
 */
using System;
using System.Text;
using System.Reflection;
using UnityEngine;

namespace WeatherSystem
{
	/// <summary>
	/// A MonoBehaviour, so Unity calls Start and OnApplicationQuit on the scene object it is
	/// attached to.
	/// </summary>
	public class WeatherControllerProxy : MonoBehaviour
	{
		/// <summary>
		/// One tween segment, which drives a value from `from` to `to` over `duration` with the
		/// given easing. It is serializable so Unity can show and store it in the inspector.
		/// </summary>
		[Serializable]
		public class TweenData
		{
			/// <summary>
			/// The parameterless form leaves a zero-length segment from 0 to 0 with linear easing.
			/// </summary>
			public TweenData()
			{
				this.duration = 0f;
				this.from = 0f;
				this.to = 0f;
				this.type = TweenType.Linear;
			}

			public TweenData(float from, float to, float duration, TweenType type)
			{
				this.from = from;
				this.to = to;
				this.duration = duration;
				this.type = type;
			}

			public float from;

			public float to;

			public float duration;

			public TweenType type;
		}

		/// <summary>
		/// Adds a delay that only the Lua strike path forwards; the direct BeginLightning call in
		/// BeginStrikeTest does not receive it.
		/// </summary>
		[Serializable]
		public class StrikeTweenData : WeatherControllerProxy.TweenData
		{
			public StrikeTweenData()
			{
				this.delay = 0f;
			}

			public StrikeTweenData(float from, float to, float duration, TweenType type, float delay) : base(from, to, duration, type)
			{
				this.delay = delay;
			}

			/// <summary>
			/// Returns a separate instance, so later edits to the proxy's strikeTweenData do not
			/// alter the copies already placed in lightningConfig, and the reverse.
			/// </summary>
			public WeatherControllerProxy.StrikeTweenData Clone()
			{
				return new WeatherControllerProxy.StrikeTweenData(this.from, this.to, this.duration, this.type, this.delay);
			}

			public float delay;
		}

		[Serializable]
		public class FlashTweenData : WeatherControllerProxy.TweenData
		{
			public FlashTweenData(float from, float to, float duration, TweenType type) : base(from, to, duration, type)
			{
			}

			/// <summary>
			/// Same role as StrikeTweenData.Clone: a separate copy for
			/// lightningConfig.flashTweenData.
			/// </summary>
			public WeatherControllerProxy.FlashTweenData Clone()
			{
				return new WeatherControllerProxy.FlashTweenData(this.from, this.to, this.duration, this.type);
			}
		}

		/// <summary>
		/// ApplyRainConfig splits these values across three destinations. The fields up to
		/// movingThreshhold go to ConfigRainEffect, centerMax through splashColorTint go to
		/// ConfigRainSplashesEffect, and the eight mask vectors are written into character
		/// materials.
		/// </summary>
		[Serializable]
		public class RainConfig
		{
			public Color rainColor;

			public float rainSpeed;

			public float rainDirX;

			public float rainDirZ;

			/// <summary>
			/// Layers 1 to 4 each carry the same seven values and are passed to the controller in
			/// this exact order. A new field must be added at the matching argument position.
			/// </summary>
			public float layer1SpeedX;

			public float layer1SpeedY;

			public float layer1TilingU;

			public float layer1TilingV;

			public float layer1Brightness;

			public float layer1CoveredDistance;

			public float layer1CutOff;

			public float layer2SpeedX;

			public float layer2SpeedY;

			public float layer2TilingU;

			public float layer2TilingV;

			public float layer2Brightness;

			public float layer2CoveredDistance;

			public float layer2CutOff;

			public float layer3SpeedX;

			public float layer3SpeedY;

			public float layer3TilingU;

			public float layer3TilingV;

			public float layer3Brightness;

			public float layer3CoveredDistance;

			public float layer3CutOff;

			public float layer4SpeedX;

			public float layer4SpeedY;

			public float layer4TilingU;

			public float layer4TilingV;

			public float layer4Brightness;

			public float layer4CoveredDistance;

			public float layer4CutOff;

			public float movingThreshhold;

			public int centerMax;

			public int surroundingMax;

			public float areaSideLen;

			public float splashSize;

			public float splashLifeTime;

			public Vector4 splashColorTint;

			/// <summary>
			/// Each coefficient/constant pair goes to one material prefix: b to "zjb", f to "zjf",
			/// tf to "zjtf", s to "zjs". Both presets use a coefficient of one and a constant of
			/// zero.
			/// </summary>
			public Vector4 b_MaskCoefficient;

			public Vector4 b_MaskConsttant;

			public Vector4 f_MaskCoefficient;

			public Vector4 f_MaskConsttant;

			public Vector4 tf_MaskCoefficient;

			public Vector4 tf_MaskConsttant;

			public Vector4 s_MaskCoefficient;

			public Vector4 s_MaskConsttant;
		}

		/// <summary>
		/// Only the fields from maxReserve through segmentWidth reach ConfigLightningEffect. The
		/// tween arrays and center are read by the Begin...Test methods, while interval and error
		/// are set by the preset but not passed by ApplyLightningConfig.
		/// </summary>
		[Serializable]
		public class LightningConfig
		{
			public int maxReserve;

			public int maxNumOfLightning;

			public int frame;

			/// <summary>
			/// polarAngle and randomRotation are passed to the controller as stored, with no
			/// Deg2Rad conversion, unlike the snow angles.
			/// </summary>
			public float polarAngle;

			public float minPolarRadius;

			public float maxPolarRadius;

			public float minForkScale;

			public float maxForkScale;

			public float startHeightUpper;

			public float startHeightLower;

			public float endHeightUpper;

			public float endHeightLower;

			public int minJitterIntensity;

			public int maxJitterIntensity;

			public int minForkDensity;

			public int maxForkDensity;

			public Color outsideColor;

			public Color insideColor;

			public float randomMidOffsetRadius;

			public float randomRotation;

			public float widthAttenuation;

			public float segmentWidth;

			public WeatherControllerProxy.FlashTweenData[] flashTweenData;

			public WeatherControllerProxy.StrikeTweenData[] strikeTweenData;

			public Vector2 center;

			public float interval;

			public float error;
		}

		/// <summary>
		/// The four phi/theta angle fields are stored in degrees; ApplySnowConfig converts them to
		/// radians.
		/// </summary>
		[Serializable]
		public class SnowConfig
		{
			public float coldDomeRadius;

			public float layer0Strength;

			public float layer1Strength;

			public float layer0TilingU;

			public float layer0TilingV;

			public float layer0ScrollingU;

			public float layer0ScrollingV;

			public float layer1TilingU;

			public float layer1TilingV;

			public float layer1ScrollingU;

			public float layer1ScrollingV;

			public Vector4 coldDomeEffectColor;

			public Vector4 stretchTint;

			public float fixStretchLifetime;

			public int fixStretchMax;

			public float fixStretchHeight;

			public Vector3 fixStretchEmitterScale;

			public Vector3 fixStretchMinSpeed;

			public Vector3 fixStretchMaxSpeed;

			public float tanStretchLifetime;

			public int tanStretchMax;

			public Vector3 tanStretchEmitterScale;

			public Vector3 tanStretchMinSpeed;

			public Vector3 tanStretchMaxSpeed;

			public float tanStretchRadius;

			public int tanStretchDistance;

			public float tanStretchPhi;

			public float tanStretchTheta;

			public Vector4 pieceTint;

			public float pieceLifetime;

			public int pieceMax;

			public Vector3 pieceEmitterScale;

			public float pieceMinSpeed;

			public float pieceMaxSpeed;

			public float pieceRadius;

			public int pieceDistance;

			public float pieceDirectionPhi;

			public float pieceDirectionTheta;
		}
		/// <summary>
		/// Builds a new SnowConfig, stores it as snowConfig and returns it. Every selector value
		/// gives the single preset, because case 1 shares its body with default. Calling it
		/// replaces any config edited in the inspector.
		/// </summary>
		public SnowConfig LoadSnowConfigPreset(int selector = 1)
		{
			var config = new SnowConfig();
			// u8 scales 0–255 channel values into Unity's 0–1 range; for example, 128 * u8 ≈ 0.502
			// for the alpha of coldDomeEffectColor.
			var u8 = (1.0f / 255.0f);
			//体现地面大雪姿态的配置
			switch (selector)
			{
				case 1:
				default:
					config.coldDomeRadius = 70f;
					config.layer0Strength = 0.3f;
					config.layer1Strength = 1.5f;
					config.layer0TilingU = 2;
					config.layer0TilingV = 0.75f;
					config.layer0ScrollingU = 0.01f;
					config.layer0ScrollingV = -0.03f;
					config.layer1TilingU = 1;
					config.layer1TilingV = 0.25f;
					config.layer1ScrollingU = -0.01f;
					config.layer1ScrollingV = -0.05f;
					config.coldDomeEffectColor = new Vector4(227.0f * u8, 247.0f * u8, 255.0f * u8, 128.0f * u8);
					config.stretchTint = Vector4.one;
					config.fixStretchLifetime = 2.5f;
					config.fixStretchMax = 8;
					config.fixStretchHeight = 25.0f;
					config.fixStretchEmitterScale = new Vector3(20, 20, 1);
					config.fixStretchMinSpeed = new Vector3(-3, -15, 0);
					config.fixStretchMaxSpeed = new Vector3(-1, -7, 0);
					config.tanStretchLifetime = 1.5f;
					config.tanStretchMax = 40;
					config.tanStretchEmitterScale = new Vector3(28, 20, 1);
					config.tanStretchMinSpeed = new Vector3(-10, -60, 1);
					config.tanStretchMaxSpeed = new Vector3(-20, -10, -1);
					config.tanStretchRadius = 25.0f;
					config.tanStretchDistance = 15;
					config.tanStretchPhi = 0f;
					config.tanStretchTheta = 45.0f;
					config.pieceTint = new Vector4(2, 2, 2, 1);
					config.pieceLifetime = 3.0f;
					config.pieceMax = 150;
					config.pieceEmitterScale = new Vector3(80, 28, 16);
					config.pieceMinSpeed = 7.0f;
					config.pieceMaxSpeed = 25.0f;
					config.pieceRadius = 25.0f;
					config.pieceDistance = 34;
					config.pieceDirectionPhi = 0.0f;
					config.pieceDirectionTheta = 10.0f;
					break;
			}
			this.snowConfig = config;
			return config;
		}

		/// <summary>
		/// Forwards snowConfig to ConfigSnowEffect only when controller is set, controller.snow
		/// tests true and a config has been loaded. Otherwise it does nothing, without an error.
		/// </summary>
		public void ApplySnowConfig()
		{
			if (this.controller != null && this.controller.snow && this.snowConfig != null)
			{
				// Arguments are positional and follow the field order. The four angle values are
				// multiplied by Mathf.Deg2Rad, so the 45 of tanStretchTheta arrives as about
				// 0.785.
				this.controller.ConfigSnowEffect(this.snowConfig.coldDomeRadius,
					this.snowConfig.layer0Strength, 
					this.snowConfig.layer1Strength, 
					this.snowConfig.layer0TilingU, 
					this.snowConfig.layer0TilingV, 
					this.snowConfig.layer0ScrollingU, 
					this.snowConfig.layer0ScrollingV, 
					this.snowConfig.layer1TilingU, 
					this.snowConfig.layer1TilingV, 
					this.snowConfig.layer1ScrollingU, 
					this.snowConfig.layer1ScrollingV, 
					this.snowConfig.coldDomeEffectColor,
					this.snowConfig.stretchTint,
					this.snowConfig.fixStretchLifetime,
					this.snowConfig.fixStretchMax,
					this.snowConfig.fixStretchHeight,
					this.snowConfig.fixStretchEmitterScale,
					this.snowConfig.fixStretchMinSpeed,
					this.snowConfig.fixStretchMaxSpeed,
					this.snowConfig.tanStretchLifetime,
					this.snowConfig.tanStretchMax,
					this.snowConfig.tanStretchEmitterScale,
					this.snowConfig.tanStretchMinSpeed,
					this.snowConfig.tanStretchMaxSpeed,
					this.snowConfig.tanStretchRadius,
					this.snowConfig.tanStretchDistance,
					this.snowConfig.tanStretchPhi * Mathf.Deg2Rad,
					this.snowConfig.tanStretchTheta * Mathf.Deg2Rad,
					this.snowConfig.pieceTint,
					this.snowConfig.pieceLifetime,
					this.snowConfig.pieceMax,
					this.snowConfig.pieceEmitterScale,
					this.snowConfig.pieceMinSpeed,
					this.snowConfig.pieceMaxSpeed,
					this.snowConfig.pieceRadius,
					this.snowConfig.pieceDistance,
					this.snowConfig.pieceDirectionPhi * Mathf.Deg2Rad,
					this.snowConfig.pieceDirectionTheta * Mathf.Deg2Rad
					);
			}
		}

		/// <summary>
		/// Any selector yields the one preset. It also rebuilds the proxy's own flashTweenData and
		/// strikeTweenData arrays, which the test methods later copy into the config.
		/// </summary>
		public LightningConfig LoadLightningConfigPreset(int selector = 1)
		{
			var config = new LightningConfig();
			var u8 = (1.0f / 255.0f);
			//体现工程配置的环境、粒子、闪电姿态
			switch (selector)
			{
				case 1:
				default:
					config.maxReserve = 3;
					config.maxNumOfLightning = 3;
					config.frame = 20;
					config.polarAngle = 45.0f;
					config.minPolarRadius = 10.0f;
					config.maxPolarRadius = 20.0f;
					config.minForkScale = 0.7f;
					config.maxForkScale = 2f;
					config.startHeightUpper = 100.0f;
					config.startHeightLower = 80.0f;
					config.endHeightUpper = 10.0f;
					config.endHeightLower = 0.0f;
					config.minJitterIntensity = 8;
					config.maxJitterIntensity = 10;
					config.minForkDensity = 1;
					config.maxForkDensity = 3;
					config.outsideColor = (Color.white);
					// 208, 140 and 233 times u8 give roughly (0.816, 0.549, 0.914).
					config.insideColor = (new Color(208.0f * u8, 140.0f * u8, 233.0f * u8, 1.0f));
					config.randomMidOffsetRadius = 0.35f;
					config.randomRotation = 45.0f;
					config.widthAttenuation = 0.7f;
					config.segmentWidth = 2.0f;
					// The four flash segments chain end to start, 1 → 3 → 0.25 → 1.5 → 1, so the
					// value ends where it began; their durations add up to 0.65.
					config.flashTweenData = new FlashTweenData[] 
					{
						new FlashTweenData(1.0f ,3.0f ,0.1f ,(TweenType.Linear)),
						new FlashTweenData(3.0f ,0.25f ,0.2f ,(TweenType.Linear)),
						new FlashTweenData(0.25f ,1.5f ,0.15f ,(TweenType.Linear)),
						new FlashTweenData(1.5f ,1.0f ,0.2f ,(TweenType.Linear))
					};
					// Built as separate instances with equal values, so the proxy arrays and the
					// config arrays share no objects.
					this.flashTweenData = new FlashTweenData[] 
                    {
						new FlashTweenData(1.0f ,3.0f ,0.1f ,(TweenType.Linear)),
						new FlashTweenData(3.0f ,0.25f ,0.2f ,(TweenType.Linear)),
						new FlashTweenData(0.25f ,1.5f ,0.15f ,(TweenType.Linear)),
						new FlashTweenData(1.5f,1.0f ,0.2f ,(TweenType.Linear))
					};
					// All strike segments use cubic ease-in; delays of 0, 0.1 and 0.15 are sent
					// only through the Lua path.
					config.strikeTweenData = new StrikeTweenData[]
					{
						new StrikeTweenData(10.0f ,3.0f ,0.5f ,(TweenType.Cubic_EaseIn),0.0f),
						new StrikeTweenData(12.0f ,1.0f ,0.6f ,(TweenType.Cubic_EaseIn),0.1f),
						new StrikeTweenData(8.0f ,1.5f ,0.5f ,(TweenType.Cubic_EaseIn),0.15f)
					};
					this.strikeTweenData = new StrikeTweenData[]
					{
						new StrikeTweenData(10.0f ,3.0f ,0.5f ,(TweenType.Cubic_EaseIn),0.0f),
						new StrikeTweenData(12.0f ,1.0f ,0.6f ,(TweenType.Cubic_EaseIn),0.1f),
						new StrikeTweenData(8.0f ,1.5f ,0.5f ,(TweenType.Cubic_EaseIn),0.15f)
					};
					config.interval = 15.0f;
					config.error = 5.0f;
					break;
			}
			this.lightningConfig = config;
			return config;
		}

		/// <summary>
		/// Applies only when controller, controller.lightning and lightningConfig are all present.
		/// Start calls this at its end, so a config loaded after Start needs another call.
		/// </summary>
		public void ApplyLightningConfig()
		{
			if (this.controller != null && this.controller.lightning && this.lightningConfig != null)
			{
				this.controller.ConfigLightningEffect(this.lightningConfig.maxReserve,
							this.lightningConfig.maxNumOfLightning,
							this.lightningConfig.frame,
							this.lightningConfig.polarAngle,
							this.lightningConfig.minPolarRadius,
							this.lightningConfig.maxPolarRadius,
							this.lightningConfig.minForkScale,
							this.lightningConfig.maxForkScale,
							this.lightningConfig.startHeightUpper,
							this.lightningConfig.startHeightLower,
							this.lightningConfig.endHeightUpper,
							this.lightningConfig.endHeightLower,
							this.lightningConfig.minJitterIntensity,
							this.lightningConfig.maxJitterIntensity,
							this.lightningConfig.minForkDensity,
							this.lightningConfig.maxForkDensity,
							this.lightningConfig.outsideColor,
							this.lightningConfig.insideColor,
							this.lightningConfig.randomMidOffsetRadius,
							this.lightningConfig.randomRotation,
							this.lightningConfig.widthAttenuation,
							this.lightningConfig.segmentWidth);

			}
		}

		/// <summary>
		/// Selector 2 gives the second preset. Selector 1 and every other value reach the shared
		/// case 1/default body, because a default label may sit anywhere in the switch.
		/// </summary>
		public RainConfig LoadRainConfigPreset(int selector = 1)
		{
			var config = new RainConfig();
			var u8 = (1.0f / 255.0f);

			switch (selector)
			{
				//体现地面中雨姿态的配置
				case 1:
				default:
					// Alpha 57 * u8 ≈ 0.224; the second preset raises it to 101 * u8 ≈ 0.396.
					config.rainColor = new Color(193.0f * u8, 205.0f * u8, 233.0f * u8, 57.0f * u8);
					config.rainSpeed = 9.0f;
					config.rainDirX = 0.0f;
					config.rainDirZ = 0.0f;
					config.layer1SpeedX = 0.05f;
					config.layer1SpeedY = 0.19f;
					config.layer1TilingU = 12.5f;
					config.layer1TilingV = 10.5f;
					config.layer1Brightness = 2.0f;
					config.layer1CoveredDistance = 1.0f;
					config.layer1CutOff = 0.44f;
					config.layer2SpeedX = 0.2f;
					config.layer2SpeedY = 0.15f;
					config.layer2TilingU = 40.0f;
					config.layer2TilingV = 38.0f;
					config.layer2Brightness = 1.69f;
					config.layer2CoveredDistance = 4.0f;
					config.layer2CutOff = 0.26f;
					config.layer3SpeedX = 0.05f;
					config.layer3SpeedY = 0.24f;
					config.layer3TilingU = 38.5f;
					config.layer3TilingV = 40.64f;
					config.layer3Brightness = 1.0f;
					config.layer3CoveredDistance = 15.0f;
					config.layer3CutOff = 0.21f;
					config.layer4SpeedX = 0.05f;
					config.layer4SpeedY = 0.23f;
					config.layer4TilingU = 54.29f;
					config.layer4TilingV = 100.0f;
					config.layer4Brightness = 0.92f;
					config.layer4CoveredDistance = 15.0f;
					config.layer4CutOff = 0.2f;
					config.movingThreshhold = 6.5f;
					config.centerMax = 120;
					config.surroundingMax = 30;
					config.areaSideLen = 18.0f;
					config.splashSize = 0.2f;
					config.splashLifeTime = 0.2f;
					config.splashColorTint = new Vector4(3, 3, 3, 1);
					config.b_MaskCoefficient = Vector4.one;
					config.b_MaskConsttant = Vector4.zero;
					config.f_MaskCoefficient = Vector4.one;
					config.f_MaskConsttant = Vector4.zero;
					config.tf_MaskCoefficient = Vector4.one;
					config.tf_MaskConsttant = Vector4.zero;
					config.s_MaskCoefficient = Vector4.one;
					config.s_MaskConsttant = Vector4.zero;
					break;
				//体现战斗中雨姿态的配置
				case 2:
					// Differs from the first preset in alpha and layer 1 and 2 values. It also
					// sets zero brightness on layers 3 and 4, centerMax to 60 instead of 120, and
					// surroundingMax to 10 instead of 30.
					config.rainColor = new Color(193.0f * u8, 205.0f * u8, 233.0f * u8, 101.0f * u8);
					config.rainSpeed = 9.0f;
					config.rainDirX = 0.0f;
					config.rainDirZ = 0.0f;
					config.layer1SpeedX = 0.03f;
					config.layer1SpeedY = 0.15f;
					config.layer1TilingU = 36.6f;
					config.layer1TilingV = 5.7f;
					config.layer1Brightness = 2.85f;
					config.layer1CoveredDistance = 1.0f;
					config.layer1CutOff = 0.65f;
					config.layer2SpeedX = 0.1f;
					config.layer2SpeedY = 0.1f;
					config.layer2TilingU = 70.0f;
					config.layer2TilingV = 19.0f;
					config.layer2Brightness = 0.9f;
					config.layer2CoveredDistance = 4.0f;
					config.layer2CutOff = 0.36f;
					config.layer3SpeedX = 0.05f;
					config.layer3SpeedY = 0.24f;
					config.layer3TilingU = 38.5f;
					config.layer3TilingV = 40.64f;
					config.layer3Brightness = 0.0f;
					config.layer3CoveredDistance = 15.0f;
					config.layer3CutOff = 0.21f;
					config.layer4SpeedX = 0.05f;
					config.layer4SpeedY = 0.23f;
					config.layer4TilingU = 54.29f;
					config.layer4TilingV = 100.0f;
					config.layer4Brightness = 0.0f;
					config.layer4CoveredDistance = 15.0f;
					config.layer4CutOff = 0.2f;
					config.movingThreshhold = 6.5f;
					config.centerMax = 60;
					config.surroundingMax = 10;
					config.areaSideLen = 18.0f;
					config.splashSize = 0.2f;
					config.splashLifeTime = 0.2f;
					config.splashColorTint = new Vector4(3, 3, 3, 1);
					config.b_MaskCoefficient = Vector4.one;
					config.b_MaskConsttant = Vector4.zero;
					config.f_MaskCoefficient = Vector4.one;
					config.f_MaskConsttant = Vector4.zero;
					config.tf_MaskCoefficient = Vector4.one;
					config.tf_MaskConsttant = Vector4.zero;
					config.s_MaskCoefficient = Vector4.one;
					config.s_MaskConsttant = Vector4.zero;
					break;

			}
			this.rainConfig = config;
			return config;
		}

		/// <summary>
		/// Requires controller, controller.rain and rainConfig. It configures rain first, then
		/// splashes, then writes the mask vectors into materials.
		/// </summary>
		public void ApplyRainConfig()
		{
			if (this.controller != null && this.controller.rain && this.rainConfig != null)
			{
				this.controller.ConfigRainEffect(this.rainConfig.rainColor,
						 this.rainConfig.rainSpeed,
						 this.rainConfig.rainDirX,
						 this.rainConfig.rainDirZ,
						 this.rainConfig.layer1SpeedX,
						 this.rainConfig.layer1SpeedY,
						 this.rainConfig.layer1TilingU,
						 this.rainConfig.layer1TilingV,
						 this.rainConfig.layer1Brightness,
						 this.rainConfig.layer1CoveredDistance,
						 this.rainConfig.layer1CutOff,
						 this.rainConfig.layer2SpeedX,
						 this.rainConfig.layer2SpeedY,
						 this.rainConfig.layer2TilingU,
						 this.rainConfig.layer2TilingV,
						 this.rainConfig.layer2Brightness,
						 this.rainConfig.layer2CoveredDistance,
						 this.rainConfig.layer2CutOff,
						 this.rainConfig.layer3SpeedX,
						 this.rainConfig.layer3SpeedY,
						 this.rainConfig.layer3TilingU,
						 this.rainConfig.layer3TilingV,
						 this.rainConfig.layer3Brightness,
						 this.rainConfig.layer3CoveredDistance,
						 this.rainConfig.layer3CutOff,
						 this.rainConfig.layer4SpeedX,
						 this.rainConfig.layer4SpeedY,
						 this.rainConfig.layer4TilingU,
						 this.rainConfig.layer4TilingV,
						 this.rainConfig.layer4Brightness,
						 this.rainConfig.layer4CoveredDistance,
						 this.rainConfig.layer4CutOff,
						 this.rainConfig.movingThreshhold);

				this.controller.ConfigRainSplashesEffect(this.rainConfig.centerMax,
						this.rainConfig.surroundingMax,
						this.rainConfig.areaSideLen,
						this.rainConfig.splashSize,
						this.rainConfig.splashLifeTime,
						this.rainConfig.splashColorTint);

				// Each cached object is searched for the first material whose name starts with its
				// prefix. A missing object or no match leaves that pair unset, without an error.
				GameObject target = this.cachedMainRoleTF;
				var material = GetTargetMat(target, "zjtf");
				if (material)
				{
					// GetTargetMat returns a shared material, so these vectors change every
					// renderer that uses that material, not just this object.
					material.SetVector(Weather.UNIFORM_PBR_ATTR_COEFFICIENT, this.rainConfig.tf_MaskCoefficient);
					material.SetVector(Weather.UNIFORM_PBR_ATTR_CONSTANT, this.rainConfig.tf_MaskConsttant);
				}

				target = this.cachedMainRoleF;
				material = GetTargetMat(target, "zjf");
				if (material)
				{
					material.SetVector(Weather.UNIFORM_PBR_ATTR_COEFFICIENT, this.rainConfig.f_MaskCoefficient);
					material.SetVector(Weather.UNIFORM_PBR_ATTR_CONSTANT, this.rainConfig.f_MaskConsttant);
				}
				target = this.cachedMainRoleS;
				material = GetTargetMat(target, "zjs");
				if (material)
				{
					material.SetVector(Weather.UNIFORM_PBR_ATTR_COEFFICIENT, this.rainConfig.s_MaskCoefficient);
					material.SetVector(Weather.UNIFORM_PBR_ATTR_CONSTANT, this.rainConfig.s_MaskConsttant);
				}
				target = this.cachedMainRoleB;
				material = GetTargetMat(target, "zjb");
				if (material)
				{
					material.SetVector(Weather.UNIFORM_PBR_ATTR_COEFFICIENT, this.rainConfig.b_MaskCoefficient);
					material.SetVector(Weather.UNIFORM_PBR_ATTR_CONSTANT, this.rainConfig.b_MaskConsttant);
				}
			}
		}

		/// <summary>
		/// Copies the proxy's flash tweens into lightningConfig as clones. It then builds a Lua
		/// chunk that calls WeatherCtrl.GetInstance():BeginFlash with a table of segments and runs
		/// it through LuaScriptMgr. Without a loaded lightningConfig it returns at once.
		/// </summary>
		public void BeginFlashTest()
		{
			if (this.lightningConfig == null) return;
			if (this.flashTweenData != null)
			{
				// A null proxy array leaves the config's existing array in place. An empty one
				// replaces it with an empty array, which then skips the Lua call below.
				this.lightningConfig.flashTweenData = new FlashTweenData[this.flashTweenData.Length];
				for (int i = 0, c = this.flashTweenData.Length; i < c; i++)
				{
					this.lightningConfig.flashTweenData[i] = this.flashTweenData[i].Clone();
				}
			}
			if (this.lightningConfig != null && this.lightningConfig.flashTweenData != null && this.lightningConfig.flashTweenData.Length > 0)
			{
				// The capacity is an estimate of 30 characters per segment; StringBuilder grows
				// past it as needed.
				var sb = new StringBuilder(this.lightningConfig.flashTweenData.Length * 30);
				sb.Append("require(\"scene.weather_ctrl\");WeatherCtrl.GetInstance():BeginFlash({ ");
				foreach (var d in this.lightningConfig.flashTweenData)
				{
					// InvariantCulture keeps '.' as the decimal separator, so Lua still reads 0.1
					// under comma-decimal locales. Doubled braces emit literal braces, giving for
					// example "{ from=1,to=3,duration=0.1,tweentype=TweenType.Linear },". Lua
					// table constructors accept the trailing comma.
					sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "{{ from={0},to={1},duration={2},tweentype=TweenType.{3} }},", d.from, d.to, d.duration, d.type.ToString());
				}
				sb.Append(" })");
				LuaScriptMgr.Instance.DoString(sb.ToString());
			}
		}

		/// <summary>
		/// Returns the first non-null shared material whose name starts with prefix, checking
		/// renderers in GetComponentsInChildren order and each renderer's materials in slot order.
		/// It returns null when g is null or destroyed, or when nothing matches.
		/// </summary>
		private Material GetTargetMat(GameObject g, string prefix)
		{
			if (g)
			{
				// With the default argument, renderers on inactive objects are not included.
				var renders = g.GetComponentsInChildren<Renderer>();
				if (renders != null)
				{
					foreach (var r in renders)
					{
						foreach (var m in r.sharedMaterials)
						{
							if (m != null && m.name.StartsWith(prefix))
								return m;
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Works like BeginFlashTest but for strikes. When MainStart is running, it sends every
		/// segment with its delay, plus the quality, to Lua. Otherwise it calls
		/// controller.BeginLightning directly with only the first segment, leaving out its delay
		/// and the other segments.
		/// </summary>
		public void BeginStrikeTest()
		{
			if (this.lightningConfig == null) return;
			if (this.strikeTweenData != null)
			{
				this.lightningConfig.strikeTweenData = new StrikeTweenData[this.strikeTweenData.Length];
				for (int i = 0, c = this.strikeTweenData.Length; i < c; i++)
				{
					this.lightningConfig.strikeTweenData[i] = this.strikeTweenData[i].Clone();
				}
			}
			if (this.lightningConfig.strikeTweenData != null && this.lightningConfig.strikeTweenData.Length > 0)
			{
				if (isMainStartRunning)
				{
					var sb = new StringBuilder(this.lightningConfig.strikeTweenData.Length * 40);
					// The Lua call receives lightningConfig.center as a Vector2, then the segment
					// table, then the quality appended after the table.
					sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "require(\"scene.weather_ctrl\");WeatherCtrl.GetInstance():BeginStrike(Vector2.New({0},{1}),{{ ", this.lightningConfig.center.x, this.lightningConfig.center.y);
					foreach (var d in this.lightningConfig.strikeTweenData)
					{
						sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "{{ from={0},to={1},duration={2},tweentype=TweenType.{3},delay={4} }},", d.from, d.to, d.duration, d.type.ToString(), d.delay);
					}
					// The quality enum is written as its integer value.
					sb.AppendFormat(" }},{0})", (int)this.quality);
					Debug.Log("Strike Test: " + sb.ToString());
					LuaScriptMgr.Instance.DoString(sb.ToString());
				}
				else
				{
					// This branch reads controller, so Start must have assigned it.
					this.controller.BeginLightning(this.lightningConfig.center,
						this.lightningConfig.strikeTweenData[0].from,
						this.lightningConfig.strikeTweenData[0].to,
						this.lightningConfig.strikeTweenData[0].duration,
						this.lightningConfig.strikeTweenData[0].type,
						this.quality);
				}
			}

		}

		/// <summary>
		/// Scans every loaded assembly for type names containing "MainStart" and "LuaScriptMgr". It
		/// then gets the WeatherController singleton, registers each effect with its resource path
		/// and applies any lightning config already loaded.
		/// </summary>
		public void Start()
		{
			var assemblies = AppDomain.CurrentDomain.GetAssemblies();
			hasMainStart = false;
			Type typeWithMainStart = null;
			if (assemblies != null)
			{
				// i advances only inside the inner loop. Each pass of the while tries assemblies
				// in turn and skips any whose GetTypes throws ReflectionTypeLoadException, until
				// one succeeds or the list runs out.
				for (int i = 0, c = assemblies.Length; i < c; )
				{
					Type[] types = null;
					bool succeeded = false;
					while (!succeeded && i < c)
					{
						try
						{
							types = assemblies[i].GetTypes();
							succeeded = true;
						}
						catch (ReflectionTypeLoadException e)
						{
							Debug.Log("ReflectionTypeLoadException: " + e.Message);
							succeeded = false;
						}
						finally
						{
							// Incrementing in finally moves past the assembly whether GetTypes
							// succeeded or threw, so a failing assembly is never retried.
							i++;
						}
					}
					// types stays null only when every remaining assembly failed; i then equals c
					// and the outer loop ends.
					if (types == null) continue;
					for (int ii = 0, cc = types.Length; ii < cc; ii++)
					{
						// Matching is by substring of the simple type name, and the first match is
						// kept as typeWithMainStart.
						if (!hasMainStart && types[ii].Name.Contains("MainStart"))
						{
							hasMainStart = true;
							typeWithMainStart = types[ii];
						}
						else if (!this.hasLuaScriptMgr && types[ii].Name.Contains("LuaScriptMgr"))
						{
							this.hasLuaScriptMgr = true;
						}
					}
					// Stops scanning as soon as both names have been seen.
					if (hasMainStart && this.hasLuaScriptMgr) break;
				}
			}
            // Short-circuiting means FindObjectOfType is never called with a null type. The flag
            // is true only in play mode with a live object of the found type in the scene.
            isMainStartRunning = hasMainStart && FindObjectOfType(typeWithMainStart) != null && Application.isPlaying;

			//Weather System的init过程
			this.controller = WeatherController.GetInstance();
			this.controller.RegistRain("model/weather/weather_rainy.unity3d");
			this.controller.RegistRainSplashes("model/weather/weather_splashing.unity3d");
			this.controller.RegistLightning("");
			this.controller.RegistSnow("model/weather/weather_snowy.unity3d");
			// Only lightning is applied here; rain and snow wait for explicit Apply calls.
			ApplyLightningConfig();
		}

		/// <summary>
		/// Stops every effect on quit and relies on Start having assigned controller.
		/// </summary>
		public void OnApplicationQuit()
		{
			this.controller.StopRaining();
			this.controller.StopRainSplashing();
			this.controller.StopRainRipples();
			this.controller.StopLightning(true);
			this.controller.StopSnowing();
		}

		/// <summary>
		/// Assigned in Start from WeatherController.GetInstance(); every Apply and test method
		/// reads it.
		/// </summary>
		public WeatherController controller;
		public int downsamplePercent = 100;

		/// <summary>
		/// Passed to BeginLightning directly, or to Lua as an integer.
		/// </summary>
		public Weather.Quality quality = Weather.Quality.Low;

		public Transform @ref;

		public Camera mainCam;

		/// <summary>
		/// The four cached objects are read only by ApplyRainConfig, each paired with a material
		/// prefix and a mask pair.
		/// </summary>
		public GameObject cachedMainRoleTF;

		public GameObject cachedMainRoleF;

		public GameObject cachedMainRoleB;

		public GameObject cachedMainRoleS;
		public Transform heightRef;

		public string comment = string.Empty;
		public Transform movingRef;

		public float lightningCenterRadius = 1.0f;

		/// <summary>
		/// Filled by Start. BeginStrikeTest branches on isMainStartRunning, not on hasLuaScriptMgr.
		/// </summary>
		public bool hasMainStart;

		public bool hasLuaScriptMgr;

		public bool isMainStartRunning;

		/// <summary>
		/// Tween lists edited in the inspector. The test methods clone them into lightningConfig
		/// before sending, so edits take effect on the next test call.
		/// </summary>
		public FlashTweenData[] flashTweenData;

		public StrikeTweenData[] strikeTweenData;

		public bool lightningAreaVisualizable;
		/// <summary>
		/// Set by the Load...Preset methods and read by the Apply and test methods; these stay null
		/// until a preset is loaded.
		/// </summary>
		public LightningConfig lightningConfig;
		public RainConfig rainConfig;
		public SnowConfig snowConfig;
	}
}
