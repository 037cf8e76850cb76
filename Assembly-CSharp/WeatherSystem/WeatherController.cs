/*
 * WeatherController is a lazily created singleton that owns one root GameObject and hosts the
 * rain, rain splash, lightning and snow effects as components on child objects, each stored in a
 * dictionary under its WeatherType. Each effect goes through register, then config, then begin,
 * then stop. Registering creates the child, adds the component and calls Init with a resource
 * path. Config and begin go ahead only when the effect reports Complete status, and otherwise log
 * a warning and return. Stop needs only registration. Ripples skip all of this and just switch a
 * global shader keyword.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using System.Collections.Generic;


namespace WeatherSystem
{
	public class WeatherController {
		
		/// <summary>
		/// Values start at 1. No method here registers RainRipples or LightningFlash; ripples use a
		/// shader keyword instead of a component.
		/// </summary>
		public enum WeatherType
		{
			RainStreak = 1,
			RainSplashes = 2,
			RainRipples = 3,
			LightningStrike = 4,
			LightningFlash = 5,
			Snow = 6
		}

		/// <summary>
		/// Filled on the first GetInstance call; the private constructor makes GetInstance the only
		/// way to create the controller.
		/// </summary>
		public static WeatherController Instance = null;
		public GameObject gameObject { get; private set; }
		/// <summary>
		/// Holds one entry per registered type, added only by InternalRegist. The public rain,
		/// lightning, rainSplashes and snow fields reference the same components.
		/// </summary>
		Dictionary<WeatherType, Weather> WeatherDict = new Dictionary<WeatherType, Weather>();
		#region BootStrap
        /// <summary>
        /// In play mode the root is kept across scene loads, and so are the effect objects parented
        /// under it; outside play mode it is not marked.
        /// </summary>
        private WeatherController()
        {
            gameObject = new GameObject("WeatherController");
            if (Application.isPlaying)
            {
                UnityEngine.Object.DontDestroyOnLoad(gameObject);
            }
        }

        /// <summary>
        /// Creates the controller on the first call and returns that same object on every later
        /// call.
        /// </summary>
        public static WeatherController GetInstance()
        {
            if (Instance == null)
            {
                Instance = new WeatherController();
            }
            return Instance;
        }
        #endregion

		#region Intenal Methods
		/// <summary>
		/// A second registration of the same type returns the existing component without creating
		/// an object or calling Init, so its resPath is ignored.
		/// </summary>
		Weather InternalRegist(string resPath, WeatherType weatherType, Type classType) {
			if (!RegistCheck(weatherType))
				return WeatherDict[weatherType];

			var go = new GameObject(classType.Name);
			var goTransform = go.transform;
			// Parenting under the root lets the effect share the root's DontDestroyOnLoad and
			// keeps all effects in one hierarchy.
			goTransform.parent = gameObject.transform;

			var weather = go.AddComponent(classType) as Weather;
			// The status the effect reports after Init is what ConfigCheck and BeginCheck later
			// require to be Complete.
			weather.Init(resPath);
			WeatherDict.Add(weatherType, weather);
			return weather;
		}
        #endregion

        #region Rain Methods
		[DoNotToLua]
		public Rain rain;
		/// <summary>
		/// Rain is stored under the RainStreak key, which every rain method checks.
		/// </summary>
		public void RegistRain(string resPath)
		{
			rain = InternalRegist(resPath, WeatherType.RainStreak, typeof(Rain)) as Rain;
		}

		/// <summary>
		/// Forwards the colour, speed and direction, four layers of seven values each, and the
		/// threshold unchanged to Rain.Apply. If rain is not registered or not Complete, it logs
		/// and returns without applying anything.
		/// </summary>
		public void ConfigRainEffect(
			Color rainColor, float rainSpeed, float rainDirX, float rainDirZ, 
			float layer1SpeedX, float layer1SpeedY, float layer1TilingU, float layer1TilingV, float layer1Brightness, float layer1CoveredDistance, float layer1CutOff,
			float layer2SpeedX, float layer2SpeedY, float layer2TilingU, float layer2TilingV, float layer2Brightness, float layer2CoveredDistance, float layer2CutOff,
			float layer3SpeedX, float layer3SpeedY, float layer3TilingU, float layer3TilingV, float layer3Brightness, float layer3CoveredDistance, float layer3CutOff,
			float layer4SpeedX, float layer4SpeedY, float layer4TilingU, float layer4TilingV, float layer4Brightness, float layer4CoveredDistance, float layer4CutOff,
			float movingThreshhold
		) {
			if (!ConfigCheck(WeatherType.RainStreak))
				return;

			rain.Apply(
				rainColor, rainSpeed, rainDirX, rainDirZ,
				layer1SpeedX, layer1SpeedY, layer1TilingU, layer1TilingV, layer1Brightness, layer1CoveredDistance, layer1CutOff,
				layer2SpeedX, layer2SpeedY, layer2TilingU, layer2TilingV, layer2Brightness, layer2CoveredDistance, layer2CutOff,
				layer3SpeedX, layer3SpeedY, layer3TilingU, layer3TilingV, layer3Brightness, layer3CoveredDistance, layer3CutOff,
				layer4SpeedX, layer4SpeedY, layer4TilingU, layer4TilingV, layer4Brightness, layer4CoveredDistance, layer4CutOff,
				movingThreshhold
			);
		}

		private bool bDownSamplingRain = false;
		private float bDownSamplingRainMinPercent = 1;
		private float bDownSamplingRainMaxPercent = 1;
		/// <summary>
		/// Kept between calls. A later BeginRaining without downsampling leaves it set, so
		/// StopRaining still calls OnStop on it.
		/// </summary>
		private RainDownSampledAdapter dsAdapter;
		/// <summary>
		/// Shared body of all four public BeginRaining overloads. Quality, moving reference and
		/// camera are set before the object is activated and Begin is called. With downsampling and
		/// a camera, it reuses or adds the adapter on the camera's GameObject, sets its
		/// percentages, and hands it the rain before rain starts.
		/// </summary>
		void BeginRaining(Camera cam, Transform @ref, Weather.Quality quality, bool bDownSampling, float minP, float maxP) {
			if (!BeginCheck(WeatherType.RainStreak))
				return;
			
			rain.quality = quality;
			rain.movingRef = @ref;
			rain.SetRainCam(cam);
			// A null or destroyed camera fails this Unity check, so any downsampling request is
			// silently skipped.
			if (cam) {
				if (bDownSampling) {
					dsAdapter = cam.gameObject.GetComponent<RainDownSampledAdapter>();
					if (!dsAdapter)
						dsAdapter = cam.gameObject.AddComponent<RainDownSampledAdapter>();

					dsAdapter.minPercentage = minP;
					dsAdapter.maxPercentage = maxP;
					dsAdapter.OnBegin(rain, cam);
				}
			}
			rain.gameObject.SetActive(true);
			rain.Begin();
		}

		public void BeginRaining(Camera cam, Transform @ref, Weather.Quality quality) {
			// false with 1 and 1 means no adapter is touched.
			BeginRaining(cam, @ref, quality, false, 1, 1);
		}
		public void BeginRaining(Camera cam,Transform @ref,
			Color from, Color to, float duration, TweenType tweenType, Weather.Quality quality) {
			// The check is repeated because the inner call only returns on failure; without it,
			// TweenRainColor would run on unavailable rain.
			if (!BeginCheck(WeatherType.RainStreak))
				return;
			BeginRaining(cam, @ref, quality, false, 1, 1);
			rain.TweenRainColor(from, to, duration, tweenType, null);
		}
		/// <summary>
		/// minP and maxP go straight to the adapter's minPercentage and maxPercentage.
		/// </summary>
		public void BeginRaining_DownSample(Camera cam, Transform @ref, Weather.Quality quality, float minP, float maxP) {
			BeginRaining(cam, @ref, quality, true, minP, maxP);
		}
		public void BeginRaining_DownSample(Camera cam, 
			Transform @ref,
			Color from, Color to, float duration, TweenType tweenType, Weather.Quality quality, float minP, float maxP) {
			// Repeated for the same reason as in the colour-tweening overload above: the tween
			// must not start if the inner begin bailed out.
			if (!BeginCheck(WeatherType.RainStreak))
				return;
			BeginRaining(cam, @ref, quality, true, minP, maxP);
			rain.TweenRainColor(from, to, duration, tweenType, null);
		}

		/// <summary>
		/// Needs only registration, not Complete status. The adapter is stopped before the rain
		/// itself.
		/// </summary>
		public void StopRaining() {
			if (!StopCheck(WeatherType.RainStreak))
				return;

			if (dsAdapter)
				dsAdapter.OnStop();

			rain.Stop();
			rain.gameObject.SetActive(false);
		}

		public void StopRaining(Color from, Color to, float duration, TweenType tweenType) {
			if (!StopCheck(WeatherType.RainStreak))
				return;
			// Does not stop now. It tweens the colour and passes the parameterless StopRaining as
			// the tween's callback argument, where the non-tweening overload would stop straight
			// away.
			rain.TweenRainColor(from, to, duration, tweenType, this.StopRaining);
		}
        #endregion

		#region Lightning Method
		[DoNotToLua]
		public Lightning lightning;
		public void RegistLightning(string resPath)
		{
			// Lightning is stored under the LightningStrike key.
			lightning = InternalRegist(resPath, WeatherType.LightningStrike, typeof(Lightning)) as Lightning;
		}

		public void ConfigLightningEffect(
			int maxReserve,
			int maxNumOfLightning,
			int frame,
			float polarAngle,
			float minPolarRadius,
			float maxPolarRadius,
			float minForkScale,
			float maxForkScale,
			float startHeightUpper,
			float startHeightLower,
			float endHeightUpper,
			float endHeightLower,
			int minJitterIntensity,
			int maxJitterIntensity,
			int minForkDensity,
			int maxForkDensity,
			Color outsideColor,
			Color insideColor,
			float randomMidOffsetRadius,
			float randomRotation,
			float widthAttenuation,
			float segmentWidth
		)
		{
			if (!ConfigCheck(WeatherType.LightningStrike))
				return;

			// Parameters pass through unchanged; a failed ConfigCheck skips the call.
			lightning.Apply(maxReserve,
				maxNumOfLightning,
				frame,
				polarAngle,
				minPolarRadius,
				maxPolarRadius,
				minForkScale,
				maxForkScale,
				startHeightUpper,
				startHeightLower,
				endHeightUpper,
				endHeightLower,
				minJitterIntensity,
				maxJitterIntensity,
				minForkDensity,
				maxForkDensity,
				outsideColor,
				insideColor,
				randomMidOffsetRadius,
				randomRotation,
				widthAttenuation,
				segmentWidth);
		}

		/// <summary>
		/// The object is activated and Begin is called before Strike, which gets the centre plus
		/// from and to values tweened over duration.
		/// </summary>
		public void BeginLightning(Vector2 center, float from, float to, float duration, TweenType tweentype, Weather.Quality quality) {
			if (!BeginCheck(WeatherType.LightningStrike))
				return;

			lightning.quality = quality;
			lightning.gameObject.SetActive(true);
			lightning.Begin();
			lightning.Strike(center, from, to, duration, tweentype);
		}

		public void StopLightning(bool bReleasePool) {
			if (!StopCheck(WeatherType.LightningStrike))
				return;

			// With bReleasePool true, the mesh pool is released before Stop; with false it is left
			// in place.
			if (bReleasePool)
				lightning.ReleaseMeshPool();

			lightning.Stop();
			lightning.gameObject.SetActive(false);
		}
        #endregion

		#region Ripple Methods
		[DoNotToLua]
		public RainSplashes rainSplashes;
		public void RegistRainSplashes(string resPath)
		{
			// Splashes are stored under the RainSplashes key.
			rainSplashes = InternalRegist(resPath, WeatherType.RainSplashes, typeof(RainSplashes)) as RainSplashes;
		}

		public void ConfigRainSplashesEffect(int maxParticles, int minParticles, float sideLen, float splashSize, float lifeTime, Vector4 intensity) {
			if (!ConfigCheck(WeatherType.RainSplashes))
				return;

			rainSplashes.Apply(maxParticles, minParticles, sideLen, splashSize, lifeTime, intensity);
		}

		/// <summary>
		/// The follow target is set before activation and Begin, like the references in the other
		/// begin methods.
		/// </summary>
		public void BeginRainSplashing(Transform target, Weather.Quality quality) {
			if (!BeginCheck(WeatherType.RainSplashes))
				return;

			rainSplashes.quality = quality;
			rainSplashes.target = target;
			rainSplashes.gameObject.SetActive(true);
			rainSplashes.Begin();
		}

		public void StopRainSplashing() {
			if (!StopCheck(WeatherType.RainSplashes))
				return;

			rainSplashes.Stop();
			rainSplashes.gameObject.SetActive(false);
		}

		/// <summary>
		/// Needs no registration and no status check. It switches a global shader keyword, so every
		/// shader using Weather.KEYWORD_RIPPLES_ENABLED is affected, whatever the other effects are
		/// doing.
		/// </summary>
		public void BeginRainRipples() {
			Shader.EnableKeyword(Weather.KEYWORD_RIPPLES_ENABLED);
		}
		public void StopRainRipples() {
			Shader.DisableKeyword(Weather.KEYWORD_RIPPLES_ENABLED);
		}
        #endregion

		#region Snow Methods
		[DoNotToLua]
		public Snow snow;
		public void RegistSnow(string resPath)
		{
			// Snow is stored under the Snow key.
			snow = InternalRegist(resPath, WeatherType.Snow, typeof(Snow)) as Snow;
		}

		public void ConfigSnowEffect(
			float coldDomeRadius,
			float layer0Strength,
			float layer1Strength,
			float layer0TilingU,
			float layer0TilingV,
			float layer0ScrollingU,
			float layer0ScrollingV,
			float layer1TilingU,
			float layer1TilingV,
			float layer1ScrollingU,
			float layer1ScrollingV,
			Vector4 coldDomeEffectColor,
			Vector4 stretchTint,
			float fixStretchLifetime,
			int fixStretchMax,
			float fixStretchHeight,
			Vector3 fixStretchEmitterScale,
			Vector3 fixStretchMinSpeed,
			Vector3 fixStretchMaxSpeed,
			float tanStretchLifetime,
			int tanStretchMax,
			Vector3 tanStretchEmitterScale,
			Vector3 tanStretchMinSpeed,
			Vector3 tanStretchMaxSpeed,
			float tanStretchRadius,
			int tanStretchDistance,
			float tanStretchPhi,
			float tanStretchTheta,
			Vector4 pieceTint,
			float pieceLifetime,
			int pieceMax,
			Vector3 pieceEmitterScale,
			float pieceMinSpeed,
			float pieceMaxSpeed,
			float pieceRadius,
			int pieceDistance,
			float pieceDirectionPhi,
			float pieceDirectionTheta
		) {
			if (!ConfigCheck(WeatherType.Snow))
				return;

			// All snow parameters are passed through unchanged, and only after ConfigCheck passes.
			snow.Apply(coldDomeRadius,
				layer0Strength,
				layer1Strength,
				layer0TilingU,
				layer0TilingV,
				layer0ScrollingU,
				layer0ScrollingV,
				layer1TilingU,
				layer1TilingV,
				layer1ScrollingU,
				layer1ScrollingV,
				coldDomeEffectColor,
				stretchTint,
				fixStretchLifetime,
				fixStretchMax,
				fixStretchHeight,
				fixStretchEmitterScale,
				fixStretchMinSpeed,
				fixStretchMaxSpeed,
				tanStretchLifetime,
				tanStretchMax,
				tanStretchEmitterScale,
				tanStretchMinSpeed,
				tanStretchMaxSpeed,
				tanStretchRadius,
				tanStretchDistance,
				tanStretchPhi,
				tanStretchTheta,
				pieceTint,
				pieceLifetime,
				pieceMax,
				pieceEmitterScale,
				pieceMinSpeed,
				pieceMaxSpeed,
				pieceRadius,
				pieceDistance,
				pieceDirectionPhi,
				pieceDirectionTheta
			);
		}
		
		/// <summary>
		/// heightRef and movingRef are set before the object is activated and Begin is called.
		/// </summary>
		public void BeginSnowing(Transform heightRef, Transform movingRef, Weather.Quality quality) {
			if (!BeginCheck(WeatherType.Snow))
				return;

			snow.quality = quality;
			snow.heightRef = heightRef;
			snow.movingRef = movingRef;
			snow.gameObject.SetActive(true);
			snow.Begin();
		}

		public void StopSnowing() {
			if (!StopCheck(WeatherType.Snow))
				return;

			snow.Stop();
			snow.gameObject.SetActive(false);
		}
		#endregion

		/// <summary>
		/// true means the type is not registered yet; false makes InternalRegist return the
		/// existing entry.
		/// </summary>
		private bool RegistCheck(WeatherType weather) {
			if (WeatherDict.ContainsKey(weather))
				return false;
			return true;
		}
		/// <summary>
		/// Both failures log a warning; only the second message names the type through {0}.
		/// </summary>
		private bool ConfigCheck(WeatherType weather) {
			if (!WeatherDict.ContainsKey(weather)) {
				WeatherSystemGeneralInterface.LogWarning("[WEATHER][ConfigCheck] Weather not init.");
				return false;
			}

			if (WeatherDict[weather].GetStatus() != Weather.Status.Complete) {
				WeatherSystemGeneralInterface.LogWarning("[WEATHER][ConfigCheck] Weather not available. {0}", weather);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Returns 0 both for an unregistered type and for NotInit status, so callers cannot tell
		/// those apart; any other status is returned as its enum integer.
		/// </summary>
		public int QueryWeatherInitStatus(WeatherController.WeatherType weather)
		{
			if ( !WeatherDict.ContainsKey(weather)|| WeatherDict[weather].GetStatus()==Weather.Status.NotInit)
			{
				return 0;
			}
			else
			{
				return (int)(WeatherDict[weather].GetStatus());
			}

		}


		/// <summary>
		/// Same rules as ConfigCheck; only the log tag differs.
		/// </summary>
		private bool BeginCheck(WeatherType weather) {
			if (!WeatherDict.ContainsKey(weather)) {
				WeatherSystemGeneralInterface.LogWarning("[WEATHER][BeginCheck] Weather not init.");
				return false;
			}

			if (WeatherDict[weather].GetStatus() != Weather.Status.Complete) {
				WeatherSystemGeneralInterface.LogWarning("[WEATHER][BeginCheck] Weather not available. {0}", weather);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Logs nothing and ignores status, so stopping a registered effect that is not Complete
		/// still reaches its Stop.
		/// </summary>
		private bool StopCheck(WeatherType weather) {
			if (!WeatherDict.ContainsKey(weather))
				return false;
			
			return true;
		}
	}
}
