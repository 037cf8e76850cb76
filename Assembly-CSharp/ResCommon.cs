/*
 * ResCommon is one shared object that holds delegate fields for resource loading, UI pooling,
 * atlas checks, shader lookup and texture decoding, so callers invoke a field instead of a fixed
 * loader. BindResDelegate fills most fields with local fallbacks that read files and bundles from
 * the StreamingAssets folder beside Application.dataPath. Several fallbacks call other fields
 * through mInstance: both texture loaders and the grass loader open bundles through
 * getbundleInStreamingAsset, and the grass loader finds its file through getFilePathWithVersion.
 * ScrollUVHelper, in the same file, scrolls a UITexture's UV rect each frame and copies a sprite's
 * fill amount onto it.
 */
using UnityEngine;
using System.IO;
using System.Text;
// ----------------------------------------
// V_1_0_0
// ----------------------------------------

// 资源加载封装实现
public class ResCommon
{
    /*  使用delegate能抽象实现，解除对AB加载库的依赖
        时间问题先只支持Bundle和Atlas两个功能替换
    */

    // 资源加载
    public LoadTextureFromBytes loadTextureFromBytes;
    public LoadTextureFromBundle loadTextureFromBundle;
    public GetBundleInStreamingAsset getbundleInStreamingAsset;
    public PushSpriteIntoCreateContentList pushSpriteIntoCreateContentList;
    public PushTextureIntoCreateContentList pushTextureIntoCreateContentList;
    public PushLabelIntoCreateContentList pushLabelIntoCreateContentList;

    // 界面加载优化
    public GetSpriteFromPool getSpriteFromPool;
    public GetButtonFromPool getButtonFromPool;
    public GetLabelFromPool getLabelFromPool;
    public GetUITextureFromPool getUITexturePool;

    // 资源管理(框架重构中)
    public GetAtlases getAtlases;              //获得整个图集资源(任务、window引导)
    public GetSprite getsprite;                //升级块、tab页、技能框、羽毛小精灵图片、
    public GetAtlas getAtlas;                  //战斗气泡、装备背图
    public GetIcon getIcon;
    /// <summary>
    /// BindResDelegate never assigns getDynamic, destroyLuaObj or checkWindowOpen, so they stay
    /// null unless something else sets them, and invoking one while null throws
    /// NullReferenceException.
    /// </summary>
    public GetDynamic getDynamic;


    // shader管理
    public FindShader findShader;
    public DestroyLuaObject destroyLuaObj;
    // abhash解密 [HASH_KEY]
    public CheckDecodingAtlas checkDecodingAtlas;
    /// <summary>
    /// It reuses the CheckDecodingAtlas signature, so both fields take a UISprite and return a
    /// bool.
    /// </summary>
    public CheckDecodingAtlas cancelDecodingAtlas;
    public CheckWindowOpen checkWindowOpen;
    // webp Texture2d
    public ConvertWebpTexture convertWebpTexture;
    // grass gpu
    public LoadGrassRes loadGrassRes;
    
    public DelayToUnload delayToUnload;

    public bool OpenScrollViewTextureAntiAliasing = false;  //滚动列表中ui texture抗锯齿:打开抗锯齿可能导致滚动列表中bugly崩溃率上升-20190626

    public GetFilePathWithVersion getFilePathWithVersion;

    /// <summary>
    /// Created lazily by the instance getter. BindResDelegate writes to it directly, so calling
    /// BindResDelegate before the getter has run throws NullReferenceException.
    /// </summary>
    private static ResCommon mInstance = null;

    public static StringBuilder sb = new StringBuilder();

    public static ResCommon instance
    {
        get
        {
            if (mInstance == null)
            {
                mInstance = new ResCommon();
                // Delegates are bound here only when no object named "UI_Resource" exists.
                // Otherwise this getter leaves the fields unassigned.
                if (GameObject.Find("UI_Resource") == null)
                {
                    // UILoader must exist before binding, because BindResDelegate reads
                    // UILoader.instance to get GetSprite, GetAtlas and FindShader.
                    UILoader.CreateInstance();
                    BindResDelegate();
                }
            }
            // In edit mode with no "GUI" object, every read of instance rebinds all fallbacks,
            // which replaces any delegate assigned since the last read.
            if (!Application.isPlaying && GameObject.Find("GUI") == null)
            {
                BindResDelegate();
            }
            return mInstance;
        }
    }

    //记录当前windows平台选择的平台 android/ios
    public static string m_Platform = string.Empty;
    // 获得当前平台类型
    public static string GetOsType()
    {
        // A null or empty m_Platform falls back to "android".
        if (!string.IsNullOrEmpty(m_Platform))
        {
            return m_Platform;
        }
        return "android";
    }

    public float UIWebpScale = 1f;// 压缩webp的缩小系数，在WebpToTexture2d中设置

    //设置委托方法:
    public static void BindResDelegate()
    {
        // These method groups are bound to the UILoader instance that exists at bind time.
        mInstance.getsprite = UILoader.instance.GetSprite;

        mInstance.getAtlas = UILoader.instance.GetAtlas;

        mInstance.findShader = UILoader.instance.FindShader;
        // The fallback loads nothing and calls the callback right away, so a null callback throws.
        mInstance.getAtlases = delegate (System.Collections.Generic.List<string> l, voidDelegate d)
       {
           d();
       };
        // All four pool fallbacks return null, so callers get no pooled widget and must build
        // their own.
        mInstance.getButtonFromPool = delegate ()
        {
            return null;
        };
        mInstance.getSpriteFromPool = delegate ()
        {
            return null;
        };
        mInstance.getLabelFromPool = delegate ()
        {
            return null;
        };
        mInstance.getUITexturePool = delegate ()
        {
            return null;
        };
        // The version is ignored and the path is resolved beside the data folder. For example,
        // "scene/grass/a.json" becomes dataPath + "/../StreamingAssets/scene/grass/a.json".
        mInstance.getFilePathWithVersion = delegate (string s)
        {
            return Application.dataPath + "/../StreamingAssets/" + s;
        };
        mInstance.pushSpriteIntoCreateContentList = delegate (UISprite sp)
        {
            sp.InitAtlas();
        };
        mInstance.pushTextureIntoCreateContentList = delegate (UITexture tex)
        {
            tex.GetTexture();
        };
        mInstance.delayToUnload = delegate (AssetBundle bundle)
       {
           // Passing false unloads the bundle but keeps assets already loaded from it alive.
           bundle.Unload(false);
       };
        mInstance.pushLabelIntoCreateContentList = delegate (UILabel lb)
        {
        };
        mInstance.getbundleInStreamingAsset = delegate (string path)
        {
            string fullPath = Application.dataPath + "/../StreamingAssets/" + path;
            // A missing file is logged and yields null, so every caller must null-check the
            // bundle.
            if (File.Exists(fullPath))
            {
                return AssetBundle.LoadFromFile(fullPath);
            }
            QLog.LogError("[keypath] getbundleInStreamingAsset: file not exist, path = {0}", new object[] { fullPath });
            return null;
        };
        mInstance.getIcon = delegate (UITexture t, string n, string p, voidDelegate f, bool l)
        {
        };
        mInstance.loadTextureFromBytes = delegate (string resName, int width, int height, TextureFormat format)
        {
            // A leading '/' is trimmed, so "/ui/bg" and "ui/bg" open the same file.
            AssetBundle bundle = mInstance.getbundleInStreamingAsset(resName.TrimStart('/'));
            if (bundle == null)
            {
                return null;
            }
            string[] names = bundle.GetAllAssetNames();
            // Only the first asset name returned by the bundle is read, as raw bytes. An empty
            // bundle gives null.
            TextAsset raw = names.Length > 0 ? bundle.LoadAsset<TextAsset>(names[0]) : null;
            // The bundle is unloaded before the bytes are used, which is allowed because
            // Unload(false) keeps the loaded TextAsset.
            bundle.Unload(false);
            if (raw == null)
            {
                return null;
            }
            // The last argument makes the texture linear, so the raw bytes are used without sRGB
            // conversion. Unity rejects raw data smaller than width, height and format require.
            Texture2D tex = new Texture2D(width, height, format, false, true);
            tex.LoadRawTextureData(raw.bytes);
            // Passing true as the second argument frees the CPU-side copy after upload, so the
            // result cannot be read back with GetPixels.
            tex.Apply(false, true);
            return tex;
        };
        mInstance.loadTextureFromBundle = delegate (string resName)
        {
            AssetBundle bundle = mInstance.getbundleInStreamingAsset(resName.TrimStart('/'));
            if (bundle == null)
            {
                return null;
            }
            string[] names = bundle.GetAllAssetNames();
            // The same path as loadTextureFromBytes, except the first asset is loaded directly as
            // a Texture2D.
            Texture2D tex = names.Length > 0 ? bundle.LoadAsset<Texture2D>(names[0]) : null;
            bundle.Unload(false);
            return tex;
        };
        mInstance.loadGrassRes = delegate (string sceneName, GrassGPUManager manager)
        {
            // The scene's grass: scene/grass/{scene}.json names the grass prefabs (each in its
            // bundle) and the groups of instances, each instance as x, y, z, scale.
            string path = mInstance.getFilePathWithVersion("scene/grass/" + sceneName + ".json");
            if (!File.Exists(path))
            {
                QLog.LogError("[keypath] loadGrassRes: file not exist, path = {0}", path);
                return;
            }
            LitJson.JsonData json = LitJson.JsonMapper.ToObject(File.ReadAllText(path));
            System.Func<LitJson.JsonData, float> toFloat = delegate (LitJson.JsonData d)
            {
                // JSON integers are not doubles, so both kinds are accepted: 2 becomes 2f, and 0.5
                // becomes 0.5f.
                return d.IsDouble ? (float)(double)d : (int)d;
            };
            GrassData grassData = ScriptableObject.CreateInstance<GrassData>();
            GameObject root = new GameObject("GrassRoot_" + sceneName);
            LitJson.JsonData assets = json["assets"];
            // The list is keyed by each asset's "index". A repeated index makes Add throw
            // ArgumentException. Prefabs are parented in ascending index order, not file order:
            // indices 3 then 1 end up as children 1 then 3.
            System.Collections.Generic.SortedList<int, GameObject> prefabsByIndex = new System.Collections.Generic.SortedList<int, GameObject>();
            for (int i = 0; i < assets.Count; i++)
            {
                GrassAsset asset = new GrassAsset();
                asset.index = (int)assets[i]["index"];
                asset.prefabPath = (string)assets[i]["prefabPath"];
                asset.fbxBundle = (string)assets[i]["fbxBundle"];
                grassData.mGrassAssetList.Add(asset);
                // The bundle is loaded per asset and is not unloaded here.
                AssetBundle bundle = mInstance.getbundleInStreamingAsset(asset.fbxBundle);
                GameObject prefab = bundle != null ? bundle.LoadAsset<GameObject>(asset.prefabPath) : null;
                // When the bundle or prefab is missing, an empty GameObject named after prefabPath
                // takes its place, so every index still gets a child under the root.
                GameObject grass = prefab != null ? Object.Instantiate(prefab) : new GameObject(asset.prefabPath);
                prefabsByIndex.Add(asset.index, grass);
            }
            foreach (GameObject grass in prefabsByIndex.Values)
                grass.transform.SetParent(root.transform, false);
            LitJson.JsonData groups = json["groups"];
            for (int i = 0; i < groups.Count; i++)
            {
                LitJson.JsonData instances = groups[i]["instances"];
                // The group's first argument is its position in the "groups" array.
                GrassGroup group = new GrassGroup(i, instances.Count);
                group.assetIndex = (int)groups[i]["assetIndex"];
                group.boundRadius = toFloat(groups[i]["boundRadius"]);
                LitJson.JsonData center = groups[i]["position"];
                group.position = new Vector3(toFloat(center[0]), toFloat(center[1]), toFloat(center[2]));
                for (int j = 0; j < instances.Count; j++)
                {
                    LitJson.JsonData p = instances[j];
                    float scale = toFloat(p[3]);
                    // Each instance is [x, y, z, scale] with no rotation. For example, [1, 0, 2,
                    // 0.5] becomes a translation of (1, 0, 2) with scale 0.5 on all axes.
                    group.matrixArray[j] = Matrix4x4.TRS(new Vector3(toFloat(p[0]), toFloat(p[1]), toFloat(p[2])), Quaternion.identity, new Vector3(scale, scale, scale));
                }
                grassData.mGrassGroupList.Add(group);
            }
            // The manager is handed the root and the data only after every asset and group has
            // been filled.
            manager.InitData(root.transform, grassData);
        };
        mInstance.convertWebpTexture = delegate (byte[] texAsset, int textureCategory, bool useRGB565, bool nolongerReadable)
        {
            Sdcb.SimdCodecs.Webp.WebpInfo info;
            // A null array or bytes without a readable WebP header are logged and return null.
            if (texAsset == null || !Sdcb.SimdCodecs.Webp.WebpDecoder.TryReadInfo(texAsset, out info))
            {
                QLog.LogError("[keypath] convertWebpTexture: not a webp image");
                return null;
            }
            // The buffer holds 4 bytes per pixel, so a 2x3 image needs 24 bytes.
            byte[] rgba = new byte[info.Width * info.Height * 4];
            Sdcb.SimdCodecs.Webp.WebpDecoder.DecodeTo(texAsset, rgba);
            // Unity textures start at the bottom row, images at the top one.
            Color32[] pixels = new Color32[info.Width * info.Height];
            for (int y = 0; y < info.Height; y++)
            {
                for (int x = 0; x < info.Width; x++)
                {
                    // Rows are flipped. Output row y reads source row Height-1-y, so with Height
                    // 4, row 0 takes source row 3.
                    int i = ((info.Height - 1 - y) * info.Width + x) * 4;
                    pixels[y * info.Width + x] = new Color32(rgba[i], rgba[i + 1], rgba[i + 2], rgba[i + 3]);
                }
            }
            // With RGB565 the alpha channel is dropped when SetPixels32 converts the pixels.
            Texture2D tex = new Texture2D(info.Width, info.Height, useRGB565 ? TextureFormat.RGB565 : TextureFormat.RGBA32, false);
            tex.SetPixels32(pixels);
            // No mipmaps are built. When nolongerReadable is true, the CPU copy is released after
            // upload.
            tex.Apply(false, nolongerReadable);
            return tex;
        };
        mInstance.checkDecodingAtlas = delegate (UISprite sp)
        {
            // Both atlas fallbacks report false for every sprite.
            return false;
        };
        mInstance.cancelDecodingAtlas = delegate (UISprite sp)
        {
            return false;
        };
    }

    public delegate bool CheckDecodingAtlas(UISprite sp);

    public delegate void CheckWindowOpen(int panelIndex);

    public delegate Texture2D ConvertWebpTexture(byte[] texAsset, int textureCategory, bool useRGB565 = true, bool nolongerReadable = true);

    public delegate void DelayToUnload(AssetBundle bundle);

    public delegate void DestroyLuaObject(object obj);

    public delegate Shader FindShader(string shaderName);

    public delegate UIAtlas GetAtlas(GameObject sprite, string name, voidDelegate fun, bool frameEffect = false);

    public delegate void GetAtlases(System.Collections.Generic.List<string> atlasList, voidDelegate fun);

    public delegate AssetBundle GetBundleInStreamingAsset(string path);

    public delegate UIButton GetButtonFromPool();

    public delegate void GetDynamic(UITexture tex, string textureName, string path, voidDelegate fun, bool lossless);

    public delegate string GetFilePathWithVersion(string path);

    public delegate void GetIcon(UITexture tex, string textureName, string path, voidDelegate fun, bool lossless);

    public delegate UILabel GetLabelFromPool();

    public delegate void GetSprite(string symbol, ref UIAtlas atlas, ref System.Collections.Generic.List<string> Sprites, UISprite sprite, voidDelegate fun);

    public delegate UISprite GetSpriteFromPool();

    public delegate UITexture GetUITextureFromPool();

    public delegate void LoadGrassRes(string sceneName, GrassGPUManager manager);

    public delegate Texture2D LoadTextureFromBundle(string resName);

    public delegate Texture2D LoadTextureFromBytes(string resName, int width, int height, TextureFormat format);

    public delegate void PushLabelIntoCreateContentList(UILabel lb);

    public delegate void PushSpriteIntoCreateContentList(UISprite sp);

    public delegate void PushTextureIntoCreateContentList(UITexture sp);
}

// 动效的UV滚动控制
public class ScrollUVHelper : MonoBehaviour
{
	public UITexture uiTexture;
	public UISprite uiSprite;
	public float speedX = 0.1f;
	public float speedY = 0.1f;
	/// <summary>
	/// The offsets accumulate without wrapping, growing by speed times seconds.
	/// </summary>
	float offset_x;
	float offset_y;

	/// <summary>
	/// The UV width and height are captured once in Start and reused every frame.
	/// </summary>
	float uv_w;
	float uv_h;
	void Start()
	{
		if (uiSprite == null)
		{
			// The sprite is looked up only on this object. The texture search below also covers
			// children.
			uiSprite = this.gameObject.GetComponent<UISprite>();
		}
		if (uiSprite == null)
		{
			QLog.LogError("ScrollUVHelper's uiSprite Can't be null!, nodeName = {0}", this.gameObject.name);
		}
		if (uiTexture == null)
		{
			uiTexture = this.gameObject.GetComponentInChildren<UITexture>();
		}
		if (uiTexture == null)
		{
			QLog.LogError("ScrollUVHelper's UITexture Can't be null!, nodeName = {0}", this.gameObject.name);
		}
		else
		{
			uv_w = uiTexture.uvRect.width;
			uv_h = uiTexture.uvRect.height;
		}
	}
	void Update()
	{
		// When either reference was not found in Start, the component does nothing.
		if (uiSprite == null || uiTexture == null) return;
		offset_x += Time.deltaTime * speedX;
		offset_y += Time.deltaTime * speedY;
		uiTexture.fillAmount = uiSprite.fillAmount;
		// Only the offset moves. With speedX 0.1, after 5 seconds the rect starts at x 0.5, while
		// width and height keep their Start values.
		uiTexture.uvRect = new Rect(offset_x, offset_y, uv_w, uv_h);
	}
}
