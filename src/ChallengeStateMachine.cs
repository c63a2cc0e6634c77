/*
 * Runs the challenge island's day flow as a state machine. ChangeState only records a request, and
 * the next UpdateState call applies it by running ExitState on the old state and EnterState on the
 * new one, then does the current state's per-frame work. In Normal it ticks the tutorial and
 * advances two timers that switch a storm on and off using the day's WeatherData. During daytime
 * it also checks daily rewards and whether all of the day's challenges are done. EndDay goes to
 * PeopleLeaving or NewDay; both end in popups or coroutines that request the next state, and
 * leaving Normal pauses game time while entering it resumes it.
 */
using Jet;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Debug = Jet.Debug;

public enum ChallengeState
{
    Invalid,
    Start,
    FirstDay,
    EndDay,
    NewDay,
    Normal,
    PeopleLeaving,
    DailyReward,
    Count
}

public class ChallengeStateMachine : MonoBehaviour
{
    /// <summary>
    /// A pending transition: ChangeState writes newState and sets changeRequest, and UpdateState
    /// applies it later. A request for the state that is already current is dropped without running
    /// exit or enter.
    /// </summary>
    private ChallengeState currentState;
    private ChallengeState newState;
    private bool changeRequest;

    /// <summary>
    /// Range in seconds for a storm's length, which StartWeather draws from while startingWeather
    /// is true. Start and NewDay replace these defaults with the day's WeatherData when that day
    /// does damage.
    /// </summary>
    private float minBetween = 300.0f;
    private float maxBetween = 1800.0f;

    private List<string> weatherTypes = new List<string>{
"calm",
"storm",
"flat",
"windy",
"rain",
"stormrain"
    };

    private SceneControllerChallengeIsland sc;

    /// <summary>
    /// The storm-end timer: weatherEventTime is the current storm's length, and 0 means no end is
    /// scheduled, so the end check in Normal is skipped.
    /// </summary>
    private float weatherEventElapsed;
    private float weatherEventTime;

    /// <summary>
    /// The countdown to the next storm. A nextWeatherTime of 0 turns off the start check, which is
    /// how calm days and a running storm keep another storm from being scheduled.
    /// </summary>
    private float nextWeatherTime;
    private float nextWeatherElapsed;

    private float minNext;
    private float maxNext;

    /// <summary>
    /// Set when a storm starts and cleared when it ends or a new day begins; IsStormActive exposes
    /// it.
    /// </summary>
    private bool stormActive;
    private WeatherData todaysWeather;

    /// <summary>
    /// Set in EndDay when anyone is leaving, read by DisplayNewDay to skip the celebration, and
    /// reset on entering Normal.
    /// </summary>
    private bool leaving;
    /// <summary>
    /// Sent as the WeatherChanged event payload and read by StartWeather to decide whether to draw
    /// a storm length.
    /// </summary>
    private bool startingWeather = false;

    private static ChallengeStateMachine instance;

    public static ChallengeStateMachine Instance()
    {
        return instance;
    }

    private void Awake()
    {
        // The "as" cast gives null if the current scene controller is another type; sc is used
        // later in Normal and DisplayNewDay.
        sc = SceneManager.Instance().GetCurrentSceneController() as SceneControllerChallengeIsland;
        instance = this;
        // Both tutorial states are registered before LoadProgress is called.
        TutorialStateMachine tsm = gameObject.AddComponent<TutorialStateMachine>();
        tsm.AddState(new TutorialStateRails());
        tsm.AddState(new TutorialStateHints());

        WeatherData weather = WeatherEventDatabase.Instance().GetDaysWeather(7);
        tsm.LoadProgress();
    }

    public ChallengeState GetCurrentState()
    {
        return currentState;
    }

    /// <summary>
    /// The transition runs on the next UpdateState call. If this is called twice before then, only
    /// the last state is kept.
    /// </summary>
    public void ChangeState(ChallengeState state)
    {
        newState = state;
        changeRequest = true;
    }

    /// <summary>
    /// Only in Normal does suspending the app pause the game clock and resuming restart it; in
    /// other states the clock is left as it is.
    /// </summary>
    private void OnApplicationPause(bool paused)
    {
        switch (currentState) {
            case ChallengeState.Normal:
            {
                PlayerProfile.Instance().PauseGameTime(paused);
            }
            break;
            default:
            {
            }
            break;
        }
    }

    /// <summary>
    /// Losing focus pauses the game clock and regaining focus resumes it, again only while in
    /// Normal.
    /// </summary>
    private void OnApplicationFocus(bool focus)
    {
        switch (currentState) {
            case ChallengeState.Normal:
            {
                PlayerProfile.Instance().PauseGameTime(!focus);
            }
            break;
            default:
            {
            }
            break;
        }
    }

    /// <summary>
    /// Runs before currentState is updated, so during entry currentState still holds the state
    /// being left.
    /// </summary>
    private void EnterState(ChallengeState state)
    {
        switch (state) {
            case ChallengeState.FirstDay:
            {
                Analytics.StartDay(1);
                PlayerProfile.Instance().PauseGameTime(true);
                // The day-one popup is queued only after the letterbox finishes showing, through
                // the Show callback; its OK button moves to Normal.
                Letterbox.Instance().Show(DisplayFirstDay);
            }
            break;
            case ChallengeState.EndDay:
            {
            }
            break;
            case ChallengeState.NewDay:
            {
                PlayerProfile.Instance().PauseGameTime(true);
                StartCoroutine(CameraUtils.FocusOnBuildingType(typeof(CampFire), 2.0f));
                Letterbox.Instance().Show(DisplayNewDay);

                // Uses the day counter plus one because the counter only advances when the player
                // presses OK in DisplayNewDay's popup.
                todaysWeather = WeatherEventDatabase.Instance().GetDaysWeather(PlayerProfile.Instance().GetCurrentChallengeData().GetCurrentDay() + 1);

                // A storm still running at day's end is stopped at once, and WeatherChanged is
                // broadcast with false.
                if (stormActive) {
                    stormActive = false;
                    startingWeather = false;
                    EventManager.Instance().TriggerEvent("WeatherChanged", startingWeather);
                }

                // Damaging days start calm and schedule the first storm after a random delay from
                // the day's event range. startingWeather is false here, so StartWeather leaves the
                // storm length at 0. Days without damage set both timers to 0, so neither storm
                // check fires.
                if (todaysWeather.m_DamageDone > 0) {
                    StartWeather("calm");
                    minBetween = todaysWeather.m_MinDuration;
                    maxBetween = todaysWeather.m_MaxDuration;
                    weatherEventTime = 0;
                    nextWeatherTime = UnityEngine.Random.Range(todaysWeather.m_MinTimeBetweenEvent, todaysWeather.m_MaxTimeBetweenEvent);
                    nextWeatherElapsed = 0;
                }
                else
                {
                    StartWeather("calm");
                    nextWeatherTime = 0;
                    weatherEventTime = 0;
                }
            }
            break;
            case ChallengeState.Normal:
            {
                leaving = false;
                // Resets leaving, removes the bars and restarts the game clock that entering
                // FirstDay or NewDay, or leaving Normal, had paused.
                Letterbox.Instance().Hide();
                PlayerProfile.Instance().PauseGameTime(false);
            }
            break;
            case ChallengeState.DailyReward:
            {
                // Stops the ZoomEffect that Start added, if it is still on the object, before the
                // crate reveal; the reveal returns to Normal.
                ZoomEffect zoom = GetComponent<ZoomEffect>();
                if(zoom) zoom.Kill();
                StartCoroutine(AnimateDailyReward());
            }
            break;
            case ChallengeState.PeopleLeaving:
            {
                StartCoroutine(AnimatePeopleLeaving());
            }
            break;
            default:
            {
            }
            break;
        }
    }

    /// <summary>
    /// Only Normal has exit work: pausing the clock means every state entered from Normal starts
    /// with game time stopped.
    /// </summary>
    private void ExitState(ChallengeState state)
    {
        switch (state) {
            case ChallengeState.Normal:
            {
                PlayerProfile.Instance().PauseGameTime(true);
            }
            break;
            default:
            {
            }
            break;
        }
    }

    /// <summary>
    /// Has to be called each frame by the owner, because the class has no Update of its own. A
    /// queued transition is applied first, so the new state's branch runs in the same call.
    /// </summary>
    public void UpdateState()
    {
        if (changeRequest && currentState != newState) {
            ExitState(currentState);
            EnterState(newState);
            currentState = newState;
            changeRequest = false;
        }

        // Reloaded on every call for the current day, which replaces the next-day weather that
        // NewDay stored.
        todaysWeather = WeatherEventDatabase.Instance().GetDaysWeather(PlayerProfile.Instance().GetCurrentChallengeData().GetCurrentDay());

        switch (currentState) {
            // One-time setup before Normal. Unlike NewDay, its damage branch loads no weather
            // config. The switch to Normal takes effect on the next call.
            case ChallengeState.Start:
            {
                if (todaysWeather.m_DamageDone > 0)
                {
                    minBetween = todaysWeather.m_MinDuration;
                    maxBetween = todaysWeather.m_MaxDuration;
                    weatherEventTime = 0;
                    nextWeatherTime = UnityEngine.Random.Range(todaysWeather.m_MinTimeBetweenEvent, todaysWeather.m_MaxTimeBetweenEvent);
                    nextWeatherElapsed = 0;

                }
                else
                {
                    StartWeather("calm");
                    nextWeatherTime = 0;
                    weatherEventTime = 0;
                }
                TutorialStateMachine.Instance().ChangeState(typeof(TutorialStateRails), true);
                ChangeState(ChallengeState.Normal);
                gameObject.AddComponent<ZoomEffect>();
            }
            break;
            case ChallengeState.Normal:
            {
                TutorialStateMachine.Instance().Process();

                // Both timers advance on every Normal frame; the checks below ignore them while
                // their target is 0.
                weatherEventElapsed += Time.deltaTime;
                nextWeatherElapsed += Time.deltaTime;

                
                // When the storm's length has run out, the fade-out starts, the next storm gets a
                // new random delay from the day's range, and its timer restarts. For example, a
                // storm length of 600 ends after 600 seconds of Normal frames.
                if(weatherEventElapsed >= weatherEventTime && weatherEventTime != 0)
                {
                    startingWeather = false;
                    StartCoroutine(FadeOut());
                    nextWeatherTime = UnityEngine.Random.Range(todaysWeather.m_MinTimeBetweenEvent, todaysWeather.m_MaxTimeBetweenEvent);
                    stormActive = false;
                    nextWeatherElapsed = 0;
                    weatherEventTime = 0;
                    EventManager.Instance().TriggerEvent("WeatherChanged", startingWeather);
                }

                if(nextWeatherElapsed >= nextWeatherTime && nextWeatherTime != 0)
                {
                    // startingWeather must be true before FadeIn starts, because the coroutine's
                    // first StartWeather call runs at once and reads it to draw the storm length.
                    // The second call, 4 seconds later, draws the length again and restarts its
                    // timer.
                    startingWeather = true;
                    StartCoroutine(FadeIn());
                    stormActive = true;
                    nextWeatherTime = 0;
                    EventManager.Instance().TriggerEvent("WeatherChanged", startingWeather);
                }

                // Reward and completion checks only run during daytime.
                if (!sc.IsNightTime()) {
                    DailyRewardDatabase.Instance().CheckShowDailyReward();
                    CheckChallengesComplete();
                }

            }
            break;
            case ChallengeState.EndDay:
            {
                // Chooses the boat sequence only if someone is leaving. Clearing
                // displayedChallengePopup lets the next day's completion popup appear.
                leaving = Jet.Singleton<PeopleManager>.Instance().PeopleLeavingCount() > 0;

                ChangeState(leaving ? ChallengeState.PeopleLeaving : ChallengeState.NewDay);
                displayedChallengePopup = false;
            }
            break;
            default:
            {
            }
            break;
        }
    }

    /// <summary>
    /// Storm in two steps: storm config first, then storm with rain 4 seconds later.
    /// </summary>
    IEnumerator FadeIn()
    {
        StartWeather("storm");
        yield return new WaitForSeconds(4);
        StartWeather("stormrain");
    }

    /// <summary>
    /// Steps back through the storm config for 6 seconds before calm. startingWeather is false
    /// here, so both calls set the storm length to 0.
    /// </summary>
    IEnumerator FadeOut()
    {
        StartWeather("storm");
        yield return new WaitForSeconds(6);
        StartWeather("calm");
    }

    private bool displayedChallengePopup = false;
    /// <summary>
    /// Only acts while the HUD menu is current with no popup showing. The day counts as complete
    /// when every challenge ID in the scenario is completed, and an empty challenge list also
    /// counts. The flag stops the popup being queued again each frame.
    /// </summary>
    private void CheckChallengesComplete()
    {
        if (!displayedChallengePopup && MenuSystem.Instance().GetCurrentMenuName() == "HUD" && !MenuSystem.ShowingPopup()) {
            ChallengeProgressData challenge = PlayerProfile.Instance().GetCurrentChallengeData();
            ScenarioData scenario = ScenarioDatabase.Instance().GetScenario(PlayerProfile.Instance().Season, challenge.GetCurrentDay());
            bool complete = true;
            for (int challengeIndex = 0; challengeIndex < scenario.m_Challenges.Count; challengeIndex++) {
                if (!challenge.GetQuestCompleted(scenario.m_Challenges[challengeIndex])) {
                    complete = false;
                    break;
                }
            }
            if (complete) {
                Letterbox.Instance().Show(DisplayChallengesCompletePopup);
                displayedChallengePopup = true;
            }
        }
    }

    /// <summary>
    /// "No" hides the bars but leaves the flag set, so the popup is not offered again that day.
    /// "Yes" marks the day as skipped, clears the flag and opens the DaySummary menu.
    /// </summary>
    private void DisplayChallengesCompletePopup()
    {
        ChallengeProgressData challenge = PlayerProfile.Instance().GetCurrentChallengeData();
        MenuLayerGenericPopup.PopupData popupData = new MenuLayerGenericPopup.PopupData();
        popupData.AddOption("No", (MenuLayerGenericPopup.PopupData result) => {
            Letterbox.Instance().Hide();
        },"SVG/PNG/Lozenge_Button.png");
        popupData.AddOption("Yes", (MenuLayerGenericPopup.PopupData result) => {
            Letterbox.Instance().Hide();
            challenge.m_SkippingDay = true;
            displayedChallengePopup = false;
            HUD.Instance().SummaryActive();
            MenuSystem.Instance().StartMenu("DaySummary");
        },"SVG/PNG/Lozenge_Button.png");
        ChallengePopup.QueuePopup(popupData, challenge.GetCurrentDay(), true);
    }

    /// <summary>
    /// Loads the named weather config and restarts the storm timer. A length is drawn only while
    /// startingWeather is true; with the defaults, that gives 300 to 1800 seconds.
    /// </summary>
    private void StartWeather(string type)
    {
        WeatherManager.Instance.LoadConfig(type);
        if(startingWeather)
        {
            weatherEventTime = UnityEngine.Random.Range(minBetween, maxBetween);
        }
        else
        {
            weatherEventTime = 0;
        }
        weatherEventElapsed = 0;
        Debug.Log("starting " + type + " for " + weatherEventTime);
    }

    private void DisplayFirstDay()
    {
        MenuLayerGenericPopup.PopupData popupData = new MenuLayerGenericPopup.PopupData();
        popupData.AddOption("OK", (MenuLayerGenericPopup.PopupData result) => {
            ChangeState(ChallengeState.Normal);
        }, "SVG/PNG/Lozenge_Button.png");

        ChallengePopup.QueuePopup(popupData, 1, false);
    }

    /// <summary>
    /// The popup is labelled with the next day's number because TransitionToNextDay only runs in
    /// the OK handler. Everyone celebrates there unless people left.
    /// </summary>
    private void DisplayNewDay()
    {
        MenuLayerGenericPopup.PopupData popupData = new MenuLayerGenericPopup.PopupData();
        popupData.AddOption("OK", (MenuLayerGenericPopup.PopupData result) => {
            sc.GetChallengeProgressData().TransitionToNextDay();
            HUD.Instance().ResetSummary();
            if(!leaving) Jet.Singleton<PeopleManager>.Instance().TriggerCelebrate(Jet.Singleton<PeopleManager>.Instance().GetAllPeople());
            ChangeState(ChallengeState.Normal);
        }, "SVG/PNG/Lozenge_Button.png");

        ChallengePopup.QueuePopup(popupData, sc.GetChallengeProgressData().GetCurrentDay() + 1, false);
    }

    public bool IsStormActive()
    {
        return stormActive;
    }

    /// <summary>
    /// Shows the crate and waits for the camera focus coroutine to finish, since yielding an
    /// IEnumerator runs it nested, then returns to Normal.
    /// </summary>
    IEnumerator AnimateDailyReward()
    {
        DailyRewardDatabase.Instance().SetCrateVisible(true);

        yield return CameraUtils.FocusOnBuildingType(typeof(Crate), 2.0f);

        ChangeState(ChallengeState.Normal);
    }

    /// <summary>
    /// Set by AbortBoatCheck after 20 seconds, which caps the wait for everyone to board.
    /// </summary>
    private bool abort = false;
    IEnumerator AbortBoatCheck()
    {
        yield return new WaitForSeconds(20);
        abort = true;
    }

    IEnumerator AnimatePeopleLeaving()
    {
        // Shows the bars with no callback; the sequence ends by requesting NewDay itself, and
        // entering Normal later hides them.
        Letterbox.Instance().Show(null);

        CameraController.GetInstance().SnapResetZoom();
   
        // Boat arrives
        GameObject boatObj = GameObject.FindGameObjectWithTag("Boat");
        Boat boat = boatObj ? boatObj.GetComponent<Boat>() : null;
        Vector3 boatPos = new Vector3(50.35156f, 0, 13.81641f);
        // Leavers are collected once, by their leaving flag, before they start walking.
        List<Person> people = Jet.Singleton<PeopleManager>.Instance().GetAllPeople().FindAll(x => x.m_IsLeaving);

        abort = false;
        for (int i = 0; i < people.Count; i++)
        {
            people[i].GetAICharacter().GoToBoat();
        }

        boat.StartAnim();

        StartCoroutine(CameraUtils.FocusOnPoint(boatPos, 2.0f));
        // Waits until the boat pauses at its stop before sending people aboard.
        while (!boat.Paused)
        {
            yield return null;
        }

        // The 20-second cap starts only after the boat has paused. abort was reset above because
        // the field carries over from the previous run.
        StartCoroutine(AbortBoatCheck());
        for (int i = 0; i < people.Count; i++)
        {
            people[i].GetAICharacter().MoveToLocation(boat.transform.position);
        }

        // Continues once every leaver reports being on board, or when the cap runs out.
        while (!abort && !people.TrueForAll(x => x.GetAICharacter().IsOnboardBoat()))
        {
            yield return null;
        }

        // The leaving count is reported before RemovePeopleLeaving clears those people.
        Analytics.PeopleLeaving(Jet.Singleton<PeopleManager>.Instance().PeopleLeavingCount());
        Jet.Singleton<PeopleManager>.Instance().RemovePeopleLeaving();
        boat.ResumeAnim();

        // After the boat's departure animation ends, the day moves on.
        while (boat.Animating)
        {
            yield return null;
        }

        ChangeState(ChallengeState.NewDay);
    }

}
