/*
 * Holds one season's summary (season number, stars, people and a reward string) and converts it to
 * and from JSON, using the field names as keys.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;

public class SeasonHistory
{
	public int m_Season;
	public int m_Stars;
	public int m_People;
	public string m_Reward;

	/// <summary>
	/// A key that is absent leaves that field's current value in place.
	/// </summary>
	public void DeSerialize(JToken data)
	{
		if (data["m_Season"] != null)
		{
			m_Season = (int)data["m_Season"];
		}

		if (data["m_Stars"] != null)
		{
			m_Stars = (int)data["m_Stars"];
		}

		if (data["m_People"] != null)
		{
			m_People = (int)data["m_People"];
		}

		if (data["m_Reward"] != null)
		{
			m_Reward = (string)data["m_Reward"];
		}
	}

	public JObject Serialize()
	{
		JObject json = new JObject();
				json["m_Season"] = m_Season;
				json["m_Stars"] = m_Stars;
				json["m_People"] = m_People;
				json["m_Reward"] = m_Reward;
		return json;
	}
}
