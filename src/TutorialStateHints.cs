/*
 * Runs one-time gameplay hints as a tutorial state, tracking which hints have been shown in a bit
 * set. TriggerTutorial maps an event key to one hint and accepts it only once the rails tutorial
 * state is complete and that hint's bit is still clear. After it accepts, the machine switches to
 * this state and OnEnter shows the letterbox with ShowPopup as its callback. The popup's finish
 * callback then marks the bit, hides the letterbox, resets the machine and runs the caller's
 * stored action. Progress exposes the bits as an int for saving under the key "simple".
 */
using System;
using Jet;
using SyraDex;
using UnityEngine;
using UnityEngine.Events;

public class TutorialStateHints : TutorialStateBase
{
	/// <summary>
	/// Each hint is a single bit, so fourteen hints fit, and ALL (16383 = 2^14 - 1) sets every one
	/// of them.
	/// </summary>
	[Flags]
	private enum HintState
	{
		None = 0,
		FOOD = 1,
		MORALE = 2,
		DAYS = 4,
		SHELTER = 8,
		SPEED_UP = 16,
		MISSING_RESOURCES = 32,
		GATHERING = 64,
		MOVEABLE_HARVEST_BUILDINGS = 128,
		END_OF_DAY = 256,
		LEAVING = 512,
		ROLLBACKS = 1024,
		END_OF_SEASON = 2048,
		SPINNER = 4096,
		SPINNER_FAIL = 8192,
		ALL = 16383
	}

	/// <summary>
	/// Bits of hints already completed; it is saved and restored through Progress.
	/// </summary>
	private HintState progress;

	/// <summary>
	/// The hint picked by the latest TriggerTutorial call that reached the key switch; ShowPopup
	/// and the finish callbacks all read it.
	/// </summary>
	private HintState hint;

	public override int Progress
	{
		get
		{
			return (int)progress;
		}
		// The stored int is reinterpreted as bits, so a saved 5 restores FOOD and DAYS as already
		// seen.
		set
		{
			progress = (HintState)value;
		}
	}

	public override string ProgressKey
	{
		get
		{
			return "simple";
		}
	}

	public override void OnAdd()
	{
		base.OnAdd();
		// Debug entries either mark every hint as seen or clear them all, which changes which
		// later triggers are accepted.
		Singleton<DebugMenu>.Instance().AddDebugMenuItem("CHEATS/HINTS", "FINISH ALL", delegate
		{
			progress = HintState.ALL;
		});
		Singleton<DebugMenu>.Instance().AddDebugMenuItem("CHEATS/HINTS", "CLEAR PROGRESS", delegate
		{
			progress = HintState.None;
		});
	}

	public override bool CanLeaveState(Type newState)
	{
		// While this state is current, ChangeState refuses every transition, so a hint stays on
		// screen until Complete resets the machine.
		return false;
	}

	public override bool TriggerTutorial(string key, UnityAction action = null, params object[] args)
	{
		// Every case below requires the rails state to report IsComplete, so no hint appears
		// before that tutorial has finished.
		TutorialStateRails tutorialStateRails = TutorialStateMachine.Instance().GetState(typeof(TutorialStateRails)) as TutorialStateRails;
		TutorialStateBase state = TutorialStateMachine.Instance().GetState();
		bool flag = false;
		// A current state that will not give way rejects the hint; because of CanLeaveState above,
		// this includes a hint that is already showing.
		if (state != null && !state.CanLeaveState(GetType()))
		{
			return false;
		}
		// Keys that match no case leave flag false, so the method returns false and the hint is
		// not shown.
		switch (key)
		{
		case "quest":
			hint = HintState.FOOD;
			flag = (tutorialStateRails.IsComplete && !HintIsComplete(hint));
			break;
		case "challenge":
			hint = HintState.MORALE;
			flag = (tutorialStateRails.IsComplete && !HintIsComplete(hint));
			break;
		case "dayselect":
			hint = HintState.DAYS;
			flag = (tutorialStateRails.IsComplete && !HintIsComplete(hint));
			break;
		case "build":
			hint = HintState.SHELTER;
			flag = (tutorialStateRails.IsComplete && !HintIsComplete(hint));
			break;
		case "speedup":
			hint = HintState.SPEED_UP;
			flag = (tutorialStateRails.IsComplete && !HintIsComplete(hint));
			break;
		case "missingresources":
			hint = HintState.MISSING_RESOURCES;
			flag = (tutorialStateRails.IsComplete && !HintIsComplete(hint));
			break;
		case "gather":
			hint = HintState.GATHERING;
			flag = (tutorialStateRails.IsComplete && !HintIsComplete(hint));
			break;
		case "harvestempty":
			hint = HintState.MOVEABLE_HARVEST_BUILDINGS;
			flag = (tutorialStateRails.IsComplete && !HintIsComplete(hint));
			break;
		case "endofday":
			hint = HintState.END_OF_DAY;
			flag = (tutorialStateRails.IsComplete && !HintIsComplete(hint));
			break;
		case "leaving":
			hint = HintState.LEAVING;
			flag = (tutorialStateRails.IsComplete && !HintIsComplete(hint));
			break;
		case "rollback":
			hint = HintState.ROLLBACKS;
			flag = (tutorialStateRails.IsComplete && !HintIsComplete(hint));
			break;
		case "endofseason":
			hint = HintState.END_OF_SEASON;
			flag = (tutorialStateRails.IsComplete && !HintIsComplete(hint));
			break;
		case "spinner":
			hint = HintState.SPINNER;
			flag = (tutorialStateRails.IsComplete && !HintIsComplete(hint));
			break;
		case "spinnerfail":
		{
			// args[0] must be the attempt's success bool; this hint is offered only after a failed
			// spinner, e.g. TriggerTutorial("spinnerfail", cb, false).
			bool success = (bool)args[0];
			hint = HintState.SPINNER_FAIL;
			flag = (tutorialStateRails.IsComplete && !success && !HintIsComplete(hint));
			break;
		}
		}
		if (flag)
		{
			// The action is kept for Complete to run after the hint closes; when this returns
			// false, the machine runs the action at once instead.
			completeAction = action;
			return true;
		}
		return false;
	}

	private void ShowPopup()
	{
		// Each hint gets its title and message phrases; the two spinner hints use their own finish
		// callbacks so that they also adjust the quest attempt panel.
		switch (hint)
		{
		case HintState.FOOD:
			TutorialStateMachine.Instance().ShowPopups(DictionaryManager.GetPhraseFromDefultDictionary("TUT_TasksTitle"), PopupsFinished, DictionaryManager.GetPhraseFromDefultDictionary("TUT_Tasks1_0"), DictionaryManager.GetPhraseFromDefultDictionary("TUT_Tasks1_1"));
			break;
		case HintState.MORALE:
			TutorialStateMachine.Instance().ShowPopups(DictionaryManager.GetPhraseFromDefultDictionary("TUT_MoraleTitle"), PopupsFinished, DictionaryManager.GetPhraseFromDefultDictionary("TUT_Morale1_0"));
			break;
		case HintState.DAYS:
			TutorialStateMachine.Instance().ShowPopups(DictionaryManager.GetPhraseFromDefultDictionary("TUT_DaysTitle"), PopupsFinished, DictionaryManager.GetPhraseFromDefultDictionary("TUT_Days1_0"));
			break;
		case HintState.SHELTER:
			TutorialStateMachine.Instance().ShowPopups(DictionaryManager.GetPhraseFromDefultDictionary("TUT_ShelterTitle"), PopupsFinished, DictionaryManager.GetPhraseFromDefultDictionary("TUT_Shelter1_0"));
			break;
		case HintState.SPEED_UP:
			TutorialStateMachine.Instance().ShowPopups(DictionaryManager.GetPhraseFromDefultDictionary("TUT_SpeedUpTitle"), PopupsFinished, DictionaryManager.GetPhraseFromDefultDictionary("TUT_SpeedUp1_0"));
			break;
		case HintState.MISSING_RESOURCES:
			TutorialStateMachine.Instance().ShowPopups(DictionaryManager.GetPhraseFromDefultDictionary("TUT_MissResourceTitle"), PopupsFinished, DictionaryManager.GetPhraseFromDefultDictionary("TUT_MissResource1_0"));
			break;
		case HintState.GATHERING:
			TutorialStateMachine.Instance().ShowPopups(DictionaryManager.GetPhraseFromDefultDictionary("TUT_GatherTitle"), PopupsFinished, DictionaryManager.GetPhraseFromDefultDictionary("TUT_Gather1_0"));
			break;
		case HintState.MOVEABLE_HARVEST_BUILDINGS:
			TutorialStateMachine.Instance().ShowPopups(DictionaryManager.GetPhraseFromDefultDictionary("TUT_MoveHarvestTitle"), PopupsFinished, DictionaryManager.GetPhraseFromDefultDictionary("TUT_MoveHarvest1_0"));
			break;
		case HintState.END_OF_DAY:
			TutorialStateMachine.Instance().ShowPopups(DictionaryManager.GetPhraseFromDefultDictionary("TUT_EndDayTitle"), PopupsFinished, DictionaryManager.GetPhraseFromDefultDictionary("TUT_EndDay1_0"));
			break;
		case HintState.LEAVING:
			TutorialStateMachine.Instance().ShowPopups(DictionaryManager.GetPhraseFromDefultDictionary("TUT_LeaverTitle"), PopupsFinished, DictionaryManager.GetPhraseFromDefultDictionary("TUT_Leaver1_0"), DictionaryManager.GetPhraseFromDefultDictionary("TUT_Leaver1_1"));
			break;
		case HintState.ROLLBACKS:
			TutorialStateMachine.Instance().ShowPopups(DictionaryManager.GetPhraseFromDefultDictionary("TUT_RollBackTitle"), PopupsFinished, DictionaryManager.GetPhraseFromDefultDictionary("TUT_RollBack1_0"), DictionaryManager.GetPhraseFromDefultDictionary("TUT_RollBack1_1"));
			break;
		case HintState.END_OF_SEASON:
			// The season shown is one more than the stored value, so a profile Season of 2
			// displays 3.
			TutorialStateMachine.Instance().ShowPopups(DictionaryManager.GetPhraseFromDefultDictionary("TUT_EndSeasonTitle"), PopupsFinished, DictionaryManager.GetPhraseFromDefultDictionary("TUT_EndSeason1_0"), string.Format(DictionaryManager.GetPhraseFromDefultDictionary("TUT_EndSeason1_1"), PlayerProfile.Instance().Season + 1));
			break;
		case HintState.SPINNER:
			TutorialStateMachine.Instance().ShowPopups(DictionaryManager.GetPhraseFromDefultDictionary("TUT_SpinnerTitle"), SpinnerHintFinished, DictionaryManager.GetPhraseFromDefultDictionary("TUT_Spinner1_0"));
			break;
		case HintState.SPINNER_FAIL:
			TutorialStateMachine.Instance().ShowPopups(DictionaryManager.GetPhraseFromDefultDictionary("TUT_SpinnerFailTitle"), FailHintFinished, DictionaryManager.GetPhraseFromDefultDictionary("TUT_SpinnerFail1_0"), DictionaryManager.GetPhraseFromDefultDictionary("TUT_SpinnerFail1_1"));
			break;
		}
	}

	public override void OnEnter()
	{
		// ShowPopup is handed to the letterbox as its callback rather than being called directly.
		Letterbox.Instance().Show(ShowPopup);
	}

	private void PopupsFinished()
	{
		Complete(hint);
	}

	private void SpinnerHintFinished()
	{
		Complete(hint);
		// The hint is marked complete before the attempt is forced to succeed.
		QuestAttemptPanel.Instance().ForceSuccess();
	}

	private void FailHintFinished()
	{
		// The attempt is forced to succeed and its retry cost is set to 0 before Complete runs, so
		// the stored action already sees the updated panel.
		QuestAttemptPanel.Instance().ForceSuccess();
		QuestAttemptPanel.Instance().SetRetryCost(0);
		Complete(hint);
	}

	private bool HintIsComplete(HintState flag)
	{
		// A test for any shared bit: with progress 5, DAYS (4) counts as complete and SHELTER (8)
		// does not.
		return (progress & flag) != HintState.None;
	}

	private void Complete(HintState flag)
	{
		Letterbox.Instance().Hide();
		progress |= flag;
		// Reset must come before the action runs, because this state's CanLeaveState would
		// otherwise block any tutorial the action triggers.
		TutorialStateMachine.Instance().Reset();
		if (completeAction != null)
		{
			completeAction();
		}
	}
}
