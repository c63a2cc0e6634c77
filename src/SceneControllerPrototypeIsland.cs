/*
 * Prototype island scene that changes the island base only on entry: after the base setup it opens
 * the HUD in both menu systems and loads the calm weather configuration. Every other override
 * forwards to the base.
 */
using UnityEngine;
using Newtonsoft.Json.Linq;
using TMPro;

public class SceneControllerPrototypeIsland : SceneControllerIslandBase
{
    public override void Begin()
    {
        base.Begin();

        MenuSystem.Instance().StartMenu("HUD", true);
        MenuRoot.Instance().StartMenu("HUD", false);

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
        return base.ShouldShowLoading();
    }

    override public void DrawUnityOnGUI()
    {
        base.DrawUnityOnGUI();
    }
}
