using UnityEngine;

/// <summary>
/// On/off button of the uGUI settings screen; the screen sets isOn from the saved settings and the
/// press callbacks are wired in the scene.
/// </summary>
public class ToggleButton : MonoBehaviour
{
	public bool isOn;
}
