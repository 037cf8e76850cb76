/*
 * Renders the rain cone at reduced resolution. A hidden helper camera that sees only the
 * PostProcess layer draws into a small render texture, and OnPostRender blits that texture back
 * through a material. OnBegin moves the rain cone onto that layer, hides the layer from the
 * reference camera and rebuilds the texture. OnStop restores the layer and frees the texture.
 * Update keeps the helper camera aligned with the reference camera and rebuilds the texture when
 * the display is resized.
 */
using UnityEngine;

namespace WeatherSystem
{
	[DisallowMultipleComponent]
	public class RainDownSampledAdapter : MonoBehaviour
	{
		private Camera dsCam;
		private Camera refCam;
		private Rain rain;

		private Material mat;
		private int downsampleLayer;
		/// <summary>
		/// Pixel count of 1280×720 (921600); the display's pixel count divided by this drives the
		/// downsampling factor.
		/// </summary>
		private const int baseResolutionPixels = 1280 * 720;

		private int rainConePrevLayer;

		private bool inited;

		Vector2 cachedResolution = new Vector2(1280 , 720);

		public float minPercentage = 0.5f;
		public float maxPercentage = 0.6f;
		

		public void Awake()
		{
			Init();
			
		}

		private void Init()
		{
			// Awake and OnBegin both call Init, and this flag turns the second call into a no-op.
			if (inited)
			{
				return;
			}
			inited = true;

			downsampleLayer = LayerMask.NameToLayer("PostProcess");
			if (!dsCam)
			{
				GameObject dsCamObj = new GameObject("PostProcesCam");
				dsCam = dsCamObj.AddComponent<Camera>();
				dsCam.cullingMask = (1 << downsampleLayer);
				dsCam.allowHDR = false;
				dsCam.allowMSAA = false;
				dsCam.backgroundColor = Color.clear;
				dsCam.nearClipPlane = 0.1f;
      			dsCam.farClipPlane = 20;
				dsCam.useOcclusionCulling = false;
				dsCam.clearFlags = CameraClearFlags.Color;

				// This runs before cachedResolution is read from the display below, so the first
				// texture is sized from the field's initial 1280×720; OnBegin rebuilds it.
				RegenRT(dsCam);
				dsCam.enabled = false;
			}
			mat = new Material(WeatherSystemGeneralInterface.LoadShader("FullSreen/BlitRGBOnly"));

			cachedResolution.x = GetDisplaySystemWidth();
			cachedResolution.y = GetDisplaySystemHeight();
		}

		public void Update()
		{
			if (IsResolutionChanged())
			{
				RegenRT(dsCam);

			}
			

			if (refCam && dsCam)
			{
				Transform trans = dsCam.transform;
				// Parenting with a zero local pose every frame makes the helper camera share the
				// reference camera's view.
				trans.parent = refCam.transform;
                trans.localPosition = Vector3.zero;
                trans.localRotation = Quaternion.identity;

                dsCam.fieldOfView = refCam.fieldOfView;
                dsCam.orthographic = refCam.orthographic;
                dsCam.orthographicSize = refCam.orthographicSize;

			}
		}

		public void OnDestroy()
		{
			if (dsCam)
			{
				if (dsCam.targetTexture)
				{
					RenderTexture rt = dsCam.targetTexture;
					dsCam.targetTexture = null;
					Destroy(rt);
				}
				Destroy(dsCam.gameObject);
			}
		}

		public void OnBegin(Rain r, Camera c)
		{
			Init();
			
			rain = r;
			refCam = c;

			if (rain)
			{
				rainConePrevLayer = rain.rainConeTrans.gameObject.layer;
				rain.rainConeTrans.gameObject.layer = downsampleLayer;
				
				if(!WeatherSystemGeneralInterface.IsOGLLikeGPU())
				{
					rain.bFlipUVVertically = (rain.bFlipUVVertically == false)? true : true;
				}
				
			}
			
			if (refCam && dsCam)
			{
				// The lower depth renders the helper camera before the reference camera, and
				// clearing the bit keeps the reference camera from also drawing the rain cone at
				// full resolution.
				dsCam.depth = refCam.depth - 10;
				refCam.cullingMask &= ~(1 << downsampleLayer);
			}

			if (dsCam)
			{
				dsCam.enabled = true;

				// Called for its side effect of refreshing cachedResolution, so the rebuilt
				// texture matches the current display.
				IsResolutionChanged();
				RegenRT(dsCam);
			}
			enabled = true;
		}

		public void OnStop()
		{
			enabled = false;
			if (rain)
			{
				rain.rainConeTrans.gameObject.layer = rainConePrevLayer;
			}
			if (dsCam)
			{
				dsCam.enabled = false;
				if (dsCam.targetTexture)
				{
					RenderTexture rt = dsCam.targetTexture;
					dsCam.targetTexture = null;
					Destroy(rt);
				}				
			}
		}

		public void OnPostRender()
		{
			if (dsCam && dsCam.targetTexture)
			{
				Graphics.Blit(dsCam.targetTexture, mat);
			}
		}

		private float GetDisplaySystemWidth()
		{
			return Display.displays[0].systemWidth;
		}

		private float GetDisplaySystemHeight()
		{
			return Display.displays[0].systemHeight;
		}

		
		// 0.4333 to 0.5 fit by practical observation
		private float GetPreferredDownSamplingPercentage(float min, float max)
		{
			// At 1920×1080, t = 2073600 / 921600 = 2.25 and 0.0667 × 2.25 + 0.4333 ≈ 0.583, which
			// is inside the default 0.5–0.6 clamp; at 1280×720 the result is 0.5.
			float resolution = GetDisplaySystemWidth() * GetDisplaySystemHeight();
			float t = resolution / baseResolutionPixels;
			return Mathf.Clamp(0.0667f * t + 0.4333f, min, max);
		}

		private void RegenRT(Camera cam)
		{
			if (cam)
			{
				if (cam.targetTexture)
				{
					RenderTexture rt = cam.targetTexture;
					cam.targetTexture = null;
					Destroy(rt);
				}

				float aspect = GetPreferredDownSamplingPercentage(minPercentage, maxPercentage);

				// Sized from the cached resolution, not from a fresh display query: 1920×1080 with
				// a factor of 0.583375 gives 1121×631.
				int width = Mathf.CeilToInt(cachedResolution.x * aspect);
				int height = Mathf.CeilToInt(cachedResolution.y * aspect);
				WeatherSystemGeneralInterface.Log("[WEATHER] DownSampled RT aspect: {0};", aspect.ToString());
				if (width > 0 && height > 0)
				{
					cam.targetTexture = new RenderTexture(width, height, 0, RenderTextureFormat.ARGB32);
					cam.targetTexture.name = "Rain Down Sampled";
				}
			}
		}

		private bool IsResolutionChanged()
		{
			float width = GetDisplaySystemWidth();
			float height = GetDisplaySystemHeight();

			// The cache is updated when a change is found, so each resize reports true only once.
			if (cachedResolution.x != width || cachedResolution.y != height)
			{
				cachedResolution.x = width;
				cachedResolution.y = height;
				return true;
			}
			return false;
		}
		
	}
}
