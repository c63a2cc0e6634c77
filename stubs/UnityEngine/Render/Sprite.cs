// Stand-in for UnityEngine's Sprite (Unity is not in this build): a blank placeholder with no image.
namespace UnityEngine
{
    /// <summary>
    /// A 2D image; the placeholders loaded from Resources carry no texture.
    /// </summary>
    public sealed class Sprite : Object
    {
        internal Sprite()
        {
        }

        public Texture2D texture { get; private set; }
    }
}
