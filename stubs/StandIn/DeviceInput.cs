// Stand-in engine host (not part of Unity's API): the input device that the player and tests set and UnityEngine.Input reads.
using System.Collections.Generic;
using UnityEngine;

namespace StandIn
{
    /// <summary>
    /// The state of keys, mouse buttons, the mouse position, touches and axes. The "down/up this
    /// frame" edges are worked out at the start of each frame from the state set before it.
    /// </summary>
    public sealed class DeviceInput
    {
        internal readonly HashSet<KeyCode> m_Keys = new HashSet<KeyCode>();
        internal readonly HashSet<KeyCode> m_KeysDown = new HashSet<KeyCode>();
        internal readonly HashSet<KeyCode> m_KeysUp = new HashSet<KeyCode>();
        readonly HashSet<KeyCode> m_KeysLastFrame = new HashSet<KeyCode>();
        internal readonly HashSet<int> m_Buttons = new HashSet<int>();
        internal readonly HashSet<int> m_ButtonsDown = new HashSet<int>();
        internal readonly HashSet<int> m_ButtonsUp = new HashSet<int>();
        readonly HashSet<int> m_ButtonsLastFrame = new HashSet<int>();
        internal readonly Dictionary<string, float> m_Axes = new Dictionary<string, float>();

        /// <summary>Pixels from the bottom left of the screen (Input.mousePosition).</summary>
        public Vector3 MousePosition { get; set; }

        /// <summary>The fingers on the screen (Input.touches).</summary>
        public Touch[] Touches { get; set; } = new Touch[0];

        /// <summary>Holds (true) or releases (false) a key.</summary>
        public void SetKey(KeyCode key, bool held)
        {
            if (held)
            {
                m_Keys.Add(key);
            }
            else
            {
                m_Keys.Remove(key);
            }
        }

        /// <summary>Holds (true) or releases (false) a mouse button: 0 left, 1 right, 2 middle.</summary>
        public void SetMouseButton(int button, bool held)
        {
            if (held)
            {
                m_Buttons.Add(button);
            }
            else
            {
                m_Buttons.Remove(button);
            }
        }

        /// <summary>The value Input.GetAxis(axisName) returns until set again (0 when never set).</summary>
        public void SetAxis(string axisName, float value)
        {
            m_Axes[axisName] = value;
        }

        internal void BeginFrame()
        {
            Edges(m_Keys, m_KeysLastFrame, m_KeysDown, m_KeysUp);
            Edges(m_Buttons, m_ButtonsLastFrame, m_ButtonsDown, m_ButtonsUp);
        }

        static void Edges<T>(HashSet<T> now, HashSet<T> last, HashSet<T> down, HashSet<T> up)
        {
            down.Clear();
            down.UnionWith(now);
            down.ExceptWith(last);
            up.Clear();
            up.UnionWith(last);
            up.ExceptWith(now);
            last.Clear();
            last.UnionWith(now);
        }

        internal void Clear()
        {
            m_Keys.Clear();
            m_KeysDown.Clear();
            m_KeysUp.Clear();
            m_KeysLastFrame.Clear();
            m_Buttons.Clear();
            m_ButtonsDown.Clear();
            m_ButtonsUp.Clear();
            m_ButtonsLastFrame.Clear();
            m_Axes.Clear();
            MousePosition = Vector3.zero;
            Touches = new Touch[0];
        }
    }
}
