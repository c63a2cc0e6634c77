using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The shipped tables, loaded by Game's own states LoadDatabases and LoadDatabasesWait, hold a
/// season that can be played; and the rows for a day are picked as the scenario and weather tables
/// say.
/// </summary>
public class TableTests : GameStart
{
    public TableTests()
    {
        ForgetLoadedTables();
    }

    /// <summary>
    /// The tables are the game's singletons, loaded once in a run of the game: each test in this
    /// process begins from new ones, as a new run of the game would.
    /// </summary>
    static void ForgetLoadedTables()
    {
        foreach (System.Type type in typeof(CSVDatabase).Assembly.GetTypes())
        {
            if (type.IsSubclassOf(typeof(CSVDatabase)))
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.NonPublic))
                {
                    if (field.FieldType == type)
                    {
                        field.SetValue(null, null);
                    }
                }
            }
        }
        typeof(Jet.Singleton<ObjectDatabase>).GetField("instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        typeof(Jet.Singleton<CharacterDatabase>).GetField("instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
    }

    /// <summary>
    /// Game on its object with the scene manager, and the ad object LoadDatabasesWait starts, run
    /// from state LoadDatabases until Game moves on to LoadProfile. (The player's "main" scene does
    /// not hold Game and the menus' objects yet, so the states before LoadDatabases are skipped.)
    /// </summary>
    void LoadTablesAsGameDoes()
    {
        GameObject appRoot = new GameObject("AppRoot");
        Game game = appRoot.AddComponent<Game>();
        appRoot.AddComponent<SceneManager>();
        new GameObject("AdRewards").AddComponent<AdRewards>();

        FieldInfo state = typeof(Game).GetField("m_GameState", BindingFlags.Instance | BindingFlags.NonPublic);
        state.SetValue(game, System.Enum.Parse(state.FieldType, "eGameState_LoadDatabases"));
        for (int frame = 0; frame < 100 && state.GetValue(game).ToString() != "eGameState_LoadProfile"; ++frame)
        {
            StandIn.Host.Step();
        }
        Assert.Equal("eGameState_LoadProfile", state.GetValue(game).ToString());
    }

    [Fact]
    public void GameLoadsEveryTableWithASeasonToPlay()
    {
        LoadTablesAsGameDoes();

        CSVDatabase[] waitedOn =
        {
            GameSettingsDatabase.Instance(), ScenarioDatabase.Instance(), QuestDatabase.Instance(),
            HarvestDatabase.Instance(), CraftingDatabase.Instance(), GatherableDatabase.Instance(),
            ResourceDatabase.Instance(), SkillDatabase.Instance(), EconomyDatabase.Instance(),
            IAPDatabase.Instance(), DailyRewardDatabase.Instance(), WeatherEventDatabase.Instance()
        };
        foreach (CSVDatabase table in waitedOn)
        {
            Assert.False(table.Loading);
        }
        LevelDatabase.LevelDatabaseDatabaseRow level = LevelDatabase.Instance().GetLevelData("HomeIsland2");
        Assert.Contains("HomeIsland2", LevelDatabase.Instance().GetAllLevelsByType(LevelDatabase.LevelType.eChallenge));
        Assert.Contains("HomeIsland", LevelDatabase.Instance().GetAllLevelsByType(LevelDatabase.LevelType.eHome));

        // The default layout: every building in it has its object and economy rows, and the
        // tutorial's buildings are there.
        string layout = Jet.CompressedString.Decode(Resources.Load<TextAsset>(level.m_DefaultLayout).text);
        List<string> placed = new List<string>();
        foreach (JToken building in (JArray)JObject.Parse(layout)["Buildings"])
        {
            string id = (string)building["DatabaseID"];
            Assert.NotNull(ObjectDatabase.Instance().GetBuildingData(id));
            Assert.NotNull(EconomyDatabase.Instance().GetEntry(id, 1));
            placed.Add(id);
        }
        Assert.Contains("A_Forest_EntryPoint_10x10", placed);
        Assert.Contains("Spring", placed);
        Assert.Contains("Crate", placed);
        Assert.NotEmpty(HarvestDatabase.Instance().GetTasks("A_Forest_EntryPoint_10x10"));
        Assert.Equal("CampFire", (string)ObjectDatabase.Instance().BuildMenuData()["Tutorial"][0]);
        Assert.NotEqual(0, CharacterDatabase.Instance().GetNumCharacterIDS());

        // Each day of the season: its scenario with three challenges of the quest table, its
        // weather and a rollback price; and quests to take on from the first day.
        for (int day = 1; day <= level.m_NumDays; ++day)
        {
            ScenarioData scenario = ScenarioDatabase.Instance().GetScenario(1, day);
            Assert.Equal(day, scenario.m_Day);
            Assert.Equal(3, scenario.m_Challenges.Count);
            Assert.Equal(4, scenario.moraleRewards.Length);
            foreach (string challenge in scenario.m_Challenges)
            {
                Assert.Equal("Challenge", QuestDatabase.Instance().GetEntry(challenge).m_QuestType);
            }
            Assert.NotNull(WeatherEventDatabase.Instance().GetDaysWeather(day));
            Assert.True(GameSettingsDatabase.Instance().GetRollBackCost(day) > 0);
        }
        Assert.NotEmpty(QuestDatabase.Instance().GetQuests().FindAll(x => x.m_DayMin <= 1 && x.m_DayMax >= 1));

        // Whatever a task needs or makes is a resource, and its skill is a skill.
        List<TaskData> tasks = new List<TaskData>();
        tasks.AddRange(QuestDatabase.Instance().GetAllData());
        tasks.AddRange(CraftingDatabase.Instance().GetTasks());
        tasks.AddRange(HarvestDatabase.Instance().GetTasks("Spring"));
        foreach (TaskData task in tasks)
        {
            Assert.Contains(task.m_Skill, SkillDatabase.Instance().GetSkills());
            foreach (RequiredResource resource in task.m_Resources)
            {
                Assert.NotNull(ResourceDatabase.Instance().GetLevelData(resource.m_ID));
            }
            if (!string.IsNullOrEmpty(task.m_ObjectCreated))
            {
                Assert.NotNull(ResourceDatabase.Instance().GetLevelData(task.m_ObjectCreated));
            }
        }
        Assert.Equal(5, GameSettingsDatabase.Instance().m_StartingItems["Wood"]);
    }

    [Fact]
    public void TheRowsForADayAreTheTablesOwn()
    {
        LoadTablesAsGameDoes();

        // Comment rows ("//") are no rows of the tables.
        Assert.DoesNotContain(QuestDatabase.Instance().GetAllData(), x => x.m_ID.StartsWith("//"));
        Assert.DoesNotContain(ResourceDatabase.Instance().GetAllData(), x => x.m_ID.StartsWith("//"));
        Assert.DoesNotContain(SkillDatabase.Instance().GetSkills(), x => x.StartsWith("//"));

        // A weather row holds from its day until the next row; the last one covers every later
        // day; before the first there is none.
        WeatherEventDatabase weather = WeatherEventDatabase.Instance();
        Assert.Null(weather.GetDaysWeather(0));
        Assert.Equal(0f, weather.GetDaysWeather(2).m_DamageDone);
        Assert.True(weather.GetDaysWeather(3).m_DamageDone > 0f);
        Assert.NotSame(weather.GetDaysWeather(4), weather.GetDaysWeather(5));
        Assert.Same(weather.GetDaysWeather(5), weather.GetDaysWeather(9));

        // A scenario is the row of its season and day; a later season without rows plays the last
        // season written, and a day past the season has none.
        ScenarioDatabase scenarios = ScenarioDatabase.Instance();
        Assert.Equal(new[] { "Ch_D3_Storm", "Ch_D3_Stone", "Ch_D3_Story" }, scenarios.GetScenario(1, 3).m_Challenges);
        Assert.Same(scenarios.GetScenario(1, 3), scenarios.GetScenario(2, 3));
        Assert.Null(scenarios.GetScenario(1, 6));
        Assert.Equal(30, scenarios.GetScenario(1, 3).m_EndofDayRewards["Energy"]);
    }
}
