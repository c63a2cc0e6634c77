// Stand-in for UnityEngine's Random (Unity is not in this build): a seedable xorshift generator with Unity's ranges.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Range(int, int) excludes max, Range(float, float) and value include both ends, as in Unity.
    /// Starts from a fixed seed, so runs repeat; InitState reseeds; the host's Reset calls ResetSeed.
    /// </summary>
    public static class Random
    {
        const int kDefaultSeed = 0;

        static uint s_X;
        static uint s_Y;
        static uint s_Z;
        static uint s_W;

        static Random()
        {
            InitState(kDefaultSeed);
        }

        public static void InitState(int seed)
        {
            // Spread the seed over the four words (xorshift needs a state that is not all zero).
            uint s = (uint)seed;
            s_X = s;
            s_Y = s_X * 1812433253u + 1u;
            s_Z = s_Y * 1812433253u + 1u;
            s_W = s_Z * 1812433253u + 1u;
        }

        /// <summary>Back to the start-up seed (for the host's Reset).</summary>
        internal static void ResetSeed()
        {
            InitState(kDefaultSeed);
        }

        static uint Next()
        {
            uint t = s_X ^ (s_X << 11);
            s_X = s_Y;
            s_Y = s_Z;
            s_Z = s_W;
            s_W = s_W ^ (s_W >> 19) ^ t ^ (t >> 8);
            return s_W;
        }

        /// <summary>A float in [0, 1], both ends included.</summary>
        public static float value
        {
            get { return (Next() & 0x7FFFFFu) / 8388607f; }
        }

        /// <summary>A float in [min, max], both ends included.</summary>
        public static float Range(float min, float max)
        {
            return min + (max - min) * value;
        }

        /// <summary>An int in [min, max); min when they are equal; in (max, min] when max is below min.</summary>
        public static int Range(int min, int max)
        {
            if (min == max)
            {
                return min;
            }
            if (min < max)
            {
                return (int)((long)min + Next() % (uint)((long)max - min));
            }
            return (int)((long)min - Next() % (uint)((long)min - max));
        }
    }
}
