/*
 * Runs a one-shot gather spot. Setting GatherEnabled makes it active, shows a Gather button while
 * it is idle with no task, and lights its effects on the next Update. Pressing Gather opens the
 * assignment menu, and confirming starts a timed task in TaskBuilding. When that task is
 * harvested, CompleteTask switches gathering off, picks one resource from GatherableDatabase,
 * queues a reward popup and credits one unit. The enabled flag is saved and restored with the
 * building's JSON data.
 */
using System;
using System.Collections.Generic;
using SyraDex;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Events;

public class GatherBuilding : TaskBuilding
{
    protected bool m_GatherEnabled;

    /// <summary>
    /// Set by the GatherEnabled setter and cleared in Update once effects and shadows are
    /// refreshed, so that work happens once per change rather than every frame.
    /// </summary>
    private bool m_StateChange;

    protected override bool IsActive
    {
        get { return m_GatherEnabled; }
    }

    public GatherBuilding()
    {
    }

    public bool GatherEnabled
    {
        get { return m_GatherEnabled; }
        set
        {
            m_GatherEnabled = value;
            m_StateChange = true;
        }
    }

    protected override void ExtractDBProperties()
    {
        // Instead of reading database fields, raises register_gatherable with this building as the
        // argument.
        EventManager.Instance().TriggerEvent("register_gatherable", this);
    }

    public override void Update()
    {
        base.Update();

        if (m_StateChange && m_RenderAsset)
        {
            ActiveEffect[] faders = m_RenderAsset.GetComponentsInChildren<ActiveEffect>();
            for (int i = 0; i < faders.Length; ++i)
            {
                faders[i].Show(m_GatherEnabled);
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
        data["m_GatherEnabled"] = m_GatherEnabled;
    }

    public override void DeSerialize(JToken data)
    {
        JToken gatherToken = GetProperty(data, "m_GatherEnabled");

        if (gatherToken != null)
        {
            // A missing key keeps the current value instead of resetting it.
            m_GatherEnabled = (bool)gatherToken;
        }

        // Going through the setter sets m_StateChange, so the loaded state reaches the effects on
        // the next Update.
        GatherEnabled = m_GatherEnabled;

        base.DeSerialize(data);
    }

    protected override void PopulateContextButtonsData(List<HUDContextButtonData> data)
    {
        if (m_BuildState == BuildState.eBuildState_Idle && m_SpecialTask == null && m_GatherEnabled)
        {
            // Added before the base buttons, so Gather comes ahead of speed-up and cancel in the
            // list.
            data.Add(new HUDContextButtonData("Items/Gather", SyraDex.DictionaryManager.GetPhraseFromDefultDictionary("Gathering"), "GATHER"));
        }

        base.PopulateContextButtonsData(data);
    }

    public override void OnContextButtonPressed(string id)
    {
        if (id == "GATHER")
        {
            // Uses the economy entry for the building's current level.
            EconomyLevelData levelData = EconomyDatabase.Instance().GetEntry(m_DatabaseID, m_Level);
            TaskAssignMenu.Instance().AssignGatherTask(HarvestConfirmCallback, HarvestCancelCallback, levelData, m_DatabaseID);
        }
        else if (id == "SPDUPSPECIAL")
        {
            TutorialStateMachine.Instance().TriggerTutorial("speedup", () =>
            {
                if (m_SpecialTask != null)
                {
                    AcceleratePopup.Instance().SpeedUpPopup(GetLocalisedName(),
                        DictionaryManager.GetPhraseFromDefultDictionary("Gathering") + " <sprite name=Gathering>", m_SpecialTask.SpeedUp, m_SpecialTask);
                }
            });
        }

        // The base handler runs for every id, including GATHER and SPDUPSPECIAL.
        base.OnContextButtonPressed(id);
    }

    protected override void CompleteTask(GameTask task)
    {
        SaveDataDirty();
        // The spot goes inactive on every completion and waits until something sets GatherEnabled
        // again.
        GatherEnabled = false;
        EventManager.Instance().TriggerEvent("gatherable_cleared", this);

        List<GatherableEntry> gatherables = GatherableDatabase.Instance().GetEntriesForBuilding(m_DatabaseID);

        if (gatherables.Count > 0)
        {
            // check if there's an entry thats supplied when no items present
            GatherableEntry item = null;

            // An entry with an m_NotOwnedBias of exactly 100 is chosen when the player holds none
            // of its resource. Otherwise Random.Range(0, 3) with three entries picks index 0, 1 or
            // 2, since the int overload excludes the upper bound, and the special entry can also
            // come up that way.
            GatherableEntry special = gatherables.Find(x => x.m_NotOwnedBias == 100);
            if (special != null && PlayerProfile.Instance().GetResource(special.m_Resource) <= 0)
            {
                item = special;
            }
            else
            {
                int index = UnityEngine.Random.Range(0, gatherables.Count);
                item = gatherables[index];
            }

            EventManager.Instance().TriggerEvent("Task_Finished", this);

            MenuLayerGenericPopup.PopupData popupData = new MenuLayerGenericPopup.PopupData();
            popupData.m_Title = SyraDex.DictionaryManager.GetPhraseFromDefultDictionary("GatherablePopupTitle");
            popupData.m_Message = string.Format(SyraDex.DictionaryManager.GetPhraseFromDefultDictionary("GatherablePopupMsg"), SyraDex.DictionaryManager.GetPhraseFromDefultDictionary(item.m_Resource));
            // Popup count and credited amount are both one unit.
            popupData.AddItem(RewardType.Resource, item.m_Resource, 1);
            popupData.AddOption("OK", null, "SVG/PNG/Lozenge_Button.png");
            GenericPopup.QueueItemPopup(popupData);

            Analytics.Gathered(item.m_Resource, GetDatabaseID());

            PlayerProfile.Instance().AddResource(item.m_Resource, 1);
        }

        // Gain skills
        List<Person> skilled = task.GetPeople();
        // Skills are granted even when the building has no gatherable entries. Each worker gets a
        // flat 1 Gathering.
        for (int view = 0; view < skilled.Count; ++view)
        {
            skilled[view].AddToSkillLevel("Gathering", 1);
        }

        Debug.Log(m_DatabaseID + " gather complete");
    }

    #region Building functions
    protected override void ShowWhenSelected()
    {
        // Only triggers the gather tutorial; no menu is opened on selection.
        if (m_SpecialTask == null && m_GatherEnabled)
        {
            TutorialStateMachine.Instance().TriggerTutorial("gather");
        }
    }

    #endregion
}
