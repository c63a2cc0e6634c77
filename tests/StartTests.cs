using StandIn;
using UnityEngine;
using Xunit;

/// <summary>
/// The program's start (issues 2 and 8): Init, the "main" scene, Game's startup states, the front
/// end and the challenge island; and a second start on the same save.
/// </summary>
public class StartTests : GameStart
{
    [Fact]
    public void InitLoadsMainWhereEngineWakes()
    {
        RunIsolated(nameof(EngineWakesInMain));
    }

    void EngineWakesInMain()
    {
        StartPlayer(5);

        // AppRoot leaves "main" for good at once (SceneManager keeps it across loads); the menu
        // system stays there.
        Engine engine = GameObject.Find("AppRoot").GetComponent<Engine>();
        Assert.Equal("main", MenuSystem.Instance().gameObject.scene.name);
        Assert.Same(engine, Engine.Instance());
    }

    [Fact]
    public void StartEntersTheChallengeIsland()
    {
        RunIsolated(nameof(EntersTheIsland));
    }

    void EntersTheIsland()
    {
        SceneControllerChallengeIsland island = StartIsland();

        Assert.Equal("HomeIsland2", Game.Instance().GetCurrentLevelID());
        Assert.True(Game.Instance().IsStartingNewLevel());
        Assert.Equal("HUD", MenuRoot.Instance().GetCurrentMenuName());
        Assert.Equal("HUD", MenuSystem.Instance().GetCurrentMenuName());
        RunUntil(() => LoadingScreen.Instance().IsFullyHidden(), 300);
        int secondsLeft = island.GetChallengeProgressData().GetSecondsLeftToday();
        RunUntil(() => island.GetChallengeProgressData().GetSecondsLeftToday() < secondsLeft, 300);
    }

    [Fact]
    public void SecondStartContinuesTheSavedDay()
    {
        RunIsolated(nameof(PlayAndPutThePhoneAway));
        RunIsolated(nameof(ContinueTheSavedDay));
    }

    void PlayAndPutThePhoneAway()
    {
        StartIsland();
        Host.Run(300);
        PlayerProfile.Instance().SetCoins(1234);
        Host.Pause(true);
        Host.Quit();
    }

    void ContinueTheSavedDay()
    {
        SceneControllerChallengeIsland island = StartIsland();

        Assert.False(Game.Instance().IsStartingNewLevel());
        Assert.Equal(1234, PlayerProfile.Instance().GetCoins());
        Assert.Equal(1, island.GetChallengeProgressData().GetCurrentDay());
        Assert.True(island.GetChallengeProgressData().GetSecondsElapsed() >= 10);
    }
}
