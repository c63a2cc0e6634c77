/*
 * Sets up the home island: Begin starts the HUD in both menu systems, loads calm weather and the
 * level's current layout, then spawns people until there are at least ten. The other overrides
 * only call the base controller.
 */
using Jet;
using UnityEngine;

public class SceneControllerHomeIsland : SceneControllerIslandBase
{
    public SceneControllerHomeIsland()
    {
    }

    public override bool IsBuildMenuAvailable()
    {
        return true;
    }

    public override void Begin()
    {
        base.Begin();

        MenuSystem.Instance().StartMenu("HUD", true);
        MenuRoot.Instance().StartMenu("HUD", false);

        // set night/day and weather (temporary)
        WeatherManager.Instance.LoadConfig("calm");

        Singleton<WorldObjectManager>.Instance().LoadCurrentLevelLayout(Game.Instance().GetCurrentLevelData().m_DefaultLayout);
        // Loops until the population reaches 10, so each DBGSpawnPerson call must raise the count
        // for this loop to end.
        while (Singleton<PeopleManager>.Instance().GetPopulationCount() < 10)
        {
            Singleton<PeopleManager>.Instance().DBGSpawnPerson();
        }
    }

    public override bool IsFullyLoaded()
    {
        return base.IsFullyLoaded();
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
