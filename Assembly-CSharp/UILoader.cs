/*
 * Loads UI atlases and shaders on demand and keeps each one by name, so later requests skip the
 * bundles. CreateInstance makes one object that survives scene loads. GetAtlas, GetSprite and
 * GetResource go through the atlas cache, which calls LoadAtlas on a miss. LoadAtlas either takes
 * the atlas component from the bundle's prefab or builds one there, with a material whose shader
 * comes from FindShader. FindShader has its own cache and opens the shader bundle once, keeping it
 * for later misses.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// The game's UI resource loader, on the "UI_Resource" object. Atlases come from the bundle
/// ui/atlas/{name}.unity3d under the streaming assets: its entry {name} is the atlas object, {name}.png
/// its texture and each sprites/{sprite}.png one sprite. Shaders come from shader/shaders.unity3d.
/// </summary>
public class UILoader : MonoBehaviour
{
    /// <summary>
    /// Set only by CreateInstance, and cleared by OnDestroy only when the component being destroyed
    /// is this one.
    /// </summary>
    public static UILoader instance;

    const string AtlasBundlePath = "ui/atlas/{0}.unity3d";
    const string SpriteFolder = "sprites/";
    const string ShaderBundlePath = "shader/shaders.unity3d";
    const string AtlasShaderName = "Unlit/Transparent Colored";

    /// <summary>
    /// Keyed by the name exactly as passed, while LoadAtlas lower-cases it for the bundle path, so
    /// "Main" and "main" become two entries that read the same bundle.
    /// </summary>
    Dictionary<string, UIAtlas> mAtlases = new Dictionary<string, UIAtlas>();
    Dictionary<string, Shader> mShaders = new Dictionary<string, Shader>();
    /// <summary>
    /// Stays null until a load succeeds, so a failed fetch is tried again on the next cache miss.
    /// </summary>
    AssetBundle mShaderBundle;

    public static void CreateInstance()
    {
        if (instance != null)
        {
            return;
        }
        GameObject go = new GameObject("UI_Resource");
        // Keeps the loader, and with it both caches, alive across scene loads.
        DontDestroyOnLoad(go);
        instance = go.AddComponent<UILoader>();
    }

    void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    public UIAtlas GetAtlas(GameObject sprite, string name, voidDelegate fun, bool frameEffect = false)
    {
        if (string.IsNullOrEmpty(name))
        {
            return null;
        }
        UIAtlas atlas;
        // A cached atlas whose object has been destroyed compares equal to null under Unity's
        // overloaded ==, so it is loaded again and replaced.
        if (!mAtlases.TryGetValue(name, out atlas) || atlas == null)
        {
            atlas = LoadAtlas(name);
            if (atlas == null)
            {
                // A failed load is not cached, so the next call for the same name reads the bundle
                // again.
                return null;
            }
            mAtlases[name] = atlas;
        }
        // fun is called synchronously and only when an atlas is returned.
        if (fun != null)
        {
            fun();
        }
        return atlas;
    }

    /// <summary>
    /// Finds the sprite named symbol in the sprite's atlas; hands back that atlas and the names of
    /// all its sprites, shows the sprite and calls fun.
    /// </summary>
    public void GetSprite(string symbol, ref UIAtlas atlas, ref List<string> Sprites, UISprite sprite, voidDelegate fun)
    {
        // The atlas comes from the sprite's AtlasName; a null sprite gives a null name, so
        // GetAtlas returns null and the call only logs.
        UIAtlas found = GetAtlas(sprite != null ? sprite.gameObject : null, sprite != null ? sprite.AtlasName : null, null);
        if (found == null || found.GetSprite(symbol) == null)
        {
            QLog.LogError("[UILoader] GetSprite: sprite not found, name = {0}", symbol);
            // On failure, atlas and Sprites keep whatever the caller passed in.
            return;
        }
        atlas = found;
        if (Sprites == null)
        {
            Sprites = new List<string>();
        }
        // A list passed in is emptied and refilled in place, so other holders of that list see the
        // new names.
        Sprites.Clear();
        foreach (UISpriteData data in found.spriteList)
        {
            Sprites.Add(data.name);
        }
        if (sprite != null)
        {
            sprite.atlas = found;
            sprite.spriteName = symbol;
        }
        if (fun != null)
        {
            fun();
        }
    }

    public Shader FindShader(string shaderName)
    {
        Shader shader;
        // A cached shader that has since been destroyed counts as missing and is loaded again.
        if (mShaders.TryGetValue(shaderName, out shader) && shader != null)
        {
            return shader;
        }
        if (mShaderBundle == null)
        {
            mShaderBundle = ResCommon.instance.getbundleInStreamingAsset(ShaderBundlePath);
        }
        shader = mShaderBundle != null ? mShaderBundle.LoadAsset<Shader>(shaderName) : null;
        if (shader == null)
        {
            QLog.LogError("[UILoader] FindShader: shader not found, name = {0}", shaderName);
            // Nothing is cached on failure, so each call for a missing shader logs again.
            return null;
        }
        mShaders[shaderName] = shader;
        return shader;
    }

    public T GetResource<T>(string name) where T : Object
    {
        if (typeof(T) == typeof(UIAtlas))
        {
            return GetAtlas(null, name, null) as T;
        }
        if (typeof(T) == typeof(Shader))
        {
            return FindShader(name) as T;
        }
        // Any type other than UIAtlas or Shader gives null.
        return null;
    }

    UIAtlas LoadAtlas(string name)
    {
        // For the name "Main", this opens ui/atlas/main.unity3d, but the entries inside are still
        // looked up as "Main" and "Main.png".
        AssetBundle bundle = ResCommon.instance.getbundleInStreamingAsset(string.Format(AtlasBundlePath, name.ToLower()));
        if (bundle == null)
        {
            return null;
        }
        GameObject prefab = bundle.LoadAsset<GameObject>(name);
        if (prefab == null)
        {
            QLog.LogError("[UILoader] LoadAtlas: no atlas in bundle, name = {0}", name);
            return null;
        }
        UIAtlas atlas = prefab.GetComponent<UIAtlas>();
        // A prefab that already has a UIAtlas is returned as it is; only a prefab without one gets
        // a material and sprite list built here.
        if (atlas == null)
        {
            atlas = prefab.AddComponent<UIAtlas>();
            Material mat = new Material(FindShader(AtlasShaderName));
            mat.name = name;
            mat.mainTexture = bundle.LoadAsset<Texture2D>(name + ".png");
            atlas.spriteMaterial = mat;
            foreach (string entry in bundle.GetAllAssetNames())
            {
                // Only entries under sprites/ become sprites. For example, sprites/btn_ok.png
                // becomes a sprite named btn_ok, with only its name, width and height set from its
                // texture.
                if (!entry.StartsWith(SpriteFolder))
                {
                    continue;
                }
                Texture2D tex = bundle.LoadAsset<Texture2D>(entry);
                UISpriteData data = new UISpriteData();
                data.name = Path.GetFileNameWithoutExtension(entry);
                data.width = tex.width;
                data.height = tex.height;
                atlas.spriteList.Add(data);
            }
        }
        return atlas;
    }
}
