using UnityEngine;
using System.Diagnostics;

public class ProfilerHelper
{
    public ProfilerHelper()
    {
    }
    public static void PrintQDPROFILERStatus()
    {
#if UNITY_EDITOR
#if QD_PROFILER
        QLog.Log("QD_PROFILER is open.");
#else
        QLog.Log("QD_PROFILER is closed.");
#endif
#if ENABLE_PROFILER
        QLog.Log("ENABLE_PROFILER is open.");
#else
        QLog.Log("ENABLE_PROFILER is closed.");
#endif
#else
        QLog.Log("QD_PROFILER is closed.");
        QLog.Log("ENABLE_PROFILER is closed.");
#endif
    }
    #region 
    [Conditional("ENABLE_PROFILER")]
    public static void BeginSample(string name)
    {
        BeginSampleInternal(name);
    }
    [Conditional("QD_PROFILER"), Conditional("UNITY_EDITOR")]
    static void BeginSampleInternal(string name)
    {
    }

    [Conditional("ENABLE_PROFILER")]
    public static void EndSample()
    {
        EndSampleInternal();
    }
    [Conditional("QD_PROFILER"), Conditional("UNITY_EDITOR")]
    static void EndSampleInternal()
    {
    }
    #endregion
    #region UI
    [Conditional("ENABLE_PROFILER")]
    public static void UIBeginSample(string content, string name = "")
    {
        UIBeginSampleInternal(content, name);
    }
    [Conditional("QD_PROFILER"), Conditional("UNITY_EDITOR")]
    static void UIBeginSampleInternal(string content, string name = "")
    {
        if (!UIHelper.openUIProfiler)
        {
            return;
        }
    }

    [Conditional("ENABLE_PROFILER")]
    public static void UIEndSample()
    {
        UIEndSampleInternal();
    }

    [Conditional("QD_PROFILER"), Conditional("UNITY_EDITOR")]
    static void UIEndSampleInternal()
    {
        if (!UIHelper.openUIProfiler)
        {
            return;
        }
    }
    #endregion
    #region LuaProfiler
    [Conditional("ENABLE_PROFILER")]
    public static void SetLuaProfiler()
    {
        SetLuaProfilerInternal();
    }
    [Conditional("QD_PROFILER"), Conditional("UNITY_EDITOR")]
    static void SetLuaProfilerInternal()
    {
        LuaScriptMgr.Instance.PushGlobalIndexToLua("OPEN_PROFILER_SAMPLE", true);
        QLog.Log("OPEN LUA PROFILER SAMPLE");
    }
    #endregion
}
