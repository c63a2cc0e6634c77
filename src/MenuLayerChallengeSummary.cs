/*
 * End-of-challenge summary page. While focused, each Process call handles menu events and tells
 * the camera controller that the menus hold the touch. On confirm, if the current scene controller
 * is a challenge island, it returns to the front end and then clears the player profile's
 * in-progress challenge id. With any other scene the confirm event is consumed and nothing else
 * happens.
 */
#pragma warning disable 0649

using Jet;
using Jet.Menus;
using SyraDex;
using UnityEngine;

public class MenuLayerChallengeSummary : MenuLayerIslandBase
{
    private SVGText m_Title = null;

    public override bool Instance()
    {
        bool Success = base.Instance();
        return Success;
    }

    public override bool Initialize()
    {
        m_Title = GetSVGResource().FindText("Var:Title");
        return base.Initialize();
    }

    public override void EnterPage()
    {
        base.EnterPage();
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
            case EVENT_CONFIRM:
                {
                    // The event is reset first so the confirm is handled once, even if the scene
                    // is not a challenge island.
                    MenuRoot.Instance().GetMenuVars().MenuEvent = EVENT_NONE;
                    SceneControllerChallengeIsland scene = SceneManager.Instance().GetCurrentSceneController() as SceneControllerChallengeIsland;
                    Jet.Debug.LogWarning("TODO : Give out rewards etc...");
                    if (scene != null)
                    {
                        scene.ReturnToFrontEnd();
                        // Runs only after ReturnToFrontEnd, and only for a challenge island scene.
                        PlayerProfile.Instance().SetInProgressChallengeID(string.Empty);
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
