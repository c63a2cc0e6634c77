using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;

/// <summary>
/// The storms of the day's weather row wear buildings down, and a repair mends them.
/// </summary>
public class StormTests : TaskPlay
{
    [Fact]
    public void StormWearsTheShelterDownAndARepairMendsIt()
    {
        RunIsolated(nameof(WeatherTheStorm));
    }

    void WeatherTheStorm()
    {
        // Days 1 and 2 are calm in the weather table: no storm is due.
        PlayTheTutorial();
        Assert.Equal(0f, Private<float>(ChallengeStateMachine.Instance(), "nextWeatherTime"));
        EndTheDay();
        Assert.Equal(0f, Private<float>(ChallengeStateMachine.Instance(), "nextWeatherTime"));
        EndTheDay();

        // Day 3's row: a calm of 120 to 240 s, then a storm of 30 to 60 s (after the 4 s it builds
        // up) taking 1% of each building's HP a second.
        Assert.InRange(Private<float>(ChallengeStateMachine.Instance(), "nextWeatherTime"), 120f, 240f);
        Building shelter = Find("Shelter");
        Building forest = Find("A_Forest_EntryPoint_10x10");
        Assert.Equal(3, Island().GetChallengeProgressData().GetCurrentDay());
        Assert.Equal(100f, shelter.GetHP());
        RunUntil(() => ChallengeStateMachine.Instance().IsStormActive(), 30 * 241);
        Assert.Equal("storm", WeatherManager.Instance.GetCurrentConfigName());
        Host.Run(30 * 10);
        Assert.InRange(shelter.GetHP(), 89f, 91f);
        RunUntil(() => !ChallengeStateMachine.Instance().IsStormActive(), 30 * 61);
        float hp = shelter.GetHP();
        Assert.InRange(hp, 35f, 71f);
        Assert.Equal(hp, Find("CampFire").GetHP());
        Assert.True(forest.IsInvicible());
        Assert.Null(Private<HealthBar>(forest, "m_HealthBar"));

        // The bar over the shelter shows what is left, with a warning once half is gone.
        HealthBar bar = Private<HealthBar>(shelter, "m_HealthBar");
        Assert.True(Private<SyraDex.SVGEntity>(bar, "m_Root").IsVisible());
        Assert.Equal(hp <= 50f, Private<SyraDex.SVGImage>(bar, "m_Icon").IsVisible());

        // Repair: confirm, one free person works for the missing share at Repair%PerSecond (1%).
        Tap(shelter.transform.position);
        Host.Run(3);
        Assert.Same(shelter, Selected());
        Assert.Contains("REPAIR", Context());
        PressContext("REPAIR");
        GenericPopup popup = Popups().Last().GetComponent<GenericPopup>();
        Assert.Equal("1 Machete", popup.rewardGroup.GetComponentInChildren<RewardItem>().label.text);
        ClickPopup("Yes");
        GameTask repair = Private<GameTask>(shelter, "m_RepairTask");
        Assert.Equal((int)((1f - hp / 100f) / 0.01f), repair.GetTotalTime());
        // HP rises from where the storm left it, never from zero.
        Host.Run(3);
        Assert.InRange(shelter.GetHP(), hp, hp + 2f);
        Person repairer = repair.GetPeople().Single();
        float skill = repairer.GetSkillLevel("Building");

        RunUntil(() => shelter.HasHarvestAction(), 30 * 90);
        Collect(shelter);
        Assert.Equal(100f, shelter.GetHP());
        Assert.False(shelter.HasHarvestAction());
        Assert.Equal(skill + 1, repairer.GetSkillLevel("Building"));
        Assert.False(repairer.IsAllocated());
        Tap(shelter.transform.position);
        Host.Run(3);
        Assert.DoesNotContain("REPAIR", Context());

        // A storm still blowing at the day's end is over when the next day starts calm.
        RunUntil(() => ChallengeStateMachine.Instance().IsStormActive(), 30 * 241);
        EndTheDay();
        Assert.False(ChallengeStateMachine.Instance().IsStormActive());
        Assert.Equal("calm", WeatherManager.Instance.GetCurrentConfigName());
    }
}
