/*
 * Serves icon textures to UITexture components, first as loose textures and later as regions of
 * atlases packed from them. GetTexture looks a "bundle/icon" name up in the atlases, then in the
 * loose textures, and otherwise decodes it from a registered AssetBundle and adds it as a loose
 * texture. Adding textures or changing materials sets a rebuild flag. Update then packs once at
 * least PackGradient loose textures exist and moves each UITexture showing a packed name onto its
 * atlas. ReduceUITextureRef queues a name for release CacheTime seconds after its last UITexture
 * lets go, and Update carries it out unless GetTexture claims the name first.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIDynamicAtlas : MonoBehaviour
{
	/// <summary>
	/// Position and size of one packed texture inside an atlas, copied from the rect the packer
	/// returned for it.
	/// </summary>
	public class TextureAsset
	{
		public float x;

		public float y;

		public float width;

		public float height;

		public string name;
	}

	/// <summary>
	/// A pending delayed release of a name. Update releases it once refCount is 0 and
	/// Time.realtimeSinceStartup reaches removeTime, and resType decides whether the atlas or the
	/// loose texture maps are searched.
	/// </summary>
	public class RemoveResInfo
	{
		public string name;

		public ResType resType;

		public int refCount;

		public float removeTime;
	}

	/// <summary>
	/// One packed atlas texture, the region of each name packed into it, and the UITextures
	/// currently showing one of those regions. Several names in the outer atlasTextureMap point at
	/// the same instance.
	/// </summary>
	public class AtlasTemplate
	{
		public string name;

		public int width;

		public int height;

		public Texture atlasTexture;

		public Dictionary<string, TextureAsset> textureAssetMap = new Dictionary<string, TextureAsset>();

		public Dictionary<UITexture, string> uiTextureMap = new Dictionary<UITexture, string>();

		/// <summary>
		/// Counts UITextures, not names, so it reaches 0 when nothing displays any region even if
		/// rects remain in textureAssetMap.
		/// </summary>
		public int reference
		{
			get
			{
				return uiTextureMap.Count;
			}
		}

		/// <summary>
		/// Assigns the atlas texture only when it differs and is not null, setting resetDC so the
		/// caller rebinds the panel. For an unknown name the UITexture's existing entry is dropped,
		/// which also clears its mainTexture if it pointed at this atlas, and false is returned.
		/// </summary>
		public bool SetTextureByName(UITexture uiTexture, string textureName, ref bool resetDC)
		{
			if (textureAssetMap.ContainsKey(textureName))
			{
				if (uiTexture.mainTexture != atlasTexture && atlasTexture != null)
				{
					uiTexture.mainTexture = atlasTexture;
					resetDC = true;
				}
				if (uiTextureMap.ContainsKey(uiTexture))
				{
					uiTextureMap[uiTexture] = textureName;
				}
				else
				{
					uiTextureMap.Add(uiTexture, textureName);
				}
				return true;
			}
			if (uiTextureMap.ContainsKey(uiTexture))
			{
				ReduceUITextureRef(uiTexture);
			}
			QLog.Log("[warning]warning happen when SetTextureByName in AtlasTemplate, warning message is : textureAssetMap is not contains {0}", textureName);
			return false;
		}

		/// <summary>
		/// Copies the stored rect into outer and makes inner identical, so the region has no
		/// border. Returns false and leaves both rects untouched when the UITexture or its name is
		/// not tracked.
		/// </summary>
		public bool GetouterAndInner(UITexture uiTexture, ref Rect outer, ref Rect inner)
		{
			if (uiTextureMap.ContainsKey(uiTexture))
			{
				string textureName = uiTextureMap[uiTexture];
				if (textureAssetMap.ContainsKey(textureName))
				{
					TextureAsset textureAsset = textureAssetMap[textureName];
					outer.x = textureAsset.x;
					outer.y = textureAsset.y;
					outer.width = textureAsset.width;
					outer.height = textureAsset.height;
					inner = outer;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Callers pass true when CacheTime is 0 or less, so with no cache delay the atlas texture
		/// is destroyed as soon as its last UITexture leaves.
		/// </summary>
		public void ReduceUITextureRef(UITexture uiTexture, bool destoryImmedate = false)
		{
			TryRemoveUITextureRef(uiTexture);
			if (reference == 0 && destoryImmedate)
			{
				Destory();
			}
		}

		public bool IsContains(string textureName)
		{
			return textureAssetMap.ContainsKey(textureName);
		}

		/// <summary>
		/// Drops every UITexture showing the name and the name's region. The whole atlas is
		/// destroyed once no UITexture shows any of its regions.
		/// </summary>
		public void ReleaseTexture(string textureName)
		{
			TryRemoveUITextureRefByName(textureName);
			if (textureAssetMap.ContainsKey(textureName))
			{
				textureAssetMap.Remove(textureName);
			}
			if (reference == 0)
			{
				Destory();
			}
		}

		/// <summary>
		/// Only UITextures still pointing at this atlas have mainTexture cleared, so one already
		/// switched to another texture keeps it.
		/// </summary>
		public void Destory()
		{
			foreach (KeyValuePair<UITexture, string> item in uiTextureMap)
			{
				if (item.Key.mainTexture == atlasTexture)
				{
					item.Key.mainTexture = null;
				}
			}
			uiTextureMap.Clear();
			if (atlasTexture != null)
			{
				Object.DestroyImmediate(atlasTexture);
				atlasTexture = null;
			}
			textureAssetMap.Clear();
		}

		private void TryRemoveUITextureRef(UITexture uiTexture)
		{
			if (uiTextureMap.ContainsKey(uiTexture))
			{
				if (uiTexture.mainTexture == atlasTexture)
				{
					uiTexture.mainTexture = null;
				}
				uiTextureMap.Remove(uiTexture);
			}
		}

		/// <summary>
		/// Matches are collected first and removed afterwards because a Dictionary cannot be
		/// modified while it is being enumerated.
		/// </summary>
		private void TryRemoveUITextureRefByName(string textureName)
		{
			List<UITexture> removedTextures = new List<UITexture>();
			foreach (KeyValuePair<UITexture, string> item in uiTextureMap)
			{
				if (item.Value == textureName)
				{
					if (item.Key.mainTexture == atlasTexture)
					{
						item.Key.mainTexture = null;
					}
					removedTextures.Add(item.Key);
				}
			}
			foreach (UITexture uiTexture in removedTextures)
			{
				uiTextureMap.Remove(uiTexture);
			}
		}
	}

	public enum ResType
	{
		ATLAS = 0,
		ICON = 1
	}

	/// <summary>
	/// Invoked by CreatePack after packing, with success true and a null errorMsg; dynamicName is
	/// the GameObject name.
	/// </summary>
	public delegate void DynamicCreateCallback(string dynamicName, bool success, UIDynamicAtlas dynamicAtlas, string errorMsg);

	public DynamicCreateCallback CompleteCallback;

	/// <summary>
	/// Names packed by the latest CreatePack. UpdateDynamicTexture moves their UITextures onto the
	/// atlas, destroys the loose copies and clears the list.
	/// </summary>
	private List<string> releaseTextures = new List<string>();

	private Dictionary<string, AssetBundle> assetBundleMap = new Dictionary<string, AssetBundle>();

	/// <summary>
	/// Loose, unpacked textures keyed by "bundle/icon" names; only these feed CreatePack.
	/// </summary>
	private Dictionary<string, Texture> iconTextureMap = new Dictionary<string, Texture>();

	/// <summary>
	/// Keyed by each packed name rather than by atlas, so one AtlasTemplate appears under every
	/// name it contains.
	/// </summary>
	private Dictionary<string, AtlasTemplate> atlasTextureMap = new Dictionary<string, AtlasTemplate>();

	/// <summary>
	/// Names waiting for delayed release. ReduceUITextureRef fills it, and GetTexture removes a
	/// name when it shows that name again.
	/// </summary>
	private Dictionary<string, RemoveResInfo> removeRefMap = new Dictionary<string, RemoveResInfo>();

	/// <summary>
	/// Which name each UITexture shows as a loose texture. GetTexture and UpdateDynamicTexture
	/// remove a UITexture from one of these two maps when they add it to the other.
	/// </summary>
	private Dictionary<UITexture, string> uiTextureIconMap = new Dictionary<UITexture, string>();

	private Dictionary<UITexture, string> uiTextureAtlasMap = new Dictionary<UITexture, string>();

	private Material _mainMaterial;

	private Material _grayMaterial;

	private Shader _mainShader;

	private Shader _grayShader;

	/// <summary>
	/// Minimum number of loose textures before a pack is attempted, and the minimum that must
	/// remain for CreatePack to build another atlas.
	/// </summary>
	private int _packGradient = 9;

	/// <summary>
	/// Largest atlas side passed to the packer, and the fallback size from GetSizeByNum.
	/// </summary>
	private int _maxPackerSize = 512;

	/// <summary>
	/// Frames that must pass between pack attempts; _realFrame counts frames since the last
	/// attempt.
	/// </summary>
	private int _packFrame = 1;

	/// <summary>
	/// Appended to each atlas name so that successive atlases from this component get distinct
	/// names.
	/// </summary>
	private int _currentAtlasId = 1;

	/// <summary>
	/// Seconds of real time an unused name stays loaded before Update releases it.
	/// </summary>
	private float _cacheTime;

	private int _realFrame;

	private bool _rebuild;

	private bool _canUpdateDynamic = true;

	/// <summary>
	/// Maps an atlas size to the largest icon count that size serves; read by GetSizeByNum.
	/// </summary>
	private Dictionary<int, int> levelNum = new Dictionary<int, int>();

	public UnityEngine.Material MainMaterial
	{
		get
		{
			return _mainMaterial;
		}
		set
		{
			// Only a real change sets _rebuild, as in the three setters below, so reassigning the
			// same value does not trigger another pack attempt.
			if (_mainMaterial != value)
			{
				_mainMaterial = value;
				_rebuild = true;
			}
		}
	}

	public UnityEngine.Material GrayMaterial
	{
		get
		{
			return _grayMaterial;
		}
		set
		{
			if (_grayMaterial != value)
			{
				_grayMaterial = value;
				_rebuild = true;
			}
		}
	}

	public UnityEngine.Shader MainShader
	{
		get
		{
			return _mainShader;
		}
		set
		{
			if (_mainShader != value)
			{
				_mainShader = value;
				_rebuild = true;
			}
		}
	}

	public UnityEngine.Shader GrayShader
	{
		get
		{
			return _grayShader;
		}
		set
		{
			if (_grayShader != value)
			{
				_grayShader = value;
				_rebuild = true;
			}
		}
	}

	public Dictionary<int, int> LevelNums
	{
		get
		{
			return levelNum;
		}
		set
		{
			levelNum = value;
		}
	}

	public float CacheTime
	{
		get
		{
			return _cacheTime;
		}
		set
		{
			_cacheTime = value;
		}
	}

	/// <summary>
	/// Counts UITextures shown from this component, loose and packed together.
	/// </summary>
	public int ReferenceCount
	{
		get
		{
			return uiTextureIconMap.Count + uiTextureAtlasMap.Count;
		}
	}

	public int PackGradient
	{
		get
		{
			return _packGradient;
		}
		set
		{
			_packGradient = value;
		}
	}

	public int MaxAtlasSize
	{
		get
		{
			return _maxPackerSize;
		}
		set
		{
			// Unlike the material and shader setters, a new size does not set _rebuild, so it
			// takes effect at the next pack that something else triggers.
			if (_maxPackerSize != value)
			{
				_maxPackerSize = value;
			}
		}
	}

	public bool CanUpdateDynamic
	{
		get
		{
			return _canUpdateDynamic;
		}
		set
		{
			_canUpdateDynamic = value;
		}
	}

	/// <summary>
	/// Rejects null or empty names, null bundles and duplicate names with a logged error, so an
	/// existing bundle is never replaced; UnloadAssetBundle must remove it first.
	/// </summary>
	public bool AddAssetBundle(string name, AssetBundle bundle)
	{
		if (string.IsNullOrEmpty(name) || bundle == null)
		{
			QLog.LogError("[error]error happen when AddAssetBundle in UIDynamicAtlas, error message is : name is NullOrEmpty or bundle is null");
			return false;
		}
		if (assetBundleMap.ContainsKey(name))
		{
			QLog.LogError("[error]error happen when AddAssetBundle in UIDynamicAtlas, error message is : add {0} when assetBundleMap contains a key named {1}", name, name);
			return false;
		}
		assetBundleMap.Add(name, bundle);
		return true;
	}

	public bool ContainAssetBundle(string bundleName)
	{
		return assetBundleMap.ContainsKey(bundleName);
	}

	/// <summary>
	/// Only forgets the bundle; AssetBundle.Unload is not called, and an unknown name still returns
	/// true.
	/// </summary>
	public bool UnloadAssetBundle(string name)
	{
		if (assetBundleMap.ContainsKey(name))
		{
			assetBundleMap.Remove(name);
		}
		return true;
	}

	public bool HasAssetBundle()
	{
		return assetBundleMap.Count > 0;
	}

	public AssetBundle GetAssetBundle(string bundleName)
	{
		if (!string.IsNullOrEmpty(bundleName) && assetBundleMap != null && assetBundleMap.Count > 0 && assetBundleMap.ContainsKey(bundleName))
		{
			return assetBundleMap[bundleName];
		}
		return null;
	}

	/// <summary>
	/// _realFrame starts past _packFrame so the first Update may pack at once. Assigning the
	/// defaults through the properties sets _rebuild, so that first Update runs
	/// UpdateDynamicTexture, which just clears the flag while fewer than PackGradient textures are
	/// loaded.
	/// </summary>
	public void Awake()
	{
		_realFrame = _packFrame + 1;
		if (MainMaterial == null)
		{
			MainMaterial = new Material(ResCommon.instance.findShader("Unlit/Transparent Colored"));
		}
		if (MainShader == null)
		{
			MainShader = ResCommon.instance.findShader("Unlit/Transparent Colored");
		}
		if (GrayShader == null)
		{
			GrayShader = ResCommon.instance.findShader("Unlit/Transparent Colored_Gray");
		}
		if (GrayMaterial == null)
		{
			GrayMaterial = new Material(ResCommon.instance.findShader("Unlit/Transparent Colored_Gray"));
		}
	}

	public void Update()
	{
		_realFrame++;
		// UpdateDynamicTexture repeats this frame and flag check itself, so a direct call outside
		// Update obeys the same throttle.
		if (_realFrame >= _packFrame && _rebuild)
		{
			UpdateDynamicTexture();
		}
		if (removeRefMap.Count <= 0)
		{
			return;
		}
		// An entry is acted on only when refCount is 0 and its deadline has passed. For example,
		// queued at 100 s with CacheTime 30, it is released on the first frame at or after 130 s.
		// The release methods do nothing for names already gone from their maps.
		foreach (KeyValuePair<string, RemoveResInfo> item in removeRefMap)
		{
			if (item.Value.refCount == 0 && item.Value.removeTime <= Time.realtimeSinceStartup)
			{
				if (item.Value.resType == ResType.ATLAS)
				{
					TryReleaseTextureFromAtlas(item.Key);
				}
				if (item.Value.resType == ResType.ICON)
				{
					TryReleaseTextureFromIcon(item.Key);
				}
			}
		}
	}

	public void OnDestroy()
	{
		// Release destroys the textures and materials this component holds before the GameObject
		// itself is destroyed.
		Release();
		Object.Destroy(base.gameObject);
	}

	/// <summary>
	/// Keyed by tex.name, so the caller must name the texture first, as GetTexture does with its
	/// "bundle/icon" key. A name that is already loose or packed is ignored with a warning, and the
	/// new texture is not stored.
	/// </summary>
	public void AddTexture(Texture tex)
	{
		string textureName = tex.name;
		if (iconTextureMap.ContainsKey(textureName) || atlasTextureMap.ContainsKey(textureName))
		{
			QLog.Log("[warning]warning happen when AddTexture in UIDynamicAtlas, warning message is : add a textName {0} which is already in dynamic", textureName);
			return;
		}
		ReleaseTexture(textureName);
		iconTextureMap.Add(textureName, tex);
		// Requests a pack attempt on the next Update.
		_rebuild = true;
	}

	/// <summary>
	/// Tries both maps because a name may be loose, packed or neither; each attempt does nothing
	/// when its map lacks the name.
	/// </summary>
	public void ReleaseTexture(string textureName)
	{
		TryReleaseTextureFromIcon(textureName);
		TryReleaseTextureFromAtlas(textureName);
	}

	/// <summary>
	/// Stops tracking the UITexture and, when no other UITexture still shows the same name, queues
	/// that name in removeRefMap for release CacheTime seconds from now. The UITexture's
	/// mainTexture is not changed here.
	/// </summary>
	public void ReduceUITextureRef(UITexture uiTexture)
	{
		if (uiTexture != null)
		{
			if (uiTextureIconMap.ContainsKey(uiTexture))
			{
				string iconName = uiTextureIconMap[uiTexture];
				uiTextureIconMap.Remove(uiTexture);
				// The loop stops at the first other user, so the count is only ever 0 or 1 and
				// works as a found flag.
				int iconRefCount = 0;
				foreach (KeyValuePair<UITexture, string> item in uiTextureIconMap)
				{
					if (item.Value == iconName)
					{
						iconRefCount++;
						break;
					}
				}
				if (iconRefCount == 0)
				{
					// An existing entry is reused with its timer restarted, so the delay always
					// runs a full CacheTime from the latest release.
					if (!removeRefMap.ContainsKey(iconName))
					{
						RemoveResInfo removeResInfo = new RemoveResInfo();
						removeResInfo.name = iconName;
						removeResInfo.refCount = 0;
						removeResInfo.resType = ResType.ICON;
						removeResInfo.removeTime = Time.realtimeSinceStartup + CacheTime;
						removeRefMap.Add(iconName, removeResInfo);
					}
					else
					{
						removeRefMap[iconName].resType = ResType.ICON;
						removeRefMap[iconName].refCount = 0;
						removeRefMap[iconName].removeTime = Time.realtimeSinceStartup + CacheTime;
					}
				}
			}
			// The same queueing is then repeated for the atlas map; a UITexture not tracked there
			// returns after the icon part.
			if (!uiTextureAtlasMap.ContainsKey(uiTexture))
			{
				return;
			}
			string atlasName = uiTextureAtlasMap[uiTexture];
			uiTextureAtlasMap.Remove(uiTexture);
			int atlasRefCount = 0;
			foreach (KeyValuePair<UITexture, string> item in uiTextureAtlasMap)
			{
				if (item.Value == atlasName)
				{
					atlasRefCount++;
					break;
				}
			}
			if (atlasRefCount == 0)
			{
				if (!removeRefMap.ContainsKey(atlasName))
				{
					RemoveResInfo removeResInfo = new RemoveResInfo();
					removeResInfo.name = atlasName;
					removeResInfo.refCount = 0;
					removeResInfo.resType = ResType.ATLAS;
					removeResInfo.removeTime = Time.realtimeSinceStartup + CacheTime;
					removeRefMap.Add(atlasName, removeResInfo);
				}
				else
				{
					removeRefMap[atlasName].resType = ResType.ATLAS;
					removeRefMap[atlasName].refCount = 0;
					removeRefMap[atlasName].removeTime = Time.realtimeSinceStartup + CacheTime;
				}
			}
		}
	}

	/// <summary>
	/// Destroys every atlas, every loose texture and both materials, then empties the maps. With
	/// destoryUITexture true the tracked UITexture components are destroyed too. Bundles are only
	/// forgotten, and shaders are only unassigned.
	/// </summary>
	public void Release(bool destoryUITexture = false)
	{
		foreach (KeyValuePair<string, AtlasTemplate> item in atlasTextureMap)
		{
			if (item.Value != null)
			{
				item.Value.Destory();
			}
		}
		atlasTextureMap.Clear();
		foreach (KeyValuePair<string, Texture> item in iconTextureMap)
		{
			if (item.Value != null)
			{
				Object.DestroyImmediate(item.Value);
			}
		}
		iconTextureMap.Clear();
		foreach (KeyValuePair<UITexture, string> item in uiTextureIconMap)
		{
			if (item.Key != null && destoryUITexture)
			{
				Object.DestroyImmediate(item.Key);
			}
		}
		uiTextureIconMap.Clear();
		foreach (KeyValuePair<UITexture, string> item in uiTextureAtlasMap)
		{
			if (item.Key != null && destoryUITexture)
			{
				Object.DestroyImmediate(item.Key);
			}
		}
		uiTextureAtlasMap.Clear();
		assetBundleMap.Clear();
		if (MainMaterial != null)
		{
			Object.DestroyImmediate(_mainMaterial);
			_mainMaterial = null;
		}
		if (GrayMaterial != null)
		{
			Object.DestroyImmediate(_grayMaterial);
			_grayMaterial = null;
		}
		_mainShader = null;
		_grayShader = null;
		levelNum.Clear();
	}

	/// <summary>
	/// Returns the component to an empty state for reuse without destroying UITextures. Awake does
	/// not run again, so materials and shaders stay null until assigned, and SetMaterialAndShader
	/// then leaves a UITexture's material and shader unchanged.
	/// </summary>
	public void Reset()
	{
		Release(destoryUITexture: false);
		_realFrame = 0;
		_rebuild = false;
		base.name = string.Empty;
		_canUpdateDynamic = true;
	}

	/// <summary>
	/// Returns true only when a pack ran. Below PackGradient loose textures the request is dropped
	/// rather than retried, so another AddTexture or material change is needed before the next
	/// attempt.
	/// </summary>
	public bool UpdateDynamicTexture()
	{
		if (_realFrame < _packFrame || !_rebuild)
		{
			return false;
		}
		if (iconTextureMap.Count < _packGradient)
		{
			_realFrame = 0;
			_rebuild = false;
			return false;
		}
		// CreatePack works on a copy, so it sees a fixed snapshot of the loose textures.
		Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
		foreach (KeyValuePair<string, Texture> item in iconTextureMap)
		{
			textures.Add(item.Key, item.Value);
		}
		if (CreatePack(textures))
		{
			_realFrame = 0;
			_rebuild = false;
			if (releaseTextures != null && releaseTextures.Count > 0)
			{
				// Each UITexture showing a packed name is moved onto the atlas before the loose
				// copies are destroyed. The moved ones are removed from uiTextureIconMap first, so
				// TryReleaseTextureFromIcon below does not clear them.
				List<UITexture> packedTextures = new List<UITexture>();
				foreach (KeyValuePair<UITexture, string> item in uiTextureIconMap)
				{
					if (releaseTextures.Contains(item.Value))
					{
						UITexture uiTexture = item.Key;
						bool resetDC = false;
						if (SetUITextureFromAtlasTexture(uiTexture, ref resetDC, item.Value))
						{
							packedTextures.Add(uiTexture);
							if (resetDC)
							{
								uiTexture.RebindPanel();
							}
						}
					}
				}
				foreach (UITexture uiTexture in packedTextures)
				{
					uiTextureIconMap.Remove(uiTexture);
				}
				// Destroys the loose copies; any UITexture that could not be moved and still
				// points at one has its mainTexture cleared.
				foreach (string releaseTexture in releaseTextures)
				{
					TryReleaseTextureFromIcon(releaseTexture);
				}
				releaseTextures.Clear();
			}
			textures.Clear();
			return true;
		}
		return false;
	}

	/// <summary>
	/// Resolves bundleName + "/" + iconName, for example "icons/sword", in three stages: packed
	/// atlas, loose texture, then the AssetBundle. Returns true when the UITexture now shows the
	/// texture.
	/// </summary>
	public bool GetTexture(string bundleName, string iconName, UITexture uiTexture)
	{
		bool found = false;
		bool resetDC = false;
		string textureName = bundleName + "/" + iconName;
		Texture iconTexture = null;
		if (atlasTextureMap.ContainsKey(textureName))
		{
			// A packed hit takes priority, and the UITexture is then dropped from the icon map so
			// it is tracked only as packed.
			found = SetUITextureFromAtlasTexture(uiTexture, ref resetDC, textureName);
			if (found)
			{
				if (uiTextureIconMap.ContainsKey(uiTexture))
				{
					uiTextureIconMap.Remove(uiTexture);
				}
			}
			else
			{
				QLog.Log("[warning]warning when GetTexture in UIDynamicAtlas, warning message is : get texture error while atlasTextureMap contains {0}", textureName);
			}
		}
		if (!found && iconTextureMap.TryGetValue(textureName, out iconTexture) && iconTexture != null)
		{
			// Showing the name again cancels any pending delayed release.
			if (removeRefMap.ContainsKey(textureName))
			{
				removeRefMap.Remove(textureName);
			}
			if (uiTexture.mainTexture != iconTexture)
			{
				uiTexture.mainTexture = iconTexture;
				resetDC = true;
			}
			SetMaterialAndShader(uiTexture, ref resetDC);
			uiTexture.useDynamicAtlas = false;
			string atlasName = null;
			AtlasTemplate atlasTemplate = null;
			// If the UITexture last showed a packed name, it is dropped from that atlas; with
			// CacheTime 0 or less the atlas is destroyed once nothing shows it.
			if (uiTextureAtlasMap.TryGetValue(uiTexture, out atlasName))
			{
				if (atlasTextureMap.TryGetValue(atlasName, out atlasTemplate) && atlasTemplate != null)
				{
					atlasTemplate.ReduceUITextureRef(uiTexture, CacheTime <= 0f);
				}
				uiTextureAtlasMap.Remove(uiTexture);
			}
			if (!uiTextureIconMap.ContainsKey(uiTexture))
			{
				uiTextureIconMap.Add(uiTexture, textureName);
			}
			else
			{
				uiTextureIconMap[uiTexture] = textureName;
			}
			found = true;
		}
		if (found)
		{
			uiTexture.dynamicAtlas = this;
			if (resetDC)
			{
				// resetDC is set by any change to mainTexture, material or shader, and the panel
				// is rebound only then.
				uiTexture.RebindPanel();
			}
		}
		else if (atlasTextureMap.ContainsKey(textureName) || iconTextureMap.ContainsKey(textureName))
		{
			// Reached when the name is present but could not be shown, such as a loose entry whose
			// texture is null. Loading it again would be rejected by AddTexture as a duplicate, so
			// the call fails here.
			QLog.LogError("[error]error happen when GetTexture in UIDynamicAtlas, error message is : get texture error while atlasTextureMap or iconTextureMap contains {0}", textureName);
			return false;
		}
		if (!found)
		{
			AssetBundle bundle = null;
			if (assetBundleMap.TryGetValue(bundleName, out bundle) && bundle != null)
			{
				if (bundle.Contains(iconName))
				{
					// Icons are stored as TextAsset bytes and decoded by
					// ResCommon.instance.convertWebpTexture. Without that converter nothing is
					// decoded and GetTexture returns false.
					TextAsset textAsset = bundle.LoadAsset(iconName) as TextAsset;
					if (textAsset != null)
					{
						Texture2D decodedTexture = null;
						if (ResCommon.instance.convertWebpTexture != null)
						{
							decodedTexture = ResCommon.instance.convertWebpTexture.Invoke(textAsset.bytes, 4, true, false);
						}
						// The TextAsset is unloaded once its bytes are handed off, whether or not
						// decoding produced a texture.
						Resources.UnloadAsset(textAsset);
						if (decodedTexture != null)
						{
							// Naming the texture with the full key lets AddTexture store it where
							// the recursive GetTexture finds it on the loose path, so the
							// recursion goes only one level deep.
							decodedTexture.name = textureName;
							AddTexture(decodedTexture);
							found = GetTexture(bundleName, iconName, uiTexture);
						}
					}
				}
				else
				{
					QLog.LogError("[error]error happen when GetTexture in UIDynamicAtlas, error message is : AssetBundle named {0} not contains {1}", bundleName, iconName);
				}
			}
			else
			{
				QLog.LogError("[error]error happen when GetTexture in UIDynamicAtlas, error message is : without a AssetBundle named {0} in assetBundleMap or AssetBundle named {1} is null", bundleName, bundleName);
			}
		}
		return found;
	}

	public bool GetouterAndInner(UITexture uiTexture, ref Rect outer, ref Rect inner)
	{
		// Only packed UITextures have a region; for loose ones this returns false.
		if (uiTextureAtlasMap.ContainsKey(uiTexture))
		{
			string atlasName = uiTextureAtlasMap[uiTexture];
			AtlasTemplate atlasTemplate = null;
			if (atlasTextureMap.TryGetValue(atlasName, out atlasTemplate) && atlasTemplate != null)
			{
				return atlasTemplate.GetouterAndInner(uiTexture, ref outer, ref inner);
			}
		}
		return false;
	}

	/// <summary>
	/// Clears every UITexture showing the name off the atlas, then lets the template drop the
	/// region. The template destroys the atlas texture if no UITexture shows any region, and the
	/// name's atlasTextureMap entry is removed either way.
	/// </summary>
	private void TryReleaseTextureFromAtlas(string textureName)
	{
		if (atlasTextureMap.ContainsKey(textureName))
		{
			AtlasTemplate atlasTemplate = atlasTextureMap[textureName];
			Texture mTexture = atlasTemplate.atlasTexture;
			List<UITexture> removedTextures = new List<UITexture>();
			foreach (KeyValuePair<UITexture, string> item in uiTextureAtlasMap)
			{
				if (item.Value == textureName)
				{
					if (item.Key.mainTexture != null && item.Key.mainTexture == mTexture)
					{
						item.Key.mainTexture = null;
					}
					removedTextures.Add(item.Key);
				}
			}
			foreach (UITexture uiTexture in removedTextures)
			{
				uiTextureAtlasMap.Remove(uiTexture);
			}
			if (atlasTemplate != null)
			{
				atlasTemplate.ReleaseTexture(textureName);
			}
			atlasTextureMap.Remove(textureName);
		}
	}

	/// <summary>
	/// Clears mainTexture on each UITexture still showing the texture, stops tracking them, and
	/// destroys the texture immediately.
	/// </summary>
	private void TryReleaseTextureFromIcon(string textureName)
	{
		if (iconTextureMap.ContainsKey(textureName))
		{
			Texture texture = iconTextureMap[textureName];
			List<UITexture> removedTextures = new List<UITexture>();
			foreach (KeyValuePair<UITexture, string> item in uiTextureIconMap)
			{
				if (item.Value == textureName)
				{
					if (item.Key.mainTexture != null && item.Key.mainTexture == texture)
					{
						item.Key.mainTexture = null;
					}
					removedTextures.Add(item.Key);
				}
			}
			if (removedTextures.Count > 0)
			{
				foreach (UITexture uiTexture in removedTextures)
				{
					uiTextureIconMap.Remove(uiTexture);
				}
			}
			if (texture != null)
			{
				Object.DestroyImmediate(texture);
				texture = null;
			}
			iconTextureMap.Remove(textureName);
		}
	}

	/// <summary>
	/// Packs the snapshot into as many atlases as it can. Each pass hands all remaining textures to
	/// RectanglePacker, starting at 64x64 and capped at MaxAtlasSize, and treats the returned rects
	/// as the first rects.Count textures in order. For example, with 20 textures and 12 placed, the
	/// 8 left are below 9 and stay loose. An empty rect list ends the loop.
	/// </summary>
	private bool CreatePack(Dictionary<string, Texture> allTextures)
	{
		List<Texture2D> textures = new List<Texture2D>();
		List<string> textureNames = new List<string>();
		List<Rect> rects = new List<Rect>();
		foreach (KeyValuePair<string, Texture> allTexture in allTextures)
		{
			// The cast requires every loose texture to be a Texture2D; any other Texture type
			// throws here.
			textures.Add((Texture2D)allTexture.Value);
			textureNames.Add(allTexture.Key);
		}
		while (textures.Count >= _packGradient)
		{
			AtlasTemplate atlasTemplate = new AtlasTemplate();
			atlasTemplate.name = base.name + " atlasTexture " + _currentAtlasId;
			_currentAtlasId++;
			Texture2D tex = null;
			int requiredWidth = 64;
			int requiredHeight = 64;
			RectanglePacker.PackTextures(ref tex, textures, ref requiredWidth, ref requiredHeight, 1, MaxAtlasSize, rects);
			atlasTemplate.width = requiredWidth;
			atlasTemplate.height = requiredHeight;
			if (rects.Count > 0)
			{
				for (int i = 0; i < rects.Count; i++)
				{
					Rect rect = rects[i];
					TextureAsset textureAsset = new TextureAsset();
					textureAsset.x = rect.x;
					textureAsset.y = rect.y;
					textureAsset.width = rect.width;
					textureAsset.height = rect.height;
					textureAsset.name = textureNames[i];
					if (!atlasTemplate.textureAssetMap.ContainsKey(textureNames[i]))
					{
						atlasTemplate.textureAssetMap.Add(textureNames[i], textureAsset);
					}
					else
					{
						atlasTemplate.textureAssetMap[textureNames[i]] = textureAsset;
					}
					if (atlasTextureMap.ContainsKey(textureNames[i]))
					{
						atlasTextureMap[textureNames[i]] = atlasTemplate;
					}
					else
					{
						atlasTextureMap.Add(textureNames[i], atlasTemplate);
					}
					releaseTextures.Add(textureNames[i]);
				}
				// Removing backwards from rects.Count-1 to 0 deletes the packed prefix without
				// shifting indices that are still to be removed.
				for (int i = rects.Count - 1; i >= 0; i--)
				{
					textures.RemoveAt(i);
					textureNames.RemoveAt(i);
				}
				tex.name = atlasTemplate.name;
				atlasTemplate.atlasTexture = tex;
				continue;
			}
			break;
		}
		// The callback reports success even when no atlas was built, and CreatePack returns true
		// in every case.
		if (CompleteCallback != null)
		{
			CompleteCallback(base.name, success: true, this, null);
		}
		return true;
	}

	/// <summary>
	/// Gray UITextures get GrayMaterial and GrayShader, all others the main pair. Material and
	/// shader are checked separately, a null default leaves that property as it is, and every
	/// actual change sets resetDC.
	/// </summary>
	private void SetMaterialAndShader(UITexture uiTexture, ref bool resetDC)
	{
		if (uiTexture.Gray && GrayMaterial != null && uiTexture.material != GrayMaterial)
		{
			uiTexture.material = GrayMaterial;
			resetDC = true;
		}
		if (!uiTexture.Gray && MainMaterial != null && uiTexture.material != MainMaterial)
		{
			uiTexture.material = MainMaterial;
			resetDC = true;
		}
		if (uiTexture.Gray && GrayShader != null && uiTexture.shader != GrayShader)
		{
			uiTexture.shader = GrayShader;
			resetDC = true;
		}
		if (!uiTexture.Gray && MainShader != null && uiTexture.shader != MainShader)
		{
			uiTexture.shader = MainShader;
			resetDC = true;
		}
	}

	/// <summary>
	/// A UITexture already showing this exact name returns true at once with resetDC untouched. One
	/// showing another packed name is first dropped from the old name's atlas. A name whose
	/// template no longer holds its region is removed from atlasTextureMap.
	/// </summary>
	private bool SetUITextureFromAtlasTexture(UITexture uiTexture, ref bool resetDC, string textureName)
	{
		AtlasTemplate atlasTemplate = null;
		if (atlasTextureMap.TryGetValue(textureName, out atlasTemplate))
		{
			if (atlasTemplate.IsContains(textureName))
			{
				if (uiTextureAtlasMap.ContainsKey(uiTexture))
				{
					string oldTextureName = uiTextureAtlasMap[uiTexture];
					if (oldTextureName != textureName)
					{
						AtlasTemplate oldAtlasTemplate = null;
						if (atlasTextureMap.TryGetValue(oldTextureName, out oldAtlasTemplate) && oldAtlasTemplate != null)
						{
							oldAtlasTemplate.ReduceUITextureRef(uiTexture, CacheTime <= 0f);
						}
					}
					else
					{
						return true;
					}
				}
				if (atlasTemplate.SetTextureByName(uiTexture, textureName, ref resetDC))
				{
					if (removeRefMap.ContainsKey(textureName))
					{
						removeRefMap.Remove(textureName);
					}
					uiTexture.useDynamicAtlas = true;
					SetMaterialAndShader(uiTexture, ref resetDC);
					if (uiTextureAtlasMap.ContainsKey(uiTexture))
					{
						uiTextureAtlasMap[uiTexture] = textureName;
					}
					else
					{
						uiTextureAtlasMap.Add(uiTexture, textureName);
					}
					return true;
				}
				QLog.Log("[error]error happen when SetUITextureFromAtlasTexture DynamicAtlas, error message is atlasTemp.SetTextureByName not success");
			}
			else
			{
				QLog.Log("[error]error happen when SetUITextureFromAtlasTexture DynamicAtlas, error message is {0} is not contains in atlasTemp, remove {0} from atlasTextureMap", textureName, textureName);
				atlasTextureMap.Remove(textureName);
			}
		}
		return false;
	}

	/// <summary>
	/// Picks a side from the rect count via GetSizeByNum, widens it to _maxPackerSize for any rect
	/// larger than that side, or yields -1 for a rect larger than _maxPackerSize. For example, with
	/// a count size of 128, a rect 200 wide raises the size to 512.
	/// </summary>
	private int GetAtlasSize(List<Rect> rectangles)
	{
		int count = rectangles.Count;
		int size = GetSizeByNum(count);
		foreach (Rect rectangle in rectangles)
		{
			if (!(rectangle.width <= size) || !(rectangle.height <= size))
			{
				size = ((!(rectangle.width > _maxPackerSize) && !(rectangle.height > _maxPackerSize)) ? _maxPackerSize : (-1));
			}
		}
		return size;
	}

	/// <summary>
	/// Returns the key of the first levelNum entry, in enumeration order, whose value is at least
	/// iconNum. For example, with {128: 4, 256: 16} and 10 icons, 128 is skipped and 256 returned.
	/// A null or empty levelNum, or no match, gives _maxPackerSize.
	/// </summary>
	private int GetSizeByNum(int iconNum)
	{
		if (levelNum != null && levelNum.Count > 0)
		{
			foreach (KeyValuePair<int, int> item in levelNum)
			{
				if (iconNum <= item.Value)
				{
					return item.Key;
				}
			}
		}
		return _maxPackerSize;
	}
}
