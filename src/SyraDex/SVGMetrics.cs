namespace SyraDex
{
	/// <summary>
	/// Profiling counters of the SVG engine, shown by DebugTools. Times are in seconds. The engine
	/// only adds to them; ResetFrame clears them, once a frame, for per-frame figures.
	/// </summary>
	public static class SVGMetrics
	{
		public static int NodesTraversed;
		public static int NodesRendered;
		public static int QuadsRendered;
		public static int BoundsUpdated;
		public static int NodesTouched;
		public static int WorldMatrixCalculated;
		public static int AnimationTraversals;
		public static int FindCalls;
		public static int FindTraversals;

		public static double AnimationTime;
		public static double RenderTime;
		public static double MenuTime;
		public static double LoadTime;
		public static double FindTime;

		public static void ResetFrame()
		{
			NodesTraversed = NodesRendered = QuadsRendered = BoundsUpdated = NodesTouched = 0;
			WorldMatrixCalculated = AnimationTraversals = FindCalls = FindTraversals = 0;
			AnimationTime = RenderTime = MenuTime = FindTime = 0.0;
		}
	}
}
