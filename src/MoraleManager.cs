/*
 * Lowers morale once for each full depletion interval of challenge time since the last depletion.
 * The interval is the day length times the depletion rate, rounded up.
 */
using Jet;
using UnityEngine;

public class MoraleManager : MonoBehaviour
{
    public void Process()
    {
        ChallengeProgressData challengeProgress = PlayerProfile.Instance().GetCurrentChallengeData();
        int timeSinceLastMoraleDepleted = challengeProgress.GetSecondsElapsed() - challengeProgress.m_MoraleTimer;
        ScenarioData data = ScenarioDatabase.Instance().GetScenario(PlayerProfile.Instance().Season, challengeProgress.GetCurrentDay());
        int depleteTime = Mathf.CeilToInt(data.m_DayLengthSecs * GameSettingsDatabase.Instance().m_MoraleDepletionRate);
        if (timeSinceLastMoraleDepleted > 0 && timeSinceLastMoraleDepleted >= depleteTime)
        {
            // For example, a 600-second day at rate 0.25 gives 150; with 320 seconds elapsed,
            // morale drops twice. The timer then resets to now, so the remaining 20 seconds are
            // dropped.
            int depleteCount = timeSinceLastMoraleDepleted / depleteTime;
            for (int i = 0; i < depleteCount; i++)
            {
                Jet.Singleton<PeopleManager>.Instance().DepleteMorale();
            }

            challengeProgress.m_MoraleTimer = challengeProgress.GetSecondsElapsed();
        }
    }
}
