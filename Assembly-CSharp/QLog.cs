using UnityEngine;

/// <summary>
/// The game's logger: formats the message and writes it through Debug.
/// </summary>
public class QLog
{
    static string Format(string format, object[] args)
    {
        return args == null || args.Length == 0 ? format : string.Format(format, args);
    }

    public static void Log(string format, params object[] args)
    {
        Debug.Log(Format(format, args));
    }

    public static void LogWarning(string format, params object[] args)
    {
        Debug.LogWarning(Format(format, args));
    }

    public static void LogError(string format, params object[] args)
    {
        Debug.LogError(Format(format, args));
    }
}
