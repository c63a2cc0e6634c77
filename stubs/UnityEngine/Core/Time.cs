// Stand-in for UnityEngine's Time (Unity is not in this build): a clock stepped by a fixed amount per frame.
namespace UnityEngine
{
    /// <summary>
    /// Time from StandIn.Host.FrameStep: deltaTime is the step times timeScale, time and
    /// timeSinceLevelLoad add it up, realtimeSinceStartup adds the unscaled step.
    /// </summary>
    public class Time
    {
        internal static double s_Time;
        internal static double s_RealTime;
        internal static double s_LevelLoadTime;
        internal static float s_DeltaTime = 1f / 30f;
        internal static float s_TimeScale = 1f;
        internal static float s_FixedDeltaTime = 0.02f;

        internal static void Clear()
        {
            s_Time = 0;
            s_RealTime = 0;
            s_LevelLoadTime = 0;
            s_DeltaTime = 1f / 30f;
            s_TimeScale = 1f;
            s_FixedDeltaTime = 0.02f;
        }

        public static float deltaTime
        {
            get { return s_DeltaTime; }
        }

        public static float time
        {
            get { return (float)s_Time; }
        }

        public static float realtimeSinceStartup
        {
            get { return (float)s_RealTime; }
        }

        public static float timeSinceLevelLoad
        {
            get { return (float)(s_Time - s_LevelLoadTime); }
        }

        public static float timeScale
        {
            get { return s_TimeScale; }
            set { s_TimeScale = value; }
        }

        public static float fixedDeltaTime
        {
            get { return s_FixedDeltaTime; }
            set { s_FixedDeltaTime = value; }
        }
    }
}
