using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Jet.Menus;
using StandIn;
using SyraDex;
using UnityEngine;
using Xunit;

/// <summary>
/// Taps on the SVG menus as a finger does: at the middle of a node of a layer, through the screen.
/// </summary>
static class Svg
{
    public static MenuLayer Layer(string name)
    {
        List<MenuLayer> layers = (List<MenuLayer>)typeof(MenuRoot).GetField("m_Layers", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(MenuRoot.Instance());
        return layers.Find(layer => layer.GetName() == name);
    }

    /// <summary>
    /// Presses and lifts on the node, then runs the frame in which its layer reads the event.
    /// </summary>
    public static void Tap(string layerName, string node)
    {
        MenuLayer layer = Layer(layerName);
        Vector2 min;
        Vector2 max;
        layer.GetSVGResource().Find(node).GetBounds(out min, out max);
        Vector2 viewport = layer.SVGSpaceToScreenSpace((min + max) * 0.5f);
        Host.Input.MousePosition = new Vector2(viewport.x * Screen.width, viewport.y * Screen.height);
        Host.Input.SetMouseButton(0, true);
        Host.Step();
        Host.Input.SetMouseButton(0, false);
        Host.Step();
        Host.Step();
    }

    public static string Text(string layerName, string node)
    {
        return Layer(layerName).GetSVGResource().FindText(node).GetText();
    }
}

/// <summary>
/// The boot, the SVG main menu and level select, the home and prototype islands.
/// </summary>
public class FrontEndTests : GameStart
{
    static bool Loaded()
    {
        return GameState() == "eIdle" && SceneManager.Instance().GetCurrentSceneController() is SceneControllerIslandBase island && island.IsFullyLoaded() && LoadingScreen.Instance().IsFullyHidden();
    }

    // The boot ------------------------------------------------------------------------------------

    [Fact]
    public void BootLoadsBundlesTablesProfileAndMenusThenTheFrontEnd()
    {
        RunIsolated(nameof(Boot));
    }

    void Boot()
    {
        Player.Scenes.Start();
        List<string> states = new List<string>();
        List<string> scenes = new List<string>();
        bool coveredWhileLoading = true;
        for (int frame = 0; frame < 2000 && !(SceneManager.Instance() != null && SceneManager.Instance().GetCurrentSceneID() == "HomeIsland2"); ++frame)
        {
            Host.Step();
            string state = GameState();
            if (state.Length > 0 && (states.Count == 0 || states[states.Count - 1] != state))
            {
                states.Add(state);
            }
            string scene = SceneManager.Instance() == null ? null : SceneManager.Instance().GetCurrentSceneID();
            if (!string.IsNullOrEmpty(scene) && (scenes.Count == 0 || scenes[scenes.Count - 1] != scene))
            {
                scenes.Add(scene);
            }
            if (state != "eIdle" && LoadingScreen.Instance() != null && !LoadingScreen.Instance().IsFullyVisible())
            {
                coveredWhileLoading = false;
            }
        }
        Assert.Empty(Host.Exceptions);

        Assert.Equal(new List<string>
        {
            "eGameState_LoadTech", "eGameState_LoadBootMenus", "eGameState_WaitForLoadScreen", "eGameState_TransitionToLoadScreen",
            "eGameState_StartCloudSync", "eGameState_WaitForCloudSync", "eGameState_DownloadBundles", "eGameState_LoadDatabases",
            "eGameState_LoadDatabasesWait", "eGameState_LoadProfile", "eGameState_LoadFullMenus1", "eGameState_LoadFullMenus2",
            "eEnterFirstScene", "eIdle",
        }, states);
        Assert.Equal(new List<string> { "Frontend", "HomeIsland2" }, scenes);
        Assert.True(coveredWhileLoading);

        // The bundled copy and the server's stand-in both hold version 1; it is remembered.
        Assert.True(BundleLoader.Instance().Loaded);
        Assert.Equal(1, PlayerPrefs.GetInt("bundle", -1));
        // Every uGUI screen is loaded under the canvas, the tables are filled, and with no save
        // the profile starts from the defaults.
        Assert.True(MenuSystem.Instance().FinishedLoad);
        Assert.Equal(MenuSystem.Instance().menuScenes.Count, MenuSystem.Instance().menuEntries.Count);
        Assert.NotNull(LevelDatabase.Instance().GetLevelData("HomeIsland2"));
        Assert.Equal(GameSettingsDatabase.Instance().m_StartingPremiumCoins, PlayerProfile.Instance().GetPremiumCoins());
        // The loading screen shows the language's logo and legal text.
        Assert.Equal("logo_en", LoadingScreen.Instance().logo.sprite.name);
        Assert.True(LoadingScreen.Instance().logo.gameObject.activeSelf);
        Assert.Equal("All rights reserved.", LoadingScreen.Instance().legalText.text);
    }

    /// <summary>
    /// Starts the player with BundleLoader pointed at a folder of this test (the "server").
    /// </summary>
    void StartWithBundleServer(string server)
    {
        Player.Scenes.Register();
        Host.RegisterScene("main", () =>
        {
            Player.MainScene.Build();
            GameObject.Find("BundleLoader").GetComponent<BundleLoader>().url = "file://" + server + "/";
        });
        Host.LoadFirstScene("Init");
    }

    [Fact]
    public void NewerBundlesOnTheServerAreLoadedAndAFailedDownloadHoldsTheBoot()
    {
        RunIsolated(nameof(NewerBundlesFromTheServer));
        RunIsolated(nameof(ServerWithoutTheBundles));
    }

    void NewerBundlesFromTheServer()
    {
        // A server folder with a newer build listing one more bundle.
        string folder = Path.Combine(m_SaveFolder, "server", "AssetBundles", "prod", "Android");
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, "version.txt"), "2");
        File.WriteAllText(Path.Combine(folder, "Android"), string.Empty);
        File.WriteAllText(Path.Combine(folder, "Android.manifest"), "AssetBundleManifest:\n  AssetBundleInfos:\n    Info_0:\n      Name: islands\n");
        File.WriteAllText(Path.Combine(folder, "islands"), string.Empty);
        StartWithBundleServer(Path.Combine(m_SaveFolder, "server"));

        RunUntil(() => GameState() == "eIdle", 2000);
        Assert.True(BundleLoader.Instance().Loaded);
        Assert.Equal(2, PlayerPrefs.GetInt("bundle", -1));
    }

    void ServerWithoutTheBundles()
    {
        // A version newer than the bundled copy was stored by an earlier run: the bundles must
        // come from the server, which has none.
        PlayerPrefs.SetInt("bundle", 5);
        StartWithBundleServer(Path.Combine(m_SaveFolder, "empty"));

        Host.Run(300);
        Assert.Empty(Host.Exceptions);
        Assert.False(BundleLoader.Instance().Loaded);
        Assert.Equal("eGameState_DownloadBundles", GameState());
        Assert.Null(LevelDatabase.Instance().GetLevelData("HomeIsland2"));
        Assert.True(LoadingScreen.Instance().IsFullyVisible());
    }

    // The SVG main menu and level select ----------------------------------------------------------

    /// <summary>
    /// Leaves the island through the SVG HUD's main menu button: the front end shows the main menu,
    /// with neither HUD over it.
    /// </summary>
    static void OpenMainMenu()
    {
        Svg.Tap("HUD", "MainMenuButton");
        WaitForMainMenu();
    }

    internal static void WaitForMainMenu()
    {
        RunUntil(() => SceneManager.Instance().GetCurrentSceneID() == "Frontend" && MenuRoot.Instance().GetCurrentMenuName() == "MainMenu" && LoadingScreen.Instance().IsFullyHidden(), 600);
        Assert.Equal(0f, HUD.Instance().GetComponent<CanvasGroup>().alpha);
        Assert.False(Svg.Layer("HUD").HasFocus());
    }

    [Fact]
    public void LevelSelectStartsANewChallengeOverTheOneInProgress()
    {
        RunIsolated(nameof(NewChallengeFromLevelSelect));
    }

    void NewChallengeFromLevelSelect()
    {
        StartIsland();
        PlayerProfile.Instance().SetCoins(1234);
        // Leave the challenge for the home island, then pick the challenge again from the list.
        OpenMainMenu();
        Svg.Tap("MainMenu", "HomeIslandButton");
        RunUntil(Loaded, 1000);

        // The home island's SVG HUD leaves it too.
        OpenMainMenu();
        Svg.Tap("MainMenu", "NewChallengeButton");
        RunUntil(() => MenuRoot.Instance().GetCurrentMenuName() == "LevelSelect", 10);
        Assert.Equal("HomeIsland2", Svg.Text("LevelSelect", "Title"));
        Assert.Equal("A season of five days on the island", Svg.Text("LevelSelect", "Description"));

        // A challenge is in progress: the player confirms it is overwritten.
        Svg.Tap("LevelSelect", "Level0");
        RunUntil(() => MenuRoot.Instance().IsPopupShown(), 5);
        Svg.Tap("MenuLayerGenericPopup", "Button01_001");
        RunUntil(() => Game.Instance().GetCurrentLevelID() == "HomeIsland2" && Loaded() && ChallengeNow() == ChallengeState.Normal, 1000);

        Assert.True(Game.Instance().IsStartingNewLevel());
        Assert.Equal(GameSettingsDatabase.Instance().m_StartingCoins, PlayerProfile.Instance().GetCoins());
        Assert.Single(PlayerProfile.Instance().GetChallengeData());
        Assert.Equal("HomeIsland2", PlayerProfile.Instance().GetCurrentChallengeData().m_LevelID);
    }

    [Fact]
    public void NoKeepsTheChallengeAndResumeContinuesIt()
    {
        RunIsolated(nameof(RefuseThenResume));
    }

    void RefuseThenResume()
    {
        StartIsland();
        PlayerProfile.Instance().SetCoins(1234);
        OpenMainMenu();
        // The prototype button shows only with the cheat on, and takes no tap while hidden.
        Svg.Tap("MainMenu", "LoadPrototypeButton");
        Assert.Equal("MainMenu", MenuRoot.Instance().GetCurrentMenuName());
        Svg.Tap("MainMenu", "NewChallengeButton");
        RunUntil(() => MenuRoot.Instance().GetCurrentMenuName() == "LevelSelect", 10);
        Svg.Tap("LevelSelect", "Level0");
        RunUntil(() => MenuRoot.Instance().IsPopupShown(), 5);
        Svg.Tap("MenuLayerGenericPopup", "Button01_002");
        Host.Run(60);
        Assert.False(MenuRoot.Instance().IsPopupShown());
        Assert.Equal("Frontend", SceneManager.Instance().GetCurrentSceneID());

        // Back, then resume: the challenge in progress continues where it was.
        Svg.Tap("LevelSelect", "BackButton");
        RunUntil(() => MenuRoot.Instance().GetCurrentMenuName() == "MainMenu", 10);
        Svg.Tap("MainMenu", "ResumeChallengeButton");
        RunUntil(() => Game.Instance().GetCurrentLevelID() == "HomeIsland2" && Loaded() && ChallengeNow() == ChallengeState.Normal, 1000);
        Assert.False(Game.Instance().IsStartingNewLevel());
        Assert.Equal(1234, PlayerProfile.Instance().GetCoins());
    }

    // The home and prototype islands --------------------------------------------------------------

    [Fact]
    public void HomeAndPrototypeIslandsAreSandboxesWithoutTheChallenge()
    {
        RunIsolated(nameof(HomeThenPrototype));
    }

    void HomeThenPrototype()
    {
        StartIsland();
        OpenMainMenu();
        Svg.Tap("MainMenu", "HomeIslandButton");
        RunUntil(Loaded, 1000);

        Assert.IsType<SceneControllerHomeIsland>(SceneManager.Instance().GetCurrentSceneController());
        Assert.Equal("HUD", MenuSystem.Instance().GetCurrentMenuName());
        Assert.Equal("calm", WeatherManager.Instance.GetCurrentConfigName());
        Assert.NotEmpty(Object.FindObjectsOfType(typeof(Building)));
        Assert.True(Jet.Singleton<PeopleManager>.Instance().GetPopulationCount() >= 10);
        // Only the challenge runs game time.
        int gameTime = PlayerProfile.Instance().GetGameTime();
        Host.Run(100);
        Assert.Equal(gameTime, PlayerProfile.Instance().GetGameTime());

        // The uGUI HUD's main menu button leaves the home island.
        GameConfig.GameCheats.ENABLE_PROTOTYPE_MENU = true;
        Phone.Press(HUD.Instance().transform.Find("MainMenuButton").gameObject);
        WaitForMainMenu();
        Svg.Tap("MainMenu", "LoadPrototypeButton");
        RunUntil(() => MenuRoot.Instance().GetCurrentMenuName() == "LevelSelect", 10);
        Svg.Tap("LevelSelect", "Level0");
        RunUntil(() => Game.Instance().GetCurrentLevelID() == "Prototype1" && Loaded(), 1000);

        Assert.IsType<SceneControllerPrototypeIsland>(SceneManager.Instance().GetCurrentSceneController());
        Assert.Equal("calm", WeatherManager.Instance.GetCurrentConfigName());
        Assert.Empty(Object.FindObjectsOfType(typeof(Building)));
        OpenMainMenu();
    }
}
