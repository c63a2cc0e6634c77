/*
 * Fills one quest row from the menu's cached quest list by index. On click it assigns that quest
 * to the selected task building once the quest tutorial step has run, and OnRemove hands it back
 * to the menu for removal.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
public class QuestMenuItem : ScrollMenuItem
{
  public Text label;
  public TextMeshProUGUI descLabel;

  private string questID = string.Empty;  
  
  public override void Refresh(int index)
  {
    base.Refresh(index);

    List<QuestData> currentQuests = QuestMenu.Instance().GetCurrentQuestData();
    // When the index is past the end of the list, the labels and questID keep their earlier
    // values.
    if (currentQuests != null && currentQuests.Count > index)
    {
      QuestData data = currentQuests[index];
      questID = data.m_ID;
      label.text = data.GetLocalisedTitle();
      descLabel.text = data.GetLocalisedDescription();
      icon.sprite = QuestDatabase.GetSprite(questID);
    }
  }

  public override void OnClick()
  {
    ItemScrollPanel panel = transform.parent.parent.GetComponentInParent<ItemScrollPanel>();
    if (panel)
    {
      panel.HoldLocation();
    }

    TutorialStateMachine.Instance().TriggerTutorial("quest", () =>
    {
      TaskBuilding building = Jet.Singleton<WorldObjectManager>.Instance().GetSelectedBuilding() as TaskBuilding;
      // Assignment needs a selected TaskBuilding and a quest ID set by an earlier Refresh.
      if (building != null && !string.IsNullOrEmpty(questID))
      {
        building.AssignTask(questID);
      }
    });
  }

  public void OnRemove()
  {
    QuestMenu.Instance().RemoveQuest(this, questID);
  }
}
