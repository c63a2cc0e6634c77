/*
 * Drives whole island sessions through the GameStart base and checks what they leave on disk: the
 * profile file and the compressed layout files under m_SaveFolder. Each test runs one or two
 * phases by name through RunIsolated. A later phase starts the island again and reads what the
 * earlier one saved, sometimes after the test has edited or corrupted a file in between. Buildings
 * are compared as sorted "ID@x,z" strings, so the same set matches in any order.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using StandIn;
using UnityEngine;
using Xunit;

/// <summary>
/// Save and load: the profile file and the layout files; and the rules of entering the island
/// that rest on them.
/// </summary>
public class SaveTests : GameStart
{
    string ProfilePath
    {
        get { return Path.Combine(m_SaveFolder, "TheIsland.dat"); }
    }

    string LayoutPath(string suffix)
    {
        return Path.Combine(m_SaveFolder, "WorldObjects", "CurrentChallenge1" + suffix + ".wom");
    }

    /// <summary>
    /// The buildings of a layout file: database ID and place.
    /// </summary>
    static JArray Buildings(string path)
    {
        // Decodes the CompressedString text of a layout file and takes its Buildings array; a file
        // encoded with the same class under the same key, as the first test writes, reads back the
        // same way.
        return (JArray)JObject.Parse(Jet.CompressedString.Decode(File.ReadAllText(path)))["Buildings"];
    }

    static List<string> Places(IEnumerable<JToken> buildings)
    {
        // One string per building, e.g. CampFire at XPos 4, ZPos -2 gives "CampFire@4,-2"; sorting
        // makes the order in the file irrelevant.
        return buildings.Select(b => (string)b["DatabaseID"] + "@" + (float)b["XPos"] + "," + (float)b["ZPos"]).OrderBy(s => s).ToList();
    }

    /// <summary>
    /// The buildings standing on the island now, as a layout file lists them.
    /// </summary>
    static List<string> PlacesOnTheIsland()
    {
        // Same format as Places, built from each live Building's position, so the two lists
        // compare directly.
        return Object.FindObjectsOfType(typeof(Building)).Cast<Building>().Select(b => b.GetDatabaseID() + "@" + b.transform.position.x + "," + b.transform.position.z).OrderBy(s => s).ToList();
    }

    static void PutThePhoneAway()
    {
        // Pauses, lets ten steps run, then quits; the tests below expect the profile and layout
        // files to be written by then.
        Host.Pause(true);
        Host.Run(10);
        Host.Quit();
    }

    // Save and load -------------------------------------------------------------------------------

    [Fact]
    public void PuttingThePhoneAwaySavesTheProfileAndLayoutThatTheNextStartLoads()
    {
        RunIsolated(nameof(PlayRenameAndPause));
        // The saved layout, less one building, is what the island shows next time.
        JArray saved = Buildings(LayoutPath(string.Empty));
        // With one building dropped, the second phase can only match the island to this file by
        // loading the edited version.
        saved.RemoveAt(0);
        File.WriteAllText(LayoutPath(string.Empty), Jet.CompressedString.Encode(new JObject { ["Buildings"] = saved }.ToString()));
        RunIsolated(nameof(ContinueWithTheSavedLayout));
    }

    void PlayRenameAndPause()
    {
        StartIsland();
        Host.Run(100);
        // Distinct values for the next phase to find again: 1234 coins, 56 premium coins and
        // islander 3 renamed.
        PlayerProfile.Instance().SetCoins(1234);
        PlayerProfile.Instance().SetPremiumCoins(56);
        PeopleManager people = Jet.Singleton<PeopleManager>.Instance();
        people.ChangeName(people.GetAllPeople()[3], "Robinson");
        List<string> places = PlacesOnTheIsland();
        PutThePhoneAway();

        // The profile is one checksummed line of JSON; the layout lists every building.
        string[] profile = File.ReadAllLines(ProfilePath);
        Assert.Equal(2, profile.Length);
        Assert.Equal("HomeIsland2", (string)JObject.Parse(profile[1])["InPCID"]);
        // The layout written on quitting must list exactly the buildings standing just before it.
        Assert.Equal(places, Places(Buildings(LayoutPath(string.Empty))));
    }

    void ContinueWithTheSavedLayout()
    {
        StartIsland();
        Assert.Equal(1234, PlayerProfile.Instance().GetCoins());
        Assert.Equal(56, PlayerProfile.Instance().GetPremiumCoins());
        Assert.Equal("Robinson", Jet.Singleton<PeopleManager>.Instance().GetAllPeople()[3].Name);
        Assert.Equal(20, Jet.Singleton<PeopleManager>.Instance().GetPopulationCount());
        Assert.Equal(Places(Buildings(LayoutPath(string.Empty))), PlacesOnTheIsland());
    }

    [Fact]
    public void ACorruptProfileIsRefusedAndTheGameStartsAfresh()
    {
        RunIsolated(nameof(PlayRenameAndPause));
        // Changing the name in the profile text leaves its checksum stale, so the next start must
        // refuse the file.
        File.WriteAllText(ProfilePath, File.ReadAllText(ProfilePath).Replace("Robinson", "Crusoe"));
        RunIsolated(nameof(StartAfresh));
    }

    void StartAfresh()
    {
        StartIsland();
        // A refused profile counts as starting a new level, with the settings database's starting
        // coins and premium coins.
        Assert.True(Game.Instance().IsStartingNewLevel());
        Assert.Equal(GameSettingsDatabase.Instance().m_StartingCoins, PlayerProfile.Instance().GetCoins());
        Assert.Equal(GameSettingsDatabase.Instance().m_StartingPremiumCoins, PlayerProfile.Instance().GetPremiumCoins());
        // Neither the saved name nor the tampered one may survive.
        Assert.DoesNotContain(Jet.Singleton<PeopleManager>.Instance().GetAllPeople(), p => p.Name == "Robinson" || p.Name == "Crusoe");
    }

    [Fact]
    public void AutosavesWaitFiveSecondsAfterTheLastSave()
    {
        RunIsolated(nameof(AutosaveTwice));
    }

    void AutosaveTwice()
    {
        SceneControllerChallengeIsland island = StartIsland();
        WorldObjectManager world = Jet.Singleton<WorldObjectManager>.Instance();
        // Waits up to 300 steps for the world to settle before deleting the layout, so the file
        // seen next can only come from the explicit Save.
        RunUntil(() => !world.IsBusy(), 300);
        File.Delete(LayoutPath(string.Empty));
        island.Save();
        RunUntil(() => File.Exists(LayoutPath(string.Empty)) && !world.IsBusy(), 30);

        // A building's change asks for an autosave a second later: it waits out the five seconds.
        Host.Run(30);
        File.Delete(LayoutPath(string.Empty));
        island.RequestAutoSave();
        // Counting 30 steps a second, as SettingsTests does for the credits, the request comes
        // about one second after the save and these 90 steps reach about four seconds, inside the
        // five-second wait, so no file yet; the next 60 steps, to about six seconds, must bring
        // it.
        Host.Run(90);
        Assert.False(File.Exists(LayoutPath(string.Empty)));
        RunUntil(() => File.Exists(LayoutPath(string.Empty)), 60);
    }

    // Entering the island -------------------------------------------------------------------------

    [Fact]
    public void SavedProgressOfAnotherLevelIsReplacedByANewChallenge()
    {
        RunIsolated(nameof(PlayAnotherLevel));
        RunIsolated(nameof(ContinueOnHomeIsland2));
    }

    void PlayAnotherLevel()
    {
        StartIsland();
        PlayerProfile.Instance().SetCoins(1234);
        PlayerProfile.Instance().SetResource("Wood", 99);
        // Saves progress under another level ID, with coins and Wood raised, so the next start
        // finds progress that does not belong to HomeIsland2.
        PlayerProfile.Instance().GetCurrentChallengeData().m_LevelID = "AnotherIsland";
        PutThePhoneAway();
    }

    void ContinueOnHomeIsland2()
    {
        StartIsland();
        // Unlike a refused profile this is not reported as a new level, yet the challenge data is
        // HomeIsland2's on day 1 and coins and Wood are back at the settings database's starting
        // values.
        Assert.False(Game.Instance().IsStartingNewLevel());
        ChallengeProgressData data = PlayerProfile.Instance().GetCurrentChallengeData();
        Assert.Equal("HomeIsland2", data.m_LevelID);
        Assert.Equal(1, data.GetCurrentDay());
        Assert.Equal(GameSettingsDatabase.Instance().m_StartingCoins, PlayerProfile.Instance().GetCoins());
        Assert.Equal(GameSettingsDatabase.Instance().m_StartingItems["Wood"], PlayerProfile.Instance().GetResource("Wood"));
    }
}
