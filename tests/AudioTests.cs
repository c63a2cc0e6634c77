using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;

/// <summary>
/// The music and the sound effects the game plays through AudioManager, and the sound
/// setting.
/// </summary>
public class AudioTests : IslandSession
{
    /// <summary>
    /// The source AudioManager plays this clip on (named after the clip's file), or null before
    /// its first play.
    /// </summary>
    static AudioSource Source(string clip)
    {
        return AudioManager.Instance().GetComponentsInChildren<AudioSource>().FirstOrDefault(source => source.clip.name == clip);
    }

    [Fact]
    public void IslandMusicAndSoundsFollowWhatHappens()
    {
        RunIsolated(nameof(ListenToTheIsland));
    }

    void ListenToTheIsland()
    {
        StartIsland();
        AudioSource music = Source("OceanWaves");
        RunUntil(() => music.isPlaying, 60);
        Assert.True(music.loop);
        Assert.Equal(0.5f, music.volume);
        // The tutorial's letterbox came in with its sound.
        Assert.NotNull(Source("GUI_LetterboxIn"));

        Press("Next");
        Press("Next");
        Press("OK");
        Assert.NotNull(Source("GUI_LetterboxOut"));

        // Selecting the forest creaks its trees; a button press clicks; starting its harvest chops
        // wood in a loop until the wood is collected.
        Building forest = Building("A_Forest_EntryPoint_10x10");
        UseContextButton(forest);
        Assert.NotNull(Source("GUI_BuildingSelect"));
        Assert.NotNull(Source("TreeCreak"));
        Assert.NotNull(Source("GUI_Select"));
        Press("Next");
        Press("OK");
        AssignAndStart();
        Assert.NotNull(Source("GUI_Assign5"));
        Assert.NotNull(Source("GUI_Accept"));
        Assert.True(AudioManager.Instance().IsSFXPlaying("Ambient/ChopWood"));
        Collect(forest);
        Assert.False(AudioManager.Instance().IsSFXPlaying("Ambient/ChopWood"));
        Assert.NotNull(Source("EOD_Star2"));

        // Leaving the island stops its music; the island resumed from the main menu starts it again.
        Click(HUD.Instance().transform.Find("MainMenuButton").gameObject);
        RunUntil(() => !music.isPlaying, 120);
        FrontEndTests.WaitForMainMenu();
        Svg.Tap("MainMenu", "ResumeChallengeButton");
        RunUntil(() => music.isPlaying, 600);
    }

    [Fact]
    public void TheSoundSettingSilencesTheGameAndIsKept()
    {
        RunIsolated(nameof(TurnTheSoundOff));
        RunIsolated(nameof(FindTheSoundOff));
    }

    void TurnTheSoundOff()
    {
        PlayTutorial();
        Click(HUD.Instance().settingsButton);
        RunUntil(() => MenuSystem.Instance().GetCurrentMenuName() == "Settings", 60);
        Settings settings = Object.FindObjectsOfType(typeof(Settings)).Cast<Settings>().Single();
        Assert.True(settings.soundToggle.isOn);

        // A press on the toggle switches it.
        Phone.AssertCanTouch(settings.soundToggle);
        settings.soundToggle.isOn = !settings.soundToggle.isOn;
        Assert.Equal(0f, AudioListener.volume);
        Click(settings.contentAnchor.transform.Find("CancelButton").gameObject);
        Host.Run(30);
        Assert.Equal("HUD", MenuSystem.Instance().GetCurrentMenuName());
        Host.Quit();
    }

    void FindTheSoundOff()
    {
        StartIsland();
        Assert.Equal(0f, AudioListener.volume);
        Assert.Equal(0f, AudioManager.Instance().GetMasterVolume());
    }
}
