using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using StandIn;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Plays the island as a player's fingers do: popup buttons, taps on buildings and on the buttons
/// over them, the context menu, the task screen's rows and slots, the build menu's drag.
/// </summary>
public abstract class TaskPlay : GameStart
{
    protected static readonly Vector3 CampfireSpot = new Vector3(53.5f, 1f, -5.5f);
    protected static readonly Vector3 ShelterSpot = new Vector3(15f, 1f, 3f);

    /// <summary>
    /// Reads a field the game keeps to itself (declared on the object's class or a base).
    /// </summary>
    protected static T Private<T>(object target, string field)
    {
        for (System.Type type = target.GetType(); type != null; type = type.BaseType)
        {
            FieldInfo info = type.GetField(field, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
            if (info != null)
            {
                return (T)info.GetValue(target);
            }
        }
        throw new System.MissingFieldException(target.GetType().Name + "." + field);
    }

    /// <summary>
    /// The uGUI popups on screen, oldest first (one closing is already gone from the list).
    /// </summary>
    protected static List<GameObject> Popups()
    {
        return (List<GameObject>)typeof(MenuSystem).GetField("activePopups", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
    }

    protected static bool ClickPopup(string label)
    {
        foreach (GenericPopupButton option in Popups().SelectMany(p => p.GetComponentsInChildren<GenericPopupButton>()))
        {
            if (option.label.text == label)
            {
                Phone.Press(option.GetComponent<Button>());
                Host.Run(15);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Reads the tutorial's and the hints' pages to the end.
    /// </summary>
    protected static void ReadPopups()
    {
        for (int page = 0; page < 8 && (ClickPopup("Next") || ClickPopup("OK")); ++page)
        {
        }
    }

    protected static void RunUntilPopup()
    {
        RunUntil(() => Popups().Count > 0, 900);
    }

    protected static void Tap(Vector3 world)
    {
        Vector3 screen = CameraController.GetInstance().GetCamera().WorldToScreenPoint(world);
        Host.Input.MousePosition = new Vector2(screen.x, screen.y);
        Host.Input.SetMouseButton(0, true);
        Host.Step();
        Host.Input.SetMouseButton(0, false);
        Host.Step();
    }

    /// <summary>
    /// A tap on the button over a building: it floats 3 units above it.
    /// </summary>
    protected static void Collect(Building building)
    {
        Tap(building.transform.position + Vector3.up * 3f);
        Host.Run(5);
    }

    protected static Building Find(string id)
    {
        return Jet.Singleton<WorldObjectManager>.Instance().GetBuildingsByID(id)[0];
    }

    protected static Building Selected()
    {
        return Jet.Singleton<WorldObjectManager>.Instance().GetSelectedBuilding();
    }

    static IEnumerable<ContextButton> ContextButtons()
    {
        return Object.FindObjectsOfType(typeof(ContextButton)).Cast<ContextButton>().Where(b => b.gameObject.activeSelf);
    }

    /// <summary>
    /// The ids of the context buttons shown for the selected building.
    /// </summary>
    protected static List<string> Context()
    {
        return ContextButtons().Select(b => Private<HUDContextButtonData>(b, "contextButtonData").m_ID).ToList();
    }

    protected static void PressContext(string id)
    {
        Phone.Press(ContextButtons().First(b => Private<HUDContextButtonData>(b, "contextButtonData").m_ID == id).GetComponent<Button>());
        Host.Run(10);
    }

    /// <summary>
    /// Selects the building and presses one of its context buttons.
    /// </summary>
    protected static void Order(Building building, string id)
    {
        Tap(building.transform.position);
        Host.Run(3);
        PressContext(id);
    }

    protected static TaskAssignMenu Menu()
    {
        return TaskAssignMenu.Instance();
    }

    /// <summary>
    /// Taps the first rows of the task screen whose people are free, each once the list has
    /// settled.
    /// </summary>
    protected static void Assign(int count)
    {
        for (int i = 0; i < count; ++i)
        {
            RunUntil(() => !Menu().scrollPanel.Animating, 60);
            Phone.Press(Menu().scrollPanel.items.Cast<AssignPersonMenuItem>().First(r => r.gameObject.activeSelf && !r.unavailableAnchor.activeSelf).GetComponent<Button>());
            Host.Run(15);
        }
    }

    protected static void CancelTaskScreen()
    {
        Phone.Press(Menu().contentAnchor.transform.Find("CancelButton").gameObject);
        Host.Run(5);
        RunUntil(() => MenuSystem.Instance().GetCurrentMenuName() != "HUD" || Menu().GetComponent<CanvasGroup>().alpha == 0f, 120);
    }

    protected static List<Person> Chosen()
    {
        return Jet.Singleton<PeopleManager>.Instance().GetAllPeople().Where(p => Menu().IsAssigned(p.Id)).ToList();
    }

    /// <summary>
    /// The start button; the screen fades away (until then it keeps the touches from the world).
    /// </summary>
    protected static void StartTask()
    {
        Phone.Press(Menu().startTaskButton);
        Host.Run(5);
        RunUntil(() => MenuSystem.Instance().GetCurrentMenuName() != "HUD" || Menu().GetComponent<CanvasGroup>().alpha == 0f, 120);
    }

    /// <summary>
    /// Opens the build menu and drags the item out onto the island so that the building lands on
    /// the spot, then lets go.
    /// </summary>
    protected static Building Build(string id, Vector3 spot)
    {
        Phone.Press(HUD.Instance().buildButton);
        RunUntil(() => Popups().Count > 0 || MenuSystem.Instance().GetCurrentMenuName() == "Build", 300);
        ReadPopups();
        RunUntil(() => MenuSystem.Instance().GetCurrentMenuName() == "Build", 300);
        Host.Run(10);
        DraggableItem item = Object.FindObjectsOfType(typeof(BuildMenuItem)).Cast<BuildMenuItem>().First(b => b.name == id && b.gameObject.activeInHierarchy).GetComponentInChildren<DraggableItem>();

        // The building sits under the finger moved by the camera's drag offset and 75 pixels.
        CameraController camera = CameraController.GetInstance();
        Vector3 screen = camera.GetCamera().WorldToScreenPoint(spot);
        Vector2 finger = new Vector2(screen.x, screen.y) - (Vector2)camera.GetBuildingScreenSpaceDragOffset() + new Vector2(75f, 0f);
        PointerEventData drag = new PointerEventData(null) { position = finger };
        drag.pointerCurrentRaycast = new RaycastResult { gameObject = BuildMenu.Instance().blocker };
        Host.Input.MousePosition = finger;
        Host.Input.SetMouseButton(0, true);
        item.OnPointerDown(drag);
        item.OnDrag(drag);
        Host.Run(5);
        Host.Input.SetMouseButton(0, false);
        item.OnPointerUp(drag);
        Host.Run(5);
        return Jet.Singleton<WorldObjectManager>.Instance().GetBuildingsByID(id).Last();
    }

    /// <summary>
    /// The start of the tutorial: its welcome pages, then the forest.
    /// </summary>
    protected static Building ReadTheWelcome()
    {
        RunUntilPopup();
        ReadPopups();
        return Find("A_Forest_EntryPoint_10x10");
    }

    /// <summary>
    /// The whole first-day tutorial as a new player plays it: the forest's wood, the campfire, the
    /// shelter, the spring, then the first day's popup. Ends in Normal with both built.
    /// </summary>
    protected void PlayTheTutorial()
    {
        StartIsland();
        Building forest = ReadTheWelcome();
        Order(forest, "HarvestWood");
        RunUntilPopup();
        ReadPopups();
        Assign(5);
        StartTask();
        RunUntil(() => forest.HasHarvestAction(), 1200);
        Collect(forest);

        RunUntilPopup();
        ReadPopups();
        Building campfire = Build("CampFire", CampfireSpot);
        Assign(5);
        StartTask();
        RunUntil(() => campfire.HasHarvestAction(), 1500);
        Collect(campfire);

        RunUntilPopup();
        ReadPopups();
        Building shelter = Build("Shelter", ShelterSpot);
        Assign(5);
        StartTask();
        RunUntilPopup();
        ReadPopups();
        RunUntil(() => ChallengeNow() == ChallengeState.FirstDay, 900);
        RunUntilPopup();
        ReadPopups();
        RunUntil(() => ChallengeNow() == ChallengeState.Normal && shelter.HasHarvestAction(), 1500);
        Collect(shelter);
        Assert.True(shelter.IsNotBeingBuilt() && !shelter.HasHarvestAction());
    }

    /// <summary>
    /// Ends today as the player does once its time is out: the end-of-day button, the summary's
    /// continue, the new day's popup. Instead of running the rest of the day's frames, the
    /// profile's clock is moved on to nightfall (PlayerProfile.FastForwardTime).
    /// </summary>
    protected static void EndTheDay()
    {
        ChallengeProgressData progress = Island().GetChallengeProgressData();
        int day = progress.GetCurrentDay();
        PlayerProfile.Instance().FastForwardTime(progress.GetSecondsLeftToday() + 1);
        RunUntil(() => HUD.Instance().endOfDayButton.activeSelf, 300);
        Phone.Press(HUD.Instance().endOfDayButton);
        RunUntil(() => Popups().Count > 0 || MenuSystem.Instance().GetCurrentMenuName() == "DaySummary", 300);
        ReadPopups();
        RunUntil(() => MenuSystem.Instance().GetCurrentMenuName() == "DaySummary", 300);
        Phone.Press(Object.FindObjectsOfType(typeof(DaySummary)).Cast<DaySummary>().First().continueButton);
        RunUntilPopup();
        ReadPopups();
        RunUntil(() => ChallengeNow() == ChallengeState.Normal && Island().GetChallengeProgressData().GetCurrentDay() == day + 1, 900);
    }
}

/// <summary>
/// The task screen, harvesting, gathering, crafting and collecting, each from the
/// start of the program.
/// </summary>
public class TaskTests : TaskPlay
{
    [Fact]
    public void HarvestAtTheForestBringsWoodAndTrainsTheTeam()
    {
        RunIsolated(nameof(HarvestTheForest));
    }

    void HarvestTheForest()
    {
        StartIsland();
        Building forest = ReadTheWelcome();

        Tap(forest.transform.position);
        Host.Run(3);
        Assert.Same(forest, Selected());
        Assert.Equal(new List<string> { "HarvestWood" }, Context());
        PressContext("HarvestWood");
        Assert.Equal("TaskAssignMenu", MenuSystem.Instance().GetCurrentMenuName());
        RunUntilPopup();
        ReadPopups();

        // The tutorial asks for five people and a short harvest.
        Assign(4);
        Assert.False(Menu().startTaskButton.interactable);
        Assign(1);
        Assert.True(Menu().startTaskButton.interactable);
        Assert.Equal("00h 00m 05s", Menu().timeLabel.text);
        List<Person> team = Chosen();
        Dictionary<Person, float> skill = team.ToDictionary(p => p, p => p.GetSkillLevel("Gathering"));
        StartTask();
        Assert.Equal("HUD", MenuSystem.Instance().GetCurrentMenuName());
        Assert.All(team, p => Assert.Same(forest, p.GetAllocatedBuilding()));

        // The harvest waits for the team to walk there and chop, then takes its five seconds.
        int started = PlayerProfile.Instance().GetGameTime();
        RunUntil(() => team.All(p => p.GetAICharacter().GetCurrentAnimationMapping() == AnimationMappings.AnimationID.Interact_Build2), 1200);
        RunUntil(() => forest.HasHarvestAction(), 1200);
        Assert.True(PlayerProfile.Instance().GetGameTime() - started >= 5);
        Assert.Equal(5, PlayerProfile.Instance().GetResource("Wood"));

        Collect(forest);
        Assert.False(forest.HasHarvestAction());
        Assert.Equal(10, PlayerProfile.Instance().GetResource("Wood"));
        Assert.All(team, p => Assert.Equal(skill[p] + 1, p.GetSkillLevel("Gathering")));
        Assert.All(team, p => Assert.False(p.IsAllocated()));
        Assert.Equal(1, Private<int>(forest, "m_CurrentUsage"));
    }

    [Fact]
    public void TaskScreenTimesTheTeamAndStartsTheTask()
    {
        RunIsolated(nameof(SendATeamToTheSpring));
    }

    void SendATeamToTheSpring()
    {
        PlayTheTutorial();
        Building spring = Find("Spring");
        int coins = PlayerProfile.Instance().GetCoins();

        Order(spring, "CollectWater");
        Assert.Equal("TaskAssignMenu", MenuSystem.Instance().GetCurrentMenuName());
        Assert.Equal("3x Water", Menu().taskLabel.text);
        Assert.Equal("0 Energy", Menu().energyResource.label.text);
        Assert.Equal("1", Menu().skillResource.label.text);
        Assert.Equal("NO PEOPLE ASSIGNED", Menu().timeLabel.text);
        Assert.False(Menu().startTaskButton.interactable);

        // Half a minute for one; a second person takes TimeBonus_2 (10%) off, a third TimeBonus_3.
        Assign(1);
        Assert.Equal("00h 00m 30s", Menu().timeLabel.text);
        Person first = Chosen().Single();
        Assign(1);
        Assert.Equal("00h 00m 27s", Menu().timeLabel.text);
        Person second = Chosen().Single(p => p != first);
        Phone.Press(Menu().personSlots[1].GetComponent<Button>());
        Host.Run(15);
        Assert.False(Menu().IsAssigned(second.Id));
        Assert.Equal("00h 00m 30s", Menu().timeLabel.text);
        Assign(2);
        Assert.Equal("00h 00m 24s", Menu().timeLabel.text);
        List<Person> team = Chosen();
        Assert.Equal(3, team.Count);

        StartTask();
        Assert.Equal("HUD", MenuSystem.Instance().GetCurrentMenuName());
        GameTask task = Private<GameTask>(spring, "m_SpecialTask");
        Assert.Equal(24, task.GetTotalTime());
        Assert.Equal(team.OrderBy(p => p.Id), task.GetPeople().OrderBy(p => p.Id));
        Assert.All(team, p => Assert.Same(spring, p.GetAllocatedBuilding()));
        Assert.Equal(coins, PlayerProfile.Instance().GetCoins());
    }

    [Fact]
    public void GatherAtABushGivesOnePrizeAndUsesTheSpotUp()
    {
        RunIsolated(nameof(GatherAtABush));
    }

    void GatherAtABush()
    {
        PlayTheTutorial();
        GatherBuilding bush = Jet.Singleton<WorldObjectManager>.Instance().GetBuildingsByID("BerryBush").Cast<GatherBuilding>().First(b => b.GatherEnabled);
        int coins = PlayerProfile.Instance().GetCoins();
        Dictionary<string, int> held = new[] { "Berries", "Fibre" }.ToDictionary(r => r, r => PlayerProfile.Instance().GetResource(r));

        // The first spot a player taps explains gathering once.
        Tap(bush.transform.position);
        RunUntilPopup();
        ReadPopups();
        Assert.Same(bush, Selected());
        PressContext("GATHER");
        Assert.Equal("BERRY BUSH", Menu().taskLabel.text);
        Assert.Equal("2 Energy", Menu().energyResource.label.text);
        Assign(1);
        Person gatherer = Chosen().Single();
        float skill = gatherer.GetSkillLevel("Gathering");
        Assert.Equal("00h 01m 00s", Menu().timeLabel.text);
        StartTask();
        Assert.Equal(coins - 2, PlayerProfile.Instance().GetCoins());

        RunUntil(() => bush.HasHarvestAction(), 2700);
        Collect(bush);
        string prize = held.Keys.Single(r => PlayerProfile.Instance().GetResource(r) == held[r] + 1);
        Assert.All(held.Keys.Where(r => r != prize), r => Assert.Equal(held[r], PlayerProfile.Instance().GetResource(r)));
        GenericPopup popup = Popups().Last().GetComponent<GenericPopup>();
        Assert.Equal("Search here for " + prize + "?", popup.messageLabel.text);
        Assert.Equal("1 " + prize, popup.rewardGroup.GetComponentInChildren<RewardItem>().label.text);
        Assert.Equal(skill + 1, gatherer.GetSkillLevel("Gathering"));
        Assert.False(gatherer.IsAllocated());

        // The spot is used up: no button to gather it again.
        Assert.False(bush.GatherEnabled);
        ClickPopup("OK");
        Tap(bush.transform.position);
        Host.Run(3);
        Assert.Same(bush, Selected());
        Assert.DoesNotContain("GATHER", Context());
    }

    [Fact]
    public void CraftAtTheWorkbenchMakesRope()
    {
        RunIsolated(nameof(CraftRope));
    }

    void CraftRope()
    {
        PlayTheTutorial();
        EndTheDay();

        // The workbench opens on day 2; what it costs and what the rope takes was gathered before.
        PlayerProfile.Instance().AddResource("Wood", 4);
        PlayerProfile.Instance().AddResource("Stone", 2);
        PlayerProfile.Instance().AddResource("Fibre", 2);
        Building bench = Build("Workbench", new Vector3(45.5f, 1f, -20f));
        Assign(5);
        StartTask();
        RunUntil(() => bench.HasHarvestAction(), 2700);

        // A tap on the finished workbench takes the build in and opens its recipes.
        Tap(bench.transform.position);
        Host.Run(10);
        Assert.True(bench.IsNotBeingBuilt());
        Assert.Equal("CraftMenu", MenuSystem.Instance().GetCurrentMenuName());
        CraftMenuItem rope = Object.FindObjectsOfType(typeof(CraftMenuItem)).Cast<CraftMenuItem>().First(i => i.gameObject.activeInHierarchy && i.label.text == "Rope");
        Phone.Press(rope.GetComponent<Button>());
        Host.Run(10);
        Assert.Equal("TaskAssignMenu", MenuSystem.Instance().GetCurrentMenuName());
        Assert.Equal("1x Rope", Menu().taskLabel.text);
        Assert.Equal("2/2 Fibre", Menu().resources[0].label.text);
        Assign(1);
        Person crafter = Chosen().Single();
        float skill = crafter.GetSkillLevel("Crafting");
        int coins = PlayerProfile.Instance().GetCoins();
        StartTask();
        Assert.Equal(coins - 2, PlayerProfile.Instance().GetCoins());
        Assert.Equal(0, PlayerProfile.Instance().GetResource("Fibre"));

        RunUntil(() => bench.HasHarvestAction(), 2700);
        Collect(bench);
        Assert.Equal(1, PlayerProfile.Instance().GetResource("Rope"));
        Assert.Equal(skill + 1, crafter.GetSkillLevel("Crafting"));
        Assert.False(bench.HasHarvestAction());
    }

    [Fact]
    public void ProgressBarCountsDownThenTheButtonCollects()
    {
        RunIsolated(nameof(WatchTheSpring));
    }

    void WatchTheSpring()
    {
        PlayTheTutorial();
        Building spring = Find("Spring");
        int water = PlayerProfile.Instance().GetResource("Water");
        Order(spring, "CollectWater");
        Assign(1);
        StartTask();

        // The bar shows the whole half minute, dimmed until the carrier is at the spring.
        ProgressBar bar = Private<ProgressBar>(spring, "m_ProgressBar");
        Assert.Equal("30s", Timer(bar));
        Assert.Equal(0.5f, Private<float>(bar, "m_BaseOpacity"));
        RunUntil(() => Private<float>(bar, "m_BaseOpacity") == 1f, 900);
        SpringEffect flow = spring.GetComponentInChildren<SpringEffect>();
        Assert.True(flow.water.activeInHierarchy && flow.waterSplash.isPlaying);
        RunUntil(() => Timer(bar) == "10s", 900);
        Assert.Null(Private<HarvestButton>(spring, "m_HarvestButton"));

        // Once done the bar goes and the button over the spring takes the water in.
        RunUntil(() => spring.HasHarvestAction(), 600);
        Host.Run(2);
        Assert.Null(Private<ProgressBar>(spring, "m_ProgressBar"));
        HarvestButton button = Private<HarvestButton>(spring, "m_HarvestButton");
        Assert.True(Private<SyraDex.SVGEntity>(button, "m_Root").IsVisible());
        Collect(spring);
        Assert.Equal(water + 3, PlayerProfile.Instance().GetResource("Water"));
        Assert.False(spring.HasHarvestAction());
        Assert.Null(Private<HarvestButton>(spring, "m_HarvestButton"));
        RunUntil(() => !Private<SyraDex.SVGEntity>(button, "m_Root").IsVisible(), 30);
    }

    static string Timer(ProgressBar bar)
    {
        return Private<SyraDex.SVGText>(bar, "m_TimerText").GetText();
    }

    [Fact]
    public void TaskScreenKeepsBusyPeopleOutAndCancelsCleanly()
    {
        RunIsolated(nameof(OfferBusyPeopleThenCancel));
    }

    void OfferBusyPeopleThenCancel()
    {
        PlayTheTutorial();

        // Someone at the spring is shown busy on the next screen and cannot be taken.
        Order(Find("Spring"), "CollectWater");
        Assign(1);
        Person busy = Chosen().Single();
        StartTask();
        GatherBuilding bush = Jet.Singleton<WorldObjectManager>.Instance().GetBuildingsByID("BerryBush").Cast<GatherBuilding>().First(b => b.GatherEnabled);
        Tap(bush.transform.position);
        RunUntilPopup();
        ReadPopups();
        PressContext("GATHER");
        RunUntil(() => !Menu().scrollPanel.Animating, 60);
        AssignPersonMenuItem busyRow = Menu().scrollPanel.items.Cast<AssignPersonMenuItem>().Single(r => r.gameObject.activeSelf && r.unavailableAnchor.activeSelf);
        Assert.Equal(busy.Name, busyRow.nameLabel.text);
        Assert.Equal("Unavailable", busyRow.unavailableLabel.text);
        Phone.Press(busyRow.GetComponent<Button>());
        Host.Run(15);
        Assert.False(Menu().IsAssigned(busy.Id));
        Assert.False(Menu().startTaskButton.interactable);

        // Cancel: back to the island with nothing started or spent.
        int coins = PlayerProfile.Instance().GetCoins();
        Assign(1);
        CancelTaskScreen();
        Assert.Equal("HUD", MenuSystem.Instance().GetCurrentMenuName());
        Assert.False(bush.IsPerformingTask());
        Assert.True(bush.GatherEnabled);
        Assert.Equal(coins, PlayerProfile.Instance().GetCoins());
        Assert.Equal(new List<Person> { busy }, Jet.Singleton<PeopleManager>.Instance().GetAllPeople().Where(p => p.IsAllocated()).ToList());
    }

    [Fact]
    public void ChallengeScreenShowsTheChanceOfSuccess()
    {
        RunIsolated(nameof(WeighTheChance));
    }

    void WeighTheChance()
    {
        PlayTheTutorial();

        // The tutorial's woodcutters harvest once more and reach Gathering 3.
        Building forest = Find("A_Forest_EntryPoint_10x10");
        Order(forest, "HarvestWood");
        Assign(5);
        StartTask();
        RunUntil(() => forest.HasHarvestAction(), 2400);
        Collect(forest);

        Tap(Find("CampFire").transform.position);
        RunUntil(() => MenuSystem.Instance().GetCurrentMenuName() == "QuestMenu", 60);
        Host.Run(30);
        ChallengeMenuItem water = Object.FindObjectsOfType(typeof(ChallengeMenuItem)).Cast<ChallengeMenuItem>().Single(i => i.gameObject.activeInHierarchy && i.label.text == "WATER FOR ALL");
        Phone.Press(water.GetComponent<Button>());
        RunUntilPopup();
        ReadPopups();
        RunUntil(() => MenuSystem.Instance().GetCurrentMenuName() == "TaskAssignMenu", 300);
        Assert.False(Menu().timeIcon.activeSelf);

        // 70 to start with; SkillBonus for the team's size; SkillLevelBonus_1 (5) for each
        // gatherer at level 3; never over 100.
        Assign(1);
        Assert.Equal("Chance: 75%", Menu().timeLabel.text);
        Assign(1);
        Assert.Equal("Chance: 85%", Menu().timeLabel.text);
        Assign(1);
        Assert.Equal("Chance: 95%", Menu().timeLabel.text);
        Assign(1);
        Assert.Equal("Chance: 100%", Menu().timeLabel.text);
    }

    [Fact]
    public void HarvestsFollowTheirUsesAndDays()
    {
        RunIsolated(nameof(UseTheForestUp));
    }

    void UseTheForestUp()
    {
        PlayTheTutorial();

        // The rocks were saved idle; the spawner keeps one of a kind open, but their stone is for
        // day 2.
        Building rocks = Find("A_Rocks_4x4");
        Assert.True(((HarvestBuilding)rocks).HarvestEnabled);
        Tap(rocks.transform.position);
        Host.Run(3);
        Assert.Same(rocks, Selected());
        Assert.Empty(Context());

        // The forest gives three harvests (the tutorial's and two more), then closes.
        HarvestBuilding forest = (HarvestBuilding)Find("A_Forest_EntryPoint_10x10");
        for (int use = 2; use <= 3; ++use)
        {
            Order(forest, "HarvestWood");
            Assign(5);
            StartTask();
            RunUntil(() => forest.HasHarvestAction(), 2400);
            Collect(forest);
        }
        Assert.False(forest.HarvestEnabled);
        RunUntilPopup();
        ReadPopups();
        Tap(forest.transform.position);
        Host.Run(3);
        Assert.Same(forest, Selected());
        Assert.DoesNotContain("HarvestWood", Context());

        // Within the spawner's minute the only forest opens again.
        RunUntil(() => forest.HarvestEnabled, 1900);
        Assert.Contains("HarvestWood", Context());

        EndTheDay();
        Tap(rocks.transform.position);
        Host.Run(3);
        Assert.Equal(new List<string> { "MineStone" }, Context());
    }

    [Fact]
    public void GatherPrizesFollowTheDayAndSpotsComeBack()
    {
        RunIsolated(nameof(GatherDriftwood));
    }

    void GatherDriftwood()
    {
        PlayTheTutorial();

        // Two wood to one stone; fish washes up from day 2.
        Assert.Equal(new[] { "Wood", "Wood", "Stone" }, GatherableDatabase.Instance().GetEntriesForBuilding("Driftwood").Select(e => e.m_Resource).OrderByDescending(r => r));
        List<GatherBuilding> spots = Jet.Singleton<WorldObjectManager>.Instance().GetBuildingsByID("Driftwood").Cast<GatherBuilding>().ToList();
        Assert.All(spots, s => Assert.True(s.GatherEnabled));
        int wood = PlayerProfile.Instance().GetResource("Wood");
        int stone = PlayerProfile.Instance().GetResource("Stone");

        Tap(spots[0].transform.position);
        RunUntilPopup();
        ReadPopups();
        PressContext("GATHER");
        Assign(1);
        StartTask();
        RunUntil(() => spots[0].HasHarvestAction(), 2700);
        Collect(spots[0]);
        ClickPopup("OK");
        Assert.Equal(wood + stone + 1, PlayerProfile.Instance().GetResource("Wood") + PlayerProfile.Instance().GetResource("Stone"));
        Assert.False(spots[0].GatherEnabled);

        // The spawner opens spots again up to the early days' minimum (2) within its respawn time.
        RunUntil(() => spots[0].GatherEnabled, 30 * 122);

        EndTheDay();
        Assert.Contains("Fish", GatherableDatabase.Instance().GetEntriesForBuilding("Driftwood").Select(e => e.m_Resource));
    }
}
