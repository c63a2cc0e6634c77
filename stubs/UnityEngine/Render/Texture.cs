// Stand-in for UnityEngine's Texture, Texture2D, RenderTexture and ImageConversion (Unity is not in this build): sizes and a small CPU pixel array, nothing on a GPU.
namespace UnityEngine
{
    /// <summary>
    /// Base of the textures: size and mip bias are kept.
    /// </summary>
    public class Texture : Object
    {
        int m_Width;
        int m_Height;
        float m_MipMapBias;

        protected Texture()
        {
        }

        public int width
        {
            get { return m_Width; }
            set { m_Width = value; }
        }

        public int height
        {
            get { return m_Height; }
            set { m_Height = value; }
        }

        public float mipMapBias
        {
            get { return m_MipMapBias; }
            set { m_MipMapBias = value; }
        }

        /// <summary>
        /// Size of one texel in UV space.
        /// </summary>
        public Vector2 texelSize
        {
            get { return new Vector2(1f / width, 1f / height); }
        }
    }

    /// <summary>
    /// Format of a texture's pixels (values as in Unity).
    /// </summary>
    public enum TextureFormat
    {
        ARGB4444 = 2,
        ARGB32 = 5,
    }

    /// <summary>
    /// Texture with its pixels held in memory (bottom row first, as in Unity). Coordinates outside
    /// the texture repeat, as with Unity's default wrap mode. A blank placeholder is 2 x 2.
    /// </summary>
    public sealed class Texture2D : Texture
    {
        Color[] m_Pixels;

        internal Texture2D() : this(2, 2)
        {
        }

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height)
        {
        }

        Color[] Pixels()
        {
            // Made on first use, so large textures that nobody reads cost nothing.
            if (m_Pixels == null || m_Pixels.Length != width * height)
            {
                m_Pixels = new Color[width * height];
            }
            return m_Pixels;
        }

        int Index(int x, int y)
        {
            x = ((x % width) + width) % width;
            y = ((y % height) + height) % height;
            return y * width + x;
        }

        public Color GetPixel(int x, int y)
        {
            return Pixels()[Index(x, y)];
        }

        public void SetPixel(int x, int y, Color color)
        {
            Pixels()[Index(x, y)] = color;
        }

        /// <summary>
        /// Bilinear sample at normalised coordinates, texel centres at (i + 0.5) / size.
        /// </summary>
        public Color GetPixelBilinear(float u, float v)
        {
            float x = u * width - 0.5f;
            float y = v * height - 0.5f;
            int x0 = Mathf.FloorToInt(x);
            int y0 = Mathf.FloorToInt(y);
            float fx = x - x0;
            float fy = y - y0;
            Color bottom = Color.Lerp(GetPixel(x0, y0), GetPixel(x0 + 1, y0), fx);
            Color top = Color.Lerp(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), fx);
            return Color.Lerp(bottom, top, fy);
        }

        /// <summary>
        /// Copies from the screen; there is no screen here, so the pixels stay as they are.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
        }

        /// <summary>
        /// Uploads the pixels to the GPU; nothing to do here.
        /// </summary>
        public void Apply()
        {
        }
    }

    /// <summary>
    /// Render target; only its size is kept.
    /// </summary>
    public class RenderTexture : Texture
    {
        internal RenderTexture()
        {
        }

        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }

        public static RenderTexture active { get; set; }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer)
        {
            return new RenderTexture(width, height, depthBuffer);
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
        }
    }

    /// <summary>
    /// Image file decoding. Only the size of a PNG is read; the pixels are left blank.
    /// </summary>
    public static class ImageConversion
    {
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable)
        {
            byte[] signature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
            if (data == null || data.Length < 24)
            {
                return false;
            }
            for (int i = 0; i < signature.Length; i++)
            {
                if (data[i] != signature[i])
                {
                    return false;
                }
            }
            // The IHDR chunk follows the signature: big-endian width and height at bytes 16 and 20.
            tex.width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            tex.height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            return true;
        }
    }
}
