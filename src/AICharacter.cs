/*
 * Drives one on-screen villager by tying a Person to a NavMeshAgent, a state machine and a skinned
 * render model built from character database data. Update runs first each frame: it despawns dead
 * or unassigned characters, rebuilds the model when m_AssetsInvalid is set and initialises once,
 * then hands behaviour to the state machine. States steer the character through MoveToLocation,
 * TeleportToLocation, LookAt and CancelMovement, which set m_TargetPosition, m_Travelling and the
 * agent destination. LateUpdate then picks animations and movement speed from how far the
 * character actually moved, detects arrival and being stuck, and snaps idle characters to
 * m_TargetPosition.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Jet;
using Newtonsoft.Json.Linq;
using Debug = Jet.Debug;

public class AICharacter : MonoBehaviour
{
    protected UnityEngine.AI.NavMeshAgent m_NavMeshAgent = null;

    /// <summary>
    /// Static, so one flag is shared by every character; it is only read and written through
    /// GetGlobalCelebration and SetGlobalCelebration.
    /// </summary>
    protected static bool s_IsPerformingGlobalCelebration = false;

    /// <summary>
    /// True from MoveToLocation until LateUpdate detects arrival or CancelMovement runs; it also
    /// decides whether the NavMeshAgent is enabled.
    /// </summary>
    protected bool m_Travelling = false;
    /// <summary>
    /// Where the character should end up. While not travelling, RefreshAnimations pins
    /// transform.position to it every frame, so every placement must update it as well.
    /// </summary>
    protected Vector3 m_TargetPosition = new Vector3();
    /// <summary>
    /// Position from the previous travelling frame, used to measure actual planar speed.
    /// </summary>
    protected Vector3 m_PreviousFramePos = new Vector3();
    protected Vector3 m_PosLastFrame = new Vector3();
    protected Person m_Person = null;
    protected bool m_Initialised = false;
    protected CharacterStateMachine m_StateMachine = null;
    protected Building m_ParentBuilding = null;
    protected JToken m_CharacterDatabaseObject = null;
    protected GameObject m_RenderAsset = null;
    protected SkinnedCharacterAnimation m_SkinnedAnimation = null;
    protected List<float> m_AnimationSpeedSmoothing = new List<float>();
    protected string m_DatabaseID = "FemaleA";
    protected int m_Level = 1;
    /// <summary>
    /// Starts true so the first Update builds the render model; SetInsideBuilding and
    /// SetCharacterAsset set it again.
    /// </summary>
    protected bool m_AssetsInvalid = true;
    protected bool m_InsideBuilding = false;
    /// <summary>
    /// Defaults used unless the character database entry supplies WalkSpeed or RunSpeed.
    /// </summary>
    protected float m_WalkSpeed = 1.0f;
    protected float m_RunSpeed = 1.85f;
    /// <summary>
    /// Consecutive LateUpdate frames spent travelling; arrival by distance is ignored until this
    /// exceeds 3.
    /// </summary>
    protected int m_TravellingFrames = 0;
    /// <summary>
    /// Facing set by LookAt; RefreshAnimations rotates toward it while idle.
    /// </summary>
    protected Quaternion m_DesiredRotation = Quaternion.identity;
    /// <summary>
    /// Consecutive calls within 0.5 units of the agent destination, counted by NavMeshDone.
    /// </summary>
    private float m_NavMeshFinishedFrames = 0.0f;
    /// <summary>
    /// Position at the end of the last travelling LateUpdate, for stuck detection.
    /// </summary>
    private Vector3 lastPos = Vector3.zero;
    /// <summary>
    /// Consecutive travelling frames with almost no movement; at 10 the path is requested again.
    /// </summary>
    private int m_StuckFrames = 0;

    /// <summary>
    /// Child bone names of props that are hidden by scaling them to zero.
    /// </summary>
    private static string[] s_PropBoneNames = new string[] { "BucketBone02", "BucketBone", "CrateBone", "FishingrodBone", "HammerBone", "LogBone", "OarBone", "ScytheBone", "SpadeBone", "Machete" };

    private List<Transform> m_AnimationProps = new List<Transform>();
	/// <summary>
	/// Current prop visibility, so HidePropBones is called only when the animation remap asks for a
	/// change.
	/// </summary>
	private bool propsHidden;

	/// <summary>
	/// Centre and half-extents of the area where unallocated characters appear when no campfire
	/// exists.
	/// </summary>
	private Vector3 startPosition = new Vector3(37.74f, 0f, -15.45f);
	private Vector3 startRange = new Vector3(5f, 0f, 5f);
	/// <summary>
	/// Game time seen on the previous Update; it starts at -1 so the first comparison counts from
	/// below zero.
	/// </summary>
	private int m_LastUpdateTimeCheck = -1;
	/// <summary>
	/// ShadowPlane child found in Start; its renderer is hidden while inside a building.
	/// </summary>
	Transform m_Shadow = null;

    /// <summary>
    /// Only stores the values. They take effect at the first asset refresh because m_AssetsInvalid
    /// starts true; calling this later does not mark the assets invalid.
    /// </summary>
    public void SetDefaults ( string databaseID, Building building )
    {
        m_DatabaseID = databaseID;
        m_ParentBuilding = building;
    }

    public void SetInsideBuilding( bool inside )
    {
        // Only a real change forces a model rebuild, because RefreshAssets destroys the model and
        // leaves none inside a building.
        if (inside != m_InsideBuilding)
        {
            m_InsideBuilding = inside;
            m_AssetsInvalid = true;
			if (m_Shadow != null) {
				var m_Renderer = m_Shadow.GetComponent<Renderer> ();
				m_Renderer.enabled = !m_InsideBuilding;
			}
		}
	}

    public bool IsInsideBuilding()
    {
        return m_InsideBuilding;
    }

    public static bool GetGlobalCelebration()
    {
        return s_IsPerformingGlobalCelebration;
    }

    public static void SetGlobalCelebration( bool on )
    {
        s_IsPerformingGlobalCelebration = on;
    }

    public void SetPerson( Person person )
    {
        m_Person = person;
    }

    public Person GetPerson()
    {
        return m_Person;
    }

    public virtual void Start()
    {
		// An agent already on the prefab is reused. Otherwise the character is first snapped to
		// the nearest NavMesh point within 500 units, so the agent added here starts on the mesh.
		m_NavMeshAgent = GetComponent<UnityEngine.AI.NavMeshAgent>();

		if (m_NavMeshAgent == null)
		{
			Vector3 pos = transform.position;
			UnityEngine.AI.NavMeshHit hit = new UnityEngine.AI.NavMeshHit();
            if (UnityEngine.AI.NavMesh.SamplePosition(pos, out hit, 500, 1))
            {
                transform.position = hit.position;
            }
			m_NavMeshAgent = gameObject.AddComponent<UnityEngine.AI.NavMeshAgent>();
			m_NavMeshAgent.radius = 0.1f;
			m_NavMeshAgent.height = 1.0f;
			m_NavMeshAgent.baseOffset = 0.001f;
			m_NavMeshAgent.speed = 1.0f;
			// Very high angular speed and acceleration make the agent turn and reach full speed
			// almost at once; RefreshAnimations overwrites speed every frame.
			m_NavMeshAgent.angularSpeed = 1000000;
			m_NavMeshAgent.acceleration = 1000000;
			m_NavMeshAgent.autoBraking = true;
			m_NavMeshAgent.stoppingDistance = 0f;
			m_NavMeshAgent.obstacleAvoidanceType = UnityEngine.AI.ObstacleAvoidanceType.NoObstacleAvoidance;
		}

		// Null if the prefab has no ShadowPlane child; every use of the shadow checks for that.
		m_Shadow = transform.Find("ShadowPlane");
    }

    public virtual void Update()
    {
		// A jump of more than 30 in game time between Updates counts as a return from idle.
		// Example: the first Update compares against -1, so a game time of 30 or more triggers it,
		// but OnReturnFromIdle does nothing before initialisation.
		int current = PlayerProfile.Instance ().GetGameTime ();

		int difference = current - m_LastUpdateTimeCheck;
		m_LastUpdateTimeCheck = current;

		if (difference > 30) {
			OnReturnFromIdle ();
		}

        // Checked first so a dead person's character is removed before any assets are rebuilt.
        // Destroy takes effect at the end of the frame, hence the return.
        if (m_Person != null && m_Person.IsDead())
        {
            AIManager.Instance().DespawnCharacter(this);
            return;
        }

        if (m_AssetsInvalid)
        {
            RefreshAssets();
        }

        // This runs after RefreshAssets, so an unassigned character may build its model once
        // before it is despawned.
        if (m_Person == null)
        {
            Debug.LogWarning("AI CHARACTER NOT ASSIGNEED TO A PERSON , De-spawning");
            AIManager.Instance().DespawnCharacter(this);
            return;
        }

        // Initialise runs the first Process itself, so this frame returns without running a second
        // one.
        if (!m_Initialised)
        {
            Initialise();
            return;
        }

        m_StateMachine.Process();
    }

    void OnReturnFromIdle()
    {
        // Before initialisation there is no state machine, so a time jump is ignored.
        if (m_Initialised)
            m_StateMachine.GetState().OnReturnFromIdle();
    }

    public virtual void Initialise()
    {
        m_StateMachine = new CharacterStateMachine(this);
        m_StateMachine.ChangeState(typeof(CharacterStateIdle));

		// A character without an allocated building appears at the visit spot of a random
		// campfire, or in the start area when there are none. Random.Range with ints excludes the
		// upper bound, so the index stays in 0..Count-1.
		if (m_Person.GetAllocatedBuilding() == null) {
			List<Building> list = WorldObjectManager.Instance ().GetCampFires ();
			Building building = null;
			if (list.Count > 0) {
				int random = Random.Range (0, list.Count);
				building = list [random];
			}

			if (building != null) {
				var pos = building.GetLocationForAIToVisit ();

				transform.position = pos;
			} else {
				transform.position = GetStartPosition ();
			}

            // The target must match the new position, or the idle snap in RefreshAnimations would
            // pull the character back.
            m_TargetPosition = transform.position;
		} else {
			transform.position = m_Person.GetAllocatedBuilding ().GetLocationForAIToVisit ();
            m_TargetPosition = transform.position;
		}

        m_StateMachine.Process();
        m_Initialised = true;
    }

	public Vector3 GetStartPosition ()
	{
		// Example: with centre (37.74, 0, -15.45) and range 5, x falls in 32.74..42.74 and z in
		// -20.45..-10.45. The height comes from the terrain, not from the centre.
		Vector3 pos = new Vector3 (Random.Range(startPosition.x - startRange.x, startPosition.x + startRange.x), 0, Random.Range(startPosition.z - startRange.z, startPosition.z + startRange.z));
        pos.y = WorldUtils.GetTerrainHeight (pos.x, pos.z);

		return pos;
	}

    public virtual void LateUpdate()
    {
        // There is nothing to animate until Initialise creates the state machine.
        if (!m_Initialised) return;

        // RefreshAnimations runs before the frame counter updates, so it sees the count from
        // earlier frames.
        RefreshAnimations();

        if (m_Travelling)
        {
            m_TravellingFrames++;
        }
        else
        {
            m_TravellingFrames = 0;
        }

        if ( m_Travelling )
        {
            // Moving at most 0.1 units per second counts as stuck, and 10 such frames in a row set
            // the current destination again to force a new path. Example: at deltaTime 0.02 the
            // threshold is 0.002 units per frame.
            if ( ( lastPos - transform.position ).magnitude <= 0.1f * Time.deltaTime )
            {
                m_StuckFrames++;
            }
            else
            {
                m_StuckFrames = 0;
            }

            if ( m_StuckFrames >= 10 && m_NavMeshAgent.isOnNavMesh)
            {
                m_NavMeshAgent.SetDestination( m_NavMeshAgent.destination );
                m_StuckFrames = 0;
            }

            // Updated only while travelling, so the first travelling frame compares with the spot
            // where the last trip ended.
            lastPos = transform.position;
        }

        // The agent runs only while travelling and when the state does not place the character
        // itself, so it never fights a state or the idle snap.
        m_NavMeshAgent.enabled = ( m_Travelling && !m_StateMachine.GetState().StateOverridesPosition() );
    }

    /// <summary>
    /// Hides props by scaling them to zero instead of deactivating them. With no cached props it
    /// searches m_RenderAsset for each name in s_PropBoneNames, so a render model must exist; names
    /// that are not found are skipped.
    /// </summary>
    private void HidePropBones(bool hidden)
    {
        if (m_AnimationProps.Count <= 0)
        {
            for (int i = 0; i < s_PropBoneNames.Length; i++)
            {
                var t = m_RenderAsset.transform.FindRecursive(s_PropBoneNames[i]);
                if (t)
                    t.localScale = hidden ? Vector3.zero : Vector3.one;
            }
        }
        else
        {
            for (int i = 0; i < m_AnimationProps.Count; i++)
            {
                m_AnimationProps[i].localScale = hidden ? Vector3.zero : Vector3.one;
            }
        }

        propsHidden = hidden;
    }

    /// <summary>
    /// Checks arrival against the agent's own destination on the XZ plane. It returns true only
    /// after more than 10 consecutive calls within 0.5 units, that is on the 11th, and any call
    /// farther away resets the count.
    /// </summary>
    private bool NavMeshDone() {
        Vector3 destinationPos = m_NavMeshAgent.destination;
        Vector3 selfPos = this.transform.position;

        destinationPos.y = 0;
        selfPos.y = 0;

        Vector3 delta = destinationPos - selfPos;
        delta.y = 0;

        float distance = delta.magnitude;

        if (distance < 0.5f) {
            m_NavMeshFinishedFrames++;

            if (m_NavMeshFinishedFrames > 10) {
                return true;
            }

            return false;
        }

        m_NavMeshFinishedFrames = 0;
        return false;
    }

    public virtual void RefreshAnimations()
    {
        // Prop visibility follows the current animation remap, even when the state overrides
        // animations.
        if (m_SkinnedAnimation != null)
        {
            SkinnedCharacterAnimation.AnimationRemap remap = m_SkinnedAnimation.GetCurrentRemap();

            if (remap != null && propsHidden != remap.m_ShouldHideProps)
                HidePropBones(remap.m_ShouldHideProps);
      }

        // A state that drives animation itself also skips the arrival checks and the idle position
        // snap below.
        if (m_StateMachine.GetState().OverrideCharacterAnimations() == true)
        {
            return;
        }

        if (m_Travelling)
        {

            float distance = GetDistanceToDesiredLocaiton();

			// Arrival by m_TargetPosition is ignored for the first 3 travelling frames. On arrival
			// the target becomes the current spot, and an idle pose that matches any carried
			// resource is played.
			if ( distance < 0.5f && m_TravellingFrames > 3)
            {
                m_TargetPosition = this.transform.position;

                if (m_Person.IsCarryingResource())
                {
                    PlayAnimation(AnimationMappings.GetIdleAnimationForResource(m_Person.GetCarryingResourceID()));
                }
                else
                {
                    PlayAnimation(AnimationMappings.AnimationID.Idle);
                }

                m_Travelling = false;
            }
            else if (NavMeshDone())
            {
                m_TargetPosition = this.transform.position;

                if (m_Person.IsCarryingResource())
                {
                    PlayAnimation(AnimationMappings.GetIdleAnimationForResource(m_Person.GetCarryingResourceID()));
                }
                else
                {
                    PlayAnimation(AnimationMappings.AnimationID.Idle);
                }

                m_Travelling = false;
            }
            else 
            {
                // Measures actual planar speed. Example: 0.05 units in a 0.02 s frame gives
                // deltaXZ 2.5.
                Vector3 delta = transform.position - m_PreviousFramePos;

                // Overwritten before the water checks below, so those checks test this frame's
                // height.
                m_PreviousFramePos = transform.position;

                delta.y = 0;

                float deltaXZ = delta.magnitude / Time.deltaTime;

                // While a path is still pending, or the character is barely moving, it shows an
                // idle pose instead of walking on the spot.
                if (m_NavMeshAgent.pathPending || deltaXZ <= 0.1f)
                {
                    if (m_Person.IsCarryingResource())
                    {
                        PlayAnimation(AnimationMappings.GetIdleAnimationForResource(m_Person.GetCarryingResourceID()));
                    }
                    else
                    {
                        PlayAnimation(AnimationMappings.AnimationID.Idle);
                    }
                }
                else
                {
                    // Trips longer than 4 units without a load use run speed.
                    if (GetDistanceToDesiredLocaiton() > 4 && (m_Person.IsCarryingResource() == false))
                    {
                        m_NavMeshAgent.speed = m_RunSpeed;

                        // At or below height 0.2 the character swims, and the model is lifted to
                        // height 0.2. Example: at y 0.05 the model is raised by 0.15.
                        float deltaPos = m_PreviousFramePos.y <= 0.2f ? (0.2f - m_PreviousFramePos.y) : 0.0f;

                        AnimationMappings.AnimationID animID = m_PreviousFramePos.y <= 0.2f ? AnimationMappings.AnimationID.Swim : AnimationMappings.AnimationID.Run;

                        m_RenderAsset.transform.localPosition = new Vector3(0, deltaPos, 0);

                        PlayAnimation(animID);
                    }
                    else
                    {
                        Vector3 viewportSpace = CameraController.GetInstance().GetCamera().WorldToViewportPoint(transform.position);

                        // A character more than 20% of the screen outside the viewport moves at
                        // 1.5 times run speed, which is 2.775 with the default speeds, so
                        // off-screen travel finishes faster.
                        if (viewportSpace.x < -0.2 || viewportSpace.x > 1.2 || viewportSpace.y < -0.2 || viewportSpace.y > 1.2)
                        {
                            m_NavMeshAgent.speed = m_RunSpeed * 1.5f;
                        }
                        else
                        {
                            m_NavMeshAgent.speed = m_WalkSpeed;
                        }

                        AnimationMappings.AnimationID animID = AnimationMappings.AnimationID.Walk;

                        if (m_Person.IsCarryingResource())
                        {
                            animID = AnimationMappings.GetWalkAnimationForResource(m_Person.GetCarryingResourceID());
                        }

                        float deltaPos = m_PreviousFramePos.y <= 0.2f ? (0.2f - m_PreviousFramePos.y) : 0.0f;

                        if (m_PreviousFramePos.y <= 0.2f)
                        {
                            Debug.Log("in water?");
                            animID = AnimationMappings.AnimationID.Swim;
                        }

                        // Only plain Walk and Swim are played with restart true; walks while
                        // carrying pass false.
                        PlayAnimation(animID, animID == AnimationMappings.AnimationID.Walk || animID == AnimationMappings.AnimationID.Swim);

                        m_RenderAsset.transform.localPosition = new Vector3(0, deltaPos, 0);
                    }

                    // Playback speed is set to the measured units per second, and it is reset to 1
                    // when the character is idle.
                    if (deltaXZ > 0)
                    {
                        SetAnimationSpeed( deltaXZ );
                    }
                }
            }
        }

        if (m_Travelling == false)
        {
            if ( m_StateMachine.GetState().StateOverridesPosition() == false )
            {
                // Pins the character to m_TargetPosition every idle frame. A Slerp factor of 0.99
                // leaves 1% of the remaining turn, so the new facing is almost immediate.
                transform.position = m_TargetPosition;
                transform.rotation = Quaternion.Slerp(this.gameObject.transform.rotation, m_DesiredRotation, 0.99f);
            }

            if (m_Person == null)
            {
                Debug.Log("Null person in AI character!");
            }

            if (m_Person != null && m_Person.GetAllocatedBuilding() != null && m_Person.IsAtAllocatedBuilding())
            {
                var building = m_Person.GetAllocatedBuilding();

                // A builder of a building that is being built or upgraded repeats Interact_Build
                // whenever the previous clip ends, unless the building is damaged.
                if (building.IsInBuildOrUpgradeState() && building.IsBuilder(this))
                {
                    if (IsAnimationFinished() && !building.IsDamaged())
                    {
                        PlayAnimation(AnimationMappings.AnimationID.Interact_Build);
                    }
                }
                else
                {
                    if (m_StateMachine != null && m_StateMachine.GetState() != null)
                    {
                        // A damaged building without an active repair shows Idle_Special2 every
                        // frame with restart false. Otherwise the state's interaction clip is
                        // replayed whenever the previous one ends.
                        if (!building.IsDamaged() || building.IsRepairActive() )
                        {
                            if (IsAnimationFinished())
                            {
                                PlayAnimation(m_StateMachine.GetState().GetInteractionAnimation(m_Person.GetAllocatedBuilding()));
                            }
                        }
                        else
                        {
                            PlayAnimation(AnimationMappings.AnimationID.Idle_Special2, false);
                        }
                    }
                }
            }
            else if (IsAnimationFinished())
            {
                if (m_StateMachine != null && m_StateMachine.GetState() != null)
                {
                    AnimationMappings.AnimationID animID = m_StateMachine.GetState().GetIdleAnimation();

                    EventManager.Instance().TriggerEvent("Idle_Animation_Changed", animID);

                    PlayAnimation( animID );
                }
                else
                {
                    if (m_Person.IsCarryingResource())
                    {
                        PlayAnimation(AnimationMappings.GetIdleAnimationForResource(m_Person.GetCarryingResourceID()));
                    }
                    else
                    {
                        PlayAnimation(AnimationMappings.AnimationID.Idle);
                    }
                }
            }

            // Idle and interaction clips play at normal speed.
            SetAnimationSpeed( 1.0f );
        }
    }

    /// <summary>
    /// Requires a render model; returns Invalid when no remap is active.
    /// </summary>
    public AnimationMappings.AnimationID GetCurrentAnimationMapping()
    {
        if (m_SkinnedAnimation.GetCurrentRemap() == null)
        {
            return AnimationMappings.AnimationID.Invalid;
        }

        return m_SkinnedAnimation.GetCurrentRemap().m_RemapID;
    }

    public bool IsOnboardBoat()
    {
        return m_StateMachine.GetState().IsOnboardBoat();
    }

    public void GoToBoat()
    {
        m_StateMachine.ChangeState(typeof(CharacterStateBoat));
    }

    /// <summary>
    /// Only computes the target facing: it turns the transform, records the rotation and restores
    /// the old one, leaving the actual turn to RefreshAnimations. Height is ignored so the
    /// character stays upright.
    /// </summary>
    public void LookAt(Vector3 target)
    {
        target.y = transform.position.y;

        Vector3 desiredLook = (target  - transform.position).normalized;

        Quaternion oldRotation = transform.rotation;

        transform.LookAt(transform.position + desiredLook);

        m_DesiredRotation = transform.rotation;
        transform.rotation = oldRotation;
    }

    /// <summary>
    /// Fires Idle_Animation_Changed for every clip, not just idle ones, before playing the clip by
    /// name.
    /// </summary>
    public void PlayAnimation( AnimationMappings.AnimationID id, bool restart = true )
    {
        EventManager.Instance().TriggerEvent("Idle_Animation_Changed", id);

        PlayAnimationByName( AnimationMappings.GetAnimationName(id), restart );
    }

    protected void PlayAnimationByName( string anim , bool restart = true)
    {
        if (m_SkinnedAnimation != null)
        {
            m_SkinnedAnimation.PlayAnimation(anim , restart);
        }
    }

    public bool HasAnimation(string anim)
    {
        if (m_SkinnedAnimation != null)
        {
            return m_SkinnedAnimation.HasAnimation(anim);
        }

        return false;
    }

    /// <summary>
    /// With no render model this reports finished, so callers that wait on it keep choosing clips.
    /// </summary>
    public bool IsAnimationFinished()
    {
        if (m_SkinnedAnimation != null)
        {
            return m_SkinnedAnimation.IsAnimationFinished();
        }

        return true;
    }

    /// <summary>
    /// Rebuilds the render model from the database entry for m_DatabaseID. m_AssetsInvalid is
    /// cleared only after a prefab loads, so Update calls this again every frame while inside a
    /// building, when the entry is missing, or when the prefab fails to load.
    /// </summary>
    public void RefreshAssets()
    {
        if (m_RenderAsset != null)
        {
            Destroy(m_RenderAsset);
            m_RenderAsset = null;
        }

		if (m_Shadow != null)
		{
			var m_Renderer = m_Shadow.gameObject.GetComponent<Renderer>();
			m_Renderer.enabled = !m_InsideBuilding;
		}

        // Inside a building the model stays destroyed.
        if (m_InsideBuilding)
            return;

        m_AnimationProps.Clear();
        m_SkinnedAnimation = null;

        m_CharacterDatabaseObject = CharacterDatabase.Instance().GetCharacterObject(m_DatabaseID);

        if (m_CharacterDatabaseObject == null)
        {
            Debug.LogError("Missing data for " + m_DatabaseID);
            return;
        }

        // A missing speed key keeps the previous value.
        if (m_CharacterDatabaseObject["WalkSpeed"] != null)
        {
            m_WalkSpeed = (float)m_CharacterDatabaseObject["WalkSpeed"];
        }

        if (m_CharacterDatabaseObject["RunSpeed"] != null)
        {
            m_RunSpeed = (float)m_CharacterDatabaseObject["RunSpeed"];
        }

        // AssetPrefab must be present; for a missing key the indexer gives null and ToString
        // throws.
        string assetName = m_CharacterDatabaseObject["AssetPrefab"].ToString();
        string materialName = string.Empty;
        if (m_CharacterDatabaseObject["Material"] != null)
        {
            materialName = m_CharacterDatabaseObject["Material"].ToString();
        }

        Material material = null;
        if (materialName.Length > 0)
        {
            // An empty or missing Material key keeps the prefab's own material.
            material = Resources.Load(materialName) as Material;
        }

        GameObject loadedPrefab = (GameObject)PlatformUtils.LoadResource(assetName, typeof(GameObject));

        if (loadedPrefab != null)
        {
            m_RenderAsset = GameObject.Instantiate(loadedPrefab);
            // Parented at the character's origin so the model moves with the agent.
            m_RenderAsset.transform.parent = transform;
            m_RenderAsset.transform.localPosition = Vector3.zero;
            m_RenderAsset.transform.localRotation = Quaternion.identity;

            m_SkinnedAnimation = m_RenderAsset.GetComponent<SkinnedCharacterAnimation>();

            if (material != null && m_SkinnedAnimation && m_SkinnedAnimation.baseMesh)
            {
                m_SkinnedAnimation.baseMesh.material = material;
            }

            // New models start with props hidden; RefreshAnimations shows them if the remap asks
            // for it.
            HidePropBones(true);

            m_AssetsInvalid = false;
        }
    }

    public float GetAnimationSpeed()
    {
        if (m_SkinnedAnimation != null)
        {
            return m_SkinnedAnimation.GetSpeedModifier();
        }

        return 1.0f;
    }

    public void SetAnimationSpeed( float spd)
    {
        if (m_SkinnedAnimation != null)
        {
            m_SkinnedAnimation.SetSpeedModifier(spd);
        }
    }

    /// <summary>
    /// Planar distance to m_TargetPosition. Example: a target of (3, 9, 4) seen from the origin
    /// gives 5.
    /// </summary>
    public float GetDistanceToDesiredLocaiton()
    {
        Vector3 desiredPosition = m_TargetPosition;
        Vector3 currentPosition = transform.position;

        desiredPosition.y = 0f;
        currentPosition.y = 0f;

        Vector3 delta = (desiredPosition - currentPosition);
        delta.y = 0;

        float distance = delta.magnitude;

        return distance;
    }

    public bool IsTravelling()
    {
        return m_Travelling;
    }

    /// <summary>
    /// Warping the agent to the current spot drops its path before the agent is disabled. The
    /// target is reset so the idle snap keeps the character where it stopped.
    /// </summary>
    public void CancelMovement()
    {
        if ( m_Travelling)
        {
            m_NavMeshAgent.Warp(transform.position);
        }

		m_TargetPosition = transform.position;

        m_Travelling = false;
        m_NavMeshAgent.enabled = m_Travelling;
    }

    /// <summary>
    /// The location is snapped to the nearest NavMesh point within 100 units on any area (-1 is all
    /// areas); if none is found, the raw location is used.
    /// </summary>
    public void MoveToLocation(Vector3 location)
    {
        UnityEngine.AI.NavMeshHit hit = new UnityEngine.AI.NavMeshHit();
        if (UnityEngine.AI.NavMesh.SamplePosition(location, out hit, 100, -1))
        {
            location = hit.position;
        }

        m_NavMeshAgent.enabled = true;
        m_Travelling = true;
        // The destination is set from a coroutine that waits until the agent is on the NavMesh,
        // because it cannot path before that; until then m_TargetPosition keeps its old value.
        StartCoroutine(SetLocation(location));
    }

    private IEnumerator SetLocation(Vector3 location)
    {
        yield return new WaitUntil(() => m_NavMeshAgent.isOnNavMesh);
        m_TargetPosition = location;
        m_NavMeshAgent.destination = location;
    }

    /// <summary>
    /// Moves instantly: the transform and target change together, and Warp moves the agent without
    /// pathing.
    /// </summary>
    public void TeleportToLocation(Vector3 location)
    {
        UnityEngine.AI.NavMeshHit hit = new UnityEngine.AI.NavMeshHit();
        if (UnityEngine.AI.NavMesh.SamplePosition(location, out hit, 100, -1))
        {
            location = hit.position;
        }

        transform.position = location;
        m_TargetPosition = location;

        m_NavMeshAgent.Warp(location);
    }

    public void TeleportToTargetLocation()
    {
        TeleportToLocation(m_TargetPosition);
    }

    /// <summary>
    /// The new model is built on the next Update.
    /// </summary>
    public void SetCharacterAsset(string characterID)
    {
        m_DatabaseID = characterID;
        m_AssetsInvalid = true;
    }

    public Building GetParentBuilding()
    {
        return m_ParentBuilding;
    }
}
