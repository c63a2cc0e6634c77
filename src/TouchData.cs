using UnityEngine;

/// <summary>
/// One finger (or the mouse) for the current frame, as filled by InputUtils.PollTouchData. The
/// record lives on from frame to frame, so the edges are worked out against its last state.
/// </summary>
public class TouchData
{
	/// <summary>
	/// Screen pixels from the bottom left; kept at the last place held after a release.
	/// </summary>
	public Vector3 position = Vector3.zero;

	/// <summary>
	/// Held this frame.
	/// </summary>
	public bool touchDown = false;

	/// <summary>
	/// Went down this frame.
	/// </summary>
	public bool touchThisFrame = false;

	/// <summary>
	/// Went up this frame.
	/// </summary>
	public bool releaseThisFrame = false;
}
