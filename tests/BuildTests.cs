using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using StandIn;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Jet.Menus;
using Xunit;

/// <summary>
/// Plays the island as a player does: taps through the camera, uGUI buttons by their click,
/// popup options, the build menu's drag. Most tests start as a player who has done the first-play
/// tutorial: the tutorial is played once (its first build is the campfire from the build menu),
/// the phone put away, and each test starts again on a copy of that save.
/// </summary>
public abstract class TouchPlay : GameStart
{
    static readonly object s_Lock = new object();
    static string s_AfterTutorial;

    static readonly Vector3 CampfireSpot = new Vector3(53.5f, 1f, -5.5f);
    static readonly Vector3 ShelterSpot = new Vector3(15f, 1f, 3f);

    /// <summary>
    /// Runs method on a start that continues the save left by a played tutorial.
    /// </summary>
    protected void RunAfterTutorial(string method)
    {
        lock (s_Lock)
        {
            if (s_AfterTutorial == null)
            {
                RunIsolated(nameof(PlayTutorialAndPutThePhoneAway));
                string copy = Path.Combine(Path.GetTempPath(), "island-tests-tutorial-" + Guid.NewGuid().ToString("N"));
                CopyFolder(m_SaveFolder, copy);
                s_AfterTutorial = copy;
                AppDomain.CurrentDomain.ProcessExit += (sender, args) => Directory.Delete(copy, true);
            }
            else
            {
                CopyFolder(s_AfterTutorial, m_SaveFolder);
            }
        }
        RunIsolated(method);
    }

    static void CopyFolder(string from, string to)
    {
        Directory.CreateDirectory(to);
        foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
        {
            string target = Path.Combine(to, Path.GetRelativePath(from, file));
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(file, target, true);
        }
    }

    protected void PlayTutorialAndPutThePhoneAway()
    {
        StartIsland();
        PlayTutorial();
        // The island saves its layout at most every 5 s.
        Host.Run(180);
        RunUntil(() => !Jet.Singleton<WorldObjectManager>.Instance().IsBusy(), 300);
        Host.Pause(true);
        Host.Quit();
    }

    /// <summary>
    /// The first-play rails, from the intro to the first day's challenges: chop wood at the
    /// forest, build the campfire and the shelter from the build menu, collect each.
    /// </summary>
    protected static void PlayTutorial()
    {
        UntilRails(TutorialStateRails.RailsSequence.FocusWood);
        Building forest = Jet.Singleton<WorldObjectManager>.Instance().GetBuildingsByID("A_Forest_EntryPoint_10x10")[0];
        WaitForCamera();
        Tap(ScreenOf(forest.transform.position));
        ClickContext(forest, "HarvestWood");
        RunUntil(() => MenuSystem.Instance().GetCurrentMenuName() == "TaskAssignMenu", 60);
        AnswerPopup("Next");
        AnswerPopup("OK");
        AssignAndStart(5);
        Collect(forest, 1200);

        UntilRails(TutorialStateRails.RailsSequence.CampfireBuildWait);
        OpenBuildMenu();
        Building campfire = PlaceFromBuildMenu("CampFire", CampfireSpot);
        AssignAndStart(5);
        Collect(campfire, 1200);

        UntilRails(TutorialStateRails.RailsSequence.ShelterBuildWait);
        OpenBuildMenu();
        Building shelter = PlaceFromBuildMenu("Shelter", ShelterSpot);
        AssignAndStart(3);
        UntilRails(TutorialStateRails.RailsSequence.Finished);
        RunUntil(() => ChallengeNow() == ChallengeState.FirstDay, 300);
        UntilPressingPopups(() => ChallengeNow() == ChallengeState.Normal, 300);
        Collect(shelter, 1800);
    }

    /// <summary>
    /// Runs frames, pressing the tutorial's "Next" and "OK", until the rails reach the step.
    /// </summary>
    protected static void UntilRails(TutorialStateRails.RailsSequence step)
    {
        TutorialStateRails rails = (TutorialStateRails)TutorialStateMachine.Instance().GetState(typeof(TutorialStateRails));
        UntilPressingPopups(() => rails.sequence == step, 3000);
    }

    /// <summary>
    /// Runs frames, pressing the "Next" and "OK" of popups that come, until the condition holds.
    /// </summary>
    protected static void UntilPressingPopups(Func<bool> condition, int maxFrames)
    {
        RunUntil(() =>
        {
            if (condition())
            {
                return true;
            }
            PressPopups();
            return false;
        }, maxFrames);
    }

    /// <summary>
    /// Presses the first shown "Next" or "OK" of a popup, after it has had time to show.
    /// </summary>
    protected static bool PressPopups()
    {
        return Host.FrameCount % 15 == 0 && (PressPopup("Next") || PressPopup("OK"));
    }

    /// <summary>
    /// Ends day 1 as the player does once its time is out (the profile's clock moved on to
    /// nightfall), pressing the popups that come, until day 2 has begun.
    /// </summary>
    protected static void StartDayTwo()
    {
        PlayerProfile.Instance().FastForwardTime(Island().GetChallengeProgressData().GetSecondsLeftToday() + 1);
        UntilPressingPopups(() => HUD.Instance().endOfDayButton.activeInHierarchy, 300);
        Click(HUD.Instance().endOfDayButton);
        UntilPressingPopups(() => DaySummary.Instance() != null && Phone.CanTouch(DaySummary.Instance().continueButton.GetComponent<Button>()), 900);
        Click(DaySummary.Instance().continueButton);
        UntilPressingPopups(() => ChallengeNow() == ChallengeState.Normal && Island().GetChallengeProgressData().GetCurrentDay() == 2, 900);
    }

    /// <summary>
    /// Waits for a popup offering the option, then clicks it.
    /// </summary>
    protected static void AnswerPopup(string label)
    {
        RunUntil(() => PopupOptions().Any(x => x.label.text == label), 60);
        PressPopup(label);
    }

    protected static IEnumerable<GenericPopupButton> PopupOptions()
    {
        return UnityEngine.Object.FindObjectsOfType(typeof(GenericPopupButton)).Cast<GenericPopupButton>().Where(x => x.gameObject.activeInHierarchy);
    }

    /// <summary>
    /// Clicks the option labelled label of a shown popup; false when none is shown.
    /// </summary>
    protected static bool PressPopup(string label)
    {
        foreach (GenericPopupButton option in PopupOptions())
        {
            if (option.label.text == label)
            {
                Phone.Press(option.GetComponent<Button>());
                Host.Step();
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Steps until the camera has stopped moving (a scripted focus has ended).
    /// </summary>
    protected static void WaitForCamera()
    {
        Transform camera = CameraController.GetInstance().GetCamera().transform;
        Vector3 last = camera.position + Vector3.one;
        RunUntil(() =>
        {
            bool still = last == camera.position;
            last = camera.position;
            return still;
        }, 1200);
    }

    /// <summary>
    /// Starts the island and waits until the player has it: the loading screen gone and the
    /// opening zoom over.
    /// </summary>
    protected SceneControllerChallengeIsland StartPlaying()
    {
        SceneControllerChallengeIsland island = StartIsland();
        RunUntil(() => LoadingScreen.Instance().IsFullyHidden(), 300);
        WaitForCamera();
        return island;
    }

    protected static Vector3 ScreenOf(Vector3 world)
    {
        return CameraController.GetInstance().GetCamera().WorldToScreenPoint(world);
    }

    /// <summary>
    /// A finger down for one frame, then lifted.
    /// </summary>
    protected static void Tap(Vector3 screen)
    {
        Host.Input.MousePosition = new Vector3(screen.x, screen.y, 0f);
        Host.Input.SetMouseButton(0, true);
        Host.Step();
        Host.Input.SetMouseButton(0, false);
        Host.Step();
    }

    protected static void FingerDown(Vector3 screen)
    {
        Host.Input.MousePosition = screen;
        Host.Input.SetMouseButton(0, true);
        Host.Step();
    }

    protected static void MoveFinger(Vector3 screen)
    {
        Host.Input.MousePosition = screen;
        Host.Step();
    }

    protected static void LiftFinger()
    {
        Host.Input.SetMouseButton(0, false);
        Host.Step();
    }

    /// <summary>
    /// A finger pressed at from, moved to to over ten frames, lifted there.
    /// </summary>
    protected static void Drag(Vector3 from, Vector3 to)
    {
        FingerDown(from);
        for (int i = 1; i <= 10; ++i)
        {
            MoveFinger(Vector3.Lerp(from, to, i / 10f));
        }
        LiftFinger();
    }

    /// <summary>
    /// Pans with a finger until the point is seen near the middle of the screen.
    /// </summary>
    protected static void BringIntoView(Vector3 world)
    {
        Vector3 centre = new Vector3(960f, 540f, 0f);
        for (int i = 0; i < 10; ++i)
        {
            Vector3 offset = ScreenOf(world) - centre;
            offset.z = 0f;
            if (offset.magnitude < 150f)
            {
                return;
            }
            offset = offset.normalized * Mathf.Min(offset.magnitude, 400f);
            FingerDown(centre + offset);
            for (int step = 1; step <= 10; ++step)
            {
                MoveFinger(centre + offset * (1f - step / 10f));
            }
            Host.Run(10);
            LiftFinger();
            Host.Run(10);
        }
        throw new Xunit.Sdk.XunitException(world + " not brought into view");
    }

    /// <summary>
    /// Taps the building where it is seen (no villager or other building in front), bringing it
    /// into view first.
    /// </summary>
    protected static void TapBuilding(Building building)
    {
        Tap(SpotOn(building));
    }

    /// <summary>
    /// A screen point where the building is seen (no villager or other building in front),
    /// bringing it into view first.
    /// </summary>
    protected static Vector3 SpotOn(Building building)
    {
        BringIntoView(building.transform.position);
        Vector2 size = building.GetGridSize() * 0.4f;
        for (float x = -size.x; x <= size.x; x += size.x * 0.25f)
        {
            for (float z = -size.y; z <= size.y; z += size.y * 0.25f)
            {
                Vector3 screen = ScreenOf(building.transform.position + new Vector3(x, building.GetHeight() * 0.5f, z));
                RaycastHit hit;
                if (Physics.Raycast(CameraController.GetInstance().ScreenPointToRay(screen), out hit) && hit.collider.transform.parent == building.transform)
                {
                    return screen;
                }
            }
        }
        throw new Xunit.Sdk.XunitException(building.GetDatabaseID() + " is hidden");
    }

    /// <summary>
    /// Taps the harvest button over the building once one shows (a finished task to collect).
    /// </summary>
    protected static void Collect(Building building, int maxFrames)
    {
        RunUntil(() => building.HasHarvestAction(), maxFrames);
        Host.Run(5);
        Tap(ScreenOf(building.transform.position + Vector3.up * 3f));
        Assert.True(building == null || !building.HasHarvestAction());
    }

    /// <summary>
    /// Clicks the selected building's uGUI context button with the id (the buttons are in the
    /// order of its context data).
    /// </summary>
    protected static void ClickContext(Building building, string id)
    {
        Host.Step();
        int index = building.GetContextButtonData().FindIndex(x => x.m_ID == id);
        Assert.True(index >= 0, id + " is not offered");
        Click(ContextButtons()[index].gameObject);
    }

    /// <summary>
    /// The uGUI context menu's buttons that show.
    /// </summary>
    protected static List<ContextButton> ContextButtons()
    {
        ContextMenu menu = (ContextMenu)UnityEngine.Object.FindObjectsOfType(typeof(ContextMenu))[0];
        return menu.group.GetComponentsInChildren<ContextButton>().Where(x => x.gameObject.activeSelf).ToList();
    }

    protected static void OpenBuildMenu()
    {
        Click(HUD.Instance().buildButton);
        // The first time after the tutorial, a hint comes first.
        UntilPressingPopups(() => MenuSystem.Instance().GetCurrentMenuName() == "Build", 120);
        Host.Run(10);
    }

    /// <summary>
    /// A click on a uGUI button the player can press.
    /// </summary>
    protected static void Click(GameObject buttonObject)
    {
        Phone.Press(buttonObject);
        Host.Step();
    }

    /// <summary>
    /// Drags the uGUI build menu's item out onto the island, the finger ending over world (75 px
    /// right of it, as the building is held left of the finger), then lifts it. Returns the new
    /// building, or null when none came.
    /// </summary>
    protected static Building PlaceFromBuildMenu(string id, Vector3 world)
    {
        Building building = DragFromBuildMenu(id, ScreenOf(world) + new Vector3(75f, 0f, 0f));
        LiftFinger();
        Host.Run(2);
        return building;
    }

    /// <summary>
    /// Presses the item, moves the finger over the blocker (the island beside the menu) to
    /// screen, and holds it there. Returns the building that came, or null.
    /// </summary>
    protected static Building DragFromBuildMenu(string id, Vector3 screen)
    {
        BuildMenuItem row = BuildMenu.Instance().scrollPanel.items.Cast<BuildMenuItem>().First(x => x.name == id);
        DraggableItem item = row.GetComponentInChildren<DraggableItem>();
        Vector2 start = new Vector2(1700f, 540f);
        Host.Input.MousePosition = start;
        Host.Input.SetMouseButton(0, true);
        item.OnPointerDown(new PointerEventData(null) { position = start });
        Host.Step();

        int before = Jet.Singleton<WorldObjectManager>.Instance().GetBuildingCount(id);
        Host.Input.MousePosition = screen;
        PointerEventData drag = new PointerEventData(null) { position = screen, dragging = true };
        drag.pointerCurrentRaycast = new RaycastResult { gameObject = BuildMenu.Instance().blocker };
        item.OnDrag(drag);
        Host.Run(5);
        List<Building> all = Jet.Singleton<WorldObjectManager>.Instance().GetBuildingsByID(id);
        return all.Count > before ? all[all.Count - 1] : null;
    }

    /// <summary>
    /// Picks the first n people of the task screen's list, then presses Start.
    /// </summary>
    protected static void AssignAndStart(int people)
    {
        RunUntil(() => MenuSystem.Instance().GetCurrentMenuName() == "TaskAssignMenu", 60);
        ItemScrollPanel panel = TaskAssignMenu.Instance().scrollPanel;
        for (int i = 0; i < people; i++)
        {
            RunUntil(() => !panel.Animating, 30);
            Click(panel.items.Cast<AssignPersonMenuItem>().First(x => x.gameObject.activeInHierarchy && !x.unavailableAnchor.activeSelf).gameObject);
        }
        RunUntil(() => !panel.Animating, 30);
        Click(TaskAssignMenu.Instance().startTaskButton.gameObject);
        // The screen keeps the touches while it fades away.
        RunUntil(() => TaskAssignMenu.Instance().GetComponent<CanvasGroup>().alpha == 0f, 60);
    }
}

/// <summary>
/// Selecting a building and using its context buttons, building from the build menu, moving or
/// rotating a building, and removing a building or cancelling a task, as a player who has done the
/// tutorial.
/// </summary>
public class BuildTests : TouchPlay
{
    [Fact]
    public void SelectedBuildingOffersItsActionsInBothContextMenus()
    {
        RunAfterTutorial(nameof(SelectTheSpringAndCollectWater));
    }

    void SelectTheSpringAndCollectWater()
    {
        StartPlaying();
        Building spring = Jet.Singleton<WorldObjectManager>.Instance().GetBuildingsByID("Spring")[0];
        TapBuilding(spring);
        Host.Run(10);

        // The uGUI menu and the SVG one both name the spring and offer its harvest.
        ContextMenu menu = (ContextMenu)UnityEngine.Object.FindObjectsOfType(typeof(ContextMenu))[0];
        Assert.Equal("SPRING", menu.itemLabel.text);
        Assert.Equal(new[] { "COLLECT WATER" }, ContextButtons().Select(x => x.label.text));
        Assert.Equal(1f, menu.GetComponent<CanvasGroup>().alpha);
        SyraDex.SVGResource svg = MenuLayerHUDContextMenu.GetInstance().GetSVGResource();
        Assert.Equal("SPRING:1", svg.FindText("MenuTitle").GetText());
        Assert.Equal(new[] { "COLLECT WATER" }, SvgContextLabels());

        // Its button opens the task screen on that harvest.
        ClickContext(spring, "CollectWater");
        RunUntil(() => MenuSystem.Instance().GetCurrentMenuName() == "TaskAssignMenu", 30);
        Assert.Equal("3x Water", TaskAssignMenu.Instance().taskLabel.text);
    }

    /// <summary>
    /// The labels of the SVG context menu's buttons that show.
    /// </summary>
    static IEnumerable<string> SvgContextLabels()
    {
        SyraDex.SVGEntity container = MenuLayerHUDContextMenu.GetInstance().GetSVGResource().Find("ContextButtons");
        foreach (SyraDex.SVGEntity button in container.GetChildren().Cast<SyraDex.SVGEntity>().Where(x => x.IsVisible()))
        {
            yield return ((SyraDex.SVGText)button.Find(button, "Label", typeof(SyraDex.SVGText))).GetText();
        }
    }

    [Fact]
    public void OneBuildingIsSelectedAtATimeAndOpensItsOwnMenu()
    {
        RunAfterTutorial(nameof(SelectTheCampfireThenTheSpring));
    }

    void SelectTheCampfireThenTheSpring()
    {
        StartPlaying();
        WorldObjectManager world = Jet.Singleton<WorldObjectManager>.Instance();
        Building campfire = world.GetBuildingsByID("CampFire")[0];
        Building spring = world.GetBuildingsByID("Spring")[0];

        // The campfire opens the quests.
        TapBuilding(campfire);
        Host.Run(10);
        Assert.Same(campfire, world.GetSelectedBuilding());
        Assert.Equal("QuestMenu", MenuSystem.Instance().GetCurrentMenuName());

        // Selecting the spring leaves the campfire, whose quests close.
        TapBuilding(spring);
        Host.Run(10);
        Assert.Same(spring, world.GetSelectedBuilding());
        Assert.Equal("HUD", MenuSystem.Instance().GetCurrentMenuName());
        Assert.Equal(new[] { "COLLECT WATER" }, ContextButtons().Select(x => x.label.text));
    }

    static readonly Vector3 BuildSpot = new Vector3(42f, 1f, -2f);

    [Fact]
    public void ShelterFromTheBuildMenuIsPaidForBuiltAndSaved()
    {
        RunAfterTutorial(nameof(ChopWoodThenBuildAShelter));
        RunIsolated(nameof(TheShelterIsThereOnTheNextStart));
    }

    void ChopWoodThenBuildAShelter()
    {
        StartPlaying();
        WorldObjectManager world = Jet.Singleton<WorldObjectManager>.Instance();
        PlayerProfile profile = PlayerProfile.Instance();
        Building forest = world.GetBuildingsByID("A_Forest_EntryPoint_10x10")[0];
        TapBuilding(forest);
        ClickContext(forest, "HarvestWood");
        AssignAndStart(5);
        Collect(forest, 1500);
        Assert.Equal(5, profile.GetResource("Wood"));
        int coins = profile.GetCoins();

        // The list: the campfire is at its cap of one, a shelter may still be built, the
        // workbench unlocks on day 2.
        BringIntoView(BuildSpot);
        OpenBuildMenu();
        Assert.Equal(new[] { "CampFire", "Shelter", "Workbench" }, BuildMenu.Instance().GetCurrentCategoryData());
        Assert.Equal("1/1", BuildRow("CampFire").amountLabel.text);
        Assert.Equal("1/2", BuildRow("Shelter").amountLabel.text);
        Assert.Equal("Locked", BuildRow("Workbench").label.text);

        // Dragged out, the shelter follows the finger (held left of it) on the grid.
        Building shelter = DragFromBuildMenu("Shelter", ScreenOf(BuildSpot + new Vector3(3.5f, 0f, 3.5f)) + new Vector3(75f, 0f, 0f));
        Assert.NotNull(shelter);
        Assert.Equal("HUD", MenuSystem.Instance().GetCurrentMenuName());
        AssertAt(new Vector3(45f, 1f, 1f), shelter.transform.position);
        MoveFinger(ScreenOf(BuildSpot + new Vector3(0.5f, 0f, 0.5f)) + new Vector3(75f, 0f, 0f));
        Host.Step();
        AssertAt(BuildSpot, shelter.transform.position);
        Assert.False(shelter.HasBeenPlaced());

        // Let go on free ground, it asks for builders; two are picked and the cost is paid.
        LiftFinger();
        AssignAndStart(2);
        Assert.Equal(coins - 5, profile.GetCoins());
        Assert.Equal(0, profile.GetResource("Wood"));
        Assert.Equal(Building.BuildState.eBuildState_Building, shelter.GetBuildState());
        List<Person> builders = Jet.Singleton<PeopleManager>.Instance().GetAllPeople().FindAll(x => x.GetAllocatedBuilding() == shelter);
        Assert.Equal(2, builders.Count);
        float skill = builders[0].GetSkillLevel("Building");

        // When the work is done, a tap on the shelter collects it: it stands, the builders learn.
        RunUntil(() => shelter.GetBuildState() == Building.BuildState.eBuildState_BuildCompleteWaitingForHarvest, 1500);
        TapBuilding(shelter);
        Assert.Equal(Building.BuildState.eBuildState_Idle, shelter.GetBuildState());
        Assert.Equal(skill + 1f, builders[0].GetSkillLevel("Building"));
        Assert.False(builders[0].IsAllocated());

        Host.Run(180);
        RunUntil(() => !world.IsBusy(), 300);
        Host.Pause(true);
        Host.Quit();
    }

    void TheShelterIsThereOnTheNextStart()
    {
        StartIsland();
        Building shelter = Jet.Singleton<WorldObjectManager>.Instance().GetBuildingsByID("Shelter").Single(x => x.transform.position == BuildSpot);
        Assert.Equal(Building.BuildState.eBuildState_Idle, shelter.GetBuildState());
    }

    static BuildMenuItem BuildRow(string id)
    {
        return BuildMenu.Instance().scrollPanel.items.Cast<BuildMenuItem>().First(x => x.name == id);
    }

    [Fact]
    public void PlacementIsRefusedOnAnotherBuildingAndOffTheIsland()
    {
        RunAfterTutorial(nameof(DropTheShelterWhereItCannotStand));
    }

    void DropTheShelterWhereItCannotStand()
    {
        StartPlaying();
        WorldObjectManager world = Jet.Singleton<WorldObjectManager>.Instance();
        PlayerProfile profile = PlayerProfile.Instance();
        Building campfire = world.GetBuildingsByID("CampFire")[0];
        int coins = profile.GetCoins();

        // Dropped on the campfire, the shelter stays unplaced, marked, with the reason floating
        // up; no builders are asked for.
        BringIntoView(campfire.transform.position);
        OpenBuildMenu();
        Building shelter = PlaceFromBuildMenu("Shelter", campfire.transform.position + new Vector3(0.5f, 0f, 0.5f));
        Assert.True(shelter.IsPlacedInInvalidLocation());
        Assert.False(shelter.HasBeenPlaced());
        Assert.Equal("HUD", MenuSystem.Instance().GetCurrentMenuName());
        Assert.Contains("Something is already here.", FloatingTexts());

        // Picked up again and dropped in the sea, it is refused for that.
        Vector3 sea = new Vector3(60.5f, 0f, 14.5f);
        FingerDown(ScreenOf(shelter.transform.position + Vector3.up));
        Assert.False(shelter.IsPlacedInInvalidLocation());
        for (int i = 1; i <= 5; ++i)
        {
            MoveFinger(Vector3.Lerp(ScreenOf(shelter.transform.position + Vector3.up), ScreenOf(sea) + new Vector3(75f, 0f, 0f), i / 5f));
        }
        AssertAt(new Vector3(60f, 0f, 14f), shelter.transform.position);
        LiftFinger();
        Assert.True(shelter.IsPlacedInInvalidLocation());
        Assert.Contains("You cannot build here.", FloatingTexts());

        // A touch anywhere else gives it up: it goes, and nothing was spent.
        Tap(BareGroundBeside(campfire));
        Host.Step();
        Assert.True(shelter == null);
        Assert.Single(world.GetBuildingsByID("Shelter"));
        Assert.Equal(coins, profile.GetCoins());
        Assert.Equal("HUD", MenuSystem.Instance().GetCurrentMenuName());
    }

    [Fact]
    public void WithoutTheWoodTheBuildIsOfferedForSaleAndNothingIsSpent()
    {
        RunAfterTutorial(nameof(TryToBuildAShelterWithNoWood));
    }

    void TryToBuildAShelterWithNoWood()
    {
        StartPlaying();
        PlayerProfile profile = PlayerProfile.Instance();
        int coins = profile.GetCoins();
        int premium = profile.GetPremiumCoins();
        Assert.Equal(0, profile.GetResource("Wood"));

        BringIntoView(BuildSpot);
        OpenBuildMenu();
        Building shelter = PlaceFromBuildMenu("Shelter", BuildSpot + new Vector3(0.5f, 0f, 0.5f));
        RunUntil(() => MenuSystem.Instance().GetCurrentMenuName() == "TaskAssignMenu", 30);

        // Start with no wood: after a first-time hint, the shortfall (5 wood) is offered for
        // premium currency; nothing is spent and no work starts.
        ItemScrollPanel panel = TaskAssignMenu.Instance().scrollPanel;
        RunUntil(() => !panel.Animating, 30);
        Click(panel.items.Cast<AssignPersonMenuItem>().First(x => x.gameObject.activeInHierarchy && !x.unavailableAnchor.activeSelf).gameObject);
        RunUntil(() => !panel.Animating, 30);
        Click(TaskAssignMenu.Instance().startTaskButton.gameObject);
        UntilPressingPopups(() => MenuSystem.Instance().GetCurrentMenuName() == "AcceleratePopup", 120);
        AcceleratePopup offer = AcceleratePopup.Instance();
        Assert.True(offer.resource1.gameObject.activeSelf);
        Assert.Equal("5 Wood", offer.resource1.label.text);
        Assert.False(offer.energyResource.gameObject.activeSelf);
        Assert.Equal(coins, profile.GetCoins());
        Assert.Equal(premium, profile.GetPremiumCoins());
        Assert.Equal(Building.BuildState.eBuildState_NotPlaced, shelter.GetBuildState());

        // Declined, then the builders' screen cancelled: the shelter is given up.
        Click(offer.cancel.gameObject);
        RunUntil(() => MenuSystem.Instance().GetCurrentMenuName() == "TaskAssignMenu", 30);
        Click(TaskAssignMenu.Instance().contentAnchor.transform.Find("CancelButton").gameObject);
        Host.Run(2);
        Assert.True(shelter == null);
        Assert.Equal(coins, profile.GetCoins());
        Assert.Equal("HUD", MenuSystem.Instance().GetCurrentMenuName());
    }

    [Fact]
    public void SvgBuildMenuItemDraggedOutBecomesABuildingToPlace()
    {
        RunAfterTutorial(nameof(DragAShelterOutOfTheSvgBuildMenu));
    }

    void DragAShelterOutOfTheSvgBuildMenu()
    {
        StartPlaying();
        BringIntoView(BuildSpot);

        // The SVG HUD's build button (at (1780, 940) of its 1920 by 1080 document, y down) opens
        // the SVG build menu on its Buildings tab.
        Tap(new Vector3(1780f, 140f, 0f));
        RunUntil(() => MenuRoot.Instance().GetCurrentMenuName() == "BuildMenu", 30);
        Host.Run(30);
        MenuLayerBuildMenu menu = MenuLayerBuildMenu.GetInstance();
        Assert.Equal(new[] { "CampFire", "Shelter", "Workbench" }, menu.GetCurrentCategoryData());
        SyraDex.SVGEntity item = menu.GetSVGResource().Find("Item1");
        Assert.Equal("SHELTER", ((SyraDex.SVGText)item.Find(item, "ItemName", typeof(SyraDex.SVGText))).GetText());

        // The workbench, unlocked on day 2, and a second campfire, past its cap, stay in the menu.
        foreach (string locked in new[] { "Item2", "Item0" })
        {
            SyraDex.SVGEntity tile = menu.GetSVGResource().Find(locked);
            Vector3 from = ScreenOfSvg(menu, tile.Find(tile, "ItemImage", typeof(SyraDex.SVGImage)));
            FingerDown(from);
            for (int i = 1; i <= 5; ++i)
            {
                MoveFinger(from + new Vector3(100f * i, 0f, 0f));
            }
            LiftFinger();
        }
        Assert.Empty(Jet.Singleton<WorldObjectManager>.Instance().GetBuildingsByID("Workbench"));
        Assert.Single(Jet.Singleton<WorldObjectManager>.Instance().GetCampFires());
        Assert.Equal("BuildMenu", MenuRoot.Instance().GetCurrentMenuName());

        // Pressed and drawn out to the right, off the menu, the shelter comes and the menus
        // return to the HUD; it follows the finger and, let go on free ground, asks for builders.
        Vector3 press = ScreenOfSvg(menu, item.Find(item, "ItemImage", typeof(SyraDex.SVGImage)));
        FingerDown(press);
        for (int i = 1; i <= 5; ++i)
        {
            MoveFinger(press + new Vector3(100f * i, 0f, 0f));
        }
        List<Building> shelters = Jet.Singleton<WorldObjectManager>.Instance().GetBuildingsByID("Shelter");
        Assert.Equal(2, shelters.Count);
        Building shelter = shelters[1];
        RunUntil(() => MenuRoot.Instance().GetCurrentMenuName() == "HUD", 30);
        Assert.Equal("HUD", MenuSystem.Instance().GetCurrentMenuName());
        Vector3 target = ScreenOf(BuildSpot + new Vector3(0.5f, 0f, 0.5f)) + new Vector3(75f, 0f, 0f);
        for (int i = 1; i <= 5; ++i)
        {
            MoveFinger(Vector3.Lerp(press + new Vector3(500f, 0f, 0f), target, i / 5f));
        }
        AssertAt(BuildSpot, shelter.transform.position);
        LiftFinger();
        RunUntil(() => MenuSystem.Instance().GetCurrentMenuName() == "TaskAssignMenu", 30);
        Assert.Equal("SHELTER", TaskAssignMenu.Instance().taskLabel.text);
        Assert.False(shelter.HasBeenPlaced());
    }

    /// <summary>
    /// The screen position of the middle of an SVG node of the layer.
    /// </summary>
    static Vector3 ScreenOfSvg(MenuLayer layer, SyraDex.SVGEntity node)
    {
        Vector2 min;
        Vector2 max;
        node.GetBounds(out min, out max);
        Vector2 screen = layer.SVGSpaceToScreenSpace((min + max) * 0.5f);
        return new Vector3(screen.x * Screen.width, screen.y * Screen.height, 0f);
    }

    static readonly Vector3 MoveSpot = new Vector3(22f, 1f, -2f);

    [Fact]
    public void LongPressedShelterIsMovedTurnedAndSaved()
    {
        RunAfterTutorial(nameof(MoveAndTurnTheShelter));
        RunIsolated(nameof(TheShelterStandsMovedOnTheNextStart));
    }

    void MoveAndTurnTheShelter()
    {
        StartPlaying();
        Building shelter = Jet.Singleton<WorldObjectManager>.Instance().GetBuildingsByID("Shelter")[0];
        Assert.Equal(180f, shelter.GetAssetRotation());

        // Held for a second, the shelter is picked up.
        Vector3 finger = PickUp(shelter);
        Assert.True(shelter.IsBeingDragged());

        // It follows the finger, keeping where it was taken, and held still for a second it
        // turns a quarter.
        Vector3 offset = CameraController.GetInstance().GetBuildingScreenSpaceDragOffset();
        Vector3 target = ScreenOf(MoveSpot + new Vector3(0.5f, 0f, 0.5f)) - offset + new Vector3(75f, 0f, 0f);
        for (int i = 1; i <= 5; ++i)
        {
            MoveFinger(Vector3.Lerp(finger, target, i / 5f));
        }
        AssertAt(MoveSpot, shelter.transform.position);
        Host.Run(25);
        Assert.Equal(180f, shelter.GetAssetRotation());
        Host.Run(10);
        Assert.Equal(270f, shelter.GetAssetRotation());

        // Let go on free ground, it stays there.
        LiftFinger();
        Assert.False(shelter.IsBeingDragged());
        AssertAt(MoveSpot, shelter.transform.position);

        Host.Run(180);
        RunUntil(() => !Jet.Singleton<WorldObjectManager>.Instance().IsBusy(), 300);
        Host.Pause(true);
        Host.Quit();
    }

    void TheShelterStandsMovedOnTheNextStart()
    {
        StartIsland();
        Building shelter = Jet.Singleton<WorldObjectManager>.Instance().GetBuildingsByID("Shelter")[0];
        AssertAt(MoveSpot, shelter.transform.position);
        Assert.Equal(270f, shelter.GetAssetRotation());
    }

    [Fact]
    public void MoveOntoAnotherBuildingGoesBackAndFixedBuildingsStay()
    {
        RunAfterTutorial(nameof(MoveTheShelterOntoAPalmAndHoldTheSpring));
    }

    void MoveTheShelterOntoAPalmAndHoldTheSpring()
    {
        StartPlaying();
        WorldObjectManager world = Jet.Singleton<WorldObjectManager>.Instance();
        Building spring = world.GetBuildingsByID("Spring")[0];
        Building shelter = world.GetBuildingsByID("Shelter")[0];
        Building palm = world.GetBuildingsByID("PalmTree").OrderBy(x => Vector3.Distance(x.transform.position, shelter.transform.position)).First();
        Vector3 home = shelter.transform.position;

        // The spring cannot be moved: held, it is not picked up, and let go it is just selected.
        PickUp(spring);
        Assert.False(spring.IsBeingDragged());
        LiftFinger();
        Host.Step();
        Assert.Same(spring, world.GetSelectedBuilding());

        // The shelter dropped on the palm tree beside it goes back where it stood, saying why.
        Vector3 finger = PickUp(shelter);
        Vector3 offset = CameraController.GetInstance().GetBuildingScreenSpaceDragOffset();
        Vector3 target = ScreenOf(palm.transform.position + new Vector3(0.5f, 0f, 0.5f)) - offset + new Vector3(75f, 0f, 0f);
        for (int i = 1; i <= 10; ++i)
        {
            MoveFinger(Vector3.Lerp(finger, target, i / 10f));
        }
        Assert.False(shelter.GetCurrentLocationValid());
        LiftFinger();
        Assert.False(shelter.IsBeingDragged());
        AssertAt(home, shelter.transform.position);
        Assert.Contains("Something is already here.", FloatingTexts());
    }

    static readonly Vector3 FlowerSpot = new Vector3(42f, 1f, -2f);

    [Fact]
    public void RemovedDecorationIsGoneOnceItsRemovalIsCollected()
    {
        RunAfterTutorial(nameof(PlantFlowersThenRemoveThem));
        RunIsolated(nameof(NoFlowersOnTheNextStart));
    }

    void PlantFlowersThenRemoveThem()
    {
        StartPlaying();
        StartDayTwo();
        Building flowers = PlantFlowers();
        Collect(flowers, 900);
        Assert.Equal(Building.BuildState.eBuildState_Idle, flowers.GetBuildState());

        // Its Remove button asks first; yes puts a villager to work on it.
        TapBuilding(flowers);
        ClickContext(flowers, "R");
        AnswerPopup("Yes");
        Assert.Equal(Building.BuildState.eBuildState_Removing, flowers.GetBuildState());
        Person remover = Jet.Singleton<PeopleManager>.Instance().GetAllPeople().Single(x => x.GetAllocatedBuilding() == flowers);

        // A removal cancelled stops and frees the villager; started again, it runs to the end.
        ClickContext(flowers, "CANCEL");
        Assert.Equal(Building.BuildState.eBuildState_Idle, flowers.GetBuildState());
        Assert.False(remover.IsAllocated());
        ClickContext(flowers, "R");
        AnswerPopup("Yes");
        Assert.Equal(Building.BuildState.eBuildState_Removing, flowers.GetBuildState());

        // Collected, the flowers are gone.
        Collect(flowers, 2400);
        Host.Step();
        Assert.True(flowers == null);
        Assert.Empty(Jet.Singleton<WorldObjectManager>.Instance().GetBuildingsByID("FlowerPatch"));

        Host.Run(180);
        RunUntil(() => !Jet.Singleton<WorldObjectManager>.Instance().IsBusy(), 300);
        Host.Pause(true);
        Host.Quit();
    }

    void NoFlowersOnTheNextStart()
    {
        StartIsland();
        Assert.Empty(Jet.Singleton<WorldObjectManager>.Instance().GetBuildingsByID("FlowerPatch"));
        Assert.Single(Jet.Singleton<WorldObjectManager>.Instance().GetBuildingsByID("Shelter"));
    }

    [Fact]
    public void CancelledBuildIsRefundedInFullAndCancelledGatherItsEnergy()
    {
        RunAfterTutorial(nameof(CancelAFlowerBuildAndAGather));
    }

    void CancelAFlowerBuildAndAGather()
    {
        StartPlaying();
        StartDayTwo();
        PlayerProfile profile = PlayerProfile.Instance();
        int coins = profile.GetCoins();
        int berries = profile.GetResource("Berries");

        // The flowers cost 2 energy and a berry; cancelled while building, both come back on the
        // next frame and the flowers go.
        Building flowers = PlantFlowers();
        Assert.Equal(coins - 2, profile.GetCoins());
        Assert.Equal(berries - 1, profile.GetResource("Berries"));
        TapBuilding(flowers);
        ClickContext(flowers, "CANCEL");
        Host.Step();
        Assert.True(flowers == null);
        Assert.Equal(coins, profile.GetCoins());
        Assert.Equal(berries, profile.GetResource("Berries"));

        // A gather costs its energy; cancelled, it is given back.
        Building bush = Jet.Singleton<WorldObjectManager>.Instance().GetBuildingsByID("BerryBush")[0];
        TapBuilding(bush);
        // The first time, a hint on gathering.
        AnswerPopup("OK");
        ClickContext(bush, "GATHER");
        AssignAndStart(1);
        Assert.Equal(coins - 2, profile.GetCoins());
        TapBuilding(bush);
        ClickContext(bush, "CANCEL");
        Assert.Equal(coins, profile.GetCoins());
        Assert.Empty(ContextButtons().Where(x => x.label.text == "Cancel"));
    }

    /// <summary>
    /// Plants flowers, unlocked from day 2, from the SVG build menu's Foliage tab (the only list
    /// that has them) at FlowerSpot with one villager. Returns them, being built.
    /// </summary>
    Building PlantFlowers()
    {
        BringIntoView(FlowerSpot);
        // The SVG HUD's build button, then the menu's Foliage tab (at (400, 60) of the document).
        Tap(new Vector3(1780f, 140f, 0f));
        RunUntil(() => MenuRoot.Instance().GetCurrentMenuName() == "BuildMenu", 30);
        Host.Run(30);
        Tap(new Vector3(400f, 1020f, 0f));
        Host.Run(5);
        MenuLayerBuildMenu menu = MenuLayerBuildMenu.GetInstance();
        Assert.Equal(new[] { "FlowerPatch" }, menu.GetCurrentCategoryData());

        SyraDex.SVGEntity item = menu.GetSVGResource().Find("Item0");
        Vector3 press = ScreenOfSvg(menu, item.Find(item, "ItemImage", typeof(SyraDex.SVGImage)));
        FingerDown(press);
        for (int i = 1; i <= 5; ++i)
        {
            MoveFinger(press + new Vector3(100f * i, 0f, 0f));
        }
        RunUntil(() => MenuRoot.Instance().GetCurrentMenuName() == "HUD", 30);
        Building flowers = Jet.Singleton<WorldObjectManager>.Instance().GetBuildingsByID("FlowerPatch").Single();
        Vector3 target = ScreenOf(FlowerSpot + new Vector3(0.5f, 0f, 0.5f)) + new Vector3(75f, 0f, 0f);
        for (int i = 1; i <= 5; ++i)
        {
            MoveFinger(Vector3.Lerp(press + new Vector3(500f, 0f, 0f), target, i / 5f));
        }
        LiftFinger();
        AssignAndStart(1);
        Assert.Equal(Building.BuildState.eBuildState_Building, flowers.GetBuildState());
        return flowers;
    }

    /// <summary>
    /// Brings the building into view and holds a finger on it for a little over a second (the
    /// long press that picks a movable building up). Returns where the finger is.
    /// </summary>
    static Vector3 PickUp(Building building)
    {
        Vector3 finger = SpotOn(building);
        FingerDown(finger);
        Host.Run(35);
        return finger;
    }

    static void AssertAt(Vector3 expected, Vector3 actual)
    {
        Assert.True(Vector3.Distance(expected, actual) < 0.01f, "at " + actual + ", not " + expected);
    }

    /// <summary>
    /// The texts floating up over the island now.
    /// </summary>
    static List<string> FloatingTexts()
    {
        List<string> texts = new List<string>();
        SyraDex.SVGEntity root = MenuLayerInWorldUI.GetInstance().GetSVGResource().GetHierarchy().GetRoot();
        foreach (SyraDex.SVGEntity element in root.GetChildren().Cast<SyraDex.SVGEntity>().Where(x => x.IsVisible()))
        {
            SyraDex.SVGText label = element.Find(element, "FloatAwayLabel", typeof(SyraDex.SVGText)) as SyraDex.SVGText;
            if (label != null && element.Find(element, "Icon", typeof(SyraDex.SVGImage)) == null)
            {
                texts.Add(label.GetText());
            }
        }
        return texts;
    }

    /// <summary>
    /// A screen point a little south of the building where only the ground is seen.
    /// </summary>
    static Vector3 BareGroundBeside(Building building)
    {
        for (float z = 4f; z < 12f; z += 1f)
        {
            Vector3 screen = ScreenOf(building.transform.position - new Vector3(0f, 0f, z));
            RaycastHit hit;
            if (Physics.Raycast(CameraController.GetInstance().ScreenPointToRay(screen), out hit) && hit.collider.GetComponent<TerrainTier>() != null)
            {
                return screen;
            }
        }
        throw new Xunit.Sdk.XunitException("no bare ground beside " + building.GetDatabaseID());
    }
}
