using UnityEngine;

/// <summary>
/// Utils to apply textures at runtime
/// </summary>
public class TextureUtils
{
    /// <summary>
    /// Same as version for unity assets but png files do not have non readable checkbox so we use the var to set it
    /// </summary>
    /// <param name="path"></param>
    /// <returns></returns>
    static public Texture2D LoadTextureFromPNGBytes(string path, bool nonreadable = true)
    {
        TextAsset asset = Resources.Load(path) as TextAsset;
        if (asset != null)
        {
            // The 2x2 size is only a starting size; LoadImage resizes the texture to the decoded
            // PNG.
            Texture2D texture = new Texture2D(2, 2);
            texture.LoadImage(asset.bytes, nonreadable);
            Resources.UnloadAsset(asset);
            return texture;
        }
        // Also reached when the resource at the path exists but is not a TextAsset.
        return null;
    }
}
