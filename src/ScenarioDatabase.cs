using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// What one day of a season asks of the player: its length, the day's challenges (quest IDs),
/// how many ordinary quests may be active, the end-of-day rewards and the morale reward for each
/// number of challenges completed. Title and story are phrase keys.
/// </summary>
public class ScenarioData
{
	public int m_Day;
	public int m_DayLengthSecs;
	public int m_MaxQuests;
	public string m_StoryTitle = string.Empty;
	public string m_StoryText = string.Empty;
	public List<string> m_Challenges = new List<string>();
	/// <summary>
	/// Reward ID to amount: a resource ID, "Energy", "Premium", or a building ID.
	/// </summary>
	public Dictionary<string, int> m_EndofDayRewards = new Dictionary<string, int>();
	/// <summary>
	/// Indexed by stars (challenges completed), so it holds one more entry than m_Challenges.
	/// </summary>
	public int[] moraleRewards;
}

/// <summary>
/// Scenario rows keyed by season and day. A season with no row for a day plays the row of the
/// latest earlier season that has one, so later seasons repeat the last one written.
/// </summary>
public class ScenarioDatabase : CSVDatabase
{
	static ScenarioDatabase s_Instance = null;

	/// <summary>
	/// Season, then day.
	/// </summary>
	Dictionary<int, Dictionary<int, ScenarioData>> m_Seasons = new Dictionary<int, Dictionary<int, ScenarioData>>();

	ScenarioDatabase() { }

	public static ScenarioDatabase Instance()
	{
		if (s_Instance == null)
		{
			s_Instance = new ScenarioDatabase();
		}

		return s_Instance;
	}

	public override void LoadDatabase()
	{
		// kick off async loading of the database
		Game.Instance().StartExternalCoroutine(LoadDatabaseAsync("Database/EconomyDatabase.Scenarios"));
	}

	/// <summary>
	/// Rows with an empty ID or one starting with "//" are comments and are skipped. Challenges
	/// are read from Challenge1, Challenge2, ... and rewards from Reward1/Reward1Qty, ... up to the
	/// first empty one; MoraleReward0 to MoraleReward{challenges} give the morale per star count.
	/// </summary>
	protected override void ParseRow(CSVDatabase.CSVRow entry)
	{
		string id = entry.GetString("ID");
		if (string.IsNullOrEmpty(id) || id.StartsWith("//"))
		{
			return;
		}

		ScenarioData data = new ScenarioData();
		data.m_Day = entry.GetInteger("Day", 1);
		data.m_DayLengthSecs = entry.GetInteger("DayLengthSecs", 600);
		data.m_MaxQuests = entry.GetInteger("MaxQuests", 0);
		data.m_StoryTitle = entry.GetString("StoryTitle");
		data.m_StoryText = entry.GetString("StoryText");

		for (int i = 1; !string.IsNullOrEmpty(entry.GetString("Challenge" + i)); ++i)
		{
			data.m_Challenges.Add(entry.GetString("Challenge" + i));
		}

		for (int i = 1; !string.IsNullOrEmpty(entry.GetString("Reward" + i)); ++i)
		{
			data.m_EndofDayRewards[entry.GetString("Reward" + i)] = entry.GetInteger("Reward" + i + "Qty", 0);
		}

		data.moraleRewards = new int[data.m_Challenges.Count + 1];
		for (int i = 0; i < data.moraleRewards.Length; ++i)
		{
			data.moraleRewards[i] = entry.GetInteger("MoraleReward" + i, 0);
		}

		int season = entry.GetInteger("Season", 1);
		if (!m_Seasons.ContainsKey(season))
		{
			m_Seasons[season] = new Dictionary<int, ScenarioData>();
		}
		// A repeated season and day keeps the last row.
		m_Seasons[season][data.m_Day] = data;
	}

	/// <summary>
	/// Null when no season up to the given one has a row for the day.
	/// </summary>
	public ScenarioData GetScenario(int season, int day)
	{
		for (int s = season; s > 0; --s)
		{
			Dictionary<int, ScenarioData> days;
			ScenarioData data;
			if (m_Seasons.TryGetValue(s, out days) && days.TryGetValue(day, out data))
			{
				return data;
			}
		}

		return null;
	}
}
