/*
 * Wraps engine calls in static methods for loading assets from a bundle held in memory, starting
 * scene loads, reading and writing a renderer's lightmap scale and offset, adding a component
 * named by a string, and subscribing log callbacks. The loaders check their inputs and return null
 * rather than call into a missing bundle. GetBitsPerPixel gives a fixed size per texture format
 * for memory estimates. AddChildComp relies on GetTypeByString to try several assembly names in
 * turn. No state is kept, so the methods can be called in any order.
 */
using UnityEngine;
/// 同unity 2017 的接口
using System;
using System.Text;
using Object = UnityEngine.Object;
using SceneManagement=UnityEngine.SceneManagement;

public class UnityInterface2017
{
    public static AssetBundle LoadFromMemory(byte[] buffer)
    {
        return AssetBundle.LoadFromMemory(buffer);
    }

    public static Object Load(AssetBundle bundle, string resName)
    {
        // A null bundle or a null or empty name logs both values and returns null instead of
        // throwing, so callers must check the result.
        if (bundle == null || string.IsNullOrEmpty(resName))
        {
            QLog.LogError("Load asset failed, bundle or resName is null. bundle = {0}, resName = {1}", bundle, resName);
            return null;
        }
        return bundle.LoadAsset(resName);
    }

    public static Object Load(AssetBundle bundle, string name, Type type)
    {
        if (bundle == null || string.IsNullOrEmpty(name))
        {
            QLog.LogError("Load asset failed, bundle or resName is null. bundle = {0}, resName = {1}", bundle, name);
            return null;
        }
        return bundle.LoadAsset(name, type);
    }

    public static Object[] LoadAll(AssetBundle bundle)
    {
        // Unlike Load, a missing bundle returns null without logging anything.
        if (bundle == null)
        {
            return null;
        }
        return bundle.LoadAllAssets();
    }
    


    
    /// <summary>
    /// Bits per pixel used to estimate texture memory as width*height*bits/8 bytes; for example a
    /// 256x256 DXT1 texture gives 256*256*4/8 = 32768 bytes.
    /// </summary>
    public static int GetBitsPerPixel(TextureFormat format)
    {
        switch(format)
        {
            case TextureFormat.Alpha8: //  Alpha-only texture format, 8 bit integer
                return 8;
            case TextureFormat.ARGB4444: //  A 16 bits/pixel texture format. Texture stores color with an alpha channel.
                return 16;
            case TextureFormat.RGBA4444: //  A 16 bits/pixel texture format. Texture stores color with an alpha channel.
                return 16;
            case TextureFormat.RGB24:   // A color texture format, 8 bit per channel.
                return 24;
            case TextureFormat.RGBA32:  //Color with alpha texture format, 8 bit per channel.
                return 32;
            case TextureFormat.ARGB32:  //Color with alpha texture format, 8 bit per channel.
                return 32;
            case TextureFormat.RGB565:  //   A 16 bit color texture format.
                return 16;
            case TextureFormat.DXT1:    // Compressed color texture format.
                return 4;
            case TextureFormat.DXT5:    // Compressed color with alpha channel texture format.
                return 8;
		    case TextureFormat.PVRTC_RGB2: //  PowerVR (iOS) 2 bits/pixel compressed color texture format.
                return 2;
		    case TextureFormat.PVRTC_RGBA2: //   PowerVR (iOS) 2 bits/pixel compressed with alpha channel texture format.
                return 2;
		    case TextureFormat.PVRTC_RGB4: //   PowerVR (iOS) 4 bits/pixel compressed color texture format.
                return 4;
            case TextureFormat.PVRTC_RGBA4: //PowerVR (iOS) 4 bits/pixel compressed with alpha channel texture format.
                return 4;
            case TextureFormat.ETC_RGB4: //  ETC (GLES2.0) 4 bits/pixel compressed RGB texture format.
                return 4;
		    case TextureFormat.ATC_RGB4: //  ATC (ATITC) 4 bits/pixel compressed RGB texture format.
                return 4;
		    case TextureFormat.ATC_RGBA8: //   ATC (ATITC) 8 bits/pixel compressed RGB texture format.
                return 8;
		    case TextureFormat.BGRA32: //   Format returned by iPhone camera
                return 32;
            // Any format not listed returns 0, so its memory estimate comes out as zero.
            default:
                return 0;
        }
    }

    /// <summary>
    /// Loads by scene name or path in SceneManager's default single mode, which replaces the scenes
    /// already open.
    /// </summary>
    public static AsyncOperation LoadLevelAsync(string scene)
    {
       return UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(scene);
    }

    //But the AssetBundle.GetAllScenePaths() was added until Unity 5.3 a1, we call GetAllScenePaths() directly here.
    public static void GetAllScenePaths(AssetBundle bundle)
    {
        bundle.GetAllScenePaths();
    }


    /// <summary>
    /// lightmapScaleOffset holds the lightmap UV scale in x,y and the offset in z,w, so both are
    /// written together.
    /// </summary>
    public static void SetLightmapOffset(Renderer renderer, Vector4 offset)
    {
        renderer.lightmapScaleOffset = offset;
    }

    public static Vector4 GetLightmapOffset(Renderer renderer)
    {
        return renderer.lightmapScaleOffset;
    }

    /// <summary>
    /// Tries the bare name, then the name qualified with x3dLogic, UnityEngine, UnityEngine with
    /// the UnityEngine. prefix, Assembly-CSharp-firstpass and Assembly-CSharp, and stops at the
    /// first hit or returns null. For example "BoxCollider" fails bare and as
    /// "BoxCollider,UnityEngine" but resolves as "UnityEngine.BoxCollider,UnityEngine".
    /// </summary>
    static Type GetTypeByString(string ty)
    {
        Type mytype = Type.GetType(ty);

        StringBuilder sb = new StringBuilder();
        if (mytype == null)
        {
            sb.Length = 0;
            sb.AppendFormat("{0},x3dLogic", ty);
            mytype = Type.GetType(sb.ToString());
        }
        if (mytype == null)
        {
            sb.Length = 0;
            sb.AppendFormat("{0},UnityEngine", ty);
            mytype = Type.GetType(sb.ToString());
        }
        if (mytype == null)
        {
            sb.Length = 0;
            sb.AppendFormat("UnityEngine.{0},UnityEngine", ty);
            mytype = Type.GetType(sb.ToString());
        }
        if (mytype == null)
        {
            sb.Length = 0;
            sb.AppendFormat("{0},Assembly-CSharp-firstpass", ty);
            mytype = Type.GetType(sb.ToString());
        }
        if (mytype == null)
        {
            sb.Length = 0;
            sb.AppendFormat("{0},Assembly-CSharp", ty);
            mytype = Type.GetType(sb.ToString());
        }

        return mytype;
    }

    /// <summary>
    /// A name found in none of the searched assemblies gives a null type here.
    /// </summary>
    public static Component AddChildComp(string class_name, GameObject go)
    {
        return go.AddComponent(GetTypeByString(class_name));
    }

    public static  string GetStreamingAssets()// 2017_2019修改
    {
        return "StreamingAssets";
    }

    /// <summary>
    /// logMessageReceived fires for every log message, not only exceptions, and adding the same
    /// handler twice makes it run twice.
    /// </summary>
    public static void RegisterExceptionHandler(Application.LogCallback handler)
    {
        Application.logMessageReceived += handler;
    }
    //取消一个注册的异常处理
    public static void UnregisterExceptionHandler(Application.LogCallback handler)
    {
        // Only removes the handler if this same delegate was registered.
        Application.logMessageReceived -= handler;
    }

    public static void SetNoBackupFlag(string path)
    {
    }

    public static Rect CreateRect(float x, float y, float width, float height)
    {
        return new Rect(new Vector2(x, y), new Vector2(width, height));
    }
}
