// Stand-in of UnityEngine.Application: the paths and platform values are set by the host or a test.
using System;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        static LogCallback s_LogCallback;

        public static event LogCallback logMessageReceived { add { s_LogCallback += value; } remove { s_LogCallback -= value; } }

        public static string dataPath { get; set; } = Environment.CurrentDirectory + "/Data";
        public static string streamingAssetsPath { get; set; } = Environment.CurrentDirectory + "/StreamingAssets";
        public static string persistentDataPath { get; set; } = Environment.CurrentDirectory + "/persistent";
        public static bool isPlaying { get; set; } = true;
        public static bool isMobilePlatform { get { return platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer; } }
        /// <summary>
        /// The platform defaults to Android here, so isMobilePlatform stays true until the host
        /// sets another platform. In Unity, platform reports the platform the player is actually
        /// running on.
        /// </summary>
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;

        /// <summary>Stand-in only: points the three folders at one root, data beside the streaming assets.</summary>
        public static void SetRoot(string root)
        {
            dataPath = root + "/Data";
            streamingAssetsPath = root + "/StreamingAssets";
            persistentDataPath = root + "/persistent";
        }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            var cb = s_LogCallback;
            if (cb != null) cb(condition, stackTrace, type);
        }
    }
}
