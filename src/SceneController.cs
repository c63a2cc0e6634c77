/*
 * Base controller for one scene. Begin bumps the entry count, clears the frame count and any
 * pending change, then looks up this scene's info and root object and re-enables menu input.
 * Process counts frames and, once a scene change is requested, asks the SceneManager to load the
 * next scene on every call.
 */
using Jet.Menus;
using UnityEngine;

public class SceneController
{
	protected int m_EnterSceneCount;
	protected int m_ProcessCount;
	protected string m_SceneID = string.Empty;
	protected string m_NextScene = string.Empty;
	protected SceneInfo m_SceneInfo; //!< Scene Info of this object..
	protected GameObject m_SceneRoot;

	public SceneController() {}

	public virtual void Begin()
	{
		m_EnterSceneCount++;
		m_ProcessCount = 0;
		m_NextScene = string.Empty;
		
		m_SceneInfo = SceneManager.Instance().GetSceneInfo(m_SceneID);
		m_SceneRoot = GameObject.Find(SceneManager.Instance().GetSubSceneRootName());
		m_SceneRoot.transform.position = Vector3.zero;
		MenuControllers.BlockMenuInput(false);
	}

	public GameObject GetSceneRoot()
	{
		return m_SceneRoot;
	}

	public virtual void End() {}

	public virtual void Process()
	{
		m_ProcessCount++;
		
		if (IsUnloadingScene())
		{
			SceneManager.Instance().LoadSubScene(m_NextScene, false);
		}	
	}

	public virtual void LateProcess() {}

	public virtual bool ShouldShowLoading()
	{
		return IsUnloadingScene();
	}

	//!< UnityGUI Rendering Methods
	public virtual void DrawUnityOnGUI() {}

	/// <summary>
	/// An empty string means no change is pending. Any other ID makes IsUnloadingScene true, which
	/// starts the load in Process and makes ShouldShowLoading report true.
	/// </summary>
	protected void RequestSceneChange(string nextScene)
	{
		m_NextScene = nextScene;
	}

	protected bool IsUnloadingScene()
	{
		return m_NextScene != string.Empty;
	}

	public string GetSceneID()
	{
		return m_SceneID;
	}
}
