/*
 * Keeps the list of every spawned Building in the world, saves and loads that list as compressed
 * JSON, answers placement queries, and tracks the selected and dragged building. Saving and
 * loading run as coroutines started through Game. m_Coroutine holds the running one and IsBusy
 * reads it. The last step of each coroutine clears it, after which Update resets the m_IsLoading
 * and m_IsSaving flags. Loading first unloads every building, then spawns each stored entry
 * through LoadBuildingFromJSON and SpawnBuilding, which add it to m_AllBuildings. Update also
 * rebuilds the dragged building and the camp-fire list every frame from m_AllBuildings, except
 * while a load is running.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Object = UnityEngine.Object;
using Newtonsoft.Json.Linq;



public class WorldObjectManager : Jet.Singleton<WorldObjectManager>
{
    /// <summary>
    /// Result of CanPlaceBuilding. The checks run in the order flatness, bounds, occupancy, so the
    /// first failing check is the one reported. eUnknown is returned only for a null building.
    /// </summary>
    public enum CanPlaceBuildingResult
    {
        eCanPlace,
        eGroundNotFlat,
        eOutOfBounds,
        eOccupiedSpace,
        eUnknown,
    };

    /// <summary>
    /// Set when a load starts and cleared by Update once m_Coroutine is null. While it is set and
    /// the manager is busy, Update skips PollWorldState.
    /// </summary>
    private bool m_IsLoading;
    private bool m_IsSaving;
    /// <summary>
    /// When true, SaveCurrentLevelLayout and SaveStartingLevelLayout do nothing. Every load call
    /// sets it from its argument, so a later load with the default argument turns it off again.
    /// </summary>
    private bool m_ReadOnlyMode;
    /// <summary>
    /// Handle of the running save or load coroutine, and null when idle. It is cleared by the final
    /// step of WriteSaveToDisk or Deserialise, not by SaveWorldLayoutInternal.
    /// </summary>
    private Coroutine m_Coroutine;
    /// <summary>
    /// Recomputed on every PollWorldState as the first building in m_AllBuildings that reports
    /// being dragged.
    /// </summary>
    private Building m_DraggingBuilding;
    private Building m_SelectedBuilding;

    /// <summary>
    /// Every building spawned through SpawnBuilding. RemoveBuilding and Unload take them out, and
    /// Serialize, the placement checks and all the lookups read this list.
    /// </summary>
    private List<Building> m_AllBuildings = new List<Building>();
    /// <summary>
    /// Rebuilt from scratch on every PollWorldState. GetCampFires hands out this same list.
    /// </summary>
    private List<Building> m_CampFires = new List<Building>();

    /// <summary>
    /// Makes sure the WorldObjects folder under persistentDataPath exists, so later writes to the
    /// save paths have a directory to go into.
    /// </summary>
    private WorldObjectManager()
    {
        // If no save directory exists create one.
        if (!Directory.Exists(GetSaveLocation()))
        {
            Directory.CreateDirectory(GetSaveLocation());
        }
    }
    
    //-------------------------------------------------------------------------------------
    public bool IsBusy()
    {
        // Busy means a save or load coroutine handle is held. It goes back to null only when that
        // coroutine's last step runs.
        return m_Coroutine != null;
    }

    //-------------------------------------------------------------------------------------
    public bool IsSaving()
    {
        return m_IsSaving;
    }

    //-------------------------------------------------------------------------------------
    public bool IsLoading()
    {
        return m_IsLoading;
    }

    //-------------------------------------------------------------------------------------
    public bool LoadWorldLayout(string path, bool readonlymode = false)
    {
        // A load requested while busy is only logged. The load still proceeds and replaces
        // m_Coroutine.
        if(IsBusy())
        {
            Debug.LogError("SHOULD NEVER LOAD WHEN MID SAVE-LOAD");
        }

        m_IsLoading = true;
        m_ReadOnlyMode = readonlymode;

        // Returns false without starting anything when the file is missing, and the
        // LoadCurrent/LoadStarting methods use that to fall back to resources. m_IsLoading is
        // already set at that point, but Update clears it on the next frame because no coroutine
        // is held.
        if (File.Exists(path))
        {
            // The whole file is read synchronously here. Decoding and parsing happen later inside
            // the coroutine.
            StreamReader reader = new StreamReader(path);
            string data = reader.ReadToEnd();
            reader.Close();

            m_Coroutine = Game.Instance().StartExternalCoroutine(Deserialise(data));
            return true;
        }
        return false;
    }

    //-------------------------------------------------------------------------------------
    public bool LoadWorldLayoutFromResources(string resourcesPath, bool readonlyMode = false)
    {
        m_ReadOnlyMode = readonlyMode;	
		
      	// resourcesPath is relative to a Resources folder and has no extension, as Resources.Load
      	// expects.
      	TextAsset data = Resources.Load<TextAsset>(resourcesPath);
        m_IsLoading = true;
      	if(data != null)
      	{
			        m_Coroutine = Game.Instance().StartExternalCoroutine(Deserialise(data.text));
			        return true;
      	}
      	return false;
    }

    //-------------------------------------------------------------------------------------------------------
    public void SaveCurrentLevelLayout()
    {
        // Layouts loaded with read-only mode on are never written back.
        if (m_ReadOnlyMode)
        {
            return;
        }

        // If SaveWorldLayout refuses because a coroutine is running, this flag stays set until
        // Update sees the manager idle.
        m_IsSaving = true;
        SaveWorldLayout(GetSavePathForCurrentLevel());
    }

    //-------------------------------------------------------------------------------------------------------
    public void SaveStartingLevelLayout()
    {
        if (m_ReadOnlyMode)
        {
            return;
        }

        m_IsSaving = true;
        SaveWorldLayout(GetSavePathForCurrentLevel_Start());
    }

    //-------------------------------------------------------------------------------------
    public void LoadCurrentLevelLayout(string fallbackToResources = null)
    {
        // Tries the per-level save file first. The resources copy loads only if that file does not
        // exist and a non-empty fallback path is given. The fallback load is not read-only.
        bool worked = this.LoadWorldLayout(GetSavePathForCurrentLevel());
        if (!worked)
        {
            if (!string.IsNullOrEmpty(fallbackToResources))
            {
                this.LoadWorldLayoutFromResources(fallbackToResources);
            }
        }
    }

    //-------------------------------------------------------------------------------------
    public void LoadStartingLevelLayout(string fallbackToResources = null)
    {
        // Same fallback order as LoadCurrentLevelLayout, but for the _start snapshot of the level.
        bool worked = this.LoadWorldLayout(GetSavePathForCurrentLevel_Start());
        if (!worked)
        {
            if (!string.IsNullOrEmpty(fallbackToResources))
            {
                this.LoadWorldLayoutFromResources(fallbackToResources);
            }
        }
    }

    //-------------------------------------------------------------------------------------
    public bool HasStartingLevelLayout()
    {
        // Both existence checks use the profile's latest challenge index, so they refer to
        // whichever level that index names at call time.
        return File.Exists(GetSavePathForCurrentLevel_Start());
    }

    //-------------------------------------------------------------------------------------
    public bool HasInProgressChallengeData()
    {
        return File.Exists(GetSavePathForCurrentLevel());
    }

    //-------------------------------------------------------------------------------------
    public void SaveWorldLayout(string path)
    {
        // A save requested while a save or load is running is dropped with an error rather than
        // queued.
        if(IsBusy())
        {
            Debug.LogError("CANT SAVE WHEN MID SAVE-LOAD!");
            return;
        }

        m_IsSaving = true;
        m_Coroutine = Game.Instance().StartExternalCoroutine(SaveWorldLayoutInternal(path));
    }

    //-------------------------------------------------------------------------------------
    private IEnumerator SaveWorldLayoutInternal(string path)
    {
        // Builds the JSON over several frames, then hands the text to a second coroutine for
        // encoding and writing. Waiting on that coroutine keeps this one alive until the file is
        // closed.
        StringBuilder stringBuilder = new StringBuilder();
        // Yielding the nested IEnumerator makes Unity run Serialize to completion before this
        // coroutine continues.
        yield return Serialize(stringBuilder);

        string data = stringBuilder.ToString();
        yield return null;
        yield return Game.Instance().StartExternalCoroutine(WriteSaveToDisk(data, path));
    }
    //-------------------------------------------------------------------------------------
    private IEnumerator WriteSaveToDisk(string data, string path)
    {
        // The JSON is compressed with Jet.CompressedString before writing. Deserialise reverses it
        // with the matching Decode, so both sides must change together.
        data = Jet.CompressedString.Encode(data);
        yield return null;
        // StreamWriter replaces any existing file at path.
        StreamWriter file = new StreamWriter(path);
        file.Write(data);
        file.Flush();
        file.Close();
        yield return null;
        // Clearing the handle here is what ends IsBusy for a save. Update then resets m_IsSaving.
        m_Coroutine = null;
    }
    //-------------------------------------------------------------------------------------
    private IEnumerator Serialize(StringBuilder stringBuilder)
    {
        // Output has the shape {"Buildings":[b1,b2,...]}, where each entry is whatever
        // Building.Serialize returns.
        stringBuilder.Append("{");
        stringBuilder.Append("\"Buildings\":[");
        for (int i = 0; i < m_AllBuildings.Count; ++i)
        {
            bool written = false;
            if (m_AllBuildings[i].CanGoIntoSaveGame())
            {
                // Buildings that refuse to be saved add nothing, and no comma is written for them.
                stringBuilder.Append(m_AllBuildings[i].Serialize());
                written = true;
            }
            // Yields on i = 0, 100, 200 and so on, so 250 buildings add three extra frames.
            if (i % 100 == 0)
            {
                yield return null;
            }

            // A comma follows every written building, and the final one is trimmed below.
            if (written)
            {
                stringBuilder.Append(",");
            }
        }
        // Removes the comma after the last written building. With no written buildings the last
        // character is '[', so nothing is removed and the array comes out empty.
        if (stringBuilder[stringBuilder.Length - 1] == ',')
        {
            stringBuilder.Length -= 1;
        }
        stringBuilder.Append("]");

    
        stringBuilder.Append("}");
        yield return null;
    }
    
    //-------------------------------------------------------------------------------------
    private IEnumerator Deserialise(string data)
    {
        // Every existing building is removed before the new layout is read, so a failed parse
        // leaves the world empty.
        Unload();
        yield return null;
        // Input must be in the compressed form that WriteSaveToDisk produces. Text from resource
        // files goes through the same Decode.
        data = Jet.CompressedString.Decode(data);
        yield return null;

        // A parse error is logged and ends the load with m_Coroutine cleared.
        JObject json = null;
        try
        {
            json = JObject.Parse(data);
        }
        catch (Exception e)
        {
            Debug.LogError("Failed to parse world layout: " + e.Message);
        }
        if (json == null)
        {
            m_Coroutine = null;
            yield break;
        }
        yield return null;

        // A missing Buildings key loads nothing but still completes normally.
        JToken buildingToken = json["Buildings"];
        if (buildingToken != null)
        {
            JArray buildings = (JArray)buildingToken;
            for(int i = 0; i < buildings.Count; ++i)
            {
                JToken jBuilding = buildings[i];
                // Entries that fail to load are logged inside LoadBuildingFromJSON and skipped,
                // and the loop continues.
                this.LoadBuildingFromJSON(jBuilding);
                // Yields after entries 0, 10, 20 and so on, so 25 buildings add three extra
                // frames.
                if(i % 10 == 0)
                {
                    yield return null;
                }
            }
        }

        yield return null;
        // Clearing the handle ends IsBusy. Update will then reset m_IsLoading and resume
        // PollWorldState.
        m_Coroutine = null;
    }
    
    //-------------------------------------------------------------------------------------
    public Building LoadBuildingFromJSON(JToken data)
    {
        // Returns null, with a log entry, for null data or for any entry missing XPos, ZPos or
        // DatabaseID.
        if (data == null)
        {
            Jet.Debug.LogError("Attempt to load null building data");
            return null;
        }

        JToken posX = data["XPos"];
        JToken posZ = data["ZPos"];
        JToken dbID = data["DatabaseID"];

        if (posX == null || posZ == null || dbID == null)
        {
            Jet.Debug.LogError("Incomplete data to load building");
            return null;
        }

        // No saved height is read. For example, XPos 12 and ZPos 4 start from (12, ground height,
        // 4), and SpawnBuilding then snaps the point and samples the height again.
        Vector3 loadPos = new Vector3((float)posX, 0, (float)posZ);
        loadPos.y = WorldUtils.GetTerrainHeight(loadPos.x, loadPos.z);

        Building loadBuilding = SpawnBuilding(dbID.ToString(), loadPos);
        if (loadBuilding != null)
        {
            // DeSerialize runs after SpawnBuilding has registered the building and set its
            // database object and level 1.
            loadBuilding.DeSerialize(data);
        }
        return loadBuilding;
    }
    
    //-------------------------------------------------------------------------------------
    public string GetSavePathForCurrentLevel()
    {
        // Example: latest index 3 gives persistentDataPath + "/WorldObjects/" +
        // CHALLENGE_LAYOUT_SAVE_FILE_NAME + "3.wom".
        int layoutIndex = PlayerProfile.Instance().GetLatestChallengeDataIndex();
        return this.GetSaveLocation() + GameConfig.MainGameConfig.CHALLENGE_LAYOUT_SAVE_FILE_NAME + layoutIndex + ".wom";
    }
    
    //-------------------------------------------------------------------------------------
    public string GetSavePathForCurrentLevel_Start()
    {
        // The _start variant of the same name, for example ending in "3_start.wom" for index 3.
        int layoutIndex = PlayerProfile.Instance().GetLatestChallengeDataIndex();
        return this.GetSaveLocation() + GameConfig.MainGameConfig.CHALLENGE_LAYOUT_SAVE_FILE_NAME + layoutIndex + "_start.wom";
    }
    
    //-------------------------------------------------------------------------------------
    public string GetSaveLocation()
    {
        // Ends with a slash because callers append the file name directly.
        return Application.persistentDataPath + "/WorldObjects/";
    }
    
    //-------------------------------------------------------------------------------------
    public Building GetBuildingAtWorldPos(Vector3 pos)
    {
        return null;
    }
    
    //-------------------------------------------------------------------------------------
    public CanPlaceBuildingResult CanPlaceBuilding(Building building)
    {
        // A null building reports eUnknown rather than throwing.
        if (building == null)
        {
            return CanPlaceBuildingResult.eUnknown;
        }

        Vector3 pos = building.gameObject.transform.position;
        Vector2 gridSize = building.GetGridSize();
        // Buildings that can be placed anywhere skip the flatness and bounds checks but still get
        // the occupancy check.
        bool ignoreTerrainChecks = building.CanBePlacedAnywhere();
        return CanPlaceBuilding(pos, gridSize, building, ignoreTerrainChecks);
    }
    
    //-------------------------------------------------------------------------------------
    public CanPlaceBuildingResult CanPlaceBuilding(Vector3 position, Vector2 gridSize, Building ignore = null, bool ignoreTerrainChecks = false)
    {
        // All checks use the snapped position, the same snapping SpawnBuilding applies, not the
        // raw one.
        position = Building.SnapToGrid(position, gridSize);
        // Half extents locate the four corners. For example, gridSize (2, 4) at (10, y, 10)
        // samples x/z points (11,12), (11,8), (9,12) and (9,8).
        Vector2 hGridSize = gridSize * 0.5f;

        if (!ignoreTerrainChecks)
        {
            // Each corner must be within 0.5 units of the centre height. The first corner that
            // differs by more fails the whole placement.
            float centralHeight = WorldUtils.GetTerrainHeight(position.x, position.z);

            //back-right
            float edgeHeight = WorldUtils.GetTerrainHeight(position.x + hGridSize.x, position.z + hGridSize.y);
            if (Mathf.Abs(centralHeight - edgeHeight) > 0.5f)
            {
                return CanPlaceBuildingResult.eGroundNotFlat;
            }

            //forward-right
            edgeHeight = WorldUtils.GetTerrainHeight(position.x + hGridSize.x, position.z - hGridSize.y);
            if (Mathf.Abs(centralHeight - edgeHeight) > 0.5f)
            {
                return CanPlaceBuildingResult.eGroundNotFlat;
            }

            //back-left
            edgeHeight = WorldUtils.GetTerrainHeight(position.x - hGridSize.x, position.z + hGridSize.y);
            if (Mathf.Abs(centralHeight - edgeHeight) > 0.5f)
            {
                return CanPlaceBuildingResult.eGroundNotFlat;
            }

            //forward-left
            edgeHeight = WorldUtils.GetTerrainHeight(position.x - hGridSize.x, position.z - hGridSize.y);
            if (Mathf.Abs(centralHeight - edgeHeight) > 0.5f)
            {
                return CanPlaceBuildingResult.eGroundNotFlat;
            }
         
            // Every corner must also lie over a TerrainTier that allows building.
            if (!WorldUtils.CanTerrainLocationBeBuiltOn(position.x + hGridSize.x, position.z + hGridSize.y))
            {
                return CanPlaceBuildingResult.eOutOfBounds;
            }

        
            if (!WorldUtils.CanTerrainLocationBeBuiltOn(position.x + hGridSize.x, position.z - hGridSize.y))
            {
                return CanPlaceBuildingResult.eOutOfBounds;
            }

        
            if (!WorldUtils.CanTerrainLocationBeBuiltOn(position.x - hGridSize.x, position.z + hGridSize.y))
            {
                return CanPlaceBuildingResult.eOutOfBounds;
            }

        
            if (!WorldUtils.CanTerrainLocationBeBuiltOn(position.x - hGridSize.x, position.z - hGridSize.y))
            {
                return CanPlaceBuildingResult.eOutOfBounds;
            }
        }

        // With the CAN_BUILD_ANYWHERE cheat on, overlaps with other buildings are not checked.
        if (!GameConfig.GameCheats.CAN_BUILD_ANYWHERE)
        {
            int count = m_AllBuildings.Count;
            for (int i = 0; i < count; ++i)
            {
                // Skips the building being placed, so it never collides with itself.
                if (m_AllBuildings[i] == ignore)
                {
                    continue;
                }

                // Passed to each collision test, and true only when the building being placed
                // supports auto-sell.
                bool autoFadePieces = ignore != null && ignore.SupportsAutoSell();
                if (m_AllBuildings[i].CheckForGridCollision(position, gridSize, autoFadePieces))
                {
                    return CanPlaceBuildingResult.eOccupiedSpace;
                }
            }
        }

        return CanPlaceBuildingResult.eCanPlace;
    }
    
    //-------------------------------------------------------------------------------------
    public void DrawPickingMarkersForCollisions(Vector3 position, Vector2 gridSize, Building ignore = null)
    {
        // Runs the same occupancy loop as CanPlaceBuilding but marks every overlapping building
        // instead of stopping at the first. It only sets markers to true.
        if (!GameConfig.GameCheats.CAN_BUILD_ANYWHERE)
        {
            int count = m_AllBuildings.Count;
            for (int i = 0; i < count; ++i)
            {
                if (m_AllBuildings[i] == ignore)
                {
                    continue;
                }

                bool autoFadePieces = ignore != null && ignore.SupportsAutoSell();
                if (m_AllBuildings[i].CheckForGridCollision(position, gridSize, autoFadePieces))
                {
                    m_AllBuildings[i].SetPlotMarkerCollidedWithObject(true);
                }
            }
        }
    }
    
    //-------------------------------------------------------------------------------------
    public Building GetSelectedBuilding()
    {
        return m_SelectedBuilding;
    }
    //-------------------------------------------------------------------------------------
    public Building GetDraggingBuilding()
    {
        return m_DraggingBuilding;
    }
    
    //-------------------------------------------------------------------------------------
    public Building SpawnBuilding(string building, Vector3 position)
    {
        // building is a database ID. An unknown ID returns null without spawning anything.
        JToken database_item = Jet.Singleton<ObjectDatabase>.Instance().GetBuildingData(building);
        if (database_item == null)
        {
            return null;
        }

        // BuildingType names the prefab resource that SpawnObject loads.
        string behaviourPrefab = database_item["BuildingType"].ToString();

        Vector2 gridSize = new Vector2((float)database_item["SizeX"], (float)database_item["SizeZ"]);
        // Snapping uses the size from the database, and y is then sampled again from the terrain
        // at the snapped point.
        position = Building.SnapToGrid(position, gridSize);
        position.y = WorldUtils.GetTerrainHeight(position.x, position.z);
        GameObject building_object = this.SpawnObject(behaviourPrefab, position);
        if (building_object != null)
        {

            Building building_behaviour = building_object.GetComponent<Building>();
            if (building_behaviour != null)
            {
                building_behaviour.SetDatabaseObject(database_item, building);
                // Every new building starts at level 1 and is registered in m_AllBuildings. From
                // then on it is saved and checked for collisions.
                building_behaviour.SetLevel(1);
                m_AllBuildings.Add(building_behaviour);
                return building_behaviour;
            }
            else
            {
                // A prefab without a Building component is destroyed, so no unregistered object
                // stays in the scene.
                Jet.Debug.LogError(" Buildings must contain a building component ");
                Object.Destroy(building_object);
            }
        }

        return null;
    }
    
    //-------------------------------------------------------------------------------------
    private GameObject SpawnObject(string behaviourPrefab, Vector3 position)
    {
        // Null or empty prefab names spawn nothing.
        if (behaviourPrefab == null || behaviourPrefab == string.Empty)
        {
            return null;
        }

        GameObject tObjectInstance = null;

        GameObject tPickupObject = (GameObject)PlatformUtils.LoadResource(behaviourPrefab, typeof(GameObject));
        if (tPickupObject != null)
        {
            GameObject tNewPlotObject = (GameObject)GameObject.Instantiate(tPickupObject);
            // New objects are parented under the current scene root before being moved to
            // position.
            tNewPlotObject.transform.parent = SceneManager.Instance().GetCurrentSceneController().GetSceneRoot().transform;
            tNewPlotObject.transform.position = position;
            if (tNewPlotObject != null)
            {
                tObjectInstance = tNewPlotObject;
            }
        }

        return tObjectInstance;
    }

    public void OnCameraTapBuilding(Building b)
    {
        if(b != null)
        {
            SelectBuilding(b);
        }
    }
    //-------------------------------------------------------------------------------------
    public void RemoveBuilding(Building b)
    {
        // !b is true both for null and for Unity objects that are already destroyed. Such entries
        // are only dropped from the list, and OnRemove is not called.
        if(!b)
        {
            m_AllBuildings.Remove(b);
            return;
        }

        // Buildings not in the list are still given OnRemove and destroyed.
        if(m_AllBuildings.Contains(b))
        {
            m_AllBuildings.Remove(b);
        }

        // OnRemove runs before Destroy, and under Unity's rules Destroy takes effect at the end of
        // the frame.
        b.OnRemove();
        Object.Destroy(b.gameObject);
    }
    
    //-------------------------------------------------------------------------------------
    public void SelectBuilding(Building b, bool triggerMenu = true)
    {
        // Unselectable buildings and ones the tutorial blocks leave the current selection
        // unchanged.
        if(b != null && b.CanBeSelected())
        {
            if(!GameConfig.GameCheats.CAN_SELECT_ANYTHING && !TutorialStateMachine.Instance().CanSelectBuilding(b.GetDatabaseID()))
            {
                return;
            }

            // The previous building is deselected first, so only one building is selected at a
            // time.
            if(m_SelectedBuilding != null)
            {
                m_SelectedBuilding.SetSelected(false);
            }
            m_SelectedBuilding = b;
            m_SelectedBuilding.SetSelected(true, triggerMenu);
        }
    }
    //-------------------------------------------------------------------------------------
    public void CancelCurrentSelection()
    {	
        if(m_SelectedBuilding != null)
        {
            m_SelectedBuilding.SetSelected(false);
        }

        m_SelectedBuilding = null;
    }
    
    //-------------------------------------------------------------------------------------
    public void Update()
    {
        // While a load is running, PollWorldState is skipped, so the dragged building and the
        // camp-fire list are not rebuilt during a load.
        if (IsBusy())
        {
            if (m_IsLoading)
            {
                return;
            }

            if (m_IsSaving)
            {
                Jet.Debug.Log("Saving...");
            }
        }
        else
        {
            // The flags are reset only here, on the first Update after the coroutine clears
            // m_Coroutine.
            m_IsLoading = false;
            m_IsSaving = false;
        }

        this.PollWorldState();
    }
    
    //-------------------------------------------------------------------------------------
    private void PollWorldState()
    {
        // Both results are rebuilt from scratch on every call.
        m_DraggingBuilding = null;
        m_CampFires.Clear();

        int count = m_AllBuildings.Count;
        for (int i = 0; i < count; ++i)
        {
            Building currentBuilding = m_AllBuildings[i];
            if (m_DraggingBuilding == null && currentBuilding.IsBeingDragged())
            {
                m_DraggingBuilding = currentBuilding;
            }

            //collect camp fires
            if ((currentBuilding.GetType() == typeof(CraftBuilding)) || (currentBuilding.GetType() == typeof(CampFire)) || (currentBuilding.GetType() == typeof(Decoration)))
            {
                // The type match above is exact, so subclasses of CraftBuilding, CampFire or
                // Decoration are not collected. Unplaced buildings and those still building or
                // upgrading are skipped.
                if (currentBuilding.GetBuildState() == Building.BuildState.eBuildState_NotPlaced)
                {
                    continue;
                }

                if (currentBuilding.IsInBuildOrUpgradeState())
                {
                    continue;
                }

                string id = currentBuilding.GetDatabaseID();
                // The four fence IDs are excluded even when their type is one of the collected
                // types.
                if (id != "FenceStraight1" && id != "FenceCorner1" && id != "FenceT1" && id != "FenceEnd1")
                {
                    m_CampFires.Add(currentBuilding);
                }
            }
		}
    }
    
    //-------------------------------------------------------------------------------------
    public List<Building> GetCampFires()
    {
        // Returns the live list that PollWorldState clears every frame, not a copy.
        return m_CampFires;
    }
    
    //-------------------------------------------------------------------------------------
    public List<Building> GetBuildingsByType(Type type)
    {
        // Matches the exact runtime type only, and builds a new list on every call.
        return m_AllBuildings.FindAll(x => x.GetType() == type);
    }
    
    //-------------------------------------------------------------------------------------
    public int GetBuildingCount(string id)
    {
        // Counts buildings by database ID with an exact string comparison.
        return m_AllBuildings.FindAll(x => x.GetDatabaseID() == id).Count;
    }
    
    //-------------------------------------------------------------------------------------
    public List<Building> GetBuildingsByID(string id)
    {
        return m_AllBuildings.FindAll(x => x.GetDatabaseID() == id);
    }
    
    //-------------------------------------------------------------------------------------
    public void Unload()
    {
        m_DraggingBuilding = null;
        m_SelectedBuilding = null;

        // Each pass removes index 0. RemoveBuilding takes that entry out of the list whether it is
        // alive or destroyed.
        while(m_AllBuildings.Count > 0)
        {
            this.RemoveBuilding(m_AllBuildings[0]);
        }

        System.GC.Collect();
    }
}
