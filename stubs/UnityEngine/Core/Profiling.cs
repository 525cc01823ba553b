// Stand-in for the Unity engine (UnityEngine.Profiling): Profiler memory figures, taken from the .NET runtime
// (there is no native engine heap and no graphics driver here, so the driver figure is 0).
using System;

namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        public static long GetTotalAllocatedMemoryLong() { return GC.GetTotalMemory(false); }

        public static long GetMonoHeapSizeLong() { return GC.GetGCMemoryInfo().HeapSizeBytes; }

        public static long GetAllocatedMemoryForGraphicsDriver() { return 0L; }
    }
}
