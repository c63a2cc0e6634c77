/*
 * Defines a base sprite renderer component and the sprite record it takes. The nested Sprite holds
 * four vertices, two texture coordinates, a material, a depth, an RGBA colour, a clip vector and
 * two rendering flags. Each virtual renderer method here only logs an error, so a subclass must
 * override them to draw anything.
 */
using UnityEngine;

public class DRABETROSpriteRenderer : MonoBehaviour
{
    public class Sprite
    {
        /// <summary>
        /// Holds the four corner positions; SetVerts copies element by element, so an input longer
        /// than four throws and a shorter one leaves the remaining corners unchanged.
        /// </summary>
        public Vector3[] m_verts = new Vector3[4];
        /// <summary>
        /// Holds two texture coordinates; the array overload of SetTextureUV throws on more than
        /// two entries.
        /// </summary>
        public Vector2[] m_texCoords = new Vector2[2];
        public Material m_material;
        public float m_depth;

        /// <summary>
        /// Defaults to opaque white; SetColor maps r, g, b, a onto x, y, z, w.
        /// </summary>
        public Vector4 m_color = new Vector4(1.0f, 1.0f, 1.0f, 1.0f);
        public Vector4 m_Clip = new Vector4 ();

        public bool m_UseRenderOffset;
        public bool m_UseA8Rendering;

        public Sprite ()
        {
        }

        /// <summary>
        /// Copies the vertices and UVs into the sprite's own arrays, then sets the depth and the
        /// material.
        /// </summary>
        public Sprite (Vector3[] verts, Vector2[] texCoords, Material mat, float depth = 0.0f)
        {
            SetVerts(verts);
            SetTextureUV(texCoords);
            SetDepth(depth);
            SetMaterial(mat);
        }

        public void SetVerts(Vector3[] verts)
        {
            for (int i = 0; i < verts.Length; i++)
            {
                m_verts[i] = verts[i];
            }
        }

        public void SetTextureUV(Vector2[] texCoords)
        {
            for (int i = 0; i < texCoords.Length; i++)
            {
                m_texCoords[i] = texCoords[i];
            }
        }

        public void SetTextureUV(Vector2 texCoords0, Vector2 texCoords1)
        {
            m_texCoords[0] = texCoords0;
            m_texCoords[1] = texCoords1;
        }

        public void SetMaterial(Material mat)
        {
            m_material = mat;
        }

        public void SetDepth(float depth)
        {
            m_depth = depth;
        }

        public void SetColor(Color color)
        {
            m_color.x = color.r;
            m_color.y = color.g;
            m_color.z = color.b;
            m_color.w = color.a;
        }
    }

	public DRABETROSpriteRenderer()
	{
	}

	/// <summary>
	/// Logs an error and does nothing else until a subclass overrides it.
	/// </summary>
	public virtual void SubmitSprite(DRABETROSpriteRenderer.Sprite sprite)
	{
		Jet.Debug.LogError ("Not supported in this implementation");
	}

	public virtual void QueueSprite( DRABETROSpriteRenderer.Sprite sprite )
	{
		Jet.Debug.LogError ("Not supported in this implementation");
	}
	
	public virtual void FlushQueuedSprites()
    {
		Jet.Debug.LogError ("Not supported in this implementation");
	}
	public virtual void ClearSprites()
    {
		Jet.Debug.LogError ("Not supported in this implementation");
	}
    public virtual void ApplyClip(Vector4 clip)
    {
		Jet.Debug.LogError ("Not supported in this implementation");
    }
	
	public virtual void ResetDuplicateMaterials()
    {
		Jet.Debug.LogError ("Not supported in this implementation");
    }
	
}
