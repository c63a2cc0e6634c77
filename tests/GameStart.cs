using System;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.Loader;
using StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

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
