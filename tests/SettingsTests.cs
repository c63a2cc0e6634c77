/*
 * Plays the settings screen, reminder notifications, analytics and the debug menu as a player
 * would, through the ReturningPlayer base, Phone and Host input and the game's own singletons.
 * Most tests first run PastTheTutorial in isolation and then a phase that starts the island from
 * what it saved; the settings test adds a third phase to see the choices survive a restart. What
 * analytics and notifications are sent is read from captured console output. The debug menu is
 * clicked by screen position, worked out from the menu's private layout constants read through
 * reflection.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using StandIn;
using SyraDex;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Settings, reminder notifications, analytics and the debug menu.
/// </summary>
public class SettingsTests : ReturningPlayer
{
    static void Click(GameObject button)
    {
        // Presses through Phone, then steps once so the press is handled before the caller checks
        // its effect.
        Phone.Press(button);
        Host.Step();
    }

    static void Press(Toggle toggle)
    {
        // Checks the toggle can be touched, then flips isOn directly and steps once for the change
        // to take effect.
        Phone.AssertCanTouch(toggle);
        toggle.isOn = !toggle.isOn;
        Host.Step();
    }

    static Settings OpenSettings()
    {
        Click(HUD.Instance().settingsButton);
        Assert.Equal("Settings", MenuSystem.Instance().GetCurrentMenuName());
        // Fails before the cast if the settings button did not open the Settings menu.
        return (Settings)MenuSystem.Instance().GetCurrentScreen();
    }

    /// <summary>
    /// What the game and the stand-ins print while action runs (the analytics and notification
    /// stand-ins print what they are sent).
    /// </summary>
    static string Log(Action action)
    {
        // Swaps Console.Out for a StringWriter; the finally puts the old writer back even when the
        // action throws, so later output is not swallowed.
        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(console);
        }
        return log.ToString();
    }

    static GameObject Child(Settings settings, string path)
    {
        // Looks the path up below contentAnchor, e.g. "MainOptions/CreditsButton" for a button on
        // the main page.
        return settings.contentAnchor.transform.Find(path).gameObject;
    }

    // Settings ------------------------------------------------------------------------------------

    [Fact]
    public void SettingsSwitchSoundNotificationsAndLanguageAndKeepThemOnLeaving()
    {
        // The phases run in order; the last starts the island again and sees only what the second
        // saved.
        RunIsolated(nameof(PastTheTutorial));
        RunIsolated(nameof(ChangeTheSettings));
        RunIsolated(nameof(TheSettingsAreKept));
    }

    void ChangeTheSettings()
    {
        StartIsland();
        Settings settings = OpenSettings();
        // English labels and both switches on are the starting state the later checks change.
        Assert.Equal("SOUND", settings.soundLabel.text);
        Assert.True(settings.soundToggle.isOn);
        Assert.True(settings.notifyToggle.isOn);

        Press(settings.soundToggle);
        Press(settings.notifyToggle);
        // Sound off drives both the game's master volume and AudioListener.volume to 0.
        Assert.Equal(0.0f, AudioManager.Instance().GetMasterVolume());
        Assert.Equal(0.0f, AudioListener.volume);
        Assert.False(PlayerProfile.Instance().m_AllowNotifications);

        // The language page: the flags, French chosen.
        Click(settings.flagButton);
        Assert.Equal(1.0f, settings.flags.GetComponent<CanvasGroup>().alpha);
        Assert.Equal(0.0f, settings.mainOptions.GetComponent<CanvasGroup>().alpha);
        // Each pick marks its flag alone; Turkish shows Turkish, Arabic Arabic.
        Click(settings.Flags[(int)PlayerProfile.Language.eTurkish].gameObject);
        Assert.Equal("Türkçe", DictionaryManager.GetPhraseFromDefultDictionary("LanguageTest"));
        Click(settings.Flags[(int)PlayerProfile.Language.eArabic].gameObject);
        Assert.Equal("العربية", DictionaryManager.GetPhraseFromDefultDictionary("LanguageTest"));
        Click(settings.Flags[(int)PlayerProfile.Language.eFrench].gameObject);
        Assert.Equal("french", settings.langIcon.sprite.name);
        // Only the French flag has its first child active, so the two earlier picks were cleared.
        Assert.Equal(new[] { settings.Flags[(int)PlayerProfile.Language.eFrench] }, settings.Flags.Where(flag => flag.transform.GetChild(0).gameObject.activeSelf));

        // Cancel goes back a page, then saves and leaves.
        Click(Child(settings, "CancelButton"));
        // The label now reads in French, so the language took effect before leaving.
        Assert.Equal("LANGUE", settings.languageLabel.text);
        Assert.Equal(1.0f, settings.mainOptions.GetComponent<CanvasGroup>().alpha);
        Click(Child(settings, "CancelButton"));
        Assert.Equal("HUD", MenuSystem.Instance().GetCurrentMenuName());
        // Quitting ends the session whose saved settings TheSettingsAreKept loads.
        Host.Quit();
    }

    void TheSettingsAreKept()
    {
        StartIsland();
        Assert.Equal(0.0f, AudioManager.Instance().GetMasterVolume());
        Assert.Equal(0.0f, AudioListener.volume);
        Assert.False(PlayerProfile.Instance().m_AllowNotifications);
        Assert.Equal(PlayerProfile.Language.eFrench, PlayerProfile.Instance().GetLanguage());
        // Settings text now comes from the French dictionary too.
        Assert.Equal("Langue", DictionaryManager.GetPhraseFromDefultDictionary("SettingsLanguage"));

        Settings settings = OpenSettings();
        // The screen's switches open at the saved values, not at their defaults.
        Assert.False(settings.soundToggle.isOn);
        Assert.False(settings.notifyToggle.isOn);
        Assert.True(settings.Flags[(int)PlayerProfile.Language.eFrench].transform.GetChild(0).gameObject.activeSelf);
    }

    [Fact]
    public void CreditsScrollTheCreditsFileAndHistoryListsTheSeasons()
    {
        RunIsolated(nameof(PastTheTutorial));
        RunIsolated(nameof(ReadCreditsAndHistory));
    }

    void ReadCreditsAndHistory()
    {
        StartIsland();
        Settings settings = OpenSettings();

        // "# " lines are headings looked up in the dictionary, "## " lines sub-headings.
        Click(Child(settings, "MainOptions/CreditsButton"));
        // Splitting on Environment.NewLine keeps empty lines, and every line, empty or not, must
        // make one item.
        string[] lines = Resources.Load<TextAsset>("UI/Credits").text.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
        Assert.Equal(lines.Length, settings.creditsScroll.items.Count);
        Assert.Equal(DictionaryManager.GetPhraseFromDefultDictionary("SettingsCredits"), settings.creditsScroll.items[0].GetComponent<Text>().text);
        // Item 1, a sub-heading, shows as its bare text; item 2 shows exactly as the file's line.
        Assert.Equal("Programming", settings.creditsScroll.items[1].GetComponent<Text>().text);
        Assert.Equal(lines[2], settings.creditsScroll.items[2].GetComponent<Text>().text);
        Assert.Equal(1.0f, settings.creditsScroll.GetComponent<CanvasGroup>().alpha);
        // After three seconds the list scrolls to its end over displayTime.
        ScrollRect scroll = settings.creditsScroll.GetComponentInChildren<ScrollRect>();
        // Counting 30 steps a second, as the next Run does, 105 steps is 3.5 seconds: past the
        // three-second hold and barely into the scroll, so the position is still near the top, 1.
        Host.Run(105);
        Assert.InRange(scroll.verticalNormalizedPosition, 0.9f, 1.0f);
        Host.Run((int)(settings.displayTime * 30.0f));
        // Near 0 is the bottom of the list.
        Assert.True(scroll.verticalNormalizedPosition < 0.01f);

        // The history lists a header, then one row per season played.
        Click(Child(settings, "CancelButton"));
        Assert.Equal(0.0f, settings.creditsScroll.GetComponent<CanvasGroup>().alpha);
        Click(Child(settings, "MainOptions/HistoryButton"));
        // A header and one row, for the one season played.
        Assert.Equal(2, settings.scroll.items.Count);
        HistoryItem season = (HistoryItem)settings.scroll.items[1];
        Assert.Equal("1", season.dayText.text);
        Assert.Equal("20/20", season.peopleText.text);
        // The row shows 20 of 20 islanders and 0 of 15 stars.
        Assert.Equal("0/15", season.starsText.text);
    }

    // Reminder notifications ----------------------------------------------------------------------

    [Fact]
    public void RemindersAreScheduledWhileTheGameIsAwayUnlessTurnedOff()
    {
        RunIsolated(nameof(PastTheTutorial));
        RunIsolated(nameof(Reminders));
    }

    void Reminders()
    {
        StartIsland();
        // Going to the background schedules a reminder due in one day, printed in TimeSpan form as
        // 1.00:00:00; coming back cancels it.
        string away = Log(() => Host.Pause(true));
        Assert.Contains("scheduled in 1.00:00:00: \"Your islanders are waiting for you.\"", away);
        string back = Log(() => Host.Pause(false));
        Assert.Contains("Notifications cancelled", back);

        // The settings' notification switch, off.
        Press(OpenSettings().notifyToggle);
        // With notifications off, going to the background schedules nothing.
        away = Log(() => Host.Pause(true));
        Assert.DoesNotContain("scheduled", away);
    }

    // Analytics -----------------------------------------------------------------------------------

    [Fact]
    public void AnalyticsHearTheScreensTutorialStepsAndCollectedResources()
    {
        // Runs without PastTheTutorial, so starting the island begins the tutorial and reports its
        // intro step.
        RunIsolated(nameof(Analytics));
    }

    void Analytics()
    {
        string start = Log(() => StartIsland());
        Assert.Contains("FirebaseAnalytics screen HUD ()", start);
        Assert.Contains("FirebaseAnalytics event tutorial_Intro ()", start);

        // Collecting is reported with the day and season; spending is not.
        string collect = Log(() =>
        {
            // The gain of 3 is reported once, with amount, day and season; the matching loss adds
            // no second event, which Assert.Single checks.
            PlayerProfile.Instance().AddResource("Wood", 3);
            PlayerProfile.Instance().AddResource("Wood", -3);
        });
        Assert.Single(Regex.Matches(collect, "FirebaseAnalytics event collect_resource"));
        Assert.Contains("FirebaseAnalytics event collect_resource (resource=Wood, amount=3, day=1, season=1)", collect);
    }

    // The debug menu ------------------------------------------------------------------------------

    /// <summary>
    /// Clicks the debug menu's buttons along path (category names, then an item's title; "CLOSE"
    /// for the close button), each column placed as the menu lays it out.
    /// </summary>
    static void DebugMenuClick(params string[] path)
    {
        // Reads the layout constants from static fields of the non-public nested DebugMenuCategory
        // type, so the clicks follow the menu's own sizes; renaming any of these fields breaks
        // this helper.
        Type category = typeof(Jet.DebugMenu).GetNestedType("DebugMenuCategory", BindingFlags.NonPublic);
        Func<string, object> field = name => category.GetField(name).GetValue(null);
        Vector2 item = (Vector2)field("m_itemSize");
        Vector2 back = (Vector2)field("m_backArrowSize");
        float rootY = (float)field("c_DebugMenuRootY");
        float xSpacing = (float)field("c_xSpacing");
        float ySpacing = (float)field("c_ySpacing");

        // The walk starts at the menu's root category and moves into the child chosen at each
        // tier.
        object column = typeof(Jet.DebugMenu).GetField("m_Root", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Jet.Singleton<Jet.DebugMenu>.Instance());
        for (int tier = 0; tier < path.Length; ++tier)
        {
            // The root column starts with CLOSE; the others with the back arrow beside them.
            float x = (float)field("c_DebugMenuRootX") + (item.x + xSpacing + (tier > 0 ? back.x + xSpacing : 0.0f)) * tier;
            // In the root column the first slot holds CLOSE, so entries begin one slot lower.
            float y = tier == 0 ? rootY + ySpacing + item.y : rootY;
            IList children = (IList)category.GetField("m_ChildCategories").GetValue(column);
            int index = 0;
            // Subcategories fill the first slots of a column, in list order.
            while (index < children.Count && (string)category.GetField("m_Name").GetValue(children[index]) != path[tier])
            {
                ++index;
            }
            object next = index < children.Count ? children[index] : null;
            if (next == null)
            {
                // Not a subcategory: index starts at the subcategory count, and each visible item
                // before the one titled path[tier] adds a slot; hidden items take none.
                foreach (Jet.DebugMenu.DebugMenuEntry entry in (IList)category.GetField("m_Items").GetValue(column))
                {
                    if (entry.Title == path[tier])
                    {
                        break;
                    }
                    index += entry.IsHidden ? 0 : 1;
                }
            }
            if (path[tier] == "CLOSE")
            {
                // In the root column, index -1 gives y = rootY + ySpacing + item.y - (ySpacing +
                // item.y) = rootY, the CLOSE slot.
                index = -1;
            }
            // Aims at the slot's centre; subtracting the menu's top-down y from Screen.height
            // gives input coordinates counted from the bottom.
            Host.Input.MousePosition = new Vector2(x + item.x * 0.5f, Screen.height - (y + (ySpacing + item.y) * index + item.y * 0.5f));
            // Press and release each get their own step, making one full click.
            Host.Input.SetMouseButton(0, true);
            Host.Step();
            Host.Input.SetMouseButton(0, false);
            Host.Step();
            // An item leaves next null, so only an item or CLOSE may end the path.
            column = next;
        }
        Host.Step();
    }

    static void PressF1()
    {
        // Holds F1 for one step, releases it for one, then steps once more before returning.
        Host.Input.SetKey(KeyCode.F1, true);
        Host.Step();
        Host.Input.SetKey(KeyCode.F1, false);
        Host.Step();
        Host.Step();
    }

    [Fact]
    public void F1OpensTheDebugMenuWhoseCheatsRun()
    {
        RunIsolated(nameof(CheatCoins));
    }

    void CheatCoins()
    {
        StartIsland();
        int coins = PlayerProfile.Instance().GetCoins();
        // Three taps in the top-right corner open it only on the alpha channel; this is "prod".
        for (int tap = 0; tap < 3; ++tap)
        {
            Host.Input.MousePosition = new Vector2(Screen.width - 10, Screen.height - 10);
            Host.Input.SetMouseButton(0, true);
            Host.Step();
            Host.Input.SetMouseButton(0, false);
            Host.Step();
        }
        Assert.False(Jet.Singleton<Jet.DebugMenu>.Instance().IsOpen());

        PressF1();
        Assert.True(Jet.Singleton<Jet.DebugMenu>.Instance().IsOpen());

        DebugMenuClick("CHEATS", "COINS", "+99999 Coins");
        // The cheat adds exactly 99999 to the coins held before it.
        Assert.Equal(coins + 99999, PlayerProfile.Instance().GetCoins());
        DebugMenuClick("CLOSE");
        Assert.False(Jet.Singleton<Jet.DebugMenu>.Instance().IsOpen());
    }

    [Fact]
    public void TheDebugMenusLevelStartBeginsTheChallengeAfresh()
    {
        RunIsolated(nameof(DebugLevelStart));
    }

    void DebugLevelStart()
    {
        SceneControllerChallengeIsland island = StartIsland();
        Host.Run(100);
        PlayerProfile.Instance().SetCoins(1234);
        // Kept to see this scene root destroyed when the level restarts.
        GameObject oldRoot = island.GetSceneRoot();
        PressF1();
        DebugMenuClick("LEVELS", "HomeIsland2", "start");
        DebugMenuClick("CLOSE");

        // A destroyed Unity object compares equal to null, so this waits up to 1000 steps for the
        // old root to go, the new scene to load and the challenge to return to Normal.
        RunUntil(() => oldRoot == null && island.IsFullyLoaded() && ChallengeNow() == ChallengeState.Normal, 1000);
        Assert.True(Game.Instance().IsStartingNewLevel());
        Assert.Equal(GameSettingsDatabase.Instance().m_StartingCoins, PlayerProfile.Instance().GetCoins());
        // The restart discards both the 1234 coins and the challenge clock.
        Assert.Equal(0, island.GetChallengeProgressData().GetSecondsElapsed());
    }
}
