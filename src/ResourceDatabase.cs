using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The items a player holds (wood, water...), keyed by ID, which is also the phrase key of the
/// item's name. Rows are loaded asynchronously, so lookups return null until loading completes.
/// </summary>
public class ResourceDatabase : CSVDatabase
{
	public class ResourceDatabaseRow
	{
		public string m_ID = string.Empty;
		/// <summary>
		/// Resources path of the item's icon, for example "Items/Wood".
		/// </summary>
		public string m_Icon = string.Empty;
	}

	static ResourceDatabase s_Instance = null;

	List<ResourceDatabaseRow> m_Data = new List<ResourceDatabaseRow>();

	ResourceDatabase() { }

	public static ResourceDatabase Instance()
	{
		if (s_Instance == null)
		{
			s_Instance = new ResourceDatabase();
		}

		return s_Instance;
	}

	public override void LoadDatabase()
	{
		// kick off async loading of the database
		Game.Instance().StartExternalCoroutine(LoadDatabaseAsync("Database/EconomyDatabase.Resources"));
	}

	/// <summary>
	/// Rows with an empty ID or one starting with "//" are comments and are skipped.
	/// </summary>
	protected override void ParseRow(CSVDatabase.CSVRow entry)
	{
		string id = entry.GetString("ID");
		if (!string.IsNullOrEmpty(id) && !id.StartsWith("//"))
		{
			ResourceDatabaseRow row = new ResourceDatabaseRow();
			row.m_ID = id;
			row.m_Icon = entry.GetString("Icon");
			m_Data.Add(row);
		}
	}

	/// <summary>
	/// Returns the live list, in table order.
	/// </summary>
	public List<ResourceDatabaseRow> GetAllData()
	{
		return m_Data;
	}

	/// <summary>
	/// Null when the ID is not a resource, which callers use to tell resources from other reward
	/// keys.
	/// </summary>
	public ResourceDatabaseRow GetLevelData(string id)
	{
		return m_Data.Find(x => x.m_ID == id);
	}

	public string GetIconPath(string id)
	{
		ResourceDatabaseRow row = GetLevelData(id);
		return row != null ? row.m_Icon : string.Empty;
	}

	/// <summary>
	/// Seconds it takes to make the resource and, in amount, how many one run makes: from the
	/// crafting or harvest task that creates it, otherwise the settings' assumed time for one.
	/// </summary>
	public float GetResourceTimeCost(string id, ref int amount)
	{
		TaskData task = CraftingDatabase.Instance().GetTaskForResource(id);
		if (task == null)
		{
			task = HarvestDatabase.Instance().GetTaskForResource(id);
		}

		if (task != null && task.m_CreatedAmount > 0)
		{
			amount = task.m_CreatedAmount;
			return task.m_TimeSecs;
		}

		amount = 1;
		return GameSettingsDatabase.Instance().m_DefaultResourceTimeCost;
	}

	/// <summary>
	/// Null for an ID that is not a resource.
	/// </summary>
	public static Sprite GetSprite(string id)
	{
		ResourceDatabaseRow row = Instance().GetLevelData(id);
		if (row == null)
		{
			return null;
		}

		return Resources.Load<Sprite>(row.m_Icon);
	}

	/// <summary>
	/// Falls back to the ID when the dictionary has no phrase for it.
	/// </summary>
	public static string GetLocalisedName(string id)
	{
		string name = SyraDex.DictionaryManager.GetPhraseFromDefultDictionary(id);
		if (string.IsNullOrEmpty(name))
		{
			return id;
		}

		return name;
	}

	public static Sprite GetSkillIcon(string skillID)
	{
		return SkillDatabase.GetSprite(skillID);
	}
}
