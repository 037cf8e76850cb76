// Stand-in of UnityEngine.Profiling.Profiler: the managed heap of this process as the mono heap.
namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        public static bool enabled { get; set; }
        public static long GetMonoUsedSizeLong() { return System.GC.GetTotalMemory(false); }
        public static uint GetMonoUsedSize() { return (uint)System.GC.GetTotalMemory(false); }
        public static void BeginSample(string name) { }
        public static void EndSample() { }
    }
}
