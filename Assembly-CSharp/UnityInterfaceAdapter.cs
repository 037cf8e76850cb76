/*
 * Gives callers one static entry point. Most methods forward unchanged to UnityInterface2017, so
 * their null checks and return values are those of that class, while a few set properties on
 * engine objects directly.
 */
using System;
using UnityEngine;
using UnityEngine.Timeline;
//Make Unity4,5 Complipe in unity 2017

public class UnityInterfaceAdapter
{
	public static AssetBundle LoadFromMemory(byte[] buffer)
	{
		return UnityInterface2017.LoadFromMemory(buffer);
	}

	public static UnityEngine.Object Load(AssetBundle bundle, string resName)
	{
		return UnityInterface2017.Load(bundle, resName);
	}

	public static UnityEngine.Object Load(AssetBundle bundle, string name, Type type)
	{
		return UnityInterface2017.Load(bundle, name, type);
	}

	public static UnityEngine.Object[] LoadAll(AssetBundle bundle)
	{
		return UnityInterface2017.LoadAll(bundle);
	}
//Font.textureRebuilt is missed in 5.3.7
	public static void SetFontTextureRebuildCallback(Font font, string	name)
	{
		// font and name are not used; the static Font.textureRebuilt event is subscribed instead,
		// so UILabel.OnFontChanged hears rebuilds of every font, and each call adds one more
		// subscription.
		Font.textureRebuilt += UILabel.OnFontChanged;
	}

	public static int GetBitsPerPixel(TextureFormat format)
	{
		return UnityInterface2017.GetBitsPerPixel(format);
	}

	public static AsyncOperation LoadLevelAsync(string scene)
	{
		return UnityInterface2017.LoadLevelAsync(scene);
	}

	
	public static void GetAllScenePaths(AssetBundle bundle)
	{
		UnityInterface2017.GetAllScenePaths(bundle);
	}
	
    public static T LoadAssetAtPath<T>(string assetPath) where T : UnityEngine.Object
    {
        return (T)(object)null;
    }

	public static UnityEngine.Object LoadAssetAtPath(string assetPath, Type type)
	{
		return null;
	}

	


	public static void SetLightmapOffset(Renderer renderer, Vector4 offset)
	{
		UnityInterface2017.SetLightmapOffset(renderer, offset);
	}

	public static Vector4 GetLightmapOffset(Renderer renderer)
	{
		return UnityInterface2017.GetLightmapOffset(renderer);
	}

    /// <summary>
    /// class_name goes through the assembly search in UnityInterface2017, so a bare engine name
    /// such as BoxCollider is enough.
    /// </summary>
    public static Component AddChildComp(string class_name, GameObject go)
    {
        return UnityInterface2017.AddChildComp(class_name, go);
    }

    /// <summary>
    /// Returns the folder name only, so callers must join it to a base path themselves.
    /// </summary>
    public static string GetStreamingAssets()
    {
        return UnityInterface2017.GetStreamingAssets();
    }

	public static void RegisterExceptionHandler(Application.LogCallback handler)
	{
		UnityInterface2017.RegisterExceptionHandler(handler);
	}

	public static void UnregisterExceptionHandler(Application.LogCallback handler)
	{
		UnityInterface2017.UnregisterExceptionHandler(handler);
	}


	 public static string GetResVersion()
	 {
		 return string.Empty;
	 }

	 public static void SetGameIsOrthoGraphic(Camera camera, bool flag)
	 {
		 // Switches the camera between orthographic and perspective projection at once.
		 camera.orthographic = flag;
	 }

	 public static void SetIOSNobackupFlag(string path)
	 {
		 UnityInterface2017.SetNoBackupFlag(path);
	 }

	 public static Rect CreateRect(float x, float y, float width, float height)
	 {
		 return UnityInterface2017.CreateRect(x, y, width, height);
	 }
}
