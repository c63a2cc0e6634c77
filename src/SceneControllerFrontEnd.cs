using UnityEngine;

/// <summary>
/// Front-end scene: loads the shared scene setup, draws shadows, then on the first entry starts the
/// home island level; a later entry, back from an island, shows the main menu.
/// </summary>
public class SceneControllerFrontEnd : SceneController
{
    private GameObject m_SceneSetup;

    override public void Begin()
    {
        base.Begin();

        GameObject setupPrefab = Resources.Load("ScenePrefabs/SceneSetup") as GameObject;
        if(setupPrefab != null)
        {
            // Kept so End can destroy it; if the prefab is missing nothing is spawned and End
            // skips cleanup.
            m_SceneSetup = GameObject.Instantiate(setupPrefab) as GameObject;
        }

        if(ShadowCamera.Instance() != null)
        {
            ShadowCamera.Instance().GenerateShadows();
        }

        if(m_EnterSceneCount > 1)
        {
            HUD.Instance().Hide();
            MenuRoot.Instance().StartMenu("MainMenu", false);
            return;
        }

        // with no challenge in progress, we want to load straight in for a challenge
        bool loadIntoChallenge = string.IsNullOrEmpty(PlayerProfile.Instance().GetInProgressChallengeID());

        // The flag is true only when the in-progress challenge ID is null or empty.
        Game.Instance().StartLevel("HomeIsland2", loadIntoChallenge);
    }

	override public void End()
    {
        if(m_SceneSetup != null)
        {
            GameObject.Destroy(m_SceneSetup);
            // Cleared before base.End so a repeated End call does not destroy it twice.
            m_SceneSetup = null;
        }

        base.End();
    }

    override public void Process()
    {
        base.Process();
    }

	override public void LateProcess()
    {
        base.LateProcess();
    }

    override public bool ShouldShowLoading()
    {
        return base.ShouldShowLoading();
    }

	override public void DrawUnityOnGUI()
    {
        base.DrawUnityOnGUI();
    }
}
