/*
 * Runs a quest-giving building. Each Update compares the build state with the last one seen, and
 * on a change shows its ActiveEffect children only when the state is idle. Selecting the building
 * opens the quest menu once it is not being built and has no running task. Choosing a quest looks
 * it up in QuestDatabase and opens the assignment menu; on confirm, the chosen people and time go
 * to the quest attempt panel.
 */
using SyraDex;
using UnityEngine;

public class CampFire : TaskBuilding
{
    /// <summary>
    /// Starts at the Count value, so the first Update sees a change and sets the effects, unless
    /// GetBuildState itself returns Count.
    /// </summary>
    private BuildState lastState = BuildState.eBuildState_Count;

    public override void Update()
    {
        base.Update();

        BuildState currState = GetBuildState();
        if (currState != lastState)
        {
            if (m_RenderAsset)
            {
                ActiveEffect[] faders = m_RenderAsset.GetComponentsInChildren<ActiveEffect>();
                for (int i = 0; i < faders.Length; ++i)
                {
                    // Effects are on only in the idle state and hidden during every other build
                    // state.
                    faders[i].Show(currState == BuildState.eBuildState_Idle);
                }
            }

            lastState = currState;
        }
    }

    #region Building functions
    protected override void ShowWhenSelected()
    {
        if (IsNotBeingBuilt() && m_SpecialTask == null)
        {
            MenuSystem.Instance().StartMenu("QuestMenu");
        }
    }

    protected override void CancelSelected()
    {
        // Backs out only when the quest menu is on top, so deselecting does not close some other
        // menu.
        if (MenuSystem.Instance().GetCurrentMenuName() == "QuestMenu")
        {
            MenuSystem.Instance().Back();
        }
    }

    public override void OnContextButtonPressed(string id)
    {
        // The quest menu is closed before the base class handles the button.
        if (MenuSystem.Instance().GetCurrentMenuName() == "QuestMenu")
        {
            MenuSystem.Instance().Back();
        }

        base.OnContextButtonPressed(id);
    }

    public override void AssignTask(string id)
    {
        m_SelectedBuildingTask = QuestDatabase.Instance().GetEntry(id);

        if (m_SelectedBuildingTask != null)
        {
            TaskAssignMenu.Instance().AssignQuestTask(QuestConfirmCallback, QuestCancelCallback, m_SelectedBuildingTask);
        }
    }

    public void QuestConfirmCallback(System.Collections.Generic.List<Person> peopleSelected, int timeRequired)
    {
        if (m_SelectedBuildingTask != null)
        {
            QuestAttemptPanel.Instance().Setup((QuestData)m_SelectedBuildingTask, peopleSelected, timeRequired);
        }
    }

    public void QuestCancelCallback()
    {
    }

    #endregion

}
