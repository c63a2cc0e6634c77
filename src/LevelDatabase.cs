/*
 * Builds the level catalogue from three level tables loaded synchronously, one per LevelType, and
 * registers each level's scene with Game during parsing. ParseRow reads the type being loaded from
 * a field, so each table must finish loading and parsing before the next one starts. After
 * loading, LoadDatabase adds debug menu entries for every challenge level.
 */
using System.Collections.Generic;
using UnityEngine;


//---------------------------------------------------------------------------------------
public class LevelDatabase : CSVDatabase
{
	public class LevelDatabaseDatabaseRow
	{
        public bool m_DebugOnly;
        public string m_LevelID = string.Empty;
		public string m_SceneID = string.Empty;
		public string m_Description = string.Empty;
		public string m_DefaultLayout = string.Empty;
		public int m_NumDays = 999;
	}

	Dictionary<string, LevelDatabaseDatabaseRow> m_Data = new Dictionary<string, LevelDatabaseDatabaseRow>();
    List<string> m_LevelList = new List<string>();

    public enum LevelType
    {
        ePrototype,
        eChallenge,
        eHome,
    }

    /// <summary>
    /// LoadLevelsDatabase sets this before parsing so ParseRow knows which Game registration and
    /// which type list a row belongs to.
    /// </summary>
    LevelType m_CurrentParseLevelType;
    private Dictionary<LevelType, List<string>> m_LevelsByType = new Dictionary<LevelType, List<string>>();

    static LevelDatabase s_Instance = null;

	LevelDatabase() { }

	public static LevelDatabase Instance()
	{
		if (s_Instance == null)
		{
			s_Instance = new LevelDatabase();
		}

		return s_Instance;
	}

	public override void LoadDatabase()
	{
        // Challenge levels load first, then prototype, then home, and m_LevelList follows this
        // order.
        LoadLevelsDatabase(LevelType.eChallenge);
        LoadLevelsDatabase(LevelType.ePrototype);
        LoadLevelsDatabase(LevelType.eHome);
        List<string> allChallenges = Instance().GetAllLevelsByType(LevelType.eChallenge);
        for (int l = 0; l < allChallenges.Count; ++l)
        {
            // Declared inside the loop so each pair of menu callbacks captures its own level ID
            // instead of a shared variable.
            string levelID = allChallenges[l];

            Jet.Singleton<Jet.DebugMenu>.Instance().AddDebugMenuItem("LEVELS/" + levelID, "continue", () =>
            {
                // The continue entry passes false to StartLevel and the start entry passes true.
                // Both set m_ForceLoad first.
                Game.Instance().m_ForceLoad = true;
                Game.Instance().StartLevel(levelID, false);
            });

            Jet.Singleton<Jet.DebugMenu>.Instance().AddDebugMenuItem("LEVELS/" + levelID, "start", () =>
            {
                Game.Instance().m_ForceLoad = true;
                Game.Instance().StartLevel(levelID, true);
            });
        }
    }

    private void LoadLevelsDatabase(LevelType toLoad)
    {
        TextAsset asset = null;

        m_CurrentParseLevelType = toLoad;
        switch (m_CurrentParseLevelType)
        {
            case LevelType.ePrototype:
                asset = Resources.Load("Database/LevelDatabase.PrototypeIslands") as TextAsset;
                break;
            case LevelType.eChallenge:
                asset = Resources.Load("Database/LevelDatabase.ChallengeIslands") as TextAsset;
                break;
            case LevelType.eHome:
                asset = Resources.Load("Database/LevelDatabase.HomeIsland") as TextAsset;
                break;
            default:
                break;
        }

        // A missing or non-text resource leaves that type with no levels, and GetAllLevelsByType
        // then returns an empty list.
        if (asset != null)
        {
            string data = asset.ToString();
            LoadFromData(data, true);
            UnloadCSVData();
        }
    }

    protected override void ParseRow (CSVDatabase.CSVRow entry)
	{
		string levelID = entry.GetString("LevelID");
		string sceneID = entry.GetString("SceneID");
		string description = entry.GetString("Description");
		string defaultLayout = entry.GetString("DefaultLayout");
		int numdays = entry.GetInteger("NumDays");
        bool debugOnly = entry.GetBool("DebugOnly");

        // A row needs both a level ID and a scene ID. A repeated level ID replaces its m_Data
        // entry but is added again to m_LevelList and the type list, and is registered with Game
        // again.
        if (!string.IsNullOrEmpty(levelID) && !string.IsNullOrEmpty(sceneID))
        {
            LevelDatabaseDatabaseRow newRow = new LevelDatabaseDatabaseRow();
            newRow.m_LevelID = levelID;
            newRow.m_SceneID = sceneID;
            newRow.m_Description = description;
            newRow.m_DefaultLayout = defaultLayout;
            newRow.m_NumDays = numdays;
            newRow.m_DebugOnly = debugOnly;
            m_Data[levelID] = newRow;
            m_LevelList.Add(levelID);

            switch (m_CurrentParseLevelType)
            {
                case LevelType.ePrototype:
                    Game.Instance().AddPrototypeScene(levelID, newRow.m_SceneID);
                    break;
                case LevelType.eChallenge:
                    Game.Instance().AddChallengeScene(levelID, newRow.m_SceneID);
                    break;
                case LevelType.eHome:
                    Game.Instance().AddHomeScene(levelID, newRow.m_SceneID);
                    break;
                default:
                    break;
            }
            if (!m_LevelsByType.ContainsKey(m_CurrentParseLevelType))
            {
                m_LevelsByType[m_CurrentParseLevelType] = new List<string>();
            }
            m_LevelsByType[m_CurrentParseLevelType].Add(levelID);
        }
	}

    public List<string> GetAllLevels()
    {
        // Returns the internal list in load order.
        return m_LevelList;
    }

    public List<string> GetAllLevelsByType(LevelType type)
    {
        // A type with no parsed rows gets a fresh empty list. Otherwise the internal list is
        // returned, and changes made by the caller reach the database.
        if (!m_LevelsByType.ContainsKey(type))
        {
            return new List<string>();
        }
        return m_LevelsByType[type];
    }

    public LevelDatabaseDatabaseRow GetLevelData(string levelID)
	{
		if (m_Data.ContainsKey(levelID))
		{
			return m_Data[levelID];
		}

		return null;
	}

}
