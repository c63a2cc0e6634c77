using System.Collections.Generic;
using System.Linq;
using StandIn;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Plays the island as a player does: presses popup buttons, taps the world through the island's
/// camera, clicks context buttons, fills the task menu and drags from the build menu. Shared by
/// the tutorial, villager, weather, shop and audio tests.
/// </summary>
public abstract class IslandSession : GameStart
{
    protected static TutorialStateRails Rails()
    {
        return (TutorialStateRails)TutorialStateMachine.Instance().GetState(typeof(TutorialStateRails));
    }

    /// <summary>
    /// The button labelled so on a popup the player can touch (faded in, not fading out), or null.
    /// </summary>
    protected static Button PopupButton(string label)
    {
        foreach (GenericPopupButton option in Object.FindObjectsOfType(typeof(GenericPopupButton)))
        {
            CanvasGroup popup = option.GetComponentInParent<CanvasGroup>();
            if (option.label.text == label && popup.blocksRaycasts && MenuSystem.ShowingPopup())
            {
                return option.GetComponent<Button>();
            }
        }
        return null;
    }

    /// <summary>
    /// The villager nearest the camera, so no other stands in front of it.
    /// </summary>
    protected static Person NearestVillager()
    {
        Vector3 eye = CameraController.GetInstance().transform.position;
        return PeopleManager.Instance().GetAllPeople().OrderBy(p => (p.GetAICharacter().transform.position - eye).sqrMagnitude).First();
    }

    /// <summary>
    /// Waits for a popup button labelled so, presses it and waits until its popup has gone.
    /// </summary>
    protected static void Press(string label)
    {
        RunUntil(() => PopupButton(label) != null, 900);
        Button button = PopupButton(label);
        CanvasGroup popup = button.GetComponentInParent<CanvasGroup>();
        Phone.Press(button);
        RunUntil(() => popup == null, 60);
    }

    protected static void Click(GameObject button)
    {
        Phone.Press(button);
    }

    /// <summary>
    /// A finger down and up on the screen point where the island's camera sees this world point.
    /// </summary>
    protected static void Tap(Vector3 world)
    {
        Vector3 screen = CameraController.GetInstance().GetComponent<Camera>().WorldToScreenPoint(world);
        Host.Input.MousePosition = new Vector2(screen.x, screen.y);
        Host.Input.SetMouseButton(0, true);
        Host.Step();
        Host.Input.SetMouseButton(0, false);
        Host.Step();
    }

    protected static Building Building(string id)
    {
        return WorldObjectManager.Instance().GetBuildingsByID(id)[0];
    }

    /// <summary>
    /// Selects the building with a tap, then clicks its first context button.
    /// </summary>
    protected static void UseContextButton(Building building)
    {
        Tap(building.transform.position);
        RunUntil(() => ContextButtons().Any(), 30);
        Click(ContextButtons().First().gameObject);
        Host.Run(15);
    }

    static IEnumerable<ContextButton> ContextButtons()
    {
        return Object.FindObjectsOfType(typeof(ContextButton)).Cast<ContextButton>().Where(b => b.gameObject.activeInHierarchy);
    }

    /// <summary>
    /// Clicks free villagers into the open task menu until it lets the task start, then starts it.
    /// </summary>
    protected static void AssignAndStart()
    {
        TaskAssignMenu menu = TaskAssignMenu.Instance();
        RunUntil(() => MenuSystem.Instance().GetCurrentMenuName() == "TaskAssignMenu", 60);
        foreach (AssignPersonMenuItem row in menu.GetComponentsInChildren<AssignPersonMenuItem>())
        {
            if (menu.startTaskButton.interactable)
            {
                break;
            }
            Click(row.gameObject);
            Host.Run(10);
        }
        Click(menu.startTaskButton.gameObject);
        Host.Run(15);
    }

    /// <summary>
    /// Opens the build menu, drags the building's row out onto the world point and lets go there.
    /// </summary>
    protected static void DragBuild(string id, Vector3 world)
    {
        Click(HUD.Instance().buildButton);
        RunUntil(() => MenuSystem.Instance().GetCurrentMenuName() == "Build", 60);
        BuildMenuItem row = BuildMenu.Instance().GetComponentsInChildren<BuildMenuItem>().First(item => item.name == id);
        DraggableItem drag = row.GetComponentInChildren<DraggableItem>();

        // The building lands 75 pixels left of the finger (Building.UpdatePlacementMode).
        Vector3 screen = CameraController.GetInstance().GetComponent<Camera>().WorldToScreenPoint(world);
        PointerEventData finger = new PointerEventData(null);
        finger.position = new Vector2(screen.x + 75, screen.y);
        finger.pointerCurrentRaycast = new RaycastResult { gameObject = BuildMenu.Instance().blocker };
        Host.Input.MousePosition = finger.position;
        Host.Input.SetMouseButton(0, true);
        drag.OnPointerDown(finger);
        drag.OnDrag(finger);
        Host.Run(10);
        Host.Input.SetMouseButton(0, false);
        Host.Run(10);
    }

    /// <summary>
    /// Waits for the work to finish, then collects it with a tap on the button that floats over
    /// the building.
    /// </summary>
    protected static void Collect(Building building)
    {
        RunUntil(() => building.HasHarvestAction(), 900);
        Host.Run(2);
        Tap(building.transform.position + new Vector3(0f, 3f, 0f));
    }

    /// <summary>
    /// Lets game time pass in one-second frames (a slow device) until the condition holds.
    /// </summary>
    protected static void PassTimeUntil(System.Func<bool> condition, int seconds)
    {
        Host.FrameStep = 1f;
        RunUntil(condition, seconds);
        Host.FrameStep = 1f / 30f;
    }

    /// <summary>
    /// Waits for the night, ends the day from the HUD, continues from the day summary and starts
    /// the next day. The first end of day shows its hint first.
    /// </summary>
    protected static void EndTheDay(bool firstTime)
    {
        int day = Island().GetChallengeProgressData().GetCurrentDay();
        PassTimeUntil(() => HUD.Instance().endOfDayButton.activeInHierarchy, 700);
        Click(HUD.Instance().endOfDayButton);
        if (firstTime)
        {
            Press("OK");
        }
        RunUntil(() => DaySummary.Instance().continueButton.activeInHierarchy, 400);
        Click(DaySummary.Instance().continueButton);
        Press("OK");
        RunUntil(() => ChallengeNow() == ChallengeState.Normal && Island().GetChallengeProgressData().GetCurrentDay() == day + 1, 120);
    }

    /// <summary>
    /// Plays the first-play rails from the island's start to the first day's popup, and closes it.
    /// </summary>
    protected void PlayTutorial()
    {
        StartIsland();
        Press("Next");
        Press("Next");
        Press("OK");

        Building forest = Building("A_Forest_EntryPoint_10x10");
        UseContextButton(forest);
        Press("Next");
        Press("OK");
        AssignAndStart();
        Collect(forest);

        Press("Next");
        Press("OK");
        DragBuild("CampFire", new Vector3(53.5f, 1f, -5.5f));
        AssignAndStart();
        Collect(Building("CampFire"));

        Press("Next");
        Press("OK");
        DragBuild("Shelter", new Vector3(15f, 1f, 3f));
        AssignAndStart();

        Press("Next");
        Press("OK");
        RunUntil(() => ChallengeNow() == ChallengeState.FirstDay, 600);
        Press("OK");
        RunUntil(() => ChallengeNow() == ChallengeState.Normal, 60);
    }
}

/// <summary>
/// The first-play rails and the one-off hints.
/// </summary>
public class TutorialTests : IslandSession
{
    [Fact]
    public void RailsLeadTheFirstPlayToTheFirstDayAndHintsShowOnce()
    {
        RunIsolated(nameof(PlayTheRailsThenBuild));
        RunIsolated(nameof(BuildAgainAfterARestart));
    }

    void PlayTheRailsThenBuild()
    {
        PlayTutorial();

        Assert.True(Rails().IsComplete);
        Assert.Null(TutorialStateMachine.Instance().GetState());
        Assert.True(HUD.Instance().settingsButton.activeSelf);
        Assert.Equal(global::Building.BuildState.eBuildState_Building, Building("Shelter").GetBuildState());

        // The first use of the build menu shows its hint; the menu opens only once it is read.
        Click(HUD.Instance().buildButton);
        RunUntil(() => PopupButton("OK") != null, 300);
        Assert.Equal("HUD", MenuSystem.Instance().GetCurrentMenuName());
        Press("OK");
        RunUntil(() => MenuSystem.Instance().GetCurrentMenuName() == "Build", 60);
        Click(BuildMenu.Instance().transform.Find("CloseButton").gameObject);
        Host.Run(30);

        Click(HUD.Instance().buildButton);
        Host.Run(30);
        Assert.Equal("Build", MenuSystem.Instance().GetCurrentMenuName());
        Assert.False(MenuSystem.ShowingPopup());
        Host.Pause(true);
        Host.Quit();
    }

    void BuildAgainAfterARestart()
    {
        StartIsland();
        Host.Run(60);
        Assert.True(Rails().IsComplete);
        Assert.Null(TutorialStateMachine.Instance().GetState());
        Assert.False(MenuSystem.ShowingPopup());

        Click(HUD.Instance().buildButton);
        Host.Run(30);
        Assert.Equal("Build", MenuSystem.Instance().GetCurrentMenuName());
        Assert.False(MenuSystem.ShowingPopup());
    }

    [Fact]
    public void DuringTheRailsOnlyTheForestEntryCanBeSelected()
    {
        RunIsolated(nameof(TapAroundOnTheRails));
    }

    void TapAroundOnTheRails()
    {
        StartIsland();
        Press("Next");
        Press("Next");
        Press("OK");
        Assert.Equal(TutorialStateRails.RailsSequence.FocusWood, Rails().sequence);

        Tap(Building("Spring").transform.position);
        Assert.Null(WorldObjectManager.Instance().GetSelectedBuilding());

        // A tapped villager gets no quick button until the rails are done.
        Tap(NearestVillager().GetAICharacter().transform.position + new Vector3(0f, 0.9f, 0f));
        Assert.False(CharacterMenu.Instance().characterButton.activeSelf);

        Tap(Building("A_Forest_EntryPoint_10x10").transform.position);
        Assert.Equal("A_Forest_EntryPoint_10x10", WorldObjectManager.Instance().GetSelectedBuilding().GetDatabaseID());
    }
}
