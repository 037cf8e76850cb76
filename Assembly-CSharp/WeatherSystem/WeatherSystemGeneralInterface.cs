using System;
using System.Collections.Generic;
using UnityEngine;

namespace WeatherSystem
{
    /// <summary>
    /// What the weather system asks of the game: its bundles and shaders through ResCommon, the
    /// device's depth conventions, and the log.
    /// </summary>
    public static class WeatherSystemGeneralInterface
    {
        /// <summary>
        /// Loads the bundle at bundlePath under the streaming assets and hands back the named assets
        /// in the order asked; false when the bundle or one of the assets is missing.
        /// </summary>
        public static void LoadFromStreamingAssets(KeyValuePair<string, Type>[] assets, string bundlePath, Action<bool, UnityEngine.Object[]> callback)
        {
            AssetBundle bundle = string.IsNullOrEmpty(bundlePath) ? null : ResCommon.instance.getbundleInStreamingAsset(bundlePath);
            if (bundle == null)
            {
                LogError("[WEATHER] Bundle not found: {0}", bundlePath);
                if (callback != null)
                {
                    callback(false, null);
                }
                return;
            }
            bool suc = true;
            UnityEngine.Object[] objs = new UnityEngine.Object[assets == null ? 0 : assets.Length];
            for (int i = 0; i < objs.Length; i++)
            {
                objs[i] = bundle.LoadAsset(assets[i].Key, assets[i].Value);
                if (objs[i] == null)
                {
                    LogError("[WEATHER] Asset {0} not found in {1}", assets[i].Key, bundlePath);
                    suc = false;
                }
            }
            bundle.Unload(false);
            if (callback != null)
            {
                callback(suc, objs);
            }
        }

        public static Shader LoadShader(string name)
        {
            return ResCommon.instance.findShader(name);
        }

        /// <summary>
        /// Clears a depth-capture camera to the far plane: white where depth runs 0 (near) to 1
        /// (far), as on OpenGL-like devices, and black where it is reversed.
        /// </summary>
        public static void SetDepthCaptureCamClearColor(Camera cam)
        {
            if (cam != null)
            {
                cam.backgroundColor = IsOGLLikeGPU() ? Color.white : Color.black;
            }
        }

        public static bool IsOGLLikeGPU()
        {
            UnityEngine.Rendering.GraphicsDeviceType type = SystemInfo.graphicsDeviceType;
            return type == UnityEngine.Rendering.GraphicsDeviceType.OpenGLES2
                || type == UnityEngine.Rendering.GraphicsDeviceType.OpenGLES3
                || type == UnityEngine.Rendering.GraphicsDeviceType.OpenGLCore;
        }

        public static void Log(string format, params object[] args)
        {
            QLog.Log(format, args);
        }

        public static void LogWarning(string format, params object[] args)
        {
            QLog.LogWarning(format, args);
        }

        public static void LogError(string format, params object[] args)
        {
            QLog.LogError(format, args);
        }
    }
}
