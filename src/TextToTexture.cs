using UnityEngine;

/// <summary>
/// Useful when making sprites containing text
/// </summary>
public class TextToTexture
{

    /// <summary>
    /// When baking example mesh with font it comes out so much nicer to use background with colour multiply , but when used to make sprites you loose alpha so colour multiply would not work then, so we sample bg and do simple lerp for alpha channel when colourismultiply is true
    /// </summary>
    /// <param name="text"></param>
    /// <param name="toTexture"></param>
    /// <param name="fontName"></param>
    /// <param name="stretchHeight"></param>
    /// <param name="fontColour"></param>
    public static bool WriteText(string text, Texture2D toTexture, string fontName, bool stretchHeight,Color fontColour, Texture2D background,Vector2 bgTile,bool colourIsMultiply)
    {
        // Each failed check returns false before any pixel of the texture is written.
        if (SyraDex.FontManager.Instance() == null)
        {
            Jet.Debug.LogError("TextToTexture.WriteText  font manager not ready");
            return false;
        }

        //load the font in
        SyraDex.FontResource font = SyraDex.FontManager.Instance().LoadFont(fontName);
        if (font == null)
        {
            Jet.Debug.LogError("TextToTexture.WriteText cant find font:" + fontName);
            return false;
        }
        SyraDex.FontLayer fontLayer = font.GetLayer(0);
        if (fontLayer == null)
        {
            Jet.Debug.LogError("TextToTexture.WriteText font must have atleast one layer , only the first layer will be used");
            return false;
        }

        if (background != null)
        { 
            //tile the background to the texture
            for (int x = 0; x < toTexture.width; x++)
            {
                for (int y = 0; y < toTexture.height; y++)
                {
                    // Example: bgTile (2,1) on a 256-wide texture gives u = 1 at x = 128, so a
                    // repeating background shows twice across.
                    float normx = (float)x / (float)toTexture.width;
                    float normy = (float)y / (float)toTexture.height;

                    Color col = background.GetPixelBilinear(normx * bgTile.x, normy * bgTile.y);
                    toTexture.SetPixel(x, y, col);
                }
            }
        }
        else
        {
            Color transparentColour = new Color(0, 0, 0, 0);
            //fill with transparent
            for (int x = 0; x < toTexture.width; x++)
            {
                for (int y = 0; y < toTexture.height; y++)
                {
                    toTexture.SetPixel(x, y, Color.clear);
                }
            }
        }
        //task
        //first wegt the width of the text in pixels at max kerning
        //then wew dynanmically reduce the kerning until the text fits width of the texture
        //then fill all the pixels in
        int kerningPixels = 10;
        int totalKerning = 0;
        bool fitInWidth = false;
        // Example: 10 chars on a 100-wide texture: 10*10 = 100 > 50, so kerning drops to 5 (50
        // fits). If nothing fits, kerning ends at 0.
        while (!fitInWidth && kerningPixels != 0)
        {
            totalKerning = text.Length * kerningPixels;
            if (totalKerning > toTexture.width / 2) //else we wont fill texture up
            {
                kerningPixels--; //still not fitting so reduce the kerning
            }
            else
            {
                fitInWidth = true;
            }
        }

        int widthForEachGlyph = toTexture.height; //a square so both height and width is height
        //normalise the size of the glyph so it fills the height of the texture
        float normHeight = ((float)toTexture.width - totalKerning) / text.Length;


        int heightOfTexturePerGlyph = (int)normHeight;
        //dont render in the text in over lapping all over the place
        if (heightOfTexturePerGlyph > widthForEachGlyph)
            heightOfTexturePerGlyph = widthForEachGlyph;

        int estimatedHeight = stretchHeight ? toTexture.height : (heightOfTexturePerGlyph);
        int totalPixelsRequired = (heightOfTexturePerGlyph * text.Length) + totalKerning;
        int widthAvailableForCopying = (toTexture.width - totalPixelsRequired);
        // Centres the run. Example: 22*8 + 80 = 256 on a 256 texture leaves no padding.
        int paddingLeftForCopy = widthAvailableForCopying / 2;
        int xpos = paddingLeftForCopy;
        int ypos = 0;

        string tempText = string.Copy(text);
        float number = fontLayer.GetNumberFixedWidth();

        int index = 0;
        Texture2D fontTexture = fontLayer.GetFontTexture(0).mainTexture as Texture2D;
        while (index < tempText.Length)
        {
            int unicodeChar = 0;
            int charSize = SyraDex.UTF8.UTF8toUnicode(out unicodeChar, tempText.Substring(index));

            //space char?
            if (unicodeChar == 32 || unicodeChar == 160)
            {
                // A space advances by the glyph cell width.
                xpos += heightOfTexturePerGlyph;
            }
            else
            {
                //look the char up
                SyraDex.FontEntry entry = fontLayer.FindEntry((short)unicodeChar);
                if (entry != null)
                {
                    //we need to psuedo kern the glyph
                    //so we asjust the p2 and p1 acoordinate by a value set. 1 for most fonts but 0.25 gives a nicer effect

                    float fontWidth = entry.GetWidth();
                    // Glyph width over 150, clamped to 0.1..1, is its share of the cell. Example:
                    // width 75 gives 0.5, so 11 px of a 22 cell, padding 5.5, then 4.5 after the
                    // adjustment.
                    float fontWidthNorm = fontWidth / 150;
                    fontWidthNorm = Mathf.Clamp(fontWidthNorm, 0.1f, 1f);
                    float fontWidthScaled = fontWidthNorm * heightOfTexturePerGlyph;
                    float pixelPaddingOnEachSide = (heightOfTexturePerGlyph - fontWidthScaled) / 2.0f; //posistion it teh center
                    float spaceingAdjustment = -1.0f;
                    pixelPaddingOnEachSide += spaceingAdjustment;

                    // V is flipped so the source rect is in bottom-up texture coordinates.
                    Vector2 p0 = new Vector2(entry.GetU(), 1.0f - (entry.GetV() + entry.GetDV()));
                    Vector2 p1 = new Vector2(entry.GetU() + entry.GetDU(), 1.0f - entry.GetV());
                    Vector2 target0 = new Vector2(xpos + pixelPaddingOnEachSide, ypos);
                    // Full texture height when stretchHeight, otherwise the glyph cell height.
                    Vector2 target1 = new Vector2(xpos + (heightOfTexturePerGlyph - pixelPaddingOnEachSide), ypos + estimatedHeight);

                    Copy(toTexture, fontTexture, target0, target1, p0, p1, fontColour,background,bgTile,colourIsMultiply);
                    xpos += heightOfTexturePerGlyph;
                }
                else
                {
                    xpos += heightOfTexturePerGlyph;
                }
            }

            index += charSize;

            // Kerning is added after every char, including spaces and chars with no entry.
            xpos += kerningPixels;
        }

        // Uploads all SetPixel writes at once; the texture has to be readable for SetPixel.
        toTexture.Apply();
        return true;
    }



    //copy to to from and flip the from y coord stuff
    static private void Copy(Texture2D to, Texture2D from, Vector2 tlPixelTo, Vector2 blPixelTo, Vector2 uv0from, Vector2 uv1from, Color fontColour,Texture2D background,Vector2 bgTile,bool colourIsMultiply)
    {
        Vector2 fullSize = blPixelTo - tlPixelTo;
        // Target coordinates are truncated to whole pixels when written.
        for (int i = 0; i < fullSize.x; i++)
        {
            for (int k = 0; k < fullSize.y; k++)
            {
                float normx = i / (float)fullSize.x;
                float normy = k / (float)fullSize.y;
                float xFrom = Mathf.Lerp(uv0from.x, uv1from.x, normx);
                float yFrom = Mathf.Lerp(uv0from.y, uv1from.y, normy);
                int curpixx = (int)tlPixelTo.x + i;
                int curpixy = (int)tlPixelTo.y + k;

                float normcurPixX = (float)curpixx / (float)to.width;
                float normcurPixY = (float)curpixy / (float)to.height;

                if (background != null)
                {
                    //read from the fonts alpha channel
                    Color fontChannel = from.GetPixelBilinear(xFrom, yFrom);
                    //read from the background bilienarly
                    Color backgroundCol = background.GetPixelBilinear(normcurPixX*bgTile.x, normcurPixY*bgTile.y);
                    // Only the atlas alpha is kept as coverage; its colour is replaced by
                    // fontColour.
                    fontChannel.r = fontColour.r;
                    fontChannel.g = fontColour.g;
                    fontChannel.b = fontColour.b;
                    if (colourIsMultiply)
                    {
                        // Coverage 0 keeps the background; coverage 1 gives the background
                        // multiplied by fontColour, alpha included.
                        fontChannel = Color.Lerp(backgroundCol, backgroundCol * fontColour, fontChannel.a);
                    }
                    else
                    {
                        // Alpha is lerped too, so the result's alpha moves from the background's
                        // toward the glyph coverage.
                        fontChannel = Color.Lerp(backgroundCol,fontChannel, fontChannel.a);
                    }
                    
                    to.SetPixel(curpixx, curpixy, fontChannel);
                }
                else
                {
                    Color col = from.GetPixelBilinear(xFrom, yFrom);
                    col.r = fontColour.r;
                    col.g = fontColour.g;
                    col.b = fontColour.b;
                    // Without a background any partial coverage becomes fully opaque, giving hard
                    // sprite edges.
                    if (col.a > 0) //cut off any transparency so we get a nice sprite
                    {
                        col.a =1;
                    }
                    to.SetPixel(curpixx, curpixy, col);
                }
            }
        }
    }

}
