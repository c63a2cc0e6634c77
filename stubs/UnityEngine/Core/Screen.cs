// Stand-in for UnityEngine's Screen (Unity is not in this build): a fixed size set by the host.
using StandIn;

namespace UnityEngine
{
    /// <summary>The screen size in pixels, StandIn.Host.ScreenWidth x ScreenHeight (1920 x 1080 by default).</summary>
    public sealed class Screen
    {
        public static int width
        {
            get { return Host.ScreenWidth; }
        }

        public static int height
        {
            get { return Host.ScreenHeight; }
        }
    }
}
