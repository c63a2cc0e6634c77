/*
 * Loads gatherable prize rows from the Gatherables economy table into entries keyed by prize ID,
 * and answers lookups by ID, building and resource. ParseRow fills the map as rows arrive.
 * GetEntriesForBuilding also reads the current day from the active challenge-island scene and
 * filters by each entry's day range.
 */
using System.Collections.Generic;
using UnityEngine;
using SyraDex;

public class GatherableEntry
{
	public string m_ID = string.Empty;
	public string m_BuildingID = string.Empty;
	public string m_Resource = string.Empty;
	public int m_DayMin = 1;
	public int m_DayMax = 99;
	public int m_NotOwnedBias = 0;
	public int m_Weighting = 0;
}

//---------------------------------------------------------------------------------------
public class GatherableDatabase : CSVDatabase
{
	Dictionary<string, GatherableEntry> m_Data = new Dictionary<string, GatherableEntry>();

	static GatherableDatabase s_Instance = null;

	GatherableDatabase() { }

	public static GatherableDatabase Instance()
	{
		if (s_Instance == null)
		{
			s_Instance = new GatherableDatabase();
		}

		return s_Instance;
	}

	public override void LoadDatabase()
	{
        // kick off async loading of the database
        Game.Instance().StartExternalCoroutine(LoadDatabaseAsync("Database/EconomyDatabase.Gatherables"));
    }
    protected override void ParseRow (CSVDatabase.CSVRow entry)
	{
		string checker = entry.GetString("PrizeID");
		// Skips rows whose PrizeID is empty or starts with //. A later row with the same ID
		// replaces the earlier entry.
		if (!string.IsNullOrEmpty(checker) && !checker.StartsWith("//"))
		{
			GatherableEntry workingEntry = new GatherableEntry();
			workingEntry.m_ID = entry.GetString("PrizeID");
			workingEntry.m_BuildingID = entry.GetString("BuildingID");
			workingEntry.m_Resource = entry.GetString("Resource");
			workingEntry.m_DayMin = entry.GetInteger("DayMin");
			workingEntry.m_DayMax = entry.GetInteger("DayMax");
			workingEntry.m_NotOwnedBias = entry.GetInteger("NotOwnedBias");
			workingEntry.m_Weighting = entry.GetInteger("Weighting");

			m_Data[workingEntry.m_ID] = workingEntry;
		}
	}

	public GatherableEntry GetEntry(string id)
	{
		if (m_Data.ContainsKey(id))
		{
			return m_Data[id];
		}

		return null;
	}

	public List<GatherableEntry> GetEntriesForBuilding(string buildingID)
	{
		List<GatherableEntry> entries = new List<GatherableEntry>();
		// Day stays at 1 when the current scene controller is not a challenge island, so only
		// entries whose range includes day 1 qualify.
		int day = 1;
		SceneControllerChallengeIsland controller = SceneManager.Instance().GetCurrentSceneController() as SceneControllerChallengeIsland;
		if (controller != null)
		{
			day = controller.GetChallengeProgressData().GetCurrentDay();
		}

		var iter = m_Data.Keys.GetEnumerator();
		while(iter.MoveNext())
		{
			GatherableEntry entry = m_Data[iter.Current];
			if (entry.m_BuildingID == buildingID && day >= entry.m_DayMin && day <= entry.m_DayMax)
			{
				// Each match is added Weighting times, with zero or negative weights counted as
				// one, so a uniform pick from the list favours heavier entries. Weights of 3 and 1
				// give the first entry a 3-in-4 chance.
				int weight = Mathf.Max(1, entry.m_Weighting);
				for (int i = 0; i < weight; i++)
				{
					entries.Add(entry);
				}
			}
		}

		return entries;
	}

	public GatherableEntry GetEntryForResource(string resourceID)
	{
		// Returns the first entry with this resource in dictionary enumeration order, or null if
		// there is none.
		foreach (string key in m_Data.Keys)
		{
			GatherableEntry entry = m_Data[key];
			if (entry.m_Resource == resourceID)
			{
				return entry;
			}
		}

		return null;
	}
    
}
