/*
 * A Unity component for a building placed on an island grid, moved each frame through a
 * build-state machine of placement, building, upgrading, removal and repair; each of those actions
 * ends in a waiting-for-harvest stage. Settings come from a JSON database object, looked up by
 * level and falling back to lower levels, while economy data is cached per level, so
 * SetDatabaseObject has to run before any level-dependent call. Player input arrives as
 * context-button ids and popup callbacks, which create GameTask objects staffed by people.
 * ProcessBuildState polls those tasks into the waiting states, and Harvest then completes, removes
 * or repairs. Update rebuilds the visuals (render asset, bars, harvest button, scale animations
 * and shadow layer) from state flags such as m_AssetsInvalid. SerializeJO and DeSerialize persist
 * level, state, HP, rotation and tasks, and most changes call SaveDataDirty to request an
 * autosave.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using Jet;
using SyraDex;
using Newtonsoft.Json.Linq;
using DG.Tweening;

public class Building : MonoBehaviour 
{
	/// <summary>
	/// Building, Upgrading, Removing and Repairing each move into their matching WaitingForHarvest
	/// state when their task finishes, and Harvest moves them on from there. eBuildState_Count must
	/// stay last, because GetBuildStateFromID walks the integer values from 0 up to Count and
	/// returns Count for any id it cannot match.
	/// </summary>
	public enum BuildState
	{
		eBuildState_NotPlaced,
		eBuildState_Building,
		eBuildState_BuildCompleteWaitingForHarvest,
		eBuildState_Idle,
		eBuildState_Upgrading,
		eBuildState_UpgradeCompleteWaitingForHarvest,
		eBuildState_Removing,
		eBuildState_RemoveCompleteWaitingForHarvest,
		eBuildState_Repairing,
		eBuildState_RepairCompleteWaitingForHarvest,
		eBuildState_Count
	};
    /// <summary>
    /// Holds the shadow state that RefreshShadowState last applied. It is compared every LateUpdate
    /// so that layers are switched and shadows regenerated only when the state changes.
    /// </summary>
    private bool m_ShadowsOn = false;
    /// <summary>
    /// Also serves as the cache key for m_EconomyLevelDataBuildTargetLevel, so changing it makes
    /// GetEconomyDataBuildTargetLevel fetch again.
    /// </summary>
    private int m_BuildTargetLevel = 1;       // Cached from the last time we started a build/upgrade.
	/// <summary>
	/// Holds the hint arrow. ShowArrow first parents it to the building, and ShowButtonArrow later
	/// swaps it for one on the context button. buttonArrow is true after that swap, which stops
	/// both the billboarding in Update and further swaps.
	/// </summary>
	private GameObject hintArrow;
	private bool buttonArrow = false;

    protected string m_DatabaseID = string.Empty;
	protected string m_BuildingType = string.Empty;
	protected string m_GroupID = string.Empty;
	/// <summary>
	/// Footprint in cells, with x across world x and y across world z. It stays zero until the
	/// database supplies both SizeX and SizeZ.
	/// </summary>
	protected Vector2 m_GridSize = Vector2.zero;
	/// <summary>
	/// Stays -1 until SetLevel runs; DeSerialize and OnBuildConfirmed both set it to at least 1.
	/// </summary>
	protected int m_Level = -1;
	private bool m_CanPlayerRotate = true;
    private Vector3 m_DefaultScale = new Vector3(1, 1, 1);

	/// <summary>
	/// Accumulates frame time and drives the sine wobble that ProcessAssetsState applies to
	/// selected or focused buildings.
	/// </summary>
	private float m_AnimationTimer = 0.0f;

	protected BuildState m_BuildState;
	protected JToken m_DatabaseObject = null;

	/// <summary>
	/// Loaded from the economy data on each level change. A value of zero or below makes the
	/// building invincible and hides its health bar.
	/// </summary>
	private float m_MaxHP = 0.0f;
	private float m_HP = 0.0f;
	private bool m_IsInvicible = false;
	/// <summary>
	/// Read through IsDestroyed; RefreshAssets uses it to choose DamagedPrefab and
	/// ProcessAssetsState compares it with m_UsingDamagedAsset.
	/// </summary>
	private bool m_IsDestroyed = false;

	/// <summary>
	/// Building and upgrading share this one task; CompleteBuild removes it and sets it to null.
	/// </summary>
	private GameTask m_BuildUpgradeTask;
	private GameTask m_RemoveBuildingTask;
	private GameTask m_RepairTask;

	/// <summary>
	/// Crafting, harvest or gather work set up by derived classes. UpdateProgressBar,
	/// HasHarvestAction and RefundTask read it.
	/// </summary>
	protected GameTask m_SpecialTask;

	private GameObject placeEffect = null;

	// Set by the database.
	protected EconomyLevelData m_EconomyLevelData;
	/// <summary>
	/// Holds the level for which m_EconomyLevelData was fetched; -1 forces the next GetEconomyData
	/// call to query the database.
	/// </summary>
	int m_LastFetchedEconomyData = -1;
	private EconomyLevelData m_EconomyLevelDataBuildTargetLevel;
	int m_LastFetchedTargetEconomyData = -1;

	protected string m_IdleAudio = string.Empty;

	protected GameObject m_AudioSourceGO;
	protected AudioSource m_AudioSource;

	protected GameObject m_RenderAsset;
    /// <summary>
    /// Whether the render asset is active, as last set through ShowRenderAsset or when
    /// RefreshAssets creates the asset.
    /// </summary>
    private bool m_RenderAssetEnabled = false;
    /// <summary>
    /// Starts true so that the first ProcessAssetsState call builds the render asset. Anything that
    /// needs the asset changed sets it back to true.
    /// </summary>
    private bool m_AssetsInvalid = true;
    /// <summary>
    /// Records whether the current asset was chosen while the building counted as destroyed.
    /// ProcessAssetsState compares it with IsDestroyed to detect when a rebuild is needed.
    /// </summary>
    private bool m_UsingDamagedAsset = false;

	private bool m_BeingMoved = false;
	private bool m_PlacedInInvalidLocation = false;
	protected bool m_PlacementConfirmed = false;    // False until it is first placed in valid location
	private bool m_AwaitingPlacementConfirmation = false;       // Placed in valid location, but is waiting for a people to become free

	/// <summary>
	/// An auto-sell building is skipped by other buildings' grid collision checks. It sells itself
	/// when another building is moved on top of it, in OnBuildingMovedEvent.
	/// </summary>
	private bool m_AutoSell = false;

	private bool m_CurrentLocationValid = false;
	/// <summary>
	/// The position captured by StartMoveDrag. CancelPlacement restores it, and GetSavePos saves it
	/// while the building is being dragged.
	/// </summary>
	private Vector3 m_PreMovePosition = new Vector3();
	private bool m_IsSelected = false;
	private bool m_IsFocused = false;
	private bool m_CanBuildAnywhere = false;

	private bool m_CanBeMoved = true;
	private bool m_CanBeSelected = true;

	/// <summary>
	/// Yaw of the render asset in degrees, kept in steps of 90 by ProcessAssetRotationCycle and
	/// saved as AssetRotationY.
	/// </summary>
	private float m_AssetRotationY = 180.0f;
	/// <summary>
	/// Defaults to 2.5 unless the database supplies Height. GetProgressBarHeight returns a quarter
	/// of it.
	/// </summary>
	private float m_Height = 2.5f;
	/// <summary>
	/// Storm-damage accumulator: damage is applied once more than one second of frame time has
	/// built up, and the accumulator then resets to zero.
	/// </summary>
	private float timePassed = 0f;

	private JObject m_JSONObject;
	/// <summary>
	/// TriggerScalePop sets this to 0.15 and Update lowers it by 2 per second, stretching the
	/// asset's y scale by 1 plus this value for about 0.075 s.
	/// </summary>
	private float m_ScalePopModifier = 0.0f;

    private bool m_UsingUnderConstructionAsset = false;
    /// <summary>
    /// When construction ends, the old under-construction asset is parked here and shrunk by 10%
    /// each frame until it is small enough to destroy.
    /// </summary>
    private GameObject m_UnderConstructionAssetToRemove = null;

    private ProgressBar m_ProgressBar = null;
    private HealthBar m_HealthBar = null;
    private HarvestButton m_HarvestButton = null;
	/// <summary>
	/// Counts down to the next automatic 90 degree turn while dragging. Any drag movement resets it
	/// to one second.
	/// </summary>
	private float m_RotationTimer = 0f;
	/// <summary>
	/// Lets the first Repairing frame release an existing progress bar, so that a bar with the
	/// repair icon replaces it. Harvest resets it after a repair is collected.
	/// </summary>
	private bool canCreateRepairProgressbar = true;

	/// <summary>
	/// The prefab's own local scale, captured when the asset is created; both the scale-in and the
	/// pop animation scale from it.
	/// </summary>
	private Vector3 m_AssetDefaultScale = new Vector3(1, 1, 1);
	private bool m_WasPlacedByPlayer = true;
	/// <summary>
	/// RefreshAssets sets this to 0 to restart a grow-in. Update adds 6 per second, so the new
	/// asset reaches full size in about a sixth of a second.
	/// </summary>
	private float m_ScaleInModifier = 1f;
	/// <summary>
	/// The snapped position of the previous drag frame. A different position restarts the rotation
	/// timer, so a building only turns while it is held still.
	/// </summary>
	private Vector3 m_LastDragPos = new Vector3();

    public virtual void Start() {

    }

    /// <summary>
    /// Defaults to the building pivot; derived classes can override it to give characters a
    /// different point to walk to.
    /// </summary>
    public virtual Vector3 GetEntryPointPosition()
	{
		return transform.position;
	}

	/// <summary>
	/// SaveDataDirty sets this flag and SerializeJO clears it.
	/// </summary>
	private bool m_SaveDataDirty = true;

    /// <summary>
    /// Skipped while the game is quitting. Otherwise it releases the pooled bars, removes every
    /// task so characters stop referring to them, and clears the task fields.
    /// </summary>
    public virtual void OnDestroy() {
        if (!Game.IsQuitting) {
            if ( m_ProgressBar != null )
                m_ProgressBar.ReleaseProgressBar();
            if ( m_HealthBar != null )
                m_HealthBar.ReleaseHealthBar();

            // Protect again the possiblity of building being destroyed before all the AI have
            // been given the command to stop. They will clean up the tasks and set them to null
            // when they get the command; However, all of them can not get the command to stop
            // at the same time, and so an AI could try to access a task
            // the instant the building is destroyed only to have the task null.
            //
            // These lines are a work around to protect against this.
            // ---------------------
            if ( m_BuildUpgradeTask != null )
                m_BuildUpgradeTask.RemoveTask();
            if ( m_RemoveBuildingTask != null )
                m_RemoveBuildingTask.RemoveTask();
            if ( m_RepairTask != null )
                m_RepairTask.RemoveTask();
            if ( m_SpecialTask != null )
                m_SpecialTask.RemoveTask();
            // ---------------------

            m_BuildUpgradeTask = null;
            m_RemoveBuildingTask = null;
            m_RepairTask = null;
            m_SpecialTask = null;
        }
    }

	/// <summary>
	/// Releases this building's bars and regenerates shadows, because its render asset will no
	/// longer cast one.
	/// </summary>
	public virtual void OnRemove()
	{
		if ( m_ProgressBar != null ) 
			m_ProgressBar.ReleaseProgressBar( );
		if ( m_HealthBar != null ) 
			m_HealthBar.ReleaseHealthBar( );

		// Should be done when selling, but CheatRemove/RemoveBuilding don't
		ShadowCamera.Instance( ).GenerateShadows( );
	}

	/// <summary>
	/// Odd sizes are centred on a cell and even sizes on a grid line. For example, x = 3.7 snaps to
	/// 3.5 for a width of 3 and to 3.0 for a width of 2. gridSize.y controls z, y is left
	/// unchanged, and a zero size returns pos as it came in.
	/// </summary>
	public static Vector3 SnapToGrid( Vector3 pos, Vector2 gridSize )
	{
		if ( gridSize.magnitude > 0 )
		{
			if( (int)gridSize.x % 2 != 0 )
				pos.x = Mathf.Floor( pos.x ) + 0.5f;
			else
				pos.x = Mathf.Floor( pos.x );

			if( (int)gridSize.y % 2 != 0 )
				pos.z = Mathf.Floor( pos.z ) + 0.5f;
			else
				pos.z = Mathf.Floor( pos.z );
 		}
		
		return pos;
	}

	/// <summary>
	/// Compares horizontal distance only. The threshold is 0.6 times the footprint diagonal, with a
	/// floor of 2.5: a 2x2 gives 1.70 and is raised to 2.5, while a 4x4 gives 3.39.
	/// </summary>
	public virtual bool IsCharacterAtBuilding( AICharacter character )
	{
		Vector2 gridSize = GetGridSize();
		float targetDist = Mathf.Max( gridSize.magnitude * 0.6f, 2.5f ); // Half of the diagonal length.
		Vector3 diff = transform.position - character.transform.position;
		diff.y = 0;
		float dist = diff.magnitude;
		return dist < targetDist;
	}
	
	public Vector2 GetGridSize()
	{
		return m_GridSize;
	}

	public float GetHeight()
	{
		return m_Height;
	}

	public float GetProgressBarHeight()
	{
		return m_Height * 0.25f;
	}

	public bool SupportsAutoSell()
	{
		return m_AutoSell;
	}

	// Return true if the gridsize of another building collides with this one.
	public bool CheckForGridCollision( Vector3 position, Vector2 gridSize, bool ignoreAutoSell = false )
	{
		if ( m_AutoSell && !ignoreAutoSell )
			return false;

		Vector3 offset = transform.position - position;
		offset.y = 0;
		offset.x = Mathf.Abs( offset.x );
		offset.z = Mathf.Abs( offset.z );

		Vector2 combinedGridSize = gridSize * 0.5f + GetGridSize() * 0.5f;
		if ( offset.x < combinedGridSize.x && offset.z < combinedGridSize.y ) 
			return true;

		return false;
	}

	/// <summary>
	/// Queries the database on every call, with no caching.
	/// </summary>
	public EconomyLevelData GetEconomyDataForLevel( int level )
	{
		return EconomyDatabase.Instance().GetEntry( m_DatabaseID, level );
	}

	/// <summary>
	/// Caches the data for m_Level. Since the cache is compared against m_Level itself, even direct
	/// writes to m_Level, as in CompleteBuild, lead to a fresh fetch.
	/// </summary>
	public EconomyLevelData GetEconomyData()
	{
		if( m_LastFetchedEconomyData != m_Level )
		{
			m_LastFetchedEconomyData = m_Level;
			m_EconomyLevelData = EconomyDatabase.Instance().GetEntry( m_DatabaseID, m_Level );
		}
			
		return m_EconomyLevelData;
	}

	/// <summary>
	/// Same caching scheme as GetEconomyData, but keyed on m_BuildTargetLevel.
	/// </summary>
	public EconomyLevelData GetEconomyDataBuildTargetLevel()
	{
		if( m_LastFetchedTargetEconomyData != m_BuildTargetLevel )
		{
			m_LastFetchedTargetEconomyData = m_BuildTargetLevel;
			m_EconomyLevelDataBuildTargetLevel = EconomyDatabase.Instance().GetEntry( m_DatabaseID, m_BuildTargetLevel );
		}

		return m_EconomyLevelDataBuildTargetLevel;
	}

	public JToken GetDatabaseObjectProperty( string name )
	{
		return GetDatabaseObjectProperty( name, m_Level );
	}

	/// <summary>
	/// Returns an empty string when the property is missing at every level and at the root.
	/// </summary>
	public string GetDatabaseObjectString( string name )
	{
		JToken token = GetDatabaseObjectProperty( name, m_Level );
		return ( token != null ? token.ToString() : string.Empty );
	}

	/// <summary>
	/// Levels of zero or below are treated as 1. The lookup walks the "LevelN" objects from the
	/// requested level down to Level1 and then falls back to the root. For example, at level 3 with
	/// Height defined only under Level1, it checks Level3, then Level2, then returns Level1's
	/// value. It returns null when there is no database object or no match.
	/// </summary>
	public JToken GetDatabaseObjectProperty( string name, int level )
	{
		if( level <= 0 )
			level = 1;

		if ( m_DatabaseObject == null )
			return null;

		while ( level > 0 )
		{
			JToken token = m_DatabaseObject[ "Level" + level ];
			if ( token != null && token[ name ] != null )
				return token[ name ];
			level--;
		}

		return m_DatabaseObject[ name ];
	}

	/// <summary>
	/// While a building is being dragged, saves use the position it had before the drag, so an
	/// unfinished move is never persisted.
	/// </summary>
	public Vector3 GetSavePos()
	{

		if ( IsBeingDragged() )
			return m_PreMovePosition;
		else
			return transform.position;
	}

	public string GetDatabaseID()
	{
		return m_DatabaseID;
	}

	public string GetGroupID()
	{
		return m_GroupID;
	}

	/// <summary>
	/// Resets both economy caches and re-reads every base setting. Each flag returns to its default
	/// when its key is missing, except grid size and height, which keep their previous values.
	/// BuildingType must be present; only the text after the last slash is kept, so "A/B/Hut"
	/// becomes "Hut", and a value with no slash stays whole.
	/// </summary>
	public void SetDatabaseObject( JToken dbo, string databaseID )
	{
		m_DatabaseID = databaseID;
		m_DatabaseObject = dbo;

		m_LastFetchedEconomyData = -1;
		m_LastFetchedTargetEconomyData = -1;
		m_EconomyLevelData = null;
		m_EconomyLevelDataBuildTargetLevel = null;

		m_BuildingType = ( string )GetDatabaseObjectProperty( "BuildingType" );
		m_BuildingType = m_BuildingType.Substring( m_BuildingType.LastIndexOf( "/" ) + 1 ); // Just take the last part

		m_CanPlayerRotate = true;
		JToken token = GetDatabaseObjectProperty( "PlayerCanRotate" );
		if ( token != null )
		{
			m_CanPlayerRotate = (bool)token;
		}

		token = GetDatabaseObjectProperty( "AutoSell" );
		if ( token != null )
		{
			m_AutoSell = (bool)token;
		}
		else
		{
			m_AutoSell = false;
		}

		token = GetDatabaseObjectProperty( "Group" );
		if ( token != null )
		{
			m_GroupID = (string)token;
		}
		else
		{
			m_GroupID = m_DatabaseID;
		}

		// The grid size changes only when both dimensions are present; otherwise the previous
		// value stays.
		JToken sizex = GetDatabaseObjectProperty( "SizeX" );
		JToken sizez = GetDatabaseObjectProperty( "SizeZ" );
		if ( sizex != null && sizez != null)
			m_GridSize = new Vector2((float)sizex, (float)sizez);
		
		m_CanBeMoved = true;
		JToken canBeMoved = GetDatabaseObjectProperty( "CanBeMoved" );
		if ( canBeMoved != null ) 
			m_CanBeMoved = (bool)canBeMoved;

		m_CanBeSelected = true;
		JToken canBeSelected = GetDatabaseObjectProperty( "CanBeSelected" );
		if ( canBeSelected != null ) 
			m_CanBeSelected = (bool)canBeSelected;

		m_CanBuildAnywhere = false;
		JToken selectable = GetDatabaseObjectProperty( "BuildAnywhere" );
		if ( selectable != null ) 
			m_CanBuildAnywhere = (bool)selectable;

		JToken height = GetDatabaseObjectProperty( "Height" );
		if ( height != null ) 
			m_Height = (float)height;

		// The derived-class hook runs after the base settings are read, on every SetDatabaseObject
		// call, including the one made by each SetLevel.
		ExtractDBProperties();
		
		SaveDataDirty();
	}

    protected virtual void ExtractDBProperties()
    {
    }

	public bool RemovalConditionsMet() 
	{
		return true;
	}

	public int GetLevel()
	{
		return m_Level;
	}

	/// <summary>
	/// Does nothing when the level is unchanged. Otherwise it clears the caches, reloads max HP
	/// from the new level's economy data, sets invincibility when that is zero or below, and heals
	/// to full. It then re-reads the database object so per-level overrides take effect, and marks
	/// the assets for rebuild.
	/// </summary>
	public virtual void SetLevel( int level )
	{
		if( level != m_Level )
		{
			m_LastFetchedEconomyData = -1;
			m_LastFetchedTargetEconomyData = -1;
			m_EconomyLevelData = null;
			m_EconomyLevelDataBuildTargetLevel = null;

			m_Level = level;
			m_AssetsInvalid = true;

			EconomyLevelData data = GetEconomyData();
			if ( data != null )
				m_MaxHP = data.m_HP;
			else
				m_MaxHP = 0.0f;
			m_IsInvicible = (m_MaxHP <= 0.0f);
			m_HP = m_MaxHP;

			// SetDatabaseObject reads through GetDatabaseObjectProperty, which now sees the new
			// m_Level.
			SetDatabaseObject( m_DatabaseObject, m_DatabaseID );

			SaveDataDirty();
		}
	}

	public bool IsNotBeingBuilt()
	{
		return m_BuildState != BuildState.eBuildState_Building;
	}

	/// <summary>
	/// True during building or upgrading and during their waiting-for-harvest states. CancelTask
	/// uses it to defer a cancel, and GetAIInteractionAnimation uses it to choose the hammer
	/// animation.
	/// </summary>
	public bool IsInBuildOrUpgradeState()
	{
		if ( m_BuildState == BuildState.eBuildState_BuildCompleteWaitingForHarvest || 
			m_BuildState == BuildState.eBuildState_UpgradeCompleteWaitingForHarvest || 
			m_BuildState == BuildState.eBuildState_Building || 
			m_BuildState == BuildState.eBuildState_Upgrading )
		{
			return true;
		}

		return false;
	}

	public int GetBuildTargetLevel()
	{
		return m_BuildTargetLevel;
	}

	public virtual bool UseOffsetCameraWhenSelected()
	{
		return true;
	}

	/// <summary>
	/// Returns a random point within plus or minus 10% of the footprint around the pivot; for a 4x2
	/// building that is plus or minus 0.4 on x and 0.2 on z.
	/// </summary>
	public virtual Vector3 GetAnimalAIPos()
	{
		Vector3 position = transform.position;

		float x = GetGridSize().x * 0.1f;
		float z = GetGridSize().y * 0.1f;
		position.x += Random.Range( -x, x );
		position.z += Random.Range( -z, z );
		return position;
	}

	/// <summary>
	/// Pool of visit-marker positions. Each call takes one at random and removes it, and the pool
	/// is refilled from the child markers only once it is empty, so every marker is handed out once
	/// per round.
	/// </summary>
	List<Vector3> m_AIVisitMarkersFree = new List<Vector3>( );

	/// <summary>
	/// Uses child AIVisitMarker positions only while a render asset exists, placing them on the
	/// terrain height. Otherwise it picks a random point inside the footprint that keeps the
	/// pivot's y.
	/// </summary>
	public virtual Vector3 GetLocationForAIToVisit()
	{
		if( m_RenderAsset != null ) // Check for visit point children only if building not being renovated
		{
			// Check for special visit points first
			AIVisitMarker[] visitMarkers = GetComponentsInChildren<AIVisitMarker>( );

			if ( m_AIVisitMarkersFree.Count <= 0) //We don't have any visit markers currently
			{
				if(visitMarkers.Length > 0)//If there are visit markers, add their positions
				{
					for(int i=0; i<visitMarkers.Length; ++i)
					{
						m_AIVisitMarkersFree.Add(visitMarkers[i].transform.position);
					}
				}
			}

			if (m_AIVisitMarkersFree.Count > 0) // There are visit markers
			{
				int randomMarkerIndex = Random.Range(0, m_AIVisitMarkersFree.Count);
				Vector3 position = m_AIVisitMarkersFree[randomMarkerIndex];
				position.y = WorldUtils.GetTerrainHeight(position.x, position.z, false);
				m_AIVisitMarkersFree.RemoveAt(randomMarkerIndex);
				return position;
			}
		}

		// Fallback logic, just pick random pos no outlside
		Vector3 pos = transform.position;
		float width = GetGridSize().x * 0.5f;
		float depth = GetGridSize().y * 0.5f;
		pos.x += Random.Range( -width, width ); 
		pos.z += Random.Range( -depth, depth );
		return pos;
	}

	/// <summary>
	/// Hook called from Update when more than 30 seconds of game time passed between two checks.
	/// </summary>
	public virtual void OnReturnFromIdle()
    {
    }

    /// <summary>
    /// Runs after every Update, so shadow state reflects placement, movement and asset changes made
    /// earlier in the same frame.
    /// </summary>
    public virtual void LateUpdate()
    {
        RefreshShadowState();
    }

    /// <summary>
    /// Does nothing until an island scene controller exists and reports that it is fully loaded.
    /// After that, the order is: placement handling, markers, state polling, assets, arrow, health
    /// bar, storm damage, scale animations, then the bar and button refresh.
    /// </summary>
    public virtual void Update()
    {
        SceneControllerIslandBase sceneController = SceneManager.Instance().GetCurrentSceneController() as SceneControllerIslandBase;
        if (sceneController == null)
        {
            return;
        }

        if (!sceneController.IsFullyLoaded())
        {
            return;
        }

        if (m_IsSelected && m_PlacementConfirmed && !m_BeingMoved)
        {
            PickingMarkerManager.Instance().AddPickingArea(this, PickingMarkerManager.PickingSquareType.eSelected);
        }


		int t = PlayerProfile.Instance().GetGameTime( );
		// m_LastUpdateTimeCheck starts at -1, so on the first frame deltaT is game time plus 1.
		// OnReturnFromIdle therefore fires on that frame whenever game time is already past 29.
		int deltaT = t - m_LastUpdateTimeCheck;
		m_LastUpdateTimeCheck = t;
		if ( deltaT > 30 ) // 30 secs since we last checkd, consider us as returning from being idle
		{
			OnReturnFromIdle( );
		}

		m_AnimationTimer += Time.deltaTime;

		if ( m_AudioSource != null )
		{
			m_AudioSource.enabled = !AudioManager.Instance().IsSFXMuted();
		}

		// An unconfirmed or moving building follows the touch. A placed, resting building always
		// counts as a valid location.
		if ( !m_PlacementConfirmed || m_BeingMoved )
		{
			UpdatePlacementMode();
		}
		else
		{
			m_CurrentLocationValid = true;
		}

		UpdatePlotMarkers();
        ProcessBuildState();
		ProcessAssetsState();
		// Once the arrow has moved onto the context button it is no longer turned in world space.
		// Until then its final rotation is copied from the camera, so it keeps facing the screen.
		if( hintArrow != null && !buttonArrow )
		{
			Camera cam = GameObject.Find("Main Camera").GetComponent<Camera>();
			Vector3 cameraDir = cam.transform.position - transform.position;
			cameraDir.x = cameraDir.z = 0;

			hintArrow.transform.LookAt(cam.transform.position - cameraDir);
			hintArrow.transform.rotation = cam.transform.rotation;
		}
		// On the first selection after ShowArrow, the world arrow is replaced by one pointing at
		// the context button.
		if ( m_IsSelected && !buttonArrow && hintArrow != null)
		{
			ShowButtonArrow();
		}
		// The bar appears once HP is at or below m_DamageBarHidden times max HP. Its colour is
		// green at or above the green fraction, orange above the orange fraction, and red
		// otherwise. With settings of 1.0, 0.7 and 0.3, for example, 50 of 100 HP shows orange.
		if ( m_MaxHP > 0 )
		{
			if ( m_HP <= m_MaxHP * GameSettingsDatabase.Instance().m_DamageBarHidden )
			{
				Color progressColor = Color.white;
				if ( m_HP >= m_MaxHP * GameSettingsDatabase.Instance().m_DamageBarGreen )
				{
					progressColor = Color.green;
				}
				else if ( m_HP > m_MaxHP * GameSettingsDatabase.Instance().m_DamageBarOrange )
				{
					progressColor = new Vector4( 1.0f, 0.65f, 0.0f, 1.0f );
				}
				else
				{
					progressColor = Color.red;
				}

				if ( m_HealthBar == null )
				{
					// The bar is created on the first frame the threshold is crossed and reused
					// until health rises above it again.
					m_HealthBar = HealthBar.CreateHealthBar( GetProgressBarPosition() );
				}

				m_HealthBar.SetHealthBar( transform.position, ( int )m_HP, ( int )m_MaxHP, progressColor );
                m_HealthBar.DisplayWarning(IsDamaged());
			}
			else if ( m_HealthBar != null )
			{
				m_HealthBar.ReleaseHealthBar( );
				m_HealthBar = null;
			}
		}
		timePassed += Time.deltaTime;
		// During a storm, each tick removes m_DamageDone times max HP: a 200 HP building on a day
		// with 0.05 loses 10 HP per tick. ApplyDamage ignores buildings that are not Idle.
		if ( m_MaxHP > 0 && ChallengeStateMachine.Instance().IsStormActive( ) && timePassed > 1)
		{
			WeatherData data = WeatherEventDatabase.Instance( ).GetDaysWeather( PlayerProfile.Instance( ).GetCurrentChallengeData( ).GetCurrentDay( ) );
			ApplyDamage( m_MaxHP * data.m_DamageDone );
			timePassed = 0f;
		}
        // Shrinks the parked asset by 10% per frame. A unit scale has magnitude 1.73 and falls
        // below 0.01 after 49 frames, so how long it lasts depends on the frame rate.
        if (m_UnderConstructionAssetToRemove != null)
        {
            Vector3 currentScale = m_UnderConstructionAssetToRemove.transform.localScale;
            currentScale *= 0.9f;
            if (currentScale.magnitude < 0.01f)
            {
                Destroy(m_UnderConstructionAssetToRemove);
                m_UnderConstructionAssetToRemove = null;
            }
            else
            {
                m_UnderConstructionAssetToRemove.transform.localScale = currentScale;
            }
        }
		// The grow-in takes priority, and the pop only plays after the grow-in reaches full size.
		// The pop scales y alone, from the prefab's default scale.
		if ( m_ScaleInModifier < 1f)
		{
			m_ScaleInModifier += Time.deltaTime * 6;
			Vector3 scale = m_AssetDefaultScale;	
			m_RenderAsset.transform.localScale = scale * m_ScaleInModifier;
		}
		else if ( m_ScalePopModifier > 0.0f )
		{
			m_ScalePopModifier -= Time.deltaTime * 2;
			if ( m_ScalePopModifier < 0.0f )
				m_ScalePopModifier = 0.0f;

			if( m_RenderAsset != null )
			{
				Vector3 scale = m_AssetDefaultScale;
				scale.y = scale.y * ( 1 + m_ScalePopModifier );					
				m_RenderAsset.transform.localScale = scale;
			}
		}

        UpdateProgressBar();
		UpdateHarvestButtons( );
	}

	/// <summary>
	/// Creates the harvest button, with its sound, on the first frame a harvest is available,
	/// repositions it every frame, and releases it once HasHarvestAction turns false.
	/// </summary>
	public void UpdateHarvestButtons()
	{
		if ( HasHarvestAction() )
		{ 
			if ( m_HarvestButton == null ) 
			{
				AudioManager.Instance().PlaySFX( GetHarvestSound(), 1.0f, false );
				m_HarvestButton = CreateHarvestButton( GetItemIcon( ), UseIcon( ) );
			}
			
			m_HarvestButton.SetProperties(GetProgressBarPosition());
		}
		else if ( m_HarvestButton != null ) 
		{
			m_HarvestButton.ReleaseHarvestButton(); 
			m_HarvestButton = null;
		}
	}

    /// <summary>
    /// State priority is: build or upgrade, then removal, then repair, then an unfinished special
    /// task that is not overlapped by a repair. CreateProgressBar does nothing while a bar exists,
    /// so a bar keeps its first icon until it is released. When no branch applies, the bar is
    /// released.
    /// </summary>
    public void UpdateProgressBar() {
		bool shouldCreateProgressBar = false;
		int timeLeft = -1;
		int totalTime = -1;
		bool paused = false;

		if ( m_BuildState == BuildState.eBuildState_Building || 
			m_BuildState == BuildState.eBuildState_Upgrading ) {

			shouldCreateProgressBar = true;
			if (m_ProgressBar == null) {
				CreateProgressBar( "SVG/PNG/HUD_Icon_Machete.png" );
			}
			// These branches read their task without a null check; ProcessBuildState has already
			// moved a state with no task to Idle earlier in this frame.
			timeLeft = m_BuildUpgradeTask.GetTimeLeft();
			totalTime = m_BuildUpgradeTask.GetTotalTime();
			paused = m_BuildUpgradeTask.IsPaused();
		} else if ( m_BuildState == BuildState.eBuildState_Removing ) {
			shouldCreateProgressBar = true;
			if (m_ProgressBar == null) {
				CreateProgressBar( "SVG/PNG/HUD_Icon_Cross.png" );
			}
			timeLeft = m_RemoveBuildingTask.GetTimeLeft();
			totalTime = m_RemoveBuildingTask.GetTotalTime();
			paused = m_RemoveBuildingTask.IsPaused();
		} else if ( m_BuildState == BuildState.eBuildState_Repairing ) {
			shouldCreateProgressBar = true;
			if (canCreateRepairProgressbar && m_ProgressBar != null)
			{
				m_ProgressBar.ReleaseProgressBar();
				m_ProgressBar = null;
				canCreateRepairProgressbar = false;
			}
			CreateProgressBar( "SVG/PNG/HUD_Icon_Repair.png" );
			timeLeft = m_RepairTask.GetTimeLeft();
			totalTime = m_RepairTask.GetTotalTime();
			paused = m_RepairTask.IsPaused();
		} else if ( m_SpecialTask != null && !m_SpecialTask.IsFinished() && !IsBeingRepaired() ) {
			shouldCreateProgressBar = true;
			CreateProgressBar( GetItemIcon(), UseIcon() );
			timeLeft = m_SpecialTask.GetTimeLeft( );
			totalTime = m_SpecialTask.GetTotalTime( );
			paused = m_SpecialTask.IsPaused( );
		}

		if ( shouldCreateProgressBar ) {
			if ( m_ProgressBar != null ) {
				m_ProgressBar.SetProperties( transform.position , timeLeft, totalTime, paused );
			}
		} else {
			if ( m_ProgressBar != null ) {
				m_ProgressBar.ReleaseProgressBar( );
				m_ProgressBar = null;
			}
		}
    }

	/// <summary>
	/// Returns the repair icon while repairing. For a special task it returns the crafted or
	/// harvested object name, or "Gather" when the building has gatherable entries. Otherwise it
	/// returns the machete icon. Item names are later loaded from "Items/" when UseIcon returns
	/// true.
	/// </summary>
	string GetItemIcon( )
	{
		if ( m_RepairTask != null )
		{
			return "SVG/PNG/HUD_Icon_Repair.png";
		}
		else if ( m_SpecialTask != null )
		{
			CraftingTask ct = CraftingDatabase.Instance( ).GetEntry( m_SpecialTask.m_TaskID );
			HarvestTask ht = HarvestDatabase.Instance( ).GetEntry( m_SpecialTask.m_TaskID );
			List<GatherableEntry> gt = GatherableDatabase.Instance( ).GetEntriesForBuilding( m_DatabaseID );
			if ( ct != null || ht != null || gt.Count > 0 )
            {
                if (ct != null)
                {
                    return ct.m_ObjectCreated;
				}
				else if( ht != null )
				{
					return ht.m_ObjectCreated;
				}
				else if( gt.Count > 0 )
				{
					return "Gather";
				}
			}
		}

		return "SVG/PNG/HUD_Icon_Machete.png";
	}

	/// <summary>
	/// Harvest sound: the star sound for a recognised crafting, harvest or gather task, and the
	/// challenge sound in every other case.
	/// </summary>
	string GetHarvestSound()
	{
		if ( m_RepairTask != null )
		{
			return "ChallengeComplete"; 
		}
		else if ( m_SpecialTask != null )
		{
			CraftingTask ct = CraftingDatabase.Instance( ).GetEntry( m_SpecialTask.m_TaskID );
			HarvestTask ht = HarvestDatabase.Instance( ).GetEntry( m_SpecialTask.m_TaskID );
			List<GatherableEntry> gt = GatherableDatabase.Instance( ).GetEntriesForBuilding( m_DatabaseID );
			if ( ct != null || ht != null || gt.Count > 0 )
			{
				return "EOD_Star1";
			}
		}

		return "ChallengeComplete"; 
	}

	/// <summary>
	/// Runs the same recognition test as GetItemIcon, so the returned name is treated as an item
	/// texture exactly when that test matches.
	/// </summary>
	bool UseIcon( )
	{
		if ( m_SpecialTask != null )
		{
			CraftingTask ct = CraftingDatabase.Instance( ).GetEntry( m_SpecialTask.m_TaskID );
			HarvestTask ht = HarvestDatabase.Instance( ).GetEntry( m_SpecialTask.m_TaskID );
			List<GatherableEntry> gt = GatherableDatabase.Instance( ).GetEntriesForBuilding( m_DatabaseID );
			if ( ct != null || ht != null || gt.Count > 0)
			{
				return true;
			}
		}
		return false;
	}

    /// <summary>
    /// Creates a bar only when none exists. When useItemIcon is set, the icon is loaded as the
    /// texture "Items/&lt;icon&gt;" and passed along with the icon name.
    /// </summary>
    protected void CreateProgressBar(string icon, bool useItemIcon = false)
    {
        Texture2D texture=null;
        if ( useItemIcon) {
            texture = PlatformUtils.LoadTexture( "Items/" + icon, true );
        }
		
        if (m_ProgressBar == null)
        {
            m_ProgressBar = ProgressBar.CreateProgressBar(icon, GetProgressBarPosition(), texture);
        }
    }

	/// <summary>
	/// Returns null when a button already exists, so callers assign the result only when their
	/// field is empty, as UpdateHarvestButtons does.
	/// </summary>
	protected HarvestButton CreateHarvestButton( string icon,  bool useItemIcon = false )
	{
		Texture2D texture = null;
		if ( useItemIcon ) 
		{
			texture = PlatformUtils.LoadTexture( "Items/" + icon, true );
		}

		if ( m_HarvestButton == null )
		{
			return HarvestButton.CreateHarvestButton( icon, GetProgressBarPosition( ), this, texture );
		}
		return null;
	}

    protected Vector3 GetProgressBarPosition()
    {
		return transform.position;
    }

	/// <summary>
	/// Starts a short vertical stretch that Update decays; it has no effect until any scale-in has
	/// finished.
	/// </summary>
	public void TriggerScalePop()
	{
		m_ScalePopModifier = 0.15f;
	}

    /// <summary>
    /// A selected building wobbles its y scale by 2.5% and a focused one by 5%, at 5 radians per
    /// second. This writes the root transform's full scale, which SetSelected(false) restores. The
    /// assets are rebuilt whenever destroyed status no longer matches the asset in use, unless the
    /// building is invincible.
    /// </summary>
    protected void ProcessAssetsState()
    {
        if (CanBeSelected())
        {
            if (m_IsSelected)
            {
                transform.localScale = new Vector3(1f, 1f + 0.025f * Mathf.Sin(m_AnimationTimer * 5), 1);
            }
            else if (m_IsFocused) {
                transform.localScale = new Vector3(1f, 1f + 0.05f * Mathf.Sin(m_AnimationTimer * 5), 1);
            }
        }

        // if building destroyed/repaired and not under invicibility
        if (!m_IsInvicible && IsDestroyed() != m_UsingDamagedAsset)
        {
            m_AssetsInvalid = true;
        }

        if (m_AssetsInvalid)
        {
            RefreshAssets();
        }
    }

    public virtual bool HasInProgressSpecialAction() {
		return m_SpecialTask != null && !m_SpecialTask.IsFinished();
	}


	/// <summary>
	/// Set by CancelTask during building; the Building case below refunds and removes the building
	/// on its next frame while the task is still unfinished.
	/// </summary>
	bool m_removeBuilding = false;
    private bool m_damaged = false;

    /// <summary>
    /// Polls the task for each active state and moves to the matching waiting-for-harvest state
    /// once the task reports finished. An active state with no task logs an error and falls back to
    /// Idle.
    /// </summary>
    private void ProcessBuildState()
    {
        switch (m_BuildState)
        {
            case BuildState.eBuildState_NotPlaced:
                break;
            case BuildState.eBuildState_Building:
                {
                    if (m_BuildUpgradeTask == null)
                    {
                        UnityEngine.Debug.LogError("In build state with no task!");
                        m_BuildState = BuildState.eBuildState_Idle;
                    }
                    else
                    {
                        // With the free-build cheat, the build completes at once: the task is sped
                        // up and Harvest runs CompleteBuild, which clears m_BuildUpgradeTask.
                        if (GameConfig.GameCheats.BUILD_MENU_IS_FREE)
                        {
                            m_BuildState = BuildState.eBuildState_BuildCompleteWaitingForHarvest;
                            SaveDataDirty();
							m_BuildUpgradeTask.SpeedUp();
                            Harvest();
                        }

                        // Checked again because the cheat branch above may have cleared the task
                        // through Harvest.
                        if (m_BuildUpgradeTask != null)
                        {
                            if (m_BuildUpgradeTask.IsFinished())
                            {
                                m_BuildState = BuildState.eBuildState_BuildCompleteWaitingForHarvest;
                                SaveDataDirty();
                            }
                            else if (m_removeBuilding)
                            {
                                RefundBuilding();
                            }
                        }
                    }
                    break;
                }
            case BuildState.eBuildState_BuildCompleteWaitingForHarvest:
                break;
            case BuildState.eBuildState_Idle:
                break;
            case BuildState.eBuildState_Upgrading:
                {
                    if (m_BuildUpgradeTask == null)
                    {
                        UnityEngine.Debug.LogError("In build state with no task!");
                        m_BuildState = BuildState.eBuildState_Idle;
                    }
                    else
                    {
                        if (GameConfig.GameCheats.BUILD_MENU_IS_FREE)
                        {
                            m_BuildState = BuildState.eBuildState_UpgradeCompleteWaitingForHarvest;
                            SaveDataDirty();
							m_BuildUpgradeTask.SpeedUp();
                            Harvest();

                        }

                        if (m_BuildUpgradeTask.IsFinished())
                        {
                            m_BuildState = BuildState.eBuildState_UpgradeCompleteWaitingForHarvest;
                            SaveDataDirty();
                        }
                    }
                    break;
                }
            case BuildState.eBuildState_UpgradeCompleteWaitingForHarvest:
                break;
            case BuildState.eBuildState_Removing:
                {
                    if (m_RemoveBuildingTask == null)
                    {
                        UnityEngine.Debug.LogError("In remove state with no task!");
                        m_BuildState = BuildState.eBuildState_Idle;
                    }
                    else
                    {
                        if (m_RemoveBuildingTask.IsFinished())
                        {
                            m_BuildState = BuildState.eBuildState_RemoveCompleteWaitingForHarvest;
                            SaveDataDirty();
                        }
                    }
                    break;
                }
            case BuildState.eBuildState_Repairing:
                {
                    if (m_RepairTask == null)
                    {
                        UnityEngine.Debug.LogError("In remove state with no task!");
                        m_BuildState = BuildState.eBuildState_Idle;
                    }
                    else
                    {
                        // The task's length is the missing share at m_RepairPerSecond, so HP
                        // rises from the HP the building had when the repair started to max as
                        // the task completes.
                        float ratio = m_RepairTask.GetCompletionRatio();
                        // Example: max HP 100, m_RepairPerSecond 0.01 and a 40 s task (40%
                        // missing). A ratio of 0 gives 60 HP, 0.5 gives 80, and 1 gives 100.
                        m_HP = m_MaxHP * (1.0f - (1.0f - ratio) * m_RepairTask.GetTotalTime() * GameSettingsDatabase.Instance().m_RepairPerSecond);

                        if (m_RepairTask.IsFinished())
                        {
                            m_BuildState = BuildState.eBuildState_RepairCompleteWaitingForHarvest;
                            SaveDataDirty();
                        }
                    }
                    break;
                }
            case BuildState.eBuildState_RemoveCompleteWaitingForHarvest:
                break;
            case BuildState.eBuildState_RepairCompleteWaitingForHarvest:
                break;
            case BuildState.eBuildState_Count:
                break;
            default:
                break;
        }
    }

	/// <summary>
	/// Moves straight to the removal-harvest state, even when there is no removal task, and
	/// deselects the building so its menu closes before the removal is collected.
	/// </summary>
	public void SpeedUpRemoveBuilding()
	{
		if(m_RemoveBuildingTask!= null)
			m_RemoveBuildingTask.SpeedUp( );
        m_BuildState = BuildState.eBuildState_RemoveCompleteWaitingForHarvest;
        if (Jet.Singleton<WorldObjectManager>.Instance().GetSelectedBuilding() == this)
        {
            Jet.Singleton<WorldObjectManager>.Instance().CancelCurrentSelection();
        }
        SaveDataDirty();
    }

    public virtual bool ShowPlotMarkerWhenSelected()
    {
        return false;
    }

    /// <summary>
    /// Marker priority is: drag validity while dragging, then a left-invalid placement, then the
    /// selection marker for types that opt in through ShowPlotMarkerWhenSelected.
    /// </summary>
    private void UpdatePlotMarkers()
	{
        if (IsBeingDragged())
        {
            Color color = Color.white;
            if (GetCurrentLocationValid())
            {
                PickingMarkerManager.Instance().AddPickingArea(this, PickingMarkerManager.PickingSquareType.eValidPlacement);
            }
            else
            {
                PickingMarkerManager.Instance().AddPickingArea(this, PickingMarkerManager.PickingSquareType.eInvalidLocation);
            }
        }
        else if (m_PlacedInInvalidLocation)
        {
            PickingMarkerManager.Instance().AddPickingArea(this, PickingMarkerManager.PickingSquareType.eInvalidLocation);
        }
        else if (m_IsSelected && ShowPlotMarkerWhenSelected()) {
			PickingMarkerManager.Instance().AddPickingArea(this, PickingMarkerManager.PickingSquareType.eValidPlacement);
		}
    }

    /// <summary>
    /// Adds an invalid-location picking area for this building whatever the argument.
    /// </summary>
    public void SetPlotMarkerCollidedWithObject(bool collided)
    {
        PickingMarkerManager.Instance().AddPickingArea(this, PickingMarkerManager.PickingSquareType.eInvalidLocation);
    }

    public List<HUDContextButtonData> GetContextButtonData()
    {
        List<HUDContextButtonData> buttons = new List<HUDContextButtonData>();
        PopulateContextButtonsData(buttons);
        return buttons;
    }

	/// <summary>
	/// Releases the button only when Harvest handled a waiting state and the pressed button is this
	/// building's current one.
	/// </summary>
	public virtual void OnHarvestButton( HarvestButton btn )
	{
		if( Harvest() && btn == m_HarvestButton )
		{
			btn.ReleaseHarvestButton( );
			m_HarvestButton = null;
		}
	}

    /// <summary>
    /// Dispatches on the button's short id string after playing a cancel or select sound. UP and
    /// DOWN change the level directly through SetLevel, with no cost. Any press removes the hint
    /// arrow and clears buttonArrow.
    /// </summary>
    public virtual void OnContextButtonPressed(string id)
    {
		// Lets us press the context buttons without the sell audio overlapping with the placing audio
		if( id == "R" || id == "CANCEL" )
			AudioManager.Instance().PlaySFX( "GUI_Cancel" , 1.0f, false);
		else
			AudioManager.Instance().PlaySFX( "GUI_Select" , 1.0f, false);
            
        if ( id == "R" )
        {
            ShowRemovePopup();
        }
        else if ( id == "S" )
        {
            ShowSellPopop();
        }
        else if( id == "I")
        {
            ShowInfoPopup();
        }
        else if ( id == "UP" )
        {
            SetLevel( m_Level + 1 );
        }
        else if ( id == "DOWN" )
        {
            SetLevel( m_Level - 1 );
        }
        else if ( id == "SPDUPBUILD" )
        {
            if (IsInBuildOrUpgradeState())
            {
                ConfirmSpeedUpBuild();
            }
        }
        else if ( id == "SPDUPREMOVE" )
        {
			if( m_RemoveBuildingTask != null && !m_RemoveBuildingTask.IsFinished( ) )
				ShowRemoveSpeedup();
        }
        else if( id == "CANCEL" )
        {
			CancelTask();
        }
        else if ( id == "REPAIR" )
        {
			StartRepair();
        }
		else if ( id == "SPDUPREPAIR" )
		{
			if(m_RepairTask!=null && !m_RepairTask.IsFinished())
				ShowRepairSpeedup();
		}

		if(hintArrow != null)
		{
			Destroy(hintArrow);
			hintArrow = null;
			buttonArrow = false;	//only use the context button arrow once
		}
    }

    /// <summary>
    /// Active states get a speed-up and a cancel button whose ids match OnContextButtonPressed.
    /// Repair is offered only to an Idle building below max HP. Derived classes can add to the
    /// list.
    /// </summary>
    protected virtual void PopulateContextButtonsData(List<HUDContextButtonData> data)
    {
        if ( m_BuildState == BuildState.eBuildState_Building )
        {
            data.Add( new HUDContextButtonData( "AssetManager/SVG/PNG/ContextButtonIcons/HUDIconContext_SpeedUp_White", "SPEED_UP", "SPDUPBUILD" ) );
            data.Add( new HUDContextButtonData( "AssetManager/SVG/PNG/ContextButtonIcons/HUDIconContext_Cancel", "Cancel", "CANCEL" ) );
        }
        else if ( m_BuildState == BuildState.eBuildState_Removing )
        {
            data.Add( new HUDContextButtonData( "AssetManager/SVG/PNG/ContextButtonIcons/HUDIconContext_SpeedUp_White", "SPEED_UP", "SPDUPREMOVE" ) );
            data.Add( new HUDContextButtonData( "AssetManager/SVG/PNG/ContextButtonIcons/HUDIconContext_Cancel", "Cancel", "CANCEL" ) );
        }
        else if ( m_BuildState == BuildState.eBuildState_Repairing )
        {
			data.Add( new HUDContextButtonData( "AssetManager/SVG/PNG/ContextButtonIcons/HUDIconContext_SpeedUp_White", "SPEED_UP", "SPDUPREPAIR" ) );
            data.Add( new HUDContextButtonData( "AssetManager/SVG/PNG/ContextButtonIcons/HUDIconContext_Cancel", "Cancel", "CANCEL" ) );
        }

        // Show repair if the building is not being repaired
        if (m_BuildState == BuildState.eBuildState_Idle && m_HP < m_MaxHP)
        {
            data.Add(new HUDContextButtonData("AssetManager/SVG/PNG/ContextButtonIcons/HUDIconContext_Repair", "Repair", "REPAIR"));
        }


    }

	private void ShowInfoPopup()
	{
		MenuLayerGenericPopup.PopupData popup = new MenuLayerGenericPopup.PopupData();
		string buildingName = GetLocalisedName();
		popup.m_Title = buildingName;
		popup.m_Message = buildingName;
		popup.AddOption( "OK", null, "SVG/PNG/Lozenge_Button.png" );
		GenericPopup.QueuePopup( popup );
	}

	/// <summary>
	/// The sale offer is half the level's premium build cost. When that is zero, the coin cost is
	/// converted to premium and then halved; with no premium cost and 100 coins, for example, the
	/// popup shows half the premium value of 100 coins.
	/// </summary>
	private void ShowSellPopop()
	{
		MenuLayerGenericPopup.PopupData popup = new MenuLayerGenericPopup.PopupData();
		int amount = EconomyDatabase.Instance( ).GetEntry( m_DatabaseID, m_Level ).BuildCostPremium / 2;

		if ( amount == 0 )
		{
			amount = GameSettingsDatabase.Instance().GetCoinsToPremium( EconomyDatabase.Instance().GetEntry( m_DatabaseID, m_Level ).BuildCostCoins ) / 2;
		}

		popup.m_Title = string.Format(DictionaryManager.GetPhraseFromDefultDictionary("SellBuildingPopupTitle"),GetLocalisedName());
		popup.m_Message = string.Format(DictionaryManager.GetPhraseFromDefultDictionary("SellBuildingPopupMsg"),GetLocalisedName());
		popup.AddOption( "No", null, "SVG/PNG/Lozenge_Button.png");
		popup.AddOption( "Yes", OnConfirmSale, "SVG/PNG/Lozenge_Button.png");
		popup.AddItem( RewardType.Premium, string.Empty, amount );
		GenericPopup.QueuePopup( popup );
	}

	/// <summary>
	/// Credits premium currency, plays the reward particles and removes the building through
	/// WorldObjectManager.
	/// </summary>
	public void OnConfirmSale( MenuLayerGenericPopup.PopupData data )
	{
		int amount = EconomyDatabase.Instance( ).GetEntry( m_DatabaseID, m_Level ).BuildCostPremium / 2;
		if ( amount == 0 )
		{
			amount = GameSettingsDatabase.Instance().GetCoinsToPremium( EconomyDatabase.Instance().GetEntry( m_DatabaseID, m_Level ).BuildCostCoins / 2);
		}
		PlayerProfile.Instance().SetPremiumCoins(PlayerProfile.Instance().GetPremiumCoins() + amount);
		ParticleRewardController.Instance().MettleParticles( amount );
		WorldObjectManager.Instance().RemoveBuilding( this );
	}

	public string GetLocalisedName()
	{
		return GetLocalisedName( m_DatabaseID );
	}

	/// <summary>
	/// Returns the dictionary phrase in upper case, or the raw database ID when no phrase exists.
	/// </summary>
	public static string GetLocalisedName( string databaseID )
	{
		string humanName = DictionaryManager.GetPhraseFromDefultDictionary( databaseID );
		if ( string.IsNullOrEmpty( humanName ) )
		{
			return databaseID;
		}
		return humanName.ToUpper();
	}

    /// <summary>
    /// Looks up the key databaseID + "_DESC" and falls back to the raw ID.
    /// </summary>
    public static string GetLocalisedDescription(string databaseID)
    {
        string humanName = DictionaryManager.GetPhraseFromDefultDictionary(
			databaseID + "_DESC" );
        if (string.IsNullOrEmpty(humanName))
        {
            return databaseID;
        }
        return humanName;
    }

	/// <summary>
	/// The message is formatted with the name and the removal time. The energy cost and each
	/// removal resource are shown as items, and Yes leads to OnConfirmRemove.
	/// </summary>
	private void ShowRemovePopup()
	{

		MenuLayerGenericPopup.PopupData popup = new MenuLayerGenericPopup.PopupData();

		string buildingName = GetLocalisedName();
		string popuptitle = DictionaryManager.GetPhraseFromDefultDictionary("RemoveBuildingPopupTitle");
		string popupMessage = DictionaryManager.GetPhraseFromDefultDictionary("RemoveBuildingPopupMsg");
		
		popup.m_Title = string.Format( popuptitle, buildingName );
		popup.m_Message = string.Format( popupMessage, buildingName, TaskAssignMenu.FormatTime( GetEconomyData().m_RemovalTimeSecs ) );
        popup.AddItem(RewardType.Energy, string.Empty, GetEconomyData().m_RemovalCostCoins);
		List<RequiredResource> requirements = GetEconomyData().m_RemovalResources;
		for( int i = 0; i < requirements.Count; i++ )
		{
			popup.AddItem( RewardType.Resource, requirements[i].m_ID, requirements[i].m_Amount );
		}

		popup.AddOption( "No", null , "SVG/PNG/Lozenge_Button.png");
		popup.AddOption( "Yes", OnConfirmRemove, "SVG/PNG/Lozenge_Button.png");

		GenericPopup.QueuePopup( popup );
	}

	/// <summary>
	/// The arrow's first child is pushed 100 units along local z.
	/// </summary>
	public void ShowArrow(Vector3 offset)
	{
		GameObject arrowPrefab = (GameObject)PlatformUtils.LoadResource("Prefabs/World/ClickHereArrow", typeof(GameObject));
		hintArrow = Instantiate(arrowPrefab, transform) as GameObject;
		hintArrow.transform.localPosition = offset;
		hintArrow.transform.GetChild(0).transform.localPosition = new Vector3(0, 0, -100);
	}

	/// <summary>
	/// Needs a "ContextButton(Clone)" object in the scene, because the new arrow is parented to it.
	/// Setting buttonArrow here stops Update from calling this method again.
	/// </summary>
	public void ShowButtonArrow()
	{
		GameObject buttonCanvas = GameObject.Find("ContextButton(Clone)");

		Destroy(hintArrow);
		hintArrow = null;

		if(hintArrow == null)
		{
			buttonArrow = true;
			GameObject arrowPrefab = (GameObject)PlatformUtils.LoadResource("Prefabs/World/ClickHereArrow", typeof(GameObject));
			hintArrow = Instantiate(arrowPrefab, buttonCanvas.transform) as GameObject;
			hintArrow.transform.localPosition = new Vector3(70, 20, 0);
			hintArrow.transform.localScale = new Vector3(1, 1, 1);
			hintArrow.transform.localRotation = Quaternion.Euler(0, 0, 100);

			DOTweenAnimation animComponent = hintArrow.GetComponent<DOTweenAnimation>();
			animComponent.DOPlayNext();
		}
	}

	/// <summary>
	/// Shows one Machete as the listed cost; Yes leads to OnConfirmRepair.
	/// </summary>
	private void ShowRepairPopup()
	{
		MenuLayerGenericPopup.PopupData popup = new MenuLayerGenericPopup.PopupData();
		popup.m_Title = string.Format( DictionaryManager.GetPhraseFromDefultDictionary( "RepairBuildingPopupTitle" ), GetLocalisedName() );
		popup.m_Message = string.Format( DictionaryManager.GetPhraseFromDefultDictionary( "RepairBuildingPopupMsg" ), GetLocalisedName() );
        popup.AddItem(RewardType.Resource, "Machete", 1);
		popup.AddOption( "No", null, "SVG/PNG/Lozenge_Button.png");
		popup.AddOption( "Yes", OnConfirmRepair, "SVG/PNG/Lozenge_Button.png");
		GenericPopup.QueuePopup( popup );
	}	

	public void EndRepairSpeedup( )
	{
		ShowRepairPopup( );
	}

	/// <summary>
	/// Only valid in a challenge-island scene, since it casts the scene controller to that type. A
	/// task that exactly uses up the remaining seconds still counts as enough.
	/// </summary>
	protected bool HasEnoughTime( int seconds )
	{
		SceneControllerChallengeIsland controller = SceneManager.Instance( ).GetCurrentSceneController( ) as SceneControllerChallengeIsland;			
		if ( seconds > controller.GetChallengeProgressData( ).GetSecondsLeftToday( ) )
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Returns a one-element list with a random living person who is not allocated, or null when
	/// there is none. Each call picks again, so callers that call it twice may check one person and
	/// assign another.
	/// </summary>
	public List<Person> GetRandomFreeCharacter()
	{
		List<Person> tempPeople = Jet.Singleton<PeopleManager>.Instance().GetAllPeople().FindAll((Person x) => !x.m_IsDead);
		List<Person> freePeople = new List<Person> ();
		foreach (Person person in tempPeople) {
			if(!person.IsAllocated())
				freePeople.Add(person);
		}
		if (freePeople.Count > 0) {
			List<Person> singlePerson = new List<Person> ();
			singlePerson.Add (freePeople [UnityEngine.Random.Range (0, freePeople.Count)]);
			return singlePerson;
		}
		return null;
	}

	/// <summary>
	/// Repair time is the missing fraction divided by m_RepairPerSecond, truncated to whole
	/// seconds: 60 of 100 HP at 0.01 per second gives 40 s. When the task would outlast the day, an
	/// end-of-day speed-up is offered.
	/// </summary>
	public void OnConfirmRepair( MenuLayerGenericPopup.PopupData data )
	{
		float percent = 1.0f - (m_HP / m_MaxHP);

		float time = (percent / GameSettingsDatabase.Instance().m_RepairPerSecond);

		if (GetRandomFreeCharacter () == null) {
			NoPeopleFreePopup ();
			return;
		}

		m_BuildState = BuildState.eBuildState_Repairing;
		m_RepairTask = new GameTask( this, GetRandomFreeCharacter(), (int)time );
		Analytics.StartTask( GetDatabaseID(), "repair", string.Empty );
		if ( !HasEnoughTime( m_RepairTask.GetTimeLeft() ) )
		{
			AcceleratePopup.Instance().EndofDaySpeedUp( DictionaryManager.GetPhraseFromDefultDictionary( "Repairing" ), m_RepairTask.SpeedUp,m_RepairTask );
		}
	}

	/// <summary>
	/// Tops up coins and each removal resource to exactly the amount required, for example 20 coins
	/// when holding 30 of 50, records each purchase, then runs OnConfirmRemove again, which now
	/// passes the requirement check.
	/// </summary>
	public void ConfirmBuyRemovalRequirements()
	{
		List<RequiredResource> requirements = GetEconomyData().m_RemovalResources;
		int coins = PlayerProfile.Instance().GetCoins();

		if(coins < GetEconomyData().m_RemovalCostCoins)
		{
			int amountNeeded = GetEconomyData().m_RemovalCostCoins - coins;
			PlayerProfile.Instance().AddCoins(amountNeeded);
			Analytics.BoughtResource( "energy", amountNeeded );									
		}

		for(int i=0; i<requirements.Count; ++i)
		{
			int currAmount= PlayerProfile.Instance().GetResource(requirements[i].m_ID);
			if (currAmount < requirements[i].m_Amount) {
				int amountNeeded = requirements[i].m_Amount - currAmount;
				PlayerProfile.Instance().AddResource(requirements[i].m_ID, amountNeeded);
				Analytics.BoughtResource( requirements[i].m_ID, amountNeeded );									
			}
		}

		OnConfirmRemove(null);
	}

	/// <summary>
	/// True only when the coins and every listed resource cover the current level's removal costs.
	/// </summary>
	bool HasRemovalRequirements()
	{
		List<RequiredResource> requirements = GetEconomyData().m_RemovalResources;
		if(PlayerProfile.Instance().GetCoins() < GetEconomyData().m_RemovalCostCoins)
		{
			return false;
		}

		for(int i=0; i<requirements.Count; ++i)
		{
			int resource = PlayerProfile.Instance().GetResource(requirements[i].m_ID);
			if(resource < requirements[i].m_Amount)
				return false;
		}
		return true;
	}

	/// <summary>
	/// Checks first for a free person, then for the requirements, which opens a buy popup when they
	/// are short. Only then does it start the task. Coins are spent only when the cost is positive,
	/// and only resources flagged as consumed are deducted.
	/// </summary>
	public void OnConfirmRemove(MenuLayerGenericPopup.PopupData data)
	{
		if (GetRandomFreeCharacter () != null) {
			if (!HasRemovalRequirements()) {
				AcceleratePopup.Instance ().BuyResourcePopup (GetEconomyData ().m_RemovalResources, GetEconomyData ().m_RemovalCostCoins, ConfirmBuyRemovalRequirements);
				return;
			}
		} else {
			NoPeopleFreePopup ();
			return;
		}

		Analytics.StartTask( GetDatabaseID(), "remove", string.Empty );
		m_BuildState = BuildState.eBuildState_Removing;
		m_RemoveBuildingTask = new GameTask( this, GetRandomFreeCharacter(), GetEconomyData().m_RemovalTimeSecs );

		if( GetEconomyData().m_RemovalCostCoins > 0 )
			PlayerProfile.Instance().SpendCoins( GetEconomyData().m_RemovalCostCoins );

		for(int i=0; i<GetEconomyData().m_RemovalResources.Count; ++i)
		{
			if(GetEconomyData().m_RemovalResources[i].m_Consumed)
			{
				PlayerProfile.Instance().AddResource( GetEconomyData().m_RemovalResources[i].m_ID, -GetEconomyData().m_RemovalResources[i].m_Amount);
			}
		}

		if ( !HasEnoughTime( m_RemoveBuildingTask.GetTimeLeft() ) )
		{
			AcceleratePopup.Instance().EndofDaySpeedUp( DictionaryManager.GetPhraseFromDefultDictionary( "Removing" ), m_RemoveBuildingTask.SpeedUp, m_RemoveBuildingTask );
		}
	}

	private void NoPeopleFreePopup()
	{
		MenuLayerGenericPopup.PopupData popup = new MenuLayerGenericPopup.PopupData();
		string buildingName = GetLocalisedName();
		string popuptitle = DictionaryManager.GetPhraseFromDefultDictionary( "NoPeoplePopupTitle" );
		string popupMessage = DictionaryManager.GetPhraseFromDefultDictionary( "NoPeoplePopupMsg" );

		popup.m_Title = string.Format( popuptitle, buildingName );
		popup.m_Message = string.Format( popupMessage, buildingName );

		popup.AddOption( "OK", null , "SVG/PNG/Lozenge_Button.png");

		GenericPopup.QueuePopup( popup );
	}

	/// <summary>
	/// The appended text carries an inline sprite tag for the popup's text renderer.
	/// </summary>
	private void ShowRepairSpeedup()
	{
		AcceleratePopup.Instance().SpeedUpPopup( GetLocalisedName(), DictionaryManager.GetPhraseFromDefultDictionary( "Repairing" ) + " <sprite name=Building>", m_RepairTask.SpeedUp,m_RepairTask );
	}

	/// <summary>
	/// The popup opens from the "speedup" tutorial callback, so any tutorial runs before it.
	/// </summary>
	private void ShowRemoveSpeedup()
	{
		TutorialStateMachine.Instance().TriggerTutorial("speedup", () =>
		{
			AcceleratePopup.Instance().SpeedUpPopup(GetLocalisedName(), DictionaryManager.GetPhraseFromDefultDictionary("Removing"), m_RemoveBuildingTask.SpeedUp, m_RemoveBuildingTask);
		});
	}

    public bool GetCurrentLocationValid()
    {
        return m_CurrentLocationValid;
    }

    /// <summary>
    /// True for a new building that has not been confirmed yet and for a placed building being
    /// moved.
    /// </summary>
    public bool IsBeingDragged()
    {
        return !m_PlacementConfirmed || m_BeingMoved;
    }
	
	public bool HasBeenPlaced()
	{
		return m_PlacementConfirmed;
	}

	public bool CanBeMoved()
	{
		if( GameConfig.GameCheats.CAN_MOVE_ANYTHING )
		{
			return true;
		}

		return m_CanBeMoved;
	}

	public bool CanBePlacedAnywhere()
	{
		return m_CanBuildAnywhere || GameConfig.GameCheats.CAN_BUILD_ANYWHERE;
	}

	public virtual bool IsProductionEnabled()
	{
		return !IsDestroyed();
	}

	public virtual bool CanBeSelected()
	{
		if( GameConfig.GameCheats.CAN_SELECT_ANYTHING )
		{
			return true;
		}

		return m_CanBeSelected;
	}

    /// <summary>
    /// Does nothing while waiting for the build menu. It re-tests placement every frame. When no
    /// touch is active, it confirms a valid spot, either as a new placement or by ending a move;
    /// otherwise it cancels a move, or leaves a new building flagged as misplaced. touches must
    /// hold at least one entry even with no active touch, because touches[0] is read.
    /// </summary>
    public void UpdatePlacementMode()
    {
        if (m_AwaitingPlacementConfirmation)
        {
            return;     // locked after placement
        }

        TouchData[] touches = CameraController.GetInstance().GetTouchData();
        int numTouches = CameraController.GetInstance().GetNumTouches();

        WorldObjectManager.CanPlaceBuildingResult result = WorldObjectManager.Instance().CanPlaceBuilding(this);
        bool canBePlaced = (result == WorldObjectManager.CanPlaceBuildingResult.eCanPlace);
        m_CurrentLocationValid = canBePlaced;

        WorldObjectManager.Instance().DrawPickingMarkersForCollisions(transform.position, GetGridSize(), this);

        if (numTouches <= 0)
        {
            if (canBePlaced)
            {
                if (!m_PlacementConfirmed)
                {
                    ConfirmPlacement();
                }
                else if (m_BeingMoved)
                {
                    m_BeingMoved = false;
                    OnBuildingMoved();
                }
            }
            else
            {
                // The reason text appears only on the frame the touch is released, not on every
                // frame spent in an invalid spot.
                if (touches[0].releaseThisFrame)
                {
                    switch (result)
                    {
                        case WorldObjectManager.CanPlaceBuildingResult.eCanPlace:
                            AudioManager.Instance().PlaySFX("GUI_StartAction", 1.0f, false);
                            break;
                        case WorldObjectManager.CanPlaceBuildingResult.eGroundNotFlat:
                            FloatAwayText.CreateFloatAwayText("cantPlaceBuildingNotFlat", transform.position);
                            break;
                        case WorldObjectManager.CanPlaceBuildingResult.eOutOfBounds:
                            FloatAwayText.CreateFloatAwayText("cantPlaceBuildingOutOfBounds", transform.position);
                            break;
                        case WorldObjectManager.CanPlaceBuildingResult.eOccupiedSpace:
                            FloatAwayText.CreateFloatAwayText("cantPlaceBuildingOccupiedSpace", transform.position);
                            break;
                        case WorldObjectManager.CanPlaceBuildingResult.eUnknown:
                            FloatAwayText.CreateFloatAwayText(
                                    "cantPlaceBuildingUnknown",
                                    transform.position);
                            break;
                        default:
                            break;
                    }
                }

                if (m_PlacementConfirmed) // Cancel mouse release?
                {
                    CancelPlacement();
                }
                else
                {
                    PickingMarkerManager.Instance().AddPickingArea(this, PickingMarkerManager.PickingSquareType.eInvalidLocation);
                    m_PlacedInInvalidLocation = true;
                }
            }
        }
        else
        {
            // When a misplaced building is tapped again, dragging resumes. A tap anywhere else
            // shows why the spot is invalid and cancels, which removes a building that was never
            // confirmed.
            if ( m_PlacedInInvalidLocation )
            {
                // Could have tapped a misplaced building(i.e cant place)
                Building building = CameraController.GetInstance().RayCastPick( touches[0].position );
                if ( building == this ) {
                    m_PlacedInInvalidLocation = false;
                } else {
                    switch ( result )
                    {
                        case WorldObjectManager.CanPlaceBuildingResult.eCanPlace:
                            break;
                        case WorldObjectManager.CanPlaceBuildingResult.eGroundNotFlat:
                            FloatAwayText.CreateFloatAwayText( "cantPlaceBuildingNotFlat", transform.position );
                            break;
                        case WorldObjectManager.CanPlaceBuildingResult.eOutOfBounds:
                            FloatAwayText.CreateFloatAwayText( "cantPlaceBuildingOutOfBounds", transform.position );
                            break;
                        case WorldObjectManager.CanPlaceBuildingResult.eOccupiedSpace:
                            FloatAwayText.CreateFloatAwayText( "cantPlaceBuildingOccupiedSpace", transform.position );

                            break;
                        case WorldObjectManager.CanPlaceBuildingResult.eUnknown:
                            FloatAwayText.CreateFloatAwayText( "cantPlaceBuildingUnknown", transform.position);
                            break;
                        default:
                            break;
                    }
                    CancelPlacement();
                }
            }

            // For using a touch, the touch position has to be moved slightly to make the building pop up
            // above the touch position
            if (!m_PlacedInInvalidLocation)
            {
                // Adds the camera's drag offset plus 75 pixels to the left before the terrain
                // raycast, then snaps the hit point to the footprint grid.
                Vector2 screenSpaceOffset = ( Vector2 ) touches[0].position + ( Vector2 ) CameraController.GetInstance().GetBuildingScreenSpaceDragOffset();
                Vector3 pos = WorldUtils.GetTerrainPosUnderTouch( screenSpaceOffset + new Vector2( -75 , 0 ) );
                pos = SnapToGrid(pos, m_GridSize);


                transform.position = pos;
                // Moving restarts the one-second timer, so the building first turns one second
                // after it comes to rest and then every 0.6 s after that.
                if (m_LastDragPos != pos) {
                    m_RotationTimer = 1f;
                }
				ProcessAssetRotationCycle();
                m_LastDragPos = pos;
            }
        }
    }

	/// <summary>
	/// Turns the asset by 90 degrees each time the timer runs out, wrapping at 360, so 270 becomes
	/// 0. It only runs when the building may be rotated or the move-anything cheat is on.
	/// </summary>
	private void ProcessAssetRotationCycle( )
	{
		if( GameConfig.GameCheats.CAN_MOVE_ANYTHING || m_CanPlayerRotate )
		{
			m_RotationTimer -= Time.deltaTime;
			if ( m_RotationTimer <= 0f )
			{
				float assetRotation = GetAssetRotation( );
				assetRotation += 90.0f;
				if ( assetRotation >= 360.0f )
				{
					assetRotation -= 360.0f;
				}
				SetAssetRotation( assetRotation );
				m_RotationTimer = 0.6f;
			}
		}			
    }

	public bool IsPlacedInInvalidLocation()
	{
		return m_PlacedInInvalidLocation;
	}

	/// <summary>
	/// Placement effects play only for buildings the player placed, and the new position is flagged
	/// for saving.
	/// </summary>
	public virtual void OnBuildingMoved( )
	{
		if( m_WasPlacedByPlayer )
		{
			ObjectPlacedEffects();
		}

		SaveDataDirty();
	}

    /// <summary>
    /// Locks placement until the player confirms or cancels. Free builds confirm at once with no
    /// people and a 1 second task. Otherwise the task menu later calls OnBuildConfirmed or
    /// OnBuildCancel.
    /// </summary>
    public void ConfirmPlacement()
    {
        m_AwaitingPlacementConfirmation = true;

        EconomyLevelData newLevelData = EconomyDatabase.Instance().GetEntry(m_DatabaseID, m_Level);

        // The build is considered free if the free build cheat is on, if the building
        // is a HarvestBuilding or if the building is a GatherBuilding
        if (GameConfig.GameCheats.BUILD_MENU_IS_FREE || GetType() == typeof(HarvestBuilding) || GetType() == typeof(GatherBuilding))
        {
            OnBuildConfirmed(new List<Person>(), 1);
        }
        else
        {
            TaskAssignMenu.Instance().AssignBuildOrUpgradeTask(OnBuildConfirmed, OnBuildCancel, newLevelData, m_DatabaseID);
        }

        OnBuildingMoved();

        TriggerScalePop();
        SaveDataDirty();
    }

	public void OnBuildCancel()
	{
		CancelPlacement();
	}

    /// <summary>
    /// Finishes the placement and starts the build task. SetLevel(1) resets HP when the level
    /// differs. The target level is set to 1, and an end-of-day speed-up is offered when the build
    /// would outlast the day.
    /// </summary>
    public void OnBuildConfirmed(List<Person> peopleSelected, int timeRequired)
    {
        m_AwaitingPlacementConfirmation = false;
        m_PlacementConfirmed = true;
        OnBuildingMoved();

        m_BuildState = BuildState.eBuildState_Building;
        m_BuildUpgradeTask = new GameTask(this, peopleSelected, timeRequired);

        SetLevel(1);
        m_BuildTargetLevel = 1;
        m_AssetsInvalid = true;
        SaveDataDirty();

        Analytics.StartTask( GetDatabaseID(), "build", string.Empty );
		if ( !HasEnoughTime( m_BuildUpgradeTask.GetTimeLeft() ) )
		{
			AcceleratePopup.Instance().EndofDaySpeedUp( DictionaryManager.GetPhraseFromDefultDictionary( "Building" ), m_BuildUpgradeTask.SpeedUp, m_BuildUpgradeTask );
		}

		ObjectPlacedEffects();
    }

	/// <summary>
	/// The particle effect is created once, with its emitter box sized to the footprint, and
	/// replayed on later calls. The sound plays every time.
	/// </summary>
	private void ObjectPlacedEffects()
	{
		if( placeEffect == null )
		{
			GameObject buildingPlacedEffect = (GameObject)PlatformUtils.LoadResource("Prefabs/Effects/PlaceEffect", typeof(GameObject));
			if(buildingPlacedEffect)
			{
				placeEffect = Instantiate( buildingPlacedEffect, transform );

				var shape = placeEffect.GetComponent<ParticleSystem>( ).shape;

				Vector3 boxSize = new Vector3( GetGridSize( ).x, GetGridSize( ).y, 1.0f );
				shape.box = boxSize;
			}
		}
		else
		{
			var particles = placeEffect.GetComponent<ParticleSystem>( );
			if ( particles )
				particles.Play( );
		}

		AudioManager.Instance().PlaySFX("GUI_StartAction", 1.0f, false);
	}

	public void OnBuildCanceled()
	{
		CancelPlacement();
		SaveDataDirty();
	}

    public void StartUpgrade()
    {
        UnityEngine.Debug.LogError("TODO!");
    }

    /// <summary>
    /// A building that was never confirmed is removed. A building being moved returns to its
    /// pre-move position. A placed, resting building only has the lock cleared.
    /// </summary>
    public void CancelPlacement()
    {
        // A building given up stays locked until it is gone at the end of the frame, so its
        // Update later in this frame does not confirm it again.
        m_AwaitingPlacementConfirmation = !m_PlacementConfirmed;
        if (!m_PlacementConfirmed)
        {
            Jet.Singleton<WorldObjectManager>.Instance().RemoveBuilding(this);
        }
        else if (m_BeingMoved)
        {
            m_BeingMoved = false;
            transform.position = m_PreMovePosition;
        }
		SaveDataDirty();
    }

	private int m_LastUpdateTimeCheck = -1;	// Last time we checked if the building has been in an active state, and if we may need to requeue NPs

    /// <summary>
    /// Picks the prefab in this order: the target level's UnderConstructionAsset during any build
    /// state; DamagedPrefab when destroyed, which overrides the first; AssetPrefab otherwise. It
    /// then replaces the current asset, applies tints, materials, the shadow material and navmesh
    /// carving, and finally calls OnAssetsReloaded.
    /// </summary>
    public void RefreshAssets()
    {
		SaveDataDirty();

        string newAsset = string.Empty;

        if (m_BuildState == BuildState.eBuildState_BuildCompleteWaitingForHarvest || 
			m_BuildState == BuildState.eBuildState_UpgradeCompleteWaitingForHarvest || 
			m_BuildState == BuildState.eBuildState_Building || 
			m_BuildState == BuildState.eBuildState_Upgrading )
        {
            // The null-coalescing fallback means newAsset is never null from here on, so the
            // Length checks below are enough.
            newAsset = ( string )GetDatabaseObjectProperty("UnderConstructionAsset", m_BuildTargetLevel) ?? string.Empty;
            if (newAsset != null && newAsset.Length > 0)
            {
                m_UsingUnderConstructionAsset = true;
                if (m_UnderConstructionAssetToRemove)
                {
                    Destroy(m_UnderConstructionAssetToRemove);
                    m_UnderConstructionAssetToRemove = null;
                }
            }
        }
        else
        {
            // Leaving construction: the current under-construction asset is parked for Update to
            // shrink, and the grow-in of the finished asset restarts from zero.
            if (m_UsingUnderConstructionAsset)
            {
                m_UnderConstructionAssetToRemove = m_RenderAsset;
                m_ScaleInModifier = 0;
            }
            m_UsingUnderConstructionAsset = false;
        }

        if ( IsDestroyed())
        {
            JToken damagedAsset = GetDatabaseObjectProperty("DamagedPrefab", m_Level);
            if ( damagedAsset != null )
            {
                string assetName = damagedAsset.ToString();
                if ( string.IsNullOrEmpty( assetName ) == false )
                {
                    newAsset = assetName;
                }
            }
        }

		if (m_RenderAsset != null) {
			// No stored reference to the under construction asset - 
			// we don't want to destroy it just yet.
			if (m_RenderAsset != m_UnderConstructionAssetToRemove)
			{
				Destroy(m_RenderAsset);
			}
			m_RenderAsset = null;
			m_RenderAssetEnabled = false;
		}

        // AssetPrefab must exist in the database object, because its value is converted to a
        // string without a null check.
        if (newAsset.Length <= 0 )
        {
            newAsset = GetDatabaseObjectProperty( "AssetPrefab" ).ToString();
        }

		string assetMaterialName = GetDatabaseObjectString("Material");
		Material assetMaterial = null;
		if (assetMaterialName.Length > 0)
		{
			assetMaterial = Resources.Load(assetMaterialName) as Material;
		}

        // Recorded for ProcessAssetsState, which rebuilds the asset once destroyed status and this
        // flag disagree.
        m_UsingDamagedAsset = IsDestroyed();

        GameObject assetPrefab = (GameObject)PlatformUtils.LoadResource(newAsset, typeof(GameObject));
        if (assetPrefab != null)
        {
            // Created at the origin and then parented and zeroed locally, so it sits on the pivot
            // with the stored yaw.
            m_RenderAsset = Instantiate(assetPrefab, new Vector3(), Quaternion.identity);
            m_RenderAssetEnabled = true;
            m_AssetDefaultScale = m_RenderAsset.transform.localScale;
        }

        if (m_RenderAsset != null)
        {
            m_RenderAsset.transform.parent = transform;
            m_RenderAsset.transform.localPosition = new Vector3();

            SetAssetRotation(m_AssetRotationY);

            Renderer[] renderers = m_RenderAsset.GetComponentsInChildren<Renderer>();
            // Unconfirmed placements are tinted dark, and damaged buildings somewhat darker.
            // Reading Renderer.material makes a per-renderer material instance, so each tint
            // affects only this building.
            if (!m_PlacementConfirmed)
            {
                for (int i = 0; i < renderers.Length; i++)
                {
                    renderers[i].material.SetColor("_Color", new Color(0.2f, 0.1f, 0.1f));
                }
            }
            else if (m_UsingDamagedAsset)
            {
                for (int i = 0; i < renderers.Length; i++)
                {
                    renderers[i].material.SetColor("_Color", new Color(0.3f, 0.2f, 0.2f));
                }
            }

			if (assetMaterial != null)
			{
				for (int i = 0; i < renderers.Length; i++)
				{
					// Only materials whose names start with "Mat_Build" are replaced by the
					// database's Material entry; every other material keeps its own.
					if (renderers[i].material.name.StartsWith("Mat_Build")) 
					{
						renderers[i].material = assetMaterial;
					}
				}
			}

            for ( int i = 0; i < renderers.Length; ++i )
            {
                if ( renderers[i].gameObject.name.Contains( "Shadow" ) )
                {
                    if ( s_ShadowMat == null )
                        s_ShadowMat = Resources.Load("BuildingMaterials/Mat_ShadowPlane") as Material;

                    renderers[i].material = s_ShadowMat;
                }

            }

            NavMeshObstacle[] navMeshObstacles = m_RenderAsset.GetComponentsInChildren<NavMeshObstacle>();
            for (int i = 0; i < navMeshObstacles.Length; i++)
            {
                navMeshObstacles[i].carving = true;
            }
        }

        m_AssetsInvalid = false;

        OnAssetsReloaded();
    }

    protected virtual void OnAssetsReloaded()
    {

    }

    /// <summary>
    /// Loaded on first use and shared by the renderers of every building whose object name contains
    /// "Shadow".
    /// </summary>
    private static Material s_ShadowMat = null;

    /// <summary>
    /// Shadows are on only for a confirmed building in a valid spot that is not moving and whose
    /// IsActive is true. A change switches the asset between layers 9 and 0 and regenerates
    /// shadows. With no asset, the state resets, so the next asset counts as a change.
    /// </summary>
    public void RefreshShadowState()
    {
        if ( m_RenderAsset == null )
        {
            m_ShadowsOn = false;     // Reset shadow state on reload
            return;
        }

        // A new building may not be active before it is placed,
        // so shadows are only generated once it is confirmed in a valid location.
        bool active = m_PlacementConfirmed && !m_PlacedInInvalidLocation && !m_BeingMoved && IsActive;

        if ( active != m_ShadowsOn )
        {
            m_ShadowsOn = active;
            if ( m_ShadowsOn )
            {
                // Turned On the shadow buildings
                SetLayerRecursively( m_RenderAsset, 9 );
            }
            else
            {
                SetLayerRecursively( m_RenderAsset, 0 );
            }

            // Regen shadows
            ShadowCamera.Instance().GenerateShadows();
        }
    }

    /// <summary>
    /// Sets the layer on the object and on every descendant, depth first.
    /// </summary>
    private void SetLayerRecursively(GameObject obj, int newLayer)
    {
        if (null == obj)
        {
            return;
        }

        obj.layer = newLayer;

        foreach (Transform child in obj.transform)
        {
            if (null == child)
            {
                continue;
            }
            SetLayerRecursively(child.gameObject, newLayer);
        }
    }

	/// <summary>
	/// True in any of the four waiting-for-harvest states and when a special task has finished.
	/// UpdateHarvestButtons and OnHarvestButton rely on it.
	/// </summary>
	public virtual bool HasHarvestAction()
	{
		if(m_BuildState == BuildState.eBuildState_BuildCompleteWaitingForHarvest)
		{
			return true;
		}

		if( m_BuildState == BuildState.eBuildState_UpgradeCompleteWaitingForHarvest)
		{
			return true;
		}

		if( m_BuildState == BuildState.eBuildState_RemoveCompleteWaitingForHarvest)
		{
			return true;
		}

		if(m_BuildState == BuildState.eBuildState_RepairCompleteWaitingForHarvest)
		{
			return true;
		}

		if ( m_SpecialTask != null && m_SpecialTask.IsFinished( ) )
		{
			return true;
		}

		return false;
	}

	public virtual string GetHarvestAction()
	{
		return string.Empty;
	}

	public bool HasUpgradeAction()
	{
		return m_BuildState == BuildState.eBuildState_UpgradeCompleteWaitingForHarvest;
	}

	/// <summary>
	/// Grants the level's premium removal reward, if any, before removing the building.
	/// </summary>
	public virtual void RemoveBuilding( )
	{
		TriggerPlacementVFX();
		if ( GetEconomyData( ).m_RemovalRewardPremium > 0 )
		{
			PlayerProfile.Instance( ).SetPremiumCoins( PlayerProfile.Instance( ).GetPremiumCoins( ) + GetEconomyData( ).m_RemovalRewardPremium );
			ParticleRewardController.Instance( ).MettleParticles( GetEconomyData( ).m_RemovalRewardPremium );
		}
		Jet.Singleton<WorldObjectManager>.Instance().RemoveBuilding( this );
	}

	/// <summary>
	/// Event handler for another building being moved. An auto-sell building sells itself when the
	/// moved building reports an overlap with this footprint; the check runs on the moved building,
	/// which reports none if it is auto-sell itself.
	/// </summary>
	private void OnBuildingMovedEvent( object o = null )
	{
		if( o != null ) 
		{
			Building building = o as Building;
			if ( building != null && building != this ) 
			{
				if ( m_AutoSell && building.CheckForGridCollision( transform.position, GetGridSize(), false ) )
				{
					SellBuilding( );
				}
			}
		}
	}

	/// <summary>
	/// Refunds the current level's coin, premium and resource build costs in full, removes the
	/// building, and clears the pending-removal flag.
	/// </summary>
	public void RefundBuilding()
	{
				
		Analytics.CancelTask( GetDatabaseID(), "build" );

		int energy = GetEconomyData().BuildCostCoins;
		int premium = GetEconomyData().BuildCostPremium;
		List<RequiredResource> resources  = GetEconomyData().m_Resources;

		PlayerProfile.Instance().SetCoins(PlayerProfile.Instance().GetCoins() + energy);
		PlayerProfile.Instance().SetPremiumCoins(PlayerProfile.Instance().GetPremiumCoins() + premium);
		for (int i = 0; i < resources.Count; ++i)
		{
			RequiredResource resource = resources[i];
			PlayerProfile.Instance().AddResource(resource.m_ID, resource.m_Amount);
		}

		Jet.Singleton<WorldObjectManager>.Instance().RemoveBuilding(this);
		m_removeBuilding = false;
	}

	/// <summary>
	/// Checked in this order: repair, removal, harvest, crafting, gather. Cancelling a repair or
	/// removal refunds nothing and returns to Idle. Harvest and crafting refund the coin cost and
	/// any consumed resources, and gather refunds the gather energy cost. The special-task branches
	/// need m_SpecialTask to be set.
	/// </summary>
	public void RefundTask()
	{
		int coinsRefunded = 0;
		List<RequiredResource> refundedResources = null;

		if(m_RepairTask != null)
		{
			Analytics.CancelTask( GetDatabaseID(), "repair" );
			m_RepairTask.RemoveTask();
			m_RepairTask = null;
			m_BuildState = BuildState.eBuildState_Idle;
			return;
		}
		else if(m_RemoveBuildingTask != null)
		{
			Analytics.CancelTask( GetDatabaseID(), "remove" );
			m_RemoveBuildingTask.RemoveTask();
			m_RemoveBuildingTask = null;
			m_BuildState = BuildState.eBuildState_Idle;
			return;
		}
		else if( HarvestDatabase.Instance().GetEntry( m_SpecialTask.m_TaskID ) != null )
		{
			Analytics.CancelTask( GetDatabaseID(), "harvest" );
			HarvestTask harvestTask = HarvestDatabase.Instance().GetEntry( m_SpecialTask.m_TaskID );
			coinsRefunded = harvestTask.m_CostCoins;
			refundedResources = harvestTask.m_Resources;
		}
		else if( CraftingDatabase.Instance().GetEntry( m_SpecialTask.m_TaskID ) != null )
		{
			Analytics.CancelTask( GetDatabaseID(), "craft" );
			CraftingTask craftingTask = CraftingDatabase.Instance().GetEntry( m_SpecialTask.m_TaskID );
			coinsRefunded = craftingTask.m_CostCoins;
			refundedResources = craftingTask.m_Resources;
		}
		else if( GetType() == typeof( GatherBuilding ) )
		{
			Analytics.CancelTask( GetDatabaseID(), "gather" );
			coinsRefunded = GameSettingsDatabase.Instance().m_GatherEnergyCost;
		}

		PlayerProfile.Instance( ).SetCoins( PlayerProfile.Instance( ).GetCoins( ) + coinsRefunded );

		if( refundedResources != null )
		{
			for( int i = 0; i < refundedResources.Count; i++)
			{
				RequiredResource resource = refundedResources[i];
				if( resource.m_Consumed)
				{
					PlayerProfile.Instance( ).AddResource( resource.m_ID, resource.m_Amount );
				}
			}
		}

		m_SpecialTask.RemoveTask();	
		m_SpecialTask = null;
	}

    public virtual void SellBuilding()
    {
        WorldObjectManager.Instance().RemoveBuilding(this);
    }

    /// <summary>
    /// The callback can run after a tutorial, so it checks again that this building is still
    /// selected and still has build time left.
    /// </summary>
    public void ConfirmSpeedUpBuild()
    {
        TutorialStateMachine.Instance().TriggerTutorial("speedup", () =>
        {
            if (Jet.Singleton<WorldObjectManager>.Instance().GetSelectedBuilding() == this && GetBuildTimeLeft() > 0)
            {
                AcceleratePopup.Instance().SpeedUpPopup(GetLocalisedName(), DictionaryManager.GetPhraseFromDefultDictionary("Building") + " <sprite name=Building>", m_BuildUpgradeTask.SpeedUp, m_BuildUpgradeTask);
            }
        });
    }

	/// <summary>
	/// A cancel during any build state is deferred through m_removeBuilding for ProcessBuildState;
	/// other tasks are refunded at once. A Task_Finished event fires either way.
	/// </summary>
	public void CancelTask()
	{
		if( IsInBuildOrUpgradeState() )
		{
			m_removeBuilding = true;
		}
		else
		{
			RefundTask();
		}
        EventManager.Instance().TriggerEvent("Task_Finished", this);
        SaveDataDirty();
	}

	public void CompleteUpgrade()
	{
		CompleteBuild();
	}

	/// <summary>
	/// Sets m_Level directly from the target level rather than through SetLevel, so m_MaxHP keeps
	/// its previous value and HP is refilled to it. Each person on the task gains the level's build
	/// skill, then the task is removed.
	/// </summary>
	public void CompleteBuild()
	{
		if ( m_WasPlacedByPlayer ) 
		{
			TriggerPlacementVFX();
		}

		m_BuildState = BuildState.eBuildState_Idle;
		m_AssetsInvalid = true;
		m_Level = m_BuildTargetLevel;

		if( m_BuildUpgradeTask != null )
		{
			if( GetEconomyData() != null )
			{
				List<Person> taskers = m_BuildUpgradeTask.GetPeople();
				for(int i = 0; i < taskers.Count; i++)
				{
					taskers[i].AddToSkillLevel(GetEconomyData().m_BuildSkillRequired, (int)GetEconomyData().m_SkillEarned);
				}
			}
			m_BuildUpgradeTask.RemoveTask();
		}

		m_BuildUpgradeTask = null;
		m_HP = m_MaxHP;

		SaveDataDirty();

		AudioManager.Instance().PlaySFX( "MoraleBoost", 1.0f, false );
        EventManager.Instance().TriggerEvent("build_complete", null);
    }

	/// <summary>
	/// Resolves whichever waiting state the building is in and returns true, or returns false when
	/// none applies. Build and upgrade complete, removal removes the building, and repair refills
	/// HP, awards skill and returns to Idle.
	/// </summary>
	public virtual bool Harvest()
	{
		AudioManager.Instance().PlaySFX( "GUI_Select", 1.0f, false );
		SaveDataDirty();
        if (m_BuildState == BuildState.eBuildState_BuildCompleteWaitingForHarvest || m_BuildState == BuildState.eBuildState_UpgradeCompleteWaitingForHarvest)
		{
			TriggerScalePop();
            CompleteBuild();
            return true;
		}
		else if (m_BuildState == BuildState.eBuildState_RemoveCompleteWaitingForHarvest)
		{
			RemoveBuilding();
            return true;
		}
		else if (m_BuildState == BuildState.eBuildState_RepairCompleteWaitingForHarvest)
		{
			// When a repair task exists, its people gain the repair skill before the task is
			// removed and the state returns to Idle.
			m_HP = m_MaxHP;

			if( m_RepairTask != null )
			{
				List<Person> taskers = m_RepairTask.GetPeople();
				for(int i = 0; i < taskers.Count; i++)
				{
					taskers[i].AddToSkillLevel("Building", GameSettingsDatabase.Instance().m_BuildSkillEarnedForRepairComplete );
				}

				if(m_RepairTask!=null)
				{
					m_RepairTask.RemoveTask();
					m_RepairTask = null;
					m_BuildState = BuildState.eBuildState_Idle;
				}
				canCreateRepairProgressbar = true;
			}
			SaveDataDirty();
            return true;
		}
        return false;

	}

    /// <summary>
    /// Invincible buildings, with zero max HP, are never damaged. For example, with a threshold of
    /// 0.5, 100 of 200 HP counts as damaged.
    /// </summary>
    public bool IsDamaged()
    {
        return (m_MaxHP > 0.0f) && m_HP <= m_MaxHP * GameSettingsDatabase.Instance().m_BuildingDamageThreshold;
    }

	public void AttemptRepair()
	{
		SaveDataDirty();
        if (IsInvicible())
        {
            return;
        }

	}
	/// <summary>
	/// Records the position to restore on cancel and to save during the drag. IsBeingDragged
	/// becomes true.
	/// </summary>
	public void StartMoveDrag()
	{
		m_BeingMoved = true;
		m_PreMovePosition = transform.position;
		AudioManager.Instance().PlaySFX( "SFX_Pickup", 1.0f, false );
	}

	/// <summary>
	/// Requests an autosave only when the scene controller is an island controller; the dirty flag
	/// is set either way.
	/// </summary>
	protected void SaveDataDirty()
	{
        SceneControllerIslandBase ctrl = SceneManager.Instance().GetCurrentSceneController() as SceneControllerIslandBase;
        if (ctrl != null)
        {
            ctrl.RequestAutoSave();
        }

		m_SaveDataDirty = true;
	}

	/// <summary>
	/// Only confirmed placements are written to save data.
	/// </summary>
	public bool CanGoIntoSaveGame()
	{
		return m_PlacementConfirmed;
	}

	public string Serialize()
	{
		return SerializeJO().ToString();
	}

	/// <summary>
	/// Writes the ID, x/z position, level, state id and rotation. HP is written under both "HP"
	/// and, when not invincible, "hp". BuildTargetLevel is written only during build states. Each
	/// existing task serialises itself. The derived-class Serialize runs last, so it can add or
	/// replace keys.
	/// </summary>
	protected JObject SerializeJO()
	{
		m_SaveDataDirty = false;
		m_JSONObject = new JObject();
		m_JSONObject[ "DatabaseID" ] = GetDatabaseID();
		Vector3 pos = GetSavePos();
		m_JSONObject[ "XPos" ] = pos.x;
		m_JSONObject[ "ZPos" ] = pos.z;
		m_JSONObject[ "level" ] = m_Level;		
		m_JSONObject[ "BuildState" ] = GetBuildStateID( m_BuildState );
		m_JSONObject[ "HP" ] = m_HP;
		m_JSONObject[ "AssetRotationY" ] = m_AssetRotationY;
		if( !m_IsInvicible )
		{
			m_JSONObject[ "hp" ] = m_HP;
		}

		if ( m_BuildUpgradeTask != null ) 
		{
			m_JSONObject[ "BuildUpgradeTask" ] = m_BuildUpgradeTask.Serialize();
		}

		switch ( m_BuildState )
		{
			case BuildState.eBuildState_NotPlaced:
			{
				break;
			}
			case BuildState.eBuildState_Building:
			case BuildState.eBuildState_BuildCompleteWaitingForHarvest:
			case BuildState.eBuildState_Upgrading:
			case BuildState.eBuildState_UpgradeCompleteWaitingForHarvest:
			{
				m_JSONObject[ "BuildTargetLevel" ] = m_BuildTargetLevel;
				break;
			}
			case BuildState.eBuildState_Removing:
			case BuildState.eBuildState_RemoveCompleteWaitingForHarvest:
			case BuildState.eBuildState_Repairing:
			case BuildState.eBuildState_RepairCompleteWaitingForHarvest:
			{
				break;
			}
			case BuildState.eBuildState_Idle:
			case BuildState.eBuildState_Count:
			{
				break;
			}
		}
		if( m_RepairTask != null ) 
		{
			m_JSONObject[ "RepairTask" ] = m_RepairTask.Serialize();
		}

		if ( m_RemoveBuildingTask != null )
		{
			m_JSONObject[ "RemoveBuildingTask" ] = m_RemoveBuildingTask.Serialize();
		}

		if (m_SpecialTask != null)
		{
			m_JSONObject[ "SpecialTask" ] = m_SpecialTask.Serialize();
		}

		Serialize( ref m_JSONObject );
		return m_JSONObject;
	}

	protected virtual void Serialize( ref JObject data )
	{
	}

	/// <summary>
	/// Returns null for a missing key rather than throwing, so callers test the result.
	/// </summary>
	protected JToken GetProperty( JToken source, string fullID )
	{
		return source[ fullID ];
	}
	
	/// <summary>
	/// SetLevel runs first, because it resets HP to max; saved HP is applied after it. SetLevel
	/// also re-reads the database object, so SetDatabaseObject must have run before this. Position
	/// is not read here.
	/// </summary>
	public virtual void DeSerialize( JToken data )
	{
		m_PlacementConfirmed = true;
		JToken levelToken = GetProperty( data, "level" );
		
		if ( levelToken != null )
		{ 
            SetLevel((int)levelToken);
		}
		else
		{
			SetLevel( 1 );
		}
		JToken savedHP = GetProperty( data, "hp" );

		if ( savedHP != null )
		{ 
			m_HP =( float )savedHP;
		}
		else
		{
			m_HP = m_MaxHP;
		}

        
		JToken savedBuildState = GetProperty( data, "BuildState" );
		
		if ( savedBuildState != null )
		{ 
			// An unrecognised id becomes eBuildState_Count, which ProcessBuildState leaves
			// untouched.
			m_BuildState = GetBuildStateFromID(savedBuildState.ToString() );
		}
		else
		{
			m_BuildState = BuildState.eBuildState_Idle;
		}
		
		if(data["RepairTask"]!=null)
		{
			m_RepairTask = new GameTask(data["RepairTask"], this);
		}
		
		if(data["BuildUpgradeTask"]!=null)
		{
			m_BuildUpgradeTask = new GameTask(data["BuildUpgradeTask"],this);
		}
		
		if(data["RemoveBuildingTask"]!=null)
		{
			m_RemoveBuildingTask = new GameTask(data["RemoveBuildingTask"],this);
		}
		
		if(data["SpecialTask"]!=null)
		{
			m_SpecialTask = new GameTask(data["SpecialTask"],this);
		}
		
		JToken expansionLevelToken = GetProperty( data, "BuildTargetLevel" );
		if(expansionLevelToken != null)	
		{
			m_BuildTargetLevel = (int)expansionLevelToken;
		}
		
		JToken assetRotToken = GetProperty( data, "AssetRotationY" );
		if(assetRotToken != null)	
		{
			// Stored even before any asset exists; RefreshAssets applies it when it builds the
			// asset.
			SetAssetRotation( (float)assetRotToken);
		}

		// Read after "hp", so a saved "HP" value is the one that takes effect.
		JToken savedhp = GetProperty( data, "HP" );
		if(savedhp != null)
		{
			m_HP =(float) savedhp;
		}

		SaveDataDirty();
	}

    /// <summary>
    /// Returns "Building" and "Upgrading" for those states, "Repairing" for the grouped cases, and
    /// an empty string for all other states.
    /// </summary>
    public string GetStatusText()
    {
        switch( m_BuildState)
        {
            case BuildState.eBuildState_NotPlaced:
                break;
            case BuildState.eBuildState_Building:
                return "Building";
            case BuildState.eBuildState_BuildCompleteWaitingForHarvest:
                break;
            case BuildState.eBuildState_Idle:
                break;
            case BuildState.eBuildState_Upgrading:
                return "Upgrading";
            case BuildState.eBuildState_UpgradeCompleteWaitingForHarvest:
            case BuildState.eBuildState_Repairing:
            case BuildState.eBuildState_Count:
                return "Repairing";
            default:
                break;
        }
        
        return string.Empty; 
    }

	/// <summary>
	/// These short ids are written to save data and matched by GetBuildStateFromID, so each must
	/// stay unique and unchanged.
	/// </summary>
	public static string GetBuildStateID( BuildState bs)
	{
		switch ( bs )
		{
			case BuildState.eBuildState_NotPlaced:
			{
				return "NP";
			}
			case BuildState.eBuildState_Building:
			{
				return "BUILDING";
			}
			case BuildState.eBuildState_BuildCompleteWaitingForHarvest:
			{
				return "BUILDHARVEST";
			}
			case BuildState.eBuildState_Idle:
			{
				return "IDLE";
			}
			case BuildState.eBuildState_Upgrading:
			{
				return "UPG";
			}
			case BuildState.eBuildState_UpgradeCompleteWaitingForHarvest:
			{
				return "UPGHARVEST";
			}
			case BuildState.eBuildState_Removing:
			{
				return "REMOVING";
			}
			case BuildState.eBuildState_RemoveCompleteWaitingForHarvest:
			{
				return "REMOVEHARVEST";
			}
			case BuildState.eBuildState_Repairing:
			{
				return "REPAIRING";
			}
			case BuildState.eBuildState_RepairCompleteWaitingForHarvest:
			{
				return "REPAIRHARVEST";
			}
			case BuildState.eBuildState_Count:
			default:
			{
				UnityEngine.Debug.LogError("INVALID BUILD STATE : DOES THE ENUM MATCH THE LOOKUP FUNCTION?");
				break;
			}
		}
		return string.Empty;
	}

	/// <summary>
	/// Linear search over the real states; an unknown or empty id returns eBuildState_Count.
	/// </summary>
	public BuildState GetBuildStateFromID( string id )
	{
		for( int i = 0; i < (int)BuildState.eBuildState_Count; i++ )
		{
			string currentID = GetBuildStateID( (BuildState)i );
			if( currentID == id )
			{
				return (BuildState)i;
			}
		}
		return BuildState.eBuildState_Count;
	}	

	public BuildState GetBuildState()
	{
		return m_BuildState;
	}

    /// <summary>
    /// Stores the yaw even without an asset, so a later RefreshAssets can apply it.
    /// </summary>
    public virtual void SetAssetRotation( float y )
    {
        m_AssetRotationY = y;
        if ( m_RenderAsset != null )
        {
            m_RenderAsset.transform.localRotation = Quaternion.Euler( 0.0f, m_AssetRotationY, 0.0f );         
        }
    }

    public float GetAssetRotation()
    {
        return m_AssetRotationY;
    }

    /// <summary>
    /// Selecting a building that is waiting for a build or upgrade harvest collects it at once.
    /// Deselecting restores the default scale that ProcessAssetsState's wobble overwrites. Either
    /// way a clicked or unclicked event fires.
    /// </summary>
    public void SetSelected( bool selected, bool triggerMenu = true )
    {
        m_IsSelected = selected;
        if ( m_IsSelected )
        {
			if ( m_BuildState == BuildState.eBuildState_BuildCompleteWaitingForHarvest || m_BuildState == BuildState.eBuildState_UpgradeCompleteWaitingForHarvest )
			{
				Harvest( );
			}
			
			if ( triggerMenu )
			{
				ShowWhenSelected();
            }
        }
        else
        {
            transform.localScale = m_DefaultScale;
            CancelSelected();
        }

        if (m_IsSelected)
        {
            EventManager.Instance().TriggerEvent("Building_Clicked", this);
        }
        else
        {
            EventManager.Instance().TriggerEvent("Building_Unclicked", this);
        }
    }

    protected virtual void ShowWhenSelected()
    {

    }

    protected virtual void CancelSelected()
    {

    }

    /// <summary>
    /// Checked in priority order. Removal workers at the building use the build animation, except
    /// at the two listed decoration IDs. Repair workers at the building also use it. Any build
    /// state uses the hammer, and HarvestWood uses the second build animation.
    /// </summary>
    public virtual AnimationMappings.AnimationID GetAIInteractionAnimation( Person person )
	{
		if ( m_BuildState == BuildState.eBuildState_Removing && m_DatabaseID != "FlowersDecor2x2" && m_DatabaseID != "FlowerDecor1x1" && m_RemoveBuildingTask != null && m_RemoveBuildingTask.GetPeople().Contains( person ) && person.IsAtAllocatedBuilding() ) 
		{
			return AnimationMappings.AnimationID.Interact_Build;
		}

        if ( m_BuildState == BuildState.eBuildState_RepairCompleteWaitingForHarvest || m_BuildState == BuildState.eBuildState_Repairing )
        {
            if ( person.IsAtAllocatedBuilding() ) {
                return AnimationMappings.AnimationID.Interact_Build;
            }
        }
		if ( IsInBuildOrUpgradeState() )
		{
			return AnimationMappings.AnimationID.Interact_WithHammer;
		}
		
		if( m_SpecialTask != null && m_SpecialTask.m_TaskID == "HarvestWood" )
		{
			return AnimationMappings.AnimationID.Interact_Build2;
		}
			
		return AnimationMappings.AnimationID.Interact;
	}

    public float GetHP()
    {
        return m_HP;
    }

	public float GetMaxHP()
	{
		return m_MaxHP;
	}

	public bool IsInvicible()
	{
		return m_IsInvicible;
	}

    /// <summary>
    /// Returns the health of building(including decorations
    /// ) as a percent(0-1).
    /// </summary>
    /// <returns>The health as a percent</returns>
    public float GetHealthPercent()
	{
		// Invincible buildings report full health, which also avoids dividing by a zero max HP.
		if( m_IsInvicible )
			return 1.0f;

		return Mathf.Clamp( m_HP / m_MaxHP, 0.0f, 1.0f );
	}

    /// <summary>
    /// Returns what percent that the health bar should be, since the
    /// health bar is not shown if its not under GameSettingsDatabase.Instance().m_DamageBarHidden percentage
    /// </summary>
    /// <returns>The health bar percent</returns>
    public float GetHealthBarPercent()
    {
        if (m_IsInvicible)
            return 1.0f;

        float percentHealth = GetHealthPercent();
        // Dividing by this factor rescales the bar; at 1 it simply clamps the health fraction,
        // while at 0.75, for example, 0.6 health would show as 0.8.
        float scaleFactor = 1.0f;       // 1 if x out of 1, .75 if x out of  .75;
        if( percentHealth > scaleFactor)
        {
            return 1;
        }
        if (percentHealth < 0)
        {
            return 0;
        }
        return percentHealth / scaleFactor;
    }

	public virtual bool ShouldApplyProductionPenaltyWhenDamaged()
	{
		return false;
	}

	/// <summary>
	/// Only Idle, non-invincible buildings take damage, and HP never drops below zero: 30 HP taking
	/// 50 ends at 0.
	/// </summary>
	public void ApplyDamage( float hp )
	{
		if( m_IsInvicible )
			return;

        if (m_BuildState != BuildState.eBuildState_Idle)
        {
            return;                     // Dont apply damage to not completed buildings, nature decorations etc. Oh and the church..
        }

		m_HP -= hp;
		if ( m_HP < 0.0f )
		{
			m_HP = 0.0f;
		}
		SaveDataDirty();
	}

	public bool IsBeingRepaired()
	{
		return ( m_RepairTask != null ); 
	}

	/// <summary>
	/// With no repair task, this is true only when the building is not damaged. With one, it
	/// depends on whether a person on the task is at the building.
	/// </summary>
	public bool IsRepairActive()
	{
		if( !IsBeingRepaired())
		{
			if(IsDamaged())
				return false;
			return true;
		}
		return m_RepairTask.IsAPersonAtBuilding();
	}

	public bool IsPerformingTask()
	{
		return ( m_SpecialTask != null );
	}

	private void ProcessRepair()
	{
		if( m_RepairTask != null && m_RepairTask.IsFinished())
		{
			CompleteRepair();
		}
	}

	public int GetRepairTimeLeft()
	{
		if( m_RepairTask != null )
		{
			return m_RepairTask.GetTimeLeft();
		}

		return 0;
	}

	/// <summary>
	/// This and the other time-left getters return 0 unless the building is in the matching state
	/// and has a task.
	/// </summary>
	public int GetBuildTimeLeft()
	{
		if( m_BuildState == BuildState.eBuildState_Building && m_BuildUpgradeTask != null )
		{
			return m_BuildUpgradeTask.GetTimeLeft();
		}

		return 0;
	}

	public int GetUpgradeTimeLeft()
	{
		if( m_BuildState == BuildState.eBuildState_Upgrading && m_BuildUpgradeTask != null )
		{
			return m_BuildUpgradeTask.GetTimeLeft();
		}

		return 0;
	}

	public int GetRemovalTimeLeft()
	{
		if( m_BuildState == BuildState.eBuildState_Removing && m_RemoveBuildingTask != null )
		{
			return m_RemoveBuildingTask.GetTimeLeft();
		}

		return 0;
	}

	/// <summary>
	/// Refills HP without touching any repair task or the build state.
	/// </summary>
	public void CompleteRepair()
	{
		Jet.Debug.LogError( "TODO!" );
		SaveDataDirty();
		m_HP = m_MaxHP;
	}

	public void StartRepair()
	{
		ShowRepairPopup();
	}

	public int GetNumPeopleRequiredForRepair()
	{
		return 1;
	}

	/// <summary>
	/// Scales a 60 second base time by the missing health fraction: a building at 75% health needs
	/// 15 s.
	/// </summary>
	public int GetSecondsRequiredForFullRepair()
	{
		if( m_HP >= m_MaxHP )
			return 0;
		float baseRepairTime = 60.0f;
		float repairPercentRemaining = 1.0f - GetHealthPercent();
		int time = (int)(baseRepairTime * repairPercentRemaining);
		return time;
	}

	public bool IsDestroyed()
	{
		return m_IsDestroyed;
	}

    /// <summary>
    /// Disables the renderers without changing m_RenderAssetEnabled; a later RefreshAssets builds a
    /// new asset whose renderers are enabled.
    /// </summary>
    public void OnDisableAllRenderEvent( object o)
    {
        if ( m_RenderAsset != null )
        {
            // Swtich off all rendering
            Renderer[] renderers = m_RenderAsset.GetComponentsInChildren<Renderer>();
            for(int i = 0; i < renderers.Length; i++)
            {
                renderers[i].enabled = false;
            }
        }
    }

    public void OnRefreshAssetsEvent( object o)
    {
        m_AssetsInvalid = true;
    }

	public virtual void OnQueueLocalNotifications( object o )
	{
		
	}

    /// <summary>
    /// The payload must be a boxed float, since unboxing any other boxed numeric type throws; a
    /// null payload applies zero damage.
    /// </summary>
    public void OnDamageAllBuildingsEvent( object o )
    {
        float hp = 0;
        if ( o != null )
        {
            hp = ( float )o;
        }

        ApplyDamage( hp );
    }

    /// <summary>
    /// Refills HP through CompleteRepair, with no task or cost involved.
    /// </summary>
    public void OnRepairAllBuildings( object o )
    {
        CompleteRepair();
    }

    /// <summary>
    /// Passing true activates the asset and false hides it; the stored flag prevents repeated
    /// SetActive calls.
    /// </summary>
    public void ShowRenderAsset( bool hide )
    {
        if ( hide != m_RenderAssetEnabled)
        {
            m_RenderAssetEnabled = hide;
            if ( m_RenderAsset != null )
            {
                m_RenderAsset.gameObject.SetActive( hide );
            }
        }
        
    }

	public virtual Vector3 GetPlotMarkerLocalOffset()
	{
		return Vector3.zero;
	}

	public void TriggerPlacementVFX()
	{

	}

	/// <summary>
	/// True when the character's person is on the build or upgrade task.
	/// </summary>
	public bool IsBuilder( AICharacter ch )
	{
		if ( m_BuildUpgradeTask != null )
		{
			return m_BuildUpgradeTask.GetPeople().Contains( ch.GetPerson() );
		}
			return false;
	}

	public void SetPlacedByPlayer( bool wasPlacedByPlayer )
	{
		m_WasPlacedByPlayer = wasPlacedByPlayer;
	}

	/// <summary>
	/// While the building is damaged, every task except its repair task is paused.
	/// </summary>
	public bool ShouldPauseTask( GameTask task )
	{
		// Do not pause repair pr build task
		if ( task != m_RepairTask && IsDamaged( ) )
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Checked in this order: build or upgrade worker, then removal worker, then repair worker. A
	/// person on none of these tasks gets an empty string.
	/// </summary>
	public virtual string GetCurrentActionName( Person person )
	{
		if ( m_BuildUpgradeTask != null && m_BuildUpgradeTask.GetPeople().Contains( person ) )
		{
			switch( m_BuildState )
			{
				case BuildState.eBuildState_Building:
				case BuildState.eBuildState_BuildCompleteWaitingForHarvest:
					return "Action_Building";
				case BuildState.eBuildState_Upgrading:
				case BuildState.eBuildState_UpgradeCompleteWaitingForHarvest:
					return "Action_Upgrading";
			}
		}

		if ( m_RemoveBuildingTask != null && m_RemoveBuildingTask.GetPeople().Contains( person ) )
		{
			return "Action_Removing";
		}

		if ( m_RepairTask != null && m_RepairTask.GetPeople().Contains( person ) )
		{
			return "Action_Repairing";
		}

		return string.Empty;
	}

	/// <summary>
	/// Every worker case returns the hammer icon, and a person on no task gets an empty string.
	/// </summary>
	public virtual string GetCurrentActionIcon( Person person )
	{
		if ( m_BuildUpgradeTask != null && m_BuildUpgradeTask.GetPeople().Contains( person ) )
		{
			switch( m_BuildState )
			{
				case BuildState.eBuildState_Building:
				case BuildState.eBuildState_BuildCompleteWaitingForHarvest:
					return "HUDResourceIcon_Hammer.png";
				case BuildState.eBuildState_Upgrading:
				case BuildState.eBuildState_UpgradeCompleteWaitingForHarvest:
					return "HUDResourceIcon_Hammer.png";
				case BuildState.eBuildState_Removing:
				case BuildState.eBuildState_RemoveCompleteWaitingForHarvest:
					return "HUDResourceIcon_Hammer.png";
				case BuildState.eBuildState_Repairing:
				case BuildState.eBuildState_RepairCompleteWaitingForHarvest:
					return "HUDResourceIcon_Hammer.png";
				default:
					return "HUDResourceIcon_Hammer.png";
			}
		}

		if ( m_RemoveBuildingTask != null && m_RemoveBuildingTask.GetPeople().Contains( person ) )
		{
			return "HUDResourceIcon_Hammer.png";
		}

		if ( m_RepairTask != null && m_RepairTask.GetPeople().Contains( person ) )
		{
			return "HUDResourceIcon_Hammer.png";
		}

		return string.Empty;
	}

	/// <summary>
	/// Tries the full ID under BuildingRenders, then the ID without its last character. An empty ID
	/// throws, because Substring is given a negative length.
	/// </summary>
	public static Sprite GetIcon( string databaseID )
	{
		Sprite icon = Resources.Load< Sprite>( "BuildingRenders/" + databaseID );
		if( icon == null )
		{
            // Handle incrementalisation. Chop off the last letter and see if we have an icon without it
            string databaseIDRoot = databaseID.Substring( 0, databaseID.Length - 1 );
            icon = Resources.Load<Sprite>( "BuildingRenders/" + databaseIDRoot );
            if ( icon == null )
            {
                databaseIDRoot = databaseID.Substring( 0, databaseID.Length - 1 );
                icon = Resources.Load<Sprite>( "BuildingRenders/" + databaseIDRoot );
            }
            if ( icon == null )
            {
                databaseIDRoot = databaseID.Substring( 0, databaseID.Length - 1 );
                icon = Resources.Load<Sprite>( "BuildingRenders/" + databaseIDRoot );
            }
            if ( icon == null )
            { 
                icon = Resources.Load<Sprite>( "BuildingRenders/" + databaseIDRoot );
            }
		}
		return icon;
	}

	// Overridable function to tell us we are not an renderable asset, and therefore cast and receive shadows
	protected virtual bool IsActive { get { return true; } }

	/// <summary>
	/// Sets the focus flag that makes ProcessAssetsState apply the stronger wobble when the
	/// building is not selected.
	/// </summary>
	public void Focus(bool value)
	{
		m_IsFocused = value;
	}
}
