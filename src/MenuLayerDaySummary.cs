/*
 * End-of-day panel for a challenge island. EnterPage reads the scene's progress data to work out
 * the next day. It titles the panel with the day just finished and labels the confirm button
 * either to complete the challenge or to start the next day. Confirm advances the day and returns
 * to the HUD, or opens ChallengeSummary after the last day. Cancel returns to the HUD.
 */
#pragma warning disable 0649

using Jet;
using Jet.Menus;
using SyraDex;
using UnityEngine;

public class MenuLayerDaySummary : MenuLayerIslandBase
{
    private SVGText m_ConfirmText = null;
    private SVGText m_Title = null;

    /// <summary>
    /// Set only in EnterPage when the scene is a challenge island; otherwise it keeps its previous
    /// value.
    /// </summary>
    private bool m_LastDay = false;

    public override bool Instance()
    {
        bool Success = base.Instance();
        return Success;
    }

    public override bool Initialize()
    {
        m_Title = GetSVGResource().FindText("Var:Title");
        m_ConfirmText = GetSVGResource().FindText("ConfirmText");
        return base.Initialize();
    }

    public override void EnterPage()
    {
        base.EnterPage();

        // Without a challenge scene this default makes the title show day 0 and the button offer
        // day 1.
        int nextDay = 1;
        SceneControllerChallengeIsland scene = SceneManager.Instance().GetCurrentSceneController() as SceneControllerChallengeIsland;
        if(scene != null)
        {
            nextDay = scene.GetChallengeProgressData().GetCurrentDay() + 1;
            // Example: current day 3 of 3 gives nextDay 4, which is greater than 3, so this is the
            // last day. Day 2 of 3 gives nextDay 3, so it is not.
            m_LastDay = nextDay > scene.GetChallengeProgressData().GetTotalDays();
        }

        // Initlize the panel
        string dayNumber = DictionaryManager.GetPhraseFromDefultDictionary("DaySummary");
        // Formats the localized DaySummary phrase with the day just finished.
        m_Title.SetText(string.Format(dayNumber, nextDay - 1));

        if(m_LastDay)
        {
            // A text tag is used here, while the other branch formats a looked-up phrase with the
            // next day.
            m_ConfirmText.SetTextTag("CompleteChallenge");
        }
        else
        {
            string startNextDay = DictionaryManager.GetPhraseFromDefultDictionary("StartNextDay");
            m_ConfirmText.SetText(string.Format(startNextDay, nextDay));
        }
    }

    public override bool ExitPage(eMenuAction action = eMenuAction.eAction_Select)
    {
        if (!base.ExitPage(action))
        {
            return false;
        }
        return true;
    }

    public override bool Animate()
    {
        bool Animating = base.Animate();
        return Animating;
    }

    public override void Process()
    {
        base.Process();

        if (!HasFocus())
            return;

        HandleMenuEvents();
        CameraController.GetInstance().SetMenusHasTouch();
    }

    private void Cancel()
    {
        MenuRoot.Instance().StartMenu("HUD", false);
    }

    private void HandleMenuEvents()
    {
        int EventID = MenuRoot.Instance().GetMenuVars().MenuEvent;
        switch (EventID)
        {
            case EVENT_CANCEL:
                {
                    MenuRoot.Instance().GetMenuVars().MenuEvent = EVENT_NONE;
                    Cancel();
                    break;
                }
            case EVENT_CONFIRM:
                {
                    MenuRoot.Instance().GetMenuVars().MenuEvent = EVENT_NONE;

                    // Advance the day if the data exists
                    SceneControllerChallengeIsland scene = SceneManager.Instance().GetCurrentSceneController() as SceneControllerChallengeIsland;
                    // With no challenge scene, confirm only clears the event and the panel stays
                    // open.
                    if (scene != null)
                    {
                        if (!m_LastDay)
                        {
                            // The day advances before the HUD is started.
                            scene.GetChallengeProgressData().TransitionToNextDay();
                            MenuRoot.Instance().StartMenu("HUD", false);
                        }
                        else
                        {
                            MenuRoot.Instance().StartMenu("ChallengeSummary", false);
                        }
                    }
                    break;
                }
        }
    }

    public override void Render(float Delta)
    {
        base.Render(Delta);
    }
}
