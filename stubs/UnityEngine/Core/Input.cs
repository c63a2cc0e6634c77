// Stand-in for UnityEngine's Input, Touch, TouchPhase and KeyCode (Unity is not in this build): reads the device stand-in that the host sets.
using StandIn;

namespace UnityEngine
{
    /// <summary>
    /// Keys, mouse, touches and axes as set through StandIn.Host.Input. The Down/Up forms are true
    /// in the frame in which the state changed.
    /// </summary>
    public class Input
    {
        public static Vector3 mousePosition
        {
            get { return Host.Input.MousePosition; }
        }

        public static Touch[] touches
        {
            get { return (Touch[])Host.Input.Touches.Clone(); }
        }

        public static bool GetKey(KeyCode key)
        {
            return Host.Input.m_Keys.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return Host.Input.m_KeysDown.Contains(key);
        }

        public static bool GetKeyUp(KeyCode key)
        {
            return Host.Input.m_KeysUp.Contains(key);
        }

        public static bool GetMouseButton(int button)
        {
            return Host.Input.m_Buttons.Contains(button);
        }

        public static bool GetMouseButtonDown(int button)
        {
            return Host.Input.m_ButtonsDown.Contains(button);
        }

        public static bool GetMouseButtonUp(int button)
        {
            return Host.Input.m_ButtonsUp.Contains(button);
        }

        public static float GetAxis(string axisName)
        {
            float value;
            return Host.Input.m_Axes.TryGetValue(axisName, out value) ? value : 0f;
        }
    }

    /// <summary>One finger on the screen.</summary>
    public struct Touch
    {
        public Vector2 position { get; set; }

        public TouchPhase phase { get; set; }
    }

    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3,
        Canceled = 4
    }

    /// <summary>The keys the game reads, with Unity's values.</summary>
    public enum KeyCode
    {
        None = 0,
        Escape = 27,
        Space = 32,
        KeypadEnter = 271,
        F1 = 282,
        LeftShift = 304
    }
}
