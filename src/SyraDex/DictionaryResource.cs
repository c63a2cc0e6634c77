using System.Collections.Generic;
using UnityEngine;

namespace SyraDex
{
	/// <summary>
	/// Phrases by key for each language, from tab-separated text: a header row "KEY", then one
	/// column per language ("english", "french", ...), then one row per key. A cell may use \n for
	/// a line break. Blank rows and rows starting with "//" are skipped. A phrase the chosen
	/// language lacks (an empty or missing cell) falls back to English.
	/// </summary>
	public class DictionaryResource
	{
		public const string DEFAULT_LANGUAGE = "english";

		Dictionary<string, string[]> m_Phrases = new Dictionary<string, string[]>();
		List<string> m_Languages = new List<string>();
		int m_Language = 0;
		int m_DefaultLanguage = 0;

		public DictionaryResource()
		{
		}

		/// <summary>
		/// Loads the Resources text asset at path; false when it is missing or has no header.
		/// </summary>
		public bool Load(string path)
		{
			TextAsset asset = Resources.Load(path) as TextAsset;
			if (asset == null)
			{
				Jet.Debug.LogError("DictionaryResource: missing " + path);
				return false;
			}
			return LoadFromData(asset.text);
		}

		/// <summary>
		/// Replaces every phrase with those in data; the chosen language is kept when data has it,
		/// otherwise English is chosen.
		/// </summary>
		public bool LoadFromData(string data)
		{
			string[] rows = data.Replace("\r", string.Empty).Split('\n');
			string[] header = rows[0].Split('\t');
			if (header.Length < 2 || header[0] != "KEY")
			{
				Jet.Debug.LogError("DictionaryResource: no KEY header");
				return false;
			}

			string chosen = m_Languages.Count > 0 ? m_Languages[m_Language] : DEFAULT_LANGUAGE;
			m_Languages = new List<string>(header);
			m_Languages.RemoveAt(0);
			m_DefaultLanguage = System.Math.Max(m_Languages.IndexOf(DEFAULT_LANGUAGE), 0);
			SetLanguage(chosen);

			m_Phrases.Clear();
			for (int i = 1; i < rows.Length; i++)
			{
				if (rows[i].Trim().Length == 0 || rows[i].StartsWith("//"))
				{
					continue;
				}
				string[] cells = rows[i].Split('\t');
				string[] phrases = new string[m_Languages.Count];
				for (int j = 0; j < phrases.Length && j + 1 < cells.Length; j++)
				{
					phrases[j] = cells[j + 1].Replace("\\n", "\n");
				}
				m_Phrases[cells[0]] = phrases;
			}
			return true;
		}

		/// <summary>
		/// Chooses the language column by name; an unknown name chooses English.
		/// </summary>
		public void SetLanguage(string language)
		{
			m_Language = m_Languages.IndexOf(language);
			if (m_Language < 0)
			{
				m_Language = m_DefaultLanguage;
			}
		}

		/// <summary>
		/// The phrase in the chosen language, else in English; null for a key the dictionary does
		/// not have.
		/// </summary>
		public string GetPhrase(string key)
		{
			string[] phrases;
			if (key == null || !m_Phrases.TryGetValue(key, out phrases))
			{
				return null;
			}
			string phrase = phrases[m_Language];
			if (string.IsNullOrEmpty(phrase))
			{
				phrase = phrases[m_DefaultLanguage] ?? string.Empty;
			}
			return phrase;
		}
	}
}
