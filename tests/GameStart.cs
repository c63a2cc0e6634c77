using System;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.Loader;
using StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// What a finger can do on a uGUI control: only one that is active and interactable, under no
/// CanvasGroup that is hidden or lets touches through.
/// </summary>
static class Phone
{
    /// <summary>
    /// Waits, as a finger would, up to ten seconds of frames for the control to be shown and take
    /// touches, then fails if it still cannot be touched.
    /// </summary>
    public static void AssertCanTouch(UnityEngine.UI.Selectable control)
    {
        for (int frame = 0; frame < 600 && !CanTouch(control); ++frame)
        {
            Host.Step();
        }
        Assert.True(CanTouch(control), (control == null ? "the control" : control.name) + " cannot be pressed: it is not shown, not interactable, or under a hidden or untouchable CanvasGroup");
    }

    public static bool CanTouch(UnityEngine.UI.Selectable control)
    {
        if (control == null || !control.gameObject.activeInHierarchy || !control.interactable)
        {
            return false;
        }
        for (UnityEngine.Transform up = control.transform; up != null; up = up.parent)
        {
            UnityEngine.CanvasGroup group = up.GetComponent<UnityEngine.CanvasGroup>();
            if (group != null && (group.alpha <= 0f || !group.blocksRaycasts))
            {
                return false;
            }
        }
        return true;
    }

    public static void Press(UnityEngine.UI.Button button)
    {
        AssertCanTouch(button);
        button.onClick.Invoke();
    }

    public static void Press(UnityEngine.GameObject button)
    {
        Press(button.GetComponent<UnityEngine.UI.Button>());
    }
}

/// <summary>
/// Starts the game as the player does, on a fresh engine and an empty save folder.
/// </summary>
public abstract class GameStart : IDisposable
{
    protected readonly string m_SaveFolder;
    readonly bool m_OwnsSaveFolder;

    protected GameStart()
    {
        m_SaveFolder = Environment.GetEnvironmentVariable("ISLAND_TEST_SAVE_FOLDER");
        m_OwnsSaveFolder = m_SaveFolder == null;
        if (m_OwnsSaveFolder)
        {
            m_SaveFolder = Path.Combine(Path.GetTempPath(), "island-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(m_SaveFolder);
        }
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", m_SaveFolder);
        Host.Reset();
    }

    protected void StartPlayer(int frames)
    {
        Player.Scenes.Start();
        Host.Run(frames);
    }

    /// <summary>
    /// Starts the player and runs frames until Game is Idle on the challenge island and the
    /// challenge has left its Start state, as a player's first minutes on the island.
    /// </summary>
    protected SceneControllerChallengeIsland StartIsland()
    {
        Player.Scenes.Start();
        RunUntil(() => GameState() == "eIdle" && ChallengeNow() == ChallengeState.Normal, 2000);
        return Island();
    }

    protected static SceneControllerChallengeIsland Island()
    {
        return SceneManager.Instance().GetCurrentSceneController() as SceneControllerChallengeIsland;
    }

    /// <summary>
    /// The state of the challenge's state machine on the island's SceneRoot (Invalid before there
    /// is one).
    /// </summary>
    protected static ChallengeState ChallengeNow()
    {
        UnityEngine.GameObject root = SceneManager.Instance() == null ? null : UnityEngine.GameObject.Find(SceneManager.Instance().GetSubSceneRootName());
        ChallengeStateMachine machine = root == null ? null : root.GetComponent<ChallengeStateMachine>();
        return machine == null ? ChallengeState.Invalid : machine.GetCurrentState();
    }

    /// <summary>
    /// Game's startup state, read from the game as it runs.
    /// </summary>
    protected static string GameState()
    {
        if (Game.Instance() == null)
        {
            return string.Empty;
        }
        return typeof(Game).GetField("m_GameState", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Game.Instance()).ToString();
    }

    /// <summary>
    /// Runs frames until the condition holds; fails the test if it does not within the limit.
    /// </summary>
    protected static void RunUntil(Func<bool> condition, int maxFrames)
    {
        for (int frame = 0; frame < maxFrames && !condition(); ++frame)
        {
            Host.Step();
        }
        Assert.Empty(Host.Exceptions);
        Assert.True(condition(), "not reached in " + maxFrames + " frames");
    }

    /// <summary>
    /// Runs one of this class's methods as a new run of the program would: the game, the engine and
    /// the player are loaded afresh, so no static left by an earlier start is seen. The save folder
    /// is this test's, so a second run finds what the first one saved.
    /// </summary>
    protected void RunIsolated(string method)
    {
        Assembly tests = new FreshLoad().LoadFromAssemblyPath(GetType().Assembly.Location);
        Type type = tests.GetType(GetType().FullName);
        Environment.SetEnvironmentVariable("ISLAND_TEST_SAVE_FOLDER", m_SaveFolder);
        object run = Activator.CreateInstance(type);
        Environment.SetEnvironmentVariable("ISLAND_TEST_SAVE_FOLDER", null);
        try
        {
            type.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(run, null);
        }
        catch (TargetInvocationException e)
        {
            ExceptionDispatchInfo.Capture(e.InnerException).Throw();
        }
        finally
        {
            ((IDisposable)run).Dispose();
        }
    }

    public void Dispose()
    {
        Host.Reset();
        if (m_OwnsSaveFolder)
        {
            Directory.Delete(m_SaveFolder, true);
        }
    }

    /// <summary>
    /// Loads the tests, the player, the game and the stand-ins again; the rest is shared.
    /// </summary>
    sealed class FreshLoad : AssemblyLoadContext
    {
        static readonly string[] s_Fresh = { "Tests", "Player", "Game", "Stubs", "Newtonsoft.Json" };

        protected override Assembly Load(AssemblyName name)
        {
            if (Array.IndexOf(s_Fresh, name.Name) < 0)
            {
                return null;
            }
            return LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, name.Name + ".dll"));
        }
    }
}
