/*
 * Runs the first tutorial as a fixed chain of steps held in sequence, which is also the saved
 * progress under the key "rails". ChangeSequence records a step and runs its entry setup in
 * EnterSequence. Steps then advance through game events registered in OnAdd and removed in
 * OnDestroy, through timed coroutines started via Game, and through popup callbacks. Each Process
 * call runs ProcessSequence, which keeps camera drag disabled during the waiting steps and moves
 * on from HarvestWoodFinished. The normal path runs Intro, FocusWood, HarvestWood,
 * HarvestWoodFinished, CampfireIntro, CampfireBuildWait, BuildingCampfire, CampfireComplete,
 * ShelterIntro, ShelterBuildWait, WaterIntro and Finished, which hands over to the challenge state
 * machine.
 */
using System.Collections;
using Jet;
using SyraDex;
using UnityEngine;
using UnityEngine.Events;
using Debug = Jet.Debug;

public class TutorialStateRails : TutorialStateBase
{
    private static UnityAction uh;

    public TutorialStateRails.RailsSequence sequence;

    /// <summary>
    /// Progress is the enum's integer value, so Intro saves as 0 and Finished as 12. A stored int
    /// is cast back without a range check, and OnEnter treats any value at or above Finished as
    /// done.
    /// </summary>
    public override int Progress
	{
		get
		{
			return (int)sequence;
		}
		set
		{
			sequence = (TutorialStateRails.RailsSequence)value;
		}
	}
	
	public override string ProgressKey
	{
		get
		{
			return "rails";
		}
	}

    public bool IsComplete
    {
        get { return sequence == RailsSequence.Finished; }
    }

    /// <summary>
    /// World-space camera targets for the intro, campfire and shelter steps.
    /// </summary>
    private Vector3 centrePos = new Vector3(37.74f, 0, -15.45f);
    private Vector3 campfirePos = new Vector3(53.5f, 0, -5.5f);
    private Vector3 shelterPos = new Vector3(15f, 0, 3f);

    /// <summary>
    /// Order matters: OnEnter compares against Finished, so a step placed after it would never be
    /// resumed.
    /// </summary>
    public enum RailsSequence
    {
        Intro,
        Welcome,
        FocusWood,
        HarvestWood,
        HarvestWoodFinished,
        CampfireIntro,
        CampfireBuildWait,
        BuildingCampfire,
        CampfireComplete,
        ShelterIntro,
        ShelterBuildWait,
        WaterIntro,
        Finished,
    }

    /// <summary>
    /// OnDestroy removes these same six handlers under the same event names.
    /// </summary>
    public override void OnAdd()
    {
        EventManager.Instance().RegisterForEvent(new CallBackManager.CallBackDelegate(TaskAssignOpened), "assign_opened");
        EventManager.Instance().RegisterForEvent(new CallBackManager.CallBackDelegate(HarvestComplete), "harvest_complete");
        EventManager.Instance().RegisterForEvent(new CallBackManager.CallBackDelegate(TaskStarted), "task_start");
        EventManager.Instance().RegisterForEvent(new CallBackManager.CallBackDelegate(BuildOpened), "build_opened");
        EventManager.Instance().RegisterForEvent(new CallBackManager.CallBackDelegate(BuildClosed), "build_closed");
        EventManager.Instance().RegisterForEvent(new CallBackManager.CallBackDelegate(BuildComplete), "build_complete");
    }

    public override void OnDestroy()
    {
        EventManager.Instance().DeRegisterForEvent(new CallBackManager.CallBackDelegate(TaskAssignOpened), "assign_opened");
        EventManager.Instance().DeRegisterForEvent(new CallBackManager.CallBackDelegate(HarvestComplete), "harvest_complete");
        EventManager.Instance().DeRegisterForEvent(new CallBackManager.CallBackDelegate(TaskStarted), "task_start");
        EventManager.Instance().DeRegisterForEvent(new CallBackManager.CallBackDelegate(BuildOpened), "build_opened");
        EventManager.Instance().DeRegisterForEvent(new CallBackManager.CallBackDelegate(BuildClosed), "build_closed");
        EventManager.Instance().DeRegisterForEvent(new CallBackManager.CallBackDelegate(BuildComplete), "build_complete");
    }

    public override void OnEnter()
    {
        // Enter given sequence if it's valid.
        if (sequence < RailsSequence.Finished)
        {
            ChangeSequence(sequence);
        }
        // Otherwise, reset the tutorial state machine.
        else
        {
            TutorialStateMachine.Instance().Reset();
        }
    }

    public override void OnExit()
    {
        base.OnExit();
    }

    public override void Process()
    {
        base.Process();
        ProcessSequence();
    }

    #region Sequence Methods

    private void ChangeSequence(RailsSequence newSequence)
    {
        // The field is assigned before EnterSequence because that method switches on it.
        Analytics.TutorialProgress(newSequence.ToString());
        Debug.Log(newSequence);
        sequence = newSequence;

        EnterSequence();
    }

    private void EnterSequence()
    {
        // While in the tutorial we should not display any of the HUD.
        HUD.Instance().HideAll();

        // Steps without a case here, such as HarvestWood and BuildingCampfire, only hide the HUD
        // and then wait for a game event.
        switch (sequence)
        {
            case RailsSequence.Intro:
                Game.Instance().StartExternalCoroutine(IntroRoutine());
                break;
            case RailsSequence.FocusWood:
                CameraController.GetInstance().SnapResetZoom();
                // The forest entry point is highlighted with an arrow only if one exists, while
                // the camera focuses on that building type and zooms in at the same time.
                var buildings = Singleton<WorldObjectManager>.Instance().GetBuildingsByID("A_Forest_EntryPoint_10x10");
                if (buildings.Count > 0)
                {
                    buildings[0].Focus(true);
                    buildings[0].ShowArrow(new Vector3(0f, 0f, 1f));
                }
                Game.Instance().StartExternalCoroutine(CameraUtils.FocusOnBuildingType("A_Forest_EntryPoint_10x10", 2.0f));
                Game.Instance().StartExternalCoroutine(ZoomToRatio(0.65f, -50));
                break;
            case RailsSequence.CampfireIntro:
                Game.Instance().StartExternalCoroutine(CampfireIntro());
                break;
            case RailsSequence.CampfireBuildWait:
            case RailsSequence.ShelterBuildWait:
                // Both build waits reveal only the build control of the HUD.
                HUD.Instance().ShowOnlyBuild();
                break;
            case RailsSequence.CampfireComplete:
                Game.Instance().StartExternalCoroutine(Delay());
                break;
            case RailsSequence.ShelterIntro:
                ResourcesIntro();
                break;
            case RailsSequence.WaterIntro:
                Game.Instance().StartExternalCoroutine(ResourcesFollowup());
                break;
            case RailsSequence.Finished:
                Game.Instance().StartCoroutine(Finished());
                break;
        }
    }

    private void ProcessSequence()
    {
        // This runs on every Process call, so during FocusWood and the build waits drag is
        // disabled again each time, overriding anything that re-enabled it. HarvestWoodFinished
        // lasts only until the next call.
        switch (sequence)
        {
            case RailsSequence.HarvestWoodFinished:
                ChangeSequence(RailsSequence.CampfireIntro);
                break;
            case RailsSequence.FocusWood:
                CameraController.GetInstance().DisableDrag();
                break;
            case RailsSequence.CampfireBuildWait:
            case RailsSequence.ShelterBuildWait:
                CameraController.GetInstance().DisableDrag();
                break;
        }
    }

    /// <summary>
    /// Used by CampfireComplete: it waits 1 second, makes everyone celebrate, waits 3 more and
    /// moves to ShelterIntro, 4 seconds in total.
    /// </summary>
    private IEnumerator Delay()
    {
        yield return new WaitForSeconds(1f);

        Singleton<PeopleManager>.Instance().TriggerCelebrate(Singleton<PeopleManager>.Instance().GetAllPeople());

        yield return new WaitForSeconds(3f);
        ChangeSequence(RailsSequence.ShelterIntro);
    }

    #endregion

    #region StateBase Overrides

    public override bool CanLeaveState(System.Type newState)
    {
        // The state machine may switch away only once the tutorial has finished.
        return this.sequence == RailsSequence.Finished;
    }

    public override bool CanSelectBuilding(string databaseID)
    {
        // During FocusWood only the forest entry point can be selected, and after Finished any
        // building can; every other step blocks selection.
        switch (sequence)
        {
            case RailsSequence.FocusWood: return databaseID == "A_Forest_EntryPoint_10x10";
            case RailsSequence.Finished: return true;
            default: return false;
        }
    }

    #endregion

    #region Intro

    private IEnumerator IntroRoutine()
    {
        // The letterbox is shown with no callback, and the popups follow only after the camera
        // focus coroutine completes.
        Letterbox.Instance().Show(null);

        yield return CameraUtils.FocusOnPoint(centrePos, 2.0f);

        // The delegate runs when the popup chain ends; it hides the letterbox and moves on to
        // FocusWood.
        var popups = TutorialStateMachine.Instance().BuildPopups(DictionaryManager.GetPhraseFromDefultDictionary("TUT_Title"), delegate
        {
            Letterbox.Instance().Hide();
            ChangeSequence(RailsSequence.FocusWood);
        },
        DictionaryManager.GetPhraseFromDefultDictionary("TUT_Intro1_0"),
        DictionaryManager.GetPhraseFromDefultDictionary("TUT_Intro1_1"),
        DictionaryManager.GetPhraseFromDefultDictionary("TUT_Intro1_2")
        );

        // Editor runs always count as the alpha channel, so the Skip option appears there. Skip
        // hides the letterbox and jumps straight to Finished.
        string channel = Application.isEditor ? "alpha" : CurrentBundleVersion.channel;
        
        if (channel == "alpha" ) 
        {
            popups[0].AddOption("Skip", delegate
            {
                Letterbox.Instance().Hide();
                ChangeSequence(RailsSequence.Finished);
            }, "SVG/PNG/Lozenge_Button.png");
        }

        // Only the first built popup is opened here, through ChallengePopup's tutorial mode.
        ChallengePopup.QueueTutorialPopup(popups[0]);
    }

    #endregion

    #region CampfireIntro

    /// <summary>
    /// Calls Zoom once before looping and then once per frame until the value Zoom returns is at or
    /// below ratio. For example, if the first call already returns 0.6 against a ratio of 0.65, the
    /// routine ends without yielding.
    /// </summary>
    private IEnumerator ZoomToRatio(float ratio, float speed)
    {
        float currentDistance = CameraController.GetInstance().Zoom(Time.deltaTime, speed);

        while (currentDistance > ratio)
        {
            currentDistance = CameraController.GetInstance().Zoom(Time.deltaTime, speed);
            yield return null;
        }
    }

    private IEnumerator FocusOnCampfire()
    {
        CameraController.GetInstance().SnapResetZoom();
        yield return CameraUtils.FocusOnPoint(campfirePos, 1.0f);
        yield return ZoomToRatio(0.0625f, -50);
    }

    private IEnumerator CampfireIntro()
    {
        yield return new WaitForSeconds(2);

        // After a 2 second wait, ShowCampfirePopups is handed to Letterbox.Show; it starts the
        // campfire camera move alongside the popups.
        Letterbox.Instance().Show(ShowCampfirePopups);
    }

    private void ShowCampfirePopups()
    {
        Game.Instance().StartExternalCoroutine(FocusOnCampfire());

        TutorialStateMachine.Instance().ShowPopups(DictionaryManager.GetPhraseFromDefultDictionary("TUT_Title"), delegate
        {
            Letterbox.Instance().Hide();
            ChangeSequence(RailsSequence.CampfireBuildWait);
        },
        DictionaryManager.GetPhraseFromDefultDictionary("TUT_Fire1_0"),
        DictionaryManager.GetPhraseFromDefultDictionary("TUT_Fire1_1")
        );
    }

    #endregion

    #region ResourcesIntro

    private IEnumerator ResourcesFocus()
    {
        CameraController.GetInstance().SnapResetZoom();
        yield return CameraUtils.FocusOnPoint(shelterPos, 2.0f);
        yield return ZoomToRatio(0.0445f, -50);
    }

    private void ResourcesIntro()
    {
        // The camera move to the shelter point starts together with the letterbox, not before it
        // as in the intro.
        Game.Instance().StartExternalCoroutine(ResourcesFocus());
        Letterbox.Instance().Show(ResourcesIntroPopup);
    }

    private void ResourcesIntroPopup()
    {
        MenuLayerGenericPopup.PopupData popup = new MenuLayerGenericPopup.PopupData();

        TutorialStateMachine.Instance().ShowPopups(DictionaryManager.GetPhraseFromDefultDictionary("TUT_Title"), delegate
        {
            Letterbox.Instance().Hide();

            ChangeSequence(RailsSequence.ShelterBuildWait);
        },
        DictionaryManager.GetPhraseFromDefultDictionary("TUT_Fire1_2"),
        DictionaryManager.GetPhraseFromDefultDictionary("TUT_Fire1_3")
        );
    }

    #endregion

    #region ResourcesFollowup

    /// <summary>
    /// Waits 3 seconds after the shelter task starts before showing the water popups.
    /// </summary>
    private IEnumerator ResourcesFollowup()
    {
        yield return new WaitForSeconds(3);
        Letterbox.Instance().Show(ShowResourcesPopup);
    }

    private void ShowResourcesPopup()
    {
        TutorialStateMachine.Instance().ShowPopups(DictionaryManager.GetPhraseFromDefultDictionary("TUT_Title"), delegate
        {
            Letterbox.Instance().Hide();

            // Once the water popups close, the camera focuses on the Spring building, and
            // FocusOnSpring itself ends the tutorial.
            Game.Instance().StartExternalCoroutine(FocusOnSpring());
        }, 
        DictionaryManager.GetPhraseFromDefultDictionary("TUT_Water1_0"),
        DictionaryManager.GetPhraseFromDefultDictionary("TUT_Water1_1")
        );
    }

    private IEnumerator FocusOnSpring()
    {
        CameraController.GetInstance().SnapResetZoom();
        yield return CameraUtils.FocusOnBuildingType("Spring", 1.5f);
        // The zoom runs as its own coroutine, so the 4 second wait starts at once instead of after
        // the zoom ends.
        Game.Instance().StartExternalCoroutine(ZoomToRatio(0.25f, -10));

        yield return new WaitForSeconds(4);
        ChangeSequence(RailsSequence.Finished);
    }

    #endregion

    #region Finished

    private IEnumerator Finished()
    {
        HUD.Instance().ShowAll();

        // The tutorial machine is reset immediately, while the first challenge day starts only 4
        // seconds later.
        TutorialStateMachine.Instance().Reset();

        yield return new WaitForSeconds(4);
        ChallengeStateMachine.Instance().ChangeState(ChallengeState.FirstDay);
    }

    #endregion

    #region Game Events

    /// <summary>
    /// In FocusWood, opening the task menu only counts for the forest entry point. That building
    /// loses its highlight, the task is fixed at 5 people with a time override of 5, and the wood
    /// popups follow through the letterbox.
    /// </summary>
    private void TaskAssignOpened(object data)
    {
        switch (sequence)
        {
            case RailsSequence.FocusWood:
                var building = Singleton<WorldObjectManager>.Instance().GetSelectedBuilding();
                if (building != null&&building.GetDatabaseID() == "A_Forest_EntryPoint_10x10")
                {
                    building.Focus(false);
                    TaskAssignMenu.Instance().SetRequiredPeople(5);
                    TaskAssignMenu.Instance().SetTimeOverride(5);
                    Letterbox.Instance().Show(TaskWood);
                }
                break;
            case RailsSequence.CampfireBuildWait:
                TaskAssignMenu.Instance().SetRequiredPeople(5);
                break;
        }
    }

    /// <summary>
    /// This popup chain's delegate only hides the letterbox; leaving FocusWood depends on the
    /// task_start event.
    /// </summary>
    private void TaskWood()
    {
        TutorialStateMachine.Instance().ShowPopups(DictionaryManager.GetPhraseFromDefultDictionary("TUT_Title"), delegate
        {
            Letterbox.Instance().Hide();
        },
        DictionaryManager.GetPhraseFromDefultDictionary("TUT_Wood1_0"),
        DictionaryManager.GetPhraseFromDefultDictionary("TUT_Wood1_1")
        );
    }

    private void HarvestComplete(object data)
    {
        // A harvest only counts during HarvestWood. It moves to HarvestWoodFinished, and
        // ProcessSequence starts CampfireIntro on its next call.
        switch (this.sequence)
        {
            case RailsSequence.HarvestWood:
                Singleton<WorldObjectManager>.Instance().CancelCurrentSelection();
                AudioManager.Instance().PlayDelayedSX("CelebrateCheers2", 1f, 1f);
                ChangeSequence(RailsSequence.HarvestWoodFinished);
                break;
        }
    }

    private void TaskStarted(object data)
    {
        // Starting a task advances three waiting steps; in the two build waits the tutorial arrow
        // is hidden after the change.
        switch (sequence)
        {
            case RailsSequence.FocusWood:
                ChangeSequence(RailsSequence.HarvestWood);
                break;
            case RailsSequence.CampfireBuildWait:
                ChangeSequence(RailsSequence.BuildingCampfire);
                HUD.Instance().ShowTutorialArrow(false);
                break;
            case RailsSequence.ShelterBuildWait:
                ChangeSequence(RailsSequence.WaterIntro);
                HUD.Instance().ShowTutorialArrow(false);
                break;
        }
    }

    private void BuildOpened(object data)
    {
        switch (sequence)
        {
        }
    }

    private void BuildClosed(object data)
    {
        switch (sequence)
        {
        }
    }

    private void BuildComplete(object data)
    {
        // A finished build only matters while the campfire is being built, and it leads to the
        // celebration step.
        switch (sequence)
        {
            case TutorialStateRails.RailsSequence.BuildingCampfire:
                ChangeSequence(TutorialStateRails.RailsSequence.CampfireComplete);
                break;
        }
    }

    #endregion
}
