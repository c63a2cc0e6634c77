using System.IO;
using StandIn;
using SyraDex;
using UnityEngine;
using Xunit;

/// <summary>
/// Starts for a player who has played before.
/// </summary>
public abstract class ReturningPlayer : GameStart
{
    /// <summary>
    /// A first run by a player who gets through the first-play tutorial (which hides the HUD's
    /// wallet and settings button), saved as the phone puts the game away.
    /// </summary>
    protected void PastTheTutorial()
    {
        StartIsland();
        TutorialStateMachine.Instance().GetState(typeof(TutorialStateRails)).Progress = (int)TutorialStateRails.RailsSequence.Finished;
        Host.Pause(true);
        Host.Quit();
    }
}

/// <summary>
/// The island HUD: day, time, wallet, clock and compass, night, and the way back to the
/// front end.
/// </summary>
public class HudTests : ReturningPlayer
{
    static string Phrase(string key)
    {
        return DictionaryManager.GetPhraseFromDefultDictionary(key);
    }

    static GameWallet Wallet()
    {
        return GameObject.FindGameObjectWithTag("GameWallet").GetComponent<GameWallet>();
    }

    /// <summary>
    /// The angle (degrees, -180 to 180) a node of the HUD is turned by.
    /// </summary>
    static float Angle(string node)
    {
        Matrix4x4 world = Svg.Layer("HUD").GetSVGResource().Find(node).GetWorldMatrix();
        return Mathf.Atan2(world.m10, world.m00) * Mathf.Rad2Deg;
    }

    static float Wrap(float degrees)
    {
        degrees %= 360.0f;
        return degrees > 180.0f ? degrees - 360.0f : degrees <= -180.0f ? degrees + 360.0f : degrees;
    }

    [Fact]
    public void HudShowsTheDayTimeAndWalletAndReturnsToTheFrontEnd()
    {
        RunIsolated(nameof(PastTheTutorial));
        RunIsolated(nameof(ReadTheHudThenLeave));
    }

    void ReadTheHudThenLeave()
    {
        SceneControllerChallengeIsland island = StartIsland();
        RunUntil(() => LoadingScreen.Instance().IsFullyHidden(), 300);
        PlayerProfile.Instance().SetCoins(321);
        Host.Run(40);

        ChallengeProgressData day = island.GetChallengeProgressData();
        Assert.Equal(string.Format(Phrase("HUDDAY"), day.GetCurrentDay(), 5), Svg.Text("HUD", "HUDDAY"));
        string timeLeft = SVGText.FormatNumber(day.GetSecondsLeftToday(), SVGTextNumberFormat.SVGTextNumberFormat_dD_hH_mM_sS_Longest2);
        Assert.Equal(string.Format(Phrase("HUDTIME"), timeLeft), Svg.Text("HUD", "HUDTIME"));
        Assert.Equal("321", Svg.Text("HUDWallet", "VAR:Coins"));
        Assert.Equal(PlayerProfile.Instance().GetPremiumCoins().ToString(), Svg.Text("HUDWallet", "VAR:Premium"));
        Assert.Equal("321", Wallet().energyLabel.text);
        Assert.Equal(day.GetCurrentDay().ToString(), Wallet().dayLabel.text);
        Assert.Equal(SVGText.FormatNumber(day.GetSecondsLeftToday(), SVGTextNumberFormat.SVGTextNumberFormat_dD_hH_mM_sS), Wallet().timeLabel.text);

        // The clock's hands show the time of day on a 12-hour dial; the compass the camera's bearing.
        float hours = TODManager.Instance().GetTime() % 12.0f;
        Assert.Equal(Wrap(-90.0f + 30.0f * hours), Angle("HourHand"), 0.1);
        Assert.Equal(Wrap(-90.0f + 360.0f * (hours - Mathf.Floor(hours))), Angle("MinuteHand"), 0.1);
        Assert.Equal(Wrap(CameraController.GetInstance().GetViewBearing()), Angle("Compass"), 0.1);

        // The HUD's main menu button saves and goes back to the front end's main menu, where
        // "resume" continues the challenge.
        Svg.Tap("HUD", "MainMenuButton");
        RunUntil(() => SceneManager.Instance().GetCurrentSceneID() == "Frontend", 300);
        Assert.True(File.Exists(Jet.Singleton<WorldObjectManager>.Instance().GetSavePathForCurrentLevel()));
        FrontEndTests.WaitForMainMenu();
        Svg.Tap("MainMenu", "ResumeChallengeButton");
        RunUntil(() => GameState() == "eIdle" && ChallengeNow() == ChallengeState.Normal, 1000);
        Assert.Equal(day.GetCurrentDay(), Island().GetChallengeProgressData().GetCurrentDay());
        Assert.False(Game.Instance().IsStartingNewLevel());
        Assert.Equal(321, PlayerProfile.Instance().GetCoins());
    }

    [Fact]
    public void AtNightTheHudSwitchesToTheNightGroupAndOffersTheEndOfDay()
    {
        RunIsolated(nameof(PastTheTutorial));
        RunIsolated(nameof(RunTheDayOut));
    }

    void RunTheDayOut()
    {
        SceneControllerChallengeIsland island = StartIsland();
        // A second of play a frame, so the ten-minute day runs out in 600 frames.
        Host.FrameStep = 1.0f;
        RunUntil(() => island.IsNightTime(), 900);
        Host.Run(5);

        HUD hud = HUD.Instance();
        Assert.True(hud.nightGroup.activeSelf);
        Assert.False(hud.dayGroup.activeSelf);
        Assert.True(hud.endOfDayButton.activeSelf);
        Assert.Equal(Phrase("NightTimeHUD"), Wallet().timeLabel.text);
        Assert.True(Svg.Layer("HUD").GetSVGResource().Find("NightHUD").IsVisible());
        Assert.False(Svg.Layer("HUD").GetSVGResource().Find("DaytimeHUD").IsVisible());
        Assert.True(Svg.Layer("HUD").GetSVGResource().Find("EndOfDayButton").IsVisible());
        Assert.Equal(Phrase("NightTimeHUD"), Svg.Text("HUD", "HUDTIME"));
    }
}
