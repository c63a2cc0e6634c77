/// <summary>
/// The touches the SVG menus read: MenuRoot polls them once a frame, before its layers run.
/// </summary>
public static class MenuControllers
{
	static TouchData[] s_TouchData = NewTouchData();
	static bool s_InputBlocked = false;

	static TouchData[] NewTouchData()
	{
		TouchData[] touches = new TouchData[4];
		for (int i = 0; i < touches.Length; i++)
		{
			touches[i] = new TouchData();
		}
		return touches;
	}

	/// <summary>
	/// While blocked the menus see no finger down (a held one is released).
	/// </summary>
	public static void BlockMenuInput(bool block)
	{
		s_InputBlocked = block;
	}

	/// <summary>
	/// Reads the device for this frame; called by MenuRoot.
	/// </summary>
	public static void Update()
	{
		if (s_InputBlocked)
		{
			for (int i = 0; i < s_TouchData.Length; i++)
			{
				TouchData touch = s_TouchData[i];
				touch.releaseThisFrame = touch.touchDown;
				touch.touchThisFrame = false;
				touch.touchDown = false;
			}
			return;
		}
		InputUtils.PollTouchData(s_TouchData);
	}

	public static TouchData GetTouchData(int index)
	{
		return s_TouchData[index];
	}

	/// <summary>
	/// Forgets every touch: nothing is held and no edge is reported.
	/// </summary>
	public static void ResetTouchData()
	{
		s_TouchData = NewTouchData();
	}
}
