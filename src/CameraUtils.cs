/*
 * Static helpers for a camera looking at a ground Plane. Screen positions are rescaled to the
 * camera's own pixel size, turned into rays and intersected with the floor. Most methods then move
 * the camera by the gap between two such floor points, so a chosen screen point stays over the
 * same ground after a zoom, tilt or drag. Drag and momentum share a momentum vector that the
 * caller owns and passes by ref. The coroutines drive CameraController frame by frame: they turn
 * to north until the bearing is under 0.5, then scroll, and in one case zoom.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CameraUtils
{
	/// <summary>
	/// Maps by proportion, so a camera whose pixel size differs from the screen still gets the
	/// matching point. With a screen 1920 wide, pixelWidth 960 and x 960, the ratio is 0.5 and the
	/// result is 480.
	/// </summary>
	public static Vector2 ScreenPosToRTPos(Vector2 screenPos, Camera camera)
	{
		float widthRatio = screenPos.x / Screen.width;
		float heightRatio = screenPos.y / Screen.height;

		return new Vector2(widthRatio * camera.pixelWidth, heightRatio * camera.pixelHeight);
	}

	public static Ray ScreenPointToRay(Vector2 screenPos, Camera camera)
	{
		Vector2 rtPos = ScreenPosToRTPos(screenPos, camera);

		return camera.ScreenPointToRay(rtPos);
	}

	/// <summary>
	/// Keeps the floor point under screenFocalPoint fixed while zooming. FOV is changed and
	/// clamped, the pitch is set from where FOV sits in its range, and then the camera is shifted
	/// back. With FOV 20 to 60, a current FOV of 40 and rotation 30 to 70, normalizedFOV is 0.5 and
	/// the pitch is 50; that 0.5 is returned.
	/// </summary>
	public static float ZoomPerspectiveCamera(Camera camera, Plane floor, Vector3 screenFocalPoint, float zoomChange, float minFOV, float maxFOV, float minRot, float maxRot, float yRot)
	{
		// set focal point
		Ray ray = ScreenPointToRay(screenFocalPoint, camera);
		float enter = 0.0f;
		floor.Raycast(ray, out enter);
		Vector3 hitPointBeforeZoom = ray.origin + (ray.direction * enter);

		// zoom
		camera.fieldOfView += zoomChange;
		if (camera.fieldOfView > maxFOV) { camera.fieldOfView = maxFOV; }
		if (camera.fieldOfView < minFOV) { camera.fieldOfView = minFOV; }

		// rotate
		float fovRange = maxFOV - minFOV;
		float normalizedFOV = (camera.fieldOfView - minFOV)/fovRange;

		float rotationRange = maxRot - minRot;
		float rotation = minRot + (rotationRange * normalizedFOV);

		Quaternion rot = Quaternion.Euler(rotation, yRot, 0.0f);
		camera.transform.rotation = rot;

		// position compensation
		ray = ScreenPointToRay(screenFocalPoint, camera);
		enter = 0.0f;
		floor.Raycast(ray, out enter);
		Vector3 hitPointAfterZoom = ray.origin + (ray.direction * enter);

		// Both hit points lie on the floor and the rotation is already final, so moving the camera
		// by their difference places the new hit exactly on the old one.
		Vector3 offset = hitPointBeforeZoom - hitPointAfterZoom;
		camera.transform.position += offset;

		return normalizedFOV;
	}

	/// <summary>
	/// Runs the same pitch and compensation steps as ZoomPerspectiveCamera but leaves fieldOfView
	/// alone, so it reapplies pitch and yRot for the current FOV.
	/// </summary>
	public static void ApplyCameraRotation(Camera camera, Plane floor, Vector3 screenFocalPoint, float minFOV, float maxFOV, float minRot, float maxRot, float yRot)
	{
		// set focal point
		Ray ray = ScreenPointToRay(screenFocalPoint, camera);
		float enter = 0.0f;
		floor.Raycast(ray, out enter);
		Vector3 hitPointBeforeZoom = ray.origin + (ray.direction * enter);

		// rotate
		float fovRange = maxFOV - minFOV;
		float normalizedFOV = (camera.fieldOfView - minFOV)/fovRange;

		float rotationRange = maxRot - minRot;
		float rotation = minRot + (rotationRange * normalizedFOV);

		Quaternion rot = Quaternion.Euler(rotation, yRot, 0.0f);
		camera.transform.rotation = rot;

		// position compensation
		ray = ScreenPointToRay(screenFocalPoint, camera);
		enter = 0.0f;
		floor.Raycast(ray, out enter);
		Vector3 hitPointAfterZoom = ray.origin + (ray.direction * enter);

		Vector3 offset = hitPointBeforeZoom - hitPointAfterZoom;
		camera.transform.position += offset;
	}

	/// <summary>
	/// Moves the camera by the last-frame floor point minus the this-frame floor point, so the
	/// ground under the finger follows it.
	/// </summary>
	public static void DragCamera(Camera camera, Plane floor, Vector3 touchPosThisFrame, Vector3 touchPosLastFrame, ref Vector3 momentum, float momentumReductionRate, float momentumAccumulationRate)
	{
		// current ray
		Ray ray = ScreenPointToRay(touchPosThisFrame, camera);
		float enter = 0.0f;
		floor.Raycast(ray, out enter);
		Vector3 hitPointThisFrame = ray.origin + (ray.direction * enter);

		// last ray
		ray = ScreenPointToRay(touchPosLastFrame, camera);
		enter = 0.0f;
		floor.Raycast(ray, out enter);
		Vector3 hitPointLastFrame = ray.origin + (ray.direction * enter);

		// compensation
		Vector3 offset = hitPointLastFrame - hitPointThisFrame;
		// Dropping y keeps the camera height unchanged.
		offset.y = 0.0f;

		momentum += offset * momentumAccumulationRate;
		// Decays momentum toward zero with t equal to deltaTime times the rate. For example, 0.02
		// and 5 give t of 0.1, which removes 10% per call; Lerp clamps t, so any t of 1 or more
		// clears momentum at once.
		momentum = Vector3.Lerp(momentum, Vector3.zero, Time.deltaTime * momentumReductionRate);

		camera.transform.position += offset;
	}

	public static Vector3 RayPlane(Camera camera, Plane floor, Vector3 touchPos)
	{
		// current ray
		Ray ray = ScreenPointToRay(touchPos, camera);
		float enter = 0.0f;
		floor.Raycast(ray, out enter);
		Vector3 hitPointThisFrame = ray.origin + (ray.direction * enter);
		return hitPointThisFrame;
	}

	/// <summary>
	/// Decays first and then moves by what is left, so the step shrinks on each call even without
	/// new drag input.
	/// </summary>
	public static void ApplyMomentum(Camera camera, ref Vector3 momentum, float momentumReductionRate)
	{
		momentum = Vector3.Lerp(momentum, Vector3.zero, Time.deltaTime * momentumReductionRate);
		camera.transform.position += momentum;
	}

	/// <summary>
	/// Takes the floor point under the screen centre, clamps its x and z into the box, and shifts
	/// the camera by the difference. A centre at x 12 with maxX 10 moves the camera by -2 in x.
	/// </summary>
	public static void ClampCameraViewByCentre(Camera camera, Plane floor, float minX, float maxX, float minZ, float maxZ)
	{
		Ray ray = ScreenPointToRay(new Vector2(Screen.width, Screen.height) * 0.5f, camera);
		float enter = 0.0f;
		floor.Raycast(ray, out enter);
		Vector3 point = ray.origin + (ray.direction * enter);
		Vector3 originalPoint = point;

		if (point.x < minX) { point.x = minX; }
		if (point.z < minZ) { point.z = minZ; }
		if (point.x > maxX) { point.x = maxX; }
		if (point.z > maxZ) { point.z = maxZ; }

		Vector3 offset = point - originalPoint;
		camera.transform.position = camera.transform.position + offset;
	}

	/// <summary>
	/// Inside the edge band, a direction component grows linearly from 0 at the band's inner line
	/// to 1 at the edge. With boundaryPercent 0.15 and x at 5% of the width, the magnitude is 1 -
	/// 0.05/0.15, about 0.67, pointing left.
	/// </summary>
	public static void ScreenEdgeDrag(Camera camera, Plane floor, Vector3 touchPosThisFrame, float boundaryPercent = 0.15f, float speed = 0.3f)
	{
		Vector3 direction = new Vector3 ();
		Vector2 screenPos = new Vector2 (touchPosThisFrame.x / Screen.width, touchPosThisFrame.y / Screen.height);

		// X
		if (screenPos.x < boundaryPercent) 
		{
			float mag = 1.0f - (screenPos.x / boundaryPercent);
			direction.x = -1.0f * mag;

		} 
		else if (screenPos.x > 1.0f - boundaryPercent)
		{
			float mag = (screenPos.x - (1.0f - boundaryPercent)) / boundaryPercent;
			direction.x = 1.0f * mag;
		}

		// y
		if (screenPos.y < boundaryPercent) 
		{
			float mag = 1.0f - (screenPos.y / boundaryPercent);
			direction.y = -1.0f * mag;

		} 
		else if (screenPos.y > 1.0f - boundaryPercent)
		{
			float mag = (screenPos.y - (1.0f - boundaryPercent)) / boundaryPercent;
			direction.y = 1.0f * mag;
		}

		// call drag
		if (direction.magnitude > 0.0f) {
			Vector3 momentum = new Vector3();
			Vector3 center = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f);
			// Simulates a drag from pos to center, so DragCamera moves the camera by floor(pos) -
			// floor(center), toward the touched edge. The local momentum and the zero rates leave
			// no momentum behind.
			Vector3 offset = new Vector3(Screen.width * direction.x, Screen.height * direction.y, 0.0f) * speed * Time.deltaTime;
			Vector3 pos = center + offset;
			DragCamera (camera, floor, center, pos, ref momentum, 0.0f, 0.0f);
		}
	}

	/// <summary>
	/// Copies the local rotation rather than the world rotation, along with position, projection,
	/// FOV and clip planes.
	/// </summary>
	public static void CloneCameraProperties(Camera source, Camera target)
	{
		// ortho
		target.orthographicSize = source.orthographicSize;
		target.orthographic = source.orthographic;

		target.transform.position = source.transform.position;
		target.transform.localRotation = source.transform.localRotation;

		// perspective
		target.orthographic = source.orthographic;
		target.projectionMatrix = source.projectionMatrix;
		target.fieldOfView = source.fieldOfView;
		target.farClipPlane = source.farClipPlane;
		target.nearClipPlane = source.nearClipPlane;
	}

	/// <summary>
	/// Focuses on the first building of the type, if there is one; yielding the inner enumerator
	/// makes the Unity coroutine run it to completion.
	/// </summary>
	public static IEnumerator FocusOnBuildingType(System.Type type, float speed = 2.0f)
	{
		List<Building> buildings = Jet.Singleton<WorldObjectManager>.Instance().GetBuildingsByType(type);

		if (buildings.Count > 0) {
			yield return FocusOnPoint (buildings[0].transform.position, speed);
		} 
	}

	public static IEnumerator FocusOnBuildingType(string id, float speed = 2.0f)
	{
		List<Building> buildings = Jet.Singleton<WorldObjectManager>.Instance().GetBuildingsByID(id);

		if (buildings.Count > 0) {
			yield return FocusOnPoint (buildings[0].transform.position, speed);
		} 
	}

	/// <summary>
	/// Works in two phases: it turns toward north every frame until the bearing is under 0.5, then
	/// calls ScrollTowardsWorldPoint every frame until that returns true.
	/// </summary>
	public static IEnumerator FocusOnPoint(Vector3 point, float speed = 2.0f)
	{
		// Orient to north
		CameraController.GetInstance().RotateTowardsNorth (Time.deltaTime, 15);
		float bearing = CameraController.GetInstance().GetViewBearing();
		while (Mathf.Abs(bearing) >= 0.5f) {

			CameraController.GetInstance().RotateTowardsNorth (Time.deltaTime, 15);
			bearing = CameraController.GetInstance().GetViewBearing();
			yield return null;
		}

		while (!CameraController.GetInstance().ScrollTowardsWorldPoint (point, speed, true)) {
			yield return null;
		}
	}

	public static IEnumerator FocusOnPointZoom(Vector3 point, float ratio, float speed)
	{
		// Orient to north
		CameraController.GetInstance().RotateTowardsNorth (Time.deltaTime, 15);
		float bearing = CameraController.GetInstance().GetViewBearing();
		while (Mathf.Abs(bearing) >= 0.5f)
		{
			CameraController.GetInstance().RotateTowardsNorth (Time.deltaTime, 15);
			bearing = CameraController.GetInstance().GetViewBearing();
			yield return null;
		}

		bool finished;
		finished = CameraController.GetInstance ().ScrollTowardsWorldPoint (point, speed, true);
		// Zoom with a negative speed returns the current ratio. The loop below stops once that
		// ratio is at or below ratio, whatever the scroll reports.
		float currentRatio = CameraController.GetInstance ().Zoom (Time.deltaTime, -speed);

		while (currentRatio > ratio)
		{
			finished = CameraController.GetInstance ().ScrollTowardsWorldPoint (point, speed, true);
			currentRatio = CameraController.GetInstance ().Zoom (Time.deltaTime, -speed);
			yield return null;
		}
	}


}
