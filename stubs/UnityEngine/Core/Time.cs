// Stand-in for the Unity engine (UnityEngine): Time, advanced by the stand-in's frame loop (EngineLoop.Step):
// each frame adds its delta times timeScale to `time` and the raw delta to `unscaledTime`; realtimeSinceStartup is
// the wall clock since the engine started. Inside FixedUpdate, deltaTime is fixedDeltaTime, as in Unity.
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        private static readonly Stopwatch s_Clock = Stopwatch.StartNew();
        private static float s_TimeScale = 1f;
        private static float s_FixedDeltaTime = 0.02f;

        internal static double s_Time;
        internal static float s_DeltaTime;
        internal static double s_UnscaledTime;
        internal static float s_UnscaledDeltaTime;
        internal static int s_FrameCount;
        internal static bool s_InFixedStep;

        public static float time { get { return (float)s_Time; } }

        public static float deltaTime { get { return s_InFixedStep ? s_FixedDeltaTime : s_DeltaTime; } }

        public static float unscaledTime { get { return (float)s_UnscaledTime; } }

        public static float unscaledDeltaTime { get { return s_UnscaledDeltaTime; } }

        public static float realtimeSinceStartup { get { return (float)s_Clock.Elapsed.TotalSeconds; } }

        public static int frameCount { get { return s_FrameCount; } }

        public static float timeScale
        {
            get { return s_TimeScale; }
            set { s_TimeScale = value < 0f ? 0f : value; }
        }

        public static float fixedDeltaTime
        {
            get { return s_FixedDeltaTime; }
            set { s_FixedDeltaTime = value > 0.0001f ? value : 0.0001f; }
        }

        internal static void Advance(float delta)
        {
            s_FrameCount++;
            s_UnscaledDeltaTime = delta;
            s_UnscaledTime += delta;
            s_DeltaTime = delta * s_TimeScale;
            s_Time += s_DeltaTime;
        }

        internal static void Reset()
        {
            s_Time = 0d;
            s_DeltaTime = 0f;
            s_UnscaledTime = 0d;
            s_UnscaledDeltaTime = 0f;
            s_FrameCount = 0;
            s_TimeScale = 1f;
            s_FixedDeltaTime = 0.02f;
            s_InFixedStep = false;
        }
    }
}
