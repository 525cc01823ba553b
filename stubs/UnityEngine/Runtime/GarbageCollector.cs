// Stand-in for the Unity engine (UnityEngine.Scripting): GarbageCollector, the switch for the engine's collector.
// .NET's collector cannot be switched off; the mode is recorded, and turning it back on from Disabled collects once.
using System;

namespace UnityEngine.Scripting
{
    public static class GarbageCollector
    {
        public enum Mode
        {
            Disabled = 0,
            Enabled = 1,
            Manual = 2
        }

        private static Mode s_Mode = Mode.Enabled;

        public static Mode GCMode
        {
            get { return s_Mode; }
            set
            {
                if (s_Mode == value) return;
                Mode old = s_Mode;
                s_Mode = value;
                if (old == Mode.Disabled && value == Mode.Enabled) GC.Collect();
            }
        }
    }
}
