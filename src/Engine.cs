using UnityEngine;
using Jet;

/// <summary>
/// Engine Main Update - this represents the whole of the game.
/// This class acts as a root to all game modules, constructing or holding game data here as static member variables
/// provides access to this main tick function for updating all game modules and logic.
/// </summary>
public class Engine : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so Instance() before any Engine has awoken asserts and returns null. A
    /// second Engine would overwrite it.
    /// </summary>
    private static Engine m_Instance = null;

    private GameObject m_GameObject;

    //--------------------------------------------------
    // Singleton
    //--------------------------------------------------
    public static Engine Instance()
    {
        Jet.Debug.Assert(m_Instance != null, "Engine not instantiated - have you added it to the scene?");
        return m_Instance;
    }

    //--------------------------------------------------
    // Monobehaviour
    //--------------------------------------------------
    public void Awake()
    {
        Jet.Debug.Log("Engine Awake");
        m_Instance = this;

        // Parented under the Engine's transform, so the container follows its lifetime and stays
        // out of the scene root.
        m_GameObject = new GameObject("EngineComponents");
        m_GameObject.transform.parent = this.transform;
    }

    public void Start()
    {
        Jet.Debug.Log("Engine Start");        
    }

    public void Update()
    {
    }
}
