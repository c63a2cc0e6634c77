// Stand-in for UnityEngine's Debug (Unity is not in this build): the log, printed to stdout one line each.
using System;

namespace UnityEngine
{
    /// <summary>Log lines go to stdout; warnings and errors carry a prefix.</summary>
    public class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.WriteLine("Warning: " + message);
        }

        public static void LogError(object message)
        {
            Console.WriteLine("Error: " + message);
        }

        public static void Assert(bool condition, string message)
        {
            if (!condition)
            {
                Console.WriteLine("Assertion failed: " + message);
            }
        }
    }
}
