using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Loads texture pages (atlases) and the named images on them. Each file in m_TexturePageFiles is
/// a Resources text asset of lines: "page &lt;texture resources path&gt;" starts a page, then
/// "&lt;name&gt; &lt;u&gt; &lt;v&gt; &lt;du&gt; &lt;dv&gt; &lt;width&gt; &lt;height&gt;" maps an image (UV
/// origin and extent on the page, source size in pixels). Blank lines and lines starting with
/// "//" are skipped.
/// </summary>
public class TexturePageLoader : MonoBehaviour
{
	public class TexturePage
	{
		public string m_Name;
		public Texture2D m_Texture;
		public Material m_Material;
		public bool m_IsUnloaded;
	}

	public class TextureMapping
	{
		public string m_Name;
		public TexturePage m_TexturePageRef;
		/// <summary>
		/// UV origin in x/y and UV extent in z/w.
		/// </summary>
		public Vector4 m_UVRange;
		public Vector2 m_ImageSourceSize;
	}

	/// <summary>
	/// Resources paths of the page list files to load.
	/// </summary>
	public List<string> m_TexturePageFiles = new List<string>();

	List<TexturePage> m_Pages = new List<TexturePage>();
	Dictionary<string, TextureMapping> m_Mappings = new Dictionary<string, TextureMapping>();

	/// <summary>
	/// Loads every page list file; a missing file is logged and skipped. A later mapping of the
	/// same name replaces an earlier one.
	/// </summary>
	public void LoadTexturePages()
	{
		for (int i = 0; i < m_TexturePageFiles.Count; i++)
		{
			TextAsset asset = Resources.Load(m_TexturePageFiles[i]) as TextAsset;
			if (asset == null)
			{
				Jet.Debug.LogError("TexturePageLoader: missing texture page file " + m_TexturePageFiles[i]);
				continue;
			}

			TexturePage page = null;
			foreach (string rawLine in asset.text.Split('\n'))
			{
				string line = rawLine.Trim();
				if (line.Length == 0 || line.StartsWith("//"))
				{
					continue;
				}
				string[] fields = line.Split((char[])null, System.StringSplitOptions.RemoveEmptyEntries);
				if (fields[0] == "page")
				{
					page = new TexturePage();
					page.m_Name = fields[1];
					page.m_Texture = PlatformUtils.LoadTexture(fields[1], true);
					page.m_Material = new Material(Shader.Find("Custom/SpriteShader"));
					page.m_Material.SetTexture("_MainTex", page.m_Texture);
					m_Pages.Add(page);
				}
				else
				{
					TextureMapping mapping = new TextureMapping();
					mapping.m_Name = fields[0];
					mapping.m_TexturePageRef = page;
					mapping.m_UVRange = new Vector4(ParseFloat(fields[1]), ParseFloat(fields[2]), ParseFloat(fields[3]), ParseFloat(fields[4]));
					mapping.m_ImageSourceSize = new Vector2(ParseFloat(fields[5]), ParseFloat(fields[6]));
					m_Mappings[mapping.m_Name] = mapping;
				}
			}
		}
	}

	static float ParseFloat(string text)
	{
		return float.Parse(text, CultureInfo.InvariantCulture);
	}

	public bool AreAnyTexturePagesLoaded()
	{
		return m_Pages.Count > 0;
	}

	/// <summary>
	/// Null when no page is loaded.
	/// </summary>
	public TexturePage GetFirstTexturePage()
	{
		return m_Pages.Count > 0 ? m_Pages[0] : null;
	}

	/// <summary>
	/// name is the image's file name without folder or extension; null when no page has it.
	/// </summary>
	public TextureMapping GetTextureMapping(string name)
	{
		TextureMapping mapping;
		m_Mappings.TryGetValue(name, out mapping);
		return mapping;
	}
}
