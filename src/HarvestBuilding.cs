/*
 * Runs a harvest building with a limited number of uses. ExtractDBProperties loads its task ids
 * from HarvestDatabase. While it is idle, enabled and free, it shows one button for the latest
 * task unlocked by the current challenge day, and pressing that button opens the assignment menu.
 * Each completed task counts a use and credits the resource and skills; at m_MaxUses the building
 * switches itself off and resets the count. The enabled flag and use count persist through JSON,
 * and Update refreshes effects and shadows once per change.
 */
using System.Collections.Generic;
using SyraDex;
using Newtonsoft.Json.Linq;

public class HarvestBuilding : TaskBuilding
{
    protected bool m_HarvestEnabled;

    /// <summary>
    /// Number of completions since the building was last emptied. It returns to 0 when it reaches
    /// m_MaxUses.
    /// </summary>
    protected int m_CurrentUsage;

    private bool m_StateChange;

    protected override bool IsActive
    {
        get { return m_HarvestEnabled; }
    }

    public bool HarvestEnabled
    {
        get { return m_HarvestEnabled; }
        set
        {
            m_HarvestEnabled = value;
            // Marks the change so the next Update shows or hides the effects and regenerates
            // shadows.
            m_StateChange = true;
        }
    }

    public override void Update()
    {
        base.Update();

        if (m_StateChange && m_RenderAsset)
        {
            ActiveEffect[] faders = m_RenderAsset.GetComponentsInChildren<ActiveEffect>();
            for (int i = 0; i < faders.Length; ++i)
            {
                faders[i].Show(m_HarvestEnabled);
            }

            if (ShadowCamera.Instance() != null)
            {
                ShadowCamera.Instance().GenerateShadows();
            }

            m_StateChange = false;
        }
    }

    protected override void Serialize(ref JObject data)
    {
        data["m_HarvestEnabled"] = m_HarvestEnabled;
        data["m_CurrentUsage"] = m_CurrentUsage;
    }

    public override void DeSerialize(JToken data)
    {
        JToken harvestToken = GetProperty(data, "m_HarvestEnabled");
        JToken currUsageToken = GetProperty(data, "m_CurrentUsage");

        if (harvestToken != null)
        {
            m_HarvestEnabled = (bool)harvestToken;
        }

        if (currUsageToken != null)
        {
            m_CurrentUsage = (int)currUsageToken;
        }

        // Routed through the setter so the loaded flag reaches the effects on the next Update.
        HarvestEnabled = m_HarvestEnabled;

        base.DeSerialize(data);
    }

    protected override void PopulateContextButtonsData(List<HUDContextButtonData> data)
    {
        if (m_BuildState == BuildState.eBuildState_Idle && m_HarvestEnabled && m_SpecialTask == null)
        {
            HarvestTask harvestTask = GetTaskData();
            // The button id is the task's m_ID, which OnContextButtonPressed matches against
            // m_BuildingTasks.
            if (harvestTask != null && data != null)
                data.Add(new HUDContextButtonData(ResourceDatabase.Instance().GetIconPath(harvestTask.m_ObjectCreated), harvestTask.GetLocalisedName(), harvestTask.m_ID));
        }
        base.PopulateContextButtonsData(data);
    }

    private HarvestTask GetTaskData()
    {
        SceneControllerChallengeIsland challengeScene = SceneManager.Instance().GetCurrentSceneController() as SceneControllerChallengeIsland;

        HarvestTask harvestTask = null;
        if (m_BuildingTasks.Count > 0)
        {
            // The loop keeps overwriting the result, so it returns the last unlocked task in list
            // order. With unlock days 1, 4 and 2 on day 3, it returns the day-2 task; with none
            // unlocked it returns null.
            for (int i = 0; i < m_BuildingTasks.Count; i++)
            {
                if (HarvestDatabase.Instance().GetEntry(m_BuildingTasks[i]).m_UnlocksAtDay <= challengeScene.GetChallengeProgressData().GetCurrentDay())
                {
                    harvestTask = HarvestDatabase.Instance().GetEntry(m_BuildingTasks[i]);
                }
            }

            return harvestTask;
        }

        return null;
    }

    protected override void ExtractDBProperties()
    {
        // Cleared first, so extracting again does not duplicate ids.
        m_BuildingTasks.Clear();
        List<HarvestTask> tasks = HarvestDatabase.Instance().GetTasks(m_DatabaseID);
        for (int i = 0; i < tasks.Count; ++i)
        {
            m_BuildingTasks.Add(tasks[i].m_ID);
        }
    }

    #region Building functions

    public override void OnContextButtonPressed(string id)
    {
        // Any id in m_BuildingTasks opens the assignment menu for that task; other ids fall
        // through to the checks below.
        for (int i = 0; i < m_BuildingTasks.Count; ++i)
        {
            if (m_BuildingTasks[i] == id)
            {
                m_SelectedBuildingTask = HarvestDatabase.Instance().GetEntry(id);

                if (m_SelectedBuildingTask != null)
                {
                    TaskAssignMenu.Instance().AssignHarvestTask(HarvestConfirmCallback, HarvestCancelCallback, m_SelectedBuildingTask);

                }
            }
        }

        if (id == "SPDUPSPECIAL")
        {
            TutorialStateMachine.Instance().TriggerTutorial("speedup", () =>
            {
                if (m_SpecialTask != null)
                {
                    HarvestTask data = HarvestDatabase.Instance().GetEntry(m_SpecialTask.m_TaskID);
                    if (data != null)
                    {
                        string localisedName = DictionaryManager.GetPhraseFromDefultDictionary(data.m_ObjectCreated);
                        AcceleratePopup.Instance().SpeedUpPopup(localisedName,
                            DictionaryManager.GetPhraseFromDefultDictionary("Gathering") + " <sprite name=Gathering>", m_SpecialTask.SpeedUp, m_SpecialTask);
                    }
                }
            });
        }

        base.OnContextButtonPressed(id);
    }

    protected override void CompleteTask(GameTask task)
    {
        HarvestTask data = HarvestDatabase.Instance().GetEntry(task.m_TaskID);

        // Example with m_MaxUses of 3: the first two completions leave the count at 1 and 2, and
        // the third reaches 3, which disables harvesting, resets the count to 0 and triggers the
        // harvestempty tutorial. The third task's reward is still paid below.
        ++m_CurrentUsage;
        if (m_CurrentUsage >= GetEconomyData().m_MaxUses)
        {
            HarvestEnabled = false;
            m_CurrentUsage = 0;

            TutorialStateMachine.Instance().TriggerTutorial("harvestempty");
        }

        if (task != null)
        {
            FloatAwayResource.CreateFloatAwayResource(data.m_ObjectCreated, data.m_CreatedAmount, transform.position);
            SaveDataDirty();

            // harvest_complete carries the task id, while Task_Finished carries the building.
            EventManager.Instance().TriggerEvent("harvest_complete", task.m_TaskID);

            EventManager.Instance().TriggerEvent("Task_Finished", this);

            // Gain skills
            List<Person> skilled = task.GetPeople();
            for (int view = 0; view < skilled.Count; ++view)
            {
                // If m_SkillEarned holds a fraction, the cast drops it.
                skilled[view].AddToSkillLevel(data.m_Skill, (int)data.m_SkillEarned);
            }

            PlayerProfile.Instance().AddResource(data.m_ObjectCreated, data.m_CreatedAmount);
        }
    }

    #endregion
}
