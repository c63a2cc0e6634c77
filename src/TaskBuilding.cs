/*
 * Base class for buildings that run one timed worker task, held in m_SpecialTask. A subclass puts
 * a TaskData in m_SelectedBuildingTask and calls HarvestConfirmCallback, directly or through
 * StartTask. That callback creates the GameTask, logs analytics, offers an end-of-day speed-up
 * when time is short, and marks the save dirty. While the task runs, idle buttons offer speed-up
 * and cancel and its workers report a task action and icon. Harvest then completes a finished task
 * through the subclass's CompleteTask and clears the slot.
 */
using System.Collections.Generic;
using SyraDex;

public class TaskBuilding : Building
{
    protected TaskData m_SelectedBuildingTask = null;

    /// <summary>
    /// Task ids for this building. HarvestBuilding fills the list from HarvestDatabase and matches
    /// button ids against it.
    /// </summary>
    protected List<string> m_BuildingTasks = new List<string>();

    protected override void PopulateContextButtonsData(List<HUDContextButtonData> data)
    {
        base.PopulateContextButtonsData(data);

        if (m_BuildState == BuildState.eBuildState_Idle)
        {
            // Speed-up and cancel appear only while the task is unfinished. Once it finishes,
            // Harvest completes it.
            if (m_SpecialTask != null && !m_SpecialTask.IsFinished())
            {
                data.Add(new HUDContextButtonData("AssetManager/SVG/PNG/ContextButtonIcons/HUDIconContext_SpeedUp_White", "SPEED_UP", "SPDUPSPECIAL"));
                data.Add(new HUDContextButtonData("AssetManager/SVG/PNG/ContextButtonIcons/HUDIconContext_Cancel", "Cancel", "CANCEL"));
            }

            if (GameConfig.GameCheats.CAN_REMOVE_ANYTHING)
            {
                data.Add(new HUDContextButtonData("AssetManager/SVG/PNG/ContextButtonIcons/ContextIcon_Remove", "Remove", "R"));
            }
        }
    }

    public override string GetCurrentActionName(Person person)
    {
        string action = base.GetCurrentActionName(person);

        // The task action is used only when the base class reports no action for that person.
        if (string.IsNullOrEmpty(action))
        {
            if (m_SpecialTask != null && m_SpecialTask.GetPeople().Contains(person))
            {
                return "Action_Task";
            }
        }

        return action;
    }


    public override string GetCurrentActionIcon(Person person)
    {
        string icon = base.GetCurrentActionIcon(person);

        if (string.IsNullOrEmpty(icon))
        {
            if (m_SpecialTask != null && m_SpecialTask.GetPeople().Contains(person))
            {
                return "HUDResourceIcon_Hammer.png";
            }
        }

        return icon;
    }

    public override bool Harvest()
    {
        bool harvested = base.Harvest();
        // Completion runs only when the base Harvest returned false, so a base harvest takes that
        // call and the task completes on a later one. CompleteTask runs before RemoveTask, so the
        // subclass can still read the task's id and people.
        if (!harvested && m_SpecialTask != null && m_SpecialTask.IsFinished())
        {
            AudioManager.Instance().PlaySFX("EOD_Star2");
            CompleteTask(m_SpecialTask);
            m_SpecialTask.RemoveTask();
            m_SpecialTask = null;
            return true;
        }

        return harvested;
    }

    protected virtual void CompleteTask(GameTask task)
    {
    }

    #region Building functions
    public virtual void AssignTask(string id)
    {
    }

    public virtual void StartTask(TaskData task, List<Person> people)
    {
        m_SelectedBuildingTask = task;

        float time = task.m_TimeSecs;
        // GetTimeBonus is read as a percentage. A 99 s task with a bonus of 15 gives 99 - 14.85 =
        // 84.15, which Ceil rounds up to 85 s.
        float reduceModifier = GameSettingsDatabase.Instance().GetTimeBonus(people.Count) * 0.01f;

        time -= time * reduceModifier;

        HarvestConfirmCallback(people, (int)UnityEngine.Mathf.Ceil((time)));
    }

    private string GetTaskType()
    {
        // Compares exact types, so a subclass of these three reports "none".
        if (GetType() == typeof(CraftBuilding))
        {
            return "craft";
        }
        else if (GetType() == typeof(GatherBuilding))
        {
            return "gather";
        }
        else if (GetType() == typeof(HarvestBuilding))
        {
            return "harvest";
        }

        return "none";
    }
    //Callbacks
    public void HarvestConfirmCallback(List<Person> peopleSelected, int timeRequired)
    {
        m_SpecialTask = new GameTask(this, peopleSelected, timeRequired);

        if (m_SelectedBuildingTask != null)
        {
            // With no selected task, m_TaskID keeps whatever the GameTask constructor gave it.
            m_SpecialTask.m_TaskID = m_SelectedBuildingTask.m_ID;
        }

        Analytics.StartTask(GetDatabaseID(), GetTaskType(), m_SpecialTask.m_TaskID);

        // When HasEnoughTime rejects the remaining time, an end-of-day speed-up offer is shown for
        // the new task.
        if (!HasEnoughTime(m_SpecialTask.GetTimeLeft()))
        {
            string type = "TODO";

            if (GetType() == typeof(CraftBuilding))
            {
                type = "Crafting";
            }
            else if (GetType() == typeof(GatherBuilding) || GetType() == typeof(HarvestBuilding))
            {
                type = "Gathering";
            }

            AcceleratePopup.Instance().EndofDaySpeedUp(DictionaryManager.GetPhraseFromDefultDictionary(type), m_SpecialTask.SpeedUp, m_SpecialTask);
        }

        EventManager.Instance().TriggerEvent("Task_Started", this);
        // Clears the current world selection after the task starts.
        Jet.Singleton<WorldObjectManager>.Instance().CancelCurrentSelection();
        SaveDataDirty();
    }

    public void HarvestCancelCallback()
    {
    }

    #endregion
}
