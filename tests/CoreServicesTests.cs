/*
 * Exercises three shared services through the GameStart base: callbacks registered on
 * EventManager, a SaveGame subclass written to disk and read back, and the CompressedString
 * encoder used for layouts. Each test builds its own input and checks only what the service calls
 * back or returns.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

public class CoreServicesTests : GameStart
{
    /// <summary>
    /// A profile with one value, saved and loaded through SaveGame's checksummed file.
    /// </summary>
    class TestSave : SaveGame
    {
        public string m_Coins = "";
        public bool m_WasReset = false;

        /// <summary>
        /// Writes the one value under the Coins key; DeSerialize reads the same key back, so the
        /// two must stay in step.
        /// </summary>
        protected override void Serialize(JObject saveData)
        {
            saveData["Coins"] = m_Coins;
        }

        protected override void DeSerialize(JObject saveData)
        {
            m_Coins = (string)saveData["Coins"];
        }

        /// <summary>
        /// Runs when a load is refused; m_WasReset is the only sign of that, since m_Coins already
        /// starts empty.
        /// </summary>
        protected override void Reset()
        {
            m_Coins = "";
            m_WasReset = true;
        }
    }

    [Fact]
    public void AnEventReachesEveryListenerAndARemovedOneNoMore()
    {
        // Each list's Add method is the callback, so a list records every argument its event
        // delivered, in order.
        List<object> tutorial = new List<object>();
        List<object> audio = new List<object>();
        EventManager.Instance().RegisterForEvent(tutorial.Add, "build_complete");
        EventManager.Instance().RegisterForEvent(audio.Add, "build_complete");

        EventManager.Instance().TriggerEvent("build_complete", "CampFire");
        // Removed with a new delegate for the same method, as TutorialStateRails does.
        EventManager.Instance().DeRegisterForEvent(new CallBackManager.CallBackDelegate(tutorial.Add), "build_complete");
        EventManager.Instance().TriggerEvent("build_complete", "Shelter");
        // Leaves neither list registered for build_complete, so later triggers of that event no
        // longer reach them.
        EventManager.Instance().DeRegisterForEvent(audio.Add, "build_complete");

        Assert.Equal(new object[] { "CampFire" }, tutorial);
        Assert.Equal(new object[] { "CampFire", "Shelter" }, audio);
    }

    [Fact]
    public void ASaveFileWhoseChecksumDoesNotMatchIsRefused()
    {
        TestSave saved = new TestSave();
        saved.m_Coins = "50";
        saved.Save();
        TestSave loaded = new TestSave();
        loaded.Load();
        Assert.Equal("50", loaded.m_Coins);

        // Takes the first PlayerProfile*.dat file found; editing its text by hand changes the
        // stored data without updating its checksum.
        string path = Directory.GetFiles(Application.persistentDataPath, "PlayerProfile*.dat")[0];
        File.WriteAllText(path, File.ReadAllText(path).Replace("50", "99999"));
        TestSave tampered = new TestSave();
        tampered.Load();

        Assert.True(tampered.m_WasReset);
        Assert.Equal("", tampered.m_Coins);
    }

    [Fact]
    public void ALayoutSurvivesEncodeThenDecode()
    {
        string layout = "{\"Buildings\":[{\"DatabaseID\":\"CampFire\",\"XPos\":4,\"ZPos\":-2},{\"DatabaseID\":\"Shelter\",\"XPos\":10,\"ZPos\":6}]}";

        string encoded = Jet.CompressedString.Encode(layout);

        Assert.DoesNotContain("CampFire", encoded);
        Assert.Equal(layout, Jet.CompressedString.Decode(encoded));
    }
}
