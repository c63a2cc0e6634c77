using UnityEngine;

/// <summary>
/// Box blur of a texture on the CPU, used on the generated sea height maps.
/// </summary>
public class Blur
{
    /// <summary>
    /// Returns a blurred copy; the image itself is left as it is. Each iteration averages every
    /// pixel with its neighbours up to radius away, across then down; edges repeat the border
    /// pixel.
    /// </summary>
    public Texture2D FastBlur(Texture2D image, int radius, int iterations)
    {
        Texture2D blurred = image;
        for (int i = 0; i < iterations; i++)
        {
            blurred = BlurPass(blurred, radius, true);
            blurred = BlurPass(blurred, radius, false);
        }
        return blurred;
    }

    /// <summary>
    /// A running sum over each row (or column) keeps the cost independent of the radius.
    /// </summary>
    Texture2D BlurPass(Texture2D image, int radius, bool horizontal)
    {
        int width = image.width;
        int height = image.height;
        int lines = horizontal ? height : width;
        int length = horizontal ? width : height;
        Texture2D blurred = new Texture2D(width, height, TextureFormat.ARGB32, false);

        for (int line = 0; line < lines; line++)
        {
            Color sum = Color.clear;
            for (int i = -radius; i <= radius; i++)
            {
                sum += GetPixel(image, line, Mathf.Clamp(i, 0, length - 1), horizontal);
            }

            for (int i = 0; i < length; i++)
            {
                Color average = sum / (radius * 2 + 1);
                if (horizontal)
                {
                    blurred.SetPixel(i, line, average);
                }
                else
                {
                    blurred.SetPixel(line, i, average);
                }

                sum += GetPixel(image, line, Mathf.Min(i + radius + 1, length - 1), horizontal);
                sum -= GetPixel(image, line, Mathf.Max(i - radius, 0), horizontal);
            }
        }

        blurred.Apply();
        return blurred;
    }

    Color GetPixel(Texture2D image, int line, int i, bool horizontal)
    {
        return horizontal ? image.GetPixel(i, line) : image.GetPixel(line, i);
    }
}
