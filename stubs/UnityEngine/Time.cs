// Stand-in of UnityEngine.Time: advanced by EngineHost, a fixed step a frame. Real time is the
// machine's clock, or the host's own (EngineHost.HostClock).
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        static readonly Stopwatch s_Clock = Stopwatch.StartNew();
        static float s_DeltaTime;
        static double s_HostTime = -1;

        /// <summary>
        /// Any value is kept here, negatives included; Unity accepts timeScale only from 0 to 100.
        /// </summary>
        public static float timeScale { get; set; } = 1f;
        public static float deltaTime { get { return s_DeltaTime * timeScale; } internal set { s_DeltaTime = value; } }
        public static float unscaledDeltaTime { get { return s_DeltaTime; } }
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static int frameCount { get; internal set; }
        public static float realtimeSinceStartup { get { return (float)(s_HostTime >= 0 ? s_HostTime : s_Clock.Elapsed.TotalSeconds); } }

        internal static bool HostClock
        {
            get { return s_HostTime >= 0; }
            set { if (!value) s_HostTime = -1; else if (s_HostTime < 0) s_HostTime = s_Clock.Elapsed.TotalSeconds; }
        }

        internal static void PassRealTime(float seconds) { if (s_HostTime >= 0) s_HostTime += seconds; }

        internal static void Advance(float step)
        {
            frameCount++;
            s_DeltaTime = step;
            unscaledTime += step;
            time += step * timeScale;
            PassRealTime(step);
        }

        internal static void Reset()
        {
            frameCount = 0; s_DeltaTime = 0f; time = 0f; unscaledTime = 0f; timeScale = 1f; s_HostTime = -1;
        }
    }
}
