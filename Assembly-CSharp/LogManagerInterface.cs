/*
 * Declares Cdecl P/Invoke entry points into the native logging library named by LOGDLL, plus two
 * managed wrappers around its private print functions. LogManager_NewLogAgent returns an agent
 * handle, and that handle is what Init, SetCatagory, Stop and the print calls take.
 * LogManager_Destroy is the one call that takes no handle. Levels are passed as plain ints
 * matching the LogLevel values.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

public class LogManagerInterface 
{
    /// <summary>
    /// Levels run from 0 for critical to 5 for debug. LL_COUNT is 6, the number of real levels, and
    /// not a level of its own.
    /// </summary>
    public enum LogLevel
    {
        LL_CRITICAL = 0,
        LL_ERROR,
        LL_MAINTANCE,
        LL_WARNING,
        LL_INFO,
        LL_DEBUG,
        LL_COUNT,
    };

    const string LOGDLL = "qx3dlib";

    //LogManager
    [DllImport(LOGDLL, CallingConvention = CallingConvention.Cdecl,
        EntryPoint = "LogManager_NewLogAgent")]
    public static extern System.IntPtr LogManager_NewLogAgent();

    [DllImport(LOGDLL, CallingConvention = CallingConvention.Cdecl,
     EntryPoint = "LogManager_Stop")]
    public static extern int LogManager_Stop(System.IntPtr logAgent);
    //-----------------------------------------------------------------------
    [DllImport(LOGDLL, CallingConvention = CallingConvention.Cdecl,
        EntryPoint = "LogManager_Destroy")]
    public static extern int LogManager_Destroy();

    [DllImport(LOGDLL, CallingConvention = CallingConvention.Cdecl,
        EntryPoint = "LogManager_Init" )]
    public static extern int LogManager_Init(System.IntPtr logAgent);

    [DllImport(LOGDLL, CallingConvention = CallingConvention.Cdecl,
        EntryPoint = "LogManager_SetCatagory")]
    public static extern int LogManager_SetCatagory(System.IntPtr logAgent, 
        [MarshalAs(UnmanagedType.LPStr)] string catagory, [MarshalAs(UnmanagedType.LPStr)] string output, 
        bool syn, bool old_file_save);

    /// <summary>
    /// Takes raw bytes with an explicit length instead of a marshalled string, so the text reaches
    /// native code as the wrapper encoded it.
    /// </summary>
    [DllImport(LOGDLL, CallingConvention = CallingConvention.Cdecl,
        EntryPoint = "LogManager_print3")]
    private static extern int LogManager_print3(System.IntPtr logAgent, int log_level, 
        int log_catagory, byte[] bstr, int len);

    //特殊封装 支持utf8
    public static void LogManager_print(System.IntPtr logAgent, int log_level, 
        int log_catagory, string str)
    {
        // The length sent is the UTF-8 byte count, not the char count. For example "hé" has Length
        // 2 but encodes to 3 bytes, so allLen is 3.
        byte[] bA = System.Text.Encoding.UTF8.GetBytes(str);
        int allLen = bA.Length;

        LogManager_print3(logAgent, log_level, log_catagory, bA, allLen);
        return;
    }
    //-----------------------------
    [DllImport(LOGDLL, CallingConvention = CallingConvention.Cdecl,
        EntryPoint = "LogManager_print2")]
    private static extern int LogManager_print2(System.IntPtr logAgent, int log_level, 
        [MarshalAs(UnmanagedType.LPStr)] string str, int len);

    /// <summary>
    /// Sends the string through LPStr marshalling with a length of 0 and no category. The native
    /// return value is dropped, as in the UTF-8 overload.
    /// </summary>
    public static void LogManager_print(System.IntPtr logAgent, int log_level, string str)
    {
        LogManager_print2(logAgent, log_level, str, 0);

        return;
    }
    //---------------------------
    [DllImport(LOGDLL, CallingConvention = CallingConvention.Cdecl,
        EntryPoint = "LogManager_printf2")]
    private static extern int LogManager_printf2(System.IntPtr logAgent, int log_level, byte[] fmt, int len);
}
