/*
 * Draws a textured rectangle as a stack of horizontal strips whose sides are pushed sideways by a
 * moving sine wave. The texture comes from a named texture-page mapping or, failing that, from a
 * loaded PNG wrapped in a page of its own. SetTextureInternal copies the mapping's UV range and
 * material onto every strip sprite. Each Render rebuilds the strip corners from a timer driven by
 * frame time, unless stuttering holds the last shape, and then submits every strip sprite to the
 * menu's sprite renderer.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace SyraDex
{
	public class SVGWave : SVGEntity
	{
		protected Vector2[] m_TexCoord;
		
		protected bool m_ImageDirty = true; //!< refresh the texture when this is on
		protected Vector2 m_SourceSize = new Vector2(0.0f, 0.0f); //!< local cached copy of the source image size

		// start waves
		int m_NumSprites = 1;
		float m_WaveScale = 0.5f;
		float m_WaveTimer;
		float m_WaveSpeed = 3.0f;
		float m_WaveFreq = 2.0f;
		/// <summary>
		/// One sprite per strip. SetNumSegments replaces this array with new sprites, so a texture
		/// set before it is lost from the strips.
		/// </summary>
		private DRABETROSpriteRenderer.Sprite[] m_Sprite = null;
		TexturePageLoader.TextureMapping m_TextureMapping;
		/// <summary>
		/// When on, Render reshapes the strips only when m_StutterTimer runs out and then waits a
		/// random delay between the min and max seconds, so the wave moves in jerks.
		/// </summary>
		bool m_StutterEnabled = false;
		float m_StutterTimer = 0;
		float m_StutterRateMin = 0;
		float m_StutterRateMax = 0.1f;
		bool m_tileTexture = true;
		// end waves

		public SVGWave() : base()
		{
			SetSVGEntityType(SVGEntityType.SVGEntityType_Wave);
			SetNumSegments(10);
			m_TexCoord = new Vector2[2];
			m_TexCoord[0] = new Vector2(0.0f, 0.0f);
			m_TexCoord[1] = new Vector2(1.0f, 1.0f);
			// A random start phase keeps waves created together from moving in step.
			m_WaveTimer = UnityEngine.Random.Range(0.0f, 90.0f);        
		}

		public SVGWave(SVGWave pTemplate) : base()
		{
			SetSVGEntityType(SVGEntityType.SVGEntityType_Wave);
			// The copy takes the template's strip count but builds fresh sprites; the material
			// comes from SetTextureInternal below.
			SetNumSegments(pTemplate.m_NumSprites);
			m_Size = pTemplate.m_Size;
			afl = pTemplate.afl;
			SetPosition(pTemplate.GetPosition());
			m_TexCoord = new Vector2[2];
			m_TexCoord[0] = pTemplate.GetTexCoord0();
			m_TexCoord[1] = pTemplate.GetTexCoord1();
			m_WaveTimer = UnityEngine.Random.Range(0.0f, 90.0f);        
			if (pTemplate.m_TextureMapping != null)
			{
				SetTextureInternal(pTemplate.m_TextureMapping);
				// SetTextureInternal overwrites the coords with the mapping's full UV range, so
				// the template's coords are copied again to keep them.
				m_TexCoord[0] = pTemplate.GetTexCoord0();
				m_TexCoord[1] = pTemplate.GetTexCoord1();
			}
			m_SourceSize = pTemplate.m_SourceSize;
			m_WaveScale = pTemplate.m_WaveScale;
			m_WaveSpeed = pTemplate.m_WaveSpeed;
			m_WaveFreq = pTemplate.m_WaveFreq;
			m_StutterEnabled = pTemplate.m_StutterEnabled;
			m_StutterRateMin = pTemplate.m_StutterRateMin;
			m_StutterRateMax = pTemplate.m_StutterRateMax;
			m_tileTexture = pTemplate.m_tileTexture;
		}

		public void SetTileTexture(bool tile)
		{
			m_tileTexture = tile;
		}

		public void SetWaveScale(float scale)
		{
			m_WaveScale = scale;
		}

		public void SetWaveSpeed(float speed)
		{
			m_WaveSpeed = speed;
		}

		public void DisableStutter()
		{
			m_StutterEnabled = false;
		}

		public void EnableStutter(float minDelay, float maxDelay)
		{
			m_StutterRateMax = maxDelay;
			m_StutterRateMin = minDelay;
			m_StutterTimer = 0;
			m_StutterEnabled = true;
		}

		public void SetWaveFreq(float freq)
		{
			m_WaveFreq = freq;
		}

		public void SetNumSegments(int num)
		{
			m_NumSprites = num;
			m_Sprite = new DRABETROSpriteRenderer.Sprite[m_NumSprites];
			for (int i = 0; i < m_NumSprites; i++)
			{
				m_Sprite[i] = new DRABETROSpriteRenderer.Sprite();
			}
		}

		~SVGWave()
		{
		}
		
		public void SetTexture(string textureFile)
		{
			m_ImageDirty = true;
			// A zero size counts as unset. The first call captures the current m_Size, and later
			// calls leave it alone.
			if (m_SourceSize.x == 0.0f && m_SourceSize.y == 0.0f)
			{
				// only override the source size the first time the image is changed
				m_SourceSize.x = m_Size.x;
				m_SourceSize.y = m_Size.y;
			}

			// Strips the folders and extension. For "ui/flag.png", index is 3 and the extension
			// starts at 7, giving "flag". The name must contain ".png" at or after the last slash
			// for Substring to get a valid length.
			int idexExt = textureFile.LastIndexOf(".png");
			int index = 0;
					
			// Only remove folder structure if the file isn't at app root
			if(textureFile.Contains("/"))
			{
				index = textureFile.LastIndexOf("/") + 1;
			}
			string fileName = textureFile.Substring(index, idexExt - index);
			// A texture-page entry with that name is preferred. Otherwise the PNG is loaded from
			// SVG/PNG under the asset root.
			TexturePageLoader.TextureMapping mapping = MenuRoot.Instance().GetTexturePages().GetTextureMapping(fileName);
			if(mapping!=null)
			{
				SetTextureInternal(mapping);
			}
			else
			{
				SetTextureFromPath("SVG/PNG/"+fileName);
			}
		}

		public void SetTextureFromPath(string path)
		{
			// When the load returns null, nothing changes and the previous texture stays.
			Texture2D imageTexture = PlatformUtils.LoadTexture(Jet.EngineConfig.ASSET_MANAGER_ROOT+path, true);
			if(imageTexture != null)
			{
				SetTexture(imageTexture,"Custom/SpriteShader");
			}
		}

		public void SetTexture(Texture2D texture, string shaderToUse, bool resize = false, Vector2 resizeScale = default(Vector2))
		{
			// Wraps a standalone texture in a mapping whose page owns just this texture and covers
			// UVs 0 to 1. Atlas and standalone textures then take the same path through
			// SetTextureInternal.
			TexturePageLoader.TextureMapping m = new TexturePageLoader.TextureMapping();
			m.m_ImageSourceSize = texture.texelSize;
			m.m_Name = texture.name;
			m.m_UVRange = new Vector4(0,0,1,1);

			// create a fake texture page reference
			m.m_TexturePageRef = new TexturePageLoader.TexturePage();
			m.m_TexturePageRef.m_Name = texture.name;
			m.m_TexturePageRef.m_Texture = texture;
			m.m_TexturePageRef.m_Material = new Material(Shader.Find(shaderToUse));
			m.m_TexturePageRef.m_Material.SetTexture("_MainTex", texture);
			SetTextureInternal(m);
		}
		
		private void SetTextureInternal(TexturePageLoader.TextureMapping mapping)
		{
			m_TextureMapping = mapping;
			if(m_TextureMapping!=null)
			{
				Material mat = m_TextureMapping.m_TexturePageRef.m_Material;
				// The range is x, y, width, height. For example, (0.5, 0, 0.25, 0.5) gives coords
				// from (0.5, 0) to (0.75, 0.5).
				Vector4 uvrange = m_TextureMapping.m_UVRange;
				m_TexCoord[0].x = uvrange.x;
				m_TexCoord[0].y = uvrange.y;
				m_TexCoord[1].x = uvrange.x + uvrange.z;
				m_TexCoord[1].y = uvrange.y + uvrange.w;
				int index = 0;
				for (int i = 0; i < m_NumSprites; i++)
				{
					m_Sprite[i].SetMaterial(mat);
					index++;
				}
			}
			else
			{
				Debug.Assert(false, "Texture not found for SVGImage");
			}
		}
		
		public Vector2 GetTexCoord0()
		{
			return m_TexCoord[0];
		}

		public Vector2 GetTexCoord1()
		{
			return m_TexCoord[1];
		}

		public override void RefreshAssets()
		{
			RefreshTextureMapping();
		}

		public void RefreshTextureMapping()
		{
			if(m_TextureMapping!=null)
			{
				// The mapping is looked up again by name only when its page is missing or
				// unloaded. It is applied only if a different mapping object comes back.
				if(m_TextureMapping.m_TexturePageRef == null || m_TextureMapping.m_TexturePageRef.m_IsUnloaded == true)
				{
					TexturePageLoader.TextureMapping newMapping = MenuRoot.Instance().GetTexturePages().GetTextureMapping(m_TextureMapping.m_Name);
					if(newMapping != null && newMapping != m_TextureMapping)
					{
						SetTextureInternal(newMapping);
					}
				}
			}
		}
		
		public Vector2 GetTextureSize()
		{
			return m_SourceSize;
		}
	
		public override void Render()
		{
			base.Render();

			Color rendCol = GetRenderColour();
			// Don't render if we are transparent.
			if(rendCol.a <= 0.01f)
			{
				return;
			}
			Matrix4x4 worldMatrix = GetWorldMatrix();
			Vector4 worldMatRow3 = worldMatrix.GetRow(3);
			bool hasChanged = true; // if stuttering is on, only change when the stutter timer runs out.
			if (m_StutterEnabled)
			{
				m_StutterTimer -= Time.deltaTime;
				// Rebuilds happen on frames where the timer is at or below zero. A new delay is
				// drawn only below zero, so a timer that lands exactly on zero rebuilds on the
				// next frame too.
				hasChanged = (m_StutterTimer <= 0);
				if (m_StutterTimer < 0)
				{
					m_StutterTimer = UnityEngine.Random.Range(m_StutterRateMin, m_StutterRateMax);
				}
			}

			if( hasChanged)
			{
				// regenerate the tris
				m_ImageDirty = false;
				m_Flags.m_MetricsDirty = 0;
				
				// Two triangles positions
				float left = afl.x;
				float top = afl.y;
				float right = left+m_Size.x;
				float bottom = top+m_Size.y;
				Vector3 v0 = new Vector3(left, top, 0.0f);
				Vector3 v1 = new Vector3(right, top, 0.0f);
				Vector3 v2 = new Vector3(left, bottom, 0.0f);
				Vector3 v3 = new Vector3(right, bottom, 0.0f);
				Vector2[] UVs = new Vector2[2];

				int index = 0;

				// advance the wave animation
				m_WaveTimer += Time.deltaTime * m_WaveSpeed;
				// The height is split evenly between strips. With 10 segments, strip 3 covers 0.3
				// to 0.4 of it.
				float increment = 1.0f / (float)m_NumSprites;

				for (int i = 0; i < m_NumSprites; i++)
				{
					float top_range = i * increment;
					float bottom_range = top_range + increment;

					// the two scaling factors to keep things anchored at the appropriate sides
					float top_offset = GetOffset(top_range);
					float bottom_offset = GetOffset(bottom_range);
					// corners of the trapazoid waves
					m_TmpCoords[0].Set(v0.x + top_offset, Mathf.Lerp(v0.y, v3.y, top_range), 0);
					m_TmpCoords[1].Set(v3.x + top_offset, Mathf.Lerp(v0.y, v3.y, top_range), 0);
					m_TmpCoords[2].Set(v0.x + bottom_offset, Mathf.Lerp(v0.y, v3.y, bottom_range), 0);
					m_TmpCoords[3].Set(v3.x + bottom_offset, Mathf.Lerp(v0.y, v3.y, bottom_range), 0);

					for (int j = 0; j < 4; j++)
					{
						m_TmpCoords[j] = m_TmpCoords[j];
						// MultiplyPoint3x4 applies the matrix's rotation, scale and translation,
						// and the x and y of the matrix's bottom row are then added on top.
						m_TmpCoords[j] = worldMatrix.MultiplyPoint3x4(m_TmpCoords[j]);
						m_TmpCoords[j].x += worldMatRow3.x;
						m_TmpCoords[j].y += worldMatRow3.y;						
					}
					// Tiling gives every strip the whole UV rectangle. Otherwise each strip
					// samples its own band, with v running from bottom_range to top_range.
					if(m_tileTexture)
						m_Sprite[index].SetTextureUV(m_TexCoord);
					else
					{
						UVs[0].x = m_TexCoord[0].x;
						UVs[0].y = Mathf.Lerp(m_TexCoord[0].y, m_TexCoord[1].y, bottom_range);
						UVs[1].x = m_TexCoord[1].x;
						UVs[1].y = Mathf.Lerp(m_TexCoord[0].y, m_TexCoord[1].y, top_range);
						m_Sprite[index].SetTextureUV(UVs);
					}
					m_Sprite[index].SetVerts(m_TmpCoords);
					m_Sprite[index].SetColor(rendCol);
					index++;
				}
			}
			// always draw regardless
			for (int i = 0; i < m_NumSprites; i++)
			{
				MenuRoot.Instance().GetSpriteRenderer().SubmitSprite(m_Sprite[i]);
			}
		}

		/// <summary>
		/// Returns the sideways shift at a height ratio from 0 to 1: a sine of the ratio and timer,
		/// faded linearly to zero across the first and last quarter, then scaled by width times
		/// m_WaveScale. At ratio 0.125 the sine is halved, and at 0 and 1 the offset is zero, so
		/// the top and bottom edges stay put.
		/// </summary>
		float GetOffset(float ratio)
		{
			float offset = Mathf.Sin(ratio * Mathf.PI * m_WaveFreq + m_WaveTimer * m_WaveSpeed);
			if (ratio < 0.25f)
			{
				offset *= ratio / 0.25f;
			}
			else if (ratio >=0.75f)
			{
				offset *= 1 - (ratio - 0.75f) / 0.25f;
			}
			offset *= m_Size.x * m_WaveScale;
			return offset;
		}

		void TransformCoords(ref Vector4 worldMatRow3, ref Matrix4x4 worldMatrix)
		{
			for (int j = 0; j < 4; j++)
			{
				m_TmpCoords[j] = worldMatrix.MultiplyPoint3x4(m_TmpCoords[j]);
				m_TmpCoords[j].x += worldMatRow3.x;
				m_TmpCoords[j].y += worldMatRow3.y;						
			}			
		}

		/// <summary>
		/// Static scratch buffer for the four corners of the strip being built, shared by every
		/// SVGWave instance.
		/// </summary>
		static Vector3[] m_TmpCoords = new Vector3[4];
	}
}
