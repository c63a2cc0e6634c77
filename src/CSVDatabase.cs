using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

/// <summary>
/// Base of the game's tables: a CSV text asset whose first line names the columns. Each later
/// line is a row; rows are kept in m_Rows by the value of their first column, handed one by one
/// to ParseRow in file order, and Process runs once all rows are in.
/// </summary>
public class CSVDatabase
{
	/// <summary>
	/// One line of the table, read by column name. A column the table lacks, or an empty or
	/// unreadable cell, gives the caller's default.
	/// </summary>
	public class CSVRow
	{
		Dictionary<string, int> m_Columns;
		List<string> m_Values;

		public CSVRow(Dictionary<string, int> columns, List<string> values)
		{
			m_Columns = columns;
			m_Values = values;
		}

		/// <summary>
		/// Empty when the column is missing, so callers can test with string.IsNullOrEmpty.
		/// </summary>
		public string GetString(string column)
		{
			int index;
			if (m_Columns.TryGetValue(column, out index) && index < m_Values.Count)
			{
				return m_Values[index];
			}
			return string.Empty;
		}

		public int GetInteger(string column, int defaultValue = 0)
		{
			int value;
			if (int.TryParse(GetString(column), NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
			{
				return value;
			}
			return defaultValue;
		}

		public float GetNumber(string column, float defaultValue = 0.0f)
		{
			float value;
			if (float.TryParse(GetString(column), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
			{
				return value;
			}
			return defaultValue;
		}

		/// <summary>
		/// TRUE, true and 1 are true; anything else, or a missing column, is false.
		/// </summary>
		public bool GetBool(string column)
		{
			string value = GetString(column);
			return value == "1" || string.Equals(value, "true", System.StringComparison.OrdinalIgnoreCase);
		}
	}

	/// <summary>
	/// Rows by the value of their first column. A repeated key keeps the last row; rows with an
	/// empty first cell are parsed but not kept here.
	/// </summary>
	protected Dictionary<string, CSVRow> m_Rows = new Dictionary<string, CSVRow>();

	/// <summary>
	/// True from the start of LoadDatabaseAsync until its rows are parsed; Game waits on it.
	/// </summary>
	public bool Loading { get; private set; }

	public virtual void LoadDatabase()
	{
	}

	/// <summary>
	/// Coroutine, run through Game.StartExternalCoroutine: loads the text asset at resourcePath
	/// (a Resources path such as "Database/EconomyDatabase.Task") and parses it. A missing asset is
	/// logged and leaves the table empty.
	/// </summary>
	protected IEnumerator LoadDatabaseAsync(string resourcePath)
	{
		Loading = true;

		ResourceRequest request = Resources.LoadAsync<TextAsset>(resourcePath);
		yield return request;

		TextAsset asset = request.asset as TextAsset;
		if (asset != null)
		{
			LoadFromData(asset.text, true);
		}
		else
		{
			Jet.Debug.LogError("Missing database " + resourcePath);
		}

		Loading = false;
	}

	/// <summary>
	/// Adds the rows of csvText to m_Rows; with parseRows, each row also goes to ParseRow and
	/// Process runs at the end.
	/// </summary>
	protected void LoadFromData(string csvText, bool parseRows)
	{
		List<List<string>> lines = ReadLines(csvText);
		if (lines.Count == 0)
		{
			return;
		}

		Dictionary<string, int> columns = new Dictionary<string, int>();
		for (int i = 0; i < lines[0].Count; ++i)
		{
			columns[lines[0][i]] = i;
		}

		for (int i = 1; i < lines.Count; ++i)
		{
			CSVRow row = new CSVRow(columns, lines[i]);
			string key = lines[i][0];
			if (!string.IsNullOrEmpty(key))
			{
				m_Rows[key] = row;
			}

			if (parseRows)
			{
				ParseRow(row);
			}
		}

		if (parseRows)
		{
			Process();
		}
	}

	/// <summary>
	/// Drops the rows kept from the loaded text; what ParseRow built stays.
	/// </summary>
	protected void UnloadCSVData()
	{
		m_Rows.Clear();
	}

	protected virtual void ParseRow(CSVRow entry)
	{
	}

	protected virtual void Process()
	{
	}

	/// <summary>
	/// Splits the text into lines of cells. A cell may be quoted to hold commas, with "" for a
	/// quote; cells are trimmed. Blank lines are skipped.
	/// </summary>
	static List<List<string>> ReadLines(string text)
	{
		List<List<string>> lines = new List<List<string>>();
		string[] rawLines = text.Split('\n');
		for (int l = 0; l < rawLines.Length; ++l)
		{
			string line = rawLines[l].TrimEnd('\r');
			if (line.Trim().Length == 0)
			{
				continue;
			}

			List<string> cells = new List<string>();
			StringBuilder cell = new StringBuilder();
			bool quoted = false;
			for (int c = 0; c < line.Length; ++c)
			{
				char ch = line[c];
				if (quoted)
				{
					if (ch == '"' && c + 1 < line.Length && line[c + 1] == '"')
					{
						cell.Append('"');
						++c;
					}
					else if (ch == '"')
					{
						quoted = false;
					}
					else
					{
						cell.Append(ch);
					}
				}
				else if (ch == '"')
				{
					quoted = true;
				}
				else if (ch == ',')
				{
					cells.Add(cell.ToString().Trim());
					cell.Length = 0;
				}
				else
				{
					cell.Append(ch);
				}
			}
			cells.Add(cell.ToString().Trim());
			lines.Add(cells);
		}
		return lines;
	}
}
