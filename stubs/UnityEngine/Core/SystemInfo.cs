// Stand-in for UnityEngine's SystemInfo, SystemLanguage and QualitySettings (Unity is not in this build): a fixed mid-range device.
namespace UnityEngine
{
    /// <summary>Fixed numbers for a mid-range phone (MB, shader model x 10).</summary>
    public sealed class SystemInfo
    {
        public static int systemMemorySize
        {
            get { return 3072; }
        }

        public static int graphicsMemorySize
        {
            get { return 1024; }
        }

        public static int graphicsShaderLevel
        {
            get { return 45; }
        }
    }

    /// <summary>The device languages the game handles, with Unity's values.</summary>
    public enum SystemLanguage
    {
        Arabic = 1,
        English = 10,
        French = 14,
        German = 15,
        Italian = 21,
        Portuguese = 28,
        Russian = 30,
        Spanish = 34,
        Turkish = 37,
        Unknown = 42
    }

    /// <summary>Quality switches; stored only.</summary>
    public sealed class QualitySettings
    {
        static int s_MasterTextureLimit;

        public static int masterTextureLimit
        {
            get { return s_MasterTextureLimit; }
            set { s_MasterTextureLimit = value; }
        }
    }
}
