/*
 * Base controller for island scenes: it spawns a scene setup prefab, drives the world object,
 * picking marker and AI managers each frame, and handles saving and leaving. Process counts down a
 * grace period of frames, and AI runs only once that reaches zero and the world object manager has
 * finished loading. Leaving is a request: Process saves once, then waits until that save has gone
 * through before calling Game.ReturnToFrontEnd. Autosave requests are retried at most every five
 * seconds of real time, or every frame while leaving.
 */
using System;
using UnityEngine;
using Newtonsoft.Json.Linq;
using TMPro;

public class SceneControllerIslandBase : SceneController
{
    /// <summary>
    /// Set by ReturnToFrontEnd; acted on only after the scene is fully loaded and the world object
    /// manager is idle.
    /// </summary>
    private bool m_ReturnToFrontendRequested = false;
    /// <summary>
    /// Ensures the leaving save is started only once per request.
    /// </summary>
    private bool m_ReturnToFrontentSaveTriggered = false;
    private GameObject m_SceneSetup;
    private bool m_AutoSaveRequested = false;
    /// <summary>
    /// Real time of the last layout save; -1 makes the first delta the time since startup plus one,
    /// so a first autosave runs once more than four seconds have passed.
    /// </summary>
    private float m_TimeOfLastSave = -1;
    /// <summary>
    /// Frames still reported as not loaded; Begin and End set it to 10 and each Process call lowers
    /// it by one.
    /// </summary>
    private int m_LoadingGrace = 1;

    virtual public bool IsBuildMenuAvailable()
    {
        return false;
    }

    virtual public bool IsNightTime()
    {
        return false;
    }

    public override void Begin()
    {
        base.Begin();

        UnityEngine.Object prefabObj = Resources.Load("ScenePrefabs/SceneSetup");
        GameObject p = prefabObj as GameObject;
        // If the prefab does not load, no instance is created and End has nothing to destroy.
        if (p != null)
        {
            m_SceneSetup = (GameObject)GameObject.Instantiate(p);
        }

        m_ReturnToFrontendRequested = false;
        m_ReturnToFrontentSaveTriggered = false;
        m_LoadingGrace = 10;

        if( ShadowCamera.Instance() != null )
        {
            ShadowCamera.Instance().GenerateShadows();
        }
    }

    override public bool ShouldShowLoading()
    {
        if (IsFullyLoaded() == false)
        {
            return true;
        }
        return base.ShouldShowLoading();
    }

    virtual public bool IsFullyLoaded()
    {
        if (m_LoadingGrace > 0)
        {
            return false;
        }        
        if (Jet.Singleton<WorldObjectManager>.Instance().IsLoading())
        {
            return false;
        }

        return true;
    }
    
    public void ReturnToFrontEnd()
    {
        m_ReturnToFrontendRequested = true;
    }

    public override void End()
    {
        // Resetting the grace counter makes a re-entered scene show loading again; managers are
        // unloaded before base.End runs.
        m_ReturnToFrontendRequested = false;
        m_ReturnToFrontentSaveTriggered = false;
        m_LoadingGrace = 10;

        Jet.Singleton<WorldObjectManager>.Instance().Unload();
        Jet.Singleton<AIManager>.Instance().DespawnAllCharacters();
        if (WeatherManager.Instance != null)
        {
            WeatherManager.Instance.OnLeaveScene();
        }
        Jet.Singleton<PickingMarkerManager>.Instance().Unload();

        if (m_SceneSetup != null)
        {
            UnityEngine.Object.Destroy(m_SceneSetup);
            m_SceneSetup = null;
        }
         
        base.End();
    }

    public void RequestAutoSave()
    {
        m_AutoSaveRequested = true;
    }

    public virtual void Save()
    {
        PlayerProfile.Instance().Save();
        // The profile is saved on every call, but the layout only when the world object manager is
        // idle; otherwise the request stays raised and Process retries it.
        if (Jet.Singleton<WorldObjectManager>.Instance().IsBusy() == false)
        {            
            Jet.Singleton<WorldObjectManager>.Instance().SaveCurrentLevelLayout();
            m_AutoSaveRequested = false;
            m_TimeOfLastSave = Time.realtimeSinceStartup;
        }
        else
        {            
            m_AutoSaveRequested = true;
        }
    }

    override public void Process()
    {
        if (m_LoadingGrace > 0)
        {
            m_LoadingGrace--;
        }

        // These managers update even while loading, because IsFullyLoaded waits on the world
        // object manager finishing.
        Jet.Singleton<WorldObjectManager>.Instance().Update();
        Jet.Singleton<PickingMarkerManager>.Instance().Update();

        if (IsFullyLoaded())
        {
            if (m_ReturnToFrontendRequested)
            {
                if (Jet.Singleton<WorldObjectManager>.Instance().IsBusy() == false)
                {
                    if (m_ReturnToFrontentSaveTriggered == false)
                    {
                        // we need to save first
                        Save();
                        m_ReturnToFrontentSaveTriggered = true;
                    }

                    // A deferred Save leaves m_AutoSaveRequested true, holding the return until a
                    // later Save succeeds.
                    if (m_AutoSaveRequested == false)
                    {
                        // done. return to front end
                        Game.Instance().ReturnToFrontEnd();
                    }
                }
            }

            Jet.Singleton<AIManager>.Instance().Update();

            if (m_AutoSaveRequested)
            {
                float delta = UnityEngine.Time.realtimeSinceStartup - m_TimeOfLastSave;
                // While leaving, the five-second spacing is skipped so a deferred save is retried
                // every frame.
                if (delta > 5.0f || m_ReturnToFrontendRequested)
                {
                    Save();
                }
            }
        }

        base.Process();
    }

    override public void LateProcess()
    {
        Jet.Singleton<PickingMarkerManager>.Instance().LateUpdate();

        if (IsFullyLoaded())
        {
            Jet.Singleton<AIManager>.Instance().LateUpdate();
        }

        base.LateProcess();
    }

    override public void DrawUnityOnGUI()
    {
        base.DrawUnityOnGUI();
    }
}
