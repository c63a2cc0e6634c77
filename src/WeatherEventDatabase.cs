using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A day's storms: each storm lasts between m_MinDuration and m_MaxDuration seconds, with a calm
/// gap of m_MinTimeBetweenEvent to m_MaxTimeBetweenEvent seconds before it, and takes
/// m_DamageDone of each building's maximum HP per second while it blows. A day with no damage has
/// no storms.
/// </summary>
public class WeatherData
{
	public float m_MinDuration;
	public float m_MaxDuration;
	public float m_MinTimeBetweenEvent;
	public float m_MaxTimeBetweenEvent;
	public float m_DamageDone;
}

/// <summary>
/// Weather rows keyed by challenge day. A row holds from its day until the next row's day, so the
/// last row also covers every later day.
/// </summary>
public class WeatherEventDatabase : CSVDatabase
{
	static WeatherEventDatabase s_Instance = null;

	SortedDictionary<int, WeatherData> m_Data = new SortedDictionary<int, WeatherData>();

	WeatherEventDatabase() { }

	public static WeatherEventDatabase Instance()
	{
		if (s_Instance == null)
		{
			s_Instance = new WeatherEventDatabase();
		}

		return s_Instance;
	}

	public override void LoadDatabase()
	{
		// kick off async loading of the database
		Game.Instance().StartExternalCoroutine(LoadDatabaseAsync("Database/EconomyDatabase.WeatherEvents"));
	}

	/// <summary>
	/// Rows with an empty ID or one starting with "//" are comments and are skipped; a repeated
	/// day keeps the last row.
	/// </summary>
	protected override void ParseRow(CSVDatabase.CSVRow entry)
	{
		string id = entry.GetString("ID");
		if (!string.IsNullOrEmpty(id) && !id.StartsWith("//"))
		{
			WeatherData data = new WeatherData();
			data.m_MinDuration = entry.GetNumber("MinDuration", 0.0f);
			data.m_MaxDuration = entry.GetNumber("MaxDuration", 0.0f);
			data.m_MinTimeBetweenEvent = entry.GetNumber("MinTimeBetweenEvent", 0.0f);
			data.m_MaxTimeBetweenEvent = entry.GetNumber("MaxTimeBetweenEvent", 0.0f);
			data.m_DamageDone = entry.GetNumber("DamageDone", 0.0f);
			m_Data[entry.GetInteger("Day", 1)] = data;
		}
	}

	/// <summary>
	/// The row with the latest day not after the given one; null before the first row's day.
	/// </summary>
	public WeatherData GetDaysWeather(int day)
	{
		WeatherData weather = null;
		foreach (KeyValuePair<int, WeatherData> pair in m_Data)
		{
			if (pair.Key > day)
			{
				break;
			}
			weather = pair.Value;
		}

		return weather;
	}
}
