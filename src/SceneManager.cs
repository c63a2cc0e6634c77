/*
 * Loads one sub-scene at a time additively on top of a persistent main scene, driven by a
 * three-state machine in Update. LoadSubScene only queues a registered scene and switches to the
 * loading state. The next Update starts the load, unloading any current sub-scene first, and later
 * Updates poll until the sub-scene's root object appears, then rename that root with the file name
 * so unloading can find it. While loaded, the main camera is off and the scene's controller gets
 * Begin, then Process, LateProcess and DrawUnityOnGUI every frame, until End on unload.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Jet;
using Debug = Jet.Debug;

public class SceneManager : MonoBehaviour
{
	/// <summary>
	/// eUnloaded is the default value, so a fresh manager starts idle; eLoadSubScene covers both
	/// the queued part and the in-flight part of a load.
	/// </summary>
	private enum State
	{
		eUnloaded,
		eLoadSubScene,
		eInScene
	}
	
	/// <summary>
	/// Set in Awake; a second instance logs an error but still replaces the first.
	/// </summary>
	private static SceneManager ms_Instance = null;

	private State m_State;
	/// <summary>
	/// Each sub-scene needs a root object with exactly this name; once loaded it is renamed to this
	/// prefix plus "_" plus the scene file name.
	/// </summary>
	private string m_SubSceneRootPrefix = "SceneRoot";
	private GameObject m_MainCamera;
	/// <summary>
	/// True from Begin in OnSubSceneLoaded until the unload cleanup; backs SceneLoaded.
	/// </summary>
	private bool m_SceneLoaded = false;
	/// <summary>
	/// Non-null while an async load is in flight; together with the flag below it blocks starting
	/// another load.
	/// </summary>
	private AsyncOperation m_loadLevelAsyncOperation = null;
	/// <summary>
	/// Set after a blocking LoadScene call and cleared by PollLoading once the root object is
	/// found.
	/// </summary>
	private bool m_IsLoadingLevelNonAsync = false;
	
	// List of scenes
	private Dictionary<string, SceneInfo> m_Scenes = new Dictionary<string, SceneInfo>();
	
	// Keep track of some scene names
	private SceneInfo m_PreviousScene;
	/// <summary>
	/// Set when a load starts and cleared when PollLoading makes it current; IsLoadingScene reads
	/// this field.
	/// </summary>
	private SceneInfo m_LoadingScene;
	private SceneInfo m_CurrentScene;
	
	// Pending Load
	private SceneInfo m_PendingLoadScene;

	/// <summary>
	/// -1 means not yet measured; counted once before the first load so later logs can report a
	/// sub-scene's object count as a difference.
	/// </summary>
	private int m_NumNodesInMainScene = -1;
	
	//
	// Singleton
	//
	
	public SceneManager()
	{
	}

	public bool SceneLoaded
	{
		get { return m_SceneLoaded; }
	}

	public static bool IsInstanced()
	{
		return ms_Instance != null;
	}
	
	public static SceneManager Instance()
	{
		Debug.Assert( ms_Instance != null, "SceneManager not instantiated - have you added it to the scene?" );
		return ms_Instance;
	}

	public void Awake()
	{
		if ( ms_Instance != null ) {
			Debug.LogError( "WE CANT HAVE TWO SceneManagers!" );
		}
		ms_Instance = this;
		
		// Ensure that the parent object stays over scenes
		DontDestroyOnLoad( transform.gameObject );

		//
		// Main scene camera
		// This is set as the loading scene camera while we're loading
		//
		
		Camera cameraComponent = base.gameObject.GetComponentInChildren< Camera >();
		// If there is no child camera, SetMainSceneCameraEnabled and GetMainSceneCamera look up
		// "AppRoot/Main Camera" by path instead.
		if ( cameraComponent != null ) {
			m_MainCamera = cameraComponent.gameObject;
		}

		// Currently no scene loaded
		m_CurrentScene = null;
		
		// Debug Menu
		Jet.Singleton< Jet.DebugMenu >.Instance().AddDebugMenuItem( "SceneManager", "Unload Current", OnDebugMenuClickUnLoad );
	}
	
	//
	// Scene Helper Functions
	//
	
	public void AddScene( string id, string filename, SceneController controller )
	{
		// Registering the same id again replaces the earlier entry; a debug menu item is added on
		// every call.
		m_Scenes[ id ] = new SceneInfo( id, filename, controller );
		
		// Debug Menu
		Jet.Singleton< Jet.DebugMenu >.Instance().AddDebugMenuItem( "SceneManager/LoadScene", id, OnDebugMenuClickLoadScene, id );
	}
	
	public SceneInfo GetSceneInfo( string id )
	{
		if ( m_Scenes.ContainsKey( id ) ) {
			return m_Scenes[ id ];
		}
		
		return null;
	}
	
	public SceneInfo GetCurrentSceneInfo()
	{
		return m_CurrentScene;
	}
	
	public string GetCurrentSceneID()
	{
		// Returns an empty string, not null, when no scene is current.
		string id = string.Empty;
		if ( m_CurrentScene != null ) {
			id = m_CurrentScene.m_SceneID;
		}
		return id;
	}
	
	public string GetPreviousSceneID()
	{
		// Only a successful unload sets this, so it holds the scene most recently unloaded.
		string id = string.Empty;
		if ( m_PreviousScene != null ) {
			id = m_PreviousScene.m_SceneID;
		}
		return id;
	}
	
	public string GetLoadingSceneID()
	{
		if ( IsLoadingScene() ) {
			return m_LoadingScene.m_SceneID;
		}

		return string.Empty;
	}
	
	public SceneController GetSceneController( string sceneID )
	{
		SceneController controller = null;
		SceneInfo scene = GetSceneInfo( sceneID );
		// The assert flags an unregistered id; the null check below then makes the method return
		// null.
		Debug.Assert( scene != null, string.Empty );
		if ( scene != null ) {
			controller = scene.m_Controller;
		}
		return controller;
	}

	public SceneController GetCurrentSceneController()
	{
		if ( m_CurrentScene != null ) {
			return GetSceneController( m_CurrentScene.m_SceneID );
		}
		return null;
	}

	public bool IsLoadingScene()
	{
		return m_LoadingScene != null;
	}

	public bool IsLoadingOrInScene()
	{
		// Becomes true when LoadPendingSubScene starts a load, not while the load is only queued.
		return m_LoadingScene != null || m_CurrentScene != null;
	}

	public void LateUpdate()
	{
		// Runs in any state, unlike Process, which Update calls only in eInScene.
		if ( m_CurrentScene != null ) {
			// Same null check on the controller here as in Update and OnGUI, so a current scene
			// may have no controller.
			if ( m_CurrentScene.m_Controller != null ) {
				m_CurrentScene.m_Controller.LateProcess();;
			}
		}
	}

	public string GetSubSceneRootName()
	{
		string subSceneRoot = string.Empty;
		
		// Example: a current scene whose file name is "Town" gives "/SceneRoot_Town"; the leading
		// slash makes GameObject.Find match root-level objects only.
		if ( m_CurrentScene != null && m_CurrentScene.m_SceneID != string.Empty ) {
			subSceneRoot = "/" + m_SubSceneRootPrefix;
			subSceneRoot += "_" + m_CurrentScene.m_FileName;
		}

		return subSceneRoot;
	}
	
	public bool LoadSubScene( string sceneID, bool forceLoadEvenIfIsCurrentScene = false )
	{
		bool bOK = true;
		bool bResult = false;
		SceneInfo scene = GetSceneInfo( sceneID );
		// Kept in a field because LoadPendingSubScene checks the same-scene case again on a later
		// frame.
		m_ForceLoadSceneEvenIfIsCurrentScene = forceLoadEvenIfIsCurrentScene;

		if ( scene != null ) {
			
			// Only in-flight loads are refused; a load that is merely queued is not checked, so a
			// second call replaces the queued scene.
			if ( m_IsLoadingLevelNonAsync || m_loadLevelAsyncOperation != null ) {
				Debug.LogError( "GameRoot:LoadSubScene - Cannot load SubScene as another scene is already loading!" );
			} else {
				if ( m_CurrentScene != null && scene.m_SceneID == m_CurrentScene.m_SceneID && !m_ForceLoadSceneEvenIfIsCurrentScene ) {
					Debug.Log( "GameRoot:LoadSubScene - SubScene is already " + scene.m_FileName + ", ignoring" );
				} else {
					m_PendingLoadScene = scene;
					// bOK is never changed from true, so every load queued here is started
					// asynchronously.
					m_PendingLoadIsAsync = bOK;
					// Nothing loads yet; the next Update sees the pending scene and calls
					// LoadPendingSubScene.
					m_State = State.eLoadSubScene;
					bResult = true;
				}
			}
		}
		
		// True only when a load was queued; an unregistered id returns false without logging.
		return bResult;
	}
	
	public bool IsLoadPending()
	{
		// Stays true from queueing until PollLoading reports completion, not only while a load
		// waits to start.
		return m_State == State.eLoadSubScene;
	}
	
	private bool m_PendingLoadIsAsync;
	private bool m_ForceLoadSceneEvenIfIsCurrentScene;
	
	/// <summary>
	/// Starts the queued load, called from Update. If another load is still in flight it logs and
	/// returns false but leaves the pending scene set, so Update tries again next frame.
	/// </summary>
	private bool LoadPendingSubScene()
	{
		bool bResult = false;
		
		SceneInfo scene = m_PendingLoadScene;
		bool bOK = m_PendingLoadIsAsync;
		if ( scene != null ) {
			
			if ( m_IsLoadingLevelNonAsync || m_loadLevelAsyncOperation != null ) {
				Debug.LogError( "GameRoot:LoadSubScene - Cannot load SubScene as another scene is already loading!" );
			} else {
				if ( m_CurrentScene != null && scene.m_SceneID == m_CurrentScene.m_SceneID && !m_ForceLoadSceneEvenIfIsCurrentScene ) {
					Debug.Log( "GameRoot:LoadSubScene - SubScene is already " + scene.m_FileName + ", ignoring" );
				} else {

					// Measured on the first load only, before any sub-scene has been made current.
					if ( m_NumNodesInMainScene == -1 ) {
						m_NumNodesInMainScene = GetNumNodesInScene();
						Debug.Log( "GameRoot:LoadSubScene - Num nodes in main scene is " + m_NumNodesInMainScene );
					}

					// Clear out current scene
					if ( m_CurrentScene != null ) {
						// Ends and unloads the current sub-scene first; if its root cannot be
						// found it stays current.
						UnLoadSubScene( m_CurrentScene.m_SceneID );
					}

					// Lets load the new sub scene
					Debug.Log( "GameRoot:LoadSubScene - Loading new SubScene " + scene.m_FileName + " | Async:" + bOK );
					if ( bOK ) {
						// Additive mode keeps the persistent main scene, and this manager, loaded
						// alongside the sub-scene.
						m_loadLevelAsyncOperation = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync( scene.m_FileName, UnityEngine.SceneManagement.LoadSceneMode.Additive );
					} else {
						UnityEngine.SceneManagement.SceneManager.LoadScene( scene.m_FileName, UnityEngine.SceneManagement.LoadSceneMode.Additive );
						// LoadScene completes on a later frame, so completion is still detected by
						// PollLoading finding the root object.
						m_IsLoadingLevelNonAsync = true;
					}
				
				}
			
				m_PendingLoadScene = null;
				// From here until PollLoading adopts the scene, IsLoadingScene is true and
				// GetLoadingSceneID returns this id.
				m_LoadingScene = scene;
				bResult = true;
			}
		}
		
		return bResult;
	}

	int GetNumNodesInScene()
	{
		int numNodes = 0;
		
		// FindObjectsOfType returns active objects from every loaded scene, so this is a total for
		// everything currently loaded.
		GameObject[] objects = (GameObject[]) FindObjectsOfType(typeof(GameObject));
		foreach ( GameObject g in objects ) {
			numNodes++;
		}
		return numNodes;
	}

	
	public void UnloadCurrentScene()
	{
		if ( m_CurrentScene != null ) {
			UnLoadSubScene( m_CurrentScene.m_SceneID );
			// The state becomes eUnloaded even when the root was not found and the scene stayed
			// current.
			m_State = State.eUnloaded;
		}
	
	}
	
	private bool UnLoadSubScene( string sceneID )
	{
		bool bResult = false;

		SceneInfo scene = GetSceneInfo( sceneID );
		// Empty ids are rejected, and an unregistered id also returns false without logging.
		if ( scene != null && sceneID != string.Empty ) {

			// Lets end the scene!
			if ( scene.m_Controller != null ) {
				// End is called before the root lookup, so it runs even when the unload then
				// fails.
				scene.m_Controller.End();
			}
			
			// Unload the sub scene
			string subSceneRoot = "/" + m_SubSceneRootPrefix;
			// This is the name PollLoading gave the root on completion; see GetSubSceneRootName.
			subSceneRoot += "_" + scene.m_FileName;
			GameObject existingSubScene = GameObject.Find( subSceneRoot );
			if ( existingSubScene == null ) {
				Debug.LogError( "SceneManager:UnLoadSubScene - Could not find exisiting scene root " + subSceneRoot );
			} else {
				Debug.Log( "SceneManager:UnLoadSubScene - Deleting existing sub scene" );
				// Unloads the whole scene that owns the root; the bookkeeping below does not wait
				// for that async unload to finish.
				UnityEngine.SceneManagement.SceneManager.UnloadSceneAsync( existingSubScene.scene );
				m_PreviousScene = m_CurrentScene;
				m_CurrentScene = null;
				// The main camera is back on while no sub-scene is current; OnSubSceneLoaded turns
				// it off again.
				SetMainSceneCameraEnabled( true );
				OnSubSceneUnLoaded();
				bResult = true;
			}
		}
	
		return bResult;
	}

	/// <summary>
	/// Called once per completed load, after PollLoading has set m_CurrentScene.
	/// </summary>
	void OnSubSceneLoaded()
	{
		Debug.Assert( m_CurrentScene != null, string.Empty );
				
		SetMainSceneCameraEnabled( false );

		// Start the scene
		if ( m_CurrentScene.m_Controller != null ) {
			m_CurrentScene.m_Controller.Begin();
		}

		m_SceneLoaded = true;
	}
	
	void OnSubSceneUnLoaded()
	{
		m_SceneLoaded = false;

		double t1 = PlatformUtils.GetDebugTime();
		// UnloadUnusedAssets returns an operation that is still running, so this timing covers
		// only starting it.
		AsyncOperation unloadOp = Resources.UnloadUnusedAssets();
		double t2 = PlatformUtils.GetDebugTime();
		Debug.LogWarning( "Resources.UnloadUnusedAsset took " + ( t2 - t1 ) * 1000 + " ms" );
		
		t1 = PlatformUtils.GetDebugTime();
		// The forced collection is timed on its own; a second UnloadUnusedAssets call is then
		// started outside the timing.
		GC.Collect();
		t2 = PlatformUtils.GetDebugTime();
		Resources.UnloadUnusedAssets();
		Debug.LogWarning( "Garbage collect force took " + ( t2 - t1 ) * 1000 + " ms" );
	}
	
	void SetMainSceneCameraEnabled( bool enabled )
	{

		if ( m_MainCamera == null ) {
			// Falls back to the path lookup when Awake found no child camera or the cached object
			// has since been destroyed.
			m_MainCamera = GameObject.Find( "AppRoot/Main Camera" );
		}
		if ( m_MainCamera != null ) {
			m_MainCamera.SetActive( enabled );
		}
	
	}
	
	public GameObject GetMainSceneCamera()
	{
		
		if ( m_MainCamera == null ) {
			m_MainCamera = GameObject.Find( "AppRoot/Main Camera" );
		}

		return m_MainCamera;
	}
	
	/// <summary>
	/// Polled each frame while loading with nothing queued. Returns true when the load finished on
	/// this call, or when nothing was in flight at the start of it; either way Update moves to
	/// eInScene.
	/// </summary>
	private bool PollLoading()
	{
		bool bComplete = false;
		bool bIsComplete = !m_IsLoadingLevelNonAsync && m_loadLevelAsyncOperation == null;
		
		// For Non-Async
		if ( m_IsLoadingLevelNonAsync ) {
			
			// Check for valid game object flagged with our subscene name
			GameObject subSceneRoot = GameObject.Find( "/" + m_SubSceneRootPrefix );
			if ( subSceneRoot != null ) {
				// The object count is the live total minus the main-scene count taken before the
				// first load.
				Debug.Log( "GameRoot: Non-Async Load Location " + m_LoadingScene.m_FileName + " Complete. Num nodes in location is " + ( GetNumNodesInScene() - m_NumNodesInMainScene ) );
				m_IsLoadingLevelNonAsync = false;
				m_CurrentScene = m_LoadingScene;
				m_LoadingScene = null;
				// The rename means the next load's search for the bare prefix finds only the new
				// root, and UnLoadSubScene can find this one.
				subSceneRoot.name = m_SubSceneRootPrefix + "_" + m_CurrentScene.m_FileName;
				bComplete = true;
			}
		}

		// For Async
		if ( m_loadLevelAsyncOperation != null && m_loadLevelAsyncOperation.isDone ) {

			// Check for valid game object flagged with our subscene name
			GameObject subSceneRoot = GameObject.Find( "/" + m_SubSceneRootPrefix );
			if ( subSceneRoot != null ) {
				Debug.Log( "GameRoot: Async Load Location " + m_LoadingScene.m_FileName + " Complete. Num nodes in location is " + ( GetNumNodesInScene() - m_NumNodesInMainScene ) );
				m_loadLevelAsyncOperation = null;
				m_CurrentScene = m_LoadingScene;
				m_LoadingScene = null;
				subSceneRoot.name = m_SubSceneRootPrefix + "_" + m_CurrentScene.m_FileName;
				bComplete = true;
			} else {
				// When the async load is done but no root exists, this error repeats every frame
				// and the state never leaves eLoadSubScene.
				Debug.LogError( "There must be a root node called :" + m_SubSceneRootPrefix + " in any sub scene for loading to work" );
				
			}

			
		}

		if ( bComplete ) {
			OnSubSceneLoaded();
		}
		
		// bIsComplete was read before this poll changed anything, so it is true only when no load
		// was running at all.
		return ( bComplete || bIsComplete );
	}

	public void Update()
	{
		switch ( m_State ) {
			case State.eUnloaded:
				// Sitting around, no outstanding loads

				break;
			
			case State.eLoadSubScene:
				// Loading Sub Scene 

				// Do we have a pending scene to load?
				if ( m_PendingLoadScene != null ) {
					// Starts the load on this frame; polling begins on the next.
					LoadPendingSubScene();
					
				}
				else if ( PollLoading() )
				{
					m_State = State.eInScene;
				}
				
				break;

			case State.eInScene:
				// Sat in scene!
				if ( m_CurrentScene != null && m_CurrentScene.m_Controller != null ) {
					// Process stops as soon as a new load is queued, while LateProcess and
					// DrawUnityOnGUI continue for as long as a scene is current.
					m_CurrentScene.m_Controller.Process();
				}
				break;
		
		}
	}
	
	void OnGUI()
	{
		if ( m_CurrentScene != null && m_CurrentScene.m_Controller != null ) {
			m_CurrentScene.m_Controller.DrawUnityOnGUI();
		}
	}

	//
	// Debug Menu
	//

	static private DebugMenu.DebugMenuCallback OnDebugMenuClickUnLoad = ( () => {
		// Acts on whichever instance is registered, and closes the menu even if there is none.
		if ( IsInstanced() ) {
			Instance().UnloadCurrentScene();
		}
		Jet.Singleton< Jet.DebugMenu >.Instance().Close();
	});

	static private DebugMenu.DebugMenuCallbackWithData OnDebugMenuClickLoadScene = ( (object o) => {
		// The id given to AddDebugMenuItem in AddScene comes back here as the data object; a null
		// or empty id leaves the menu open.
		string id = o as string;
		if ( !string.IsNullOrEmpty( id ) ) {
			if ( IsInstanced() ) {
				Instance().LoadSubScene( id );
			}
			Jet.Singleton< Jet.DebugMenu >.Instance().Close();
		}
	});
}
