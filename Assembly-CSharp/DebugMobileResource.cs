/*
 * Holds editor-side switches for debugging mobile resources, and exposes the platform name by
 * reading ResCommon.m_Platform.
 */
using UnityEngine;
using System.Diagnostics;

public class DebugMobileResource
{
    public static bool mForceUseLocalShader = false;
    public static string m_Platform
    {
        get
        {
            return ResCommon.m_Platform;
        }
    }

    /// <summary>
    /// Conditional("UNITY_EDITOR") makes the compiler drop calls to these methods wherever that
    /// symbol is undefined, so player builds never run them.
    /// </summary>
    [Conditional("UNITY_EDITOR")]
    public static void HandleMobileAllResourceShader()
    {
        GameObject[] go = Resources.FindObjectsOfTypeAll<GameObject>();

        for (int i = 0; i < go.Length; i++)
        {
            if (go[i] != null)
            {
            }
        }
    }

    [Conditional("UNITY_EDITOR")]
    public static void HandleMobileResourceShader(GameObject gameObject)
    {
    }

    [Conditional("UNITY_EDITOR")]
    public static void HandleMobileResourceShader(Material mat)
    {
    }

    public static bool mSimulateMobileResMode = false;      // mobile分之下的hlsl可能会有语法错误，只能在真机运行才可查看
}
