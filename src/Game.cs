/*
 * Drives the app's start-up and scene flow from one MonoBehaviour. Each Update runs
 * ProcessGameState, which walks a fixed boot sequence one state per frame, or per completed wait,
 * and then stays in eIdle. The sequence covers tech setup, boot menus, the loading screen,
 * bundles, databases, the profile, the full menus and the first scene. StartLevel,
 * ReturnToFrontEnd and ChangeScene only record a target scene; Update performs the load once boot
 * has reached the loading-screen stage and that screen is fully visible. The m_ShouldShowLoading
 * flag is shared between the idle state, which derives it from the scene manager, and Update,
 * which pushes it to the loading screen.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Jet;
using Debug = Jet.Debug;

public class Game : MonoBehaviour
{
    /// <summary>
    /// Update compares states with &gt;=, so these values must stay in declared order. The path
    /// actually taken is Boot, LoadTech, LoadBootMenus, WaitForLoadScreen, TransitionToLoadScreen,
    /// both cloud-sync states, DownloadBundles, LoadDatabases, LoadDatabasesWait, LoadProfile,
    /// LoadFullMenus1, LoadFullMenus2, eEnterFirstScene, eIdle. LoadProfile therefore runs after
    /// the databases despite its position here.
    /// </summary>
    enum GameState
    {
        eGameState_Boot = 0,
        eGameState_LoadTech,
        eGameState_LoadProfile,
        eGameState_LoadBootMenus,
        eGameState_WaitForLoadScreen,
        eGameState_TransitionToLoadScreen,
        eGameState_StartCloudSync,
        eGameState_WaitForCloudSync,
        eGameState_DownloadBundles,
        eGameState_LoadDatabases,
        eGameState_LoadDatabasesWait,
        eGameState_LoadFullMenus1,
        eGameState_LoadFullMenus2,
        eEnterFirstScene,
        eIdle,
    }
    /// <summary>
    /// Set in OnApplicationQuit and never cleared, so code running during shutdown can check it.
    /// </summary>
    public static bool IsQuitting { get; private set; }

    /// <summary>
    /// Row of the level last started through StartLevel. ReturnToFrontEnd clears it, so
    /// GetCurrentLevelID returns an empty string while in the front end.
    /// </summary>
    LevelDatabase.LevelDatabaseDatabaseRow m_CurrentLevelData = null;
    bool m_IsNewLevel;

    /// <summary>
    /// Starts true, so the loading screen stays requested through the whole boot; only eIdle
    /// recomputes it.
    /// </summary>
    bool m_ShouldShowLoading = true;

    /// <summary>
    /// Assigned in Awake; null until a Game has woken, and the last one to wake replaces any
    /// earlier one.
    /// </summary>
    static Game ms_Instance = null;
    public List<Texture2D> m_EnvironmentTextures = new List<Texture2D>();

    private GameState m_GameState = GameState.eGameState_Boot;

    /// <summary>
    /// Step counter inside eGameState_LoadFullMenus1. It is reset to 0 when the databases start
    /// loading and advances only after the previous menu list load has finished.
    /// </summary>
    private int m_LoadMenusSubstate = 0;

    SceneManager m_SceneManager;

    /// <summary>
    /// Pending scene request, where empty means none. Only the latest request is kept, and Update
    /// clears it once the load is started.
    /// </summary>
    private string m_DesiredSceneChange = string.Empty;

    /// <summary>
    /// Becomes true once Frontend is started in eEnterFirstScene; until then Update ticks the scene
    /// manager itself.
    /// </summary>
    private bool m_Init = false;

    /// <summary>
    /// When set, the next pending scene change loads even if it matches the current scene; it is
    /// cleared after that load starts.
    /// </summary>
    public bool m_ForceLoad;

    public bool m_LoadStartingLayout;

    public static Game Instance()
    {
        return ms_Instance;
    }

    /// <summary>
    /// Lets code outside a MonoBehaviour run a coroutine on this object; like any coroutine it
    /// stops if this object is destroyed or deactivated.
    /// </summary>
    public Coroutine StartExternalCoroutine(IEnumerator routine)
    {
        return StartCoroutine(routine);
    }

    public void Awake()
    {

        ms_Instance = this;
    }
    void Start()
    {
        // The editor is always treated as the alpha channel, so secret debug taps are enabled
        // there; builds use the bundle's channel.
        string channel = Application.isEditor ? "alpha" : CurrentBundleVersion.channel;
        DebugMenu.Instance().AllowSecretTaps(channel == "alpha");

        // Frontend is registered before any scene change can be processed, because
        // eEnterFirstScene loads it by this ID.
        m_SceneManager = GetComponent<SceneManager>();
        m_SceneManager.AddScene("Frontend", "Frontend", new SceneControllerFrontEnd());

        Application.targetFrameRate = 120;
        Application.runInBackground = true;

        GameTaskManager.Instance.Update();

        Jet.Singleton<LODManager>.Instance();

    }

    public void StartLevel(string levelID, bool startNew)
    {
        // An unknown level ID gives no row, and the call then does nothing. For a known level it
        // pauses game time and stores the row and new-level flag for later reads. A new run also
        // records the level as the in-progress challenge and saves the day. The scene change is
        // then queued with the loading screen shown, so Update can load it once the screen is
        // fully visible.
        LevelDatabase.LevelDatabaseDatabaseRow dbRow = LevelDatabase.Instance().GetLevelData(levelID);

        if (null != dbRow)
        {

            PlayerProfile.Instance().PauseGameTime(true);
            m_CurrentLevelData = dbRow;
            m_IsNewLevel = startNew;

            if (startNew)
            {
                PlayerProfile.Instance().SetInProgressChallengeID(levelID);
                PlayerProfile.Instance().SaveGameDay();
            }
            ChangeScene(dbRow.m_LevelID);
            LoadingScreen.Instance().SetVisible(true);
        }
    }

    public void AddPrototypeScene(string sceneID, string sceneFileName)
    {
        m_SceneManager.AddScene(sceneID, sceneFileName, new SceneControllerPrototypeIsland());
    }
    public void AddChallengeScene(string sceneID, string sceneFileName)
    {
        m_SceneManager.AddScene(sceneID, sceneFileName, new SceneControllerChallengeIsland());
    }
    public void AddHomeScene(string sceneID, string sceneFileName)
    {
        m_SceneManager.AddScene(sceneID, sceneFileName, new SceneControllerHomeIsland());
    }

    public void ReturnToFrontEnd()
    {
        // The loading screen is raised first because Update only loads the requested scene once
        // that screen is fully visible.
        LoadingScreen.Instance().SetVisible(true);
        m_CurrentLevelData = null;
        ChangeScene("Frontend");
    }
    /// <summary>
    /// Only records the target, and the load happens in a later Update; a second call before then
    /// replaces the first.
    /// </summary>
    public void ChangeScene(string sceneID)
    {
        m_DesiredSceneChange = sceneID;
    }

    public void HandleAndroidBackButton(string defaultMenuName)
    {
        if (MenuRoot.Instance() == null)
        {
            return;
        }

        if (MenuRoot.Instance() != null && MenuRoot.Instance().IsChangingMenu())
        {
            return;
        }
    }

    void Update()
    {
        // Unity reports the Android back button as the Escape key.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            HandleAndroidBackButton("HUD");
        }

        DebugMenu.Instance().Update();
        GameDebug.Instance().Update();

        if (AudioManager.Instance() != null)
        {
            AudioManager.Instance().Update();
        }

        // Every frame, hides the menus while the debug menu is open and shows them otherwise.
        if (MenuRoot.Instance() != null)
        {
            if (DebugMenu.Instance().IsOpen())
            {
                MenuRoot.Instance().SetVisible(false);
            }
            else
            {
                MenuRoot.Instance().SetVisible(true);
            }
        }

        // Until the first scene is started, the scene manager is ticked here; after m_Init turns
        // true this call is skipped.
        if (!m_Init)
        {
            if (m_SceneManager != null)
            {
                m_SceneManager.Update();
            }
        }

        ProcessGameState();

        // Scene changes are held back until boot reaches TransitionToLoadScreen, judged by the
        // enum's declared order.
        if (m_GameState >= GameState.eGameState_TransitionToLoadScreen)
        {
            if (!string.IsNullOrEmpty(m_DesiredSceneChange))
            {
                // A request for the scene that is already current does not trigger a load unless
                // m_ForceLoad is set. Otherwise the loading screen is requested, and the load
                // waits frame by frame until the screen is fully visible, so the switch happens
                // behind it.
                if (m_ForceLoad || m_DesiredSceneChange != m_SceneManager.GetCurrentSceneID())
                {
                    m_ShouldShowLoading = true;
                    if (LoadingScreen.Instance().IsFullyVisible())
                    {
                        m_SceneManager.LoadSubScene(m_DesiredSceneChange, m_ForceLoad);
                        m_DesiredSceneChange = string.Empty;
                        m_ForceLoad = false;
                    }
                }
            }

            if (LoadingScreen.Instance() != null)
            {
                // Runs after ProcessGameState and the scene-change check, so a pending change
                // keeps the screen visible even when idle computed false.
                LoadingScreen.Instance().SetVisible(m_ShouldShowLoading);
            }
        }
    }

    /// <summary>
    /// Advances the boot sequence by at most one state per call. States that wait on another system
    /// simply break and check again next frame.
    /// </summary>
    public void ProcessGameState()
    {
        switch (m_GameState)
        {
            case GameState.eGameState_Boot:
                {
                    m_GameState = GameState.eGameState_LoadTech;
                    break;
                }
            case GameState.eGameState_LoadTech:
                {
                    // Sets a fixed physics step of 0.03 seconds. The next state is LoadBootMenus,
                    // skipping LoadProfile, which is reached later from LoadDatabasesWait.
                    Time.fixedDeltaTime = 0.03f;
                    m_GameState = GameState.eGameState_LoadBootMenus;
                    LODManager.Instance().Init();
                    break;
                }
            case GameState.eGameState_LoadProfile:
                {
                    // Reached only from LoadDatabasesWait, so the tracked databases have finished
                    // loading before the profile loads.
                    PlayerProfile.Instance().Load();

                    PlayerProfile.Instance().AutoDetectLanguage();

                    PeopleManager.Instance().AddDebug();

                    m_GameState = GameState.eGameState_LoadFullMenus1;

                    break;
                }
            case GameState.eGameState_LoadBootMenus:
                {
                    // Loads only the boot menu set; the remaining menu lists come in
                    // LoadFullMenus1.
                    MenuRoot.Instance().BootStrapInit("UI/BootMenu.xml");
                    m_GameState = GameState.eGameState_WaitForLoadScreen;
                    break;
                }
            case GameState.eGameState_WaitForLoadScreen:
                {
                    MenuLayerLoadScreen.GetInstance().SetLoadScreen(false);
                    m_GameState = GameState.eGameState_TransitionToLoadScreen;
                    break;
                }
            case GameState.eGameState_TransitionToLoadScreen:
                {
                    // Waits until the loading screen is fully up and the menu system has finished
                    // loading. Update already handles scene changes from this state on.
                    if (LoadingScreen.Instance().IsFullyVisible() && MenuSystem.Instance().FinishedLoad)

                    {
                        m_GameState = GameState.eGameState_StartCloudSync;
                    }
                    break;
                }

            case GameState.eGameState_StartCloudSync:
                {
                    // Advances on the next frame with no other work, as does WaitForCloudSync
                    // below.
                    m_GameState = GameState.eGameState_WaitForCloudSync;
                    break;
                }

            case GameState.eGameState_WaitForCloudSync:
                {
                    m_GameState = GameState.eGameState_DownloadBundles;
                    break;
                }

            case GameState.eGameState_DownloadBundles:
                {
                    // Stays here until the bundle loader reports its bundles loaded.
                    if (BundleLoader.Instance().Loaded)
                    {
                        m_GameState = GameState.eGameState_LoadDatabases;
                    }

                    break;
                }
            case GameState.eGameState_LoadDatabases:
                {
                    // Databases passed through LoadDatabase are tracked for the wait state.
                    // Character, Object and Level databases are loaded directly and are not part
                    // of that check.
                    LoadDatabase(GameSettingsDatabase.Instance());
                    CharacterDatabase.Instance().LoadDatabase();
                    ObjectDatabase.Instance().LoadDatabase();
                    LoadDatabase(ScenarioDatabase.Instance());
                    LoadDatabase(QuestDatabase.Instance());
                    LoadDatabase(HarvestDatabase.Instance());
                    LoadDatabase(CraftingDatabase.Instance());
                    LoadDatabase(GatherableDatabase.Instance());
                    LoadDatabase(ResourceDatabase.Instance());
                    LoadDatabase(SkillDatabase.Instance());
                    LevelDatabase.Instance().LoadDatabase();
                    LoadDatabase(EconomyDatabase.Instance());
                    LoadDatabase(IAPDatabase.Instance());
                    LoadDatabase(DailyRewardDatabase.Instance());
                    LoadDatabase(WeatherEventDatabase.Instance());

                    m_GameState = GameState.eGameState_LoadDatabasesWait;
                    // Reset here so the menu substate counter starts from 0 when LoadFullMenus1 is
                    // reached.
                    m_LoadMenusSubstate = 0;

                    break;
                }
            case GameState.eGameState_LoadDatabasesWait:
                {
                    // TrueForAll is true on an empty list, so with nothing tracked this passes at
                    // once. IAP setup waits until here because IAPManager.Load reads the product
                    // list from IAPDatabase.
                    if (m_LoadingDatabases.TrueForAll(x => x.Loading == false))
                    {
                        m_LoadingDatabases.Clear();

                        IAPManager.Instance().Load();

                        AdRewards.Instance().Init(null);

                        m_GameState = GameState.eGameState_LoadProfile;
                    }

                    break;
                }

            case GameState.eGameState_LoadFullMenus1:
                {
                    // While an additive menu list is still loading this state does nothing, so
                    // each substate starts only after the previous load has finished.
                    if (!MenuRoot.Instance().PollAdditiveMenuListLoad())
                    {
                        break;
                    }
                    // Substates 0 to 6 start one step each; 7 to 14 and 52 only count. At 15 the
                    // counter is set to 49, and the increment below makes it 50, so the next step
                    // loads MainMenus. Substate 51 unloads unused assets, and 53 moves on to
                    // LoadFullMenus2.
                    switch (m_LoadMenusSubstate)
                    {
                        case 0:
                            {
                                MenuRoot.Instance().SecondStageInit();
                                break;
                            }
                        case 1:
                            {
                                MenuRoot.Instance().LoadAdditiveMenuList("UI/HUD.xml", true);
                                break;
                            }
                        case 2:
                            {
                                MenuRoot.Instance().LoadAdditiveMenuList("UI/Frontend.xml", true);
                                break;
                            }
                        case 3:
                            {
                                MenuRoot.Instance().LoadAdditiveMenuList("UI/BuildMenu.xml", true);
                                break;
                            }
                        case 4:
                            {
                                MenuRoot.Instance().LoadAdditiveMenuList("UI/Popups.xml", true);
                                break;
                            }
                        case 5:
                            {
                                MenuRoot.Instance().LoadAdditiveMenuList("UI/TaskMenus.xml", true);
                                break;
                            }
                        case 6:
                            {
                                MenuRoot.Instance().LoadAdditiveMenuList("UI/DaySummary.xml", true);
                                break;
                            }
                        case 15:
                            {
                                m_LoadMenusSubstate = 49;
                                break;
                            }
                        case 50:
                            {
                                MenuRoot.Instance().LoadAdditiveMenuList("UI/MainMenus.xml", true);
                                break;
                            }
                        case 51:
                            {
                                Resources.UnloadUnusedAssets();
                                break;
                            }

                        case 52:
                            {
                                break;
                            }
                        case 53:
                            {
                                m_GameState = GameState.eGameState_LoadFullMenus2;
                                break;
                            }
                    }
                    // Runs after every substate, including 53, so the counter ends at 54.
                    ++m_LoadMenusSubstate;
                    break;
                }

            case GameState.eGameState_LoadFullMenus2:
                {
                    m_GameState = GameState.eEnterFirstScene;
                    break;
                }

            case GameState.eEnterFirstScene:
                {
                    // If a SceneRoot object exists, an error is logged and the state is left
                    // unchanged, so this check repeats every frame until the object is gone.
                    GameObject appRoot = GameObject.Find("SceneRoot");
                    if (appRoot != null)
                    {
                        Debug.LogError("AppRoot is likely in the sub-scene this is NOT supported , check the scene structure");
                    }
                    else
                    {
                        bool loadingScene = false;
                        // Frontend is started only when the scene manager is neither loading nor
                        // in a scene. The state still moves to eIdle when that load was not
                        // started, leaving m_Init false.
                        if (!m_Init)
                        {
                            if (m_SceneManager != null)
                            {
                                m_SceneManager.Update();
                                if (!m_SceneManager.IsLoadingOrInScene())
                                {
                                    loadingScene = m_SceneManager.LoadSubScene("Frontend", false);
                                    m_Init = true;
                                }
                            }
                        }
                        m_GameState = GameState.eIdle;
                    }
                    break;
                }

            case GameState.eIdle:
                {
                    PlayerProfile.Instance().Update();
                    // While a load is running or queued the loading screen stays requested;
                    // otherwise the current scene controller decides.
                    if (m_SceneManager.IsLoadingScene() || m_SceneManager.IsLoadPending())
                    {
                        m_ShouldShowLoading = true;
                    }
                    else
                    {
                        m_ShouldShowLoading = m_SceneManager.GetCurrentSceneController().ShouldShowLoading();
                    }
                    break;
                }
        }

    }

    /// <summary>
    /// Databases whose Loading flag eGameState_LoadDatabasesWait polls; the list is emptied once
    /// all report done.
    /// </summary>
    List<CSVDatabase> m_LoadingDatabases = new List<CSVDatabase>();
    /// <summary>
    /// Starts the load and records the database for the wait state.
    /// </summary>
    void LoadDatabase(CSVDatabase db)
    {
        db.LoadDatabase();
        m_LoadingDatabases.Add(db);
    }

    public void LateUpdate()
    {
        if (m_SceneManager != null)
        {
            m_SceneManager.LateUpdate();
        }
    }

    void OnApplicationPause(bool paused)
    {
        // The camera is told it lost focus on both pause and resume.
        if (CameraController.GetInstance() != null)
        {
            CameraController.GetInstance().OnLoseFocus();
        }

        // On pause only, the current controller saves if it is an island controller; any other
        // controller fails the cast and is skipped.
        if (paused)
        {
            var controller = SceneManager.Instance().GetCurrentSceneController() as SceneControllerIslandBase;
            if (controller != null)
            {
                controller.Save();
            }
        }
    }

    void OnApplicationQuit()
    {
        IsQuitting = true;
    }

    void OnGUI()
    {
        DebugMenu.Instance().RenderOnGUI();
    }

    /// <summary>
    /// Returns an empty string when no level has been started, or after ReturnToFrontEnd.
    /// </summary>
    public string GetCurrentLevelID()
    {
        if (m_CurrentLevelData != null)
            return m_CurrentLevelData.m_LevelID;
        else
            return string.Empty;
    }
    public LevelDatabase.LevelDatabaseDatabaseRow GetCurrentLevelData()
    {
        return m_CurrentLevelData;
    }

    public bool IsStartingNewLevel()
    {
        return m_IsNewLevel;
    }
}
