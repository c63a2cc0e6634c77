using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The skills every person has (Building, Gathering, ... and Morale), keyed by ID, which is also
/// the phrase key of the skill's name: the range a level is clamped to, the level a new person
/// starts with, and the icon. An unknown skill reads as 0 for all three.
/// </summary>
public class SkillDatabase : CSVDatabase
{
	public class SkillDatabaseRow
	{
		public string m_ID = string.Empty;
		public int m_Min;
		public int m_Max;
		public int m_Start;
		/// <summary>
		/// Resources path of the skill's icon, for example "Skills/Building".
		/// </summary>
		public string m_Icon = string.Empty;
	}

	static SkillDatabase s_Instance = null;

	List<SkillDatabaseRow> m_Data = new List<SkillDatabaseRow>();

	SkillDatabase() { }

	public static SkillDatabase Instance()
	{
		if (s_Instance == null)
		{
			s_Instance = new SkillDatabase();
		}

		return s_Instance;
	}

	public override void LoadDatabase()
	{
		// kick off async loading of the database
		Game.Instance().StartExternalCoroutine(LoadDatabaseAsync("Database/EconomyDatabase.Skills"));
	}

	/// <summary>
	/// Rows with an empty ID or one starting with "//" are comments and are skipped.
	/// </summary>
	protected override void ParseRow(CSVDatabase.CSVRow entry)
	{
		string id = entry.GetString("ID");
		if (!string.IsNullOrEmpty(id) && !id.StartsWith("//"))
		{
			SkillDatabaseRow row = new SkillDatabaseRow();
			row.m_ID = id;
			row.m_Min = entry.GetInteger("Min", 0);
			row.m_Max = entry.GetInteger("Max", 0);
			row.m_Start = entry.GetInteger("Start", 0);
			row.m_Icon = entry.GetString("Icon");
			m_Data.Add(row);
		}
	}

	/// <summary>
	/// Returns the live list, in table order.
	/// </summary>
	public List<SkillDatabaseRow> GetAllData()
	{
		return m_Data;
	}

	public List<string> GetSkills()
	{
		return m_Data.ConvertAll(x => x.m_ID);
	}

	public int GetSkillMin(string id)
	{
		SkillDatabaseRow row = m_Data.Find(x => x.m_ID == id);
		return row != null ? row.m_Min : 0;
	}

	public int GetSkillMax(string id)
	{
		SkillDatabaseRow row = m_Data.Find(x => x.m_ID == id);
		return row != null ? row.m_Max : 0;
	}

	public int GetStartSkillLevel(string id)
	{
		SkillDatabaseRow row = m_Data.Find(x => x.m_ID == id);
		return row != null ? row.m_Start : 0;
	}

	/// <summary>
	/// Puts the skill's icon on an SVG image; an unknown skill leaves the image as it was.
	/// </summary>
	public void SetIcon(SyraDex.SVGImage image, string id)
	{
		SkillDatabaseRow row = m_Data.Find(x => x.m_ID == id);
		if (row != null)
		{
			image.SetTexture(PlatformUtils.LoadTexture(row.m_Icon, true), "Custom/SpriteShader", false, new Vector2());
		}
	}

	/// <summary>
	/// Null for an unknown skill.
	/// </summary>
	public static Sprite GetSprite(string id)
	{
		SkillDatabaseRow row = Instance().m_Data.Find(x => x.m_ID == id);
		if (row == null)
		{
			return null;
		}

		return Resources.Load<Sprite>(row.m_Icon);
	}
}
