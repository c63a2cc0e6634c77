/*
 * Adds a Remove button to idle environment objects when the removal cheat is on or the current
 * challenge day has reached the level's m_RemovableAt day.
 */
using System.Collections.Generic;
using SyraDex;

public class EnvironmentBuilding : Building
{
    protected override void PopulateContextButtonsData(List<HUDContextButtonData> data)
    {
        base.PopulateContextButtonsData(data);

        if (m_BuildState == BuildState.eBuildState_Idle)
        {
            EconomyLevelData econData = GetEconomyData();
            ChallengeProgressData challengeData = PlayerProfile.Instance().GetCurrentChallengeData();
            // With no challenge data the day counts as 1. An m_RemovableAt of -1 blocks removal; a
            // value of 3 allows it from day 3 onward.
            int currDay = challengeData != null ? challengeData.GetCurrentDay() : 1;
            if (GameConfig.GameCheats.CAN_REMOVE_ANYTHING || (econData.m_RemovableAt > -1 && currDay >= econData.m_RemovableAt))
            {
                data.Add(new HUDContextButtonData("AssetManager/SVG/PNG/ContextButtonIcons/ContextIcon_Remove", "Remove", "R"));
            }
        }
    }
}
