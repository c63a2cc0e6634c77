using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace SyraDex
{
	/// <summary>
	/// One glyph of a font layer: its rectangle on the font texture in UV and its advance width.
	/// </summary>
	public class FontEntry
	{
		public float m_U;
		public float m_V;
		public float m_DU;
		public float m_DV;
		public float m_Width;

		public float GetU()
		{
			return m_U;
		}

		public float GetV()
		{
			return m_V;
		}

		public float GetDU()
		{
			return m_DU;
		}

		public float GetDV()
		{
			return m_DV;
		}

		public float GetWidth()
		{
			return m_Width;
		}
	}

	/// <summary>
	/// One drawing layer of a font (fill, stroke or shadow): its texture and glyphs.
	/// </summary>
	public class FontLayer
	{
		public Material m_Material;
		public float m_NumberFixedWidth;
		public Dictionary<short, FontEntry> m_Entries = new Dictionary<short, FontEntry>();

		/// <summary>
		/// Null for a character the layer has no glyph for.
		/// </summary>
		public FontEntry FindEntry(short unicode)
		{
			FontEntry entry;
			m_Entries.TryGetValue(unicode, out entry);
			return entry;
		}

		/// <summary>
		/// A layer has a single texture page, so every page number gives it.
		/// </summary>
		public Material GetFontTexture(int page)
		{
			return m_Material;
		}

		/// <summary>
		/// Advance used for every digit when numbers are drawn fixed-width.
		/// </summary>
		public float GetNumberFixedWidth()
		{
			return m_NumberFixedWidth;
		}
	}

	/// <summary>
	/// Bitmap font from a Resources text asset: "layer &lt;texture resources path&gt;
	/// &lt;number fixed width&gt;" starts a layer, then "&lt;unicode&gt; &lt;u&gt; &lt;v&gt; &lt;du&gt; &lt;dv&gt;
	/// &lt;width&gt;" adds a glyph to it. Blank lines and lines starting with "//" are skipped.
	/// </summary>
	public class FontResource
	{
		List<FontLayer> m_Layers = new List<FontLayer>();

		public FontResource()
		{
		}

		/// <summary>
		/// False when the asset is missing or holds no layer.
		/// </summary>
		public bool Load(string path)
		{
			TextAsset asset = Resources.Load(path) as TextAsset;
			if (asset == null)
			{
				return false;
			}

			m_Layers.Clear();
			FontLayer layer = null;
			foreach (string rawLine in asset.text.Split('\n'))
			{
				string line = rawLine.Trim();
				if (line.Length == 0 || line.StartsWith("//"))
				{
					continue;
				}
				string[] fields = line.Split((char[])null, System.StringSplitOptions.RemoveEmptyEntries);
				if (fields[0] == "layer")
				{
					layer = new FontLayer();
					layer.m_Material = new Material(Shader.Find("Custom/SpriteShader"));
					layer.m_Material.mainTexture = PlatformUtils.LoadTexture(fields[1], false);
					layer.m_NumberFixedWidth = ParseFloat(fields[2]);
					m_Layers.Add(layer);
				}
				else if (layer != null)
				{
					FontEntry entry = new FontEntry();
					entry.m_U = ParseFloat(fields[1]);
					entry.m_V = ParseFloat(fields[2]);
					entry.m_DU = ParseFloat(fields[3]);
					entry.m_DV = ParseFloat(fields[4]);
					entry.m_Width = ParseFloat(fields[5]);
					layer.m_Entries[short.Parse(fields[0], CultureInfo.InvariantCulture)] = entry;
				}
			}
			return m_Layers.Count > 0;
		}

		static float ParseFloat(string text)
		{
			return float.Parse(text, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Null past the last layer.
		/// </summary>
		public FontLayer GetLayer(int index)
		{
			return index < m_Layers.Count ? m_Layers[index] : null;
		}
	}
}
