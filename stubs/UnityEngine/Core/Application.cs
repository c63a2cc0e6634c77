// Stand-in for UnityEngine's Application (Unity is not in this build): paths on this machine, a playing, non-editor player.
using System;
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// persistentDataPath is $UNITY_PERSISTENT_DATA_PATH, else ~/.local/share/island-game (made if
    /// missing); dataPath is the program's folder. The player is playing and is not the editor.
    /// </summary>
    public class Application
    {
        internal static int s_TargetFrameRate = -1;
        internal static bool s_RunInBackground;

        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                {
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "island-game");
                }
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static string dataPath
        {
            get { return AppContext.BaseDirectory; }
        }

        public static string streamingAssetsPath
        {
            get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); }
        }

        public static string identifier
        {
            get { return "com.standin.islandgame"; }
        }

        public static bool isEditor
        {
            get { return false; }
        }

        public static bool isPlaying
        {
            get { return true; }
        }

        public static SystemLanguage systemLanguage
        {
            get { return SystemLanguage.English; }
        }

        public static bool runInBackground
        {
            get { return s_RunInBackground; }
            set { s_RunInBackground = value; }
        }

        public static int targetFrameRate
        {
            get { return s_TargetFrameRate; }
            set { s_TargetFrameRate = value; }
        }

        /// <summary>Opens nothing; the URL is printed.</summary>
        public static void OpenURL(string url)
        {
            Console.WriteLine("Application.OpenURL: " + url);
        }
    }
}
