using System.Collections.Generic;

/// <summary>
/// The sprite renderer MenuRoot hands to the SVG nodes (paths, waves, 2D particle systems). It
/// holds the sprites submitted during the frame's menu render pass until MenuRoot clears them as
/// the next pass starts; they are what the frame draws. It draws nothing itself.
/// </summary>
public class MenuSpriteRenderer : DRABETROSpriteRenderer
{
	List<DRABETROSpriteRenderer.Sprite> m_Sprites = new List<DRABETROSpriteRenderer.Sprite>();

	public override void SubmitSprite(DRABETROSpriteRenderer.Sprite sprite)
	{
		m_Sprites.Add(sprite);
	}

	public override void ClearSprites()
	{
		m_Sprites.Clear();
	}

	/// <summary>
	/// The sprites of this frame, in the order they are drawn.
	/// </summary>
	public List<DRABETROSpriteRenderer.Sprite> GetSprites()
	{
		return m_Sprites;
	}
}
