/*
 * Drives a running island session through taps, clicks and button presses, and checks the
 * villagers and the character menu. Each test hands private steps to RunIsolated from the
 * IslandSession base. The rename test runs two steps in turn: the first plays the tutorial and
 * renames a villager through the menu, the second starts the island again and expects the first
 * person to carry the new name.
 */
using System.Collections.Generic;
using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;

/// <summary>
/// The villagers on the island, their card in the character menu, renaming.
/// </summary>
public class VillagerTests : IslandSession
{
    /// <summary>
    /// Shared by both rename steps: one sets it, the other expects to find it after a restart.
    /// </summary>
    const string NewName = "Robinson";

    [Fact]
    public void TappedVillagerShowsItsCardAndKeepsANewName()
    {
        // Order matters: FindTheNewName passes only if TapAndRename has already stored the name.
        RunIsolated(nameof(TapAndRename));
        RunIsolated(nameof(FindTheNewName));
    }

    void TapAndRename()
    {
        PlayTutorial();
        CharacterMenu menu = CharacterMenu.Instance();

        Person person = NearestVillager();
        // The tap aims 0.9 units above the villager's position, not at the position itself.
        Tap(person.GetAICharacter().transform.position + new Vector3(0f, 0.9f, 0f));
        Assert.True(menu.characterButton.activeSelf);
        Assert.Equal(person.Name, menu.buttonName.text);

        Click(menu.characterButton);
        // Ten host steps are run before the menu's CanvasGroup alpha is expected to be fully 1.
        Host.Run(10);
        Assert.Equal(1f, menu.GetComponent<CanvasGroup>().alpha);
        Assert.Equal(person.Name, menu.nameLabel.text);
        // The first skill bar shows the Building level as plain text.
        Assert.Equal(person.GetSkillLevel("Building").ToString(), menu.skillBars[0].valueLabel.text);

        // Next and Previous step through the living villagers, round the ends.
        List<Person> living = PeopleManager.Instance().GetAllPeople().FindAll(p => !p.m_IsDead);
        int shown = living.IndexOf(person);
        Click(menu.contentAnchor.transform.Find("NextButton").gameObject);
        Assert.Equal(living[(shown + 1) % living.Count].Name, menu.nameLabel.text);
        // From index shown+1, shown+2 Previous clicks always wrap to the last entry: with shown 2
        // of 5, four clicks go 3, 2, 1, 0, then 4.
        for (int i = 0; i <= shown + 1; ++i)
        {
            Click(menu.contentAnchor.transform.Find("PreviousButton").gameObject);
        }
        Assert.Equal(living[living.Count - 1].Name, menu.nameLabel.text);
        // Next from the last entry wraps back to index 0.
        Click(menu.contentAnchor.transform.Find("NextButton").gameObject);
        Assert.Equal(living[0].Name, menu.nameLabel.text);

        // An emptied name keeps the generated one, and the card shows it.
        string generated = living[0].Name;
        Click(menu.contentAnchor.transform.Find("EditButton").gameObject);
        menu.nameInput.text = string.Empty;
        // Setting text alone does not end the edit, so onEndEdit is invoked as the field would on
        // submit; an empty name leaves the generated one in place.
        menu.nameInput.onEndEdit.Invoke(menu.nameInput.text);
        Assert.Equal(generated, living[0].Name);
        Assert.Equal(generated, menu.nameLabel.text);

        Click(menu.contentAnchor.transform.Find("EditButton").gameObject);
        Assert.True(menu.nameInput.gameObject.activeSelf);
        menu.nameInput.text = NewName;
        menu.nameInput.onEndEdit.Invoke(menu.nameInput.text);
        Assert.Equal(NewName, living[0].Name);
        Assert.Equal(NewName, menu.nameLabel.text);
        // Committing a name hides the input field again.
        Assert.False(menu.nameInput.gameObject.activeSelf);

        Click(menu.contentAnchor.transform.Find("CloseButton").gameObject);
        // Thirty host steps are allowed for the menu to fade back to alpha 0.
        Host.Run(30);
        Assert.Equal(0f, menu.GetComponent<CanvasGroup>().alpha);
    }

    void FindTheNewName()
    {
        StartIsland();
        Assert.Equal(NewName, PeopleManager.Instance().GetAllPeople()[0].Name);
    }

    [Fact]
    public void EveryLivingPersonGetsAVillagerThatWalksToItsTask()
    {
        RunIsolated(nameof(WatchTheVillagers));
    }

    void WatchTheVillagers()
    {
        StartIsland();
        List<Person> people = PeopleManager.Instance().GetAllPeople();
        // There is exactly one AI character per person, and each character points back to its own
        // person.
        Assert.Equal(people.Count, AIManager.Instance().GetAllCharacters().Count);
        Assert.All(people, p => Assert.Same(p, p.GetAICharacter().GetPerson()));
        // Looks are handed out in the table's order, names one after another.
        Assert.Equal(new[] { "MaleA", "FemaleA", "MaleA" }, people.Take(3).Select(p => p.CharacterAssetID));
        // No two villagers share a name.
        Assert.Equal(people.Count, people.Select(p => p.Name).Distinct().Count());

        // These presses, together with the forest's context button, lead AssignAndStart to
        // allocate exactly five people to the forest.
        Press("Next");
        Press("Next");
        Press("OK");
        Building forest = Building("A_Forest_EntryPoint_10x10");
        UseContextButton(forest);
        Press("Next");
        Press("OK");
        AssignAndStart();
        List<Person> workers = people.FindAll(p => p.GetAllocatedBuilding() == forest);
        Assert.Equal(5, workers.Count);
        // Waits up to 600 for every worker to come within 6 units of the forest.
        RunUntil(() => workers.TrueForAll(p => (p.GetAICharacter().transform.position - forest.transform.position).magnitude < 6f), 600);
        // Everyone else must stay more than 10 units away, so a villager without the task that
        // went to the forest fails the test.
        Assert.All(people.Except(workers), p => Assert.True((p.GetAICharacter().transform.position - forest.transform.position).magnitude > 10f));
    }
}
