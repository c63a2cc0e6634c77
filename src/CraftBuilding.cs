/*
 * Lets a building craft items. Selecting it while idle, undamaged and with no running task opens
 * the craft menu. Choosing a recipe from CraftingDatabase opens the assignment menu, whose confirm
 * starts a timed task through TaskBuilding.HarvestConfirmCallback. When the base Harvest finds
 * that task finished, it calls CompleteTask, which shows floating resources, raises each worker's
 * skill and adds the crafted amount to the player profile.
 */
using System.Collections.Generic;
using SyraDex;
using UnityEngine.Events;

public class CraftBuilding : TaskBuilding
{
    protected override void ShowWhenSelected()
    {
        AudioManager.Instance().PlaySFX("GUI_EditSelectBuilding");

        if (m_BuildState == BuildState.eBuildState_Idle && !IsDamaged() && m_SpecialTask == null)
        {
            MenuSystem.Instance().StartMenu("CraftMenu");
        }
    }

    protected override void CancelSelected()
    {
        AudioManager.Instance().PlaySFX("GUI_Deselect");

        if (MenuSystem.Instance().GetCurrentMenuName() == "CraftMenu")
        {
            MenuSystem.Instance().Back();
        }
    }

    public override void OnContextButtonPressed(string id)
    {

        if (MenuSystem.Instance().GetCurrentMenuName() == "CraftMenu")
        {
            MenuSystem.Instance().Back();
        }

        if (id == "SPDUPSPECIAL")
        {
            // The speed-up popup is built inside the tutorial callback and checks m_SpecialTask
            // again when the callback runs. It names the crafted object rather than the building.
            TutorialStateMachine.Instance().TriggerTutorial("speedup", () =>
            {
                if (m_SpecialTask != null)
                {
                    TaskData data = CraftingDatabase.Instance().GetEntry(m_SpecialTask.m_TaskID);
                    if (data != null)
                    {
                        string localisedName = DictionaryManager.GetPhraseFromDefultDictionary(data.m_ObjectCreated);
                        AcceleratePopup.Instance().SpeedUpPopup(localisedName,
                                            DictionaryManager.GetPhraseFromDefultDictionary("Crafting") + " <sprite name=Crafting>", m_SpecialTask.SpeedUp, m_SpecialTask);
                    }

                }

            });
        }

        base.OnContextButtonPressed(id);
    }

    public override void AssignTask(string id)
    {
        // An id with no recipe leaves m_SelectedBuildingTask null, and the assignment menu is then
        // skipped.
        m_SelectedBuildingTask = CraftingDatabase.Instance().GetEntry(id);

        if (m_SelectedBuildingTask != null)
        {
            TaskAssignMenu.Instance().AssignCraftTask(HarvestConfirmCallback, HarvestCancelCallback, m_SelectedBuildingTask);
        }

        // Raised whether or not the lookup succeeded. HarvestConfirmCallback raises Task_Started
        // again when the player confirms.
        EventManager.Instance().TriggerEvent("Task_Started", this);
    }

    protected override void CompleteTask(GameTask task)
    {
        TaskData data = CraftingDatabase.Instance().GetEntry(task.m_TaskID);

        if (task != null)
        {
            FloatAwayResource.CreateFloatAwayResource(data.m_ObjectCreated, data.m_CreatedAmount, transform.position);
            SaveDataDirty();

            // Gain skills
            List<Person> skilled = task.GetPeople();
            for (int view = 0; view < skilled.Count; ++view)
            {
                // If m_SkillEarned holds a fraction, the cast drops it, so 2.7 adds 2 to each
                // worker.
                skilled[view].AddToSkillLevel(data.m_Skill, (int)data.m_SkillEarned);
            }

            EventManager.Instance().TriggerEvent("Task_Finished", this);

            // The resource is credited after the Task_Finished listeners have run.
            PlayerProfile.Instance().AddResource(data.m_ObjectCreated, data.m_CreatedAmount);
        }
    }


}
