/*
 * Drives the in-game heads-up display for island scenes. Init caches the current scene controller
 * in sc and sets the day or night group and the end-of-day button. Update repeats those checks on
 * each visible frame, so Init must run first or the day/night and button logic is skipped. The
 * summaryActive flag, set by OpenSummary and cleared by ResetSummary, keeps the end-of-day button
 * hidden while a summary is open. Button handlers go through the tutorial state machine before
 * opening menus, and HideAll, ShowAll and ShowOnlyBuild switch buttons on and off for onboarding.
 */
using DG.Tweening;
using Jet;
using SyraDex;
using UnityEngine;
using UnityEngine.UI;

public class HUD : MenuScreen
{
    public GameObject endOfDayButton;
    public GameObject dayGroup;
    public GameObject nightGroup;
    GameObject gameWallet;

	public GameObject buildButton;
	public GameObject settingsButton;
    public GameObject TutorialArrow;

    /// <summary>
    /// Null when the current scene controller is not a challenge-island controller, so every use
    /// checks for null first.
    /// </summary>
    SceneControllerChallengeIsland sc;

    int m_LastUpdateGameTime = 0;
    /// <summary>
    /// Only assigned in Init, so Update compares against the mode seen at Init. Once the two
    /// differ, the button label is rewritten every frame.
    /// </summary>
    private bool lastNightMode = false;
    private bool summaryActive = false;

    public UnityEngine.UI.Image sheen;
    private float sheenTimePassed = 0;
    /// <summary>
    /// Seconds to wait before the next sheen. After each play it is redrawn from the range 2 to 10
    /// seconds.
    /// </summary>
    private float sheenDelay = 5; // First sheen doesn't take too long
    private DOTweenAnimation tween;

    protected override void Awake() 
	{
		base.Awake();
        // Static singleton set on Awake, so Instance() returns null until a HUD has woken.
        instance = this;
        gameWallet = GameObject.FindGameObjectWithTag("GameWallet");
	}

    static HUD instance;

    public static HUD Instance()
    {
        return instance;
    }

    public override void Init()
    {
        base.Init();

        sc = SceneManager.Instance().GetCurrentSceneController() as SceneControllerChallengeIsland;
        bool nightMode = false;

        if( sc != null )
        {
            nightMode = sc.IsNightTime();
            // Shown only when no summary is open, progress data exists and that data reports the
            // day can advance.
            endOfDayButton.SetActive(!summaryActive &&  sc.GetChallengeProgressData() != null && sc.GetChallengeProgressData().CanTransitionToNextDay());
            Text buttonText = endOfDayButton.GetComponentInChildren<Text>();
            string t = DictionaryManager.GetPhraseFromDefultDictionary("DaySummary");
            // The phrase is used as a format string, with the current day as its {0} argument.
            if( sc.GetChallengeProgressData() != null )
                buttonText.text = string.Format(t, sc.GetChallengeProgressData().GetCurrentDay());
        }
        
        lastNightMode = nightMode;
        dayGroup.SetActive(!nightMode);
        nightGroup.SetActive(nightMode);

    }

    protected override void Update()
    {
        base.Update();
        // Nothing below runs, including the sheen timer, while the HUD is hidden or the loading
        // screen is still showing.
        if( !IsVisible() || !LoadingScreen.Instance().IsFullyHidden() ) return;
        bool nightMode = false;

        // Check if we can activate end of day button
        if( sc != null )
        {
            nightMode = sc.IsNightTime();
            endOfDayButton.SetActive(!summaryActive && sc.GetChallengeProgressData() != null && sc.GetChallengeProgressData().CanTransitionToNextDay());
            if( lastNightMode != nightMode && sc.GetChallengeProgressData() != null )
            {
                Text buttonText = endOfDayButton.GetComponentInChildren<Text>();
                string t = DictionaryManager.GetPhraseFromDefultDictionary("DaySummary");
                buttonText.text = string.Format(t, sc.GetChallengeProgressData().GetCurrentDay());
            }
        }

        sheenTimePassed += Time.deltaTime;

        // Example: with sheenDelay at 5, the sheen restarts on the first frame where the
        // accumulated time passes 5 seconds. The timer then resets and a new delay is drawn.
        if(sheenTimePassed > sheenDelay)
        {
            sheenTimePassed = 0;
            sheenDelay = Random.Range(2f, 10f);
            DOTweenAnimation SheenTween = sheen.GetComponent<DOTweenAnimation>();
            SheenTween.DORestart();
            SheenTween.DOPlay();
        }


        // Update UI
        dayGroup.SetActive(!nightMode);
        nightGroup.SetActive(nightMode);
    }

    public void OpenSettings()
    {
        MenuSystem.Instance().StartMenu("Settings");
    }

	public void OpenBuild()
    {
        tween = buildButton.GetComponentInChildren<DOTweenAnimation>();
        tween.DOPlay();

        TutorialStateMachine.Instance().TriggerTutorial("build", () =>
        {
            MenuSystem.Instance().StartMenu("Build");
        });
    }

    public void OpenSummary()
    {
        SummaryActive();
        TutorialStateMachine.Instance().TriggerTutorial("endofday", () => {
            MenuSystem.Instance().StartMenu("DaySummary");
        });
    }

    public void MainMenu()
    {
        SceneControllerIslandBase island = SceneManager.Instance().GetCurrentSceneController() as SceneControllerIslandBase;
        // The tap is ignored unless the scene is an island and the world object manager is not
        // busy.
        if( island != null && Jet.Singleton<WorldObjectManager>.Instance().IsBusy() == false )
        {
            island.ReturnToFrontEnd();
        }
    }

    public void ShowTutorialArrow(bool shown)
    {
        TutorialArrow.SetActive(shown);
    }

    /// <summary>
    /// Used for onboarding tutorial
    /// </summary>
    public void ShowOnlyBuild()
    {
        HideAll();

        buildButton.SetActive(true);
        ShowTutorialArrow(true);
        Animator anim = buildButton.GetComponent<Animator>();
        if( anim )
        {
            anim.SetTrigger("Pulse");
        }
    }

    /// <summary>
    /// The tutorial arrow is hidden here, but ShowAll does not show it again.
    /// </summary>
    public void HideAll()
    {
        ShowTutorialArrow(false);
        buildButton.SetActive(false);
        settingsButton.SetActive(false);
        gameWallet.SetActive(false);
    }

    public void ShowAll()
    {
        buildButton.SetActive(true);
        // This also stores the tween for Rewind, which relies on OpenBuild or ShowAll having set
        // it.
        tween = buildButton.GetComponentInChildren<DOTweenAnimation>();
        tween.DORewind();
        settingsButton.SetActive(true);
        gameWallet.SetActive(true);

    }

    public void Rewind()
    {
        tween.DORewind();
    }

    public void SummaryActive()
    {
        summaryActive = true;
    }

    public void ResetSummary()
    {
        summaryActive = false;
    }
    
}
