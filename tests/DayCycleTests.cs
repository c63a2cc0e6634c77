using System.Collections.Generic;
using StandIn;
using UnityEngine;
using Xunit;

/// <summary>
/// The day cycle; replay, roll back and reset; the season's end; morale and people leaving. The day's game time runs at the profile's clock; PlayerProfile.FastForwardTime moves it
/// on to nightfall.
/// </summary>
public class DayCycleTests : IslandPlay
{
    static void WaitForTheIslandAgain()
    {
        RunUntil(() => ChallengeNow() != ChallengeState.Normal, 60);
        RunUntil(() => ChallengeNow() == ChallengeState.Normal && LoadingScreen.Instance().IsFullyHidden(), 600);
    }

    static int StarsShown(DaySummary summary)
    {
        return summary.stars.FindAll(x => x.gameObject.activeSelf).Count;
    }

    static ResetOptionItem ResetRow(int row)
    {
        return (ResetOptionItem)DaySummary.Instance().resetScrollPanel.items[row];
    }

    /// <summary>
    /// A row of the summary's replay list, then its price on the popup that asks.
    /// </summary>
    static void ChooseResetRow(int row, string price)
    {
        Assert.Equal(price, ResetRow(row).costLabel.text);
        Click(ResetRow(row));
        RunUntil(() => CurrentMenu() == "DaySummaryPopup", 60);
        PressOption(DaySummaryPopup.Instance(), price);
    }

    /// <summary>
    /// One of today's challenges won with one person; Continue once its energy is paid.
    /// </summary>
    static void WinChallenge(CampFire fire, int row)
    {
        QuestData challenge = QuestDatabase.Instance().GetEntry(ScenarioDatabase.Instance().GetScenario(1, Today().GetCurrentDay()).m_Challenges[row]);
        int coins = Profile.GetCoins() - challenge.m_CostCoins + challenge.m_RewardCoins;
        ChooseAtCampFire(fire, row, 1);
        if (CurrentMenu() == "AcceleratePopup")
        {
            Click(AcceleratePopup.Instance().confirm);
        }
        QuestAttemptPanel panel = QuestAttemptPanel.Instance();
        Assert.True(Spin(panel, true, ChanceShown(panel)));
        RunUntil(() => Profile.GetCoins() == coins, 300);
        Click(panel.continueButton);
    }

    [Fact]
    public void EndingTheDayPaysItsRewardsAndStartsTheNext()
    {
        RunIsolated(nameof(EndTheFirstDay));
    }

    void EndTheFirstDay()
    {
        StartPastTheTutorial();
        Assert.False(HUD.Instance().endOfDayButton.activeInHierarchy);

        DaySummary summary = OpenDaySummary();
        Assert.Equal("Day 1 summary", summary.titleLabel.text);
        Assert.Equal(0, StarsShown(summary));
        Assert.Equal(100, Profile.GetCoins());
        Assert.Equal(5, Profile.GetResource("Wood"));

        // Day 1's rewards: 20 energy and 3 wood; then day 2 starts with its whole length.
        StartNextDay();
        Assert.Equal(120, Profile.GetCoins());
        Assert.Equal(8, Profile.GetResource("Wood"));
        Assert.Equal(2, Profile.GetChallengeData().Length);
        Assert.InRange(Today().GetSecondsLeftToday(), 590, 600);
        RunUntil(() => WorldObjectManager.Instance().HasStartingLevelLayout(), 30);
        Assert.Equal(2, Today().GetActiveQuests().Count);
        Assert.True(Today().GetActiveQuests().TrueForAll(x => QuestDatabase.Instance().GetEntry(x).m_DayMax >= 2));
    }

    [Fact]
    public void FinishingEveryChallengeOffersToSkipTheRestOfTheDay()
    {
        RunIsolated(nameof(FinishTheDayEarly));
    }

    void FinishTheDayEarly()
    {
        StartPastTheTutorial();
        CampFire fire = PlaceCampFire();
        WinChallenge(fire, 0);
        WinChallenge(fire, 2);
        // Water needs one more than the island has: bought for 1 mettle.
        WinChallenge(fire, 1);

        // All three done in daylight: the offer to end the day now.
        RunUntil(() => ShownChallengePopup() != null, 300);
        Assert.True(Today().GetSecondsLeftToday() > 0);
        Host.Run(10);
        PressOption(ShownChallengePopup(), "Yes");
        Assert.Equal("DaySummary", CurrentMenu());
        Assert.Equal(0, Today().GetSecondsLeftToday());

        RunUntil(() => DaySummary.Instance().continueButton.activeSelf, 300);
        DaySummary summary = DaySummary.Instance();
        Assert.Equal(3, StarsShown(summary));
        Assert.Equal(3, summary.GetMoraleReward());
        Assert.True(summary.moraleItem.gameObject.activeSelf);
    }

    [Fact]
    public void TheSvgSummaryOpensAtNightAndMovesOnToTheNextDayOrChallenge()
    {
        RunIsolated(nameof(UseTheSvgSummary));
    }

    void UseTheSvgSummary()
    {
        StartPastTheTutorial();
        MenuRoot menus = MenuRoot.Instance();
        Svg.Tap("HUD", "EndOfDayButton");
        Assert.Equal("HUD", menus.GetCurrentMenuName());

        RunOutTheDay();
        Svg.Tap("HUD", "EndOfDayButton");
        RunUntil(() => menus.GetCurrentMenuName() == "DaySummary" && !menus.IsChangingMenu(), 120);
        Svg.Tap("DaySummary", "ConfirmButton");
        RunUntil(() => Today().GetCurrentDay() == 2, 120);
        Assert.Equal("HUD", menus.GetCurrentMenuName());

        // On the last day its confirm leads to the challenge summary, whose confirm leaves for the
        // main menu with no challenge in progress: the level select starts a new one.
        for (int day = 2; day < 5; ++day)
        {
            OpenDaySummary();
            StartNextDay();
        }
        RunOutTheDay();
        Svg.Tap("HUD", "EndOfDayButton");
        RunUntil(() => menus.GetCurrentMenuName() == "DaySummary" && !menus.IsChangingMenu(), 120);
        Svg.Tap("DaySummary", "ConfirmButton");
        RunUntil(() => menus.GetCurrentMenuName() == "ChallengeSummary" && !menus.IsChangingMenu(), 120);
        Assert.Equal(5, Today().GetCurrentDay());
        Svg.Tap("ChallengeSummary", "ConfirmButton");
        FrontEndTests.WaitForMainMenu();
        Svg.Tap("MainMenu", "NewChallengeButton");
        RunUntil(() => menus.GetCurrentMenuName() == "LevelSelect", 10);
        Svg.Tap("LevelSelect", "Level0");
        WaitForTheIslandAgain();
        Assert.True(Game.Instance().IsStartingNewLevel());
        Assert.Equal(1, Today().GetCurrentDay());
        Assert.Single(Profile.GetChallengeData());
    }

    [Fact]
    public void ReplayingTheDayStartsItAgainFromItsMorningForMettle()
    {
        RunIsolated(nameof(ReplayTheDay));
    }

    void ReplayTheDay()
    {
        StartPastTheTutorial();
        CampFire fire = PlaceCampFire();
        WinChallenge(fire, 0);
        Assert.Equal(110, Profile.GetCoins());
        Assert.Equal(21, Profile.GetPremiumCoins());

        OpenDaySummary();
        Assert.Single(DaySummary.Instance().resetScrollPanel.items);
        Assert.Equal("Replay day 1", ResetRow(0).titleLabel.text);
        ChooseResetRow(0, "10");
        WaitForTheIslandAgain();

        // Day 1 again from its start: ReplayDay's 10 mettle paid, the morning's coins and layout back.
        Assert.Equal(11, Profile.GetPremiumCoins());
        Assert.Equal(1, Today().GetCurrentDay());
        Assert.InRange(Today().GetSecondsLeftToday(), 590, 600);
        Assert.Equal(100, Profile.GetCoins());
        Assert.False(Today().GetQuestCompleted("Ch_D1_Fire"));
        Assert.Empty(WorldObjectManager.Instance().GetBuildingsByID("CampFire"));
    }

    [Fact]
    public void RollingBackReturnsToAnEarlierDayAndAResetIsRefusedWithoutMettle()
    {
        RunIsolated(nameof(RollBackADay));
    }

    void RollBackADay()
    {
        StartPastTheTutorial();
        PlaceCampFire();
        OpenDaySummary();
        StartNextDay();
        RunUntil(() => !WorldObjectManager.Instance().IsBusy(), 60);
        PlaceBuilding("Shelter", 20, 4);
        OpenDaySummary();
        StartNextDay();

        // On day 3 the list offers days 1 and 2 (Rollback_1 and _2: 5 and 10 mettle) and a replay.
        OpenDaySummary();
        Assert.Equal(3, DaySummary.Instance().resetScrollPanel.items.Count);
        Assert.Equal("Day 1", ResetRow(0).titleLabel.text);
        Assert.Equal("5", ResetRow(0).costLabel.text);
        Assert.Equal("Replay day 3", ResetRow(2).titleLabel.text);
        ChooseResetRow(1, "10");
        WaitForTheIslandAgain();

        // Back to day 2's morning: its coins and the layout saved then, with the campfire and
        // without the shelter built later.
        Assert.Equal(10, Profile.GetPremiumCoins());
        Assert.Equal(2, Profile.GetChallengeData().Length);
        Assert.Equal(2, Today().GetCurrentDay());
        Assert.Equal(120, Profile.GetCoins());
        Assert.Single(WorldObjectManager.Instance().GetBuildingsByID("CampFire"));
        Assert.Empty(WorldObjectManager.Instance().GetBuildingsByID("Shelter"));

        // Resetting the game costs ResetGame's 20: with 10 the shop opens and nothing changes.
        OpenDaySummary();
        Click(DaySummary.Instance().transform.Find("ResetButton"));
        RunUntil(() => CurrentMenu() == "DaySummaryPopup", 60);
        PressOption(DaySummaryPopup.Instance(), "Yes");
        Host.Run(30);
        PressOption(DaySummaryPopup.Instance(), "20");
        Assert.Equal("InAppPurchasePopup", CurrentMenu());
        Assert.Equal(10, Profile.GetPremiumCoins());
        Assert.Equal(2, Today().GetCurrentDay());
    }

    [Fact]
    public void ResettingTheGameStartsANewChallengeWithNewPeople()
    {
        RunIsolated(nameof(ResetTheGame));
    }

    void ResetTheGame()
    {
        StartPastTheTutorial();
        OpenDaySummary();
        StartNextDay();

        // Day 2 wears morale down; a reset brings new people.
        OpenDaySummary();
        Assert.True(People()[0].GetSkillLevel("Morale") < 10);
        Click(DaySummary.Instance().transform.Find("ResetButton"));
        RunUntil(() => CurrentMenu() == "DaySummaryPopup", 60);
        PressOption(DaySummaryPopup.Instance(), "Yes");
        Host.Run(30);
        PressOption(DaySummaryPopup.Instance(), "20");
        WaitForTheIslandAgain();

        Assert.Equal(1, Profile.Season);
        Assert.Single(Profile.GetChallengeData());
        Assert.Equal(1, Today().GetCurrentDay());
        Assert.Equal(100, Profile.GetCoins());
        Assert.Equal(20, People().Count);
        Assert.True(People().TrueForAll(x => x.GetSkillLevel("Morale") == 10));

        // Its first day ends as any other, at the HUD's end-of-day button.
        OpenDaySummary();
    }

    [Fact]
    public void TheLastDayLeadsToTheSeasonSummaryAndTheNextSeason()
    {
        RunIsolated(nameof(PlayASeason));
    }

    void PlayASeason()
    {
        StartPastTheTutorial();
        WinChallenge(PlaceCampFire(), 0);
        for (int day = 1; day < 5; ++day)
        {
            OpenDaySummary();
            StartNextDay();
        }
        OpenDaySummary();
        Click(DaySummary.Instance().continueButton);
        Assert.Equal("SeasonSummary", CurrentMenu());

        // One challenge won of the season's 5 days x 3.
        SeasonSummary season = (SeasonSummary)MenuSystem.Instance().GetCurrentScreen();
        RunUntil(() => season.continueButton.activeSelf, 600);
        Assert.Equal("1/15", season.completeText.text);
        string reward = season.rewardName.text;
        Assert.NotEqual(string.Empty, reward);
        int staying = People().FindAll(x => !x.IsDead() && !x.m_IsLeaving).Count;
        Click(season.continueButton);
        Host.Run(10);
        PressOption((Component)Object.FindObjectsOfType(typeof(GenericPopup))[0], "Yes");
        WaitForTheIslandAgain();

        Assert.Equal(2, Profile.Season);
        Assert.Equal(1, Today().GetCurrentDay());
        Assert.Single(Profile.GetChallengeData());
        SeasonHistory first = Profile.GetSeasonHistory(1);
        Assert.Equal(1, first.m_Stars);
        Assert.Equal(staying, first.m_People);
        Assert.True(staying < 20);

        // Those who left come back as newcomers; everyone starts with full morale.
        Assert.True(People().TrueForAll(x => !x.IsDead() && x.GetSkillLevel("Morale") == 10));
        RunOutTheDay();
        RunUntil(() => HUD.Instance().endOfDayButton.activeInHierarchy, 60);

        // Settings' history lists it.
        Click(GameObject.Find("SettingsButton"));
        Click(GameObject.Find("HistoryButton"));
        HistoryItem row = (HistoryItem)((Settings)MenuSystem.Instance().GetCurrentScreen()).scroll.items[1];
        Assert.Equal("1", row.dayText.text);
        Assert.Equal("1/15", row.starsText.text);
        Assert.Equal(staying + "/20", row.peopleText.text);
        Assert.Equal(reward, row.unlockText.text);
    }

    [Fact]
    public void MoraleFallsFromDayTwoAndABoostKeepsALeaverHome()
    {
        RunIsolated(nameof(KeepALeaver));
    }

    void KeepALeaver()
    {
        StartPastTheTutorial();

        // MoraleDepletionActiveFromDay is 2: a whole first day leaves everyone at 10.
        OpenDaySummary();
        Assert.True(People().TrueForAll(x => x.GetSkillLevel("Morale") == 10));
        StartNextDay();

        // Then 10 % goes every quarter of the day (MoraleDepletionRate 25).
        Profile.FastForwardTime(300);
        Host.Step();
        Assert.True(People().TrueForAll(x => Mathf.Approximately(x.GetSkillLevel("Morale"), 8.1f)));
        OpenDaySummary();
        StartNextDay();

        // Late on day 3 the second person starts a minute's harvest that runs on into the night.
        Profile.FastForwardTime(Today().GetSecondsLeftToday() - 30);
        Building forest = StartWoodHarvest(People()[1]);
        Click(AcceleratePopup.Instance().cancel);
        // A tap on the second person, at work in the forest, picks their card.
        RunUntil(() => (People()[1].GetAICharacter().transform.position - forest.transform.position).magnitude < 6f, 600);
        Host.Input.MousePosition = CameraController.GetInstance().GetCamera().WorldToScreenPoint(People()[1].GetAICharacter().transform.position + new Vector3(0f, 0.9f, 0f));
        Host.Input.SetMouseButton(0, true);
        Host.Step();
        Host.Input.SetMouseButton(0, false);
        Host.Step();
        Assert.Equal(People()[1].Name, CharacterMenu.Instance().buttonName.text);

        // Day 3 ends at 4.3: a 10 % chance each to leave. The device's numbers are seeded so the
        // first two people go.
        RunOutTheDay();
        RunUntil(() => HUD.Instance().endOfDayButton.activeInHierarchy, 60);
        float morale = People()[0].GetSkillLevel("Morale");
        int chance = GameSettingsDatabase.Instance().GetLeaveChance(morale, 10);
        Assert.Equal(10, chance);
        int seed = 0;
        while (true)
        {
            Random.InitState(seed);
            if (Random.Range(0, 100) < chance && Random.Range(0, 100) < chance)
            {
                break;
            }
            ++seed;
        }
        Random.InitState(seed);
        DaySummary summary = PressEndOfDay();
        Person kept = People()[0];
        Person gone = People()[1];
        Assert.True(kept.m_IsLeaving && gone.m_IsLeaving);

        // A boost costs PC_ToSaveACharacter x day: 15 mettle on day 3.
        SummaryPersonMenuItem row = (SummaryPersonMenuItem)summary.scrollPanel.items[0];
        Click(row.boostButton);
        Assert.Equal("AcceleratePopup", CurrentMenu());
        Assert.Equal("15", AcceleratePopup.Instance().mettleCost.text);
        Click(AcceleratePopup.Instance().confirm);
        Assert.Equal(5, Profile.GetPremiumCoins());
        Assert.False(kept.m_IsLeaving);
        Assert.Equal(morale + 5, kept.GetSkillLevel("Morale"), 3);
        Assert.False(row.boostButton.activeSelf);

        // The second boost is 15 again, more than the 5 left.
        Click(((SummaryPersonMenuItem)summary.scrollPanel.items[1]).boostButton);
        Click(AcceleratePopup.Instance().confirm);
        Assert.Equal("InAppPurchasePopup", CurrentMenu());
        Click(IAPMenu.Instance().transform.Find("Content/CloseButton"));
        Click(AcceleratePopup.Instance().cancel);
        Assert.True(gone.m_IsLeaving);

        // The boat takes the leaver, gone on day 3, and the harvest left behind ends; the boosted
        // one stays.
        Assert.True(forest.HasInProgressSpecialAction());
        StartNextDay();
        Assert.True(gone.IsDead());
        Assert.Equal(3, gone.m_DayLeft);
        Assert.False(forest.HasInProgressSpecialAction());
        Assert.Null(gone.GetAllocatedBuilding());
        Assert.False(kept.IsDead());

        // The card picked before the boat opens on the first one left, who can be renamed.
        CharacterMenu menu = CharacterMenu.Instance();
        Click(menu.characterButton);
        Assert.Equal(kept.Name, menu.nameLabel.text);
        Click(menu.contentAnchor.transform.Find("EditButton").gameObject);
        menu.nameInput.text = "Robinson";
        menu.nameInput.onEndEdit.Invoke(menu.nameInput.text);
        Assert.Equal("Robinson", kept.Name);
    }
}
