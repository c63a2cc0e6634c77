/*
 * Holds engine-wide switches. The const flags are fixed at compile time, so branches on them are
 * settled when the code is built. The two static fields can be changed at runtime, for example to
 * point asset lookups at another root folder.
 */
using UnityEngine;

namespace Jet
{
	public class EngineConfig 
	{
		public const bool DEBUG_PARSE               = false;
		public const bool DEBUG_HTTP                = false;
		public const bool DEBUG_ANALYTICS           = false;
		public const bool DEBUG_FACEBOOK            = false;
		public const bool USE_AEB_SVG               = false;
		public const bool SVG_DEBUG_LOAD_TIMES      = true;
		public const bool PROFILE_LOAD_TIMES		= false;
		public const bool PROFILING_ENABLED         = false;
		public const bool SVG_PARSE_DEBUG_LOGS      = false;
        public const bool SVG_CLAMP_ANIMATION_DELTA = true;
		public const float SVG_MAX_ANIMATION_DELTA  = 0.08f;
		public static bool SVGTEXT_USE_FIXED_VERTICAL_ALIGNMENT = true;
		public static string ASSET_MANAGER_ROOT = "AssetManager/";
    }
}
