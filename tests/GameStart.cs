using System;
using System.IO;
using StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the game as the player does, on a fresh engine and an empty save folder.
/// </summary>
public abstract class GameStart : IDisposable
{
    protected readonly string m_SaveFolder;

    protected GameStart()
    {
        m_SaveFolder = Path.Combine(Path.GetTempPath(), "island-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(m_SaveFolder);
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", m_SaveFolder);
        Host.Reset();
    }

    protected void StartPlayer(int frames)
    {
        Player.Scenes.Start();
        Host.Run(frames);
    }

    public void Dispose()
    {
        Host.Reset();
        Directory.Delete(m_SaveFolder, true);
    }
}
