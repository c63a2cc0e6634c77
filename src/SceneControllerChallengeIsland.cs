/*
 * Runs a challenge island scene. Begin adds quest, morale and state machine components, then
 * either sets up a fresh challenge in the profile or resumes the current one and loads the
 * matching layout. OnLoad starts the state machine once loading has finished, and Process drives
 * the state machine and managers only after the scene is fully loaded. Reset, ResetToDay and
 * StartNewSeason change profile state and then force the level to start again.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using Jet;

public class SceneControllerChallengeIsland : SceneControllerIslandBase
{
    private HarvestSpawner spawner;
    private QuestManager  questManager;
    private MoraleManager moraleManager;

    private ChallengeStateMachine stateMachine;
    private ChallengeState startState = ChallengeState.Start;


    public SceneControllerChallengeIsland()
    {
    }

    public override bool IsBuildMenuAvailable()
    {
        return true;
    }

    /// <summary>
    /// Night means the current day's clock has run out; with no challenge entry it is never night.
    /// </summary>
    public override bool IsNightTime()
    {
        var cpData = PlayerProfile.Instance().GetCurrentChallengeData();
        return cpData != null && cpData.GetSecondsLeftToday() <= 0;
    }

    public override void Begin()
    {
        base.Begin();

        spawner = m_SceneRoot.GetComponent<HarvestSpawner>();
        questManager = m_SceneRoot.AddComponent<QuestManager>();
        moraleManager = m_SceneRoot.AddComponent<MoraleManager>();
        stateMachine = m_SceneRoot.AddComponent<ChallengeStateMachine>();

        MenuRoot.Instance().StartMenu("HUD", false);

        WeatherManager.Instance.LoadConfig("calm");

        ChallengeProgressData _data = PlayerProfile.Instance().GetCurrentChallengeData();
        // Stored progress counts as a conflict when there is none or it belongs to another level,
        // and a conflict triggers the same fresh setup as a new level.
        bool levelConflict = _data == null || _data.m_LevelID != Game.Instance().GetCurrentLevelID();

        if (Game.Instance().IsStartingNewLevel() || levelConflict)
        {
            _data = new ChallengeProgressData();
            _data.Init();

            PlayerProfile.Instance().SetCurrentChallengeData(_data);
            SeasonHistory history = PlayerProfile.Instance().GetSeasonHistory( PlayerProfile.Instance().Season );

            // Startup Resources
            foreach (string key in GameSettingsDatabase.Instance().m_StartingItems.Keys)
            {
                int amount = GameSettingsDatabase.Instance().m_StartingItems[key];
                PlayerProfile.Instance().SetResource(key, amount);
            }

            // Reads the season flag before ClearSeasonFlag below clears it, so these calls must
            // stay in this order.
            Singleton<PeopleManager>.Instance().Reset( !PlayerProfile.Instance().StartingNewSeason() );
            Singleton<PeopleManager>.Instance().SaveState(_data);


            history.m_Stars = 0;
            history.m_People = 20;
            history.m_Reward = string.Empty;


            PlayerProfile.Instance().ClearSeasonFlag();

            // starting coins
            PlayerProfile.Instance().SetCoins(GameSettingsDatabase.Instance().m_StartingCoins);
            // Recorded in the entry so ResetToDay can restore the coins the day started with.
            _data.m_StartingCoins = PlayerProfile.Instance().GetCoins();

            questManager.SetActiveQuests();

            Singleton<WorldObjectManager>.Instance().LoadWorldLayoutFromResources( Game.Instance().GetCurrentLevelData().m_DefaultLayout, false );
        }
        else
        {

            questManager.UpdateActiveQuests();


            // The flag is cleared as soon as it is read, so the starting layout loads once for
            // each request set by ResetToDay.
            if (Game.Instance().m_LoadStartingLayout)
            {
                Game.Instance().m_LoadStartingLayout = false;
                // spawn in starting level layout
                Singleton<WorldObjectManager>.Instance().LoadStartingLevelLayout(Game.Instance().GetCurrentLevelData().m_DefaultLayout);
            }
            else
            {
                // spawn in current level layout
                Singleton<WorldObjectManager>.Instance().LoadCurrentLevelLayout(Game.Instance().GetCurrentLevelData().m_DefaultLayout);
            }

            DailyRewardDatabase.Instance().CheckDailyReward();
        }

        MenuSystem.Instance().StartMenu("HUD", true);

        Game.Instance().StartExternalCoroutine(OnLoad());
    }

    /// <summary>
    /// Runs as a coroutine started through Game, checking IsFullyLoaded once per frame before it
    /// plays music and enters the start state.
    /// </summary>
    IEnumerator OnLoad()
    {
        // WAIT FOR SCENE TO LOAD
        while (!IsFullyLoaded())
        {
            yield return null;
        }

        AudioManager.Instance().PlayMusic( "OceanWaves", 0.5f, true );
        stateMachine.ChangeState( startState );
    }

    /// <summary>
    /// Day 1 keeps only the first challenge entry, and startNew makes the restarted level begin as
    /// new.
    /// </summary>
    public void Reset()
    {
        PlayerProfile.Instance().ResetProfile();
        ResetToDay(1, true);
    }

    /// <summary>
    /// Trims the profile to the first day entries, restores the coins recorded in the entry that is
    /// now current, then forces a reload. When startNew is false, the starting layout flag is set,
    /// so the resumed Begin loads the level's starting layout.
    /// </summary>
    public void ResetToDay(int day, bool startNew = false)
    {
        Analytics.Reset(day, startNew);

        PlayerProfile.Instance().ResetChallengeData(day);

        PlayerProfile.Instance().SetCoins(PlayerProfile.Instance().GetCurrentChallengeData().m_StartingCoins);

        Game.Instance().m_ForceLoad = true;
        Game.Instance().m_LoadStartingLayout = !startNew;
        Game.Instance().StartLevel(Game.Instance().GetCurrentLevelID(), startNew);
    }

    public void StartNewSeason()
    {
        // Raises the season flag, which the restarted level's Begin reads when it resets people.
        PlayerProfile.Instance().AdvanceSeason();

        Game.Instance().m_ForceLoad = true;
        Game.Instance().StartLevel(Game.Instance().GetCurrentLevelID(), true);
    }

    public ChallengeProgressData GetChallengeProgressData()
    {
        var ret = PlayerProfile.Instance().GetCurrentChallengeData();
        return ret;
    }

    public override void End()
    {
        base.End();
        AudioManager.Instance().StopMusic();
    }

    public override void Process()
    {
        base.Process();

        // Managers and the state machine wait for IsFullyLoaded, the same condition OnLoad waits
        // on.
        if (IsFullyLoaded())
        {
            stateMachine.UpdateState();

            spawner.Process();
            questManager.Process();
            moraleManager.Process();
        }
    }

    public override void LateProcess()
    {
        base.LateProcess();
    }

    public override bool ShouldShowLoading()
    {
        if (base.ShouldShowLoading())
            return true;
        
        return false;
    }

    public override void DrawUnityOnGUI()
    {
        base.DrawUnityOnGUI();
    }
}
