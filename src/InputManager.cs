using UnityEngine;

/// <summary>
/// The "input consumed" flag that the menus and the world camera share for one frame: a menu
/// that takes a touch consumes it, and the camera leaves a consumed touch alone. The flag is
/// cleared at the start of each frame (this object sits in the main scene before MenuRoot) and
/// by the camera at the end of it.
/// </summary>
public class InputManager : MonoBehaviour
{
	static InputManager s_Instance = null;

	bool m_InputConsumed = false;

	/// <summary>
	/// Null until the main scene's InputManager has woken.
	/// </summary>
	public static InputManager Instance()
	{
		return s_Instance;
	}

	void Awake()
	{
		s_Instance = this;
	}

	void Update()
	{
		m_InputConsumed = false;
	}

	public void ConsumeInput()
	{
		m_InputConsumed = true;
	}

	public void UnConsumeInput()
	{
		m_InputConsumed = false;
	}

	public bool IsInputConsumed()
	{
		return m_InputConsumed;
	}
}
