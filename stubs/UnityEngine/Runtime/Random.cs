// Stand-in for the Unity engine (UnityEngine): Random, the engine's global seedable random number generator
// (xorshift128; the same seed gives the same sequence; state can be saved and restored).
using System;

namespace UnityEngine
{
    public static class Random
    {
        [Serializable]
        public struct State
        {
            [SerializeField] private int s0;
            [SerializeField] private int s1;
            [SerializeField] private int s2;
            [SerializeField] private int s3;

            internal State(uint a, uint b, uint c, uint d) { s0 = (int)a; s1 = (int)b; s2 = (int)c; s3 = (int)d; }

            internal uint A { get { return (uint)s0; } }
            internal uint B { get { return (uint)s1; } }
            internal uint C { get { return (uint)s2; } }
            internal uint D { get { return (uint)s3; } }
        }

        private static readonly object s_Lock = new object();
        private static uint s_X, s_Y, s_Z, s_W;

        static Random()
        {
            InitState(Environment.TickCount ^ Guid.NewGuid().GetHashCode());
        }

        public static void InitState(int seed)
        {
            lock (s_Lock)
            {
                unchecked
                {
                    s_X = (uint)seed;
                    s_Y = s_X * 1812433253u + 1u;
                    s_Z = s_Y * 1812433253u + 1u;
                    s_W = s_Z * 1812433253u + 1u;
                }
            }
        }

        public static State state
        {
            get { lock (s_Lock) { return new State(s_X, s_Y, s_Z, s_W); } }
            set { lock (s_Lock) { s_X = value.A; s_Y = value.B; s_Z = value.C; s_W = value.D; } }
        }

        private static uint NextUInt()
        {
            lock (s_Lock)
            {
                uint t = s_X ^ (s_X << 11);
                s_X = s_Y; s_Y = s_Z; s_Z = s_W;
                s_W = s_W ^ (s_W >> 19) ^ (t ^ (t >> 8));
                return s_W;
            }
        }

        /// <summary>A float in [0, 1], both ends included, as Unity's.</summary>
        public static float value
        {
            get { return (NextUInt() & 0x7FFFFFu) / 8388607f; }
        }

        /// <summary>Float range: min and max are both inclusive.</summary>
        public static float Range(float minInclusive, float maxInclusive)
        {
            float t = value;
            return minInclusive + (maxInclusive - minInclusive) * t;
        }

        /// <summary>Int range: max is exclusive; equal bounds return min; reversed bounds count down from min.</summary>
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive == maxExclusive) return minInclusive;
            if (minInclusive < maxExclusive)
            {
                uint span = (uint)(maxExclusive - minInclusive);
                return (int)(minInclusive + NextUInt() % span);
            }
            else
            {
                uint span = (uint)(minInclusive - maxExclusive);
                return (int)(minInclusive - NextUInt() % span);
            }
        }
    }
}
