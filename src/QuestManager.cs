/*
 * Fills the current challenge's active quest list, which is edited in place inside the profile.
 * Eligible quests are not active or completed, fall within their day range, and have any
 * prerequisite completed. SetActiveQuests replaces the list with a random pick of up to
 * m_MaxQuests. RemoveQuest drops one quest and starts a cooldown, after which Process, called from
 * outside, tops up the free slots.
 */
using System.Collections.Generic;
using UnityEngine;
using Jet;

public class QuestManager : MonoBehaviour {

    private bool m_QuestCooldownActive;
    private float m_QuestCooldownTime;

    private static QuestManager instance;

    public static QuestManager Instance()
    {
        return instance;
    }

    private void Awake()
    {
        instance = this;
    }

    public void Process()
    {
        if (m_QuestCooldownActive)
        {
            // Counts only while a cooldown is active; UpdateActiveQuests ends it.
            m_QuestCooldownTime += Time.deltaTime;
            if (m_QuestCooldownTime >= GameSettingsDatabase.Instance().m_QuestCooldown)
            {
                UpdateActiveQuests();
            }
        }
    }

    public void SetActiveQuests()
    {
        ChallengeProgressData profile = PlayerProfile.Instance().GetCurrentChallengeData();
        int day = profile.GetCurrentDay();
        List<string> activeQuests = profile.GetActiveQuests();
        List<QuestData> quests = QuestDatabase.Instance().GetQuests();
        ScenarioData scen = ScenarioDatabase.Instance().GetScenario(PlayerProfile.Instance().Season, day);
        // Cleared before candidates are gathered, so previously active quests can be picked again.
        activeQuests.Clear();

        List<string> potentialQuests = GetPotentialQuests();
        // For example, 7 candidates with a maximum of 4 adds 4 random ones; 2 candidates adds
        // both.
        int max = Mathf.Min(potentialQuests.Count, scen.m_MaxQuests);
        MathUtils.ShuffleList(potentialQuests);
        for (int i = 0; i < max; i++)
        {
            activeQuests.Add(potentialQuests[i]);
        }

        m_QuestCooldownTime = 0.0f;
        m_QuestCooldownActive = false;
    }

    public void UpdateActiveQuests()
    {
        ChallengeProgressData profile = PlayerProfile.Instance().GetCurrentChallengeData();
        int day = profile.GetCurrentDay();
        List<string> activeQuests = profile.GetActiveQuests();
        List<string> potentialQuests = GetPotentialQuests();
        List<QuestData> quests = QuestDatabase.Instance().GetQuests();
        ScenarioData scen = ScenarioDatabase.Instance().GetScenario(PlayerProfile.Instance().Season, day);

        MathUtils.ShuffleList(potentialQuests);
        // For example, a maximum of 4 with 3 active and 5 candidates adds 1. If active quests
        // exceed the maximum, Max clamps the count to 0.
        int max = Mathf.Min(Mathf.Max(0, scen.m_MaxQuests - activeQuests.Count), potentialQuests.Count);
        if (max <= potentialQuests.Count)
        {
            for (int i = 0; i < max; i++)
            {
                activeQuests.Add(potentialQuests[i]);
            }
        }

        m_QuestCooldownTime = 0.0f;
        m_QuestCooldownActive = false;
    }

    private List<string> GetPotentialQuests()
    {
        ChallengeProgressData profile = PlayerProfile.Instance().GetCurrentChallengeData();
        List<string> potentialQuests = new List<string>();
        List<string> activeQuests = profile.GetActiveQuests();
        int day = profile.GetCurrentDay();

        List<QuestData> quests = QuestDatabase.Instance().GetQuests();
        ScenarioData scen = ScenarioDatabase.Instance().GetScenario(PlayerProfile.Instance().Season, day);

        for (int i = 0; i < quests.Count; i++)
        {
            QuestData data = quests[i];
            if (activeQuests.Contains(data.m_ID))
            {
                continue;
            }
            if (profile.GetQuestCompleted(data.m_ID))
            {
                continue;
            }
            // The day range includes both ends.
            if (day < data.m_DayMin || day > data.m_DayMax)
            {
                continue;
            }
            if (!string.IsNullOrEmpty(data.m_PrerequisiteTask))
            {
                if (!profile.GetQuestCompleted(data.m_PrerequisiteTask))
                {
                    continue;
                }
            }

            potentialQuests.Add(data.m_ID);
        }

        return potentialQuests;
    }

    public void RemoveQuest(string ID)
    {
        List<string> activeQuests = PlayerProfile.Instance().GetCurrentChallengeData().GetActiveQuests();

        if (activeQuests.Contains(ID))
        {
            activeQuests.Remove(ID);
            // The cooldown starts only if the ID was active. Further removals during a cooldown do
            // not reset its time.
            m_QuestCooldownActive = true;
        }
    }
}
