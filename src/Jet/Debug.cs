using UnityEngine;

namespace Jet
{
    /// <summary>
    /// Logging and asserts for the game's own code; forwards to the engine's log.
    /// </summary>
    public static class Debug
    {
        public static void Log(object message)
        {
            UnityEngine.Debug.Log(message);
        }

        public static void LogWarning(string message)
        {
            UnityEngine.Debug.LogWarning(message);
        }

        public static void LogError(string message)
        {
            UnityEngine.Debug.LogError(message);
        }

        /// <summary>
        /// Logs the message as an error when the condition fails; execution carries on.
        /// </summary>
        public static void Assert(bool condition, string message)
        {
            if (!condition)
            {
                UnityEngine.Debug.LogError("Assert failed: " + message);
            }
        }
    }
}
