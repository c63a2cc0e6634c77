using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// What the quest and day tests share: a player back on the island after the first-play tutorial
/// (the profile's tutorial progress marks the rails and every one-off hint done, as a saved game of
/// such a player holds), with a campfire built; taps on the world and on uGUI buttons; the steps of
/// a campfire attempt; the end of a day. The day's game time runs at the profile's clock;
/// PlayerProfile.FastForwardTime moves it on to nightfall.
/// </summary>
public abstract class IslandPlay : GameStart
{
    const int AllHints = 16383;

    protected static PlayerProfile Profile
    {
        get { return PlayerProfile.Instance(); }
    }

    protected static SceneControllerChallengeIsland StartPastTheTutorial()
    {
        Player.Scenes.Start();
        RunUntil(() => GameState() == "eGameState_LoadFullMenus1", 2000);
        Profile.m_TutorialProgress["rails"] = (int)TutorialStateRails.RailsSequence.Finished;
        Profile.m_TutorialProgress["simple"] = AllHints;
        RunUntil(() => GameState() == "eIdle" && ChallengeNow() == ChallengeState.Normal, 2000);
        RunUntil(() => LoadingScreen.Instance().IsFullyHidden(), 300);
        return Island();
    }

    /// <summary>
    /// A building as a saved layout holds one the player built.
    /// </summary>
    protected static Building PlaceBuilding(string id, int x, int z)
    {
        Building building = WorldObjectManager.Instance().LoadBuildingFromJSON(JObject.Parse("{\"DatabaseID\":\"" + id + "\",\"XPos\":" + x + ",\"ZPos\":" + z + "}"));
        Host.Step();
        return building;
    }

    protected static CampFire PlaceCampFire()
    {
        return (CampFire)PlaceBuilding("CampFire", 50, -6);
    }

    protected static Building FindBuilding(string id)
    {
        return WorldObjectManager.Instance().GetBuildingsByID(id)[0];
    }

    /// <summary>
    /// A finger down and up on the building, through the island's camera, where the player sees
    /// it: a villager in front takes the tap, as on a phone, so the player taps a part of the
    /// building that no one hides, or again once people have moved.
    /// </summary>
    protected static void Tap(Building building)
    {
        Camera camera = CameraController.GetInstance().GetCamera();
        for (int tries = 0; tries < 10 && WorldObjectManager.Instance().GetSelectedBuilding() != building; ++tries)
        {
            Vector3 spot = building.transform.position;
            Bounds box = building.GetComponentInChildren<Collider>().bounds;
            for (int i = 0; i < 27; ++i)
            {
                Vector3 point = box.center + Vector3.Scale(box.extents * 0.9f, new Vector3(i % 3 - 1, i / 3 % 3 - 1, i / 9 - 1));
                RaycastHit hit;
                if (Physics.Raycast(camera.ScreenPointToRay(camera.WorldToScreenPoint(point)), out hit) && hit.collider.GetComponentInParent<Building>() == building)
                {
                    spot = point;
                    break;
                }
            }
            Host.Input.MousePosition = camera.WorldToScreenPoint(spot);
            Host.Input.SetMouseButton(0, true);
            Host.Step();
            Host.Input.SetMouseButton(0, false);
            Host.Step();
            Host.Run(tries);
        }
    }

    /// <summary>
    /// A press on a button the player can see.
    /// </summary>
    protected static void Click(Component target)
    {
        Phone.Press(target.gameObject);
    }

    protected static void Click(GameObject target)
    {
        Click(target.transform);
    }

    /// <summary>
    /// Presses the option with this label among a popup's buttons.
    /// </summary>
    protected static void PressOption(Component popup, string label)
    {
        foreach (GenericPopupButton option in popup.GetComponentsInChildren<GenericPopupButton>())
        {
            if (option.label.text == label)
            {
                Click(option);
                return;
            }
        }
        Assert.Fail("no option " + label);
    }

    protected static string CurrentMenu()
    {
        return MenuSystem.Instance().GetCurrentMenuName();
    }

    protected static ChallengeProgressData Today()
    {
        return Profile.GetCurrentChallengeData();
    }

    protected static List<Person> People()
    {
        return Jet.Singleton<PeopleManager>.Instance().GetAllPeople();
    }

    /// <summary>
    /// Taps the campfire, picks the quest menu's row and the first people offered, and starts:
    /// the attempt panel opens when nothing is missing.
    /// </summary>
    protected static void ChooseAtCampFire(CampFire fire, int row, int people)
    {
        Tap(fire);
        Assert.Equal("QuestMenu", CurrentMenu());
        RunUntil(() => !QuestMenu.Instance().scrollPanel.Animating, 60);
        Click(QuestMenu.Instance().scrollPanel.items[row]);
        Assert.Equal("TaskAssignMenu", CurrentMenu());
        ItemScrollPanel offered = TaskAssignMenu.Instance().scrollPanel;
        for (int i = 0; i < people; ++i)
        {
            RunUntil(() => !offered.Animating, 60);
            // A chosen row goes to the bottom of the list; the next best is first again.
            Click(offered.items[0]);
        }
        Click(TaskAssignMenu.Instance().startTaskButton);
    }

    protected static QuestAttemptPanel Attempt(CampFire fire, int row, int people)
    {
        ChooseAtCampFire(fire, row, people);
        Assert.Equal("QuestAttemptPanel", CurrentMenu());
        return QuestAttemptPanel.Instance();
    }

    /// <summary>
    /// Presses Start with the device's random numbers seeded so the roll lands on the wanted side
    /// of the chance, then waits for the outcome's buttons. True when the attempt was won.
    /// </summary>
    protected static bool Spin(QuestAttemptPanel panel, bool win, int chance)
    {
        Phone.AssertCanTouch(panel.startButton.GetComponent<Button>());
        int seed = 0;
        while (true)
        {
            Random.InitState(seed);
            if ((Random.Range(0, 100) < chance) == win)
            {
                break;
            }
            ++seed;
        }
        Random.InitState(seed);
        Click(panel.startButton);
        RunUntil(() => panel.continueButton.activeSelf || panel.retryButton.activeSelf, 600);
        return panel.continueButton.activeSelf;
    }

    /// <summary>
    /// The quest menu's row showing this quest.
    /// </summary>
    protected static ScrollMenuItem QuestRow(string id)
    {
        string title = QuestDatabase.Instance().GetEntry(id).GetLocalisedTitle();
        return QuestMenu.Instance().scrollPanel.items.Find(x => x is QuestMenuItem && ((QuestMenuItem)x).label.text == title);
    }

    protected static int ChanceShown(QuestAttemptPanel panel)
    {
        return int.Parse(panel.chanceValueLabel.text.TrimEnd('%'));
    }

    /// <summary>
    /// Taps the building and presses its context button with this (phrase) label.
    /// </summary>
    protected static void ContextButton(Building building, string label)
    {
        Tap(building);
        Host.Step();
        string text = SyraDex.DictionaryManager.GetPhraseFromDefultDictionary(label);
        foreach (global::ContextButton button in Object.FindObjectsOfType(typeof(global::ContextButton)))
        {
            if (button.gameObject.activeInHierarchy && button.label.text == (string.IsNullOrEmpty(text) ? label : text))
            {
                Click(button);
                return;
            }
        }
        Assert.Fail("no context button " + label);
    }

    /// <summary>
    /// The forest's wood harvest, started with this person, or the first offered.
    /// </summary>
    protected static Building StartWoodHarvest(Person person = null)
    {
        Building forest = FindBuilding("A_Forest_EntryPoint_10x10");
        ContextButton(forest, HarvestDatabase.Instance().GetEntry("HarvestWood").GetLocalisedName());
        Assert.Equal("TaskAssignMenu", CurrentMenu());
        RunUntil(() => !TaskAssignMenu.Instance().scrollPanel.Animating, 60);
        List<ScrollMenuItem> offered = TaskAssignMenu.Instance().scrollPanel.items;
        Click(person == null ? offered[0] : offered.Find(x => ((PersonMenuItem)x).nameLabel.text == person.Name));
        Click(TaskAssignMenu.Instance().startTaskButton);
        return forest;
    }

    protected static void RunOutTheDay()
    {
        Profile.FastForwardTime(Today().GetSecondsLeftToday());
        Host.Step();
    }

    /// <summary>
    /// At nightfall the HUD's end-of-day button opens the summary; its reveal ends with Continue.
    /// </summary>
    protected static DaySummary OpenDaySummary()
    {
        RunOutTheDay();
        return PressEndOfDay();
    }

    protected static DaySummary PressEndOfDay()
    {
        RunUntil(() => HUD.Instance().endOfDayButton.activeInHierarchy, 60);
        Click(HUD.Instance().endOfDayButton);
        Assert.Equal("DaySummary", CurrentMenu());
        RunUntil(() => DaySummary.Instance().continueButton.activeSelf, 300);
        return DaySummary.Instance();
    }

    protected static ChallengePopup ShownChallengePopup()
    {
        Object[] popups = Object.FindObjectsOfType(typeof(ChallengePopup));
        return popups.Length == 1 ? (ChallengePopup)popups[0] : null;
    }

    /// <summary>
    /// Continue at the summary (confirming it when people leave, then the boat takes them), and OK
    /// on the new day's popup; the night turns to morning.
    /// </summary>
    protected static void StartNextDay()
    {
        int day = Today().GetCurrentDay();
        bool leaving = Jet.Singleton<PeopleManager>.Instance().PeopleLeavingCount() > 0;
        Click(DaySummary.Instance().continueButton);
        if (leaving)
        {
            RunUntil(() => CurrentMenu() == "DaySummaryPopup" && DaySummaryPopup.Instance().IsVisible(), 60);
            PressOption(DaySummaryPopup.Instance(), "OK");
        }
        RunUntil(() => ChallengeNow() == ChallengeState.NewDay && ShownChallengePopup() != null, 1500);
        Host.Run(10);
        PressOption(ShownChallengePopup(), "OK");
        RunUntil(() => Today().GetCurrentDay() == day + 1 && ChallengeNow() == ChallengeState.Normal, 120);
    }

    protected static float TotalSkill(string skill)
    {
        float total = 0;
        foreach (Person person in People())
        {
            total += person.GetSkillLevel(skill);
        }
        return total;
    }
}

/// <summary>
/// Quests and daily challenges at the campfire, and spending mettle to speed up or buy what is
/// missing.
/// </summary>
public class QuestTests : IslandPlay
{
    [Fact]
    public void WinningAChallengeAtTheCampfirePaysItsRewards()
    {
        RunIsolated(nameof(WinAChallenge));
    }

    void WinAChallenge()
    {
        StartPastTheTutorial();
        CampFire fire = PlaceCampFire();
        Tap(fire);

        // Today's three challenges come first, then the two quests active on day 1.
        List<ScrollMenuItem> rows = QuestMenu.Instance().scrollPanel.items;
        Assert.Equal(5, rows.Count);
        Assert.True(rows.GetRange(0, 3).TrueForAll(x => x is ChallengeMenuItem));
        Assert.True(rows.GetRange(3, 2).TrueForAll(x => x is QuestMenuItem));

        // "Ch_D1_Fire": a leader, 2 wood; 70 %; pays 10 energy, 1 mettle, 1 morale and 1 skill.
        float leadership = TotalSkill("Leadership");
        QuestAttemptPanel panel = Attempt(fire, 0, 1);
        Assert.Equal("70%", panel.chanceValueLabel.text);
        Assert.True(Spin(panel, true, 70));
        RunUntil(() => Profile.GetCoins() == 110, 200);

        Assert.Equal(3, Profile.GetResource("Wood"));
        Assert.Equal(21, Profile.GetPremiumCoins());
        Assert.Equal(leadership + 1, TotalSkill("Leadership"));
        Assert.True(Today().GetQuestCompleted("Ch_D1_Fire"));

        Click(panel.continueButton);
        Assert.Equal("HUD", CurrentMenu());

        // Back at the fire the challenge is marked done, and choosing it again starts nothing.
        Tap(fire);
        ChallengeMenuItem done = (ChallengeMenuItem)QuestMenu.Instance().scrollPanel.items[0];
        Assert.True(done.completedIcon.activeSelf);
        RunUntil(() => !QuestMenu.Instance().scrollPanel.Animating, 60);
        Click(done);
        Host.Run(2);
        Assert.Equal("QuestMenu", CurrentMenu());

        // A second attempt with more people than the first shows each of them.
        panel = Attempt(fire, QuestMenu.Instance().scrollPanel.items.IndexOf(QuestRow("Q_Forage")), 3);
        Assert.Equal(3, panel.personIcons.Select(icon => icon.GetComponentInChildren<Text>()).Where(label => label != null).Select(label => label.text).Intersect(People().Select(p => p.Name)).Count());
    }

    [Fact]
    public void ALostSpinIsRetriedForAnAdWithABetterChance()
    {
        RunIsolated(nameof(RetryALostSpin));
    }

    void RetryALostSpin()
    {
        StartPastTheTutorial();
        CampFire fire = PlaceCampFire();

        // "Q_Forage": 80 %, and 15 more for a team of four; makes 3 berries.
        Tap(fire);
        int row = QuestMenu.Instance().scrollPanel.items.IndexOf(QuestRow("Q_Forage"));
        QuestAttemptPanel panel = Attempt(fire, row, 4);
        Assert.Equal(95, ChanceShown(panel));
        Assert.False(Spin(panel, false, 95));
        Assert.Equal("5", panel.retryButton.GetComponentInChildren<Text>().text);
        Host.Step();
        Assert.True(panel.adButton.activeSelf);

        // The ad grants the retry's 5 mettle, the retry spends them and spins again, 5 % better.
        Click(panel.adButton);
        Host.Run(3);
        Assert.Equal(20, Profile.GetPremiumCoins());
        Assert.Equal(100, ChanceShown(panel));
        RunUntil(() => panel.continueButton.activeSelf, 600);
        Assert.Equal(5, Profile.GetResource("Berries"));
        Assert.DoesNotContain("Q_Forage", Today().GetActiveQuests());
    }

    [Fact]
    public void WithoutMettleALostChallengeEndsUndone()
    {
        RunIsolated(nameof(LoseWithoutMettle));
    }

    void LoseWithoutMettle()
    {
        StartPastTheTutorial();
        CampFire fire = PlaceCampFire();
        Profile.SetPremiumCoins(4);

        QuestAttemptPanel panel = Attempt(fire, 0, 1);
        Assert.False(Spin(panel, false, 70));

        // Four mettle do not pay the retry's 5: the shop opens instead.
        Click(panel.retryButton);
        Assert.Equal("InAppPurchasePopup", CurrentMenu());
        Assert.Equal(4, Profile.GetPremiumCoins());
        Assert.Equal(70, ChanceShown(panel));
        Click(IAPMenu.Instance().transform.Find("Content/CloseButton"));

        // Giving up keeps what the attempt used: the 2 wood are gone, the challenge is not done.
        Click(panel.cancelButton);
        RunUntil(() => CurrentMenu() == "TaskAssignMenu", 120);
        Assert.Equal(3, Profile.GetResource("Wood"));
        Assert.False(Today().GetQuestCompleted("Ch_D1_Fire"));
    }

    [Fact]
    public void BiggerTeamsRaiseTheChanceShown()
    {
        RunIsolated(nameof(AddPeopleToAChallenge));
    }

    void AddPeopleToAChallenge()
    {
        StartPastTheTutorial();
        Tap(PlaceCampFire());
        RunUntil(() => !QuestMenu.Instance().scrollPanel.Animating, 60);
        Click(QuestMenu.Instance().scrollPanel.items[0]);
        TaskAssignMenu menu = TaskAssignMenu.Instance();
        Assert.False(menu.startTaskButton.interactable);

        // "Ch_D1_Fire" starts at 70 %; each of up to five people adds the team bonus.
        int[] expected = { 70, 75, 80, 85, 90 };
        for (int i = 0; i < expected.Length; ++i)
        {
            RunUntil(() => !menu.scrollPanel.Animating, 60);
            Click(menu.scrollPanel.items[0]);
            Assert.EndsWith(" " + expected[i] + "%", " " + menu.timeLabel.text.Split(':')[1].Trim());
        }
        RunUntil(() => !menu.scrollPanel.Animating, 60);
        Assert.False(menu.AssignPerson(menu.scrollPanel.items[0], 0));
        Assert.True(menu.startTaskButton.interactable);
    }

    [Fact]
    public void ADismissedQuestIsReplacedAfterTheCooldown()
    {
        RunIsolated(nameof(DismissAQuest));
    }

    void DismissAQuest()
    {
        StartPastTheTutorial();
        Tap(PlaceCampFire());
        Click(QuestRow("Q_Explore").transform.Find("RemoveButton"));
        Host.Step();
        Assert.Equal(4, QuestMenu.Instance().scrollPanel.items.Count);
        Assert.Equal(new List<string> { "Q_Forage" }, Today().GetActiveQuests());

        // QUEST_COOLDOWN_TIME_SEC is 60: half way nothing comes, then the day's only other quest.
        Host.Run(30 * 30);
        Assert.Single(Today().GetActiveQuests());
        Host.Run(30 * 31);
        Assert.Equal(2, Today().GetActiveQuests().Count);
        Assert.Contains("Q_Explore", Today().GetActiveQuests());
    }

    [Fact]
    public void ExploringStartsMiningTheRocksWithTheSameTeam()
    {
        RunIsolated(nameof(ExploreAndFollowOn));
    }

    void ExploreAndFollowOn()
    {
        StartPastTheTutorial();
        CampFire fire = PlaceCampFire();
        Building rocks = FindBuilding("A_Rocks_4x4");
        Assert.False(rocks.HasInProgressSpecialAction());

        // "Q_Explore": one use, 50 %, finds 2 stone; its follow-on is the rocks' "MineStone".
        Tap(fire);
        int row = QuestMenu.Instance().scrollPanel.items.IndexOf(QuestRow("Q_Explore"));
        QuestAttemptPanel panel = Attempt(fire, row, 1);
        Assert.True(Spin(panel, true, 50));
        Click(panel.continueButton);

        Assert.Equal(2, Profile.GetResource("Stone"));
        Assert.True(Today().GetQuestCompleted("Q_Explore"));
        Assert.True(rocks.GetComponent<HarvestBuilding>().HarvestEnabled);
        Assert.True(rocks.HasInProgressSpecialAction());
        Assert.Single(People().FindAll(x => x.GetAllocatedBuilding() == rocks));
    }

    [Fact]
    public void AFollowOnLeavesStoneWaitingAtTheRocksToBeCollected()
    {
        RunIsolated(nameof(ExploreWhileTheRocksWait));
    }

    void ExploreWhileTheRocksWait()
    {
        StartPastTheTutorial();
        CampFire fire = PlaceCampFire();
        HarvestBuilding rocks = FindBuilding("A_Rocks_4x4").GetComponent<HarvestBuilding>();
        rocks.HarvestEnabled = true;
        Person miner = People()[People().Count - 1];
        rocks.StartTask(HarvestDatabase.Instance().GetEntry("MineStone"), new List<Person> { miner });
        Host.FrameStep = 1f;
        RunUntil(() => rocks.HasHarvestAction(), 300);
        Host.FrameStep = 1f / 30f;

        // The follow-on only takes rocks with no task: the stone waiting there is not thrown away.
        Tap(fire);
        int row = QuestMenu.Instance().scrollPanel.items.IndexOf(QuestRow("Q_Explore"));
        QuestAttemptPanel panel = Attempt(fire, row, 1);
        Assert.True(Spin(panel, true, 50));
        Click(panel.continueButton);

        Assert.True(rocks.HasHarvestAction());
        Assert.Equal(new List<Person> { miner }, People().FindAll(x => x.GetAllocatedBuilding() == rocks));
    }

    [Fact]
    public void AChallengeNeedingABuildingIsRefusedWithoutIt()
    {
        RunIsolated(nameof(NeedAShelter));
    }

    void NeedAShelter()
    {
        StartPastTheTutorial();
        CampFire fire = PlaceCampFire();
        OpenDaySummary();
        StartNextDay();

        // Day 2's "Ch_D2_Roof" asks for a shelter; the island has none.
        ChooseAtCampFire(fire, 2, 1);
        Assert.Equal("TaskAssignMenu", CurrentMenu());
        GenericPopup popup = (GenericPopup)Object.FindObjectsOfType(typeof(GenericPopup))[0];
        Assert.Equal("SHELTER required!", popup.messageLabel.text);
        Assert.Equal(8, Profile.GetResource("Wood"));
    }

    [Fact]
    public void WhatIsMissingIsBoughtForMettleAndTheChallengeGoesAhead()
    {
        RunIsolated(nameof(BuyMissingWater));
    }

    void BuyMissingWater()
    {
        StartPastTheTutorial();
        CampFire fire = PlaceCampFire();

        // With no energy, "Q_Explore"'s 5 are priced at COIN_TO_PREMIUM 0.1: 0.5, rounded up to 1.
        Profile.SetCoins(0);
        Tap(fire);
        ChooseAtCampFire(fire, QuestMenu.Instance().scrollPanel.items.IndexOf(QuestRow("Q_Explore")), 1);
        Assert.Equal("AcceleratePopup", CurrentMenu());
        Assert.Equal("1", AcceleratePopup.Instance().mettleCost.text);
        Assert.True(AcceleratePopup.Instance().energyResource.gameObject.activeSelf);
        Assert.False(AcceleratePopup.Instance().resource1.gameObject.activeSelf);
        Click(AcceleratePopup.Instance().cancel);
        Assert.Equal("TaskAssignMenu", CurrentMenu());
        Assert.Equal(20, Profile.GetPremiumCoins());
        Profile.SetCoins(100);
        Click(TaskAssignMenu.Instance().transform.Find("Content/CancelButton"));
        Assert.Equal("QuestMenu", CurrentMenu());
        Host.Run(30);

        // "Ch_D1_Water" takes 3 water; the island starts with 2. One more is a 30 s "CollectWater"
        // run (it makes 3) at SECOND_TO_PREMIUM 0.02: 0.6, rounded up to 1 mettle.
        ChooseAtCampFire(fire, 1, 1);
        Assert.Equal("AcceleratePopup", CurrentMenu());
        AcceleratePopup popup = AcceleratePopup.Instance();
        Assert.Equal("1", popup.mettleCost.text);
        Assert.True(popup.resource1.gameObject.activeSelf);

        Click(popup.confirm);
        Assert.Equal(19, Profile.GetPremiumCoins());
        Assert.Equal(3, Profile.GetResource("Water"));
        Assert.Equal("QuestAttemptPanel", CurrentMenu());
    }

    [Fact]
    public void SpeedingUpATaskIsPricedByItsTimeLeftAndRefusedWithoutMettle()
    {
        RunIsolated(nameof(SpeedUpAHarvest));
    }

    void SpeedUpAHarvest()
    {
        StartPastTheTutorial();
        Profile.SetPremiumCoins(1);
        Building forest = StartWoodHarvest();
        Host.Run(30);
        Assert.True(forest.HasInProgressSpecialAction());

        // "HarvestWood" takes a minute: at 0.02 a second under a minute left costs 2 mettle.
        ContextButton(forest, "SPEED_UP");
        Assert.Equal("AcceleratePopup", CurrentMenu());
        AcceleratePopup popup = AcceleratePopup.Instance();
        Assert.Equal("2", popup.mettleCost.text);
        Click(popup.confirm);
        Assert.Equal("InAppPurchasePopup", CurrentMenu());
        Assert.Equal(1, Profile.GetPremiumCoins());
        Assert.True(forest.HasInProgressSpecialAction());
        Click(IAPMenu.Instance().transform.Find("Content/CloseButton"));

        // Under 50 seconds left it costs 1, and the price shown is the one charged.
        RunUntil(() => popup.mettleCost.text == "1", 1800);
        Click(popup.confirm);
        Assert.Equal("HUD", CurrentMenu());
        Assert.Equal(0, Profile.GetPremiumCoins());
        Assert.False(forest.HasInProgressSpecialAction());
    }

    [Fact]
    public void ATaskRunningPastNightfallOffersTheEndOfDaySpeedUp()
    {
        RunIsolated(nameof(HarvestLateInTheDay));
    }

    void HarvestLateInTheDay()
    {
        StartPastTheTutorial();
        Profile.FastForwardTime(Today().GetSecondsLeftToday() - 30);
        Building forest = StartWoodHarvest();

        // A minute's harvest with half a minute of daylight left: finishing it now costs 2, and
        // within INCENTIVISED_ADVERT_MAX_PREMIUM_COST an ad does it instead.
        Assert.Equal("AcceleratePopup", CurrentMenu());
        Assert.Equal("2", AcceleratePopup.Instance().mettleCost.text);
        Host.Step();
        Click(AcceleratePopup.Instance().AdButton);
        Host.Run(3);
        Assert.Equal(20, Profile.GetPremiumCoins());
        Assert.False(forest.HasInProgressSpecialAction());
    }
}
