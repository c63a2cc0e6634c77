using System.IO;
using UnityEngine;

namespace SyraDex
{
	/// <summary>
	/// Bitmap node (an SVG image). Its texture is a mapping on one of the texture pages set with
	/// SVGResource.SetTexturePages, found by file name, or a texture loaded by path, which gets a
	/// mapping of its own covering the whole texture.
	/// </summary>
	public class SVGImage : SVGEntity
	{
		TexturePageLoader.TextureMapping m_TextureMapping = null;

		public SVGImage()
		{
			SetSVGEntityType(SVGEntityType.SVGEntityType_Image);
		}

		/// <summary>
		/// Looks the file name (no folder, no extension) up on the texture pages; when no page has
		/// it, loads SVG/PNG/&lt;name&gt; under the asset manager root instead, as SVGPath does.
		/// resize sets the node's size to the image's pixel size.
		/// </summary>
		public void SetTexture(string textureFile, bool resize = false)
		{
			string name = Path.GetFileNameWithoutExtension(textureFile);
			TexturePageLoader pages = SVGResource.GetTexturePages();
			TexturePageLoader.TextureMapping mapping = pages != null ? pages.GetTextureMapping(name) : null;
			if (mapping != null)
			{
				m_TextureMapping = mapping;
				if (resize)
				{
					m_Size = mapping.m_ImageSourceSize;
				}
			}
			else
			{
				SetTextureFromPath("SVG/PNG/" + name);
			}
		}

		/// <summary>
		/// Path under the asset manager root, without extension.
		/// </summary>
		public void SetTextureFromPath(string path)
		{
			SetTextureFromPathOutsideAssetManager(Jet.EngineConfig.ASSET_MANAGER_ROOT + path);
		}

		/// <summary>
		/// Resources path without extension. Returns whether a texture was found; the image keeps
		/// its previous texture when none was.
		/// </summary>
		public bool SetTextureFromPathOutsideAssetManager(string path)
		{
			Texture2D texture = PlatformUtils.LoadTexture(Path.ChangeExtension(path, null), true);
			if (texture == null)
			{
				return false;
			}
			SetTexture(texture);
			return true;
		}

		/// <summary>
		/// Uses the whole of texture through a new material with the named shader. resize sets the
		/// node's size to the texture's pixel size times resizeScale.
		/// </summary>
		public void SetTexture(Texture2D texture, string shaderToUse = "Custom/SpriteShader", bool resize = false, Vector2 resizeScale = default(Vector2))
		{
			TexturePageLoader.TextureMapping mapping = new TexturePageLoader.TextureMapping();
			mapping.m_Name = texture.name;
			mapping.m_UVRange = new Vector4(0.0f, 0.0f, 1.0f, 1.0f);
			mapping.m_ImageSourceSize = new Vector2(texture.width, texture.height);

			mapping.m_TexturePageRef = new TexturePageLoader.TexturePage();
			mapping.m_TexturePageRef.m_Name = texture.name;
			mapping.m_TexturePageRef.m_Texture = texture;
			mapping.m_TexturePageRef.m_Material = new Material(Shader.Find(shaderToUse));
			mapping.m_TexturePageRef.m_Material.SetTexture("_MainTex", texture);

			m_TextureMapping = mapping;
			if (resize)
			{
				m_Size = new Vector2(texture.width * resizeScale.x, texture.height * resizeScale.y);
			}
		}
	}
}
