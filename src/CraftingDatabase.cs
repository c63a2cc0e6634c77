/*
 * Lazily created singleton that loads crafting tasks from a CSV resource through the base loader
 * and keeps them by ID.
 */
using System.Collections.Generic;
using UnityEngine;

public class CraftingTask : TaskData
{
}

public class CraftingDatabase : CSVDatabase{
	private static CraftingDatabase s_Instance = null;

	private Dictionary<string, CraftingTask> m_Data = new Dictionary<string, CraftingTask>();
	
	private CraftingDatabase(){}
	
	public static CraftingDatabase Instance(){
		if (s_Instance == null){
			s_Instance = new CraftingDatabase();
		}
		return s_Instance;
	}
	
	public override void LoadDatabase(){
		Game.Instance().StartExternalCoroutine(LoadDatabaseAsync("Database/EconomyDatabase.Crafting"));	
	}

	/// <summary>
	/// Skips rows with an empty ID or an ID starting with //. A later row with the same ID replaces
	/// the earlier task.
	/// </summary>
	protected override void ParseRow(CSVRow entry)
	{
		string id = entry.GetString("ID");
		if (!string.IsNullOrEmpty(id) && !id.StartsWith("//"))
		{
			CraftingTask task = new CraftingTask();
			task.ParseRow(entry);

			m_Data[task.m_ID] = task;
		}
	}

	public CraftingTask GetEntry(string id)
	{
		if (m_Data.ContainsKey(id)){
			return m_Data[id];
		}
		return null;
	}

	/// <summary>
	/// Scans linearly and returns the first task, in dictionary order, whose created object
	/// matches; returns null when none does.
	/// </summary>
	public CraftingTask GetTaskForResource(string resourceID)
	{
		foreach(string key in m_Data.Keys)
		{
			CraftingTask task = m_Data[key];
			if (task.m_ObjectCreated == resourceID)
			{
				return task;
			}
		}
		return null;
	}

	public List<CraftingTask> GetTasks()
	{
		return new List<CraftingTask>(m_Data.Values);
	}
}
