/*
 * Keeps gather and harvest buildings stocked. Gatherables arrive through the "register_gatherable"
 * event and are grouped by database ID, and each group gets its own GatherEffect. Process, called
 * from outside, checks two realtime timers. When an interval has passed, it reruns that top-up
 * once: gather groups are brought up to the day's spawn amount, and harvest groups to one enabled
 * building per ID. Debug menu items enable or disable every building of both kinds.
 */
using Jet;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class HarvestSpawner : MonoBehaviour
{
    /// <summary>
    /// Both are keyed by database ID, and each key in gatherables has a matching effect.
    /// </summary>
    private Dictionary<string, List<GatherBuilding>> gatherables = new Dictionary<string, List<GatherBuilding>>();
    private Dictionary<string, GatherEffect> gatherEffects = new Dictionary<string, GatherEffect>();

    public GatherEffectData effectSettings;

    /// <summary>
    /// Whole seconds since startup at the last refresh. Starting at 0 with both flags true makes
    /// the first Process refresh both groups.
    /// </summary>
    private int m_GatherSpawnTimer;
    private int m_HarvestSpawnTimer;
    private bool m_UpdateGatherBuildings = true;
    private bool m_UpdateHarvestBuildings = true;

    private void Awake()
    {
        EventManager.Instance().RegisterForEvent(RegisterGatherable, "register_gatherable");
        Jet.Singleton<Jet.DebugMenu>.Instance().AddDebugMenuItem("CHEATS/HARVEST", "Enable All", delegate { ActivateAll(true); });
        Jet.Singleton<Jet.DebugMenu>.Instance().AddDebugMenuItem("CHEATS/HARVEST", "Disable All", delegate { ActivateAll(false); });
    }

    private void OnDestroy()
    {
        EventManager.Instance().DeRegisterForEvent(RegisterGatherable, "register_gatherable");
    }

    private void RegisterGatherable(object data)
    {
        // The exact type check ignores subclasses of GatherBuilding.
        if (data.GetType() == typeof(GatherBuilding))
        {
            GatherBuilding gatherable = (GatherBuilding)data;
            string d_id = gatherable.GetDatabaseID();
            // The first building of an ID creates its group and effect; a building that is already
            // registered is not added again.
            if (!gatherables.ContainsKey(d_id))
            {
                gatherables.Add(d_id, new List<GatherBuilding>());
                GatherEffect ge = gameObject.AddComponent<GatherEffect>();
                ge.Init(effectSettings);
                gatherEffects.Add(d_id, ge);
            }
            if (!gatherables[d_id].Contains(gatherable))
            {
                gatherables[d_id].Add(gatherable);
                gatherEffects[d_id].AddGatherable(gatherable);
            }
        }
    }

    public void Process()
    {
        CheckHarvestSpawnTimers();
        UpdateGatherBuildings();
        UpdateHarvestBuildings();
    }

    private void ActivateAll(bool active)
    {
        List<Building> gatherBuildings = Jet.Singleton<WorldObjectManager>.Instance().GetBuildingsByType(typeof(GatherBuilding));
        for (int i = 0; i < gatherBuildings.Count; i++)
        {
            GatherBuilding building = (GatherBuilding)gatherBuildings[i];
            building.GatherEnabled = active;
        }
        gatherBuildings = Jet.Singleton<WorldObjectManager>.Instance().GetBuildingsByType(typeof(HarvestBuilding));
        for (int i = 0; i < gatherBuildings.Count; i++)
        {
            HarvestBuilding building = (HarvestBuilding)gatherBuildings[i];
            building.HarvestEnabled = active;
        }
    }

    private void CheckHarvestSpawnTimers()
    {
        // Truncated to whole seconds. For example, with a setting of 30 and a last refresh at 100,
        // the next refresh happens once the time reaches 131, since the difference must exceed the
        // setting.
        int gtcs = (int)Time.realtimeSinceStartup;
        float gatherDiff = (float)(gtcs - m_GatherSpawnTimer);
        if (gatherDiff > GameSettingsDatabase.Instance().m_GatherSpawnTimer)
        {
            m_GatherSpawnTimer = gtcs;
            m_UpdateGatherBuildings = true;
        }

        float harvestDiff = (float)(gtcs - m_HarvestSpawnTimer);
        if (harvestDiff > GameSettingsDatabase.Instance().m_HarvestSpawnTimer)
        {
            m_HarvestSpawnTimer = gtcs;
            m_UpdateHarvestBuildings = true;
        }
    }

    private void UpdateGatherBuildings()
    {
        if (m_UpdateGatherBuildings)
        {
            // Uses day 1 when there is no challenge data.
            int day = 1;
            if (PlayerProfile.Instance().GetCurrentChallengeData() != null)
            {
                day = PlayerProfile.Instance().GetCurrentChallengeData().GetCurrentDay();
            }

            foreach (var item in gatherables)
            {
                string databaseId = item.Key;
                List<GatherBuilding> buildings = gatherables[item.Key];
                List<GatherBuilding> enabled = new List<GatherBuilding>();
                List<GatherBuilding> disabled = new List<GatherBuilding>();

                for (int i = 0; i < buildings.Count; i++)
                {
                    GatherBuilding building = buildings[i];
                    List<GatherBuilding> toAdd = building.GatherEnabled ? enabled : disabled;
                    toAdd.Add(building);
                }

                // For example, required 3, enabled 1 and disabled 5 give 2: the disabled list is
                // shuffled and its first two are enabled. If enough are already enabled, nothing
                // changes, and buildings are never disabled here.
                int requiredSpawns = GameSettingsDatabase.Instance().GetGatherSpawnAmount(day);
                int neededSpawns = requiredSpawns - enabled.Count;
                neededSpawns = Mathf.Min(neededSpawns, disabled.Count);
                if (neededSpawns > 0)
                {
                    MathUtils.ShuffleList(disabled);

                    for (int i = 0; i < neededSpawns; i++)
                    {
                        disabled[i].GatherEnabled = true;
                    }
                }

            }

            m_UpdateGatherBuildings = false;
        }
    }

    private void UpdateHarvestBuildings()
    {
        if (m_UpdateHarvestBuildings)
        {
            // Harvest buildings are regrouped from WorldObjectManager on every refresh rather than
            // kept from registration.
            List<Building> allBuildings = Jet.Singleton<WorldObjectManager>.Instance().GetBuildingsByType(typeof(HarvestBuilding));
            Dictionary<string, List<Building>> buildingsByID = new Dictionary<string, List<Building>>();
            for (int i = 0; i < allBuildings.Count; i++)
            {
                string databaseId = allBuildings[i].GetDatabaseID();
                if (!buildingsByID.ContainsKey(databaseId))
                    buildingsByID.Add(databaseId, new List<Building>());

                buildingsByID[databaseId].Add(allBuildings[i]);
            }

            foreach (var item in buildingsByID)
            {
                string databaseId = item.Key;
                List<Building> buildings = buildingsByID[item.Key];
                List<HarvestBuilding> enabled = new List<HarvestBuilding>();
                List<HarvestBuilding> disabled = new List<HarvestBuilding>();

                for (int i = 0; i < buildings.Count; i++)
                {
                    HarvestBuilding building = (HarvestBuilding)buildings[i];
                    List<HarvestBuilding> toAdd = building.HarvestEnabled ? enabled : disabled;
                    // Buildings with m_MaxUses of 0 or less go into neither list, so they neither
                    // count as enabled nor get picked.
                    if (building.GetEconomyData().m_MaxUses > 0)
                    {
                        toAdd.Add(building);
                    }
                }

                int requiredSpawns = 1;
                int neededSpawns = Mathf.Min(requiredSpawns - enabled.Count, disabled.Count);
                if (neededSpawns > 0)
                {
                    MathUtils.ShuffleList(disabled);

                    for (int i = 0; i < neededSpawns; i++)
                    {
                        disabled[i].HarvestEnabled = true;
                    }
                }
            }

            m_UpdateHarvestBuildings = false;
        }
    }
}
