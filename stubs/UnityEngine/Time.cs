// Stand-in of UnityEngine.Time: advanced by EngineHost, a fixed step a frame.
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        static readonly Stopwatch s_Clock = Stopwatch.StartNew();
        static float s_DeltaTime;

        public static float timeScale { get; set; } = 1f;
        public static float deltaTime { get { return s_DeltaTime * timeScale; } internal set { s_DeltaTime = value; } }
        public static float unscaledDeltaTime { get { return s_DeltaTime; } }
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static int frameCount { get; internal set; }
        public static float realtimeSinceStartup { get { return (float)s_Clock.Elapsed.TotalSeconds; } }

        internal static void Advance(float step)
        {
            frameCount++;
            s_DeltaTime = step;
            unscaledTime += step;
            time += step * timeScale;
        }

        internal static void Reset()
        {
            frameCount = 0; s_DeltaTime = 0f; time = 0f; unscaledTime = 0f; timeScale = 1f;
        }
    }
}
