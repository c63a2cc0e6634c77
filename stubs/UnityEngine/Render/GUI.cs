// Stand-in for UnityEngine's immediate-mode GUI (Unity is not in this build): settings are kept and nothing is drawn; a button reports the mouse click released over it.
namespace UnityEngine
{
    /// <summary>
    /// Immediate-mode GUI calls made from OnGUI; they draw nothing.
    /// </summary>
    public class GUI
    {
        static GUISkin s_Skin;

        public static GUISkin skin
        {
            get
            {
                if (s_Skin == null)
                {
                    s_Skin = new GUISkin();
                }
                return s_Skin;
            }
            set { s_Skin = value; }
        }

        public static Color backgroundColor { get; set; }
        public static int depth { get; set; }

        /// <summary>
        /// True on the frame the left mouse button is released over the button, as Unity's
        /// button reports a click. GUI space has y down from the top of the screen.
        /// </summary>
        public static bool Button(Rect position, string text)
        {
            Vector3 mouse = Input.mousePosition;
            float y = Screen.height - mouse.y;
            return Input.GetMouseButtonUp(0) && mouse.x >= position.x && mouse.x < position.x + position.width && y >= position.y && y < position.y + position.height;
        }

        public static void Label(Rect position, string text)
        {
        }

        public static void DrawTexture(Rect position, Texture image)
        {
        }
    }

    /// <summary>
    /// The GUI event OnGUI is handling. The stand-in calls OnGUI once a frame, as the pass that
    /// draws, so the current event is always a repaint.
    /// </summary>
    public class Event
    {
        static Event s_Current = new Event();

        public static Event current
        {
            get { return s_Current; }
        }

        public EventType type
        {
            get { return EventType.Repaint; }
        }
    }

    public enum EventType
    {
        Repaint = 7,
    }

    /// <summary>
    /// The styles the GUI draws with.
    /// </summary>
    public sealed class GUISkin : ScriptableObject
    {
        GUIStyle m_Label = new GUIStyle();
        GUIStyle m_Button = new GUIStyle();

        public GUIStyle label
        {
            get { return m_Label; }
            set { m_Label = value; }
        }

        public GUIStyle button
        {
            get { return m_Button; }
            set { m_Button = value; }
        }
    }

    /// <summary>
    /// How one kind of GUI element looks.
    /// </summary>
    public sealed class GUIStyle
    {
        GUIStyleState m_Normal = new GUIStyleState();

        public GUIStyleState normal
        {
            get { return m_Normal; }
            set { m_Normal = value; }
        }

        public TextAnchor alignment { get; set; }
        public TextClipping clipping { get; set; }
        public int fontSize { get; set; }
        public bool wordWrap { get; set; }
    }

    /// <summary>
    /// How a GUI element looks in one state.
    /// </summary>
    public sealed class GUIStyleState
    {
        public Color textColor { get; set; }
    }

    /// <summary>
    /// Where text sits in its rectangle (value as in Unity).
    /// </summary>
    public enum TextAnchor
    {
        UpperRight = 2,
    }

    /// <summary>
    /// What happens to text that does not fit (value as in Unity).
    /// </summary>
    public enum TextClipping
    {
        Overflow = 0,
    }
}
