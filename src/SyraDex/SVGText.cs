using System.Globalization;
using UnityEngine;

namespace SyraDex
{
	/// <summary>
	/// Text node (an SVG text). The text is set literally, by a dictionary tag that Touch looks up
	/// again after a language change, or from a number in one of the SVGTextNumberFormat layouts.
	/// Its rectangle is estimated from the font size (half an em per character, 0.6 em for
	/// fixed-width characters), placed at the anchor (afl) by the alignment, and limited by the
	/// text box when one is set.
	/// </summary>
	public class SVGText : SVGEntity
	{
		string m_Text = string.Empty;
		string m_TextTag = null;
		float m_FontSize = 40.0f;

		SVGTextBoxType m_BoxType = SVGTextBoxType.SVGTextBox_None;
		SVGTextFixedWidth m_FixedWidth = SVGTextFixedWidth.SVGTextFixedWidth_None;
		SVGTextAlignmentHorz m_AlignHorz = SVGTextAlignmentHorz.SVGTextAlignmentHorz_Left;
		SVGTextAlignmentVert m_AlignVert = SVGTextAlignmentVert.SVGTextAlignmentVert_Bottom;

		Vector2 m_Box = Vector2.zero;
		bool m_AutoFontSize = false;
		float m_AutoFontSizeMin;
		float m_AutoFontSizeMax;

		public SVGText()
		{
			SetSVGEntityType(SVGEntityType.SVGEntityType_Text);
		}

		/// <summary>
		/// Shows text as given and drops any tag.
		/// </summary>
		public void SetText(string text)
		{
			m_TextTag = null;
			m_Text = text ?? string.Empty;
		}

		public string GetText()
		{
			return m_Text;
		}

		/// <summary>
		/// Shows the phrase for tag from the default dictionary, or the tag itself when the
		/// dictionary has no such phrase.
		/// </summary>
		public void SetTextTag(string tag)
		{
			m_TextTag = tag;
			m_Text = DictionaryManager.GetPhraseFromDefultDictionary(tag) ?? tag ?? string.Empty;
		}

		public void SetNumber(int value, SVGTextNumberFormat format)
		{
			SetText(FormatNumber(value, format));
		}

		/// <summary>
		/// Also looks a tagged text up again, so it follows a change of language.
		/// </summary>
		public override void Touch()
		{
			base.Touch();
			if (m_TextTag != null)
			{
				SetTextTag(m_TextTag);
			}
		}

		public void SetFontSize(int size)
		{
			m_FontSize = size;
		}

		/// <summary>
		/// Gives the text a box of extents; the font size is then the largest that fits the box,
		/// clamped to min..max.
		/// </summary>
		public void SetAutoFontSize(Vector2 extents, float min, float max)
		{
			m_Box = extents;
			m_AutoFontSize = true;
			m_AutoFontSizeMin = min;
			m_AutoFontSizeMax = max;
		}

		/// <summary>
		/// With a box, Fit shrinks the font until the widest line fits and Wrap breaks lines at
		/// the box width.
		/// </summary>
		public void SetTextBoxType(SVGTextBoxType type)
		{
			m_BoxType = type;
		}

		public void SetFixedWidth(SVGTextFixedWidth fixedWidth)
		{
			m_FixedWidth = fixedWidth;
		}

		public void SetAlignment(SVGTextAlignmentHorz horz, SVGTextAlignmentVert vert)
		{
			m_AlignHorz = horz;
			m_AlignVert = vert;
		}

		/// <summary>
		/// Widest line and line count at a font size of 1.
		/// </summary>
		float MeasureLines(out int lines)
		{
			string[] parts = m_Text.Split('\n');
			float widest = 0.0f;
			for (int i = 0; i < parts.Length; i++)
			{
				float width = 0.0f;
				foreach (char c in parts[i])
				{
					bool fixedWidth = m_FixedWidth == SVGTextFixedWidth.SVGTextFixedWidth_All || (m_FixedWidth == SVGTextFixedWidth.SVGTextFixedWidth_Numbers && char.IsDigit(c));
					width += fixedWidth ? 0.6f : 0.5f;
				}
				widest = Mathf.Max(widest, width);
			}
			lines = parts.Length;
			return widest;
		}

		protected override bool GetLocalRect(out Vector2 topLeft, out Vector2 size)
		{
			int lines;
			float width = MeasureLines(out lines);
			float fontSize = m_FontSize;
			if (m_AutoFontSize && width > 0.0f)
			{
				fontSize = Mathf.Clamp(Mathf.Min(m_Box.x / width, m_Box.y / lines), m_AutoFontSizeMin, m_AutoFontSizeMax);
			}
			size = new Vector2(width * fontSize, lines * fontSize);
			if (m_Box.x > 0.0f && size.x > m_Box.x)
			{
				if (m_BoxType == SVGTextBoxType.SVGTextBox_Fit)
				{
					size *= m_Box.x / size.x;
				}
				else if (m_BoxType == SVGTextBoxType.SVGTextBox_Wrap)
				{
					size.y *= Mathf.Ceil(size.x / m_Box.x);
					size.x = m_Box.x;
				}
			}
			float x = m_AlignHorz == SVGTextAlignmentHorz.SVGTextAlignmentHorz_Left ? 0.0f : (m_AlignHorz == SVGTextAlignmentHorz.SVGTextAlignmentHorz_Centre ? 0.5f : 1.0f);
			float y = m_AlignVert == SVGTextAlignmentVert.SVGTextAlignmentVert_Top ? 0.0f : (m_AlignVert == SVGTextAlignmentVert.SVGTextAlignmentVert_Middle ? 0.5f : 1.0f);
			topLeft = new Vector2(afl.x - (size.x * x), afl.y - (size.y * y));
			return size.x > 0.0f;
		}

		/// <summary>
		/// General and Total give the plain number, Separated groups thousands with commas,
		/// HH_MM and HH_MM_SS give clock time from seconds. The other names spell their layout of
		/// a time in seconds: each unit letter (d, h, m, s) followed by D for its digits or DD for
		/// two digits, '_' between units when they are spaced; the largest unit holds all that is
		/// left over (so hours pass 24 when there are no days). _Longest starts at the largest
		/// non-zero unit and _Longest2 shows only two units from there. Example: 200 seconds as
		/// dD_hH_mM_sS_Longest2 is "3m 20s".
		/// </summary>
		public static string FormatNumber(int value, SVGTextNumberFormat format)
		{
			int seconds = Mathf.Max(value, 0);
			switch (format)
			{
				case SVGTextNumberFormat.SVGTextNumberFormat_General:
				case SVGTextNumberFormat.SVGTextNumberFormat_Total:
					return value.ToString(CultureInfo.InvariantCulture);
				case SVGTextNumberFormat.SVGTextNumberFormat_Separated:
					return value.ToString("N0", CultureInfo.InvariantCulture);
				case SVGTextNumberFormat.SVGTextNumberFormat_HH_MM:
					return string.Format("{0:00}:{1:00}", seconds / 3600, (seconds / 60) % 60);
				case SVGTextNumberFormat.SVGTextNumberFormat_HH_MM_SS:
					return string.Format("{0:00}:{1:00}:{2:00}", seconds / 3600, (seconds / 60) % 60, seconds % 60);
			}

			string layout = format.ToString().Substring("SVGTextNumberFormat_".Length);
			int maxUnits = 4;
			bool longest = layout.EndsWith("_Longest") || layout.EndsWith("_Longest2");
			if (layout.EndsWith("_Longest2"))
			{
				maxUnits = 2;
			}
			if (longest)
			{
				layout = layout.Substring(0, layout.IndexOf("_Longest"));
			}
			string separator = layout.Contains("_") ? " " : string.Empty;

			const string units = "dhms";
			int[] unitSeconds = { 86400, 3600, 60, 1 };
			string result = string.Empty;
			int shown = 0;
			int left = seconds;
			for (int i = 0; i < units.Length && shown < maxUnits; i++)
			{
				if (layout.IndexOf(units[i]) < 0)
				{
					continue;
				}
				int amount = left / unitSeconds[i];
				left -= amount * unitSeconds[i];
				bool lastUnit = layout.IndexOf(units[i]) == layout.LastIndexOfAny(units.ToCharArray());
				if (longest && shown == 0 && amount == 0 && !lastUnit)
				{
					continue;
				}
				string upper = char.ToUpperInvariant(units[i]).ToString();
				string digits = amount.ToString(layout.Contains(upper + upper) ? "00" : "0", CultureInfo.InvariantCulture);
				result += (shown > 0 ? separator : string.Empty) + digits + units[i];
				shown++;
			}
			return result;
		}
	}
}
