// Stand-in for UnityEngine's PlayerPrefs (Unity is not in this build): kept in memory and in PlayerPrefs.txt under persistentDataPath.
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// Integer preferences. They are read from the file on first use and written back on each set,
    /// one "key=value" a line.
    /// </summary>
    public class PlayerPrefs
    {
        static Dictionary<string, int> s_Values;

        static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); }
        }

        static Dictionary<string, int> Values
        {
            get
            {
                if (s_Values == null)
                {
                    s_Values = new Dictionary<string, int>();
                    if (File.Exists(FilePath))
                    {
                        foreach (string line in File.ReadAllLines(FilePath))
                        {
                            int split = line.LastIndexOf('=');
                            int value;
                            if (split > 0 && int.TryParse(line.Substring(split + 1), out value))
                            {
                                s_Values[line.Substring(0, split)] = value;
                            }
                        }
                    }
                }
                return s_Values;
            }
        }

        public static int GetInt(string key, int defaultValue)
        {
            int value;
            return Values.TryGetValue(key, out value) ? value : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            Values[key] = value;
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, int> pair in s_Values)
            {
                lines.Add(pair.Key + "=" + pair.Value);
            }
            File.WriteAllLines(FilePath, lines);
        }

        /// <summary>Forgets the in-memory values; the next use reads the file again.</summary>
        internal static void Clear()
        {
            s_Values = null;
        }
    }
}
