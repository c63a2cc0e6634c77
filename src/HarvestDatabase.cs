/*
 * Keeps harvest tasks from the HarvestActions economy table, keyed by task ID, with lookups by ID,
 * building type and produced object. HarvestTask adds nothing to TaskData, whose ParseRow reads
 * each row's columns.
 */
using System.Collections.Generic;
using UnityEngine;
using SyraDex;

public class HarvestTask : TaskData
{

}

//---------------------------------------------------------------------------------------
public class HarvestDatabase : CSVDatabase
{
	Dictionary<string, HarvestTask> m_Data = new Dictionary<string, HarvestTask>();

	static HarvestDatabase s_Instance = null;

	HarvestDatabase() { }

	public static HarvestDatabase Instance()
	{
		if (s_Instance == null)
		{
			s_Instance = new HarvestDatabase();
		}

		return s_Instance;
	}

	public override void LoadDatabase()
	{
        // kick off async loading of the database
        Game.Instance().StartExternalCoroutine(LoadDatabaseAsync("Database/EconomyDatabase.HarvestActions"));
    }

    protected override void ParseRow (CSVDatabase.CSVRow entry)
	{
		string checker = entry.GetString("ID");
		// Skips rows whose ID is empty or starts with //. The map key is the m_ID set by
		// TaskData.ParseRow, and a repeated ID replaces the earlier task.
		if (!string.IsNullOrEmpty(checker) && !checker.StartsWith("//"))
		{
			HarvestTask workingEntry = new HarvestTask();
			workingEntry.ParseRow(entry);
			m_Data[workingEntry.m_ID] = workingEntry;
		}
	}

	public HarvestTask GetEntry(string id)
	{
		if (m_Data.ContainsKey(id))
		{
			return m_Data[id];
		}

		return null;
	}

	public List<HarvestTask> GetTasks(string building)
	{
		// Building type must match exactly. Each call builds a new list, and an unknown building
		// yields an empty one.
		List<HarvestTask> tasks = new List<HarvestTask>();

		var iter = m_Data.Keys.GetEnumerator();
		while(iter.MoveNext())
		{
			HarvestTask entry = m_Data[iter.Current];
			if (entry.m_BuildingType == building)
			{
				tasks.Add(entry);
			}
		}

		return tasks;
	}

	public HarvestTask GetTaskForResource(string resourceID)
	{
		var iter = m_Data.Keys.GetEnumerator();
		while(iter.MoveNext())
		{
			HarvestTask entry = m_Data[iter.Current];
			if (entry.m_ObjectCreated == resourceID)
			{
				return entry;
			}
		}

		return null;
	}
    
}
