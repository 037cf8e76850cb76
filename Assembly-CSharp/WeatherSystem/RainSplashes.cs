/*
 * Scatters rain splashes around a target using nine particle systems laid out as a 3×3 grid of
 * square cells of side sideLen. InternalInit builds the grids inactive and requests the splash
 * texture. Apply sets particle counts, sizes and emission shapes, and OnEnable shows the grids.
 * Each update finds the cell the target stands in and relabels the grids through
 * IndexTransformTable so that cell becomes Center. It then moves all nine around it, taking the
 * height from a downward raycast, or at High quality from the target itself while the rain
 * collision depth data goes to the splash material. grid2Index and index2Grid hold the current
 * labelling in both directions.
 */
using System.Collections.Generic;
using UnityEngine;

namespace WeatherSystem
{
	public class RainSplashes : Weather
	{
		/// <summary>
		/// OutOfRange is 0, so the nine cells run from 1 to 9 and both tables are indexed with the
		/// value minus one.
		/// </summary>
		private enum Index
		{
			OutOfRange = 0,
			TopLeft, Top, TopRight,
			Left, Center, Right,
			BottomLeft, Bottom, BottomRight,
		}
		// these transform tables indicate where the corresponding center splash should be moved to
		// For example, when player walk to left of center region, that means the center splash should be moved to that region, while others stay outer
		private readonly Index[][] IndexTransformTable = new Index[][]
		{
			new Index[]{ Index.Center, Index.Right, Index.Left, Index.Bottom, Index.BottomRight, Index.BottomLeft, Index.TopRight, Index.Top, Index.TopLeft},
			new Index[]{ Index.Left, Index.Center, Index.Right, Index.BottomLeft, Index.Bottom, Index.BottomRight, Index.TopLeft, Index.Top, Index.TopRight},
			new Index[]{ Index.BottomRight, Index.Left, Index.Center, Index.Right, Index.BottomLeft, Index.Bottom, Index.TopRight, Index.Top, Index.TopLeft},
			new Index[]{ Index.Top, Index.TopRight, Index.TopLeft, Index.Center, Index.Right, Index.Left, Index.Bottom, Index.BottomRight, Index.BottomLeft},
			new Index[]{ Index.TopLeft, Index.Top, Index.TopRight, Index.Left, Index.Center, Index.Right, Index.BottomLeft, Index.Bottom, Index.BottomRight},
			new Index[]{ Index.TopRight, Index.TopLeft, Index.Top, Index.Right, Index.Left, Index.Center, Index.BottomRight, Index.BottomLeft, Index.Bottom},
			new Index[]{ Index.BottomRight, Index.Bottom, Index.BottomLeft, Index.Top, Index.TopRight, Index.Left, Index.Center, Index.Right, Index.TopLeft},
			new Index[]{ Index.BottomLeft, Index.Bottom, Index.BottomRight, Index.TopLeft, Index.Top, Index.TopRight, Index.Left, Index.Center, Index.Right},
			new Index[]{ Index.BottomRight, Index.Bottom, Index.BottomLeft, Index.Right, Index.TopLeft, Index.Top, Index.TopRight, Index.Left, Index.Center}
		};
		// how everyone is oriented
		private readonly Vector3[] PositionTransformTable = new Vector3[]
		{
			new Vector3(-1, 0, 1), new Vector3(0, 0, 1), new Vector3(1, 0, 1),
			new Vector3(-1, 0, 0), new Vector3(0, 0, 0), new Vector3(1, 0, 0),
			new Vector3(-1, 0, -1), new Vector3(0, 0, -1), new Vector3(1, 0, -1)
		};
		/// <summary>
		/// Radius of the hole left at the middle of the Center donut; see Apply.
		/// </summary>
		private const float BEYOND_RADIUS = 0.5f;
		/// <summary>
		/// Used as the texture sheet's tile count along X, with a single row.
		/// </summary>
		private const int SEQUENCE_LENGTH = 21;

		private readonly string SPLASH_SHADER_NAME = "Weather/RainSplash";
		private readonly string UNIFORM_SPLASHTEX = "_MainTex";
		private readonly string UNIFORM_INTENSITY = "_Intensity";
		private readonly string UNIFORM_SPLASHSIZE = "_SplashSize";
		private readonly string UNIFORM_RAIN_CAM_FORWARD = "_RainCameraForward";
		private readonly string UNIFORM_RAIN_CAM_POS = "_RainCameraPos";

		private int raycastLayer;

		public int maxParticles = 3;           // how many particles per second in smallest grid
		public int minParticles = 2;           // how many particles per second in other grids
		public float lifeTime = 0.2f;
		public float sideLen = 12.0f;
		/// <summary>
		/// Upper bound, in seconds, of the random start delay Apply gives each grid.
		/// </summary>
		private float DELAY_RANGE = 1.0f;
		public float splashSize = 0.2f;
		public Vector4 intensity = new Vector4(5, 5, 5, 1);
		public bool bRestrainHeight = true;
		public bool bUseRaycastHeight = true;
		public Transform target;

		private Material splashMat;
		/// <summary>
		/// Two-way map between particle systems and their current cell label; Resort keeps the two
		/// maps consistent.
		/// </summary>
		private Dictionary<ParticleSystem, Index> grid2Index;
		private Dictionary<Index, ParticleSystem> index2Grid;

		protected override void InternalInit(out string editorResPath, out KeyValuePair<string, System.Type>[] assets, out System.Action<bool, UnityEngine.Object[]> successCallback)
		{
			transform.localPosition = Vector3.zero;
			transform.localRotation = Quaternion.identity;
			transform.localScale = Vector3.one;

			raycastLayer = LayerMask.GetMask("Water", "Terrain", "Collider");

			if(!splashMat)
			{
				splashMat = new Material(WeatherSystemGeneralInterface.LoadShader(SPLASH_SHADER_NAME));
			}

			grid2Index = new Dictionary<ParticleSystem, Index>(9);
			index2Grid = new Dictionary<Index, ParticleSystem>(9);
			// create a total of 9 splashes forming a 3*3 grid
			for (int i = 0; i < 9; i++)
			{
				// i + 1 skips OutOfRange; each object is named after its starting label, and
				// Resort renames it as labels change.
				GameObject splashGridObj = new GameObject(((Index)(i + 1)).ToString());
				splashGridObj.transform.parent = this.transform;

				ParticleSystem splash = splashGridObj.AddComponent<ParticleSystem>();
				var main = splash.main;
				main.prewarm = false;
				main.loop = true;
				main.startDelay = 0;
				// Apply later overwrites the lifetime, size, particle cap and emission shape.
				main.startLifetime = 0;
				main.startSpeed = 0;
				main.startSize3D = true;
				main.startSizeX = main.startSizeY = main.startSizeZ = 1;
				main.maxParticles = 1;
				// Unity does not allow changing duration while a system is playing, hence the
				// check.
				if (!splash.isPlaying)
				{
					main.duration = 0;
				}

				var emission = splash.emission;
				emission.enabled = true;
				emission.rateOverTime = 1.0f;

				var shape = splash.shape;
				shape.enabled = true;
				shape.shapeType = ParticleSystemShapeType.Box;
				shape.scale = new Vector3(1, 0, 1);

				var textureSheetAnim = splash.textureSheetAnimation;
				textureSheetAnim.enabled = true;
				textureSheetAnim.numTilesX = SEQUENCE_LENGTH;
				textureSheetAnim.numTilesY = 1;
				textureSheetAnim.cycleCount = 1;

				var renderer = splashGridObj.GetComponent<ParticleSystemRenderer>();
				if (renderer != null)
				{
					renderer.renderMode = ParticleSystemRenderMode.Billboard;
					renderer.alignment = ParticleSystemRenderSpace.View;

					// set the materials accordingly
					renderer.sharedMaterial = splashMat;
				}
				// The grids stay inactive until OnEnable, and the component itself is disabled
				// below.
				splashGridObj.gameObject.SetActive(false);

				index2Grid[(Index)(i + 1)] = splash;
				grid2Index[splash] = (Index)(i + 1);
			}

			enabled = false;

			editorResPath = "splashing";
			assets = new KeyValuePair<string, System.Type>[]
			{
				new KeyValuePair<string, System.Type>("Textures/SplashSequence.png", typeof(Texture2D))
			};
			// Binds the first loaded object, the splash sequence texture, to _MainTex.
			successCallback = delegate (bool bLoadResSuc, UnityEngine.Object[] objs)
			{
				splashMat.SetTexture(UNIFORM_SPLASHTEX, objs[0] as Texture2D);
			};
		}

		public void Apply(int maxParticles, int minParticles, float sideLen, float splashSize, float lifeTime, Vector4 intensity)
		{
			this.maxParticles = maxParticles;
			this.minParticles = minParticles;
			this.sideLen = sideLen;
			this.lifeTime = lifeTime;
			this.intensity = intensity;
			this.splashSize = splashSize;

			if (index2Grid != null)
			{
				foreach (KeyValuePair<Index, ParticleSystem> kv in index2Grid)
				{
					var splash = kv.Value;
					var main = splash.main;
					// A random delay for each grid keeps the nine grids from emitting in step.
					main.startDelay = Random.Range(0f, 1f) * DELAY_RANGE;
					main.startLifetime = lifeTime;
					main.startSizeX = main.startSizeY = main.startSizeZ = splashSize;
					if (!splash.isPlaying)
					{
						main.duration = 0;
					}

					var emission = splash.emission;
					// The rate is maxParticles per lifetime, so 3 and 0.2 give 15 per second; the
					// 0.01 floor avoids dividing by zero.
					emission.rateOverTime = maxParticles / Mathf.Max(0.01f, lifeTime);

					var shape = splash.shape;
					if (kv.Key == Index.Center)
					{
						main.maxParticles = maxParticles;
						// The flattened donut, turned 90° about X into the ground plane, has a
						// ring radius of 9.25 and a thickness of 8.75 for sideLen 12. Spawns
						// therefore fall between 0.5 and 18 units from the middle, covering the
						// whole 3×3 area except the BEYOND_RADIUS hole.
						shape.shapeType = ParticleSystemShapeType.Donut;
						shape.rotation = new Vector3(90, 0, 0);
						shape.scale = new Vector3(1, 1, 0);
						shape.donutRadius = (sideLen * 1.5f - BEYOND_RADIUS) * 0.5f;
						shape.radius = shape.donutRadius + BEYOND_RADIUS;
					}
					else
					{
						main.maxParticles = minParticles;
						// Outer cells emit from a flat sideLen square centred on their own
						// position.
						shape.shapeType = ParticleSystemShapeType.Box;
						shape.rotation = new Vector3(0, 0, 0);
						shape.scale = new Vector3(sideLen, 0, sideLen);
					}
				}
			}

			// Repositions the grids at once so the new sideLen spacing takes effect.
			SetTarget(target);

			if (null != splashMat)
			{
				splashMat.SetVector(UNIFORM_INTENSITY, intensity);
				splashMat.SetFloat(UNIFORM_SPLASHSIZE, splashSize);
			}
		}

		public void SetTarget(Transform t)
		{
			this.target = t;
			if (null != target)
			{
				Vector3 pos = target.position;
				// displaceY is negative, so subtracting it lifts the grids by half the splash
				// size.
				float displaceY = -splashSize * 0.5f;
				pos = new Vector3(pos.x, target.position.y - displaceY, pos.z);
				Reposition(pos, sideLen);
			}
			else
			{
				// Without a target, the grid is centred on the world origin.
				Reposition(Vector3.zero, sideLen);
			}
		}

		protected override void OnQualityChanged(Quality q)
		{
			Material tmpMat = splashMat;
			// An unsupported shader forces Low and stores it in _quality, so the switch below
			// takes the Low branch.
			if (tmpMat && tmpMat.shader && !tmpMat.shader.isSupported) _quality = q = Quality.Low;

			switch (q)
			{
				case Quality.Low:
				case Quality.Medium:
					if (tmpMat && tmpMat.shader) tmpMat.shader.maximumLOD = 100;
					// Low and Medium keep splashes at the raycast ground height; High clears both
					// flags, which enables the depth-map block in OnUpdate.
					bUseRaycastHeight = bRestrainHeight = true;
					break;
				case Quality.High:
					if (tmpMat && tmpMat.shader) tmpMat.shader.maximumLOD = 500;
					bUseRaycastHeight = bRestrainHeight = false;
					break;
			}
		}

		protected override void OnUpdate()
		{
			// get matrix for depth test
			if (null != splashMat &&
				!bRestrainHeight &&
				WeatherController.GetInstance().rain &&
				WeatherController.GetInstance().rain.rainMat &&
				WeatherController.GetInstance().rain.rainCollisionCam &&
				WeatherController.GetInstance().rain.rainCollisionCam.targetTexture)
			{
				// This block runs only at High quality, with a rain collision camera that has a
				// target texture. The material gets that camera's depth map, near and far planes,
				// position and projection matrix. It also gets the forward vector with, in w, the
				// cosine between the rain direction and straight down.
				splashMat.SetTexture(WeatherController.GetInstance().rain.UNIFORM_COLLISION_DPEHT_MAP, WeatherController.GetInstance().rain.rainCollisionCam.targetTexture);
				splashMat.SetVector(WeatherController.GetInstance().rain.UNIFORM_AUX_CAM_PARAMS,
							new Vector4(0, 0,
								WeatherController.GetInstance().rain.rainCollisionCam.nearClipPlane,
								WeatherController.GetInstance().rain.rainCollisionCam.farClipPlane));

				Vector3 rainCameraForward = WeatherController.GetInstance().rain.rainCollisionCam.transform.forward;
				float dotRainWithWorldDown = Vector3.Dot((Quaternion.Euler(WeatherController.GetInstance().rain.rainDir) * Vector3.down).normalized, Vector3.down);
				splashMat.SetVector(UNIFORM_RAIN_CAM_FORWARD, new Vector4(rainCameraForward.x, rainCameraForward.y, rainCameraForward.z,
					dotRainWithWorldDown));
				Vector3 rainCameraPos = WeatherController.GetInstance().rain.rainCollisionCam.transform.position;
				splashMat.SetVector(UNIFORM_RAIN_CAM_POS, new Vector4(rainCameraPos.x, rainCameraPos.y, rainCameraPos.z, 0));
				splashMat.SetMatrix(WeatherController.GetInstance().rain.UNIFORM_PROJ_MATRIX,
									WeatherController.GetInstance().rain.GetCameraProjectionMatrix());
			}

			if (null != target)
			{
				// get the current index
				Vector3 centerPos = index2Grid[Index.Center].gameObject.transform.position;
				// The cell is measured from the Center grid's current position, not from the
				// target's last position.
				Index targetPosIdx = GetCurrentIndex(target.position, centerPos, sideLen);
				float displaceY = -splashSize * 0.5f;
				float targetHeightY = target.position.y;
				if (bRestrainHeight && bUseRaycastHeight)
				{
					Vector3 start = target.position;
					// The ray starts 1.8 units above the target and reaches 2000 units down; on a
					// miss, the target's own height is kept.
					start.y += 1.8f;
					RaycastHit hitInfo;
					if (Physics.Raycast(start, Vector3.down, out hitInfo, 2000.0f, raycastLayer))
					{
						targetHeightY = hitInfo.point.y;
					}
				}
				// resort the table so that the center index corresponds to our player
				if (targetPosIdx != Index.OutOfRange)
				{
					if (targetPosIdx != Index.Center)
					{
						Resort(targetPosIdx);
					}
					// The horizontal position comes from the new Center grid, so while the target
					// stays inside the 3×3 area the grids move in whole-cell steps and only the
					// height follows the target.
					centerPos = index2Grid[Index.Center].gameObject.transform.position;
					centerPos.y = targetHeightY - displaceY;
				}
				else
				{
					// Beyond the 3×3 area, the whole grid jumps to the target using the target's
					// own height rather than the raycast one.
					centerPos = target.position;
					centerPos.y -= displaceY;
				}
				Reposition(centerPos, sideLen);
			}
		}
		// get the current grid index according to player's position
		private Index GetCurrentIndex(UnityEngine.Vector3 targetPos, UnityEngine.Vector3 centerPos, float gridSideLen)
		{
			Index index = Index.Center;
			// positions of splash grids are defined relative to the center
			// so we need to minus the targetPos first and divide by sidelength
			Vector3 relativePos = (targetPos - centerPos) / Mathf.Max(0.01f, gridSideLen);
			// With sideLen 12, a target 8 units left and 2 units forward gives (-0.67, 0.17),
			// which lands in Left. Anything beyond ±1.5 cells is OutOfRange. A value of exactly
			// -0.5 counts as the outer cell, while exactly 0.5 counts as the middle.
			if (relativePos.x < -1.5f || relativePos.x > 1.5f ||
				relativePos.z < -1.5f || relativePos.z > 1.5f)
			{
				index = Index.OutOfRange;
			}
			else if (relativePos.x > -1.5f && relativePos.x <= -0.5f)
			{
				if (relativePos.z > -1.5f && relativePos.z <= -0.5f)
				{
					index = Index.BottomLeft;
				}
				else if (relativePos.z > 0.5f && relativePos.z <= 1.5f)
				{
					index = Index.TopLeft;
				}
				else
				{
					index = Index.Left;
				}
			}
			else if (relativePos.x > 0.5f && relativePos.x <= 1.5f)
			{
				if (relativePos.z > -1.5f && relativePos.z <= -0.5f)
				{
					index = Index.BottomRight;
				}
				else if (relativePos.z > 0.5f && relativePos.z <= 1.5f)
				{
					index = Index.TopRight;
				}
				else
				{
					index = Index.Right;
				}
			}
			else
			{
				if (relativePos.z > -1.5f && relativePos.z <= -0.5f)
				{
					index = Index.Bottom;
				}
				else if (relativePos.z > 0.5f && relativePos.z <= 1.5f)
				{
					index = Index.Top;
				}
				else
				{
					index = Index.Center;
				}
			}
			return index;
		}

		private void Resort(Index curIdx)
		{
			// Row curIdx − 1 gives the new label for the grid now labelled i + 1. For example, on
			// moving into Left, the former Left grid becomes Center, Center becomes Right, and the
			// far Right column wraps round to Left. The Center row leaves every label unchanged.
			Index[] table = IndexTransformTable[(int)curIdx - 1];
			for (int i = 0; i < 9; i++)
			{
				// All new labels are written into grid2Index before index2Grid is touched, so
				// every lookup here still sees the old labelling.
				grid2Index[index2Grid[(Index)(i + 1)]] = table[i];
			}
			foreach (KeyValuePair<ParticleSystem, Index> kv in grid2Index)
			{
				// Rebuilds the reverse map, then swaps the emission shape and particle cap, since
				// only Center uses the donut.
				index2Grid[kv.Value] = kv.Key;

				// change corresponding properties according to new index
				var main = kv.Key.main;
				var shape = kv.Key.shape;
				if (kv.Value == Index.Center)
				{
					main.maxParticles = maxParticles;
					shape.shapeType = ParticleSystemShapeType.Donut;
					shape.rotation = new Vector3(90, 0, 0);
					shape.scale = new Vector3(1, 1, 0);
					shape.donutRadius = (sideLen * 1.5f - BEYOND_RADIUS) * 0.5f;
					shape.radius = shape.donutRadius + BEYOND_RADIUS;
				}
				else
				{
					main.maxParticles = minParticles;
					shape.shapeType = ParticleSystemShapeType.Box;
					shape.rotation = new Vector3(0, 0, 0);
					shape.scale = new Vector3(sideLen, 0, sideLen);
				}

				kv.Key.gameObject.name = kv.Value.ToString();
			}
		}

		// move the 9 grids about the current center position respectively
		private void Reposition(UnityEngine.Vector3 centerPos, float sideLen)
		{
			if (null == index2Grid)
				return;

			foreach (KeyValuePair<Index, ParticleSystem> kv in index2Grid)
			{
				// Offsets are in cells: with sideLen 12 and a centre of (0,0,0), TopRight goes to
				// (12,0,12) and Bottom to (0,0,-12).
				kv.Value.gameObject.transform.position = centerPos + PositionTransformTable[(int)kv.Key - 1] * sideLen;
			}
		}

		public void OnEnable()
		{
			// Places the grids around the target before they are shown; the null check skips
			// activation when the grids have not been built.
			SetTarget(target);
			if (index2Grid != null)
			{
				foreach (KeyValuePair<Index, ParticleSystem> kv in index2Grid)
				{
					kv.Value.gameObject.SetActive(true);
				}
			}
		}

		public void OnDisable()
		{
			if (index2Grid != null)
			{
				foreach (KeyValuePair<Index, ParticleSystem> kv in index2Grid)
				{
					kv.Value.gameObject.SetActive(false);
				}
			}
		}
	}
}
