/*
 * Shows one day the player can roll back to or replay, with its day label, cost, surviving
 * population and a star per completed scenario challenge. Clicking it runs the rollback tutorial
 * step and then asks the day summary to replay that day at the shown cost.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ResetOptionItem : ScrollMenuItem
{
  public Text titleLabel;
  public Text populationLabel;
  public List<Image> stars;
  public Color starLockedColor;
  public Color starUnlockedColor;
  public Text costLabel;

  private bool replay = false;
  private int cost = 1;

  public override void Refresh(int index)
  {
    base.Refresh(index);

    ChallengeProgressData data = PlayerProfile.Instance().GetChallengeData(index-1);
    ChallengeProgressData challenge = PlayerProfile.Instance().GetCurrentChallengeData();

    // Replay applies when this entry is on the current challenge's day; then the flat replay cost
    // replaces the per-index rollback cost.
    replay = challenge.GetCurrentDay() == data.GetCurrentDay();

    cost = replay ? GameSettingsDatabase.Instance().m_ReplayDayCost : GameSettingsDatabase.Instance().GetRollBackCost(index);

    titleLabel.text = string.Format(SyraDex.DictionaryManager.GetPhraseFromDefultDictionary(replay ? "ReplayLabel" : "DayLabel"), data.GetCurrentDay());
    costLabel.text = cost.ToString();
    populationLabel.text = string.Format("{0}/20", GetPopulationCount(data));

    ScenarioData scenarioData = ScenarioDatabase.Instance().GetScenario(PlayerProfile.Instance().Season, data.GetCurrentDay());
    if (scenarioData != null)
    {
      // Counts the day's scenario challenges that this entry marks complete, e.g. two of three
      // done colours stars[0] and stars[1].
      int unlocked = 0;
      for (int i = 0; i < scenarioData.m_Challenges.Count; ++i)
      {
        if (data.GetQuestCompleted(scenarioData.m_Challenges[i]))
        {
          ++unlocked;
        }
      }

      for (int i = 0; i < unlocked; ++i)
      {
        stars[i].color = starUnlockedColor;
      }
    }
  }

  private int GetPopulationCount(ChallengeProgressData data)
  {
    // Only people not flagged dead are counted toward the population label.
    List<PersonState> survivingPeople = data.m_StoredPeople.FindAll(delegate (PersonState x) { return !x.m_IsDead; });
    int count = survivingPeople.Count;
    return count;
  }

  public override void OnClick()
  {
    TutorialStateMachine.Instance().TriggerTutorial("rollback", () =>
    {
      HUD.Instance().ResetSummary();
      // index and cost are the values stored by the last Refresh.
      DaySummary.Instance().ReplayDay(index, cost);
    });
  }
}
