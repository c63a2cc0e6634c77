/*
 * One row of the quest list. Refresh fills it from QuestMenu's current quest data by index and
 * marks it completed from the challenge island's progress. OnClick routes the quest assignment
 * through the tutorial system.
 */
using System.Collections.Generic;

using Jet;
using SyraDex;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using TMPro;

using DG.Tweening;

public class ChallengeMenuItem : ScrollMenuItem
{
    public Text label;
    public TextMeshProUGUI descLabel;
    public GameObject completedIcon;

    public Text challengeLabel;

    string questID = string.Empty;
    bool completed = false;

	public override void Refresh(int index)
	{
        base.Refresh(index);

        List<QuestData> data = QuestMenu.Instance().GetCurrentQuestData();

        SceneControllerChallengeIsland challenge = SceneManager.Instance().GetCurrentSceneController() as SceneControllerChallengeIsland;

        if (challengeLabel)
        {
            challengeLabel.text = DictionaryManager.GetPhraseFromDefultDictionary("ChallengeLabel");
        }

        if (data != null && data.Count > index)
        {
            QuestData item = data[index];

            questID = item.m_ID;
            // completed stays false outside a challenge island scene or when there is no progress
            // data.
            completed = challenge != null && challenge.GetChallengeProgressData() != null ? challenge.GetChallengeProgressData().GetQuestCompleted(questID) : false;

            label.text = item.GetLocalisedTitle();
            descLabel.text = item.GetLocalisedDescription();
            icon.sprite = QuestDatabase.GetSprite(questID);

            completedIcon.SetActive(completed);
        }
	}

	public override void OnClick()
	{
		// The search starts two levels up. Holding the location keeps the scroll position when the
		// list is refreshed.
		ItemScrollPanel parent = transform.parent.parent.GetComponentInParent<ItemScrollPanel>();
		if (parent)
		{
			parent.HoldLocation();
		}

		// The callback uses questID and completed from the latest Refresh. It assigns the quest
		// only to a selected TaskBuilding and only when the quest is not yet done.
		TutorialStateMachine.Instance().TriggerTutorial("challenge", delegate
		{
			if (!completed)
			{
				TaskBuilding placeholder = Singleton<WorldObjectManager>.Instance().GetSelectedBuilding() as TaskBuilding;
				if (placeholder != null && !string.IsNullOrEmpty(questID))
				{
					placeholder.AssignTask(questID);
				}
			}
		});
	}
}
