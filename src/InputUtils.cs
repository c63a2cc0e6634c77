using UnityEngine;

/// <summary>
/// Reads the device into TouchData records.
/// </summary>
public static class InputUtils
{
	/// <summary>
	/// Fills touches from Input.touches (a touch that has ended or been cancelled is not held) or,
	/// when no finger is on the screen, from the left mouse button as touch 0. Returns how many
	/// are held. Null slots are filled with new records.
	/// </summary>
	public static int PollTouchData(TouchData[] touches)
	{
		Touch[] fingers = Input.touches;
		int count = 0;
		for (int i = 0; i < touches.Length; i++)
		{
			bool held = false;
			Vector3 position = Vector3.zero;
			if (fingers.Length > 0)
			{
				if (i < fingers.Length && fingers[i].phase != TouchPhase.Ended && fingers[i].phase != TouchPhase.Canceled)
				{
					held = true;
					position = fingers[i].position;
				}
			}
			else if (i == 0 && Input.GetMouseButton(0))
			{
				held = true;
				position = Input.mousePosition;
			}

			if (touches[i] == null)
			{
				touches[i] = new TouchData();
			}
			TouchData touch = touches[i];
			touch.touchThisFrame = held && !touch.touchDown;
			touch.releaseThisFrame = !held && touch.touchDown;
			touch.touchDown = held;
			if (held)
			{
				touch.position = position;
				count++;
			}
		}
		return count;
	}
}
