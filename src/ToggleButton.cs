using UnityEngine.UI;

/// <summary>
/// On/off button of the uGUI settings screen: a toggle; the screen sets isOn from the saved
/// settings and the scene wires its value-changed callback (a press flips isOn).
/// </summary>
public class ToggleButton : Toggle
{
}
