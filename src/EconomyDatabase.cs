/*
 * Holds per-level data for buildings and objects read from CSV rows, plus the task and resource
 * records that crafting also uses. EconomyDatabase, a lazily created singleton, loads rows through
 * the base loader. Each row becomes an EconomyLevelData, filed under its ID in an EconomyItem that
 * maps level to data. TaskData is the base of CraftingTask, and RequiredResource reads optional
 * resource columns named by a suffix letter.
 */
using System.Collections.Generic;
using UnityEngine;

public class EconomyItem
{
	/// <summary>
	/// Keyed by level; each level keeps the first row parsed for it.
	/// </summary>
	private Dictionary<int, EconomyLevelData> m_Rows = new Dictionary<int, EconomyLevelData>();

	public bool HasLevelData(int level)
	{
		return m_Rows.ContainsKey(level);
	}

	public EconomyLevelData GetLevelData(int level)
	{
		if (HasLevelData(level))
		{
			return m_Rows[level];
		}
		return null;
	}

	public void AddLevelData(EconomyLevelData data)
	{
		// A second row for the same level is ignored rather than replacing the first.
		if (!m_Rows.ContainsKey(data.m_Level))
		{
			m_Rows.Add(data.m_Level, data);
		}
	}
}

public class EconomyLevelData
{	
	public string m_Id = string.Empty;
	public string m_Name = string.Empty;
	
	public string m_Type = string.Empty;	// i.e. building type

	public int m_Level = 1;
	
	/// <summary>
	/// Filled from the BuildCapHard column, with a default of 1.
	/// </summary>
	public int m_MaxCount = 1;		// e.g. number of homes at once

	// Storage slots for resources
	public int m_StorageSpace;

	// Persons skill requirement to build
	public string m_BuildSkillRequired = string.Empty;
	public int m_BuildSkillLevel;

	// Cost
	private int m_BuildCostCoins;
	/// <summary>
	/// The coin cost comes from the CostEnergy column; both costs are exposed only through the
	/// read-only properties at the end of the class.
	/// </summary>
	private int m_BuildCostPremium;
	public float m_BuildTimeSecs;


	// The amount of each resource required for a building
	// NOTE: this will only be a maximum of 2 resources currently
	public List<RequiredResource> m_Resources = new List<RequiredResource>();

	// Amount of skill earned per time period
	public float m_SkillEarned;

	// Amount of xp per time period (crafting work only)
	public float m_XP;

	// Extra features

	// Crafting type stuff
	public int m_CraftingSlots;
	public string m_CraftingBuildingType = string.Empty;


	public int m_HardCap = -1;

	public int m_BuildCostSkill = 1;

	// Effect on count increase rate (multiplier)
	public float m_BuildCostIncreaseMultiplier;

	// Removals & prerequisiste requirements

	public string m_PreReqTool = string.Empty;
	public string m_PreReqBuilding = string.Empty;

	/// <summary>
	/// Read as an integer column and stored as a float.
	/// </summary>
	public float m_HP = 0;

	public int m_Season = 0;
	/// <summary>
	/// ParseRow fills this from ShowAtDay and fills m_PreReqLevel from UnlocksAtDay.
	/// </summary>
	public int m_ShowAtLevel = 0;
	public int m_PreReqLevel = 0;
	public int m_PreReqBuildingLevel = 0;
	/// <summary>
	/// Stays -1 when RemovableFromDay is missing.
	/// </summary>
	public int m_RemovableAt = -1;

	public int m_RemovalRewardPremium = 0;

	public List<RequiredResource> m_RemovalResources = new List<RequiredResource>();
	public int m_RemovalCostCoins = 0;
	public int m_RemovalTimeSecs = 0;
	/// <summary>
	/// ParseRow overwrites this with the MaxUses column or 0, so the 7 holds only for data that is
	/// never parsed.
	/// </summary>
	public int m_MaxUses = 7;

	public bool m_CanBePlacedByPlayer = false;

	/// <summary>
	/// Times are given in minutes and stored in seconds: TimeInMins 1.5 becomes 90, and
	/// RemovalTimeMins 2 becomes 120. Build resources come from columns A and B, and removal
	/// resources from A only.
	/// </summary>
	public void ParseRow(CSVDatabase.CSVRow entry)
	{
		m_Id = entry.GetString("ID");
		m_Type = entry.GetString("BuildingType");
		m_Level = entry.GetInteger("Level", 1);
		
		m_StorageSpace = entry.GetInteger("StorageSpace", 0);
		m_BuildCostCoins = entry.GetInteger("CostEnergy", 0);
		m_BuildCostPremium = entry.GetInteger("BuildCostPremium", 0);
		
		m_BuildSkillRequired = entry.GetString("BuildSkillRequired");
		m_BuildSkillLevel = entry.GetInteger("SkillLevelReq", 0);

		m_HP = entry.GetInteger("HP", 0);

		m_RemovableAt = entry.GetInteger("RemovableFromDay", -1);
		m_RemovalTimeSecs = entry.GetInteger("RemovalTimeMins", 0) * 60;
		m_Season = entry.GetInteger("Season", 0);
		m_ShowAtLevel = entry.GetInteger("ShowAtDay", 0);
		m_PreReqLevel = entry.GetInteger("UnlocksAtDay", 0);
		m_RemovalRewardPremium = entry.GetInteger("RemovalRewardPremium", 0);

		m_CanBePlacedByPlayer = entry.GetBool ("CanBePlacedByPlayer");

		m_MaxCount = entry.GetInteger("BuildCapHard", 1);
		
		m_BuildTimeSecs = entry.GetNumber("TimeInMins", 0) * 60;

		m_SkillEarned = entry.GetNumber("SkillEarned", 0.0f);

		m_MaxUses = entry.GetInteger("MaxUses", 0);

		ParseResource(entry, "A");
		ParseResource(entry, "B");

		// Removal
		m_RemovalCostCoins = entry.GetInteger("RemovalCostEnergy", 0);
		ParseRemovalResource(entry, "A");

		string dstart = entry.GetString("PurchaseDateRestrictionStart");
		string dend = entry.GetString("PurchaseDateRestrictionEnd");
	}
	
	private void ParseResource(CSVDatabase.CSVRow entry, string type)
	{
		RequiredResource res = RequiredResource.ParseResource(entry, type);
		if (res != null){
			m_Resources.Add(res);
		}
	}
	
	private void ParseRemovalResource(CSVDatabase.CSVRow entry, string type)
	{
		RequiredResource res = RequiredResource.ParseRemovalResource(entry, type);
		if (res != null){
			m_RemovalResources.Add(res);
		}
	}

	/// <summary>
	/// Uses the ID_Description phrase when present. Otherwise it formats the placeholder
	/// description with the localised name, falling back to the raw ID, so an ID with neither
	/// phrase shows the placeholder text around the ID.
	/// </summary>
	public string GetLocalisedDescription ()
	{
		string localisedText = SyraDex.DictionaryManager.GetPhraseFromDefultDictionary (m_Id + "_Description");

		if (localisedText == null) {
			localisedText = SyraDex.DictionaryManager.GetPhraseFromDefultDictionary ("PlaceholderBuildingDescription");
			string localisedName = SyraDex.DictionaryManager.GetPhraseFromDefultDictionary (m_Id);
			if (localisedName == null) {
				localisedName = m_Id;
			}

			return string.Format(localisedText, localisedName);
		} else {
			return localisedText;
		}
	}

	public int BuildCostCoins {
		get { return m_BuildCostCoins; }
	}

	public int BuildCostPremium {
		get { return m_BuildCostPremium; }
	}
}

/// <summary>
/// Task data parsed from one CSV row; CraftingTask adds nothing to it.
/// </summary>
public class TaskData
{
	public string m_ID;
	public string m_BuildingType = string.Empty;
	public string m_Skill = string.Empty;
	public int m_RequiredSkillLevel = 1;
	public float m_TimeSecs;
	public int m_CostCoins;
	
	// The amount of each resource required for a building
	// NOTE: this will only be a maximum of 2 resources currently
	public List<RequiredResource> m_Resources = new List<RequiredResource>();
	
	public string m_ObjectCreated = string.Empty;
	
	public int m_CreatedAmount;

	public float m_SkillEarned;

	public int m_UnlocksAtDay;
	
	/// <summary>
	/// Upper-cases a found phrase; the raw ID fallback is returned unchanged.
	/// </summary>
	public string GetLocalisedName()
	{
		string localisedText = SyraDex.DictionaryManager.GetPhraseFromDefultDictionary(m_ID);
		if (string.IsNullOrEmpty(localisedText))
		{
			return m_ID;
		}
		return localisedText.ToUpper();
	}

	/// <summary>
	/// Reads up to two resources, A then B, and converts TimeInMins to seconds as EconomyLevelData
	/// does.
	/// </summary>
	public virtual void ParseRow(CSVDatabase.CSVRow entry)
	{
		m_ID = entry.GetString("ID");
		m_BuildingType = entry.GetString("BuildingType");
		
		m_Skill = entry.GetString("SkillTypeReq");
		m_RequiredSkillLevel = entry.GetInteger("SkillLevelReq", 0);
		m_TimeSecs = entry.GetNumber("TimeInMins", 0) * 60;
		m_CostCoins = entry.GetInteger("CostEnergy", 0);

		m_ObjectCreated = entry.GetString("ObjectCreated");
		m_CreatedAmount = entry.GetInteger("QtyCreated", 0);
		
		m_SkillEarned = entry.GetNumber("SkillEarned", 0.0f);
		m_UnlocksAtDay = entry.GetInteger("UnlocksAtDay", 0);

		ParseResource(entry, "A");
		ParseResource(entry, "B");
	}
	
	private void ParseResource(CSVDatabase.CSVRow entry, string type)
	{
		RequiredResource res = RequiredResource.ParseResource(entry, type);
		if (res != null){
			m_Resources.Add(res);
		}
	}
}

/// <summary>
/// The amount of one resource and whether it is consumed.
/// </summary>
public class RequiredResource
{
	public int m_Amount;
	public string m_ID = string.Empty;
	public bool m_Consumed;

	/// <summary>
	/// Returns null when the Resource column for the suffix is empty; for A it reads ResourceA,
	/// QtyA and A_Consumed.
	/// </summary>
	public static RequiredResource ParseResource(CSVDatabase.CSVRow entry, string type)
	{
		RequiredResource res = null;
		if (!string.IsNullOrEmpty(entry.GetString("Resource" + type)))
		{
			res = new RequiredResource();
			res.m_ID = entry.GetString("Resource" + type);
			res.m_Amount = entry.GetInteger("Qty" + type, 0);
			res.m_Consumed = entry.GetBool(type + "_Consumed");
		}
		return res;
	}
	
	/// <summary>
	/// For A it reads RemovalResourceA, RemovalResourceA_Qty and RemovalResourceA_Consumed; it
	/// returns null when the first is empty.
	/// </summary>
	public static RequiredResource ParseRemovalResource(CSVDatabase.CSVRow entry, string type)
	{
		RequiredResource res = null;
		if (!string.IsNullOrEmpty(entry.GetString("RemovalResource" + type)))
		{
			res = new RequiredResource();
			res.m_ID = entry.GetString("RemovalResource" + type);
			res.m_Amount = entry.GetInteger("RemovalResource" + type + "_Qty", 0);
			res.m_Consumed = entry.GetBool("RemovalResource" + type + "_Consumed");
		}
		return res;
	}
}


public class EconomyDatabase : CSVDatabase{
	
	private static EconomyDatabase s_Instance = null;
	
	// string: id
	// int: level
	// EconomyData
	private Dictionary<string, EconomyItem> m_EconomyData = new Dictionary<string, EconomyItem>();
	
	private EconomyDatabase(){}
	
	public static EconomyDatabase Instance(){
		if (s_Instance == null){
			s_Instance = new EconomyDatabase();
		}
		return s_Instance;
	}
	
	public override void LoadDatabase(){
		Game.Instance().StartExternalCoroutine(LoadDatabaseAsync("Database/EconomyDatabase.Economy"));	
	}
	
	/// <summary>
	/// Keeps every row, with no check on the ID or for comment rows, and groups it under its ID.
	/// </summary>
	protected override void ParseRow(CSVRow entry)
	{
		EconomyLevelData data = new EconomyLevelData();
		data.ParseRow(entry);
		
		if (m_EconomyData.ContainsKey(data.m_Id))
		{
			m_EconomyData[data.m_Id].AddLevelData(data);
		}
		else
		{
			EconomyItem fullData = new EconomyItem();
			fullData.AddLevelData(data);
			
			m_EconomyData.Add(data.m_Id, fullData);
		}	
	}
	
	/// <summary>
	/// Treats a level below 1 as 1, so level 0 finds level 1 data; returns null when the ID or that
	/// level is absent.
	/// </summary>
	public EconomyLevelData GetEntry(string objectId, int level)
	{
		if (level < 1)
		{
			level = 1;
		}
		
		if (m_EconomyData.ContainsKey(objectId)){
			
			EconomyItem item = m_EconomyData[objectId];
			if (item.HasLevelData(level))
			{
				return item.GetLevelData(level);
			}
		}
		return null;
	}
}
