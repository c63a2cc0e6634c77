/*
 * Drives one perspective camera over a ground plane at y = 0 from touches, the mouse wheel and
 * scripted scroll, zoom and rotate requests. Each frame, Update polls touches once. It then either
 * edge-scrolls while a building is being dragged in the HUD, or runs ProcessNormalMode, which
 * turns one finger into panning, tapping and long-press building pickup, and two fingers into
 * pinch zoom, twist rotation and centre panning. LateUpdate runs after all Updates: it copies
 * camera settings to extra cameras, turns a fully released touch into a building tap or a
 * selection cancel, and clears the per-frame flags. Camera geometry is delegated to CameraUtils,
 * and the last-awoken instance is exposed statically.
 */
using System.Collections.Generic;
using Jet;
using Jet.Menus;
using UnityEngine;


/// <summary>
/// Start caches the required Camera, so public methods that use m_Camera depend on Start having
/// run.
/// </summary>
[RequireComponent(typeof(Camera))]
public class CameraController : MonoBehaviour {

	// MAIN PUBLIC PARAMETERS
	public float m_NorthYRot 				= 10.0f;
	/// <summary>
	/// Comfort FOV band that ProcessOverZoomReset eases back into; the gaps between it and
	/// m_minFOV/m_maxFOV are the divisors used there.
	/// </summary>
	public float m_PreOverZoomMinFOV 		= 8.0f;
	public float m_PreOverZoomMaxFOV		= 55.0f;
	public float m_OverZoomFOVResetSpeed	= 35.0f;
	/// <summary>
	/// Hard FOV and pitch limits handed to every CameraUtils zoom and rotation call.
	/// </summary>
	public float m_minFOV 					= 6.0f;
	public float m_maxFOV 					= 60.0f;
	public float m_DefaultFOV 				= 25.0f;
	public float m_MinPitch 				= 30.0f;
	public float m_MaxPitch 				= 60.0f;
	/// <summary>
	/// World X/Z box that Update clamps the view centre into, except on frames where
	/// ScrollTowardsWorldPoint has already run.
	/// </summary>
	public float m_MaxViewX 				= 60.0f;
	public float m_MaxViewZ 				= 60.0f;
	public float m_MinViewX 				= -60.0f;
	public float m_MinViewZ 				= -60.0f;
	/// <summary>
	/// Decay used while a finger drags; m_MomentumReductionRate is the decay applied once all
	/// fingers are up.
	/// </summary>
	public float m_MomentumReductionRateDragging = 9.0f;
	public float m_MomentumReductionRate	= 3.0f;
	public float m_MomentumAccumulationRate	= 0.2f;

	// internal
	List<Camera> m_SlaveCameras = new List<Camera>();
	Camera m_Camera;
	/// <summary>
	/// Current yaw in degrees; it is changed by pinch twist and RotateTowardsNorth and passed to
	/// every zoom and rotation call.
	/// </summary>
	float m_ForwardYRot;
	float m_ZoomRatio		= 1.0f;
	/// <summary>
	/// Distance in pixels that one finger must move from its start point before the touch counts as
	/// a drag instead of a tap.
	/// </summary>
	float m_MinDragPx		= 50.0f;
	bool m_InputBlocked;

	int m_NumTouches = 0;
	bool m_TwoFingerMode = false;
	bool m_Dragging	= false;
	bool m_Zooming	= false;
	/// <summary>
	/// Finger spacing times m_PinchZoomSpeed at the last zoom step; each frame's zoom amount is the
	/// change in this value.
	/// </summary>
	float m_PinchZoomDist = 0.0f;
	/// <summary>
	/// When set, LateUpdate cancels the current selection unless the touch lands on a building.
	/// </summary>
	bool m_TouchDownShouldCancelSelection = false;

	Vector3 m_DragMomentum = new Vector3();
	/// <summary>
	/// Filled by InputUtils.PollTouchData; gestures read entries 0 and 1, and release detection
	/// scans every entry.
	/// </summary>
	TouchData[] m_TouchData = new TouchData[4];

	Vector3 m_TouchStartPos = new Vector3();
	/// <summary>
	/// Horizontal plane through the origin; touches and the view centre are projected onto it.
	/// </summary>
	Plane m_TouchPlane = new Plane(new Vector3(0,1,0), new Vector3(0,0,0));

	// touch extras
	bool m_EnableCameraInertia 						= true;
	/// <summary>
	/// Smoothed finger position used while inertia is on; each frame it moves halfway towards the
	/// real finger.
	/// </summary>
	Vector3 m_CameraDragTouchPos 					= new Vector3();
	Vector3 m_CameraDragTouchPosLastFrame			= new Vector3();

	//CAMERA SHAKE
	float m_CameraShakeMaxOffset					= 2.0f;
	float m_CameraShakeTimeLeft 					= 0.0f;
	/// <summary>
	/// Set once a two-finger twist passes the angle threshold and held until the gesture ends.
	/// </summary>
	bool m_PinchRotating 							= false;
	/// <summary>
	/// Finger-line angle from the previous frame, in degrees; the difference from it is the
	/// per-frame twist.
	/// </summary>
	float m_PinchZoomStartAngle 					= 0.0f;
	float m_PinchZoomAngle 							= 0.0f;
	Vector3 m_PreCameraShakePosition 				= new Vector3();
	bool m_RMBDown 									= false;
	Vector2 m_RMBTouchStartPos 						= new Vector2();
	float m_TouchRotationSpeed 						= 0.9f;
	float m_PinchZoomSpeed 							= 0.065f;

	/// <summary>
	/// Screen-X band covered by an open menu; new single or double touches inside it are ignored
	/// while m_RestrictInputForOpenMenu is set.
	/// </summary>
	float m_OpenMenuBoundsL							= 0.0f;
	float m_OpenMenuBoundsR							= 0.0f;
	bool m_RestrictInputForOpenMenu					= false;
	/// <summary>
	/// Seconds a finger must stay on a movable building without dragging before it is picked up.
	/// </summary>
	float TOUCH_TIME_TO_ENTER_DRAG_MODE				= 1.0f;
	float m_TimeTouchDownWithoutDrag				= 0.0f;
	bool m_SuppressAutoScroll						= false;
	/// <summary>
	/// Screen offset from the finger to the building's ground point, captured at pickup so the
	/// building keeps its position relative to the finger.
	/// </summary>
	Vector3 m_BuildingDragScreenOffset				= new Vector3();

	/// <summary>
	/// Long-press progress from 0 to 1 and beyond, exposed for UI; it is 0 whenever no press is in
	/// progress.
	/// </summary>
	float m_DragSelectionRatio						= 0.0f;

	/// <summary>
	/// Guards GetTouchData so touches are polled at most once between LateUpdates.
	/// </summary>
	bool m_TouchPolledThisFrame						= false;

	/// <summary>
	/// Holds for one frame only; LateUpdate clears it.
	/// </summary>
	bool m_DragDisabled								= false;
	/// <summary>
	/// Sticky until every finger is released, so a touch that began on a menu never reaches the
	/// camera.
	/// </summary>
	bool m_MenusHaveTouch							= false;

	bool m_ResetCameraBearing						= false;
	bool m_IsFullyInitalised						= false;
	/// <summary>
	/// While positive, each Update discards all touch state and counts down by one.
	/// </summary>
	int m_LoadingTouchBugFrameDelay  				= 0;

	/// <summary>
	/// Set by ScrollTowardsWorldPoint and cleared in LateUpdate.
	/// </summary>
	bool m_AutoScrollUsedThisFrame					= false;

	/// <summary>
	/// Building under the finger at touch-down; LateUpdate turns it into a tap when the touch ends
	/// without a drag.
	/// </summary>
	Building m_TouchDownBuilding					= null;

	static CameraController s_Instance				= null;

	public static CameraController GetInstance()
	{
		return s_Instance;
	}

	/// <summary>
	/// Drops gesture flags and all touch data; the polled flag stays set, so touches read as empty
	/// until the next LateUpdate.
	/// </summary>
	public void OnLoseFocus()
	{
		m_Dragging			= false;
		m_Zooming			= false;
		ResetTouchData();
	}

	public bool IsDragging()
	{
		return m_Dragging;
	}


	public bool IsZooming()
	{
		return m_Zooming;
	}

	public bool IsDraggingOrZooming()
	{
		return m_Dragging || m_Zooming;
	}

	public float GetDragSelectionRatio()
	{
		return m_DragSelectionRatio;
	}
	

	/////////////////////////////////////
	// General Unity functions - - - - - 
	/////////////////////////////////////

	private void Awake()
	{
		s_Instance = this;
	}

	/// <summary>
	/// Remains set until LateUpdate sees zero touches.
	/// </summary>
	public void SetMenusHasTouch()
	{
		m_MenusHaveTouch = true;
	}

	/// <summary>
	/// Blocks camera panning for the rest of this frame only, because LateUpdate resets it.
	/// </summary>
	public void	DisableDrag()
	{
		m_DragDisabled = true;
	}

	void Start () 
	{
		m_Camera			= gameObject.GetComponent<Camera>();
		// The yaw starts at north, so the initial view bearing is 0.
		m_ForwardYRot 		= m_NorthYRot;

		// The zoom reset is repeated on the first Update, after other objects have initialised.
		SnapResetZoom();
	}
	
	void Update () 
	{
		if(m_IsFullyInitalised == false)
		{
			SnapResetZoom();
			m_IsFullyInitalised = true;
		}
		
		// Reset every frame before any touch handling reads it.
		m_InputBlocked = false;

		// This is the single poll for the frame; later calls reuse the result until LateUpdate.
		GetTouchData();

		if(m_LoadingTouchBugFrameDelay > 0)
		{
			OnLoseFocus();
			m_LoadingTouchBugFrameDelay--;
		}

		// Hack for filtered input on drag whilst placing building
		if(WorldObjectManager.Instance().GetDraggingBuilding() != null && (MenuRoot.Instance().GetCurrentMenuName() == "HUD" || MenuSystem.Instance().GetCurrentMenuName() == "HUD"))
		{
			// Only the first finger scrolls at the screen edge, and all gesture state and momentum
			// are dropped so nothing continues after the building is placed.
			if(m_NumTouches > 0)
			{
				if(m_DragDisabled == false)
				{
					CameraUtils.ScreenEdgeDrag(m_Camera, m_TouchPlane, m_TouchData[0].position);
				}

				m_DragMomentum		= new Vector3();
				m_Zooming			= false;
				m_Dragging			= false;
				m_TwoFingerMode		= false;
				m_PinchRotating		= false;
				m_ResetCameraBearing = false;
			}
		}
		else
		{
			ProcessNormalMode();

			// Eases the yaw back to north and stops once the bearing is within half a degree.
			if (m_ResetCameraBearing)
			{
				RotateTowardsNorth(Time.deltaTime, 15.0f);

				float viewBearing = GetViewBearing();
				if (Mathf.Abs(viewBearing) < 0.5f)
				{
					m_ResetCameraBearing = false;
				}
			}
		}

		// Skipping the clamp on auto-scroll frames leaves the scripted scroll's movement for that
		// frame unclamped.
		if (m_AutoScrollUsedThisFrame == false)
		{
			CameraUtils.ClampCameraViewByCentre(m_Camera, m_TouchPlane, m_MinViewX, m_MaxViewX, m_MinViewZ, m_MaxViewZ);
		}
	}

	// to avoid camera property interpolation, call this when fov/rotation go from invisble to visible.
	public void SnapResetZoom()
	{
		// Applying the default FOV and then a zero-amount zoom at screen centre recomputes pitch
		// and position for that FOV in one step.
		Vector2 screenCentre = new Vector2(Screen.width, Screen.height) * 0.5f;

		m_Camera.fieldOfView = m_DefaultFOV;
		CameraUtils.ZoomPerspectiveCamera( m_Camera, m_TouchPlane, screenCentre, 0.0f, m_minFOV, m_maxFOV, m_MinPitch, m_MaxPitch, m_ForwardYRot );
	}

	void LateUpdate()
	{
		// Clearing the flag here means ScrollTowardsWorldPoint must run before this object's
		// Update in a frame for the clamp to be skipped.
		m_AutoScrollUsedThisFrame = false;

		// This runs after Update, so extra cameras copy the pose set this frame.
		foreach (Camera cam in m_SlaveCameras)
		{
			CameraUtils.CloneCameraProperties( m_Camera, cam );
		}

		// The touch counts as taken by UI if a menu owns it, input was consumed, the debug menu is
		// open or a popup is shown.
		bool touchEaten = m_MenusHaveTouch || InputManager.Instance().IsInputConsumed() || DebugMenu.Instance().IsOpen() || MenuRoot.Instance().IsPopupShown();

		// cancel out a selecting a building if we don't select a new one
		if (!touchEaten &&
			!m_InputBlocked &&
			m_TouchDownShouldCancelSelection &&
			m_TouchDownBuilding == null)
		{
			// With a gesture active and no building under the finger, the selection is cancelled
			// immediately, even while the finger is still down.
			WorldObjectManager.Instance().CancelCurrentSelection();
			m_TouchDownShouldCancelSelection = false;
		}

		if (!touchEaten && !m_InputBlocked && m_NumTouches == 0)
		{
			// When all fingers are up: an undragged touch on a building becomes a tap, unless a
			// building is already being moved; otherwise a pending cancel is applied. The release
			// frame still has m_Dragging set, so a drag never becomes a tap.
			if (!m_Dragging && m_TouchDownBuilding != null)
			{
				if (WorldObjectManager.Instance().GetDraggingBuilding() == null)
				{
					WorldObjectManager.Instance().OnCameraTapBuilding(m_TouchDownBuilding);
				}
			}
			else if (m_TouchDownShouldCancelSelection)
			{
				WorldObjectManager.Instance().CancelCurrentSelection();
			}
			
			m_TouchDownShouldCancelSelection	= false;
			m_TouchDownBuilding					= null;
		}

		// consuming input should force us to cancel out a selecting a building, even if touch is still down
		if(touchEaten)
		{
			// This frame's pending cancel is dropped here.
			m_TouchDownShouldCancelSelection = false;
		}

		if (m_Dragging == true ||
			m_PinchRotating == true ||
			m_Zooming == true)
		{
			// Any camera gesture cancels a building that is being moved.
			if (WorldObjectManager.Instance().GetDraggingBuilding() != null)
			{
				WorldObjectManager.Instance().CancelCurrentSelection();
			}
		}

		if (WorldObjectManager.Instance().GetDraggingBuilding() != null && m_TouchDownBuilding != null)
		{
			// Clearing this stops the eventual release from also tapping the building.
			m_TouchDownBuilding = null;
		}

		// Lets the next Update poll fresh touches.
		m_TouchPolledThisFrame			= false;

		InputManager.Instance().UnConsumeInput();

		if (m_MenusHaveTouch == true && m_NumTouches == 0)
		{
			m_MenusHaveTouch = false;
		}

		// DisableDrag therefore has to be called again every frame it is needed.
		m_DragDisabled = false;
	}

	public Camera GetCamera()
	{
		return m_Camera;
	}
	

	/////////////////////////////////////
	// Zoom - - - - - - - - - - - - - - 
	/////////////////////////////////////

	void ProcessOverZoomReset()
	{
		//Now we apply OverZoom

		if(m_TwoFingerMode == false)
		{
			// Example: with minimum 6, pre-min 8 and an FOV of 7, the fraction is 1/2, so at 60
			// fps the FOV rises by 35/60 × 0.5 ≈ 0.29 and is capped at 8; the 0.01 floor keeps the
			// last stretch from stalling.
			if(m_Camera.fieldOfView < m_PreOverZoomMinFOV)
			{
				float delta = m_PreOverZoomMinFOV - m_Camera.fieldOfView;
				float zoomDelta = delta / (m_PreOverZoomMinFOV - m_minFOV);
				if(zoomDelta < 0.01f)
					zoomDelta = 0.01f;

				float toApply = m_OverZoomFOVResetSpeed * Time.deltaTime * zoomDelta;
				m_Camera.fieldOfView += toApply;
				if(m_Camera.fieldOfView > m_PreOverZoomMinFOV)
					m_Camera.fieldOfView = m_PreOverZoomMinFOV;
			}
			else if(m_Camera.fieldOfView > m_PreOverZoomMaxFOV)
			{
				// This mirrors the lower case, using the gap between m_PreOverZoomMaxFOV and
				// m_maxFOV.
				float delta = m_Camera.fieldOfView - m_PreOverZoomMaxFOV;
				float zoomDelta = delta / (m_maxFOV - m_PreOverZoomMaxFOV);
				if(zoomDelta < 0.01f)
					zoomDelta = 0.01f;

				float toApply = m_OverZoomFOVResetSpeed * Time.deltaTime * zoomDelta;
				m_Camera.fieldOfView -= toApply;
				if(m_Camera.fieldOfView < m_PreOverZoomMaxFOV)
					m_Camera.fieldOfView = m_PreOverZoomMaxFOV;
			}

		}
	}


	/////////////////////////////////////
	// Touch handler  - - - - - - - - - 
	/////////////////////////////////////

	public Ray ScreenPointToRay( Vector2 screenPos )
	{
		return ScreenPointToRay(screenPos, m_Camera);
	}

	public static Ray ScreenPointToRay( Vector2 screenPos, Camera camera )
	{
		// Touch coordinates are in full-screen pixels, so they are rescaled to the camera's own
		// pixel rect before the ray is built.
		Vector2 rtPos = ScreenPosToRTPos( screenPos, camera );
		return camera.ScreenPointToRay( rtPos );
	}

	public static Vector2 ScreenPosToRTPos( Vector2 screenPos, Camera camera)
	{
		// A null camera yields (0,0).
		if(camera == null)
		{
			return new Vector2();
		}

		// Example: on a 1920×1080 screen with a camera of 960×540 pixels, (960,540) maps to
		// (480,270).
		float XRatio = screenPos.x/Screen.width;
		float YRatio = screenPos.y/Screen.height;
		return new Vector2(XRatio*camera.pixelWidth, YRatio*camera.pixelHeight);
	}

	public static Vector2 RTPosToScreenPos( Vector2 rtPos, Camera camera)
	{
		// This is the inverse of ScreenPosToRTPos.
		float rtXRatio = rtPos.x/camera.pixelWidth;
		float rtYRatio = rtPos.y/camera.pixelHeight;
		return new Vector2( rtXRatio*Screen.width, rtYRatio*Screen.height );
	}

	public void SetOpenMenuArea(float left, float right, bool restrictCamera = true)
	{
		// Left and right are screen X pixels and are compared inclusively with touch positions.
		m_RestrictInputForOpenMenu = restrictCamera;
		m_OpenMenuBoundsL = left;
		m_OpenMenuBoundsR = right;
	}

	void ProcessNormalMode()
	{
		// This is a local copy, so the menu checks below can zero it without changing
		// m_NumTouches, which LateUpdate still reads.
		int numTouches = m_NumTouches;
		// Momentum only carries the camera once every finger is up.
		if (numTouches <= 0 && m_DragMomentum.magnitude > 0.0f)
		{
			CameraUtils.ApplyMomentum(m_Camera, ref m_DragMomentum, m_MomentumReductionRate);
		}

		// Menu and band checks only gate the start of a gesture, so a gesture that is already
		// running keeps working over a menu.
		if (m_Dragging == false && m_Zooming == false && m_PinchRotating == false && m_TwoFingerMode==false)
		{
			if (m_MenusHaveTouch == true)
			{
				numTouches = 0;
			}
			else if (m_RestrictInputForOpenMenu)
			{
				for (int i = 0; i < numTouches; ++i)
				{
					if (m_TouchData[i].position.x >= m_OpenMenuBoundsL &&
						m_TouchData[i].position.x <= m_OpenMenuBoundsR)
					{
						numTouches = 0;
					}
				}
			}
		}

		if (InputManager.Instance().IsInputConsumed() == false && m_InputBlocked == false && m_MenusHaveTouch == false)
		{

			//Touch pad.
			if(numTouches == 1)
			{
				// One finger: it may pick a building, long-press it, or pan the camera.
				TouchData finger = m_TouchData[0];

				// check touch down on building
				if (finger.touchThisFrame == true)
				{
					m_TimeTouchDownWithoutDrag = 0.0f;

					// The pick happens only on the first frame of the touch, and only when no
					// building is being moved or already recorded.
					if (WorldObjectManager.Instance().GetDraggingBuilding() == null &&
						m_TouchDownBuilding == null)
					{
						Building buildingPicked = RayCastPick(m_TouchData[0].position);
						if (buildingPicked != null && buildingPicked.CanBeSelected())
						{
							m_TouchDownBuilding = buildingPicked;
							m_DragSelectionRatio = 0.0f;
						}
					}
				}

				//Mouse Drag
				if (!m_Dragging)
				{
					// Example: after 0.5 s held on a movable building the ratio is 0.5; after more
					// than 1 s the building starts its move drag.
					m_TimeTouchDownWithoutDrag += Time.deltaTime;

					if (m_TouchDownBuilding != null)
					{
						if (m_TouchDownBuilding.CanBeMoved() == true)
						{
							m_DragSelectionRatio = m_TimeTouchDownWithoutDrag / TOUCH_TIME_TO_ENTER_DRAG_MODE;
							if (m_TimeTouchDownWithoutDrag > TOUCH_TIME_TO_ENTER_DRAG_MODE)
							{
								m_TouchDownBuilding.StartMoveDrag();
								m_DragSelectionRatio = 0.0f;
								// The building's footprint is projected to the terrain and the
								// screen so that the finger offset is measured in screen pixels.
								Vector3 touchDownPos		= m_TouchDownBuilding.transform.position;
								touchDownPos.y				= WorldUtils.GetTerrainHeight(touchDownPos.x, touchDownPos.z);
								Vector3 screenPos			= m_Camera.WorldToScreenPoint(touchDownPos);
								screenPos					= RTPosToScreenPos(screenPos, m_Camera);
								m_BuildingDragScreenOffset	= screenPos - m_TouchData[0].position;
							}
						}
						else
						{
							m_DragSelectionRatio = 0.0f;
						}
					}
				}
				else
				{
					// Once dragging, the long-press never completes.
					m_TimeTouchDownWithoutDrag = 0.0f;
					m_DragSelectionRatio = 0.0f;
				}

				// A new touch, or a switch from two fingers back to one, re-anchors the start
				// point so the camera does not jump.
				if(m_TouchData[0].touchThisFrame == true || m_TwoFingerMode == true)
				{
					m_Dragging		= false;
					m_TouchStartPos = m_TouchData[0].position;
					m_TimeTouchDownWithoutDrag = 0.0f;
				}
				else
				{	
					Vector3 currentPos		= m_TouchData[0].position;
					Vector3 delta			= m_TouchStartPos - currentPos;

					// Once movement passes m_MinDragPx, the drag starts from the current position
					// instead of the original touch point.
					if(!m_Dragging && delta.magnitude > m_MinDragPx)
					{
						m_Dragging				= true;
						m_TouchStartPos			= currentPos;
						m_CameraDragTouchPos	= m_TouchStartPos;
						m_CameraDragTouchPosLastFrame = m_TouchStartPos;
					}
					else if(m_Dragging)
					{
						if(m_EnableCameraInertia)
						{
							// Example: last smoothed x 100 and finger x 140 give 120 this frame,
							// which halves the step and smooths the movement.
							m_CameraDragTouchPos = Vector3.Lerp(m_CameraDragTouchPosLastFrame, currentPos, 0.5f);
							if (m_DragDisabled == false)
							{
								CameraUtils.DragCamera(m_Camera, m_TouchPlane, 
									m_CameraDragTouchPos, m_CameraDragTouchPosLastFrame,
									ref m_DragMomentum, m_MomentumReductionRateDragging, m_MomentumAccumulationRate);
							}
							m_CameraDragTouchPosLastFrame = m_CameraDragTouchPos;
						}
						else if(m_DragDisabled == false)
						{	
							CameraUtils.DragCamera(m_Camera, m_TouchPlane,
								currentPos, m_TouchStartPos,
								ref m_DragMomentum, m_MomentumReductionRateDragging, m_MomentumAccumulationRate);
						}
						
						m_TouchStartPos			= currentPos;
					}
					else if(m_DragDisabled == false)
					{
						// Below the drag threshold, both points are the same, so no pan is
						// requested.
						CameraUtils.DragCamera(m_Camera, m_TouchPlane,
							m_TouchStartPos, m_TouchStartPos,
							ref m_DragMomentum, m_MomentumReductionRateDragging, m_MomentumAccumulationRate);
					}
				}

				// Any two-finger mode ends as soon as only one finger remains.
				m_Zooming			= false;
				m_TwoFingerMode		= false;
				m_PinchRotating		= false;
			}
			//Two fingers, do Pinch zooming with rotation
			else if (numTouches == 2)
			{
				// Two fingers: pinch zoom, twist rotation and panning by the midpoint, all of
				// which can run at once.
				m_DragSelectionRatio = 0.0f;

				TouchData touchA	= m_TouchData[0];
				TouchData touchB	= m_TouchData[1];
				Vector3 touchDelta	= touchB.position - touchA.position;

				Vector3 touchCenter	= touchA.position + (touchDelta * 0.5f );
				float angle			= MathUtils.GetBearing(touchDelta) * Mathf.Rad2Deg;
				float angleDelta	= angle - m_PinchZoomStartAngle;
				// These loops wrap the delta to [-180,180]; for example, an angle of 170 against a
				// start of -175 gives 345, which wraps to -15.
				for (;angleDelta < -180.0f; angleDelta += 360.0f); // For loop to normalise bearings.
				for (;angleDelta > 180.0f; angleDelta -= 360.0f);
				// On the first two-finger frame the current angle becomes the reference, so no
				// twist is applied.
				if (m_TwoFingerMode==false)
				{
					m_PinchZoomStartAngle = angle;
					angleDelta = 0.0f;
				}
				
				float	dragThresholdPx			= 10.0f;
				float	rotateThresholdAngl		= 7.0f;
				
				// determine whether to do rotate
				if (m_PinchRotating == false)
				{
					// Rotation begins only after a 7° twist. The crossing frame only re-anchors
					// the angle, and later frames rotate by each frame's change.
					float absAngleDelta	= Mathf.Abs(angleDelta);
					if(absAngleDelta > rotateThresholdAngl)
					{
						m_PinchRotating = true;
						m_ResetCameraBearing = false;

						m_PinchZoomStartAngle = angle;
					}
					angleDelta			= 0;
				}
				
				float currentDist	= touchDelta.magnitude;
				// Example: fingers 500 px apart give 32.5.
				float deltaPxDist	= currentDist * m_PinchZoomSpeed;

				if(m_PinchRotating)
				{
					// but always do rotate
					m_ForwardYRot += angleDelta * m_TouchRotationSpeed;
					CameraUtils.ApplyCameraRotation(m_Camera, m_TouchPlane, touchCenter,
						m_minFOV, m_maxFOV, m_MinPitch, m_MaxPitch, m_ForwardYRot);
					m_PinchZoomStartAngle = angle;
				}

				// determine whether to do zoom
				if(m_Zooming)
				{
					// always zoom if we're in zoom mode
					CameraUtils.ZoomPerspectiveCamera(m_Camera, m_TouchPlane, touchCenter, 
						(m_PinchZoomDist - deltaPxDist),
						m_minFOV, m_maxFOV, m_MinPitch, m_MaxPitch, m_ForwardYRot);
					// The amount passed is previous minus current scaled spacing, so spreading the
					// fingers gives a negative amount, the same sign as scrolling the wheel up.
					m_PinchZoomDist		= deltaPxDist;
				}
				else
				{
					// only enter zoom mode when we exceed our threshold from the previous zoom 'target' - we can rotate in this mode
					float foo = m_PinchZoomDist - deltaPxDist;
					// m_PinchZoomDist keeps its value from the last pinch, so the threshold is
					// measured against it. Example: stored 20 and current 32.5 differ by 12.5,
					// which exceeds 10, so zoom mode begins.
					if (Mathf.Abs(foo) > dragThresholdPx)
					{
						m_PinchZoomDist = deltaPxDist;

						m_Zooming		= true;
					}
				}

				// Always pan camera by center drag
				if( m_TwoFingerMode && m_DragDisabled == false )
				{
					// On the first two-finger frame m_TouchStartPos is still the one-finger point,
					// so panning waits until the midpoint has been stored.
					CameraUtils.DragCamera(m_Camera, m_TouchPlane,
						touchCenter, m_TouchStartPos,
						ref m_DragMomentum, m_MomentumReductionRateDragging, m_MomentumAccumulationRate );
				}
				
				m_TwoFingerMode		= true;
				m_TouchStartPos		= touchCenter;

			}
			// no touches
			else
			{
				// On a release frame the gesture flags survive one more frame, so LateUpdate can
				// tell a drag from a tap.
				bool touchReleased	= false;
				for(int i=0; i<m_TouchData.Length; i++)
				{
					if( m_TouchData[i].releaseThisFrame == true )
					{
						touchReleased = true;
					}
				}

				if( !touchReleased && numTouches <= 0 )
				{
					m_Zooming			= false;
					m_TwoFingerMode		= false;
					m_Dragging			= false;
					m_PinchRotating		= false;
					m_DragSelectionRatio = 0.0f;
				}
			}
		}
		else if (InputManager.Instance().IsInputConsumed() == false)
		{
			// Input blocked or held by menus clears any long-press progress.
			m_DragSelectionRatio = 0.0f;
		}

		if (InputManager.Instance().IsInputConsumed() == false &&
			m_InputBlocked == false &&
			WorldObjectManager.Instance().GetSelectedBuilding() != null)
		{
			if (m_Dragging == true ||
				m_Zooming == true ||
				m_TwoFingerMode == true ||
				m_PinchRotating == true ||
				(m_NumTouches == 1 && m_TouchDownBuilding != WorldObjectManager.Instance().GetSelectedBuilding()))
			{
				// A pan, zoom or twist, or a single touch on a different building, marks the
				// current selection for cancel in LateUpdate.
				m_TouchDownShouldCancelSelection = true;
			}
		}

		// - MOUSE
		float mouseZoomAmt = 0.0f;
		float axis = Input.GetAxis("Mouse ScrollWheel");
		// Scrolling up gives a positive axis and therefore a negative zoom amount.
		mouseZoomAmt = -axis * 15.0f;
		
		// This call runs every frame, even when the amount is 0, so m_ZoomRatio always reflects
		// the current zoom.
		m_ZoomRatio = CameraUtils.ZoomPerspectiveCamera( m_Camera, m_TouchPlane, Input.mousePosition, mouseZoomAmt, 
			m_minFOV, m_maxFOV, m_MinPitch, m_MaxPitch, m_ForwardYRot );
	}
	
	public Vector3 GetBuildingScreenSpaceDragOffset()
	{
		return m_BuildingDragScreenOffset;
	}

	public float GetZoomRatio()
	{
		return m_ZoomRatio;
	}


	/////////////////////////////////////
	// The cool stuff! :) - - - - - - - 
	/////////////////////////////////////

	public void ResetCameraBearing()
	{
		m_ResetCameraBearing = true;
	}

	public void RotateTowardsNorth(float delta, float speed = 0.5f)
	{
		// The yaw moves by the bearing times speed times the frame time, which is a proportional
		// approach. Example: a bearing of 30 with speed 15 at 60 fps adds 7.5°, leaving a bearing
		// of 22.5.
		float viewBearing = GetViewBearing();
		if (viewBearing > 180)
		{
			m_ForwardYRot = m_ForwardYRot - (Time.deltaTime * viewBearing * speed);
		}
		else
		{
			m_ForwardYRot = m_ForwardYRot + (Time.deltaTime * viewBearing * speed);
		}

		Vector2 screenCentre = new Vector2(Screen.width, Screen.height) * 0.5f;
		// Rotation pivots around the ground point at screen centre.
		CameraUtils.ApplyCameraRotation(m_Camera, m_TouchPlane, screenCentre, m_minFOV, m_maxFOV, m_MinPitch, m_MaxPitch, m_ForwardYRot);
	}

	public void ZoomToDefaultRatio(float delta, float speed = 5.0f)
	{
		Vector2 screenCentre	= new Vector2(Screen.width, Screen.height) * 0.5f;
		float currentFOV		= m_Camera.fieldOfView;
		// The step is proportional to the remaining gap and is capped at the default, so the FOV
		// never overshoots. Example: FOV 45, default 25, delta 1/60 and speed 5 give 45 − 1.67 =
		// 43.33.
		float fovDelta			= Mathf.Abs(m_DefaultFOV - currentFOV);
		if (currentFOV < m_DefaultFOV)
		{
			currentFOV += delta * fovDelta * speed;
			if ( currentFOV > m_DefaultFOV )
			{
				currentFOV = m_DefaultFOV;
			}
		}
		else
		{
			currentFOV -= delta * fovDelta * speed;
			if (currentFOV < m_DefaultFOV)
			{
				currentFOV = m_DefaultFOV;
			}
		}

		m_Camera.fieldOfView	= currentFOV;

		// A zero-amount zoom refits pitch and position to the new FOV.
		CameraUtils.ZoomPerspectiveCamera(m_Camera, m_TouchPlane, screenCentre, 0.0f, m_minFOV, m_maxFOV, m_MinPitch, m_MaxPitch, m_ForwardYRot);
	}

	public float Zoom(float delta, float speed = 5.0f)
	{
		Vector2 screenCentre = new Vector2(Screen.width, Screen.height) * 0.5f;

		// The return value is whatever ZoomPerspectiveCamera reports for the new zoom.
		return CameraUtils.ZoomPerspectiveCamera(m_Camera, m_TouchPlane, screenCentre, delta * speed, m_minFOV, m_maxFOV, m_MinPitch, m_MaxPitch, m_ForwardYRot);
	}

	public float GetViewBearing()
	{
		// Example: north 10 and yaw 370 give -360, which wraps to 0.
		float viewBearing = m_NorthYRot - m_ForwardYRot;
		for (; viewBearing < -180.0f; viewBearing += 360.0f) ;
		for (; viewBearing > 180; viewBearing -= 360.0f) ;		
		
		return viewBearing;
	}

	public bool ScrollTowardsWorldPoint(Vector3 wp, float speed = 2.0f, bool requireCentreLock = false) {
		return ScrollTowardsWorldPoint(wp, Vector3.zero, speed, requireCentreLock);
	}

	public bool ScrollTowardsWorldPoint(Vector3 wp, Vector3 screenOffset, float speed = 2.0f, bool requireCentreLock = false)
	{
		// The result is in the camera's pixel rect, and the off-screen test and centre below use
		// the same space.
		Vector3 screenPos =  m_Camera.WorldToScreenPoint(wp);
		
		// See if the world point is off screen, in which case we need to find a way to ignore the normal drag threshold
		bool offScreen = false;
		if (screenPos.x < 0 ||
			screenPos.x > m_Camera.pixelWidth ||
			screenPos.y < 0 ||
			screenPos.y > m_Camera.pixelHeight)
		{
			// An off-screen target is replaced by a point 15 world units from the ground at screen
			// centre, towards the target, so the scroll heads the right way with a usable screen
			// position.
			Vector3 screenMid = TouchPlaneRayCast(new Vector3(Screen.width*0.5f, Screen.height*0.5f, 0.0f));
			
			Vector3 dirToTarget = wp - screenMid;
			screenPos = m_Camera.WorldToScreenPoint(screenMid + (dirToTarget.normalized * 15.0f));

			offScreen = true;
		}
		
		// Figure out how close we are, and progress in the direction of the point. We have to use the pixel width due to aspect ratio changes.
		Vector2 delta = new Vector3(m_Camera.pixelWidth * 0.5f, m_Camera.pixelHeight * 0.5f, 0.0f) + screenOffset - screenPos;

		// we dont use a screen space threshold in the X axis because it makes no sense for buildings etc on the sides
		// of the screen to be selected
		if (requireCentreLock == false &&
			!offScreen)
		{
			// Unless centre lock is required, a 5% dead zone per axis counts near-centred targets
			// as reached.
			float xUnlockThreshold = m_Camera.pixelWidth * 0.05f;
			float yUnlockThreshold = m_Camera.pixelHeight * 0.05f;
			if (Mathf.Abs(delta.x) < xUnlockThreshold)
			{
				delta.x = 0.0f;
			}
			if (Mathf.Abs(delta.y) < yUnlockThreshold)
			{
				delta.y = 0.0f;
			}
		}

		float deltaMag = delta.magnitude;

		// The step is a fraction of screen height per second, scaled down linearly within one
		// screen width and capped at the remaining distance. Example: 1920×1080 at 60 fps with
		// speed 2 gives 36 px, and at 480 px away gives 36 × 0.25 = 9 px.
		float curDrag = m_Camera.pixelHeight * Time.deltaTime * speed;
		float minDrag = m_Camera.pixelWidth;
		if (deltaMag < minDrag)
		{
			curDrag *= deltaMag / minDrag;
		}

		if (curDrag > deltaMag)
		{
			curDrag = deltaMag;
		}

		delta = delta.normalized * curDrag;
		
		Vector2 dragStart = new Vector2(m_Camera.pixelWidth * 0.5f, m_Camera.pixelHeight * 0.5f);
		// Dragging from the centre to centre minus delta moves the view so the target approaches
		// the centre plus offset.
		CameraUtils.DragCamera(m_Camera, m_TouchPlane, 
			dragStart, dragStart - delta,
			ref m_DragMomentum, m_MomentumReductionRate, m_MomentumAccumulationRate);

		m_AutoScrollUsedThisFrame = true;

		// Returns true once the target is within 2.5% of screen height, for example 27 px at 1080.
		return deltaMag < m_Camera.pixelHeight * 0.025f;
	}

	public Building RayCastPick(Vector2 screenPos)
	{
		Ray ray = this.ScreenPointToRay(screenPos);

		// always check for hits on invalid buildings as they are placed out of range for the collider
		RaycastHit[] allHits = Physics.RaycastAll(ray);
		// First pass: any hit building, or its parent, that is flagged as placed in an invalid
		// location wins, even if something else is nearer.
		for (int i = 0; i < allHits.Length; ++i)
		{
			if (allHits[i].collider.gameObject != null)
			{
				Building building = allHits[i].collider.gameObject.GetComponent<Building>();
				if (building != null)
				{
					if (building.IsPlacedInInvalidLocation())
					{
						return building;
					}
				}
				else if (allHits[i].collider.gameObject.transform.parent != null &&
					 allHits[i].collider.gameObject.transform.parent.gameObject != null)
				{
					building = allHits[i].collider.gameObject.transform.parent.gameObject.GetComponent<Building>();
					if (building != null)
					{
						if (building.IsPlacedInInvalidLocation())
						{
							return building;
						}
					}
				}
			}
		}



		RaycastHit hit;
		 
		Person pickedPerson = null;

		// Second pass uses only the nearest hit, checking the collider's object and then its
		// parent for a building or character.
		if(Physics.Raycast (ray, out hit))
	    {
			Building building = hit.collider.gameObject.GetComponent<Building>();

			if (building != null)
			{
				return building;
			}

			// check if its a character - if its the last character selected - hints to UI state machine to change state
			AICharacter character = hit.collider.gameObject.GetComponent<AICharacter>();

			if (character != null)
			{
				pickedPerson	= character.GetPerson();
			}

			if (hit.collider.gameObject.transform.parent != null &&
				hit.collider.gameObject.transform.parent.gameObject != null)
			{
				building = hit.collider.gameObject.transform.parent.gameObject.GetComponent<Building>();
				if (building != null)
				{
					return building;
				}

				// check if its a character - if its the last character selected - hints to UI state machine to change state
				character = hit.collider.gameObject.transform.parent.gameObject.GetComponent<AICharacter>();

				if (character != null)
				{
					pickedPerson	= character.GetPerson();
				}
			}
	    }

		// This runs only when no building was returned, and passes null if no character was hit.
		CharacterMenu.Instance().SelectedCharacter(pickedPerson);

		// The fallback looks up a building from the terrain point under the touch.
		Vector3 touchPosWS = WorldUtils.GetTerrainPosUnderTouch( screenPos );

		Building pickedBuilding = WorldObjectManager.Instance().GetBuildingAtWorldPos(touchPosWS);

		return pickedBuilding;
	}

	public Vector3 TouchPlaneRayCast(Vector3 touchPos)
	{
		Ray ray	= this.ScreenPointToRay(touchPos);

		float distance	= 0.0f;
		// The bool result is ignored, and the point is rebuilt from the distance Unity writes.
		m_TouchPlane.Raycast(ray, out distance);

		return ray.origin + ray.direction * distance;
	}



	
	public TouchData[] GetTouchData()
	{
		// The flag is cleared in LateUpdate, so every caller in a frame sees the same snapshot.
		if( !m_TouchPolledThisFrame )
		{
			m_TouchPolledThisFrame = true;
			m_NumTouches = InputUtils.PollTouchData(m_TouchData);
		}

		return m_TouchData;
	}

	public void ResetTouchData()
	{
		// Menu touch state is cleared together with the camera's own state.
		MenuControllers.ResetTouchData();

		for(int i=0; i<m_TouchData.Length; i++)
		{
			m_TouchData[i] = new TouchData();
		}

		m_NumTouches			= 0;
		// Marking the data as polled stops a later GetTouchData in this frame from refilling it.
		m_TouchPolledThisFrame	= true;
	}

	public int GetNumTouches()
	{
		// Polling first makes the count valid even when this is called before Update.
		GetTouchData();
		return m_NumTouches;
	}

	public void AddSlaveCamera(Camera camera)
	{
		m_SlaveCameras.Add( camera );
	}

	public float GetCurrentRotaion()
	{
		// Returns the raw yaw, which is not wrapped to [-180,180].
		return m_ForwardYRot;
	}
}
