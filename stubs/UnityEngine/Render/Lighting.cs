// Stand-in for UnityEngine's Light, RenderSettings and Rendering.AmbientMode (Unity is not in this build): values kept, nothing is lit.
namespace UnityEngine
{
    /// <summary>
    /// A light; colour and intensity are kept.
    /// </summary>
    public sealed class Light : Behaviour
    {
        public Color color { get; set; }
        public float intensity { get; set; }
    }

    /// <summary>
    /// Scene-wide lighting values.
    /// </summary>
    public sealed class RenderSettings
    {
        public static Color ambientLight { get; set; }
        public static Rendering.AmbientMode ambientMode { get; set; }
    }
}

namespace UnityEngine.Rendering
{
    /// <summary>
    /// Source of ambient light (value as in Unity).
    /// </summary>
    public enum AmbientMode
    {
        Flat = 3,
    }
}
