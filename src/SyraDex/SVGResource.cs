using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Xml;
using UnityEngine;

namespace SyraDex
{
	/// <summary>
	/// The node tree of a loaded SVG document, under a root entity that stands for the svg element.
	/// </summary>
	public class SVGHierarchy
	{
		SVGEntity m_Root = new SVGEntity();

		public SVGEntity GetRoot()
		{
			return m_Root;
		}

		public SVGEntity Find(string name)
		{
			return m_Root.Find(m_Root, name, typeof(SVGEntity));
		}

		/// <summary>
		/// Calls Render on every visible node, parents before children; a hidden node's children
		/// are skipped.
		/// </summary>
		public void Render()
		{
			Visit(m_Root, true);
		}

		/// <summary>
		/// Touches every node, so tagged texts take their phrase again after a language change.
		/// </summary>
		public void Touch()
		{
			Visit(m_Root, false);
		}

		static void Visit(GeNode node, bool render)
		{
			SVGEntity entity = node as SVGEntity;
			if (entity == null)
			{
				return;
			}
			SVGMetrics.NodesTraversed++;
			if (render)
			{
				if (!entity.IsVisible())
				{
					return;
				}
				entity.Render();
			}
			else
			{
				entity.Touch();
			}
			// A copy, because Render may add nodes (particle systems, pooled UI elements).
			foreach (GeNode child in entity.GetChildren().ToArray())
			{
				Visit(child, render);
			}
		}
	}

	/// <summary>
	/// A loaded SVG document. Each element becomes a node named by its id: g (and any other
	/// element not listed here) an SVGEntity group, rect an SVGPanel, text an SVGText, image an
	/// SVGImage; defs, title, desc, metadata and style are skipped. Read per node: transform
	/// (translate, scale, rotate in degrees, matrix; taken as translate, then rotate, then
	/// scale), opacity, visibility="hidden", display="none" (also in style), and for rect, text
	/// and image x, y, width, height, fill (#rgb, #rrggbb or none), font-size, text-anchor
	/// (start, middle, end), data-fixed-width (numbers, all) and href / xlink:href (its texture,
	/// through SVGImage.SetTexture). Coordinates stay in the document's space (y down).
	/// </summary>
	public class SVGResource
	{
		static TexturePageLoader s_TexturePages = null;

		SVGHierarchy m_Hierarchy = new SVGHierarchy();
		Vector2 m_Size = Vector2.zero;

		public SVGResource()
		{
		}

		/// <summary>
		/// The texture pages that images of every document look their textures up on (the menu
		/// root's); null means images load their textures by path.
		/// </summary>
		public static void SetTexturePages(TexturePageLoader pages)
		{
			s_TexturePages = pages;
		}

		public static TexturePageLoader GetTexturePages()
		{
			return s_TexturePages;
		}

		/// <summary>
		/// Loads the Resources text asset at path (".svg" may be left on). False when it is
		/// missing or not well-formed XML.
		/// </summary>
		public bool Load(string path)
		{
			if (path.EndsWith(".svg"))
			{
				path = path.Substring(0, path.Length - 4);
			}
			TextAsset asset = Resources.Load(path) as TextAsset;
			if (asset == null)
			{
				Jet.Debug.LogError("SVGResource: missing " + path);
				return false;
			}
			return LoadFromData(asset.text);
		}

		/// <summary>
		/// Builds the tree from SVG text, replacing any earlier one.
		/// </summary>
		public bool LoadFromData(string data)
		{
			long start = System.Diagnostics.Stopwatch.GetTimestamp();
			XmlDocument document = new XmlDocument();
			try
			{
				document.LoadXml(data);
			}
			catch (XmlException e)
			{
				Jet.Debug.LogError("SVGResource: " + e.Message);
				return false;
			}

			XmlElement svg = document.DocumentElement;
			m_Size = new Vector2(ParseNumber(svg.GetAttribute("width")), ParseNumber(svg.GetAttribute("height")));
			if (m_Size == Vector2.zero && svg.HasAttribute("viewBox"))
			{
				string[] box = SplitNumbers(svg.GetAttribute("viewBox"));
				m_Size = new Vector2(ParseNumber(box[2]), ParseNumber(box[3]));
			}

			m_Hierarchy = new SVGHierarchy();
			m_Hierarchy.GetRoot().SetName(svg.GetAttribute("id"));
			ReadChildren(svg, m_Hierarchy.GetRoot());
			SVGMetrics.LoadTime += (double)(System.Diagnostics.Stopwatch.GetTimestamp() - start) / System.Diagnostics.Stopwatch.Frequency;
			return true;
		}

		/// <summary>
		/// Width and height of the document (its width/height attributes, else its viewBox).
		/// </summary>
		public Vector2 GetSize()
		{
			return m_Size;
		}

		public SVGHierarchy GetHierarchy()
		{
			return m_Hierarchy;
		}

		public SVGEntity Find(string name)
		{
			return m_Hierarchy.Find(name);
		}

		/// <summary>
		/// Null when there is no text node of that name.
		/// </summary>
		public SVGText FindText(string name)
		{
			SVGEntity root = m_Hierarchy.GetRoot();
			return root.Find(root, name, typeof(SVGText)) as SVGText;
		}

		/// <summary>
		/// Null when there is no image node of that name.
		/// </summary>
		public SVGImage FindImage(string name)
		{
			SVGEntity root = m_Hierarchy.GetRoot();
			return root.Find(root, name, typeof(SVGImage)) as SVGImage;
		}

		static void ReadChildren(XmlElement element, SVGEntity parent)
		{
			foreach (XmlNode node in element.ChildNodes)
			{
				XmlElement child = node as XmlElement;
				if (child == null)
				{
					continue;
				}

				SVGEntity entity;
				switch (child.LocalName)
				{
					case "defs":
					case "title":
					case "desc":
					case "metadata":
					case "style":
						continue;
					case "rect":
						entity = new SVGPanel();
						break;
					case "text":
						entity = ReadText(child);
						break;
					case "image":
						entity = new SVGImage();
						break;
					default:
						entity = new SVGEntity();
						break;
				}

				entity.SetName(child.GetAttribute("id"));
				ReadTransform(child.GetAttribute("transform"), entity);
				if (child.HasAttribute("opacity"))
				{
					entity.SetOpacity(ParseNumber(child.GetAttribute("opacity")));
				}
				string style = child.GetAttribute("style").Replace(" ", string.Empty);
				if (child.GetAttribute("visibility") == "hidden" || child.GetAttribute("display") == "none" || style.Contains("display:none"))
				{
					entity.SetVisible(false);
				}
				entity.SetRect(new Vector2(ParseNumber(child.GetAttribute("x")), ParseNumber(child.GetAttribute("y"))), new Vector2(ParseNumber(child.GetAttribute("width")), ParseNumber(child.GetAttribute("height"))));
				if (child.HasAttribute("fill"))
				{
					entity.SetColour(ParseColour(child.GetAttribute("fill")));
				}
				string href = child.HasAttribute("href") ? child.GetAttribute("href") : child.GetAttribute("href", "http://www.w3.org/1999/xlink");
				if (entity is SVGImage && href.Length > 0)
				{
					((SVGImage)entity).SetTexture(href);
				}
				parent.AddChild(entity);

				if (child.LocalName != "text")
				{
					ReadChildren(child, entity);
				}
			}
		}

		static SVGText ReadText(XmlElement element)
		{
			SVGText text = new SVGText();
			if (element.HasAttribute("font-size"))
			{
				text.SetFontSize((int)ParseNumber(element.GetAttribute("font-size")));
			}
			switch (element.GetAttribute("text-anchor"))
			{
				case "middle":
					text.SetAlignment(SVGTextAlignmentHorz.SVGTextAlignmentHorz_Centre, SVGTextAlignmentVert.SVGTextAlignmentVert_Bottom);
					break;
				case "end":
					text.SetAlignment(SVGTextAlignmentHorz.SVGTextAlignmentHorz_Right, SVGTextAlignmentVert.SVGTextAlignmentVert_Bottom);
					break;
			}
			switch (element.GetAttribute("data-fixed-width"))
			{
				case "numbers":
					text.SetFixedWidth(SVGTextFixedWidth.SVGTextFixedWidth_Numbers);
					break;
				case "all":
					text.SetFixedWidth(SVGTextFixedWidth.SVGTextFixedWidth_All);
					break;
			}
			text.SetText(element.InnerText.Trim());
			return text;
		}

		static void ReadTransform(string transform, SVGEntity entity)
		{
			Vector2 position = Vector2.zero;
			Vector2 scale = Vector2.one;
			float degrees = 0.0f;
			foreach (Match match in Regex.Matches(transform, @"(\w+)\s*\(([^)]*)\)"))
			{
				string[] args = SplitNumbers(match.Groups[2].Value);
				float a = ParseNumber(args[0]);
				switch (match.Groups[1].Value)
				{
					case "translate":
						position += new Vector2(a, args.Length > 1 ? ParseNumber(args[1]) : 0.0f);
						break;
					case "scale":
						scale = new Vector2(scale.x * a, scale.y * (args.Length > 1 ? ParseNumber(args[1]) : a));
						break;
					case "rotate":
						degrees += a;
						break;
					case "matrix":
						float b = ParseNumber(args[1]);
						float c = ParseNumber(args[2]);
						float d = ParseNumber(args[3]);
						position += new Vector2(ParseNumber(args[4]), ParseNumber(args[5]));
						degrees += Mathf.Atan2(b, a) * Mathf.Rad2Deg;
						scale = new Vector2(scale.x * Mathf.Sqrt((a * a) + (b * b)), scale.y * Mathf.Sqrt((c * c) + (d * d)));
						break;
				}
			}
			entity.SetPosition(position);
			entity.SetScale(scale);
			entity.SetRotation(degrees * Mathf.Deg2Rad);
		}

		/// <summary>
		/// #rgb or #rrggbb; none is transparent; anything else is white.
		/// </summary>
		static Color ParseColour(string text)
		{
			if (text == "none")
			{
				return Color.clear;
			}
			if (text.StartsWith("#") && text.Length == 4)
			{
				text = "#" + text[1] + text[1] + text[2] + text[2] + text[3] + text[3];
			}
			int rgb;
			if (text.StartsWith("#") && text.Length == 7 && int.TryParse(text.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out rgb))
			{
				return new Color(((rgb >> 16) & 255) / 255.0f, ((rgb >> 8) & 255) / 255.0f, (rgb & 255) / 255.0f, 1.0f);
			}
			return Color.white;
		}

		static string[] SplitNumbers(string text)
		{
			return text.Split(new char[] { ',', ' ', '\t', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
		}

		/// <summary>
		/// Leading number of text ("12px" is 12); 0 when there is none.
		/// </summary>
		public static float ParseNumber(string text)
		{
			Match match = Regex.Match(text ?? string.Empty, @"^\s*[-+]?(\d+\.?\d*|\.\d+)([eE][-+]?\d+)?");
			return match.Success ? float.Parse(match.Value, CultureInfo.InvariantCulture) : 0.0f;
		}
	}
}
