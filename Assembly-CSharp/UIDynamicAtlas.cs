using System.Collections.Generic;
using UnityEngine;

public class UIDynamicAtlas : MonoBehaviour
{
	public class TextureAsset
	{
		public float x;

		public float y;

		public float width;

		public float height;

		public string name;
	}

	public class RemoveResInfo
	{
		public string name;

		public ResType resType;

		public int refCount;

		public float removeTime;
	}

	public class AtlasTemplate
	{
		public string name;

		public int width;

		public int height;

		public Texture atlasTexture;

		public Dictionary<string, TextureAsset> textureAssetMap = new Dictionary<string, TextureAsset>();

		public Dictionary<UITexture, string> uiTextureMap = new Dictionary<UITexture, string>();

		public int reference
		{
			get
			{
				return uiTextureMap.Count;
			}
		}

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

		public bool GetouterAndInner(UITexture uiTexture, ref Rect outer, ref Rect inner)
		{
			if (uiTextureMap.ContainsKey(uiTexture))
			{
				string text = uiTextureMap[uiTexture];
				if (textureAssetMap.ContainsKey(text))
				{
					TextureAsset textureAsset = textureAssetMap[text];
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

		private void TryRemoveUITextureRefByName(string textureName)
		{
			List<UITexture> list = new List<UITexture>();
			foreach (KeyValuePair<UITexture, string> item in uiTextureMap)
			{
				if (item.Value == textureName)
				{
					if (item.Key.mainTexture == atlasTexture)
					{
						item.Key.mainTexture = null;
					}
					list.Add(item.Key);
				}
			}
			foreach (UITexture item2 in list)
			{
				uiTextureMap.Remove(item2);
			}
		}
	}

	public enum ResType
	{
		ATLAS = 0,
		ICON = 1
	}

	public delegate void DynamicCreateCallback(string dynamicName, bool success, UIDynamicAtlas dynamicAtlas, string errorMsg);

	public DynamicCreateCallback CompleteCallback;

	private List<string> releaseTextures = new List<string>();

	private Dictionary<string, AssetBundle> assetBundleMap = new Dictionary<string, AssetBundle>();

	private Dictionary<string, Texture> iconTextureMap = new Dictionary<string, Texture>();

	private Dictionary<string, AtlasTemplate> atlasTextureMap = new Dictionary<string, AtlasTemplate>();

	private Dictionary<string, RemoveResInfo> removeRefMap = new Dictionary<string, RemoveResInfo>();

	private Dictionary<UITexture, string> uiTextureIconMap = new Dictionary<UITexture, string>();

	private Dictionary<UITexture, string> uiTextureAtlasMap = new Dictionary<UITexture, string>();

	private Material _mainMaterial;

	private Material _grayMaterial;

	private Shader _mainShader;

	private Shader _grayShader;

	private int _packGradient = 9;

	private int _maxPackerSize = 512;

	private int _packFrame = 1;

	private int _currentAtlasId = 1;

	private float _cacheTime;

	private int _realFrame;

	private bool _rebuild;

	private bool _canUpdateDynamic = true;

	private Dictionary<int, int> levelNum = new Dictionary<int, int>();

	public UnityEngine.Material MainMaterial
	{
		get
		{
			return _mainMaterial;
		}
		set
		{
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
		if (_realFrame >= _packFrame && _rebuild)
		{
			UpdateDynamicTexture();
		}
		if (removeRefMap.Count <= 0)
		{
			return;
		}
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
		Release();
		Object.Destroy(base.gameObject);
	}

	public void AddTexture(Texture tex)
	{
		string text = tex.name;
		if (iconTextureMap.ContainsKey(text) || atlasTextureMap.ContainsKey(text))
		{
			QLog.Log("[warning]warning happen when AddTexture in UIDynamicAtlas, warning message is : add a textName {0} which is already in dynamic", text);
			return;
		}
		ReleaseTexture(text);
		iconTextureMap.Add(text, tex);
		_rebuild = true;
	}

	public void ReleaseTexture(string textureName)
	{
		TryReleaseTextureFromIcon(textureName);
		TryReleaseTextureFromAtlas(textureName);
	}

	public void ReduceUITextureRef(UITexture uiTexture)
	{
		if (uiTexture != null)
		{
			if (uiTextureIconMap.ContainsKey(uiTexture))
			{
				string text = uiTextureIconMap[uiTexture];
				uiTextureIconMap.Remove(uiTexture);
				int num = 0;
				foreach (KeyValuePair<UITexture, string> item in uiTextureIconMap)
				{
					if (item.Value == text)
					{
						num++;
						break;
					}
				}
				if (num == 0)
				{
					if (!removeRefMap.ContainsKey(text))
					{
						RemoveResInfo removeResInfo = new RemoveResInfo();
						removeResInfo.name = text;
						removeResInfo.refCount = 0;
						removeResInfo.resType = ResType.ICON;
						removeResInfo.removeTime = Time.realtimeSinceStartup + CacheTime;
						removeRefMap.Add(text, removeResInfo);
					}
					else
					{
						removeRefMap[text].resType = ResType.ICON;
						removeRefMap[text].refCount = 0;
						removeRefMap[text].removeTime = Time.realtimeSinceStartup + CacheTime;
					}
				}
			}
			if (!uiTextureAtlasMap.ContainsKey(uiTexture))
			{
				return;
			}
			string text2 = uiTextureAtlasMap[uiTexture];
			uiTextureAtlasMap.Remove(uiTexture);
			int num2 = 0;
			foreach (KeyValuePair<UITexture, string> item2 in uiTextureAtlasMap)
			{
				if (item2.Value == text2)
				{
					num2++;
					break;
				}
			}
			if (num2 == 0)
			{
				if (!removeRefMap.ContainsKey(text2))
				{
					RemoveResInfo removeResInfo2 = new RemoveResInfo();
					removeResInfo2.name = text2;
					removeResInfo2.refCount = 0;
					removeResInfo2.resType = ResType.ATLAS;
					removeResInfo2.removeTime = Time.realtimeSinceStartup + CacheTime;
					removeRefMap.Add(text2, removeResInfo2);
				}
				else
				{
					removeRefMap[text2].resType = ResType.ATLAS;
					removeRefMap[text2].refCount = 0;
					removeRefMap[text2].removeTime = Time.realtimeSinceStartup + CacheTime;
				}
			}
		}
	}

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
		foreach (KeyValuePair<string, Texture> item2 in iconTextureMap)
		{
			if (item2.Value != null)
			{
				Object.DestroyImmediate(item2.Value);
			}
		}
		iconTextureMap.Clear();
		foreach (KeyValuePair<UITexture, string> item3 in uiTextureIconMap)
		{
			if (item3.Key != null && destoryUITexture)
			{
				Object.DestroyImmediate(item3.Key);
			}
		}
		uiTextureIconMap.Clear();
		foreach (KeyValuePair<UITexture, string> item4 in uiTextureAtlasMap)
		{
			if (item4.Key != null && destoryUITexture)
			{
				Object.DestroyImmediate(item4.Key);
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

	public void Reset()
	{
		Release(destoryUITexture: false);
		_realFrame = 0;
		_rebuild = false;
		base.name = string.Empty;
		_canUpdateDynamic = true;
	}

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
		Dictionary<string, Texture> dictionary = new Dictionary<string, Texture>();
		foreach (KeyValuePair<string, Texture> item in iconTextureMap)
		{
			dictionary.Add(item.Key, item.Value);
		}
		if (CreatePack(dictionary))
		{
			_realFrame = 0;
			_rebuild = false;
			if (releaseTextures != null && releaseTextures.Count > 0)
			{
				List<UITexture> list = new List<UITexture>();
				foreach (KeyValuePair<UITexture, string> item2 in uiTextureIconMap)
				{
					if (releaseTextures.Contains(item2.Value))
					{
						UITexture key = item2.Key;
						bool resetDC = false;
						if (SetUITextureFromAtlasTexture(key, ref resetDC, item2.Value))
						{
							list.Add(key);
							if (resetDC)
							{
								key.RebindPanel();
							}
						}
					}
				}
				foreach (UITexture item3 in list)
				{
					uiTextureIconMap.Remove(item3);
				}
				foreach (string releaseTexture in releaseTextures)
				{
					TryReleaseTextureFromIcon(releaseTexture);
				}
				releaseTextures.Clear();
			}
			dictionary.Clear();
			return true;
		}
		return false;
	}

	public bool GetTexture(string bundleName, string iconName, UITexture uiTexture)
	{
		bool flag = false;
		bool resetDC = false;
		string text = bundleName + "/" + iconName;
		Texture value = null;
		if (atlasTextureMap.ContainsKey(text))
		{
			flag = SetUITextureFromAtlasTexture(uiTexture, ref resetDC, text);
			if (flag)
			{
				if (uiTextureIconMap.ContainsKey(uiTexture))
				{
					uiTextureIconMap.Remove(uiTexture);
				}
			}
			else
			{
				QLog.Log("[warning]warning when GetTexture in UIDynamicAtlas, warning message is : get texture error while atlasTextureMap contains {0}", text);
			}
		}
		if (!flag && iconTextureMap.TryGetValue(text, out value) && value != null)
		{
			if (removeRefMap.ContainsKey(text))
			{
				removeRefMap.Remove(text);
			}
			if (uiTexture.mainTexture != value)
			{
				uiTexture.mainTexture = value;
				resetDC = true;
			}
			SetMaterialAndShader(uiTexture, ref resetDC);
			uiTexture.useDynamicAtlas = false;
			string atlasName = null;
			AtlasTemplate atlasTemplate = null;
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
				uiTextureIconMap.Add(uiTexture, text);
			}
			else
			{
				uiTextureIconMap[uiTexture] = text;
			}
			flag = true;
		}
		if (flag)
		{
			uiTexture.dynamicAtlas = this;
			if (resetDC)
			{
				uiTexture.RebindPanel();
			}
		}
		else if (atlasTextureMap.ContainsKey(text) || iconTextureMap.ContainsKey(text))
		{
			QLog.LogError("[error]error happen when GetTexture in UIDynamicAtlas, error message is : get texture error while atlasTextureMap or iconTextureMap contains {0}", text);
			return false;
		}
		if (!flag)
		{
			AssetBundle value2 = null;
			if (assetBundleMap.TryGetValue(bundleName, out value2) && value2 != null)
			{
				if (value2.Contains(iconName))
				{
					TextAsset textAsset = value2.LoadAsset(iconName) as TextAsset;
					if (textAsset != null)
					{
						Texture2D texture2D = null;
						if (ResCommon.instance.convertWebpTexture != null)
						{
							texture2D = ResCommon.instance.convertWebpTexture.Invoke(textAsset.bytes, 4, true, false);
						}
						Resources.UnloadAsset(textAsset);
						if (texture2D != null)
						{
							texture2D.name = text;
							AddTexture(texture2D);
							flag = GetTexture(bundleName, iconName, uiTexture);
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
		return flag;
	}

	public bool GetouterAndInner(UITexture uiTexture, ref Rect outer, ref Rect inner)
	{
		if (uiTextureAtlasMap.ContainsKey(uiTexture))
		{
			string key = uiTextureAtlasMap[uiTexture];
			AtlasTemplate value = null;
			if (atlasTextureMap.TryGetValue(key, out value) && value != null)
			{
				return value.GetouterAndInner(uiTexture, ref outer, ref inner);
			}
		}
		return false;
	}

	private void TryReleaseTextureFromAtlas(string textureName)
	{
		if (atlasTextureMap.ContainsKey(textureName))
		{
			AtlasTemplate atlasTemplate = atlasTextureMap[textureName];
			Texture mTexture = atlasTemplate.atlasTexture;
			List<UITexture> list = new List<UITexture>();
			foreach (KeyValuePair<UITexture, string> item in uiTextureAtlasMap)
			{
				if (item.Value == textureName)
				{
					if (item.Key.mainTexture != null && item.Key.mainTexture == mTexture)
					{
						item.Key.mainTexture = null;
					}
					list.Add(item.Key);
				}
			}
			foreach (UITexture item2 in list)
			{
				uiTextureAtlasMap.Remove(item2);
			}
			if (atlasTemplate != null)
			{
				atlasTemplate.ReleaseTexture(textureName);
			}
			atlasTextureMap.Remove(textureName);
		}
	}

	private void TryReleaseTextureFromIcon(string textureName)
	{
		if (iconTextureMap.ContainsKey(textureName))
		{
			Texture texture = iconTextureMap[textureName];
			List<UITexture> list = new List<UITexture>();
			foreach (KeyValuePair<UITexture, string> item in uiTextureIconMap)
			{
				if (item.Value == textureName)
				{
					if (item.Key.mainTexture != null && item.Key.mainTexture == texture)
					{
						item.Key.mainTexture = null;
					}
					list.Add(item.Key);
				}
			}
			if (list.Count > 0)
			{
				foreach (UITexture item2 in list)
				{
					uiTextureIconMap.Remove(item2);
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

	private bool CreatePack(Dictionary<string, Texture> allTextures)
	{
		List<Texture2D> list = new List<Texture2D>();
		List<string> list2 = new List<string>();
		List<Rect> list3 = new List<Rect>();
		foreach (KeyValuePair<string, Texture> allTexture in allTextures)
		{
			list.Add((Texture2D)allTexture.Value);
			list2.Add(allTexture.Key);
		}
		while (list.Count >= _packGradient)
		{
			AtlasTemplate atlasTemplate = new AtlasTemplate();
			atlasTemplate.name = base.name + " atlasTexture " + _currentAtlasId;
			_currentAtlasId++;
			Texture2D tex = null;
			int requiredWidth = 64;
			int requiredHeight = 64;
			RectanglePacker.PackTextures(ref tex, list, ref requiredWidth, ref requiredHeight, 1, MaxAtlasSize, list3);
			atlasTemplate.width = requiredWidth;
			atlasTemplate.height = requiredHeight;
			if (list3.Count > 0)
			{
				for (int i = 0; i < list3.Count; i++)
				{
					Rect rect = list3[i];
					TextureAsset textureAsset = new TextureAsset();
					textureAsset.x = rect.x;
					textureAsset.y = rect.y;
					textureAsset.width = rect.width;
					textureAsset.height = rect.height;
					textureAsset.name = list2[i];
					if (!atlasTemplate.textureAssetMap.ContainsKey(list2[i]))
					{
						atlasTemplate.textureAssetMap.Add(list2[i], textureAsset);
					}
					else
					{
						atlasTemplate.textureAssetMap[list2[i]] = textureAsset;
					}
					if (atlasTextureMap.ContainsKey(list2[i]))
					{
						atlasTextureMap[list2[i]] = atlasTemplate;
					}
					else
					{
						atlasTextureMap.Add(list2[i], atlasTemplate);
					}
					releaseTextures.Add(list2[i]);
				}
				for (int num = list3.Count - 1; num >= 0; num--)
				{
					list.RemoveAt(num);
					list2.RemoveAt(num);
				}
				tex.name = atlasTemplate.name;
				atlasTemplate.atlasTexture = tex;
				continue;
			}
			break;
		}
		if (CompleteCallback != null)
		{
			CompleteCallback(base.name, success: true, this, null);
		}
		return true;
	}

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

	private bool SetUITextureFromAtlasTexture(UITexture uiTexture, ref bool resetDC, string textureName)
	{
		AtlasTemplate value = null;
		if (atlasTextureMap.TryGetValue(textureName, out value))
		{
			if (value.IsContains(textureName))
			{
				if (uiTextureAtlasMap.ContainsKey(uiTexture))
				{
					string text = uiTextureAtlasMap[uiTexture];
					if (text != textureName)
					{
						AtlasTemplate value2 = null;
						if (atlasTextureMap.TryGetValue(text, out value2) && value2 != null)
						{
							value2.ReduceUITextureRef(uiTexture, CacheTime <= 0f);
						}
					}
					else
					{
						return true;
					}
				}
				if (value.SetTextureByName(uiTexture, textureName, ref resetDC))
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

	private int GetAtlasSize(List<Rect> rectangles)
	{
		int count = rectangles.Count;
		int num = GetSizeByNum(count);
		foreach (Rect rectangle in rectangles)
		{
			if (!(rectangle.width <= (float)num) || !(rectangle.height <= (float)num))
			{
				num = ((!(rectangle.width > (float)_maxPackerSize) && !(rectangle.height > (float)_maxPackerSize)) ? _maxPackerSize : (-1));
			}
		}
		return num;
	}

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
