/*
 * Sets up an island scene for editing: Begin starts the HUD menu and loads the calm weather
 * config, and every other override passes straight through to the base controller.
 */
using UnityEngine;
using Jet;

public class SceneControllerEditIsland : SceneControllerIslandBase
{
    public SceneControllerEditIsland()
    {
    }

    public override void Begin()
    {
        base.Begin();

        MenuSystem.Instance().StartMenu("HUD", true);

        // set night/day and weather (temporary)
        WeatherManager.Instance.LoadConfig("calm");
    }

    public override void End()
    {
        base.End();
    }

    public override void Process()
    {
        base.Process();
    }

    public override void LateProcess()
    {
        base.LateProcess();
    }

    public override bool ShouldShowLoading()
    {
        if (base.ShouldShowLoading())
            return true;

        return false;
    }

    public override void DrawUnityOnGUI()
    {
        base.DrawUnityOnGUI();
    }
}
