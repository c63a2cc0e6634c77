using SyraDex;
#if UNITY_EDITOR
using UnityEditor;
#endif
using UnityEngine;
using System.Collections.Generic;
using Jet;

public class QuestData : TaskData
{
    public string m_QuestType;
    public bool m_SingleUse;
    public int m_DayMin;
    public int m_DayMax;
    public string m_TaskIcon;
    public string m_Title;
    public string m_Description;
    public string m_ResultSuccess;
    public string m_ResultFail;
    public string m_PrerequisiteTask;
    public string m_PrerequisiteBuilding;
    public int m_SuccessChance;
    public int m_SeasonMultiplier;
    public int m_SeasonMultiplierMax;
    public int m_RewardCoins;
    public int m_RewardPremium;
    public int m_RewardMorale;
    public string m_FollowOnTask;

    public string GetLocalisedTitle()
    {
        string val = SyraDex.DictionaryManager.GetPhraseFromDefultDictionary(m_Title);
        if (string.IsNullOrEmpty(val))
        {
            return m_Title;
        }

        return val.ToUpper();
    }

    public string GetLocalisedDescription()
    {
        string val = SyraDex.DictionaryManager.GetPhraseFromDefultDictionary(m_Description);
        if (string.IsNullOrEmpty(val))
        {
            return m_Description;
        }

        return val;
    }

    public override void ParseRow (CSVDatabase.CSVRow entry)
    {
        base.ParseRow(entry);

        m_QuestType = entry.GetString("QUEST_TYPE");
        m_SingleUse = entry.GetBool("SINGLE_USE");
        m_DayMin = entry.GetInteger("DAY_MIN");
        m_DayMax = entry.GetInteger("DAY_MAX");
        m_TaskIcon = entry.GetString("TaskIcon");
        m_Title = entry.GetString("TextTitle");
        m_Description = entry.GetString("TextDescription");
        m_ResultSuccess = entry.GetString("TextResultSuccess");
        m_ResultFail = entry.GetString("TextResultFail");
        m_PrerequisiteTask = entry.GetString("PRE_REQUISITE_TASK");
        m_PrerequisiteBuilding = entry.GetString("PRE_REQUISITE_BUILDING");
        m_SuccessChance = entry.GetInteger("SuccessChanceBase");
        m_SeasonMultiplier = entry.GetInteger("QTYS_NEEDED_PER_SEASON_MULTIPLIER");
        m_SeasonMultiplierMax = entry.GetInteger("QTYS_NEEDED_PER_SEASON_MAX");
        m_RewardCoins = entry.GetInteger("ENERGY_REWARD");
        m_RewardPremium = entry.GetInteger("PREMIUM_REWARD");
        m_RewardMorale = entry.GetInteger("MORALE_REWARD");
        m_FollowOnTask = entry.GetString("FollowOnTask");
    }
}

//---------------------------------------------------------------------------------------
public class QuestDatabase : CSVDatabase
{
	Dictionary<string, QuestData> m_Data = new Dictionary<string, QuestData>();
	List<QuestData> m_DataList = new List<QuestData>();

	static QuestDatabase s_Instance = null;
    QuestDatabase() { }

    public static QuestDatabase Instance()
	{
		if (s_Instance == null)
		{
			s_Instance = new QuestDatabase();
		}

		return s_Instance;
	}

	public static Sprite GetSprite(string ID)
	{
		Sprite retVal = null;

		QuestData task = Instance().GetEntry(ID);
		if (task != null)
		{
            string taskIcon = task.m_TaskIcon;
            if (taskIcon.Contains("."))
            {
                taskIcon = taskIcon.Substring(0, taskIcon.Length - 4) ;
            }

            retVal = ResourceDatabase.GetSprite(taskIcon);
			if (retVal == false)
			{
                retVal = Building.GetIcon(taskIcon);
			}

			if (retVal == false)
			{
				retVal = Resources.Load<Sprite>(taskIcon);
			}
		}

		return retVal;
	}

    public override void LoadDatabase()
	{
        // kick off async loading of the database
        Game.Instance().StartExternalCoroutine(LoadDatabaseAsync("Database/EconomyDatabase.Task"));
    }

    protected override void ParseRow (CSVDatabase.CSVRow entry)
	{
		string checker = entry.GetString("ID");
		if (!string.IsNullOrEmpty(checker) && !checker.StartsWith("//"))
		{
			QuestData workingEntry = new QuestData();
			workingEntry.ParseRow(entry);
            m_Data[checker] = workingEntry;
			m_DataList.Add(workingEntry);
		}
	}

	public List<QuestData> GetAllData()
	{
		return m_DataList;
	}

	public List<QuestData> GetQuests()
	{
		return m_DataList.FindAll(x => x.m_QuestType != "Challenge");
	}

    public QuestData GetEntry(string id)
	{
		if (m_Data.ContainsKey(id))
		{
			return m_Data[id];
		}

		return null;
	}

	public bool TriggerFollowOnTask(QuestData quest, List<Person> people, out Building building)
	{
		building = null;
		if (!string.IsNullOrEmpty(quest.m_FollowOnTask))
		{
			HarvestTask followTask = HarvestDatabase.Instance().GetEntry(quest.m_FollowOnTask);
			if (followTask != null)
			{
				List<Building> buildings = WorldObjectManager.Instance().GetBuildingsByID(followTask.m_BuildingType);
				building = buildings.Find(x => x.IsPerformingTask() == false);

				if (building != null)
				{
					HarvestBuilding harvester = building as HarvestBuilding;
					harvester.HarvestEnabled = true;
					harvester.StartTask(followTask, people);
					return true;
				}
			}
		}

		return false;
	}
}
