// Stand-in of the Lua binding's logger.
using UnityEngine;

public static class Debugger
{
    public static void log(string str) { Debug.Log(str); }
    public static void logWarning(string str) { Debug.LogWarning(str); }
    public static void logError(string str) { Debug.LogError(str); }
}
