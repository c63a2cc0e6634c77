/*
 * Holds shared tuning values, short string IDs and debug switches, grouped into small classes by
 * topic. Const members are compiled into the code that uses them, while the static fields can be
 * reassigned while the game runs.
 */
using Jet;
using UnityEngine;

namespace GameConfig
{
    public class MainGameConfig
    {
        /// <summary>
        /// General Values
        /// </summary>
        public const bool DEBUG_MENU_ALLOWED = true;
        public const float YZ_MENU_FADE_TME = 0.25f;
        public const float AUDIO_VOLUME_MUSIC = 0.5f;
        public const float AUDIO_VOLUME_SFX = 0.25f;

        public const string SFX_TOUCHDOWN = "SFX_ButtonTouchDown";
        public const string SFX_TOUCHUP = "SFX_ButtonPress";

        public const float IPAD_ASPECT_SCALE = 0.8f;
        public const float IPAD_ASPECT_SCALE_HARVEST_MENU = 0.86f;
        public const float PIXEL_C_ASPECT_SCALE = 0.95f;

        public const int SECONDS_TO_ASSUME_NEW_SESSION = 30;

        public const int MIN_NUM_OF_PEOPLE = 20;

        /// <summary>
        /// Static rather than const, so this and the fields below can be changed at run time.
        /// </summary>
        public static string CHALLENGE_LAYOUT_SAVE_FILE_NAME = "CurrentChallenge";

        public static float HUD_MENU_FADE_SPEED = 4.0f;
        /// <summary>
        /// Colour components are given on a 0 to 255 scale; COLOR_OK and COLOR_CONFIRM hold the
        /// same green.
        /// </summary>
        public static readonly Color COLOR_WARNING = MathUtils.ColorFromRGBA(255, 0, 0, 255);
        public static readonly Color COLOR_OK = MathUtils.ColorFromRGBA(0, 255, 0, 255);
        public static readonly Color COLOR_CONFIRM = MathUtils.ColorFromRGBA(0, 255, 0, 255);

    }

    public class GlobalAnimationValues
    {
        /// <summary>
        /// Menus Values
        /// </summary>
        public const float HUD_ITEM_FADE_TIME = 0.1f;
    }

    public class Balance
    {
        public const float SECONDS_PER_UNIT_OF_WORK = 60.0f;
        /// <summary>
        /// Uses the same unit as SECONDS_PER_UNIT_OF_WORK, so one day is 14400 / 60 = 240 units of
        /// work.
        /// </summary>
        public const int SECONDS_PER_DAY = 14400;
    }

    public class TimeOfDay
    {
        public const float SUNRISE = 7;
        public const float SUNSET = 22;
    }

    /// <summary>
    /// GAME CHEAT VALUES
    /// </summary>
    public class GameCheats
    {
        /// <summary>
        /// Every cheat defaults to false; as plain static fields they can be switched on while the
        /// game runs.
        /// </summary>
        public static bool CAN_BUILD_ANYWHERE = false;
        public static bool CAN_SELECT_ANYTHING = false;
        public static bool CAN_MOVE_ANYTHING = false;
        public static bool CAN_BUILD_ANYTHING = false;
        public static bool BUILD_MENU_IS_FREE = false;
        public static bool CAN_REMOVE_ANYTHING = false;
        public static bool ENABLE_PROTOTYPE_MENU = false;
    }

    public class ContextButtonID
    {
        /// <summary>
        /// The IDs are plain strings, and each value here differs from the others.
        /// </summary>
        public const string REMOVE = "R";
        public const string SELL = "S";
        public const string INFO = "I";
        public const string HARVEST = "HV";
        public const string UPGRADE = "UP";
        public const string DOWNGRADE = "DOWN";
        public const string SPEEDUPBUILD = "SPDUPBUILD";
        public const string SPEEDUPREMOVE = "SPDUPREMOVE";
        public const string CANCEL = "CANCEL";
        public const string REPAIR = "REPAIR";
        public const string SPEEDUPREPAIR = "SPDUPREPAIR";
    }
}
